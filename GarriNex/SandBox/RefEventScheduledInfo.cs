/*
 * Holds scheduled event info rows under a composite string key and indexes them by the event id
 * written before the first colon. StartParse empties both the table and the index. MakeNewRecord
 * adds each row to both, and GetInfo returns an event's rows straight from the index.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GarriNex.SandBox
{
	public class RefEventScheduledInfo : RefDataTable
	{
		public Dictionary<string, RefEventScheduledInfo_Record> _table_data = new Dictionary<string, RefEventScheduledInfo_Record>();
        /// <summary>
        /// These lists share record objects with _table_data; rows appear in the order
        /// MakeNewRecord was called.
        /// </summary>
        private Dictionary<int, List<RefEventScheduledInfo_Record>> _event_info = new Dictionary<int, List<RefEventScheduledInfo_Record>>();

        public RefEventScheduledInfo() { }
	    public static RefEventScheduledInfo GetInstance()
	    {
			return RefData.GetInstance().GetRefTableData("ref_event_scheduled_info") as RefEventScheduledInfo;
	    }
	    public override void StartParse()
	    {
	        _table_data.Clear();
	        _event_info.Clear();
	    }
	    public override RefDataRecord MakeNewRecord(string key)
	    {
	        RefEventScheduledInfo_Record row = new RefEventScheduledInfo_Record();
	        _table_data.Add(key, row);

            string[] arrKey = key.Split(':');
            // For key "2005:1" the rows land under event 2005. A non-numeric prefix makes
            // int.Parse throw after the row is already in _table_data.
            int nEventRefId = int.Parse(arrKey[0]);

            List<RefEventScheduledInfo_Record> listRec = null;

            if (!_event_info.TryGetValue(nEventRefId, out listRec))
            {
                listRec = new List<RefEventScheduledInfo_Record>();
                _event_info.Add(nEventRefId, listRec);
            }
            listRec.Add(row);
	        return row;
	    }

        public List<RefEventScheduledInfo_Record> GetInfo(int event_ref_id)
        {
            List<RefEventScheduledInfo_Record> rec = null;

            // The returned list is the stored one, not a copy.
            if (!_event_info.TryGetValue(event_ref_id, out rec))
            {   //이벤트 정책에 대한 정보가 없의 경우 호출
                return null;
            }

            return rec;
        }

        public class RefEventScheduledInfo_Record : RefDataRecord
        {
            public int event_ref_id;
	        public int season_id;
	        public int floor;
	        public int stage_count;
        }
    }
}
