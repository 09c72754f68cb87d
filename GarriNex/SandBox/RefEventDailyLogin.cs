/*
 * Holds daily-login event rows keyed by string. StartParse empties the table and MakeNewRecord
 * adds one blank record per key, throwing on a repeated key. start_date and end_date stay as text,
 * and nothing here parses them.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GarriNex.SandBox
{
	public class RefEventDailyLogin : RefDataTable
	{
		public Dictionary<string, RefEventDailyLogin_Record> _table_data = new Dictionary<string, RefEventDailyLogin_Record>();
		public RefEventDailyLogin(){ }
	    public override void StartParse()
	    {
	        _table_data.Clear();
	    }
	    public override RefDataRecord MakeNewRecord(string key)
	    {
	        RefEventDailyLogin_Record row = new RefEventDailyLogin_Record();
	        _table_data.Add(key, row);
	        return row;
	    }
        public class RefEventDailyLogin_Record : RefDataRecord
        {
            public int event_ref_id;
	        public string start_date;
	        public string end_date;
        }
    }
}
