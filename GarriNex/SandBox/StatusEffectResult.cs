/*
 * Holds the stat changes and flags of one status effect and moves them into the battle state in
 * two ways. Apply folds the flat bonuses and multipliers into a BattleParams, and PostApply then
 * sets any forced rates. OnAdd, OnTouch and OnRemove add per-tick and temporary amounts to an
 * UpdatedStatus. OnAdd and OnRemove are meant as a pair, so that the temporary gains cancel out.
 * The remaining methods turn the effect's type into text, an icon name and a board colour for
 * display.
 */
using System;
using System.Linq;
using TelteLor;

namespace GarriNex.SandBox {
	/// <summary>
	/// The stat changes and flags from one status effect. The fields use the sec_ wrapper types and
	/// are exposed as plain values.
	/// </summary>
	public class StatusEffectResult {
		/// <summary>
		/// Nothing in this class reads these two conditions; they are only passed through the
		/// skill_cond1 and skill_cond2 properties.
		/// </summary>
		SkillCondition _skill_cond1 = null;
		SkillCondition _skill_cond2 = null;
		
		/// <summary>
		/// Of this group, only type is read here: it chooses the text ids, the icon and the board
		/// colour. immune_by is used alongside it for one type.
		/// </summary>
		sec_int _applied_turn_seq = 0;
		sec_int _attacker_ref_id = 0;
		sec_int _attacker_type = 0;
		sec_int _victim_type = 0;
		sec_int _skill_id = 0;
		sec_int _type = 0;
		sec_int _persistence = 0;
		sec_int _attr_target_type = 0;
		
		/// <summary>
		/// The flat bonuses default to 0, so adding them in Apply leaves a stat unchanged unless an
		/// effect sets them.
		/// </summary>
		sec_long _additional_attack = 0;
		sec_double _additional_critical_rate = 0;
		sec_double _additional_critical_damage_rate = 0;
		sec_long _additional_defense = 0;
		sec_double _additional_dodge_rate = 0;
		sec_double _additional_double_turn_rate = 0;
		sec_long _additional_guardian_attack = 0;
		
		/// <summary>
		/// The multipliers default to 1, so an effect that never sets one leaves that stat
		/// unchanged. Setting one to 0 makes Apply reduce the stat to 0.
		/// </summary>
		sec_double _gain_attack = 1;
		sec_double _gain_hp = 1;
		sec_double _gain_critical_rate = 1;
		sec_double _gain_critical_damage_rate = 1;
		sec_double _gain_defense = 1;
		sec_double _gain_dodge_rate = 1;
		sec_double _gain_double_turn_rate = 1;
		sec_double _gain_guardian_attack = 1;
		sec_double _gain_guardian_shield = 1;
		sec_double _gain_guardian_shield_max = 1;
		
		/// <summary>
		/// OnAdd adds these amounts and OnRemove subtracts them. If one changes while the effect is
		/// active, the two calls no longer cancel, and the difference stays in the UpdatedStatus.
		/// </summary>
		sec_long _temporal_hp_gain = 0;
		sec_long _temporal_hp_max_gain = 0;
		sec_long _temporal_guardian_shield_gain = 0;
		sec_long _temporal_guardian_shield_max_gain = 0;
		
		/// <summary>
		/// OnTouch reads only the hp and guardian-shield entries of these damage and gain groups.
		/// The total and max entries are only exposed through properties.
		/// </summary>
		sec_long _persistent_total_damage = 0;
		sec_long _persistent_hp_damage = 0;
		sec_long _persistent_guardian_shield_damage = 0;
		
		sec_long _persistent_total_gain = 0;
		sec_long _persistent_hp_gain = 0;
		sec_long _persistent_hp_max_gain = 0;
		sec_long _persistent_guardian_shield_gain = 0;
		sec_long _persistent_guardian_shield_max_gain = 0;
		
		/// <summary>
		/// -1 means no override. PostApply replaces the stat only when the value is 0 or more.
		/// </summary>
		sec_double _force_dodge_rate = -1;
		/// <summary>
		/// Because PostApply tests for a value of 0 or more, setting 0 here is a real override that
		/// forces the critical rate to zero.
		/// </summary>
		sec_double _force_critical_rate = -1;
		
