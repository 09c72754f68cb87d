/*
 * Defines three slang reference tables (common, community and name) with the same structure, where
 * each record holds one string, a rule type and five exception strings. A record can be filled in
 * two ways: Parse reads named columns from a JsonDic row, and ParseSlim reads the same values by
 * position from a field list. In that list, index 0 is the string, index 1 is the rule type and
 * indexes 2 to 6 are the exceptions. Records live in a dictionary keyed by row key, which
 * StartParse empties and MakeNewRecord fills. GetInstance looks the table up by name in RefData on
 * first use and caches it in a static field.
 */
using System;
using System.Collections.Generic;
using TelteLor.MiniJSON;
using UnityEngine;

namespace GarriNex.SandBox
{
    public class RefSlangCommon : RefDataTable
    {
        /// <summary>
        /// Unlike the socket tables, this field is set only by GetInstance, since no constructor
        /// assigns it.
        /// </summary>
        public static RefSlangCommon instance = null;

        public class RefSlangCommon_Record : RefDataRecord
        {
            public string slang_string;
            public int rule_type;
            /// <summary>
            /// Either parse method resets this list and refills it with exactly five entries, in
            /// exception1 to exception5 order.
            /// </summary>
            public System.Collections.ArrayList list_exception = new System.Collections.ArrayList();


            public override void Parse(JsonDic ref_data_row)
            {
                // Clear must come before shrinking Capacity, because ArrayList throws if Capacity
                // is set below Count, and Count is 0 only after Clear. This lets a reused record
                // start from an empty list.
                list_exception.Clear();
                list_exception.Capacity = 5;

                slang_string = ref_data_row.GetString("slang_string");
                rule_type = ref_data_row.GetInt("rule_type");
                list_exception.Add(ref_data_row.GetString("exception1"));
                list_exception.Add(ref_data_row.GetString("exception2"));
                list_exception.Add(ref_data_row.GetString("exception3"));
                list_exception.Add(ref_data_row.GetString("exception4"));
                list_exception.Add(ref_data_row.GetString("exception5"));
            }

            public override void ParseSlim(List<object> ref_data_row)
            {
                list_exception.Clear();
                list_exception.Capacity = 5;

                // The row needs at least seven elements or the indexing throws. Convert.ToString
                // turns a null element into an empty string and Convert.ToInt32 turns null into 0,
                // so empty slim cells parse without error.
                slang_string = System.Convert.ToString(ref_data_row[0]);
                rule_type = System.Convert.ToInt32(ref_data_row[1]);
                list_exception.Add(System.Convert.ToString(ref_data_row[2]));
                list_exception.Add(System.Convert.ToString(ref_data_row[3]));
                list_exception.Add(System.Convert.ToString(ref_data_row[4]));
                list_exception.Add(System.Convert.ToString(ref_data_row[5]));
                list_exception.Add(System.Convert.ToString(ref_data_row[6]));
            }
        }

        public Dictionary<string, RefSlangCommon_Record> _table_data = new Dictionary<string, RefSlangCommon_Record>();
        public override void StartParse()
        {
            _table_data.Clear();
        }
        public override RefDataRecord MakeNewRecord(string key)
        {
            RefSlangCommon_Record ret = new RefSlangCommon_Record();
            // A duplicate key throws from Dictionary.Add; because StartParse clears the dictionary
            // first, a reload does not hit that.
            _table_data.Add(key, ret);
            return ret;
        }

        public static RefSlangCommon GetInstance()
        {
            // The table is cached only once the lookup is non-null, so a lookup that finds nothing
            // is retried on the next call. The explicit cast throws InvalidCastException if the
            // name is registered to a different table type.
            if (instance == null)
            {
                instance =(RefSlangCommon)RefData.GetInstance().GetRefTableData("ref_slang_common");
            }
            return instance;
        }
    }

    public class RefSlangCommunity : RefDataTable
    {
        public static RefSlangCommunity instance = null;

        public class RefSlangCommunity_Record : RefDataRecord
        {
            public string slang_string;
            public int rule_type;
            public System.Collections.ArrayList list_exception = new System.Collections.ArrayList();


