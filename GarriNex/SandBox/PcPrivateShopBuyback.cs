/*
 * Holds the stall's buyback list in a uid-keyed dictionary. Parse rebuilds it by pairing server
 * rows with item records, and AddItem and EraseItem change it one entry at a time, each bumping
 * the inherited revision. GetDisplayList copies the values into a new array sorted by item type
 * and then ref id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TelteLor.MiniJSON;
using UnityEngine;
using System.Linq;

namespace GarriNex.SandBox
{
	/// <summary>
	/// Buyback list for the personal stall, keyed by uid.
	/// </summary>
	public class PcPrivateShopBuyback : BoxedObject
	{
        Dictionary<long, GameItem> item_dic = new Dictionary<long, GameItem>();
		
		public PcPrivateShopBuyback()
		{
		}

		public int Size
		{
			get
			{
                // Reports the live entry count, so there is no stored size to go stale.
                return item_dic.Count;
			}
		}
		
		public void Clear()
		{
            // Unlike the other changes, emptying the list leaves revision where it was.
            item_dic.Clear();
		}
		
        public GameItem[] GetDisplayList()
        {
            List<GameItem> _list = new List<GameItem>();
            
            foreach (var v in item_dic)
            {
                _list.Add(v.Value);
            }
            
            _list.Sort(new Compare_ForDisplay());
            
            return _list.ToArray();
        }

        public GameItem FindItemByUid(long item_uid)
        {
            GameItem i = null;
            if (item_dic.TryGetValue(item_uid, out i) == false) return null;
            return i;
        }

        public void AddItem(GameItem gi)
        {
            if(gi == null)
                return;

            // Removing before Add makes a repeated uid replace the old entry rather than throw.
            item_dic.Remove(gi.ItemUid);
            item_dic.Add(gi.ItemUid, gi);
			revision++;
        }

		public void EraseItem(GameItem gi)
		{
            if(gi == null)
                return;
			
			item_dic.Remove(gi.ItemUid);

            revision++;
        }
		
		/// <summary>
		/// Revision is bumped per matched item, so an empty list leaves revision unchanged; uids
		/// read as int.
		/// </summary>
		public void Parse(List<object> private_shop_buyback, List<object> items)
		{
			item_dic.Clear();
			foreach(object v in private_shop_buyback) {
				JsonDic private_buyback_dic = (JsonDic)v;
				// Both sides are read with GetInt, so the comparison stays in one type; the int
				// key widens to long when it is stored.
				int item_uid = private_buyback_dic.GetInt("item_uid");
				
				foreach(object item in items) {
					JsonDic item_dic = (JsonDic)item;
					
					int an_item_uid = item_dic.GetInt("item_uid");
					// Records with uid 0 never match, so a buyback row with uid 0 yields no item.
					if ( an_item_uid == 0 ) {
						continue;
					}
					
					if ( an_item_uid == item_uid ) {
						GameItem gi = new GameItem();
						gi.Parse(item_dic);

						// Throws here if one row matches two records with the same uid, or if one
						// uid appears in two rows.
						this.item_dic.Add(an_item_uid, gi);
						revision ++;
					}
				}
			}
		}

        public class Compare_ForDisplay : IComparer<GameItem>
        {
            public Compare_ForDisplay()
            {

            }

            /// <summary>
            /// Ascending item type, then ref id; equal pairs keep no guaranteed order since
            /// List.Sort is unstable.
            /// </summary>
            public int Compare(GameItem a, GameItem b)
            {
                if(a.GetItemType() < b.GetItemType())
                    return -1;
                else if(a.GetItemType() > b.GetItemType())
                    return 1;
				
                if(a.RefId < b.RefId)
                    return -1;
                else if(a.RefId > b.RefId)
                    return 1;

                return 0;
            }
        }
	}
}
