/*
 * Holds scheduled event reward rows under a composite string key and groups them by the event id
 * before the first colon of that key. StartParse clears both collections, MakeNewRecord files each
 * row in both, and GetReward returns one event's group.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GarriNex.SandBox
{
	public class RefEventScheduledReward : RefDataTable
	{
		public Dictionary<string, RefEventScheduledReward_Record> _table_data = new Dictionary<string, RefEventScheduledReward_Record>();
        /// <summary>
        /// Each list keeps the rows in MakeNewRecord call order, not sorted by seq, and shares its
        /// record objects with _table_data.
        /// </summary>
        private Dictionary<int, List<RefEventScheduledReward_Record>> event_reward = new Dictionary<int, List<RefEventScheduledReward_Record>>();

		
		public RefEventScheduledReward(){ }
	    public static RefEventScheduledReward GetInstance()
	    {
			return RefData.GetInstance().GetRefTableData("ref_event_scheduled_reward") as RefEventScheduledReward;
	    }
	    public override void StartParse()
	    {
	        _table_data.Clear();
	        event_reward.Clear();
	    }
	    public override RefDataRecord MakeNewRecord(string key)
	    {
	        RefEventScheduledReward_Record row = new RefEventScheduledReward_Record();
	        _table_data.Add(key, row);

            string[] arrKey = key.Split(':');
            // For key "3001:4" the row is grouped under event 3001. The grouping reads the key
            // text, not the record's event_ref_id field.
            int nEventRefId = int.Parse(arrKey[0]);

            List<RefEventScheduledReward_Record> listRec = null;
            if (!event_reward.TryGetValue(nEventRefId, out listRec))
            {
                listRec = new List<RefEventScheduledReward_Record>();
                event_reward.Add(nEventRefId, listRec);
            }

            listRec.Add(row);

	        return row;
	    }

        public List<RefEventScheduledReward_Record> GetReward(int event_ref_id)
        {
            List<RefEventScheduledReward_Record> rec = null;
            // Unlike the condition and info tables, a missing event here logs an error before
            // returning null; the list returned on success is the stored one.
            if (!event_reward.TryGetValue(event_ref_id, out rec))
            {
                Debug.LogError("invalid event_ref_id : " + event_ref_id);
                return null;
            }
            return rec;
        }

        public class RefEventScheduledReward_Record : RefDataRecord
        {
            public int event_ref_id;
	        public int seq;
	        public int reward_type;
	        public int param1;
	        public int param2;
	        public int param3;
        }
    }
}
