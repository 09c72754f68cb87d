namespace GarriNex
{
	// _data_encrypt_key is shared with the game server stand-in.
	public class GarriNexConst
	{
		static readonly GarriNexConst instance = new GarriNexConst();

		public readonly string _data_encrypt_key = "GarriNex.SandBox.DataKey.01";

		public static GarriNexConst GetInstance()
		{
			return instance;
		}
	}
}
