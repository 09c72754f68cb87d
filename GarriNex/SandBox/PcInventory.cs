/*
 * Holds the player's items keyed by item uid and offers lookups, filtered and sorted lists, and
 * changes that keep item stacks together. Parse and AddItems build GameItem objects by matching
 * inventory entries to item records by uid. AddItem merges a stackable item into an existing stack
 * with the same ref id when the total fits, while UpdateItem and UpdateItemV1 replace the entry
 * under the same uid. GetDisplayList and the GetItemListByType overloads return arrays ordered by
 * Compare_ForDisplay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TelteLor;
using TelteLor.MiniJSON;

namespace GarriNex.SandBox
{
public class PcInventory : BoxedObject
    {
        Dictionary<long, GameItem> item_dic = new Dictionary<long, GameItem>();

        public PcInventory()
        {

        }

        /// <summary>
        /// Only RepresentNewAlivalCount recomputes this, so it keeps its last value while items
        /// change. It counts entries whose ConfirmedItem is false.
        /// </summary>
        int new_item_count = 0;
        public int NewItemCount {
            get {
                return new_item_count;
            }
        }

        public void RepresentNewAlivalCount() {
            new_item_count = 0;
            foreach(GameItem gi in item_dic.Values) {
                if (gi.ConfirmedItem == false) {
                    new_item_count ++;
                }
            }
        }

        public void Clear()
        {
            item_dic.Clear();
        }

        /// <summary>
        /// Parse sets this to the number of inventory entries, which can exceed the number of
        /// stored items when an entry has no matching record.
        /// </summary>
        sec_int _size = 0;
        public int Size
        {
            get
            {
                return _size;
            }
            set
            {
                _size = value;
                revision++;
            }
        }

        // 인벤토리를 보여줄때 정해진 순서대로 나열해준다.
        // 보여줄때만 사용할 것!
        public GameItem[] GetDisplayList()
        {
            List<GameItem> _list = new List<GameItem>();

            foreach (var v in item_dic)
            {
                _list.Add(v.Value);
            }

            // List.Sort is not stable, so items that compare equal on every key can come out in
            // any order.
            _list.Sort(new Compare_ForDisplay());

            return _list.ToArray();
        }

        /// <summary>
        /// Unsorted and in dictionary enumeration order. The list is new on each call, but it holds
        /// the stored GameItem objects.
        /// </summary>
        public List<GameItem> GetItemList() {
            List<GameItem> _list = new List<GameItem>();
            
            foreach (var v in item_dic)
            {
                _list.Add(v.Value);
            }
            
            return _list;
        }

        public GameItem FindItemByUid(long item_uid)
        {
            GameItem i = null;
            if (item_dic.TryGetValue(item_uid, out i) == false) return null;
            return i;
        }

        /// <summary>
        /// Returns the first entry in enumeration order with that ref id; AddItem uses it to pick
        /// the stack to merge into.
        /// </summary>
        public GameItem FindItemByRefId(int ref_id)
        {
            foreach (var v in item_dic) {
                GameItem i = v.Value;
                if (i.RefId == ref_id)
                    return i;
            }

            return null;
        }

        /// <summary>
        /// Sums Count over every entry with that ref id, since one ref id can be split across
        /// several uids once a stack fills up.
        /// </summary>
        public int GetItemTotalCount(int ref_id)
        {
            int total_count = 0;
            foreach (var v in item_dic) {
                GameItem i = v.Value;
                if (i.RefId == ref_id)
                    total_count += i.Count;
            }

            return total_count;
        }

        public GameItem[] GetItemListByType(List<short> list_type)
        {
            List<GameItem> list = new List<GameItem>();

            foreach (var v in item_dic) {
                GameItem gi = v.Value;
                short type = gi.GetItemType();

                if (!list_type.Contains(type))
                    continue;

                list.Add(gi);
            }

            list.Sort(new Compare_ForDisplay());

            return list.ToArray();
        }

        public GameItem[] GetItemListByType(short type)
        {
            List<GameItem> list = new List<GameItem>();
            
            foreach (var v in item_dic) {
                GameItem gi = v.Value;
                short _type = gi.GetItemType();
                
                if (_type != type)
                    continue;
                
                list.Add(gi);
            }
            
            list.Sort(new Compare_ForDisplay());
            
            return list.ToArray();
        }

        /// <summary>
        /// Keeps items of the given type that CanEquip accepts for class_type.
        /// </summary>
        public GameItem[] GetItemListByType(short type, byte class_type)
        {
            List<GameItem> list = new List<GameItem>();
            
            foreach (var v in item_dic) {
                GameItem gi = v.Value;
                short _type = gi.GetItemType();
                
                if (_type != type)
                    continue;

                if (!gi.CanEquip(class_type))
                    continue;

                list.Add(gi);
            }
            
            list.Sort(new Compare_ForDisplay());
            
            return list.ToArray();
        }

        public class Compare_ForDisplay : IComparer<GameItem>
        {
            public Compare_ForDisplay()
            {

            }

            /// <summary>
            /// Orders by desc type ascending; then season, grade, quality, item type and ref
            /// sub_type descending; then available_class ascending. It returns 0 only when all
            /// seven tie. For example, with equal desc types, seasons 3 and 2 put the season 3 item
            /// first.
            /// </summary>
            public int Compare(GameItem a, GameItem b)
            {
                if(a.GetDescType() < b.GetDescType())
                    return -1;
                else if(a.GetDescType() > b.GetDescType())
                    return 1;

                if(a.GetSeasonId() > b.GetSeasonId())
                    return -1;
                else if(a.GetSeasonId() < b.GetSeasonId())
                    return 1;

                if(a.GetGrade() > b.GetGrade())
                    return -1;
                else if(a.GetGrade() < b.GetGrade())
                    return 1;

                if(a.GetQuality() > b.GetQuality())
                    return -1;
                else if(a.GetQuality() < b.GetQuality())
                    return 1;
				
				if(a.GetItemType() > b.GetItemType())
					return -1;
				else if(a.GetItemType() < b.GetItemType())
					return 1;
				
				// GetRefItem must give a non-null result for both items, or these comparisons
				// throw.
				if(a.GetRefItem().sub_type > b.GetRefItem().sub_type)
					return -1;
				else if(a.GetRefItem().sub_type < b.GetRefItem().sub_type)
					return 1;
				
				if(a.GetRefItem().available_class < b.GetRefItem().available_class)
					return -1;
				else if(a.GetRefItem().available_class > b.GetRefItem().available_class)
					return 1;

                return 0;
            }
        }

        public void UpdateItem(GameItem gi)
        {
            if(gi == null) {
                Debug.LogError("gi is null!");
                return;
            }

			// Records whether the uid was already stored before this update.
			bool confirmed = false;
			if (item_dic.ContainsKey (gi.ItemUid) == true) {
				confirmed = true;
			}

            EraseItem(gi);
            // A stack already present is replaced in place; only a new uid merges into a stack.
            if (confirmed)
            {
                // The item is re-added only with a positive count, so an update carrying count 0
                // removes it.
                if (0 < gi.Count)
                    AddItemV1(gi);
            }
            else
            {
                AddItem(gi);
            }

			// Items that were already present are marked confirmed, so RepresentNewAlivalCount
			// does not count them as new.
			if (confirmed) {
				gi.ConfirmedItem = true;
			}
        }

        public void AddItem(GameItem gi)
        {
            if(gi == null)
                return;

            if (gi.IsStackable())
            {
                // Merges into the first stack with the same ref id only if the total stays within
                // stackable_amount. For example, an existing 80 plus an incoming 30 with a limit
                // of 99 gives 110, so there is no merge and the incoming item is stored under its
                // own uid. When a merge happens, the incoming object itself is not stored.
                GameItem exist = FindItemByRefId(gi.RefId);
                if (exist != null && exist.Count + gi.Count <= exist.GetRefItem().stackable_amount)
                {
                    exist.Count += gi.Count;
                    revision++;
                    return;
                }
            }
            else
            {
                // A non-stackable item replaces any entry already under its uid.
                item_dic.Remove(gi.ItemUid);
            }

            if (0 < gi.Count)
            {
                // For a stackable item that did not merge, an entry already under the same uid is
                // kept and the incoming one is dropped. Items with a count of 0 or less are never
                // stored, yet revision is still bumped.
                if (item_dic.ContainsKey(gi.ItemUid) == false)
                {
                    item_dic.Add(gi.ItemUid, gi);
                }
            }
            revision++;
        }

        public void UpdateItemV1(GameItem gi)
        {
			if(gi == null) {
				Debug.LogError("gi is null!");
				return;
			}

			bool confirmed = false;
			if (item_dic.ContainsKey (gi.ItemUid) == true) {
				confirmed =true;
			}

			EraseItem(gi);
			AddItemV1(gi);

			if (confirmed) {
				gi.ConfirmedItem = true;
			}
        }

        public void AddItemV1(GameItem gi)
        {
            if(gi == null)
                return;

            // Dictionary.Add throws if the uid is already stored, so callers must erase that uid
            // first, as both update methods do.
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
        /// Matches records the same way as Parse but neither clears the map nor touches Size, so it
        /// appends. A uid that is already stored makes Add throw.
        /// </summary>
        public void AddItems(List<object> inventory, List<object> items)
        {
            foreach (object v in inventory)
            {
                JsonDic an_inventory_dic = (JsonDic)v;
                long item_uid = an_inventory_dic.GetLong("item_uid");

                foreach (object item in items)
                {
                    JsonDic item_dic = (JsonDic)item;

                    long an_item_uid = item_dic.GetLong("item_uid");
                    if (an_item_uid == 0)
                    {
                        continue;
                    }

                    if (an_item_uid == item_uid)
                    {
                        GameItem gi = new GameItem();
                        gi.Parse(item_dic);

                        this.item_dic.Add(an_item_uid, gi);
                        revision++;
                    }
                }
            }
        }

        public void Parse(List<object> inventory, List<object> items)
        {
            item_dic.Clear();
            // Size is set through its setter, so revision is bumped even when no record matches.
            Size = inventory.Count;
            
            foreach (object v in inventory)
            {
                JsonDic an_inventory_dic = (JsonDic)v;
                long item_uid = an_inventory_dic.GetLong("item_uid");

                // Each inventory entry is matched against every item record, so the cost is
                // entries times records. Records with item_uid 0 are skipped.
                foreach (object item in items)
                {
                    // This local shadows the item_dic field, hence this.item_dic below.
                    JsonDic item_dic = (JsonDic)item;

                    long an_item_uid = item_dic.GetLong("item_uid");
                    if (an_item_uid == 0)
                    {
                        continue;
                    }

                    if (an_item_uid == item_uid)
                    {
                        GameItem gi = new GameItem();
                        gi.Parse(item_dic);

                        this.item_dic.Add(an_item_uid, gi);
                        revision++;
                    }
                }
            }
        }

        /// <summary>
        /// Serializes each stored non-null item with ToJson, in enumeration order.
        /// </summary>
        public List<object> ToJsonArray()
        {
            List<object> inventory_array = new List<object>();

            foreach (var v in item_dic)
            {
                GameItem gi = v.Value;

                if (gi == null)
                    continue;

                inventory_array.Add(gi.ToJson());
            }

            return inventory_array;
        }
    }
}
