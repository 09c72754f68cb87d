/*
 * Holds reward rows keyed by integer id, filled through the RefDataTable parse cycle. StartParse
 * empties the dictionary, then MakeNewRecord registers one blank record per key for the caller to
 * fill. Game code reaches the table through GetInstance, which fetches it from RefData by table
 * name, and reads rows with GetRefData.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GarriNex.SandBox
{
	public class RefDormancyFriendEventReward : RefDataTable
	{
		public Dictionary<int, RefDormancyFriendEventReward_Record> _table_data = new Dictionary<int, RefDormancyFriendEventReward_Record>();
		public RefDormancyFriendEventReward(){ }
	    public static RefDormancyFriendEventReward GetInstance()
	    {
			return RefData.GetInstance().GetRefTableData("ref_dormancy_friend_event_reward") as RefDormancyFriendEventReward;
	    }
	    public override void StartParse()
	    {
	        _table_data.Clear();
	    }
	    public override RefDataRecord MakeNewRecord(string key)
	    {
	        RefDormancyFriendEventReward_Record row = new RefDormancyFriendEventReward_Record();
	        // int.Parse throws on a non-numeric key and Dictionary.Add throws on a repeated one,
	        // so each key must be a distinct integer string.
	        _table_data.Add(int.Parse(key), row);
	        return row;
	    }
        public RefDormancyFriendEventReward_Record GetRefData(int ref_id)
        {
            RefDormancyFriendEventReward_Record data;
            // A miss logs an error and yields null, so callers must check the result.
            if (_table_data.TryGetValue(ref_id, out data) == false)
            {
                Debug.LogError("can't find ref data: " + ref_id);
                return null;
            }
            return data;
        }

        public class RefDormancyFriendEventReward_Record : RefDataRecord
        {
            public int reward_type;
	        public int reward_param1;
	        public int reward_param2;
        }
    }
}
