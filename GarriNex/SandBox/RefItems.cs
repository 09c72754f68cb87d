/*
 * Loads item reference rows keyed by id, parsing each from a JSON row, and builds a static index
 * of season, then type, then grade for lookups filtered by floor. The expected order is as
 * follows: the constructor records the instance, StartParse clears the rows, and MakeNewRecord
 * creates one record per key, which Parse then fills. PostLinkDatas then rebuilds the index from
 * the loaded rows. GetRefItem reads the most recently constructed table. GetRefItems reads only
 * the static index, so it finds nothing until PostLinkDatas has run.
 */
using System;
using UnityEngine;
using TelteLor;
using System.Collections.Generic;
using TelteLor.MiniJSON;

namespace GarriNex.SandBox
{
    public class RefItems : RefDataTable
    {
        // Top item kinds of a map, as RefMap.TOP_ITEM_TYPE.
        public enum ItemType { Skill = RefMap.TOP_ITEM_TYPE.Skill }

        /// <summary>
        /// Set by the constructor, so the latest constructed table is the one static lookups use.
        /// </summary>
        public static RefItems instance = null;

        public class RefItems_Record : RefDataRecord
        {
            public int  ref_id;
            public int  property;
            public int  property_value;
            public int  set_id;
            public Int16 type;
            public Int16 sub_type;
            public byte available_class;
            public byte grade;
            public byte quality;
            public int garrinex_type;
            public Int16 pc_level_limit;
            public Int16 stackable_amount;
            public int selection_prop;
            public int max_enchantable_level;
            public int enchant_exp;
            public int coin_based_value;
            public long buy_gold;
            public long buy_cash;
            public int buy_friendship_point;
            public int season_id;
            public int floor_set;
            public string item_icon;
            public string item_obj1;
            public string item_obj2;
            public string item_obj3;
            public string item_obj4;
            public string item_obj5;
            public int guardian_attack;
            public int guardian_shield;
            public int min_attack_min;
            public int min_attack_max;
            public int max_attack_min;
            public int   max_attack_max;
            public int   defense_min;
            public int   defense_max;
            public int   hp_min;
            public int   hp_max;
            public double dodge_rate_min;
            public double dodge_rate_max;
            public double critical_rate_min;
            public double critical_rate_max;
            public double critical_damage_rate_min;
            public double critical_damage_rate_max;
            public double double_turn_rate_min;
            public double double_turn_rate_max;

