/*
 * Tracks which item sits in each equipment slot, keyed by a short slot id, and sums the stats of
 * the equipped items. Parse and SetItem change the slot map and bump the inherited revision
 * counter. Each GetSum_ method caches its total together with the revision it was computed at, and
 * returns that cache while the two still match. Invalidate marks every cache stale. The hp, attack
 * and guardian sums also add a stat read from owner, so owner must be assigned before those are
 * called.
 */
using UnityEngine;
using System.Collections.Generic;
using TelteLor;
using TelteLor.MiniJSON;

namespace GarriNex.SandBox
{
	public class PcEquipSlot : BoxedObject
	{
		public PlayerCharacter owner;
		/// <summary>
		/// Maps a slot id to its equipped item, so a slot holds at most one item. Parse throws on a
		/// repeated slot id because Dictionary.Add rejects duplicate keys.
		/// </summary>
		private Dictionary<short,GameItem> item_dic = new Dictionary<short, GameItem>();

		public PcEquipSlot()
		{

		}

		public void Clear()
		{
			item_dic.Clear();
			// Clear does not bump revision, so this call is what makes the next GetSum_ calls
			// recompute over the empty map instead of returning the old totals.
			Invalidate();
		}

		public void Invalidate()
		{
			// Setting every stored revision to -1 makes each GetSum_ recompute on its next call,
			// even when revision itself has not changed.
			sum_hp_revision = -1;

			sum_min_attack_revision = -1;
			sum_max_attack_revision = -1;

			sum_defense_revision = -1;

			sum_critical_rate_revision = -1;

			sum_critical_damage_rate_revision = -1;

			sum_dodge_rate_revision = -1;

			sum_double_turn_rate_revision = -1;

			sum_guardian_attack_revision = -1;
			sum_guardian_shield_revision = -1;
		}

		/// <summary>
		/// Returns the live map, not a copy. Edits made through it do not bump revision, so cached
		/// sums keep their old values until Invalidate runs or something else bumps revision.
		/// </summary>
		public Dictionary<short, GameItem> GetEquips() {
			return this.item_dic;
		}

		/// <summary>
		/// Linear scan that returns the slot of the first item, in enumeration order, whose uid
		/// matches, or -1 when none does.
		/// </summary>
		public short FindItemSlotByUid (long item_uid)
		{
			foreach (KeyValuePair<short,GameItem> v in item_dic) {
				if (v.Value.ItemUid == item_uid) {
					return v.Key;
				}
			}

			return -1;
		}

		public GameItem FindItemBySlotId (short slot_id)
		{
			GameItem an_item = null;
			if (item_dic.TryGetValue (slot_id, out an_item) == false) {
				return null;
			}
			
			return an_item;
		}

		public GameItem FindItemByUid (long item_uid)
		{
			foreach (KeyValuePair<short,GameItem> v in item_dic) {
				if (v.Value.ItemUid == item_uid) {
					return v.Value;
				}
			}

			return null;
		}

		/// <summary>
		/// Returns the first equipped item of the given type, or null. When several items match,
		/// which one comes back depends on dictionary enumeration order.
		/// </summary>
		public GameItem FindItemByType(short type) {
			foreach (GameItem gi in item_dic.Values) {
				if (gi.GetItemType() == type) {
					return gi;
				}
			}

			return null;
		}

		/// <summary>
		/// For each slot entry, scans the whole items list for the record with the same item_uid,
		/// so the cost is slots times records. Records with item_uid 0 are skipped, so a slot whose
		/// item_uid is 0 stays empty.
		/// </summary>
		public void Parse (List<object> equipslot, List<object> items)
		{
			item_dic.Clear ();
			// Bumped before any match, so the caches go stale even when no item is added.
			revision ++;
			foreach (object v in equipslot) {
				JsonDic a_equipslot_dic = (JsonDic)v;
				long item_uid = a_equipslot_dic.GetLong ("item_uid");
				short slotId = (short)a_equipslot_dic.GetInt("slot_id");

				foreach (object item in items) {
					// This local shadows the item_dic field, which is why the add below goes
					// through this.
					JsonDic item_dic = (JsonDic)item;

					// Read as long, the same type as item_uid.
					long an_item_uid = item_dic.GetLong ("item_uid");
					if (an_item_uid == 0) {
						continue;
					}

					if (an_item_uid == item_uid) {
						GameItem gi = new GameItem ();
						gi.Parse (item_dic);
						this.item_dic.Add (slotId, gi);
						revision ++;
					}
				}
			}
		}

