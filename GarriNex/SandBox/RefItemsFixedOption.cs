/*
 * Holds fixed item option rows keyed by row key, and groups them by their item_condition text for
 * goblin shop lookups. StartParse clears both maps, MakeNewRecord adds one record per key for
 * Parse to fill, and PostLinkDatas appends each record to the list under its condition.
 * GetGoblinShopItemData builds the condition text from a group id and slot index and returns the
 * matching list. GetInstance fetches the table from RefData on every call, without caching.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using TelteLor.MiniJSON;

namespace GarriNex.SandBox
{
    public class RefItemsFixedOption : RefDataTable
    {
        public class RefItemsFixedOption_Record : RefDataRecord
        {
            public string item_condition;
            public int item_ref_id;
            public int option_index;
            public int option_type;
            public int option_value;

            public override void Parse(JsonDic ref_data_row)
            {
                item_condition = ref_data_row.GetString("item_condition");
                item_ref_id = ref_data_row.GetInt("item_ref_id");
                option_index = ref_data_row.GetInt("option_index");
                option_type = ref_data_row.GetInt("option_type");
                option_value = ref_data_row.GetInt("option_value");
            }
        } // RefItemsFixedOption_Record

        public Dictionary<string, RefItemsFixedOption_Record> _table_data = new Dictionary<string, RefItemsFixedOption_Record>();
        public Dictionary<string, List<RefItemsFixedOption_Record>> _option_data = new Dictionary<string, List<RefItemsFixedOption_Record>>(); //goblin_shop:$GROUP:$SLOTINDEX

        public RefItemsFixedOption()
        {

        }

        public override void StartParse()
        {
            _table_data.Clear();
            _option_data.Clear();
        }

        public override RefDataRecord MakeNewRecord(string key)
        {
            RefItemsFixedOption_Record record = new RefItemsFixedOption_Record();
            // A repeated row key makes Add throw.
            _table_data.Add(key, record);
            return record;
        }

        /// <summary>
        /// Unlike the goblin shop lookup, a miss here is logged as an error before returning null.
        /// </summary>
        public RefItemsFixedOption_Record GetRefData(string key)
        {
            RefItemsFixedOption_Record record_data = null;
            if (_table_data.TryGetValue(key, out record_data) == false)
            {
                Debug.LogError("can't find ref data: " + key);
                return null;
            }

            return record_data;
        }

        public List<RefItemsFixedOption.RefItemsFixedOption_Record> GetGoblinShopItemData(int group_id, Int16 slot_index)
        {
            // For example, group 12 and slot 3 give "goblin_shop:12:3", which must equal a row's
            // item_condition exactly.
            string key = "goblin_shop:" + group_id + ":" + slot_index;
            List<RefItemsFixedOption_Record> result = null;
            // A miss returns null without logging.
            if (_option_data.TryGetValue(key, out result) == false)
            {
                return null;
            }

            // Returns the stored list itself, so changes made by the caller alter the grouping.
            return result;
        }

        public override void PostLinkDatas()
        {
            // _option_data is emptied only in StartParse, so this expects StartParse to run before
            // each pass.
            foreach (RefItemsFixedOption_Record record in _table_data.Values)
            {
                string key = record.item_condition;
                List<RefItemsFixedOption_Record> record_list;
                if (_option_data.TryGetValue(key, out record_list) == false)
                {
                    record_list = new List<RefItemsFixedOption_Record>();
                    _option_data.Add(key, record_list);
                }

                record_list.Add(record);
            }
        }

        public static RefItemsFixedOption GetInstance()
        {
            return RefData.GetInstance().GetRefTableData("ref_items_fixed_option") as RefItemsFixedOption;
        }
    } // RefItemsFixedOption

} // namespace GarriNex.SandBox