            /// <summary>
            /// Columns are read by fixed names; the casts to Int16 and byte keep only the low bits,
            /// by C#'s default unchecked conversion.
            /// </summary>
            public override void Parse(JsonDic ref_data_row)
            {
                ref_id = ref_data_row.GetInt("ref_id");
                property = ref_data_row.GetInt("property");
                property_value = ref_data_row.GetInt("property_value");
                set_id = ref_data_row.GetInt("set_id");
                type = (Int16)ref_data_row.GetInt("type");
                sub_type = (Int16)ref_data_row.GetInt("sub_type");
                available_class = (byte)ref_data_row.GetInt("available_class");
                grade = (byte)ref_data_row.GetInt("grade");
                quality = (byte)ref_data_row.GetInt("quality");
                garrinex_type = ref_data_row.GetInt("garrinex_type");
                pc_level_limit = (Int16)ref_data_row.GetInt("pc_level_limit");
                stackable_amount = (Int16)ref_data_row.GetInt("stackable_amount");
                selection_prop = ref_data_row.GetInt("selection_prop");
                // The enchant columns are optional; when the row lacks them, both fields keep
                // their current values, which are zero on a new record.
                if(ref_data_row.ContainsKey("max_enchantable_level"))
                {
                    max_enchantable_level = ref_data_row.GetInt("max_enchantable_level");
                    enchant_exp = ref_data_row.GetInt("enchant_exp");
                }
                coin_based_value = ref_data_row.GetInt("coin_based_value");
                // The price columns are optional as a group; all three are read only when buy_gold
                // is present, and the long fields are filled through the same GetInt used for int
                // columns.
                if(ref_data_row.ContainsKey("buy_gold"))
                {
                    buy_gold = ref_data_row.GetInt("buy_gold");
                    buy_cash = ref_data_row.GetInt("buy_cash");
                    buy_friendship_point = ref_data_row.GetInt("buy_friendship_point");
                } // if buy_gold
                season_id = ref_data_row.GetInt("season_id");
                floor_set = ref_data_row.GetInt("floor_set");
                item_icon = ref_data_row.GetString("item_icon");
                item_obj1 = ref_data_row.GetString("item_obj1");
                item_obj2 = ref_data_row.GetString("item_obj2");
                item_obj3 = ref_data_row.GetString("item_obj3");
                item_obj4 = ref_data_row.GetString("item_obj4");
                item_obj5 = ref_data_row.GetString("item_obj5");
                // From here on, each column name is computed by EncryptUtil.FromXor at runtime
                // rather than written as a literal.
                guardian_attack = ref_data_row.GetInt(EncryptUtil.FromXor("Q1BCVkFKRUt8RVFXRUZI"));
                guardian_shield = ref_data_row.GetInt(EncryptUtil.FromXor("Q1BCVkFKRUt8V01KQUlH"));
                min_attack_min = ref_data_row.GetInt(EncryptUtil.FromXor("SUxNe0RXUERAT3pOTUs="));
                min_attack_max = ref_data_row.GetInt(EncryptUtil.FromXor("SUxNe0RXUERAT3pORV0="));
                max_attack_min = ref_data_row.GetInt(EncryptUtil.FromXor("SURbe0RXUERAT3pOTUs="));
                max_attack_max = ref_data_row.GetInt(EncryptUtil.FromXor("SURbe0RXUERAT3pORV0="));
                defense_min = ref_data_row.GetInt(EncryptUtil.FromXor("QEBFQUtQQXpOTUs="));
                defense_max = ref_data_row.GetInt(EncryptUtil.FromXor("QEBFQUtQQXpORV0="));
                hp_min = ref_data_row.GetInt(EncryptUtil.FromXor("TFV8SUxN"));
                hp_max = ref_data_row.GetInt(EncryptUtil.FromXor("TFV8SURb"));
                dodge_rate_min = ref_data_row.GetDouble(EncryptUtil.FromXor("QEpHQ0B8VkRXQXpOTUs="));
                dodge_rate_max = ref_data_row.GetDouble(EncryptUtil.FromXor("QEpHQ0B8VkRXQXpORV0="));
                critical_rate_min = ref_data_row.GetDouble(EncryptUtil.FromXor("R1dKUExARUl8VkRXQXpOTUs="));
                critical_rate_max = ref_data_row.GetDouble(EncryptUtil.FromXor("R1dKUExARUl8VkRXQXpORV0="));
                critical_damage_rate_min = ref_data_row.GetDouble(EncryptUtil.FromXor("R1dKUExARUl8QERORUJGe1dCUEB8SUxN"));
                critical_damage_rate_max = ref_data_row.GetDouble(EncryptUtil.FromXor("R1dKUExARUl8QERORUJGe1dCUEB8SURb"));
                double_turn_rate_min = ref_data_row.GetDouble(EncryptUtil.FromXor("QEpWRklGe1FWVkt8VkRXQXpOTUs="));
                double_turn_rate_max = ref_data_row.GetDouble(EncryptUtil.FromXor("QEpWRklGe1FWVkt8VkRXQXpORV0="));
            } // Parse
        } // RefItems_Record
        /// <summary>
        /// Keyed by the parsed row key, so a repeated key throws in MakeNewRecord.
        /// </summary>
        public Dictionary<int, RefItems_Record> _table_data = new Dictionary<int, RefItems_Record>();

        //season_id -> type -> grade -> item
        public static Dictionary<int, Dictionary<int, Dictionary<int, List<RefItems_Record>>>> _season_type_grade_data = new Dictionary<int, Dictionary<int, Dictionary<int, List<RefItems_Record>>>>();

