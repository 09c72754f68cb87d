/*
 * Holds the reforging state: whether a reforge is running, when the last one started, the item
 * being reforged and its result. Parse reads only the first record of the reforging data. It
 * builds each GameItem from the item record whose item_uid matches the uid named in that record.
 */
using System.Collections.Generic;
using TelteLor;
using TelteLor.MiniJSON;
using UnityEngine;

namespace GarriNex.SandBox
{
public class PcReforging : BoxedObject
	{
		sec_string last_start_reforge_time;
		public string LastStartReforgeTime {
			get {
				return last_start_reforge_time;
			}
			set {
				last_start_reforge_time = value;
				revision ++;
			}
		}

		/// <summary>
		/// IsReforging treats any nonzero value as reforging.
		/// </summary>
		sec_int is_reforging;

        GameItem gi_reforged;
        GameItem gi_to_reforge;

        public PcReforging()
        {
        }

        public GameItem GetReforgedItem()
        {
            return gi_reforged;
        }

        public GameItem GetItemToReforge()
        {
            return gi_to_reforge;
        }

        /// <summary>
        /// Always returns 1.
        /// </summary>
        public int GetReforgingTime()
        {
            return 1;
        }

		public void Clear() {
			last_start_reforge_time = string.Empty;
			is_reforging = 0;
            gi_reforged = null;
            gi_to_reforge = null;
			revision++;
		}

        public void Parse (List<object> reforging_data, List<object> items)
        {
            // An empty list logs an error and keeps the previous state.
            if (reforging_data.Count == 0) {
                Debug.LogError("invalid reforging data!");
                return;
            }

            JsonDic reforging_data_dic = (JsonDic)reforging_data[0];
            is_reforging = reforging_data_dic.GetInt("is_reforging");
            // The fields are written directly rather than through the property, so revision is
            // bumped once at the end.
            last_start_reforge_time = reforging_data_dic.GetString("last_start_reforge_time");

            // List.Find returns null when no record matches, which leaves the item null.
            JsonDic item_dic = (JsonDic)items.Find(delegate(object i) {
                return ((JsonDic)i).GetLong("item_uid") == reforging_data_dic.GetLong("item_uid_to_reforge");
            });
            if (item_dic == null) {
                gi_to_reforge = null;
            } else {
                // A matched record with item_uid 0 also leaves the item null.
                if (item_dic.GetLong("item_uid")==0){
                    gi_to_reforge = null;
                } else {
                    gi_to_reforge = new GameItem();
                    gi_to_reforge.Parse(item_dic);
                }
            }

            item_dic = (JsonDic)items.Find(delegate(object i) {
                return ((JsonDic)i).GetLong("item_uid") == reforging_data_dic.GetLong("item_uid_reforged");
            });
            if (item_dic == null) {
                gi_reforged = null;
            } else {
                if (item_dic.GetLong("item_uid")==0){
                    gi_reforged = null;
                } else {
                    gi_reforged = new GameItem();
                    gi_reforged.Parse(item_dic);
                }
            }

            revision++;
        }

        public bool IsReforging()
        {
            if ((int)is_reforging != 0) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the same object as GetReforgedItem.
        /// </summary>
        public GameItem GetResultItem()
        {
            return gi_reforged;
        }
    }
}
