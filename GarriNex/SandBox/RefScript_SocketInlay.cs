/*
 * Holds three socket reference tables, each a dictionary of typed records that is filled during
 * parsing and queried by a composite string key. StartParse empties the dictionary, MakeNewRecord
 * adds one record per row key, and each record's Parse reads its named columns from a JsonDic row.
 * Each constructor stores itself in a static instance field that GetInstance returns, so the most
 * recently constructed table wins and GetInstance yields null until one exists. The Get methods
 * rebuild the key as "season_id:second_value" and only find rows whose data keys use exactly that
 * form.
 */
using TelteLor;
using TelteLor.MiniJSON;
using System.Collections.Generic;

namespace GarriNex.SandBox
{
    public class RefSocketOptionChange : RefDataTable
    {
        /// <summary>
        /// Overwritten by every constructor call; null until the first table is built.
        /// </summary>
        public static RefSocketOptionChange instance = null;

        public class RefSocketOptionChange_Record : RefDataRecord
        {
            public sec_int season_id;
            public sec_int change_count;
            public sec_int require_item_ref_id;
            public sec_int require_item_count;
            public sec_long cost;

            public override void Parse(JsonDic ref_data_row)
            {
                season_id = ref_data_row.GetInt("season_id");
                change_count = ref_data_row.GetInt("change_count");
                require_item_ref_id = ref_data_row.GetInt("require_item_ref_id");
                require_item_count = ref_data_row.GetInt("require_item_count");
                cost = ref_data_row.GetLong("cost");
            }
        }

        public Dictionary<string, RefSocketOptionChange_Record> _table_data = new Dictionary<string, RefSocketOptionChange_Record>();

        public RefSocketOptionChange() : base()
        {
            instance = this;
        }

        public override void StartParse()
        {
            // Clearing here lets the data be loaded again, because MakeNewRecord uses
            // Dictionary.Add, which throws on a key that is already present.
            _table_data.Clear();
        }

        public override RefDataRecord MakeNewRecord(string key)
        {
            RefSocketOptionChange_Record newData = new RefSocketOptionChange_Record();
            // A duplicate row key throws ArgumentException instead of replacing the earlier
            // record.
            _table_data.Add(key, newData);

            return newData;
        }

        public static RefSocketOptionChange GetInstance()
        {
            return RefSocketOptionChange.instance;
        }

        public RefSocketOptionChange_Record Get(int season_id, int change_count)
        {
            RefSocketOptionChange_Record data = null;
            // Example: season 3 and change 2 give the key "3:2"; a missing key leaves data null,
            // and that null is returned.
            string key = season_id + ":" + change_count;
            _table_data.TryGetValue(key, out data);

            return data;
        }

        public int GetCostCount(int season_id)
        {
            int count = 0;
            // Scans every record once and counts those of the given season, so a season with four
            // rows returns 4 and an unknown season returns 0.
            foreach (KeyValuePair<string, RefSocketOptionChange_Record> iter in _table_data)
            {
                if ((int)iter.Value.season_id == season_id)
                {
                    count++;
                }
            }

            return count;
        }
    }

    public class RefSocketSlotOpenCost : RefDataTable
    {
        public static RefSocketSlotOpenCost instance = null;

        public class RefSocketSlotOpenCost_Record : RefDataRecord
        {
            public sec_int season_id;
            public sec_byte grade;
            public sec_long cost;

            public override void Parse(JsonDic ref_data_row)
            {
                season_id = ref_data_row.GetInt("season_id");
                // In the default unchecked context the cast keeps only the low eight bits, so a
                // grade of 300 would be stored as 44.
                grade = (byte)ref_data_row.GetInt("grade");
                cost = ref_data_row.GetLong("cost");
            }
        }

        public Dictionary<string, RefSocketSlotOpenCost_Record> _table_data = new Dictionary<string, RefSocketSlotOpenCost_Record>();

        public RefSocketSlotOpenCost() : base()
        {
            instance = this;
        }

        public override void StartParse()
        {
            _table_data.Clear();
        }

        public override RefDataRecord MakeNewRecord(string key)
        {
            RefSocketSlotOpenCost_Record newData = new RefSocketSlotOpenCost_Record();
            _table_data.Add(key, newData);

            return newData;
        }

        public static RefSocketSlotOpenCost GetInstance()
        {
            return RefSocketSlotOpenCost.instance;
        }

        public RefSocketSlotOpenCost_Record Get(int season_id, byte grade)
        {
            RefSocketSlotOpenCost_Record data = null;
            // The byte is formatted as its decimal value, so season 1 and grade 3 look up "1:3".
            string key = season_id + ":" + grade;
            _table_data.TryGetValue(key, out data);

            return data;
        }
    }

    public class RefSocketStoneMaking : RefDataTable
    {
        public static RefSocketStoneMaking instance = null;

        public class RefSocketStoneMaking_Record : RefDataRecord
        {
            public sec_int season_id;
            public sec_short part_type;
            public sec_int require_count;
            public sec_long cost;
            public sec_int item_ref_id;

            public override void Parse(JsonDic ref_data_row)
            {
                season_id = ref_data_row.GetInt("season_id");
                // Same narrowing as grade: in an unchecked context a part_type of 40000 becomes
                // -25536.
                part_type = (short)ref_data_row.GetInt("part_type");
                require_count = ref_data_row.GetInt("require_count");
                cost = ref_data_row.GetLong("cost");
                item_ref_id = ref_data_row.GetInt("item_ref_id");
            }
        }

        public Dictionary<string, RefSocketStoneMaking_Record> _table_data = new Dictionary<string, RefSocketStoneMaking_Record>();

        public RefSocketStoneMaking() : base()
        {
            instance = this;
        }

        public override void StartParse()
        {
            _table_data.Clear();
        }

        public override RefDataRecord MakeNewRecord(string key)
        {
            RefSocketStoneMaking_Record newData = new RefSocketStoneMaking_Record();
            _table_data.Add(key, newData);

            return newData;
        }

        public static RefSocketStoneMaking GetInstance()
        {
            return RefSocketStoneMaking.instance;
        }

        public RefSocketStoneMaking_Record Get(int season_id, short part_type)
        {
            RefSocketStoneMaking_Record data = null;
            // The key is "season_id:part_type", for example "2:5"; the method returns null when
            // that key is absent.
            string key = season_id + ":" + part_type;
            _table_data.TryGetValue(key, out data);

            return data;
        }
    }
}
