/*
 * Holds weekly event rows keyed by integer id and keeps a flat list of their map ids, so IsWeekMap
 * can tell whether a map belongs to any row. PostLinkDatas rebuilds that list from the table.
 * StartParse leaves the list alone, so it matches the table only after linking has run.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GarriNex.SandBox
{
	public class RefEventScheduledWeek : RefDataTable
	{
		public Dictionary<int, RefEventScheduledWeek_Record> _table_data = new Dictionary<int, RefEventScheduledWeek_Record>();
        /// <summary>
        /// The same map id can appear more than once when several rows share a map; Contains still
        /// answers correctly.
        /// </summary>
        public List<int> _include_map_ref_id = new List<int>();


        public RefEventScheduledWeek(){ }
	    public static RefEventScheduledWeek GetInstance()
	    {
			return RefData.GetInstance().GetRefTableData("ref_event_scheduled_week") as RefEventScheduledWeek;
	    }
	    public override void StartParse()
	    {
	        _table_data.Clear();
	    }
	    public override RefDataRecord MakeNewRecord(string key)
	    {
	        RefEventScheduledWeek_Record row = new RefEventScheduledWeek_Record();
	        _table_data.Add(int.Parse(key), row);

	        return row;
	    }

        public RefEventScheduledWeek_Record GetRefData(int ref_id)
        {
            RefEventScheduledWeek_Record data;
            // A miss returns null without logging anything.
            if (_table_data.TryGetValue(ref_id, out data) == false)
            {
                return null;
            }
            return data;
        }

        public bool IsWeekMap(int ref_map_id)
        {
            // List.Contains is a linear scan over every row's map id.
            return _include_map_ref_id.Contains(ref_map_id);
        }

        public override void PostLinkDatas()
        {
            _include_map_ref_id.Clear();

            foreach (RefEventScheduledWeek.RefEventScheduledWeek_Record rec in _table_data.Values)
            {
                _include_map_ref_id.Add(rec.map_ref_id);
            }
        }

        public class RefEventScheduledWeek_Record : RefDataRecord
        {
            public int event_ref_id;
	        public int map_ref_id;
	        public int drop_item_ref_id1;
	        public int drop_item_ref_id2;
	        public int drop_item_ref_id3;
	        public int drop_item_ref_id4;
        }
    }
}
