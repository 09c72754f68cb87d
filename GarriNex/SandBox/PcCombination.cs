/*
 * Holds a player's item combination state: whether combining is running, when it last started, up
 * to five input items kept by slot position, and the result item. Parse rebuilds this state from
 * server JSON by looking up each slot's item uid in a separate item list. AddItem, EraseItem and
 * Clear edit the slots locally, and on their normal path these methods and the
 * LastStartCombineTime setter bump the inherited revision counter. GetCombinationTime turns the
 * result item, or failing that the first input item, into a key for the RefCombination table.
 */
using UnityEngine;
using System.Collections.Generic;
using TelteLor.MiniJSON;

namespace GarriNex.SandBox
{
    public class PcCombination : BoxedObject
    {
        string last_start_combine_time;
        /// <summary>
        /// Nonzero means a combination is in progress; IsCombining reads it.
        /// </summary>
        int is_combining;

        List<GameItem> list_item = new List<GameItem>(); //0번 슬롯, 즉 기본조합 id 가 0인 경우는 미사용 값

        /// <summary>
        /// Output item of the combination. It is null when the server sends uid 0 or when no item
        /// matches.
        /// </summary>
        GameItem gi_combined;
     
        public PcCombination()
        {
        }
	
        public string LastStartCombineTime
        {
            get { return last_start_combine_time; }
            set { last_start_combine_time = value; revision++; }
        }

        public GameItem[] GetDisplayList()
        {
            // Returns a copy in slot order, with null entries for empty slots.
            return list_item.ToArray();
        }

        public void AddItem(int slot_id, GameItem gi)
        {
            if (gi == null)
            {
                return;
            }

            // An existing slot is replaced in place. A slot_id at the list count is appended;
            // beyond it, it throws. A null item is ignored.
            if (slot_id < list_item.Count)
            {
                list_item[slot_id] = gi;
            }
            else
            {
                list_item.Insert(slot_id, gi);
            }
            revision++;
        }

        /// <summary>
        /// Returns the time from RefCombination, or -1 when no key can be built or the table has no
        /// entry. With a result item, its grade minus one is used, so a type X result of grade 3
        /// looks up "X:2". Without one, the first non-null input gives "type:grade" unchanged.
        /// </summary>
        public int GetCombinationTime()
        {
            string base_item_key = null;
            if (gi_combined == null) //장착 슬롯이 비어있는 경우, 조합대상 아이템에서 결과아이템을 기본키값을 뽑는다
            {
                foreach (GameItem gi in list_item)
                {
                    if (gi != null)
                    {
                        base_item_key = gi.GetItemType().ToString() + ':' + gi.GetGrade().ToString();
                        break;
                    }
                }

                if (base_item_key == null)
                {
                    return -1;
                }
            }
            else
            {
                base_item_key = gi_combined.GetItemType().ToString() + ':' + (gi_combined.GetGrade() - 1).ToString();
            }

            RefCombination.RefCombination_Record rec;
            if (!RefCombination.GetInstance()._table_data.TryGetValue(base_item_key, out rec))
            {
                return -1;
            }

            return rec.time_to_combine;
        }

        public GameItem FindItemByUid(long item_uid)
        {
            // Null slots are skipped. A found item whose uid is 0 is reported as not found, since
            // uid 0 marks an empty slot.
            GameItem gi = list_item.Find(delegate(GameItem i) { return i == null ? false : i.ItemUid == item_uid; });
            if (gi == null || gi.ItemUid == 0)
            {
                return null;            
            }
            return gi;
        }

        public void EraseItem(GameItem gi)
        {
            if (gi == null)
            {
                return;
            }
            // The entry is replaced with a null so later slots keep their positions.
            int idx = list_item.IndexOf(gi);
            if (idx >= 0)
            {
                list_item[idx] = null;
            }
            revision++;
        }

        public void Clear()
        {
            last_start_combine_time = string.Empty;
            is_combining = 0;

            // Leaves exactly five null slots, matching the five server slots Parse fills, so
            // AddItem and EraseItem work on fixed positions.
            list_item.Clear();
            list_item.Add(null);
            list_item.Add(null);
            list_item.Add(null);
            list_item.Add(null);
            list_item.Add(null);

            revision++;
        }

        void ParseCombinationItemSlot(JsonDic combination_data_dic, List<object> items, int slot_num)
        {
            // Finds the item entry whose uid equals this slot's item_uidN field. List.Find gives
            // null when no entry matches, and that case is treated as an empty slot.
            JsonDic uid_item_dic = (JsonDic)items.Find(delegate(object i) { return ((JsonDic)i).GetLong("item_uid") == combination_data_dic.GetLong("item_uid" + slot_num); });
            int slot_id = (slot_num - 1); //서버에서 보낸 슬롯넘버가 1부터 시작함으로 아이템 리스트의 인덱스를 찾기 위해 갑소화
            if (uid_item_dic == null || uid_item_dic.GetLong("item_uid") == 0) //게임서버는 아이템이 없는 슬롯에 대해 {"item_uid" : 0}을 보낸다
            {
                list_item.Insert(slot_id, null); //비우고자 하는 슬롯 번호에 null 을 대입함으로서 순서 유지
            }
            else
            {
                GameItem gi = new GameItem();
                gi.Parse(uid_item_dic);

                list_item.Insert(slot_id, gi);
            }
        }
        
        /// <summary>
        /// Rebuilds state from the first combination record and the server item list. An empty
        /// combination_data logs an error and leaves the previous state as it was. When no item
        /// matches item_uid_combined, a dict holding uid 0 is built so that the same empty check
        /// applies.
        /// </summary>
        public void Parse(List<object> combination_data, List<object> items)
        {
            if (combination_data.Count == 0)
            {
                Debug.LogError("invalid combination data!");
                return;
            }

            // The list must be empty here: slots 1 to 5 are then inserted in order, so each Insert
            // at slot_id lands at the current end, e.g. slot 3 goes to index 2 once indexes 0 and
            // 1 exist.
            list_item.Clear();

            JsonDic combination_data_dic = (JsonDic)combination_data[0]; //Combination 데이터는 플레이어당 하나만 존재한다
            is_combining = combination_data_dic.GetInt("is_combining");
            last_start_combine_time = combination_data_dic.GetString("last_start_combine_time");

            JsonDic uid_item_dic = (JsonDic)items.Find(delegate(object i) { return ((JsonDic)i).GetLong("item_uid") == combination_data_dic.GetLong("item_uid_combined"); });
            if (uid_item_dic == null)
            {
                uid_item_dic = new JsonDic();
                uid_item_dic.Add("item_uid", (double)0);
            }
            if (uid_item_dic.GetLong("item_uid") == 0) //게임서버는 아이템이 없는 슬롯에 대해 {"item_uid" : 0}을 보낸다
            {
                gi_combined = null;
            }
            else
            {
                gi_combined = new GameItem();
                gi_combined.Parse(uid_item_dic);
            }

            ParseCombinationItemSlot(combination_data_dic, items, 1);
            ParseCombinationItemSlot(combination_data_dic, items, 2);
            ParseCombinationItemSlot(combination_data_dic, items, 3);
            ParseCombinationItemSlot(combination_data_dic, items, 4);
            ParseCombinationItemSlot(combination_data_dic, items, 5);

            revision++;
        }

        public bool IsCombining()
        {
            if (is_combining != 0)
            {
                return true;
            }
            return false;
        }

        public GameItem GetResultItem()
        {
            return gi_combined;
        }
    }
}