		/// <summary>
		/// Only OnRemove adds these, so they land once, when the effect ends, and not on every
		/// tick.
		/// </summary>
		sec_long _persistent_last_tick_damage = 0;
		sec_long _persistent_last_tick_hp_damage = 0;
		
		/// <summary>
		/// Apply and PostApply read none of the fields from gain_final_damage through
		/// _petrification. They reach the rest of the battle only through their properties.
		/// </summary>
		sec_double _gain_final_damage = 1;
		
		sec_double _gain_stun_rate = 1;
		sec_bool _stunned = false;
		
		sec_bool _frozen = false;
		
		sec_long _counter_attack_damage = 0;
		sec_double _counter_attack_damage_ratio = 0;
		
		sec_int _shield_damage_absorb = 0;
		
		sec_bool _defense_crush = false;
		
		sec_bool _immunity = false;
		sec_bool _invincible = false;
		
		sec_bool _sleeping = false;
		
		sec_bool _vampire = false;
		
		sec_bool _penetration = false;
			
		/// <summary>
		/// Holds another status effect type. For the immunity buff, GetName and GetTipText look up
		/// its name at 700000 plus this value.
		/// </summary>
		sec_int _immune_by = 0;
		
		sec_bool _petrification = false;
		
		/// <summary>
		/// Apply adds these to the BattleParams, so the reductions from several effects stack.
		/// Example: rates of 0.1 and 0.2 give 0.3.
		/// </summary>
		sec_double _reduce_damage_rate = 0;
		sec_long _reduce_damage_value = 0;
		sec_double _reduce_damage_rate_by_stun = 0;
		sec_long _reduce_damage_value_by_stun = 0;
		
		sec_double _hp_gain_rate = 0;
		sec_double _shield_gain_rate = 0;
		
		/// <summary>
		/// Apply copies these two flags into the BattleParams instead of adding them. A false here
		/// clears a true set by an earlier effect.
		/// </summary>
		sec_bool _ignore_hp_gain = false;
		sec_bool _ignore_shield_gain = false;
		
		/// <summary>
		/// Each property converts between the plain value and its sec_ wrapper through implicit
		/// conversions, in both the getter and the setter.
		/// </summary>
		public int applied_turn_seq { get { return _applied_turn_seq; } set { _applied_turn_seq = value; } }
		public int attacker_ref_id { get { return _attacker_ref_id; } set { _attacker_ref_id = value; } }
		public int attacker_type { get { return _attacker_type; } set { _attacker_type = value; } }
		public int victim_type { get { return _victim_type; } set { _victim_type = value; } }
		public int skill_id { get { return _skill_id; } set { _skill_id = value; } }
		public int type { get { return _type; } set { _type = value; } }
		public int persistence { get { return _persistence; } set { _persistence = value; } }
		public int attr_target_type { get { return _attr_target_type; } set { _attr_target_type = value; } }
		
		public long additional_attack { get { return _additional_attack; } set { _additional_attack = value; } }
		public double additional_critical_rate { get { return _additional_critical_rate; } set { _additional_critical_rate = value; } }
		public double additional_critical_damage_rate { get { return _additional_critical_damage_rate; } set { _additional_critical_damage_rate = value; } }
		public long additional_defense { get { return _additional_defense; } set { _additional_defense = value; } }
		public double additional_dodge_rate { get { return _additional_dodge_rate; } set { _additional_dodge_rate = value; } }
		public double additional_double_turn_rate { get { return _additional_double_turn_rate; } set { _additional_double_turn_rate = value; } }
		public long additional_guardian_attack { get { return _additional_guardian_attack; } set { _additional_guardian_attack = value; } }
		
		public double gain_attack { get { return _gain_attack; } set { _gain_attack = value; } }
		public double gain_hp { get { return _gain_hp; } set { _gain_hp = value; } }
		public double gain_critical_rate { get { return _gain_critical_rate; } set { _gain_critical_rate = value; } }
		public double gain_critical_damage_rate { get { return _gain_critical_damage_rate; } set { _gain_critical_damage_rate = value; } }
		public double gain_defense { get { return _gain_defense; } set { _gain_defense = value; } }
		public double gain_dodge_rate { get { return _gain_dodge_rate; } set { _gain_dodge_rate = value; } }
		public double gain_double_turn_rate { get { return _gain_double_turn_rate; } set { _gain_double_turn_rate = value; } }
		public double gain_guardian_attack { get { return _gain_guardian_attack; } set { _gain_guardian_attack = value; } }
		public double gain_guardian_shield { get { return _gain_guardian_shield; } set { _gain_guardian_shield = value; } }
		public double gain_guardian_shield_max { get { return _gain_guardian_shield_max; } set { _gain_guardian_shield_max = value; } }
		
