/*
 * Holds event condition rows under a composite string key and also groups them by event id, taken
 * from the text before the first colon of the key. StartParse clears both collections together so
 * they stay in step. GetCondition returns one event's group without scanning the table.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GarriNex.SandBox
{
	public class RefEventScheduledCondition : RefDataTable
	{
		public Dictionary<string, RefEventScheduledCondition_Record> _table_data = new Dictionary<string, RefEventScheduledCondition_Record>();
        /// <summary>
        /// The lists here hold the same record objects as _table_data, so each row is reachable
        /// from both collections.
        /// </summary>
        private Dictionary<int, List<RefEventScheduledCondition_Record>> _event_condition = new Dictionary<int, List<RefEventScheduledCondition_Record>>();

        public RefEventScheduledCondition() { }
	    public static RefEventScheduledCondition GetInstance()
	    {
			return RefData.GetInstance().GetRefTableData("ref_event_scheduled_condition") as RefEventScheduledCondition;
	    }
	    public override void StartParse()
	    {
	        _table_data.Clear();
	        _event_condition.Clear();
	    }
	    public override RefDataRecord MakeNewRecord(string key)
	    {
	        RefEventScheduledCondition_Record row = new RefEventScheduledCondition_Record();
	        _table_data.Add(key, row);

            string[] arrKey = key.Split(':');
            // For key "1001:2" the event id is 1001, and a key with no colon is parsed whole. The
            // id comes from the key text, not from the record's event_ref_id field.
            int nEventRefId = int.Parse(arrKey[0]);

            List<RefEventScheduledCondition_Record> listRec = null;

            if (!_event_condition.TryGetValue(nEventRefId, out listRec))
            {
                listRec = new List<RefEventScheduledCondition_Record>();
                _event_condition.Add(nEventRefId, listRec);
            }
            listRec.Add(row);
	        return row;
	    }

        public List<RefEventScheduledCondition_Record> GetCondition(int event_ref_id)
        {
            List<RefEventScheduledCondition_Record> rec = null;

            // The stored list itself is returned, so a caller that changes it changes the grouping
            // for every later caller.
            if (!_event_condition.TryGetValue(event_ref_id, out rec))
            {   //이벤트 정책에 대한 정보가 없의 경우 호출
                return null;
            }

            return rec;
        }

        public class RefEventScheduledCondition_Record : RefDataRecord
        {
            public int event_ref_id;
	        public int condition_info;
	        public int condition_param;
        }
    }
}
