/*
 * Holds timed bonuses per service type, each with a ratio and an expiry string, as read from
 * server JSON. Parse replaces the set, and Update merges entries in place. The three getters look
 * up the exp (10), gold (20) and speed (30) keys and return null when an entry is absent. Expiry
 * is stored but not checked here.
 */
using System.Collections.Generic;
using TelteLor;
using TelteLor.MiniJSON;

namespace GarriNex.SandBox
{
    public class UserTimeServiceData
    {
        public sec_int user_uid = 0;
        public sec_int service_type = 0;
        /// <summary>
        /// Read with GetDouble, so fractional ratios are kept.
        /// </summary>
        public sec_double ratio = 0;
        public sec_string expired_date = string.Empty;

        public UserTimeServiceData()
        {
        }

        public void Update(JsonDic json_data)
        {
            user_uid = json_data.GetInt("user_uid");
            service_type = json_data.GetInt("service_type");
            ratio = json_data.GetDouble("ratio");
            expired_date = json_data.GetString("expired_date");
        }
    }

    public class UserTimeService : BoxedObject
    {
        //////////////
        // const
        //////////////
        public const int _key_exp = 10;
        /// <summary>
        /// Like _key_exp, these constants are service_type values used as keys into _data.
        /// </summary>
        public const int _key_gold = 20;
        public const int _key_speed = 30;

        //////////////
        // members
        //////////////
        // service_type
        public Dictionary<int, UserTimeServiceData> _data = new Dictionary<int, UserTimeServiceData>();

        //////////////
        // function...
        //////////////
        public UserTimeService()
        {
        }

        public void Clear()
        {
            _data.Clear();
        }

        /// <summary>
        /// Replaces everything. If two entries share a service_type, Dictionary.Add throws
        /// ArgumentException.
        /// </summary>
        public void Parse(List<object> json_array)
        {
            _data.Clear();

            foreach (JsonDic json_data in json_array)
            {
                UserTimeServiceData new_data = new UserTimeServiceData();
                new_data.Update(json_data);

                _data.Add(new_data.service_type, new_data);
            }
            ++revision;
        }

        /// <summary>
        /// Updates in place, so objects returned earlier by the getters change too.
        /// </summary>
        public void Update(JsonDic json_data)
        {
            int service_type = json_data.GetInt("service_type");

            UserTimeServiceData find_data = null;
            if (_data.TryGetValue(service_type, out find_data) == false)
            {
                find_data = new UserTimeServiceData();
                _data.Add(service_type, find_data);
            }
            find_data.Update(json_data);
            ++revision;
        }

        public void Update(List<object> json_array)
        {
            foreach (JsonDic json_data in json_array)
            {
                Update(json_data);
            }
            // revision is bumped once per entry inside Update, plus once more here.
            ++revision;
        }

        /// <summary>
        /// Returns null when no exp entry exists; expired_date is not compared with the current
        /// time.
        /// </summary>
        public UserTimeServiceData GetTimeService_Exp()
        {
            UserTimeServiceData data = null;
            _data.TryGetValue(_key_exp, out data);
            
            return data;
        }

        public UserTimeServiceData GetTimeService_Gold()
        {
            UserTimeServiceData data = null;
            _data.TryGetValue(_key_gold, out data);

            return data;
        }

        public UserTimeServiceData GetTimeService_Speed()
        {
            UserTimeServiceData data = null;
            _data.TryGetValue(_key_speed, out data);

            return data;
        }
    }
}
