/*
 * Keeps play limits per map type (count, recharge count, maximum, and time strings) as read from
 * server JSON. Parse merges entries into existing objects and leaves map types missing from the
 * array untouched. Get returns null for a map type that has never been parsed.
 */
using System.Collections.Generic;
using TelteLor;
using TelteLor.MiniJSON;

namespace GarriNex.SandBox
{
    public class UserStageConstraints : BoxedObject
    {
        //////////////////////////////////
        // member variable, 
        //////////////////////////////////
        private Dictionary<int, StageConstraints> list = new Dictionary<int, StageConstraints>();

        public void Clear()
        {
            list.Clear();
        }

        ////////////////////////////////////////////////
        // function, 
        ////////////////////////////////////////////////
        public StageConstraints Get(int map_type)
        {
            StageConstraints sc = null;
            list.TryGetValue(map_type, out sc);
            return sc;
        }

        /// <summary>
        /// map_type is used both as the dictionary key and as a stored field; objects returned
        /// earlier by Get are updated in place.
        /// </summary>
        public void Parse(List<object> array)
        {
            foreach (object o in array)
            {
                JsonDic dic = (JsonDic)o;

                int map_type = dic.GetInt("map_type");

                StageConstraints sc = Get(map_type);
                if (sc == null)
                {
                    sc = new StageConstraints();
                    list.Add(map_type, sc);
                }

                sc.Parse(dic);
            }
        }

        ////////////////////////////////////////////////
        // InnerClass, 
        ////////////////////////////////////////////////
        public class StageConstraints
        {
            public int map_type;
            public int count;
            public int recharged_count;
            public int max_count;
            /// <summary>
            /// These times are kept as the raw strings from the server; nothing here parses them.
            /// </summary>
            public string max_count_extension_expire_time;
            public string waiting_time;
            public string next_reset_time;
            public StageConstraints()
            {
            }

            public void Parse(JsonDic dic)
            {
                map_type = dic.GetInt("map_type");
                count = dic.GetInt("count");
                // The field is read from the "recharge_count" key.
                recharged_count = dic.GetInt("recharge_count");
                max_count = dic.GetInt("max_count");

                max_count_extension_expire_time = dic.GetString("max_count_extension_expire_time");
                waiting_time = dic.GetString("waiting_time");
                next_reset_time = dic.GetString("next_reset_time");
            }
        }
    }
}