		/// <summary>
		/// Removing first makes this a replace, and passing null empties the slot. For example, if
		/// slot 3 holds A, SetItem(3, B) leaves only B there and bumps revision so every cached sum
		/// recomputes.
		/// </summary>
		public void SetItem(short slot_id, GameItem gi) {
			item_dic.Remove(slot_id);

			if (gi != null) {
				item_dic.Add (slot_id, gi);
			}

			revision++;
		}

		sec_long sum_hp;
		public long GetSum_Hp ()
		{
			// With sum_hp_revision 7 and revision 7, the stored sum is returned; after SetItem
			// makes revision 8, the loop runs again. The -1 test stops a cache cleared by
			// Invalidate from ever counting as a match.
			if ((int)sum_hp_revision != -1   &&  revision == (int)sum_hp_revision) {
				return sum_hp;
			}

			sum_hp = 0;
			foreach (GameItem gi in item_dic.Values) {
				sum_hp += gi.Hp + gi.Hp3;
			}
			
			// Adds owner's item option stat 2003 on top of the per-item values. Throws
			// NullReferenceException if owner is unset.
			sum_hp += owner.GetItemOptionStat(2003);

			sum_hp_revision = revision;
			return (long)sum_hp;
		}

		sec_long sum_min_attack;
		public long GetSum_MinAttack ()
		{
			if ((int)sum_min_attack_revision != -1   &&  revision == (int)sum_min_attack_revision) {
				return sum_min_attack;
			}

			sum_min_attack = 0;
			foreach (GameItem gi in item_dic.Values) {
				sum_min_attack += gi.MinAttack + gi.MinAttack3;
			}

			// Min and max attack both add the owner's option stat 2001.
			sum_min_attack += owner.GetItemOptionStat(2001);

			sum_min_attack_revision = revision;
			return (long)sum_min_attack;
		}

		sec_long sum_max_attack;
		public long GetSum_MaxAttack ()
		{
			if ((int)sum_max_attack_revision != -1   &&  revision == (int)sum_max_attack_revision) {
				return sum_max_attack;
			}

			sum_max_attack = 0;
			foreach (GameItem gi in item_dic.Values) {
				sum_max_attack += gi.MaxAttack + gi.MaxAttack3;
			}

			sum_max_attack += owner.GetItemOptionStat(2001);

			sum_max_attack_revision = revision;
			return (long)sum_max_attack;
		}

		sec_long sum_defense;
		public long GetSum_Defense (int cur_map_ref_id)
		{
			if ((int)sum_defense_revision != -1   &&  revision == (int)sum_defense_revision) {
				return sum_defense;
			}

			// Unlike the hp, attack and guardian sums, defense and the rate sums take nothing from
			// owner.
			sum_defense = 0;
			foreach (GameItem gi in item_dic.Values) {
				// Each item's two defense values are added as float and truncated per item. Values
				// of 2.7 and 1.5 give 4.2, so that item contributes 4.
				float f = gi.Defense + gi.Defense3;
				sum_defense += (int)f;
			}

			sum_defense_revision = revision;
			return (long)sum_defense;
		}

		sec_double sum_critical_rate;
		public double GetSum_CriticalRate () {
			if ((int)sum_critical_rate_revision != -1   &&  revision == (int)sum_critical_rate_revision) {
				return sum_critical_rate;
			}

			sum_critical_rate = 0;
			foreach (GameItem gi in item_dic.Values) {
				// Rates are summed as doubles with no truncation, using the same revision cache as
				// the other sums.
				sum_critical_rate += gi.CriticalRate + gi.CriticalRate3;
			}

			sum_critical_rate_revision = revision;
			return (double)sum_critical_rate;
		}

