/*
 * Holds training reward rows loaded through the RefDataTable cycle. StartParse empties the
 * dictionary, then MakeNewRecord creates one record per key, stores it and returns it to be
 * filled. GetInstance caches the table found in RefData under "ref_train_reward", and
 * GetTrainRewardData finds a row by composing its key.
 */
using System.Collections.Generic;
using TelteLor.MiniJSON;
using UnityEngine;
using TelteLor;

namespace GarriNex.SandBox
{
    /// <summary>
    /// Training rewards keyed as "map_ref_id:reward_index".
    /// </summary>
    public class RefTrainReward : RefDataTable
    {
        public static class ResultType { public const int Rp = 0, Energy = 1, Item = 2, PCExp = 3; }

        private static RefTrainReward instance = null;

        public class RefTrainReward_Record : RefDataRecord
        {
            /// <summary>
            /// Each int read by Parse is converted implicitly to sec_int on assignment.
            /// </summary>
            public sec_int map_ref_id;
            public sec_int reward_index;
            public sec_int reward_type;
            public sec_int reward_param1;
            public sec_int reward_param2;
            public sec_int reward_param3;
            public override void Parse(JsonDic ref_data_row)
            {
                map_ref_id = ref_data_row.GetInt("map_ref_id");
                reward_index = ref_data_row.GetInt("reward_index");
                reward_type = ref_data_row.GetInt("reward_type");
                reward_param1 = ref_data_row.GetInt("reward_param1");
                reward_param2 = ref_data_row.GetInt("reward_param2");
                reward_param3 = ref_data_row.GetInt("reward_param3");
            }
        }

        /// <summary>
        /// Public and also returned live by table, so changes made by callers alter the loaded
        /// data.
        /// </summary>
        public Dictionary<string, RefTrainReward_Record> _table_data = new Dictionary<string, RefTrainReward_Record>();
        
        public RefTrainReward() : base()
        {
        }

        public override void StartParse()
        {
            _table_data.Clear();
        }

        public override RefDataRecord MakeNewRecord(string key)
        {
            RefTrainReward_Record newRefTrainReward = new RefTrainReward_Record();
            // Add throws ArgumentException on a duplicate key, so StartParse must clear the
            // previous load first.
            _table_data.Add(key, newRefTrainReward);

            return newRefTrainReward;
        }

        public Dictionary<string, RefTrainReward_Record> table
        {
            get { return _table_data; }
        }
        
        /// <summary>
        /// Lazy cache. A null lookup is not stored and is retried on the next call.
        /// </summary>
        public static RefTrainReward GetInstance()
        {
            if (instance == null)
            {
                // The cast throws InvalidCastException if the table under this name is of another
                // type.
                instance = (RefTrainReward)RefData.GetInstance().GetRefTableData("ref_train_reward");
            }
            return instance;
        }

        //通过stage和index获取奖励配置数据
        public RefTrainReward_Record GetTrainRewardData(int ref_map_id, int reward_index)
        {
            // (100, 2) gives the key "100:2". Returns null when there is no row.
            string key = string.Format("{0}:{1}", ref_map_id, reward_index);
            RefTrainReward_Record data = null;
            // The lookup uses the key given to MakeNewRecord, not the parsed fields, so it finds a
            // row only when the loader keyed it the same way.
            if(_table_data.TryGetValue(key, out data))
            {
                return data;
            }
            return null;
        }
    }
}
