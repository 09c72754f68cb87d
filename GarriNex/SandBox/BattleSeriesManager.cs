/*
 * Tracks a stack of absorb pools for one battle unit, each tagged with an owner and a series; the
 * last entry added acts as the host's HP and the earlier ones act as shields that are drained in
 * insertion order. GetAbsorbDamage pushes damage through the pools, scales it by series matchups
 * read from config, lowers each pool's AbsorbValue, and returns the total damage credited. The
 * Set*Damage methods drain pools without any scaling. OffsetShield and OffsetHp refill pools up to
 * the values they were created with. Methods that pick out the host or the shields need at least
 * one entry added first.
 */
using System;
using System.Collections.Generic;

namespace GarriNex.SandBox
{
	public class BattleSeriesManager
	{
		/// <summary>
		/// Mutable pool whose MaxAbsorbValue is fixed at the constructor's value and acts as the
		/// refill ceiling.
		/// </summary>
		private class SeriesValue
		{
			private long owner;
			private int series;
			private int absorb_value;
			private int max_absorb_value;
			
			public long Owner {
				get { return owner; }
			}
			
			public int Series {
				get { return series; }
			}
			
			public int AbsorbValue {
				get { return absorb_value; }
				set { absorb_value = value; }
			}
			
			public int MaxAbsorbValue {
				get { return max_absorb_value; }
			}
			
			public SeriesValue (long owner, int series, int absorb_value)
			{
				this.owner = owner;
				this.series = series;
				this.absorb_value = absorb_value;
				max_absorb_value = absorb_value;
			}
		}
			
		List<SeriesValue> list_series = new List<SeriesValue> ();
			
		public BattleSeriesManager ()
		{
		}
		
		/// <summary>
		/// Builds a fresh list on each read from the pools' current int values, so later changes to
		/// the pools don't show in a list already returned.
		/// </summary>
		public List<SeriesWrapper> AbsorbValues {
			get {
				List<SeriesWrapper> list_result = new List<SeriesWrapper> ();
				
				foreach (SeriesValue sv in list_series) {
					list_result.Add (new SeriesWrapper (sv.Owner, sv.Series, sv.AbsorbValue, sv.MaxAbsorbValue));
				}
				
				return list_result;
			}
		}
		
		public int Count {
			get { return list_series.Count; }
		}
		
		/// <summary>
		/// Returns the series of the first pool, in order, that still has AbsorbValue above zero.
		/// Returns 5 when every pool is empty or the list is empty.
		/// </summary>
		public int Series {
			get {
				int series = 5;
				foreach (SeriesValue sv in list_series) {
					if (sv.AbsorbValue > 0) {
						series = sv.Series;
						break;
					}
				}
				
				return series;
			}
		}
		
		public void Add (long owner, int series, int absorb_value)
		{
			list_series.Add (new SeriesValue (owner, series, absorb_value));
		}
		
		public void Clear ()
		{
			list_series.Clear ();
		}
		
		public long GetAbsorbDamage (int series, long damage)
		{
			return GetAbsorbDamage (series, damage, list_series);
		}
		
		/// <summary>
		/// Uses the last entry (the host) alone, and throws on an empty list.
		/// </summary>
		public long GetIgnoreShieldAbsorbDamage (int series, long damage)
		{
			List<SeriesValue> list_target = new List<SeriesValue> ();
			list_target.Add (list_series [list_series.Count - 1]);
			return GetAbsorbDamage (series, damage, list_target);
		}
		
		/// <summary>
		/// Uses every entry but the host. GetRange throws on an empty list because the count would
		/// be -1.
		/// </summary>
		public long GetIgnoreHpAbsorbDamage (int series, long damage)
		{
			List<SeriesValue> list_target = new List<SeriesValue> ();
			list_target.AddRange (list_series.GetRange (0, list_series.Count - 1));
			return GetAbsorbDamage (series, damage, list_target);
		}
		