		sec_double sum_critical_damage_rate;
		public double GetSum_CriticalDamageRate () {
			if ((int)sum_critical_damage_rate_revision != -1   &&  revision == (int)sum_critical_damage_rate_revision) {
				return sum_critical_damage_rate;
			}

			sum_critical_damage_rate = 0;
			foreach (GameItem gi in item_dic.Values) {
				sum_critical_damage_rate += gi.CriticalDamageRate + gi.CriticalDamageRate3;
			}

			sum_critical_damage_rate_revision = revision;
			return (double)sum_critical_damage_rate;
		}

		sec_double sum_dodge_rate;
		public double GetSum_DodgeRate () {
			if ((int)sum_dodge_rate_revision != -1   &&  revision == (int)sum_dodge_rate_revision) {
				return sum_dodge_rate;
			}

			sum_dodge_rate = 0;
			foreach (GameItem gi in item_dic.Values) {
				sum_dodge_rate += gi.DodgeRate + gi.DodgeRate3;
			}

			sum_dodge_rate_revision = revision;
			return (double)sum_dodge_rate;
		}

		sec_double sum_double_turn_rate;
		public double GetSum_DoubleTurnRate ()
		{
			if ((int)sum_double_turn_rate_revision != -1   &&  revision == (int)sum_double_turn_rate_revision) {
				return sum_double_turn_rate;
			}

			sum_double_turn_rate = 0;
			foreach (GameItem gi in item_dic.Values) {
				sum_double_turn_rate += gi.DoubleTurnRate + gi.DoubleTurnRate3;
			}

			sum_double_turn_rate_revision = revision;
			return (double)sum_double_turn_rate;
		}

		sec_long sum_guardian_attack;
		public long GetSum_GuardianAttack ()
		{
			if ((int)sum_guardian_attack_revision != -1   &&  revision == (int)sum_guardian_attack_revision) {
				return sum_guardian_attack;
			}

			sum_guardian_attack = 0;
			foreach (GameItem gi in item_dic.Values) {
				sum_guardian_attack += gi.GuardianAttack + gi.GuardianAttack3;
			}

			// Adds the owner's option stat 2002; the guardian shield sum below adds 2004 instead.
			sum_guardian_attack += owner.GetItemOptionStat(2002);

			sum_guardian_attack_revision = revision;
			return (long)sum_guardian_attack;
		}

		sec_long sum_guardian_shield;
		public long GetSum_GuardianShield ()
		{
			if ((int)sum_guardian_shield_revision != -1   &&  revision == (int)sum_guardian_shield_revision) {
				return sum_guardian_shield;
			}

			sum_guardian_shield = 0;
			foreach (GameItem gi in item_dic.Values) {
				sum_guardian_shield += gi.GuardianShield + gi.GuardianShield3;
			}

			sum_guardian_shield += owner.GetItemOptionStat(2004);

			sum_guardian_shield_revision = revision;
			return (long)sum_guardian_shield;
		}

		/// <summary>
		/// Revision at which each cached sum was computed; -1 marks that cache as stale.
		/// </summary>
		sec_int sum_hp_revision;
		sec_int sum_min_attack_revision;
		sec_int sum_max_attack_revision;
		sec_int sum_defense_revision;
		sec_int sum_critical_rate_revision;
		sec_int sum_critical_damage_rate_revision;
		sec_int sum_dodge_rate_revision;
		sec_int sum_double_turn_rate_revision;
		sec_int sum_guardian_attack_revision;
		sec_int sum_guardian_shield_revision;

		/// <summary>
		/// For each equipped item, builds a fresh SkillActive tied to owner from every option
		/// returned by GetItemOptions(11), and keeps those whose GetSkillType1 equals skill_type. A
		/// new list and new skill objects are made on every call.
		/// </summary>
		public List<SkillActive> GetItemOptionSkills(int skill_type) {
			List<SkillActive> skills = new List<SkillActive>();
			foreach (var v in item_dic) {
				if (v.Value == null){
					continue;
				}

				List<BattleItemOption> options = v.Value.GetItemOptions(11);
				foreach (var option in options) {
					SkillActive sk = new SkillActive(owner).MakeItemOptionSkill(option.value, option.level);
					if (sk.GetSkillType1() == skill_type) {
						skills.Add(sk);
					}
				}
			}

			return skills;
		}
	}
}
