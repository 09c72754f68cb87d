/*
 * Collects the effects of one insert or update pass of a status-effect container, starting from
 * zero values and an empty list.
 */
using System.Collections.Generic;
using System.Reflection;

namespace GarriNex.SandBox
{
	public class UpdatedStatus
	{
		[Obfuscation]
		public bool immune = false;

		[Obfuscation]
		public long dot_hp_damage = 0;
		[Obfuscation]
		public long dot_guardian_shield_damage = 0;
		[Obfuscation]
		public long dot_damage = 0;

		[Obfuscation]
		public long buff_hp_gain = 0;
		[Obfuscation]
		public long buff_guardian_shield_gain = 0;

		[Obfuscation]
		public double temporal_critical_rate_gain = 0.0;
		[Obfuscation]
		public double temporal_dodge_rate_gain = 0.0;
		[Obfuscation]
		public long temporal_hp_gain = 0;
		[Obfuscation]
		public long temporal_hp_max_gain = 0;
		[Obfuscation]
		public long temporal_guardian_shield_gain = 0;
		[Obfuscation]
		public long temporal_guardian_shield_max_gain = 0;

		/// <summary>
		/// Gets one (attacker_ref_id, type) pair per entry ticked by UpdateStatusEffect, recorded
		/// before that entry's persistence is lowered.
		/// </summary>
		public List<KeyValuePair<int, int>> list_attr_type = new List<KeyValuePair<int, int>>();
	}
}