            /// <summary>
            /// Same column layout as the common table: slang_string, rule_type, then exception1 to
            /// exception5.
            /// </summary>
            public override void Parse(JsonDic ref_data_row)
            {
                list_exception.Clear();
                list_exception.Capacity = 5;

                slang_string = ref_data_row.GetString("slang_string");
                rule_type = ref_data_row.GetInt("rule_type");
                list_exception.Add(ref_data_row.GetString("exception1"));
                list_exception.Add(ref_data_row.GetString("exception2"));
                list_exception.Add(ref_data_row.GetString("exception3"));
                list_exception.Add(ref_data_row.GetString("exception4"));
                list_exception.Add(ref_data_row.GetString("exception5"));
            }

            public override void ParseSlim(List<object> ref_data_row)
            {
                // Same Clear-before-Capacity order and seven-element positional layout as
                // RefSlangCommon_Record.ParseSlim.
                list_exception.Clear();
                list_exception.Capacity = 5;

                slang_string = System.Convert.ToString(ref_data_row[0]);
                rule_type = System.Convert.ToInt32(ref_data_row[1]);
                list_exception.Add(System.Convert.ToString(ref_data_row[2]));
                list_exception.Add(System.Convert.ToString(ref_data_row[3]));
                list_exception.Add(System.Convert.ToString(ref_data_row[4]));
                list_exception.Add(System.Convert.ToString(ref_data_row[5]));
                list_exception.Add(System.Convert.ToString(ref_data_row[6]));
            }
        }

        public Dictionary<string, RefSlangCommunity_Record> _table_data = new Dictionary<string, RefSlangCommunity_Record>();
        public override void StartParse()
        {
            _table_data.Clear();
        }
        public override RefDataRecord MakeNewRecord(string key)
        {
            RefSlangCommunity_Record ret = new RefSlangCommunity_Record();
            _table_data.Add(key, ret);
            return ret;
        }

        public static RefSlangCommunity GetInstance()
        {
            if (instance == null)
            {
                // Same lazy caching and cast rule as RefSlangCommon.GetInstance, under its own
                // registered name.
                instance = (RefSlangCommunity)RefData.GetInstance().GetRefTableData("ref_slang_community");
            }
            return instance;
        }
    }

    public class RefSlangName : RefDataTable
    {
        public static RefSlangName instance = null;

        public class RefSlangName_Record : RefDataRecord
        {
            /// <summary>
            /// This table keeps its string in slang_name, read from the "slang_name" column, where
            /// the other two tables use slang_string.
            /// </summary>
            public string slang_name;
            public int rule_type;
            public System.Collections.ArrayList list_exception = new System.Collections.ArrayList();


            public override void Parse(JsonDic ref_data_row)
            {
                list_exception.Clear();
                list_exception.Capacity = 5;

                slang_name = ref_data_row.GetString("slang_name");
                rule_type = ref_data_row.GetInt("rule_type");
                list_exception.Add(ref_data_row.GetString("exception1"));
                list_exception.Add(ref_data_row.GetString("exception2"));
                list_exception.Add(ref_data_row.GetString("exception3"));
                list_exception.Add(ref_data_row.GetString("exception4"));
                list_exception.Add(ref_data_row.GetString("exception5"));
            }

            public override void ParseSlim(List<object> ref_data_row)
            {
                // The positional layout matches the other two tables, with index 0 holding
                // slang_name.
                list_exception.Clear();
                list_exception.Capacity = 5;

                slang_name = System.Convert.ToString(ref_data_row[0]);
                rule_type = System.Convert.ToInt32(ref_data_row[1]);
                list_exception.Add(System.Convert.ToString(ref_data_row[2]));
                list_exception.Add(System.Convert.ToString(ref_data_row[3]));
                list_exception.Add(System.Convert.ToString(ref_data_row[4]));
                list_exception.Add(System.Convert.ToString(ref_data_row[5]));
                list_exception.Add(System.Convert.ToString(ref_data_row[6]));
            }
        }

        public Dictionary<string, RefSlangName_Record> _table_data = new Dictionary<string, RefSlangName_Record>();
        public override void StartParse()
        {
            _table_data.Clear();
        }
        public override RefDataRecord MakeNewRecord(string key)
        {
            RefSlangName_Record ret = new RefSlangName_Record();
            _table_data.Add(key, ret);
            return ret;
        }

        public static RefSlangName GetInstance()
        {
            if (instance == null)
            {
                // Lookup is retried on each call until RefData returns a non-null table for this
                // name.
                instance = (RefSlangName)RefData.GetInstance().GetRefTableData("ref_slang_name");
            }
            return instance;
        }
    }
}
