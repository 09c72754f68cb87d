/*
 * Holds event shop rows keyed by integer id. GetRefData serves single lookups, the table property
 * exposes the dictionary, and IsEventGroup reports whether any row uses a given shop group.
 * StartParse and MakeNewRecord fill the table during parsing, and GetInstance finds it by table
 * name.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GarriNex.SandBox
{
	public class RefEventShop : RefDataTable
	{
		public Dictionary<int, RefEventShop_Record> _table_data = new Dictionary<int, RefEventShop_Record>();
		public RefEventShop(){ }
	    public override void StartParse()
	    {
	        _table_data.Clear();
	    }
	    public override RefDataRecord MakeNewRecord(string key)
	    {
	        RefEventShop_Record row = new RefEventShop_Record();
	        // int.Parse throws on a non-numeric key and Add throws on a duplicate id.
	        _table_data.Add(int.Parse(key), row);
	        return row;
	    }
        public RefEventShop_Record GetRefData(int ref_id)
        {
            RefEventShop_Record data;
            if (_table_data.TryGetValue(ref_id, out data) == false)
            {
                Debug.LogError("can't find ref data: " + ref_id);
                return null;
            }
            return data;
        }
        /// <summary>
        /// Returns the live dictionary, not a copy, so changes made through it affect every reader.
        /// </summary>
        public Dictionary<int, RefEventShop_Record> table {
            get { return _table_data; }
        }
        public static RefEventShop GetInstance()
        {
            return RefData.GetInstance().GetRefTableData("ref_event_shop") as RefEventShop;
        }

        public bool IsEventGroup(int group_id)
        {
            // Scans the rows and stops at the first whose shop_group_id matches. It returns false
            // when none does, which includes an empty table.
            foreach (KeyValuePair<int, RefEventShop_Record> pair in _table_data)
            {
                if (pair.Value.shop_group_id == group_id)
                {
                    return true;
                }
            }
            return false;
        }
    
        public class RefEventShop_Record : RefDataRecord
        {
            public int ref_id;
	        public int event_type;
	        public int shop_group_id;
	        public short acc_level;
	        public int available_count;
	        public int hour;
	        public int day;
	        public int month;
	        public string start_time;
	        public string end_time;
        }
    }
}
