/*
 * Holds daily-login reward rows keyed by string and answers per-event questions by scanning every
 * row, because the dictionary is not indexed by event. GetRewards gathers one event's rows, and
 * GetEventLastDay finds the largest reward day among them.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GarriNex.SandBox
{
	public class RefEventDailyLoginReward : RefDataTable
	{
		public Dictionary<string, RefEventDailyLoginReward_Record> _table_data = new Dictionary<string, RefEventDailyLoginReward_Record>();
		public RefEventDailyLoginReward(){ }
	    public static RefEventDailyLoginReward GetInstance()
	    {
			return RefData.GetInstance().GetRefTableData("ref_event_daily_login_reward") as RefEventDailyLoginReward;
	    }
	    public override void StartParse()
	    {
	        _table_data.Clear();
	    }
	    public override RefDataRecord MakeNewRecord(string key)
	    {
	        RefEventDailyLoginReward_Record row = new RefEventDailyLoginReward_Record();
	        _table_data.Add(key, row);
	        return row;
	    }

        public List<RefEventDailyLoginReward_Record> GetRewards(int event_ref_id)
        {
			// Each call builds a new list, which is empty rather than null when nothing matches.
			// Its order follows dictionary enumeration, not days_to_reward.
			List<RefEventDailyLoginReward_Record> ret = new List<RefEventDailyLoginReward_Record>();
			
			foreach (KeyValuePair<string, RefEventDailyLoginReward_Record> pair in _table_data)
			{
				if (pair.Value.event_ref_id == event_ref_id)
				{
					ret.Add(pair.Value);
				}
			}
			
			return ret;
		}

		public int GetEventLastDay(int event_ref_id)
		{
			// Starting at 0 means an event with no rows, or with only rows at day 0 or below,
			// yields 0; rows at days 1, 3 and 7 yield 7.
			int day = 0;
			
			foreach (KeyValuePair<string, RefEventDailyLoginReward_Record> pair in _table_data)
			{
				if (pair.Value.event_ref_id == event_ref_id && 
					pair.Value.days_to_reward > day)
				{
					day = pair.Value.days_to_reward;
				}
			}
			
			return day;
		}

        public class RefEventDailyLoginReward_Record : RefDataRecord
        {
            public int event_ref_id;
	        public int days_to_reward;
	        public int reward_type;
	        public int reward_param1;
	        public int reward_param2;
        }
    }
}
