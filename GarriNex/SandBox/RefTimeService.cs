/*
 * Reference table of time-service records stored under integer ids: MakeNewRecord converts each
 * row key to an int, and GetRefData looks one record up by id.
 */
using System.Collections.Generic;
using TelteLor.MiniJSON;
using UnityEngine;
using TelteLor;

namespace GarriNex.SandBox
{
    public class RefTimeService : RefDataTable
    {
        public class RefTimeService_Record : RefDataRecord
        {
            public int ref_id;
            public int category;
            public int hour;
            public int day;
            public int month;
            public string param1;
            public string param2;
            public string param3;
        }

        public Dictionary<int, RefTimeService_Record> _table_data = new Dictionary<int, RefTimeService_Record>();
        public RefTimeService():base()
        {
        }

        public override void StartParse()
        {
            _table_data.Clear();
        }

        public override RefDataRecord MakeNewRecord(string key)
        {

            RefTimeService_Record newTimeService = new RefTimeService_Record();
            // int.Parse throws FormatException for a key that is not a decimal integer, such as
            // "12a", and Add throws when an id such as 12 appears twice.
            _table_data.Add(int.Parse(key), newTimeService);

            return newTimeService;
        }

        public RefTimeService_Record GetRefData(int ref_id)
        {
            RefTimeService_Record result;
            if (!_table_data.TryGetValue(ref_id, out result))
            {
                // A missing id is logged as an error and null is returned, so callers must check
                // the result for null.
                Debug.LogError("can't find ref data: " + ref_id);
                return null;
            }
            return result;
        }

        /// <summary>
        /// Exposes the live dictionary itself, not a copy, so changes made through it alter the
        /// table.
        /// </summary>
        public Dictionary<int, RefTimeService_Record> table
        {
            get { return _table_data; }
        }
        
        public static RefTimeService GetInstance()
        {
            // Looked up from RefData on every call, with no caching and with an explicit cast that
            // throws if the type differs.
            return (RefTimeService)RefData.GetInstance().GetRefTableData("ref_time_service");
        }
    }
}
