/*
 * Reference table of tutorial records keyed by "map_ref_id:condition_type" strings. Records can be
 * looked up by that pair, by a colon-separated id string, or by controlled content id. GetInstance
 * lazily fetches the table from RefData by name and caches it once found.
 */
using TelteLor;
using TelteLor.MiniJSON;
using System.Collections.Generic;
using System;

namespace GarriNex.SandBox
{
    public class RefTutorial : RefDataTable
    {
        public static RefTutorial instance = null;

        public class RefTutorial_Record : RefDataRecord
        {
			//字段定义
            public int map_ref_id;		//地图ID
            public int condition_type;
            public int next_map_ref_id;
            public string contents_icon;
            public int string_func_id;
            public int string_npc_id_start;
            public int string_npc_count_start;
            public int string_npc_id_end;
            public int string_npc_count_end;
            public int string_ui_id;
            public int string_ui_count;

			public int controled_content_id;
			//end字段定义

			public string GetKey()
			{
				// Builds the same "map:condition" form that GetRefData looks up, so map 12 with
				// condition 3 gives "12:3".
				return this.map_ref_id.ToString() + ":" + this.condition_type.ToString();
			}
        }

        public Dictionary<string, RefTutorial_Record> _table_data = new Dictionary<string, RefTutorial_Record>();
        public RefTutorial() : base()
        {
        }

        public override void StartParse()
        {
            _table_data.Clear();
        }

        public override RefDataRecord MakeNewRecord(string key)
        {
            RefTutorial_Record newTutorial = new RefTutorial_Record();
            _table_data.Add(key, newTutorial);

            return newTutorial;
        }

        public static RefTutorial GetInstance()
        {
            if (instance == null)
            {
                instance = (RefTutorial)RefData.GetInstance().GetRefTableData("ref_tutorial");
            }
            return instance;
        }

        //find useable tutorial
        public RefTutorial_Record GetRefData(int _map_ref_id, int _condition_type)
        {
            RefTutorial_Record data = null;
            // The lookup succeeds only if the data's row key uses this exact form; otherwise the
            // method returns null.
            string key = _map_ref_id + ":" + _condition_type;
            if (!_table_data.TryGetValue(key, out data))
            {
                return null;
            }
            return data;
        }

        public RefTutorial_Record GetTutorialDataByContents(string event_custom_id)
        {
            if (string.IsNullOrEmpty(event_custom_id))
            {
                return null;
            }
            // Example: "12:3" splits into 12 and 3, and "12:3:9" also works because parts after
            // the second are ignored. "12:x" makes int.Parse throw FormatException instead of
            // returning null.
            string[] ids = event_custom_id.Split(new char[] { ':' });
            if (ids.Length < 2)
            {
                return null;
            }
            int map_ref_id = int.Parse(ids[0]);
            int condition_type = int.Parse(ids[1]);
            return GetRefData(map_ref_id, condition_type);
        }

        public RefTutorial_Record GetRefDataByControlID(int content_id)
        {
            // Linear scan over all records. If several records share a content id, whichever the
            // dictionary enumerates first is returned; the method returns null when none matches.
            foreach (RefTutorial_Record record in _table_data.Values)
            {
                if (record.controled_content_id == content_id)
                {
                    return record;
                }
            }
            return null;
        }
    }
}
