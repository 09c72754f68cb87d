/*
 * Holds time limit rows for items, one record per string row key, with use_limit_min read as an
 * int. Goblin shop lookups build a "goblin_shop:group:slot" string and match it against the row
 * key itself, not against item_condition. GetInstance fetches the table from RefData on each call.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using TelteLor.MiniJSON;

namespace GarriNex.SandBox
{
    public class RefItemsTimeLimit : RefDataTable
    {
        public class RefItemsTimeLimit_Record : RefDataRecord
        {
            public string item_condition;
            public int item_ref_id;
            public int use_limit_min;

            public override void Parse(JsonDic ref_data_row)
            {
                item_condition = ref_data_row.GetString("item_condition");
                item_ref_id = ref_data_row.GetInt("item_ref_id");
                use_limit_min = ref_data_row.GetInt("use_limit_min");
            }
        } // RefItemsTimeLimit_Record

        public Dictionary<string, RefItemsTimeLimit_Record> _table_data = new Dictionary<string, RefItemsTimeLimit_Record>();

        public RefItemsTimeLimit()
        {

        }

        public override void StartParse()
        {
            _table_data.Clear();
        }

        public override RefDataRecord MakeNewRecord(string key)
        {
            RefItemsTimeLimit_Record record = new RefItemsTimeLimit_Record();
            // A repeated row key makes Add throw, so each key holds exactly one record.
            _table_data.Add(key, record);
            return record;
        }

        /// <summary>
        /// A miss logs an error and returns null.
        /// </summary>
        public RefItemsTimeLimit_Record GetRefData(string key)
        {
            RefItemsTimeLimit_Record record_data = null;
            if (_table_data.TryGetValue(key, out record_data) == false)
            {
                Debug.LogError("can't find ref data: " + key);
                return null;
            }

            return record_data;
        }

        /// <summary>
        /// Returns at most one record and gives null without logging when the built key is absent;
        /// for example, group 5 and slot 0 look up "goblin_shop:5:0".
        /// </summary>
        public RefItemsTimeLimit.RefItemsTimeLimit_Record GetGoblinShopItemData(int group_id, Int16 slot_index)
        {
            string key = "goblin_shop:" + group_id + ":" + slot_index;
            RefItemsTimeLimit_Record result = null;
            if (_table_data.TryGetValue(key, out result) == false)
            {
                return null;
            }

            return result;
        }

        /// <summary>
        /// Not cached; each call goes through RefData and yields null if the registered table is
        /// missing or of another type.
        /// </summary>
        public static RefItemsTimeLimit GetInstance()
        {
            return RefData.GetInstance().GetRefTableData("ref_items_time_limit") as RefItemsTimeLimit;
        }
    } // RefItemsTimeLimit

} // namespace GarriNex.SandBox
