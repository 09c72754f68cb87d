/*
 * Keeps the items put up in the personal stall in a uid-keyed dictionary. Parse rebuilds it from
 * server rows, and AddItem and EraseItem change one entry at a time. Parse pairs each stall row
 * with the item record of the same uid. Every change except Clear bumps the inherited revision, so
 * observers can tell the listing moved. GetDisplayList returns a fresh array sorted by the nested
 * comparer, so callers never see dictionary order.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System;
using System.Collections.Generic;
using TelteLor.MiniJSON;

namespace GarriNex.SandBox
{
	/// <summary>
	/// Items listed in the personal stall, keyed by uid.
	/// </summary>
	public class PcPrivateShop : BoxedObject
	{
        Dictionary<long, GameItem> item_dic = new Dictionary<long, GameItem>();
		
		public PcPrivateShop()
		{
		}

		/// <summary>
		/// Reports the live entry count, so it follows AddItem, EraseItem and Parse at once and has
		/// no separate field to keep in step.
		/// </summary>
		public int Size
		{
			get
			{
                return item_dic.Count;
			}
		}
		
		/// <summary>
		/// Does not bump revision.
		/// </summary>
		public void Clear()
		{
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

            // Removing first lets a listing whose uid is already held be replaced rather than
            // throwing from Add.
            item_dic.Remove(gi.ItemUid);
            item_dic.Add(gi.ItemUid, gi);
			revision++;
        }
		
		public void EraseItem(GameItem gi)
		{
            if(gi == null)
                return;
			
			// Revision is bumped even when the uid was not listed.
			item_dic.Remove(gi.ItemUid);
            revision++;
		}

		
		/// <summary>
		/// Uids are read as int here, so values beyond int range do not match; revision is bumped
		/// once after the whole load.
		/// </summary>
		public void Parse(List<object> private_shop, List<object> items)
		{
			item_dic.Clear();

			// Each row is checked against every item record, so the cost is rows times records. A
			// uid listed in two rows, or two records sharing one uid, throws from Add.
			foreach(object v in private_shop) {
				JsonDic private_shop_dic = (JsonDic)v;
				long item_uid = private_shop_dic.GetLong("item_uid");
				
				foreach(object item in items) {
					JsonDic item_dic = (JsonDic)item;
					
					long an_item_uid = item_dic.GetLong("item_uid");
					if ( an_item_uid == 0 ) {
						continue;
					}
					
					if ( an_item_uid == item_uid ) {
						GameItem gi = new GameItem();
						gi.Parse(item_dic);

						this.item_dic.Add(an_item_uid, gi);
					}
				}
			}

			revision ++;
		}

        public class Compare_ForDisplay : IComparer<GameItem>
        {
            public Compare_ForDisplay()
            {
				
            }
			
            public int Compare(GameItem a, GameItem b)
            {
                // Reference-only entries sort before real items, then by display id, item type and
                // ref id ascending.
                if(!a.RefItemOnly && b.RefItemOnly) {
                    // A real item compared with a reference-only one returns 1, which places the
                    // real item after it.
                    return 1;
                } else if(a.RefItemOnly && !b.RefItemOnly) {
                    return -1;
                }

                if(a.DisplayId < b.DisplayId)
                    return -1;
                else if(a.DisplayId > b.DisplayId)
                    return 1;

                if(a.GetItemType() < b.GetItemType())
                    return -1;
                else if(a.GetItemType() > b.GetItemType()) {
                    return 1;
                }
				
                if(a.RefId < b.RefId)
                    return -1;
                else if(a.RefId > b.RefId) {
                    return 1;
                }

                return 0;
            }
        }
	}
}
