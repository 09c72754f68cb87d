/*
 * Plain container of double values about attacker and victim stats for one attack, most fields
 * paired with a _new twin. It has no methods, so the code that fills and reads it decides what
 * each pair means.
 */
namespace GarriNex.SandBox
{
	public class AttackResultDebug
	{
		public double victim_dodge_rate;
		public double victim_dodge_rate_new;
		public double attacker_attack;
		public double attacker_attack_new;
		public double attacker_critical_rate;
		public double attacker_critical_rate_new;
		public double attacker_critical_damage_rate;
		public double attacker_critical_damage_rate_new;
		public double victim_defense;
		public double victim_defense_new;
		
		public double attacker_double_turn_rate;
		public double attacker_double_turn_rate_new;
		public double attacker_gain_damage_by_hp_reduction;
		public double victim_gain_defense_by_hp_reduction;
		
		public double attacker_gain_double_turn_rate_at_first;
		public double attacker_gain_damage_at_first;
	}
}
