/*
 * Models one crafting slot. Parse stores the server's slot fields, looks up the craft record and
 * works out the completion time, and the other methods compare that time with the UTC clock.
 * craft_ref_id doubles as a state code: it is checked against the CraftEnum locked and clear
 * values, and larger ids mean a recipe is in the slot.
 */
using UnityEngine;
using System;
using GarriNex.SandBox;

namespace GarriNex
{
    public class CraftSlot : BoxedObject
    {
        public byte slot_id;

        public string last_start_craft_time;

        public int craft_ref_id;

		public RefCraft.RefCraft_Record _ref_craft_data;

        /// <summary>
        /// This is the start time plus the record's craft minutes, and it is set only when Parse
        /// finds the record. Every reader compares it with DateTime.UtcNow.
        /// </summary>
        public DateTime complete_time;

        public bool IsLocked()
        {
            return craft_ref_id == (int)CraftEnum.SS_LOCKED;
        }

        public bool IsCraftingAble()
        {
            return craft_ref_id == (int)CraftEnum.SS_CLEAR;
        }

        public bool IsOccupied()
        {
            return craft_ref_id > (int)CraftEnum.SS_CLEAR;
        }

        public bool IsCompleted()
        {
            return (DateTime.UtcNow - complete_time).TotalMinutes >= 0;
        }

        public string GetRemainTimeText()
        {
            TimeSpan diff = complete_time - DateTime.UtcNow;

            // Uses the largest unit whose total is above one: 90 minutes left gives TotalHours
            // 1.5, which is shown as "1h 30m".
            if (diff.TotalDays > 1)             
                return string.Format("{0}d {1}h", (int)diff.TotalDays, diff.Hours);

            if (diff.TotalHours > 1)             
                return string.Format("{0}h {1}m", (int)diff.TotalHours, diff.Minutes);

            if (diff.TotalMinutes > 1)               
                return string.Format("{0}m {1}s", (int)diff.TotalMinutes, diff.Seconds);

            return ((int)diff.TotalSeconds).ToString() + "s";
        }

        public float GetCompleteRatio()
        {
            TimeSpan diff = complete_time - DateTime.UtcNow;

            float total_craft_time_min = _ref_craft_data.craft_time_min;
            float remain_min = (float)diff.TotalMinutes;

            // Divides remaining time by total time, clamps to 0..1, then inverts. For example, 30
            // of 120 minutes left gives 0.25, returned as 0.75; an overdue slot returns 1.
            float result = remain_min / total_craft_time_min;

            result = Mathf.Clamp(result, 0, 1.0f);

            return 1 - result;
        }

        public int GetNowCompleteCash()
        {
            TimeSpan diff = complete_time - DateTime.UtcNow;
            float min_per_cash = (float)RefConfig.GetInstance().GetDouble("min_per_cash");


            // Rounds up so a partial unit costs a whole one: 25 minutes left at 10 minutes per
            // cash is 2.5, charged as 3.
            return Mathf.CeilToInt((float)diff.TotalMinutes / min_per_cash);
        }

        public string GetIconTexture()
        {
            RefItems item_table = (RefItems)RefData.GetInstance().GetRefTableData("ref_items");
            RefItems.RefItems_Record item_record = item_table._table_data[_ref_craft_data.product_ref_id];

            return item_record.item_icon;
        }

        public void Parse(byte _slot_id, string _last_start_craft_time, int _craft_ref_id)
        {
            revision++;

            slot_id = _slot_id;
            last_start_craft_time = _last_start_craft_time;
            craft_ref_id = _craft_ref_id;

            // Ids of zero or below return here, so _ref_craft_data and complete_time keep their
            // previous values.
            if (craft_ref_id <= 0)
                return;

            RefCraft refCraft = (RefCraft)RefData.GetInstance().GetRefTableData("ref_craft");

            if (!refCraft._table_data.TryGetValue(craft_ref_id, out _ref_craft_data))
            {
                Debug.LogError("reference data is invalid! : craft_ref_id - " + craft_ref_id);
                return;
            }

            complete_time = DateTime.Parse(last_start_craft_time);
            complete_time = complete_time.AddMinutes(_ref_craft_data.craft_time_min);
        }
    }
}
