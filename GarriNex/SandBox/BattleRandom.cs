/*
 * Keeps separate generators for critical and dodge rolls, so a draw for one never advances the
 * other. Call SetRandomTable and InitSeed before drawing; both generators share one table and
 * start from the same user seed.
 */
namespace GarriNex.SandBox
{
	public class BattleRandom
	{
		public DelusionPrivateRandomGen random_critical	= new DelusionPrivateRandomGen();
		public DelusionPrivateRandomGen random_dodge	= new DelusionPrivateRandomGen();	//	回避
		
		public void SetRandomTable(DelusionRandomGen table)
		{
			random_critical.RandomTable	= table;
			random_dodge.RandomTable	= table;
		}
		
		public void InitSeed()
		{
			random_critical.Seed = GarriNexSandBox.instance.GetGameUserInfo().RandomSeed;
			random_dodge.Seed = GarriNexSandBox.instance.GetGameUserInfo().RandomSeed;
		}
		
		public int GetRandomCritical(int min, int max)
		{
			return (int)random_critical.get(min, max);
		}
		
		public int GetRandomDodge(int min, int max)
		{
			return (int)random_dodge.get(min, max);
		}
	}
}
