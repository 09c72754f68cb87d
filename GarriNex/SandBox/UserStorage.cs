/*
 * Holds the user's inventory as GameItem objects keyed by item uid, plus a capacity Size. Parse
 * joins the inventory uid list with the item records. AddItem merges a stackable item into an
 * existing one with the same RefId when the stack limit allows; otherwise it stores the item under
 * its own uid. EraseItem removes an item, and GetDisplayList returns a sorted copy. Size changes,
 * AddItem, EraseItem and Parse each bump revision.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TelteLor;
using TelteLor.MiniJSON;

namespace GarriNex.SandBox
{
    public class UserStorage : BoxedObject
    {
        /// <summary>
        /// Sorts by item type first, then by RefId, both ascending. Items equal in both compare as
        /// 0, and List.Sort is not stable, so their order may vary.
        /// </summary>
        public class Compare_ForDisplay : IComparer<GameItem>
        {
            public int Compare(GameItem a, GameItem b)
            {
                if (a.GetItemType() < b.GetItemType()) return -1;
                if (a.GetItemType() > b.GetItemType()) return 1;

                if (a.RefId < b.RefId) return -1;
                if (a.RefId > b.RefId) return 1;

                return 0;
            }
        }

        /////////////////////////////
        // 멤버 변수
        /////////////////////////////

        private Dictionary<long, GameItem> item_dic = new Dictionary<long, GameItem>();
        private sec_int _size = 0;
        

        /////////////////////////////
        // Getter / Setter
        /////////////////////////////

        public int Size
        {
            get { return _size; }
            // Every set bumps revision, even if the value is unchanged.
            set { _size = value; ++revision; }
        }

        
        /////////////////////////////
        // 멤버 함수
        /////////////////////////////

        public UserStorage()
        {
        }

        /// <summary>
        /// Empties only the items; Size keeps its value.
        /// </summary>
        public void Clear()
        {
            item_dic.Clear();
        }


        /// <summary>
        /// Builds a new sorted array on each call; the dictionary is not reordered.
        /// </summary>
        public GameItem[] GetDisplayList()
        {
            List<GameItem> list = new List<GameItem>();

            foreach ( GameItem gi in item_dic.Values)
            {
	            list.Add(gi);
            }

            list.Sort(new Compare_ForDisplay());

            return list.ToArray();
        }


        public GameItem FindItemByUid(long item_uid)
        {
            GameItem gi = null;
            if (item_dic.TryGetValue(item_uid, out gi) == false)
            {
                return null;
            }
            return gi;
        }

        /// <summary>
        /// Linear scan that returns the first match. When several items share a RefId, which one is
        /// returned follows the dictionary's enumeration order.
        /// </summary>
        public GameItem FindItemByRefId(int ref_id)
        {
            foreach (GameItem gi in item_dic.Values)
            {
                if (gi.RefId == ref_id)
                {
                    return gi;
                }
            }

            return null;
        }

        /// <summary>
        /// Example: a stackable item with count 20 and an existing stack of 30 under a limit of 99
        /// gives 50, and the new object is not stored. With an existing stack of 80, the sum of 100
        /// exceeds 99, so the new item is stored separately under its own uid.
        /// </summary>
        public void AddItem(GameItem gi)
        {
            if (gi == null)
            {
                return;
            }

            ++revision;

            if (gi.IsStackable())
            {
                GameItem existed = FindItemByRefId(gi.RefId);
                if (existed != null && existed.Count + gi.Count <= existed.GetRefItem().stackable_amount)
                {
                    existed.Count += gi.Count;
                    return;
                }
            }
            // Removing first makes the add a replace, where a bare Add would throw on a repeated
            // uid. An item with Count 0 or less removes any entry under that uid and stores
            // nothing.
            item_dic.Remove(gi.ItemUid);
            if (0 < gi.Count)
            {
                item_dic.Add(gi.ItemUid, gi);
            }
        }

        public void EraseItem(GameItem gi)
        {
            if (gi == null)
            {
                return;
            }
            item_dic.Remove(gi.ItemUid);
            ++revision;
        }
	
        /// <summary>
        /// Size is the number of inventory entries. Each inventory uid is matched against every
        /// item record, so the work grows with their product. Item records with uid 0, or whose uid
        /// is not listed in the inventory, are not stored. If two records share a listed uid, the
        /// second Add throws.
        /// </summary>
        public void Parse(List<object> inventory, List<object> items)
        {
            item_dic.Clear();

            Size = inventory.Count;

            foreach ( object inventory_item in inventory )
            {
                JsonDic inventory_json = (JsonDic)inventory_item;
                int inventory_uid = inventory_json.GetInt("item_uid");
				
                foreach ( object item in items )
                {
                    JsonDic item_json = (JsonDic)item;
					
                    int item_uid = item_json.GetInt("item_uid");
					if(item_uid == 0)
					{
						// invalid item uid, skip
					}
					else if ( item_uid == inventory_uid )
                    {
                        GameItem gi = new GameItem();
                        gi.Parse(item_json);
						
                        item_dic.Add(item_uid, gi);
                        ++revision;
                    }
                }
            }
        }

    }
}
