/*
 * Holds quest sub-objective rows; GetSubs collects one quest's rows by a full scan and sorts them
 * by sequence. RefQuestMain stores that array as _sub_list. Its index order is therefore the
 * sequence order used by _GetSubDesc, _GetSubStatus and the first three parameter slots.
 */
using System.Collections.Generic;


namespace GarriNex.SandBox
{
	public class RefQuestSub : RefDataTable
	{
		public Dictionary<string, RefQuestSub_Record>	_table_data			= new Dictionary<string, RefQuestSub_Record>();

		public RefQuestSub()
		{
		}

		public override void StartParse()
		{
			_table_data.Clear();
		}

		public override RefDataRecord MakeNewRecord( string key )
		{
			RefQuestSub_Record new_record = new RefQuestSub_Record();
			_table_data.Add( key, new_record );
			return new_record;
		}

		public static RefQuestSub GetInstance()
		{
			return (RefQuestSub)RefData.GetInstance().GetRefTableData( "ref_quest_sub" );
		}

		public static RefQuestSub_Record[] GetSubs( int quest_ref_id )
		{
			List<RefQuestSub_Record> subs = new List<RefQuestSub_Record>();
			foreach ( var pair in GetInstance()._table_data )
			{
				if ( pair.Value.quest_ref_id == quest_ref_id )
					subs.Add( pair.Value );
			}

			// Sort is not stable, so two rows with the same sequence may come back in either
			// order.
			subs.Sort( new Compare_Seq() );
			return subs.ToArray();
		}

		//!--------------------------------------------------------------------------------
		//! class definition
		//!--------------------------------------------------------------------------------
		public class Compare_Seq : IComparer<RefQuestSub_Record>
		{
			/// <summary>
			/// Orders ascending by sequence by comparing rather than subtracting, so large values
			/// cannot overflow the result.
			/// </summary>
			public int Compare( RefQuestSub_Record a,
							    RefQuestSub_Record b )
			{
				if (a.sequence < b.sequence )
				{
					return -1;
				}
				if (a.sequence > b.sequence )
				{
					return 1;
				}

				return 0;
			}
		}

		public class RefQuestSub_Record : RefDataRecord	
		{
			public int		quest_ref_id;
			public int		sequence;
			public int		complete_type;
			public int		assoc_map_ref_id;
			public int		target_ref_id;
			public int		target_count;
			public int		script_text_ref_id1;
			public int		script_text_ref_id2;
			public int		script_text_ref_id3;
			public int		boss_script_enter_ref_id;
			public int		boss_script_dead_ref_id;

			public RefQuestSub_Record()
			{
			}
		}
	}
}