		private long GetAbsorbDamage (int series, long damage,
			List<SeriesValue> list_target)
		{
			long attack_to_host = 0;
			
			// Config holds percentages, so 80 becomes 0.8. A non-positive result falls back to 1
			// (no scaling) and is logged.
			double damage_penalty
				= Math.Round (RefConfig.GetInstance ()
						.GetDouble ("battle_series_damage_penalty") * 0.01f, 2);
			if (damage_penalty <= 0) {
				damage_penalty = 1;
				UnityEngine.Debug.LogError ("invalid series damage penalty value");
			}
			
			double damage_advantage
				= Math.Round (RefConfig.GetInstance ()
						.GetDouble ("battle_series_damage_advantage") * 0.01f, 2);
			if (damage_advantage <= 0) {
				damage_advantage = 1;
				UnityEngine.Debug.LogError ("invalid series damage advantage value");
			}
			
			// Keeps the comparison from the last pool processed, which decides how leftover damage
			// is scaled. It stays 0 (no scaling) if no pool had absorb left.
			int series_compare = 0;
			
			if (VersionConfig.IsPatchApplied ("renewal_series_damage")) {
				foreach (SeriesValue sv in list_target) {
					if (sv.AbsorbValue > 0) {
						series_compare = BattleSeriesComparer.Compare (series, sv.Series);
						if (series_compare < 0) {
							damage = (int)Math.Round (damage * damage_penalty, 2);
						} else if (series_compare > 0) {
							damage = (int)Math.Round (damage * damage_advantage, 2);
						}
						
						long calc_damage = 0;
						if (damage <= sv.AbsorbValue) {
							calc_damage = damage;
						} else {
							calc_damage = sv.AbsorbValue;
						}
						attack_to_host += calc_damage;
						
						sv.AbsorbValue -= (int)calc_damage;
						damage -= calc_damage;
						if (damage <= 0)
							break;
								
						// Undoes the scaling so the next pool applies its own factor to unscaled
						// damage.
						if (series_compare < 0) {
							damage = (int)Math.Round (damage / damage_penalty, 2);
						} else if (series_compare > 0) {
							damage = (int)Math.Round (damage / damage_advantage, 2);
						}
						if (damage <= 0) 
							break;
					}
				}
				
				if (damage > 0) {
					if (series_compare < 0) {
						damage = (int)Math.Round (damage * damage_penalty, 2);
					} else if (series_compare > 0) {
						damage = (int)Math.Round (damage * damage_advantage, 2);
					}
					attack_to_host += damage;
				}
			} else {
				// Scales the pool's capacity instead of the damage, with the compare arguments
				// swapped (pool series first). Leftover capacity is unscaled at 194, and the
				// credited damage is the drop in the stored value.
				foreach (SeriesValue sv in list_target) {
					if (sv.AbsorbValue > 0) {
						int absorb_value = 0;
						series_compare = BattleSeriesComparer.Compare (sv.Series, series);
						if (series_compare < 0) {
							absorb_value
								= (int)Math.Round (sv.AbsorbValue * damage_penalty, 2);
						} else if (series_compare > 0) {
							absorb_value
								= (int)Math.Round (sv.AbsorbValue * damage_advantage, 2);
						} else {
							absorb_value = sv.AbsorbValue;
						}
						
						if (absorb_value >= damage) {
							absorb_value -= ((int)damage);
							damage = 0;
						} else {
							damage -= absorb_value;
							absorb_value = 0;
						}
						
						if (absorb_value > 0) {
							if (series_compare < 0) {
								absorb_value
									= (int)Math.Round (absorb_value * (1 / damage_penalty), 2);
							} else if (series_compare > 0) {
								absorb_value
									= (int)Math.Round (absorb_value * (1 / damage_advantage), 2);
							}
						}
						
						attack_to_host += sv.AbsorbValue - absorb_value;
						
						sv.AbsorbValue = absorb_value;
						if (damage <= 0)
							break;
					}
				}
				
				// Because this compare has its arguments reversed, a negative result applies the
				// advantage factor and a positive one the penalty.
				if (damage > 0) {
					if (series_compare < 0) {
						damage = (int)Math.Round (damage * damage_advantage, 2);
					} else if (series_compare > 0) {
						damage = (int)Math.Round (damage * damage_penalty, 2);
					}
					attack_to_host += damage;
				}
			}
			
			return attack_to_host;
		}
		
		public void SetShieldDamage (long damage)
		{
			List<SeriesValue> list_target = new List<SeriesValue> ();
			list_target.AddRange (list_series.GetRange (0, list_series.Count - 1));
			SetDamage (damage, list_target);
		}
		
		public void SetHpDamage (long damage)
		{
			List<SeriesValue> list_target = new List<SeriesValue> ();
			list_target.Add (list_series [list_series.Count - 1]);
			SetDamage (damage, list_target);
		}
		
		/// <summary>
		/// Drains targets in order with no series scaling. Damage beyond all targets is discarded.
		/// </summary>
		private void SetDamage (long damage,
			List<SeriesValue> list_target)
		{
			foreach (SeriesValue sv in list_target) {
				if (sv.AbsorbValue > 0) {
					if (sv.AbsorbValue >= damage) {
						sv.AbsorbValue -= (int)damage;
						damage = 0;
					} else {
						damage -= sv.AbsorbValue;
						sv.AbsorbValue = 0;
					}
					
					if (damage <= 0)
						break;
				}
			}
		}
		
		/// <summary>
		/// Negative values drain the shields as SetShieldDamage does. Positive values refill
		/// shields newest first, skipping full ones and carrying any overflow on to the next
		/// shield.
		/// </summary>
		public void OffsetShield (int shield)
		{
			if (shield < 0) {
				SetShieldDamage (Math.Abs (shield));
			} else {
				// Reversing puts the host at index 0, which is skipped below. The second reverse
				// restores the order every other method relies on. For example, with shields A at
				// 50/50 and B at 10/40, a refill of 40 sets B to 40 with 10 left over. A is full,
				// so that 10 is dropped.
				list_series.Reverse ();
				
				for (int i = 0; i < list_series.Count; ++i) {
					if (i == 0)
						continue;
					
					SeriesValue series = list_series [i];
					
					if (series.AbsorbValue < series.MaxAbsorbValue) {
						series.AbsorbValue += shield;
						shield = 0;
						if (series.AbsorbValue > series.MaxAbsorbValue) {
							int over_shield_value = series.AbsorbValue - series.MaxAbsorbValue;
							series.AbsorbValue -= over_shield_value;
							shield += over_shield_value;
						}
					}
					
					if (shield <= 0)
						break;
				}
				
				list_series.Reverse ();
			}
		}
		
		/// <summary>
		/// Changes only the host, clamped to the range 0..MaxAbsorbValue.
		/// </summary>
		public void OffsetHp (int hp)
		{
			SeriesValue host = list_series [list_series.Count - 1];
			
			host.AbsorbValue += hp;
			host.AbsorbValue = Math.Min (host.AbsorbValue, host.MaxAbsorbValue);
			host.AbsorbValue = Math.Max (host.AbsorbValue, 0);
		}
	}
}