		public long temporal_hp_gain { get { return _temporal_hp_gain; } set { _temporal_hp_gain = value; } }
		public long temporal_hp_max_gain { get { return _temporal_hp_max_gain; } set { _temporal_hp_max_gain = value; } }
		public long temporal_guardian_shield_gain { get { return _temporal_guardian_shield_gain; } set { _temporal_guardian_shield_gain = value; } }
		public long temporal_guardian_shield_max_gain { get { return _temporal_guardian_shield_max_gain; } set { _temporal_guardian_shield_max_gain = value; } }
		
		public long persistent_total_damage { get { return _persistent_total_damage; } set { _persistent_total_damage = value; } }
		public long persistent_hp_damage { get { return _persistent_hp_damage; } set { _persistent_hp_damage = value; } }
		public long persistent_guardian_shield_damage { get { return _persistent_guardian_shield_damage; } set { _persistent_guardian_shield_damage = value; } }
		
		public long persistent_total_gain { get { return _persistent_total_gain; } set { _persistent_total_gain = value; } }
		public long persistent_hp_gain { get { return _persistent_hp_gain; } set { _persistent_hp_gain = value; } }
		public long persistent_hp_max_gain { get { return _persistent_hp_max_gain; } set { _persistent_hp_max_gain = value; } }
		public long persistent_guardian_shield_gain { get { return _persistent_guardian_shield_gain; } set { _persistent_guardian_shield_gain = value; } }
		public long persistent_guardian_shield_max_gain { get { return _persistent_guardian_shield_max_gain; } set { _persistent_guardian_shield_max_gain = value; } }
		
		public long persistent_last_tick_damage { get { return _persistent_last_tick_damage; } set { _persistent_last_tick_damage = value; } }
		public long persistent_last_tick_hp_damage { get { return _persistent_last_tick_hp_damage; } set { _persistent_last_tick_hp_damage = value; } }
		
		public double force_dodge_rate { get { return _force_dodge_rate; } set { _force_dodge_rate = value; } }
		public double force_critical_rate { get { return _force_critical_rate; } set { _force_critical_rate = value; } }
		
		public double gain_final_damage { get { return _gain_final_damage; } set { _gain_final_damage = value; } }
		
		public double gain_stun_rate { get { return _gain_stun_rate; } set { _gain_stun_rate = value; } }
		public bool stunned { get { return _stunned; } set { _stunned = value; } }
		
		public bool frozen { get { return _frozen; } set { _frozen = value; } }
		
		public long counter_attack_damage { get { return _counter_attack_damage; } set { _counter_attack_damage = value; } }
		public double counter_attack_damage_ratio { get { return _counter_attack_damage_ratio; } set { _counter_attack_damage_ratio = value; } }
		
		public int shield_damage_absorb { get { return _shield_damage_absorb; } set { _shield_damage_absorb = value; } }
		
		public bool defense_crush { get { return _defense_crush; } set { _defense_crush = value; } }
		
		public bool immunity { get { return _immunity; } set { _immunity = value; } }
		public bool invincible { get { return _invincible; } set { _invincible = value; } }
		
		public bool sleeping { get { return _sleeping; } set { _sleeping = value; } }
		
		public bool vampire { get { return _vampire; } set { _vampire = value; } }
		
		public bool penetration { get { return _penetration; } set { _penetration = value; } }
		
		public int immune_by { get { return _immune_by; } set { _immune_by = value; } }
		
		public bool petrification { get { return _petrification; } set { _petrification = value; } }
		
		public double reduce_damage_rate { get { return _reduce_damage_rate; } set { _reduce_damage_rate = value; } }
		public long reduce_damage_value { get { return _reduce_damage_value; } set { _reduce_damage_value = value; } }
		public double reduce_damage_rate_by_stun { get { return _reduce_damage_rate_by_stun; } set { _reduce_damage_rate_by_stun = value; } }
		public long reduce_damage_value_by_stun { get { return _reduce_damage_value_by_stun; } set { _reduce_damage_value_by_stun = value; } }
		
