/*
 * Holds quest dialogue rows and returns, for one quest, its rows sorted by sequence. Each row can
 * turn its text into lines for a character class. GetScript scans the whole table for a matching
 * quest_ref_id, so its cost grows with table size; RefQuestMain calls it once per quest while
 * linking.
 */
using System.Collections.Generic;


namespace GarriNex.SandBox
{
	public class RefQuestScript : RefDataTable
	{
		public Dictionary<string, RefQuestScript_Record>	_table_data		= new Dictionary<string, RefQuestScript_Record>();

		public RefQuestScript()
		{
		}

		public override void StartParse()
		{
			_table_data.Clear();
		}

		public override RefDataRecord MakeNewRecord( string key )
		{
			RefQuestScript_Record new_record = new RefQuestScript_Record();
			_table_data.Add( key, new_record );
			return new_record;
		}

		public static RefQuestScript GetInstance()
		{
			return (RefQuestScript)RefData.GetInstance().GetRefTableData( "ref_quest_script" );
		}

		public static RefQuestScript_Record[] GetScript( int quest_ref_id )
		{
			List<RefQuestScript_Record> scripts = new List<RefQuestScript_Record>();
			foreach ( var pair in GetInstance()._table_data )
			{
				if ( pair.Value.quest_ref_id == quest_ref_id )
					scripts.Add( pair.Value );
			}

			// List.Sort is not stable, so rows sharing a sequence come back in no guaranteed
			// order.
			scripts.Sort( new CompareScript() );
			return scripts.ToArray();
		}

		//!--------------------------------------------------------------------------------
		//! class definition
		//!--------------------------------------------------------------------------------
		public class CompareScript : IComparer<RefQuestScript_Record>
		{
			public int Compare( RefQuestScript_Record a,
							    RefQuestScript_Record b )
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


		public class RefQuestScript_Record : RefDataRecord
		{
			public int		quest_ref_id; 		
			public int		sequence;
			public int		type;
			public int		script_id1;
			public int		script_id2;
			public int		script_id3;

			public RefQuestScript_Record()
			{
			}

			static string[]		s_split_sep			= new string[] { "##" };

			/// <summary>
			/// Begin-and-accept rows use script_id1 for every class. Completion rows use
			/// script_id1, script_id2 or script_id3 for warrior, archer or sorceress. Any other
			/// type, or another class on a completion row, returns null. The text is split at each
			/// "##" with empty pieces dropped.
			/// </summary>
			public string[] _GetScript( int char_class )
			{
				if ( this.type == (byte)QuestManager.ScriptType.BEGIN_AND_ACCEPT )
					return RefGameText.GetDesc( this.script_id1 ).Split( s_split_sep, System.StringSplitOptions.RemoveEmptyEntries );

				if ( this.type == (byte)QuestManager.ScriptType.COMPLETION )
				{
					if ( char_class == (byte)ClassType.WARRIOR )
						return RefGameText.GetDesc( this.script_id1 ).Split( s_split_sep, System.StringSplitOptions.RemoveEmptyEntries );
					else if ( char_class == (byte)ClassType.ARCHER )
						return RefGameText.GetDesc( this.script_id2 ).Split( s_split_sep, System.StringSplitOptions.RemoveEmptyEntries );
					else if ( char_class == (byte)ClassType.SORCERESS )
						return RefGameText.GetDesc( this.script_id3 ).Split( s_split_sep, System.StringSplitOptions.RemoveEmptyEntries );
				}

				return null;
			}
		}
	}
}
