/*
 * Maps an item id, the row key parsed as an integer, to the main option a rune gets. Rows are
 * created by MakeNewRecord and filled by the Parse override, which reads its three columns by name
 * instead of calling the base parser.
 */
using System.Collections.Generic;
using TelteLor;
using TelteLor.MiniJSON;
using GarriNex.SandBox;


namespace GarriNex.SandBox
{
	public class RefRuneAssignMainOption : RefDataTable
	{
		public Dictionary<int, RefRuneAssignMainOption_Record>		table_data			= new Dictionary<int, RefRuneAssignMainOption_Record>();

		public RefRuneAssignMainOption()
		{
		}

		public static RefRuneAssignMainOption GetInstance()
		{
			return (RefRuneAssignMainOption)RefData.GetInstance().GetRefTableData( "ref_rune_assign_main_option" );
		}

		public override void StartParse()
		{
			table_data.Clear();
		}

		public override RefDataRecord MakeNewRecord( string key )
		{
			RefRuneAssignMainOption_Record new_record = new RefRuneAssignMainOption_Record();
			// int.Parse throws on a non-numeric key. Get looks rows up by this key, not by the
			// parsed item_ref_id column.
			table_data.Add( int.Parse( key ), new_record );
			return new_record;
		}

		/// <summary>
		/// Returns null when no row has this id, since TryGetValue leaves rr at its default.
		/// </summary>
		public RefRuneAssignMainOption_Record Get( int item_ref_id )
		{
			RefRuneAssignMainOption_Record rr = null;
			table_data.TryGetValue( item_ref_id, out rr );
			return rr;
		}

		//!--------------------------------------------------------------------------------
		//! class definition
		//!--------------------------------------------------------------------------------
		public class RefRuneAssignMainOption_Record : RefDataRecord	
		{										
			public int		item_ref_id;
			public int		option_type;
			public int		option_value;

			public RefRuneAssignMainOption_Record()
			{
			}


			public override void Parse( JsonDic ref_data_row )
			{
				item_ref_id = ref_data_row.GetInt( "item_ref_id" );
				option_type = ref_data_row.GetInt( "option_type" );
				option_value = ref_data_row.GetInt( "option_value" );
			}
		}
	}
}
