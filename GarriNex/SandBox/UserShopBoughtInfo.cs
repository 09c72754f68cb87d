/*
 * Tracks how often each shop product has been bought, keyed by product_ref_id. Parse replaces the
 * whole set from a JSON array. Each Update merges one entry or many, creating records for new
 * products and overwriting existing ones in place. GetData returns null for a product with no
 * record.
 */
using System.Collections.Generic;
using TelteLor;
using TelteLor.MiniJSON;

namespace GarriNex.SandBox
{
    public class UserShopBoughtData
    {
        public sec_int user_uid = 0;
        public sec_int product_ref_id = 0;
        public sec_int cur_bought_count = 0;
        public sec_string last_bought_time = string.Empty;

        public UserShopBoughtData()
        {
        }

        /// <summary>
        /// Overwrites all four fields from the entry.
        /// </summary>
        public void Update(JsonDic json_data)
        {
            user_uid = json_data.GetInt("user_uid");
            product_ref_id = json_data.GetInt("product_ref_id");
            cur_bought_count = json_data.GetInt("cur_bought_count");
            last_bought_time = json_data.GetString("last_bought_time");
        }
    }

    public class UserShopBoughtInfo : BoxedObject
    {
        // product_ref_id
        public Dictionary<int, UserShopBoughtData> _data = new Dictionary<int, UserShopBoughtData>();

        public UserShopBoughtInfo()
        {
        }

        public void Clear()
        {
            _data.Clear();
        }

        /// <summary>
        /// Replaces everything. If two entries share a product_ref_id, Dictionary.Add throws
        /// ArgumentException.
        /// </summary>
        public void Parse(List<object> json_array)
        {
            _data.Clear();

            foreach (JsonDic json_data in json_array)
            {
                UserShopBoughtData new_data = new UserShopBoughtData();
                new_data.Update(json_data);

                _data.Add(new_data.product_ref_id, new_data);
            }
            ++revision;
        }

        /// <summary>
        /// Updates the existing record in place, so references already handed out through GetData
        /// see the new values.
        /// </summary>
        public void Update(JsonDic json_data)
        {
            int product_ref_id = json_data.GetInt("product_ref_id");

            UserShopBoughtData find_data = null;
            if (_data.TryGetValue(product_ref_id, out find_data) == false)
            {
                find_data = new UserShopBoughtData();
                _data.Add(product_ref_id, find_data);
            }
            find_data.Update(json_data);
            ++revision;
        }

        /// <summary>
        /// revision is bumped once per entry inside Update, plus once more here.
        /// </summary>
        public void Update(List<object> json_array)
        {
            foreach (JsonDic json_data in json_array)
            {
                Update(json_data);
            }
            ++revision;
        }

        public UserShopBoughtData GetData(int _product_ref_id)
        {
            UserShopBoughtData ret = null;
            _data.TryGetValue(_product_ref_id, out ret);
            return ret;
        }
    }
}
