/*
 * Maps a grade difference, stored as a signed byte key, to a penalty rate. The constructor stores
 * the object in the static instance, so GetInstance returns the most recently constructed table,
 * or null before one exists.
 */
using System.Collections.Generic;
using TelteLor;
using TelteLor.MiniJSON;
using GarriNex.SandBox;


namespace GarriNex.SandBox
{
	public class RefRuneEnchantPenalty : RefDataTable
	{
		public static RefRuneEnchantPenalty									instance;

		public Dictionary<sbyte, RefRuneEnchantPenalty_Record>				_table_data		= new Dictionary<sbyte, RefRuneEnchantPenalty_Record>();

		public RefRuneEnchantPenalty()
		{
			instance = this;
		}

		public override void StartParse()
		{
			_table_data.Clear();
		}

		public override RefDataRecord MakeNewRecord( string key )
		{
			RefRuneEnchantPenalty_Record new_record = new RefRuneEnchantPenalty_Record();
			// sbyte.Parse accepts only -128 to 127 and throws OverflowException outside that
			// range, so a key such as 200 fails the load.
			_table_data.Add( sbyte.Parse( key ), new_record );
			return new_record;
		}

		public static RefRuneEnchantPenalty GetInstance()
		{
			return instance;
		}

		/// <summary>
		/// Null when the difference has no row.
		/// </summary>
		public RefRuneEnchantPenalty_Record Get( sbyte diff_grade )
		{
			RefRuneEnchantPenalty_Record rr = null;
			_table_data.TryGetValue( diff_grade, out rr );
			return rr;
		}

		//!--------------------------------------------------------------------------------
		//! class definition
		//!--------------------------------------------------------------------------------
		public class RefRuneEnchantPenalty_Record : RefDataRecord	
		{										
			public sbyte	diff_grade;
			public double	penalty_rate;

			public RefRuneEnchantPenalty_Record()
			{
			}

			public override void Parse( JsonDic ref_data_row )
			{

				diff_grade = (sbyte)ref_data_row.GetInt( "diff_grade" );
				penalty_rate = ref_data_row.GetDouble( "penalty_rate" );
			}
		}
	}
}