		public double hp_gain_rate { get { return _hp_gain_rate; } set { _hp_gain_rate = value; } }
		public double shield_gain_rate { get { return _shield_gain_rate; } set { _shield_gain_rate = value; } }
		
		public bool ignore_hp_gain { get { return _ignore_hp_gain; } set { _ignore_hp_gain = value; } }
		public bool ignore_shield_gain { get { return _ignore_shield_gain; } set { _ignore_shield_gain = value; } }
		
		public SkillCondition skill_cond1 { get { return _skill_cond1; } set { _skill_cond1 = value; } }
		public SkillCondition skill_cond2 { get { return _skill_cond2; } set { _skill_cond2 = value; } }
		
		/// <summary>
		/// Always returns an empty string.
		/// </summary>
		public string PrintInfo ()
		{
			return "";
		}
		
		/// <summary>
		/// A negative type keeps its sign ahead of the padding, so -5 gives type_-05.
		/// </summary>
		public string GetIconTexture ()
		{
			// D2 pads to at least two digits, so 7 gives type_07 and 169 gives type_169.
			return "type_" + type.ToString ("D2");
		}
		
		/// <summary>
		/// Type 169 has a name template that is filled with the name of the immune_by effect. All
		/// text ids are offset by 700000.
		/// </summary>
		public string GetName ()
		{
			// The template comes from this effect's type, and its placeholder is filled with the
			// name of the immune_by type. Example: immune_by 12 fills in the name stored at
			// 700012.
			if (type == (int)SkillConstant.STATUS_EFFECT_TYPE.IMMUNITY_BUFF) {
				return string.Format (RefGameText.GetName (700000 + type),
					RefGameText.GetName (700000 + immune_by));
	 		}
			
			return RefGameText.GetName (700000 + type);
		}
		
		public string GetTipText ()
		{
			// The template here is a description looked up with GetDesc, but the value filling it
			// is still a name looked up with GetName, as in GetName.
			if (type == (int)SkillConstant.STATUS_EFFECT_TYPE.IMMUNITY_BUFF) {
				return string.Format (RefGameText.GetDesc (700000 + type),
					RefGameText.GetName (700000 + immune_by));
			}
			
			return RefGameText.GetDesc (700000 + type);
		}
		
		/// <summary>
		/// Types on the list get the blue board. Every other type, including unknown ones, gets
		/// red.
		/// </summary>
		public string GetBackTexture ()
		{
			// Red is set first, so any type the switch does not list keeps it.
			string texture_name = "type_board_red";
			
			// The order of the cases does not matter. Example: 131 matches and turns blue, while
			// 132 is not listed and stays red.
			switch (type) {
				case 151:
				case 153:
				case 155:
				case 156:
				case 159:
				case 160:
				case 164:
				case 111:
				case 112:
				case 115:
				case 116:
				case 117:
				case 118:
				case 120:
				case 141:
				case 143:
				case 145:
				case 147:
				case 135:
				case 137:
				case 131:
				case 167:
					texture_name = "type_board_blue";
					break;
			}
			
			return texture_name;
		}
		
