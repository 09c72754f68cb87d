/*
 * Maps a rune grade, the row key parsed as a byte, to its enchant cost. The constructor sets the
 * static instance that GetInstance returns, which stays null until a table is constructed.
 */
using System.Collections.Generic;
using TelteLor;
using TelteLor.MiniJSON;


namespace GarriNex.SandBox
{
	public class RefRuneGradeInfo : RefDataTable
	{
		public static RefRuneGradeInfo										instance;

		public Dictionary<byte, RefRuneGradeInfo_Record>					_table_data		= new Dictionary<byte, RefRuneGradeInfo_Record>();

		public RefRuneGradeInfo()
		{
			instance = this;
		}

		public override void StartParse()
		{
			_table_data.Clear();
		}

		public override RefDataRecord MakeNewRecord( string key )
		{
			RefRuneGradeInfo_Record new_record = new RefRuneGradeInfo_Record();
			// byte.Parse accepts 0 to 255 only; a negative or larger key throws.
			_table_data.Add( byte.Parse( key ), new_record );
			return new_record;
		}

		public static RefRuneGradeInfo GetInstance()
		{
			return instance;
		}

		/// <summary>
		/// Null for a grade with no row.
		/// </summary>
		public RefRuneGradeInfo_Record Get( byte grade )
		{
			RefRuneGradeInfo_Record rr = null;
			_table_data.TryGetValue( grade, out rr );
			return rr;
		}

		//!--------------------------------------------------------------------------------
		//! class definition
		//!--------------------------------------------------------------------------------
		public class RefRuneGradeInfo_Record : RefDataRecord	
		{										
			public sec_byte		grade;
			public sec_long		enchant_cost;

			public RefRuneGradeInfo_Record()
			{
			}


			public override void Parse( JsonDic ref_data_row )
			{
				// The int column is narrowed to byte before converting to sec_byte, and the long
				// column is converted to sec_long.
				grade = (sec_byte)(byte)ref_data_row.GetInt( "grade" );
				enchant_cost = (sec_long)ref_data_row.GetLong( "enchant_cost" );
			}
		}
	}
}