        public RefItems()
        {
            instance = this;
        }

        public override void StartParse()
        {
            _table_data.Clear();
        }

        public override RefDataRecord MakeNewRecord(string key)
        {
            RefItems_Record record = new RefItems_Record();
            _table_data.Add(int.Parse(key), record);
            return record;
        }

        /// <summary>
        /// Returns null both when no table has been constructed and when the id is unknown, with no
        /// logging in either case.
        /// </summary>
        public static RefItems_Record GetRefItem(int ref_id)
        {
            if (instance == null) return null;

            RefItems_Record record_data = null;
            if (instance._table_data.TryGetValue(ref_id, out record_data) == false) return null;

            return record_data;
        }

        /// <summary>
        /// Walks the index three levels deep, then keeps the records whose floor_set has the
        /// floor's bit set. A missing season or grade logs a warning, but a missing type returns
        /// null silently. An empty floor match logs an error and also returns null, so a returned
        /// list is never empty.
        /// </summary>
        public static List<RefItems_Record> GetRefItems(int season_id, int floor, int type, int grade)
        {
            Dictionary<int, Dictionary<int, List<RefItems_Record>>> season_data = null;
            if (_season_type_grade_data.TryGetValue(season_id, out season_data) == false)
            {
                Debug.LogWarning("invalid season id : " + season_id);
                return null;
            }

            Dictionary<int, List<RefItems_Record>> type_data = null;
            if (season_data.TryGetValue(type, out type_data) == false)
                return null;

            List<RefItems_Record> grade_datas = null;
            if (type_data.TryGetValue(grade, out grade_datas) == false)
            {
                Debug.LogWarning("invalid grade : " + grade + ", type : " + type + ", floor : " + floor + ", season_id : " + season_id);
                return null;
            }

            List<RefItems_Record> result = new List<RefItems_Record>();
            foreach (RefItems_Record record in grade_datas)
            {
                // Bit floor minus one marks a floor; for example, floor 3 gives mask 4, which
                // floor_set 6 (binary 110) matches and floor_set 3 (binary 011) does not. C# masks
                // an int shift count to five bits, so floor 33 tests the same bit as floor 1.
                int floor_mask = 1 << (floor - 1);
                // Both sides are equal only when that single bit is set in floor_set.
                if (floor_mask == (record.floor_set & floor_mask))
                {
                    result.Add(record);
                }
            }

            if (result.Count == 0)
            {
                Debug.LogError("invalid floor : " + floor + ", season_id : " + season_id);
                return null;
            }

            return result;
        }

        /// <summary>
        /// The static index is emptied and rebuilt from this table's rows, so it always reflects
        /// the last table linked. Each record lands in exactly one season, type and grade list, in
        /// dictionary enumeration order.
        /// </summary>
        public override void PostLinkDatas()
        {
            _season_type_grade_data.Clear();

            foreach (RefItems_Record record in _table_data.Values)
            {
                Dictionary<int, Dictionary<int, List<RefItems_Record>>> season_data = null;
                if (_season_type_grade_data.TryGetValue(record.season_id, out season_data) == false)
                {
                    season_data = new Dictionary<int, Dictionary<int, List<RefItems_Record>>>();
                    _season_type_grade_data.Add(record.season_id, season_data);
                }

                Dictionary<int, List<RefItems_Record>> type_data = null;
                if (season_data.TryGetValue((int)record.type, out type_data) == false)
                {
                    type_data = new Dictionary<int, List<RefItems_Record>>();
                    season_data.Add((int)record.type, type_data);
                }

                List<RefItems_Record> grade_datas = null;
                if (type_data.TryGetValue((int)record.grade, out grade_datas) == false)
                {
                    grade_datas = new List<RefItems_Record>();
                    type_data.Add((int)record.grade, grade_datas);
                }

                grade_datas.Add(record);
            }
        }
    } // class RefItems

} // namespace GarriNex.SandBox
