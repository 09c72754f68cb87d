/*
 * Holds scheduled event rows keyed by integer id. When linking reaches PostLinkDatas2, the table
 * hands every row to EventManager. The manager is cleared first, so each run replaces its
 * registrations with the current table instead of adding to earlier ones.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GarriNex.SandBox
{
	public class RefEventScheduled : RefDataTable
	{
		public Dictionary<int, RefEventScheduled_Record> _table_data = new Dictionary<int, RefEventScheduled_Record>();
		public RefEventScheduled(){ }
	    public static RefEventScheduled GetInstance()
	    {
			return RefData.GetInstance().GetRefTableData("ref_event_scheduled") as RefEventScheduled;
	    }
	    public override void StartParse()
	    {
	        _table_data.Clear();
	    }
	    public override RefDataRecord MakeNewRecord(string key)
	    {
	        RefEventScheduled_Record row = new RefEventScheduled_Record();
	        // int.Parse throws on a non-numeric key and Dictionary.Add throws on a duplicate id.
	        _table_data.Add(int.Parse(key), row);
	        return row;
	    }

        public override void PostLinkDatas2()
        {
            EventManager.GetInstance().Clear();
            
			// Registration order follows dictionary enumeration, not event id or start_time.
			foreach (RefEventScheduled_Record event_schedule in _table_data.Values)
			{
				EventManager.GetInstance().RegisterEvent(event_schedule);
			}
        }

        public class RefEventScheduled_Record : RefDataRecord
        {
            public int event_ref_id;
	        public string start_time;
	        public string end_time;
	        public int event_type;
	        public int season_id;
	        public int floor;
	        public int reward_info;
	        /// <summary>
	        /// Up to five conditions are stored as flat info/param field pairs rather than as a
	        /// list.
	        /// </summary>
	        public int condition1_info;
	        public int condition1_param;
	        public int condition2_info;
	        public int condition2_param;
	        public int condition3_info;
	        public int condition3_param;
	        public int condition4_info;
	        public int condition4_param;
	        public int condition5_info;
	        public int condition5_param;
        }
    }
}
