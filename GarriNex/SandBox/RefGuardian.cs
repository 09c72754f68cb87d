/*
 * Holds guardian definitions keyed by integer ref_id, plus four derived indexes: by grade, by
 * type, by usage type, and by evolution group then grade. Each record fills its own fields from a
 * JSON row in Parse. StartParse clears every map, MakeNewRecord parses the key into the ref_id
 * map, and PostLinkDatas rebuilds the indexes from that map. Index lookups therefore reflect only
 * the records present when PostLinkDatas last ran. The static GetGuardian reads through
 * GetInstance, while the index getters work on the instance.
 */
using System;
using System.Collections.Generic;

using TelteLor;

namespace GarriNex.SandBox
{
	public class RefGuardian : RefDataTable
	{
		// usage_type: 1 normal, 2 material (no equip slots).
		public static class UsageType { public const int Normal = 1, Material = 2, Event = 3, RuneShared = 4, Attack = 5, Possession = 6, SELLING = 7; }
		/// <summary>
		/// Reuses UsageType.Attack (5), so the two stay equal if UsageType is renumbered.
		/// </summary>
		public static class Guardian_UsageType { public const int Attack = UsageType.Attack; }
		/// <summary>
		/// Possession takes its value, 6, from UsageType.Possession.
		/// </summary>
		public enum Guardian_usage_type { Possession = UsageType.Possession }
		public enum Selectable_Product { FREE_EVENT }

		public class RefGuardian_Record : RefDataRecord
		{
			public sec_int ref_id;
			public sec_int season_id;
			public sec_int evolution_group_id;
			public sec_int grade;
			public sec_int sell_price;
			public sec_int type; 
			public sec_int usage_type;
			public sec_int class_type;
			public sec_int cost;
			public sec_int perf_level;
			public sec_int max_enchantable_level;
			public sec_int garrinex_type;
			public sec_int attack;
			public sec_int shield;
			public sec_double critical_rate;
			public sec_double critical_damage_rate;
			public sec_int skill_id1;
			public sec_int skill_id2;
			public sec_int skill_id3;
			public sec_int skill_id4;
			public sec_string icon;
			public sec_string resource;
			public sec_int script_trade;
			public sec_int script_summoned;
			public sec_string book_reg_time;
			
			/// <summary>
			/// Reads every field by its column name. book_reg_time is read only when the column
			/// exists; otherwise it keeps its prior value, which for a fresh record is the field's
			/// default.
			/// </summary>
			public override void Parse(TelteLor.MiniJSON.JsonDic ref_data_row)
			{
				ref_id = ref_data_row.GetInt("ref_id");
				season_id = ref_data_row.GetInt("season_id");				
				evolution_group_id = ref_data_row.GetInt("evolution_group_id");
				grade = ref_data_row.GetInt("grade");
				sell_price = ref_data_row.GetInt("sell_price");
				type = ref_data_row.GetInt("type");
				usage_type = ref_data_row.GetInt("usage_type");
				class_type = ref_data_row.GetInt("class_type");
				
				cost = ref_data_row.GetInt("cost");
				perf_level = ref_data_row.GetInt("perf_level");
				max_enchantable_level = ref_data_row.GetInt("max_enchantable_level");
				garrinex_type = ref_data_row.GetInt("garrinex_type");

				attack = ref_data_row.GetInt("attack");
				shield = ref_data_row.GetInt("shield");
				critical_rate = ref_data_row.GetDouble("critical_rate");
				critical_damage_rate = ref_data_row.GetDouble("critical_damage_rate");

				skill_id1 = ref_data_row.GetInt("skill_id1");
				skill_id2 = ref_data_row.GetInt("skill_id2");
				skill_id3 = ref_data_row.GetInt("skill_id3");
				skill_id4 = ref_data_row.GetInt("skill_id4");
				
				icon = ref_data_row.GetString("icon");
				resource = ref_data_row.GetString("resource");
				script_trade = ref_data_row.GetInt("script_trade");
				script_summoned = ref_data_row.GetInt("script_summoned");				
				
				if ( ref_data_row.ContainsKey("book_reg_time") )
					book_reg_time = ref_data_row.GetString("book_reg_time");
			}
		}
		
		
		/// <summary>
		/// Primary store keyed by ref_id; the four index maps below hold references to these same
		/// record objects.
		/// </summary>
		public Dictionary<int, RefGuardian_Record> 							_table_data = new Dictionary<int, RefGuardian_Record>();
		public Dictionary<int, List<RefGuardian_Record>> 					_table_data_by_grade = new Dictionary<int, List<RefGuardian_Record>>();
		public Dictionary<int, List<RefGuardian_Record>>					_table_data_by_series = new Dictionary<int, List<RefGuardian_Record>>();
		public Dictionary<int, List<RefGuardian_Record>>					_table_data_by_usage_type = new Dictionary<int, List<RefGuardian_Record>>();
		/// <summary>
		/// The outer key is evolution_group_id and the inner key is grade, so each group holds at
		/// most one record per grade.
		/// </summary>
		public Dictionary<int, Dictionary<int, RefGuardian_Record>>			_table_data_by_evolution_group = new Dictionary<int, Dictionary<int, RefGuardian_Record>>();
		
