using System.Collections.Generic;
using TelteLor.MiniJSON;

namespace GarriNex.SandBox
{
	/// <summary>
	/// Maps monster ids to event records, with each row registered by its numeric key.
	/// </summary>
	public class RefMonsterEvent : RefDataTable
	{
		public class RefMonsterEvent_Record:RefDataRecord
		{
			public int monster_ref_id;
			public int condition_turn;
		}

		private Dictionary<int, RefMonsterEvent_Record> table_data=new Dictionary<int, RefMonsterEvent_Record>();

		public RefMonsterEvent()
		{
		}

		public static RefMonsterEvent GetInstance()
		{
			return (RefMonsterEvent)RefData.GetInstance().GetRefTableData("ref_monster_event");
		}

		public override void StartParse()
		{
			table_data.Clear();
		}

		public override RefDataRecord MakeNewRecord(string key)
		{
			RefMonsterEvent_Record record=new RefMonsterEvent_Record();
			table_data.Add(int.Parse(key), record);
			return record;
		}

		/// <summary>
		/// Returns null when the id has no record, since TryGetValue leaves the default.
		/// </summary>
		public RefMonsterEvent_Record Get(int monster_ref_id)
		{
			RefMonsterEvent_Record rec=null;
			table_data.TryGetValue(monster_ref_id, out rec);
			return rec;
		}

	}
}
