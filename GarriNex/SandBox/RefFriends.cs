/*
 * Holds friend rows that map a range of level difference to a join cool time and gained points.
 * GetRefData scans for the first row whose inclusive range holds the difference. GetInstance
 * caches the table in a static field after its first successful lookup.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GarriNex.SandBox
{
	public class RefFriends : RefDataTable
    {
        public static RefFriends instance = null;

		public Dictionary<string, RefFriends_Record> _table_data = new Dictionary<string, RefFriends_Record>();
		public RefFriends(){ }
	    public override void StartParse()
	    {
	        _table_data.Clear();
	    }
	    public override RefDataRecord MakeNewRecord(string key)
	    {
	        RefFriends_Record row = new RefFriends_Record();
	        _table_data.Add(key, row);
	        return row;
	    }

        public RefFriends_Record GetRefData(int diff)
        {
            foreach (RefFriends_Record rec in _table_data.Values)
            {
                // Both bounds are inclusive, so a row with min 0 and max 5 matches both 0 and 5.
                // When ranges overlap, the row returned depends on dictionary enumeration order,
                // and null means no range matched.
                if (diff >= rec.level_diff_min && diff <= rec.level_diff_max)
                {
                    return rec;
                }
            }
            return null;
        }


        
        public static RefFriends GetInstance()
        {
            if (instance == null)
            {
                instance = RefData.GetInstance().GetRefTableData("ref_friends") as RefFriends;
            }
            return instance;
        }

        public class RefFriends_Record : RefDataRecord
        {
            public int level_diff_min;
            public int level_diff_max;
            public int join_cool_time_min;
            public int gain_rp;
        }
    }
}
