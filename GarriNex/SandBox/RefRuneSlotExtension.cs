/*
 * Holds slot-extension cost rows keyed by the raw row key string and looks them up by guardian
 * grade and slot sequence.
 */
using System.Collections.Generic;
using TelteLor;
using TelteLor.MiniJSON;


namespace GarriNex.SandBox
{
	public class RefRuneSlotExtension : RefDataTable
	{
		public Dictionary<string, RefRuneSlotExtension_Record>	table_data			= new Dictionary<string, RefRuneSlotExtension_Record>();

		public RefRuneSlotExtension()
		{
		}

		public static RefRuneSlotExtension GetInstance()
		{
			return (RefRuneSlotExtension)RefData.GetInstance().GetRefTableData( "ref_rune_slot_extension" );
		}

		public override void StartParse()
		{
			table_data.Clear();
		}

		public override RefDataRecord MakeNewRecord( string key )
		{
			RefRuneSlotExtension_Record new_record = new RefRuneSlotExtension_Record();
			table_data.Add( key, new_record );
			return new_record;
		}

		public RefRuneSlotExtension_Record Get( byte grade, int seq )
		{
			// Grade 2 and seq 1 give the key "2:1". A lookup hits only when row keys are written
			// in that same form; otherwise null is returned.
			string key = grade + ":" + seq;

			RefRuneSlotExtension_Record rr = null;
			table_data.TryGetValue( key, out rr );
			return rr;
		}

		//!--------------------------------------------------------------------------------
		//! class definition
		//!--------------------------------------------------------------------------------
		public class RefRuneSlotExtension_Record : RefDataRecord	
		{										
			public byte		guardian_grade; 		
			public int		extend_slot_seq; 		
			public long		cost; 		
			public byte		require_guardian_grade; 

			public RefRuneSlotExtension_Record()
			{
			}
		}
	}
}
