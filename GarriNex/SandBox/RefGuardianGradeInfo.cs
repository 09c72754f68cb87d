/*
 * Keeps per-grade guardian rows, including rune slot counts and costs, keyed by grade as a byte.
 * It also keeps a map from total rune slot count to the lowest grade with that total. The
 * constructor publishes itself as the static instance, which GetInstance returns directly. Each
 * record converts its JSON row in Parse, and PostLinkDatas fills the slot map from _table_data
 * through AddRuneSlotOpenConditionGrade.
 */
using TelteLor;

using System.Collections.Generic;

namespace GarriNex.SandBox
{
	public class RefGuardianGradeInfo : RefDataTable
	{
		public class RefGuardianGradeInfo_Record : RefDataRecord {
			public sec_byte grade;
			public sec_byte base_rune_slot_count;
			public sec_byte extended_rune_slot_count;
			public sec_long extend_rune_slot_cost;
			public sec_byte req_guardian_grade_to_extend;
			public sec_long evolution_cost;
			
			public override void Parse(TelteLor.MiniJSON.JsonDic ref_data_row)
			{
				grade 						= (TelteLor.sec_byte)(byte)ref_data_row.GetInt("grade");
				base_rune_slot_count		= (TelteLor.sec_byte)(byte)ref_data_row.GetInt("base_rune_slot_count");
				// Read as a long and cast to byte, so only the low 8 bits survive.
				extended_rune_slot_count 	= (TelteLor.sec_byte)(byte)ref_data_row.GetLong("extended_rune_slot_count");
				extend_rune_slot_cost 		= (TelteLor.sec_long)ref_data_row.GetLong("extend_rune_slot_cost");
				req_guardian_grade_to_extend= (TelteLor.sec_byte)(byte)ref_data_row.GetInt("req_guardian_grade_to_extend");
				evolution_cost 				= (TelteLor.sec_long)ref_data_row.GetLong("evolution_cost");
			}
		}
		
		public Dictionary<byte, RefGuardianGradeInfo_Record>				_table_data = new Dictionary<byte, RefGuardianGradeInfo_Record>();
		private Dictionary<int, byte>										_slotindex_open_grade = new Dictionary<int, byte>();
		
		/// <summary>
		/// Set by the constructor, so GetInstance returns the most recently constructed table; it
		/// is null before any table is made.
		/// </summary>
		static public RefGuardianGradeInfo instance;
		
		public RefGuardianGradeInfo()
		{
			instance = this;
		}
		
		
		public override void StartParse()
		{
			// _slotindex_open_grade is not cleared here; PostLinkDatas only adds entries or lowers
			// them.
			_table_data.Clear();
		}
		
		public override RefDataRecord MakeNewRecord(string key)
		{
			RefGuardianGradeInfo_Record new_data = new RefGuardianGradeInfo_Record();
			// byte.Parse throws on keys that are non-numeric or outside 0 to 255; Add throws on a
			// repeated grade.
			_table_data.Add(byte.Parse(key), new_data);
			return new_data;
		}
		
		static public RefGuardianGradeInfo GetInstance()
		{
			return instance;
		}		
		
		public RefGuardianGradeInfo_Record Get(byte grade)
		{
			RefGuardianGradeInfo_Record find_data = null;
			_table_data.TryGetValue(grade, out find_data);
			return find_data;
		}
		
		
		/// <summary>
		/// Keeps the lowest grade per slot count: grade 5 then grade 3 for the same count leaves 3,
		/// and grade 3 then grade 5 also leaves 3.
		/// </summary>
		void AddRuneSlotOpenConditionGrade(int slot_index, byte grade_new)
		{
			byte grade_old;
			if (_slotindex_open_grade.TryGetValue(slot_index, out grade_old))
			{
				if (grade_old > grade_new)
					_slotindex_open_grade [slot_index] = grade_new;
			}
			else
				_slotindex_open_grade.Add(slot_index, grade_new);
		}
		public override void PostLinkDatas()
		{
			// The slot key is base plus extended count. Grade 3 with 2 base slots and 1 extended
			// slot maps slot count 3 to grade 3, unless a lower grade has the same total.
			foreach (KeyValuePair<byte, RefGuardianGradeInfo_Record >pair in _table_data)
				AddRuneSlotOpenConditionGrade((byte)pair.Value.base_rune_slot_count + (byte)pair.Value.extended_rune_slot_count, pair.Key);
			
		}
		
		/// <summary>
		/// Only exact totals recorded by PostLinkDatas match; any other slot index returns 0.
		/// </summary>
		public byte GetRuneSlotOpenConditionGrade(int slot_index)
		{
			byte grade = 0;
			_slotindex_open_grade.TryGetValue(slot_index, out grade);

			return grade;
		}
			
		
	}
}
