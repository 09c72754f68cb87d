/*
 * Holds raid battle counters as sec_int values: arrays of three for mob HP, shield and damage
 * dealt, arrays of two for revive and win counts, and one round counter.
 */
using UnityEngine;
using TelteLor;
using TelteLor.MiniJSON;
using TelteLor.UI;
using GarriNex.SNS;
using GarriNex.SandBox;

namespace GarriNex.SandBox
{
	public class BattleData_For_FieldControl : BoxedObject
	{
		/// <summary>
		/// Each HP and shield slot starts at 1000000; valid indices here are 0 to 2, and 0 to 1 for
		/// the revive and win arrays.
		/// </summary>
		public sec_int[] raid_mob_hp = {new sec_int(1000000), new sec_int(1000000), new sec_int(1000000)};
		public sec_int[] raid_mob_shield = {new sec_int(1000000), new sec_int(1000000), new sec_int(1000000)};
		public sec_int[] dealt_hp		 = {new sec_int(0), new sec_int(0), new sec_int(0)};
		public sec_int[] dealt_shield	 = {new sec_int(0), new sec_int(0), new sec_int(0)};
		public sec_int[] remain_revive_count = {new sec_int(0), new sec_int(0)};
		public sec_int round_count = new sec_int(0);
		public sec_int[] win_count = {new sec_int(0), new sec_int(0)};
	}
}