		public RefGuardian()
		{
		}

		public static RefGuardian GetInstance()
		{
			return RefData.GetInstance().GetRefTableData("ref_guardian") as RefGuardian;
		}

		/// <summary>
		/// Static shortcut to the instance's ref_id map; an unknown id returns null.
		/// </summary>
		public static RefGuardian_Record GetGuardian(int ref_id)
		{
			RefGuardian_Record find_data = null;
			if(GetInstance()._table_data.TryGetValue(ref_id, out find_data) == true)
				return find_data;
			else
				return null;
		}		
		
		public override void StartParse()
		{
			_table_data.Clear();
			_table_data_by_grade.Clear();
			_table_data_by_series.Clear();
			_table_data_by_usage_type.Clear();
			_table_data_by_evolution_group.Clear();
		}
		
		public override RefDataRecord MakeNewRecord(string key)
		{
			RefGuardian_Record new_data = new RefGuardian_Record();
			// Int32.Parse throws on a non-numeric key, and Add throws if the same ref_id arrives
			// twice.
			_table_data.Add(Int32.Parse(key), new_data);
			return new_data;
		}
		
		public override void PostLinkDatas()
		{
			// Clearing first makes a repeated call rebuild the indexes instead of appending
			// duplicates to the old lists.
			_table_data_by_grade.Clear();
			_table_data_by_series.Clear();
			_table_data_by_usage_type.Clear();
			_table_data_by_evolution_group.Clear();
			
			foreach(RefGuardian_Record record in _table_data.Values)	{
				// For GetGuardiansByGrade()
				List<RefGuardian_Record> by_grade = null;
				if (_table_data_by_grade.TryGetValue(record.grade, out by_grade) == false){
					by_grade = new List<RefGuardian_Record>();
					_table_data_by_grade.Add(record.grade, by_grade);
				}
				by_grade.Add(record);
				
				//  For GetGuardiansBySeries()
				List<RefGuardian_Record> by_series = null;
				// The series index is keyed by the record's type field, so GetGuardiansBySeries
				// expects a type value.
				if ( _table_data_by_series.TryGetValue(record.type, out by_series) == false ){
					by_series = new List<RefGuardian_Record>();
					_table_data_by_series.Add(record.type, by_series);
				}
				by_series.Add(record);
				
				// For GetGuardiansByUsageType()
				List<RefGuardian_Record> by_usage_type = null;
				if ( _table_data_by_usage_type.TryGetValue(record.usage_type, out by_usage_type) == false ){
					by_usage_type = new List<RefGuardian_Record>();
					_table_data_by_usage_type.Add(record.usage_type, by_usage_type);
				}
				by_usage_type.Add(record);
				
				// For GetGuardianByEvolutionGroup()
				Dictionary<int, RefGuardian_Record> by_evolution_group = null;
				if ( _table_data_by_evolution_group.TryGetValue(record.evolution_group_id, out by_evolution_group) == false ) {
					by_evolution_group = new Dictionary<int, RefGuardian_Record>();
					_table_data_by_evolution_group.Add(record.evolution_group_id, by_evolution_group);					
				}
				// Add throws if two records share both evolution_group_id and grade. For example,
				// two grade 3 rows in group 10 raise an exception midway and leave the indexes
				// partly built.
				by_evolution_group.Add(record.grade, record);				
			}		
		}
		
		/// <summary>
		/// Returns the stored list itself, or null when no record has that grade; changes made to
		/// the returned list alter the index.
		/// </summary>
		public List<RefGuardian_Record> GetGuardiansByGrade(int grade)
		{
			List<RefGuardian_Record> find_list = null;
			_table_data_by_grade.TryGetValue(grade, out find_list);
			return find_list;
		}
		
		/// <summary>
		/// Same contract as GetGuardiansByGrade, with the lookup keyed by the type value.
		/// </summary>
		public List<RefGuardian_Record> GetGuardiansBySeries(int series)
		{
			List<RefGuardian_Record> found = null;
			_table_data_by_series.TryGetValue(series, out found);
			return found;
		}
		
		/// <summary>
		/// Returns the shared list for that usage type, or null if no record uses it.
		/// </summary>
		public List<RefGuardian_Record> GetGuardiansByUsageType(int usage_type)
		{
			List<RefGuardian_Record> found = null;
			_table_data_by_usage_type.TryGetValue(usage_type, out found);
			return found;
		}
		
		/// <summary>
		/// A two-step lookup: group 10 and grade 3 find the inner map for group 10, then its grade
		/// 3 entry. A missing group or a missing grade yields null.
		/// </summary>
		public RefGuardian_Record GetGuardianByEvolutionGroup(int group_id, int grade)
		{
			Dictionary<int, RefGuardian_Record> by_evolution_group = null;
			if ( _table_data_by_evolution_group.TryGetValue(group_id, out by_evolution_group) == false )
				return null;
			
			RefGuardian_Record found = null;
			by_evolution_group.TryGetValue(grade, out found);
			return found;
		}
	}

}