		/// <summary>
		/// Flat bonuses are added before the multiplier is applied. Example: attack 100 with +20
		/// and a gain of 1.5 gives 180. Most sums are clamped at 0 before scaling, but defense is
		/// not, so it can go negative. hp and the guardian shields are only multiplied.
		/// </summary>
		public void Apply (BattleParams bp)
		{
			// When the bonus drives the sum below 0, it is clamped to 0 and no multiplier can
			// raise it again. Example: 100 - 150 becomes 0. The cast to long truncates, so 101 *
			// 1.5 = 151.5 gives 151.
			bp.attack_max = (long)(Math.Max (0, bp.attack_max + additional_attack) * gain_attack);
			// hp has no flat bonus, and the cast truncates the product. Example: 99 * 0.5 = 49.5
			// gives 49.
			bp.hp = (long)(bp.hp * gain_hp);
			bp.critical_rate = Math.Max (0, bp.critical_rate + additional_critical_rate) * gain_critical_rate;
			bp.critical_damage_rate = Math.Max (0, bp.critical_damage_rate + additional_critical_damage_rate) * gain_critical_damage_rate;
			// Example: defense 10 with -30 and a gain of 1.5 gives (10 - 30) * 1.5 = -30.
			bp.defense = (long)((bp.defense + additional_defense) * gain_defense);
			bp.dodge_rate = Math.Max (0, bp.dodge_rate + additional_dodge_rate) * gain_dodge_rate;
			bp.double_turn_rate = Math.Max (0, bp.double_turn_rate + additional_double_turn_rate) * gain_double_turn_rate;
			bp.guardian_attack = (long)(Math.Max (0, bp.guardian_attack + additional_guardian_attack) * gain_guardian_attack);
			// The shield and its maximum use separate multipliers, so this code does not keep the
			// shield at or below its maximum.
			bp.guardian_shield = (long)(bp.guardian_shield * gain_guardian_shield);
			bp.guardian_shield_max = (long)(bp.guardian_shield_max * gain_guardian_shield_max);

			// Reduction and gain rates add up across effects. The two ignore flags overwrite
			// instead, so the last effect applied decides them.
			bp.reduce_damage_rate += reduce_damage_rate;
			// These four use the plain values of this effect and are not scaled by any gain
			// multiplier.
			bp.reduce_damage_value += reduce_damage_value;
			bp.reduce_damage_rate_by_stun += reduce_damage_rate_by_stun;
			bp.reduce_damage_value_by_stun += reduce_damage_value_by_stun;
			
			bp.hp_gain_rate += hp_gain_rate;
			bp.shield_gain_rate += shield_gain_rate;

			bp.ignore_hp_gain = ignore_hp_gain;
			bp.ignore_shield_gain = ignore_shield_gain;
		}
		
		/// <summary>
		/// Runs after every Apply, so a forced value wins over any additive or multiplicative
		/// change.
		/// </summary>
		public void PostApply (BattleParams bp)
		{
			// Any negative value skips the override, not only -1. Example: -0.5 leaves the dodge
			// rate as Apply computed it.
			if (force_dodge_rate >= 0) {
				bp.dodge_rate = force_dodge_rate;
			}
			
			if (force_critical_rate >= 0) {
				bp.critical_rate = force_critical_rate;
			}
		}
		
		/// <summary>
		/// Temporal gains are added once here and taken back in OnRemove. The per-tick amounts are
		/// applied through OnTouch.
		/// </summary>
		public void OnAdd (UpdatedStatus us)
		{
			// These are added to what is already there, so two active effects each with +50 give
			// +100 until each one's OnRemove takes its share back.
			us.temporal_hp_gain += temporal_hp_gain;
			us.temporal_hp_max_gain += temporal_hp_max_gain;
			us.temporal_guardian_shield_gain += temporal_guardian_shield_gain;
			us.temporal_guardian_shield_max_gain += temporal_guardian_shield_max_gain;
			
			// The first tick is applied here, at add time. If the caller also calls OnTouch for
			// that same tick, it is counted twice.
			OnTouch (us);
		}
		
		/// <summary>
		/// Adds one tick of damage and healing. It can be called again each tick.
		/// </summary>
		public void OnTouch (UpdatedStatus us)
		{
			// Unlike OnRemove, neither this method nor OnAdd checks us for null, so callers must
			// pass an instance.
			us.dot_hp_damage += persistent_hp_damage;
			us.dot_guardian_shield_damage += persistent_guardian_shield_damage;
			us.buff_hp_gain += persistent_hp_gain;
			us.buff_guardian_shield_gain += persistent_guardian_shield_gain;
		}
		
		/// <summary>
		/// Reverses the temporal gains from OnAdd and adds the final tick of damage. Does nothing
		/// when us is null.
		/// </summary>
		public void OnRemove(UpdatedStatus us)
		{
			// On a null status, the temporal gains are not taken back and the last-tick damage is
			// not added.
			if (us == null) {
				return;
			}
			us.temporal_hp_gain -= temporal_hp_gain;
			us.temporal_hp_max_gain -= temporal_hp_max_gain;
			us.temporal_guardian_shield_gain -= temporal_guardian_shield_gain;
			us.temporal_guardian_shield_max_gain -= temporal_guardian_shield_max_gain;
			
			// The last tick puts hp damage into dot_hp_damage and the total into dot_damage, a
			// field that OnTouch never adds to. No last-tick amount goes to the guardian shield.
			us.dot_hp_damage += persistent_last_tick_hp_damage;
			us.dot_damage += persistent_last_tick_damage;
		}
	}
}
