/*
 * Serializable record of experience and level before and after a battle.
 */
namespace GarriNex.SandBox {
	using System;
	using TelteLor.UI;

	[Serializable]
	public class BattleResult {

		public long exp_old;
		public long exp_new;
		public int level_old;
		public int level_new;

		public BattleResult() { }
	}
}
