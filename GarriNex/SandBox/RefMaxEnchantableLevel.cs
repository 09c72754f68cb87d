/*
 * Holds enchant cap rows for the reference data loader. StartParse empties the table, then
 * MakeNewRecord creates and files one blank record per key, and GetInstance looks up the loaded
 * table by name.
 */
using System.Collections.Generic;
using TelteLor.MiniJSON;
using TelteLor;

namespace GarriNex.SandBox
{
	/// <summary>
	/// Enchant cap rows, keyed by the raw key string. A duplicate key throws from Dictionary.Add.
	/// </summary>
	public class RefMaxEnchantableLevel : RefDataTable
	{
		public Dictionary<string, RefMaxEnchantableLevel_Record> _table_data=new Dictionary<string, RefMaxEnchantableLevel_Record>();

		public RefMaxEnchantableLevel()
		{
		}

		/// <summary>
		/// Nothing is cached here, so each call returns whatever table is currently registered
		/// under "ref_max_enchantable_level".
		/// </summary>
		public static RefMaxEnchantableLevel GetInstance()
		{
			return (RefMaxEnchantableLevel)RefData.GetInstance().GetRefTableData("ref_max_enchantable_level");
		}

		public override void StartParse()
		{
			_table_data.Clear();
		}

		public override RefDataRecord MakeNewRecord(string key)
		{
			RefMaxEnchantableLevel_Record record=new RefMaxEnchantableLevel_Record();
			// The record is filed before its fields are filled, so the dictionary holds it from
			// creation onward.
			_table_data.Add(key, record);
			return record;
		}

		public class RefMaxEnchantableLevel_Record:RefDataRecord
		{
			public int season_id=0;
			public int item_grade=0;
			public int max_enchantable_level=0;
		}
	}
}
