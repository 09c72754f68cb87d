/*
 * Tracks a player's craft slots in a dictionary keyed by byte slot id and filled from server JSON.
 * Parse replaces every slot, while Update rewrites only slots that are already present, so Parse
 * has to run first. The query methods look for a craftable slot, check for any locked slot, or
 * fetch a slot by id, and return null when nothing is found.
 */
using UnityEngine;
using System.Collections.Generic;
using TelteLor.MiniJSON;

namespace  GarriNex.SandBox
{
    public class PcCraft : BoxedObject
    {
        Dictionary<byte, CraftSlot> pc_craft_slot = new Dictionary<byte, CraftSlot>();

        public PcCraft()
        {
        }

        public CraftSlot GetEmptySlot()
        {
            // When several slots are craftable, the dictionary's enumeration order decides which
            // one is returned.
            foreach (CraftSlot item in pc_craft_slot.Values)
            {
                if (item.IsCraftingAble() == true)
                {
                    return item;
                }
            }

            return null;
        }

        public void Parse(List<object> craft_slot_array)
        {
            pc_craft_slot.Clear();
            foreach (object i in craft_slot_array)
            {
                JsonDic craft_slot = (JsonDic)i;
                // The cast to byte keeps only the low eight bits, so ids above 255 wrap around.
                byte slot_id = (byte)craft_slot.GetInt("slot_id");
                string last_start_craft_time = craft_slot.GetString("last_start_craft_time");
                int craft_ref_id = craft_slot.GetInt("craft_ref_id");

                CraftSlot slot = new CraftSlot();
                slot.Parse(slot_id, last_start_craft_time, craft_ref_id);

                // A repeated slot_id makes Dictionary.Add throw partway through, and the slots
                // added before it remain.
                pc_craft_slot.Add(slot_id, slot);
            }       
        }

        public void Update(List<object> craft_slot_array)
        {
            foreach (object i in craft_slot_array)
            {
                JsonDic craft_slot = (JsonDic)i;
                byte slot_id = (byte)craft_slot.GetInt("slot_id");
                string last_start_craft_time = craft_slot.GetString("last_start_craft_time");
                int craft_ref_id = craft_slot.GetInt("craft_ref_id");

                CraftSlot slot = null;
                if (pc_craft_slot.TryGetValue(slot_id, out slot) == false)
                {
                    Debug.LogError("invalid slot id (pc craft), slot_id : " + slot_id);
                    // An unknown slot id is logged and ends the update at once. Entries earlier in
                    // the array are already applied, and later ones are skipped.
                    return;
                }

                slot.Parse(slot_id, last_start_craft_time, craft_ref_id);
            }
        }

        /// <summary>
        /// True when at least one slot reports itself locked; false when there are no slots.
        /// </summary>
        public bool CanBuyMoreSlot()
        {
            foreach (CraftSlot i in pc_craft_slot.Values)
            {
                if (i.IsLocked() == true)
                {
                    return true;
                }
            }

            return false;
        }

        public CraftSlot GetCraftSlot(byte slot_id)
        {
            CraftSlot slot = null;
            if (pc_craft_slot.TryGetValue(slot_id, out slot) == false)
            {
                return null;
            }
            return slot;
        }

    }
}
