/*
 * Holds scheduled event timetable rows under a composite string key and groups them by the event
 * id at the start of that key. StartParse resets both collections. MakeNewRecord adds each row to
 * the table and to its event's list, and GetTimetable hands back that list, logging an error when
 * the event has none.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GarriNex.SandBox
{
	public class RefEventScheduledTimetable : RefDataTable
	{
		public Dictionary<string, RefEventScheduledTimetable_Record> _table_data = new Dictionary<string, RefEventScheduledTimetable_Record>();
        /// <summary>
        /// The lists share record objects with _table_data and keep rows in MakeNewRecord call
        /// order; nothing sorts them by seq or start_time.
        /// </summary>
        private Dictionary<int, List<RefEventScheduledTimetable_Record>> event_timetable = new Dictionary<int, List<RefEventScheduledTimetable_Record>>();
		public RefEventScheduledTimetable(){ }
	    public static RefEventScheduledTimetable GetInstance()
	    {
			return RefData.GetInstance().GetRefTableData("ref_event_scheduled_timetable") as RefEventScheduledTimetable;
	    }
	    public override void StartParse()
	    {
	        _table_data.Clear();
	        event_timetable.Clear();
	    }
	    public override RefDataRecord MakeNewRecord(string key)
	    {
	        RefEventScheduledTimetable_Record row = new RefEventScheduledTimetable_Record();
	        _table_data.Add(key, row);

            string[] arrKey = key.Split(':');
            // For key "4002:3" the row joins the list for event 4002. A key without a colon is
            // parsed whole, and a non-numeric prefix makes int.Parse throw.
            int nEventRefId = int.Parse(arrKey[0]);

            List<RefEventScheduledTimetable_Record> listRec = null;
            if (!event_timetable.TryGetValue(nEventRefId, out listRec))
            {
                listRec = new List<RefEventScheduledTimetable_Record>();
                event_timetable.Add(nEventRefId, listRec);
            }

            listRec.Add(row);

	        return row;
	    }
        public List<RefEventScheduledTimetable_Record> GetTimetable(int event_ref_id)
        {
            List<RefEventScheduledTimetable_Record> rec = null;
            // The list returned is the stored one, so changes made by a caller persist in the
            // grouping.
            if (!event_timetable.TryGetValue(event_ref_id, out rec))
            {
                Debug.LogError("invalid event_ref_id : " + event_ref_id);
                return null;
            }
            return rec;
        }

        

        public class RefEventScheduledTimetable_Record : RefDataRecord
        {
            public int event_ref_id;
	        public int seq;
	        public int schedule_type;
	        public string start_time;
	        public string end_time;
	        public int min_keep;
	        public int min_interval;
        }
    }
}
