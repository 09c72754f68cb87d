/*
 * Holds a player's decomposition state parsed from server JSON: whether it is running, its start
 * time, the item being decomposed, and the expected result item and count. GetDecomposingTime
 * builds a RefDecomposition key from the item and the result count to read the required time.
 * Clear and Parse reset or refill these fields and bump the inherited revision counter.
 */
using UnityEngine;
using System.Collections.Generic;
using TelteLor.MiniJSON;

namespace GarriNex.SandBox
{
    public class PcDecomposition : BoxedObject
    {
        string last_start_decomposition_time;

        int is_decomposing;

        GameItem gi_to_decompose;

        int result_count;

        int result_item_ref_id;

        public PcDecomposition()
        {
        }

        public string LastStartDecompositionTime
        {
            get { return last_start_decomposition_time; }
            set { last_start_decomposition_time = value; revision++; }
        }

        public bool IsDecomposing()
        {
            if (is_decomposing != 0)
            {
                return true;
            }
            return false;
        }

        public GameItem GetItemToDecompose()
        {
            return gi_to_decompose;
        }

        public int GetResultCount()
        {
            return result_count;
        }

        public int GetResultItemRefId()
        {
            return result_item_ref_id;
        }

        /// <summary>
        /// Returns -1 when there is no item or no table entry. The key is season:grade:weapon
        /// flag:result_count, where the flag is 1 for weapons and 0 otherwise; a season 2, grade 4
        /// weapon yielding 3 items looks up "2:4:1:3".
        /// </summary>
        public int GetDecomposingTime()
        {
            GameItem gi = null;
            if (gi_to_decompose != null)
            {
                gi = gi_to_decompose;
            }
            else
            {
                return -1;
            }

            byte is_weapon = 0;
            if (gi.IsWepaon() == true)
            {
                is_weapon = 1;
            }

            string decomposition_key = gi.GetSeasonId() + ":" + gi.GetGrade() +":" + is_weapon + ":" + result_count;

            RefDecomposition.RefDecomposition_Record rec = null;
            if (RefDecomposition.GetInstance()._table_data.TryGetValue(decomposition_key, out rec) == false)
            {
                return -1;
            }

            return rec.required_time;
        }

        /// <summary>
        /// With the item cleared, GetDecomposingTime returns -1 until the next Parse supplies one.
        /// </summary>
        public void Clear()
        {
            last_start_decomposition_time = string.Empty;
            gi_to_decompose = null;

            revision++;
        }

        public void Parse(List<object> decomposition_data, List<object> items)
        {
            // A missing or empty decomposition_data logs an error and changes nothing.
            if (decomposition_data == null || decomposition_data.Count == 0)
            {
                Debug.LogError("invalid decomposition data!");
                return;
            }

            JsonDic decomposition_data_dic = (JsonDic)decomposition_data[0];
            is_decomposing = decomposition_data_dic.GetInt("is_decomposing");
            last_start_decomposition_time = decomposition_data_dic.GetString("last_start_decomposition_time");
            result_count = decomposition_data_dic.GetInt("result_count");
            result_item_ref_id = decomposition_data_dic.GetInt("result_item_ref_id");

            // When items is missing or empty, the scalar fields above are already updated and the
            // item to decompose keeps its previous value.
            if (items == null || items.Count == 0)
            {
                return;
            }

            // Only the first entry is examined. It becomes the item to decompose only when its uid
            // equals item_uid_to_decompose; otherwise the previous item stays.
            JsonDic item_dic = (JsonDic)items[0];
            if (decomposition_data_dic.GetLong("item_uid_to_decompose") == item_dic.GetLong("item_uid"))
            {
                gi_to_decompose = new GameItem();
                gi_to_decompose.Parse(item_dic);
            }

            revision++;
        }
    }
}
