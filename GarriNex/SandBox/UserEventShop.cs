/*
 * Keeps the player's event-shop purchase records, keyed by event reference id, and combines them
 * with the RefEventShop table to decide which sale events can be shown or bought. Parse replaces
 * the records from a server array. GetCurrentEventList and IsValidEventShop apply purchase-limit
 * and time checks, reading the start and end times stored as strings on each record.
 */
using System.Collections.Generic;
using TelteLor.MiniJSON;
using System;
using TelteLor;

namespace GarriNex.SandBox
{
    public class UserEventShopData
    {
        public sec_int user_uid;
        public sec_int event_ref_id;
        public sec_int bought_count;
        public sec_string start_time;
        public sec_string end_time;
        public sec_string data1;
        public sec_string data2;
        public sec_string data3;

        public UserEventShopData() { }
        /// <summary>
        /// Copies the server fields as-is; start_time and end_time stay strings and are parsed only
        /// when checked.
        /// </summary>
        public void Parse(JsonDic message)
        {
            user_uid = message.GetInt("user_uid");
            event_ref_id = message.GetInt("event_ref_id");
            bought_count = message.GetInt("bought_count");
            start_time = message.GetString("start_time");
            end_time = message.GetString("end_time");

            data1 = message.GetString("data1");
            data2 = message.GetString("data2");
            data3 = message.GetString("data3");
        }
    }

    public class UserEventShop : BoxedObject
    {
        public Dictionary<int, UserEventShopData> _event_data = new Dictionary<int, UserEventShopData>();
        public UserEventShop()
            : base()
        {

        }

        public void Clear()
        {
            _event_data.Clear();
            ++revision;
        }


        public void Parse(List<object> data_array)
        {
            // A null array leaves the existing records and the revision untouched.
            if (null == data_array)
                return;

            _event_data.Clear();

            // Each element is cast to JsonDic by the foreach, and Dictionary.Add throws if two
            // elements share an event_ref_id.
            foreach (JsonDic data in data_array)
            {
                UserEventShopData item_data = new UserEventShopData();
                item_data.Parse(data);
                _event_data.Add(item_data.event_ref_id, item_data);
            }
            ++revision;
        }

        public void Remove(int key)
        {
            _event_data.Remove(key);
            ++revision;
        }

        /// <summary>
        /// 현재 상품 판매 이벤트 중인 상품 리스트
        /// </summary>
        /// <returns></returns>
        public List<int> GetCurrentEventList()
        {
            List<int> list = new List<int>();

            foreach (var event_shop in _event_data)
            {
                // 기간 체크
                RefEventShop.RefEventShop_Record ref_event_shop = RefEventShop.GetInstance().GetRefData((int)event_shop.Value.event_ref_id);
                if (null != ref_event_shop)
                {
                    // An available_count of 0 lets the event through regardless of how many were
                    // bought; otherwise bought_count must still be below the limit.
                    if ((ref_event_shop.available_count > (int)event_shop.Value.bought_count) || ref_event_shop.available_count == 0)    // 구매 횟수 체크
                    {
                        // DateTime.Parse throws a FormatException if the stored string cannot be
                        // parsed.
                        DateTime start_time = DateTime.Parse(event_shop.Value.start_time);
                        DateTime end_time = DateTime.Parse(event_shop.Value.end_time);
                        if (DateTime.UtcNow < end_time)                                                                                     // 종료 시간 체크   
                        {
                            list.Add(event_shop.Value.event_ref_id);
                        }
                    }
                }
                else
                {
                    // Records with no matching reference entry are logged and left out of the
                    // result.
                    UnityEngine.Debug.LogError("Not Found EventShop ID!!");
                }
            }
            return list;
        }


        /// <summary>
        /// An event is valid only when both records exist, bought_count is strictly below
        /// available_count, and the current UTC time lies strictly between start and end.
        /// </summary>
        public bool IsValidEventShop(int event_ref_id)
        {
            var user_event_data = GetEventShopData(event_ref_id);
            var ref_event_data = RefEventShop.GetInstance().GetRefData(event_ref_id);

            if (null != ref_event_data && null != user_event_data)
            {
                if (ref_event_data.available_count > (int)user_event_data.bought_count)
                {
                    DateTime start_time = DateTime.Parse(user_event_data.start_time);
                    DateTime end_time = DateTime.Parse(user_event_data.end_time);
                    DateTime now_time = DateTime.UtcNow;
                    if (start_time < now_time && now_time < end_time)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Scans the values for a matching event_ref_id; since Parse keys the dictionary by that
        /// id, this finds the same record a key lookup would.
        /// </summary>
        public UserEventShopData GetEventShopData(int event_ref_id)
        {
            foreach (var event_shop_data in _event_data)
            {
                if (event_shop_data.Value.event_ref_id == event_ref_id)
                {
                    return event_shop_data.Value;
                }
            }
            return null;
        }

    }
}
