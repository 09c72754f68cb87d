/*
 * Walks the player through equipping one item of a given type. Start reads the current character's
 * inventory and equipment, opens the inventory if it is hidden, picks the highest-quality item of
 * that type and points the tip guide at its slot. Update then moves through two steps: once that
 * slot is selected it points at the Equip button, and once the equipment revision changes it
 * closes the inventory. The actor ends only when the equipped item with the target's uid is the
 * very same object as the target.
 */
using UnityEngine;

using GarriNex.SandBox;

using GarriNex.MainUI;
using GarriNex.Field;
using GarriNex.Popup;
namespace GarriNex.MainUI
{
    public class TA_EquipItem : UI_Tutorial_Actor
    {
        int msg_1;
        int msg_2;
        UI_ItemSlot target_item_slot;
        GameItem target_game_item;
        PcInventory inventory;
        PcEquipSlot equip_slot;
        /// <summary>
        /// Snapshot of equip_slot.revision taken when the Equip button is pointed at; any later
        /// difference counts as an equipment change.
        /// </summary>
        int revision_id;         
        int item_type;
        int step;
                
        public TA_EquipItem(int id1, int id2, int it)
        {
            msg_1 = id1;
            msg_2 = id2;
            item_type = it;
        }

        public override void Start()
        {
            base.Start();

            inventory = GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter().GetInventory();
            equip_slot = GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter().GetEquips();

            GameItem[] items = inventory.GetItemListByType((short)item_type);
            if (items.Length <= 0)
            {
                Debug.LogError("can't find item by type : " + item_type);
                EndActor();
                return;
            }

            if (!UI_Inventory.instance.gameObject.activeSelf)
            {
                UI_Inventory.instance.Show();
            }
            
            // Strict greater-than keeps the first item among equal best qualities, and starting
            // from zero means an item whose quality is zero or less is never picked, so target
            // stays null if no item has positive quality.
            GameItem target = null;
            int best_quality = 0;
            foreach (GameItem gi in items)
            {
                if (gi.GetQuality() > best_quality)
                {
                    best_quality = gi.GetQuality();
                    target = gi;
                }
            }

            target_item_slot = UI_Inventory.instance.FindItem(target);
            if (target_item_slot == null)
            {
                EndActor();
                return;
            }

            // Kept after target_item_slot is cleared in step 0, so step 1 can still compare by
            // uid.
            target_game_item = target_item_slot.game_item;

            ShowTipGuide(msg_1, target_item_slot.col);
            step = 0;
        }

        public override void Update()
        {
            base.Update();

            if (step == 0)
            {
                if (UI_Inventory.instance.GetSelectedItemSlot() == target_item_slot)  // 선택됨
                {
                    Debug.Log("selected !!");
                    step = 1;
                    // Clearing the slot stops the step 0 comparison from matching it again.
                    target_item_slot = null;

                    UI_ItemGrid_Desc_Button btn_equip = UI_Inventory.instance.GetCurDescButton(UI_ItemGrid_Desc_Button.ButtonType.Equip);
                    ShowTipGuide(msg_2, btn_equip.col);

                    revision_id = equip_slot.revision;
                }
            }
            else if (step == 1)
            {                
                if( revision_id != equip_slot.revision)         // 장착됨
                {
                    Debug.Log("equip changed");
                    UI_Inventory.instance.OnBtnClose(null);
                    // A revision change alone is not enough: the item found by uid must be the
                    // same reference as the target. Otherwise the new revision is stored below and
                    // the actor keeps waiting.
                    if(equip_slot.FindItemByUid(target_game_item.ItemUid) == target_game_item)
                    {
                        EndActor();
                    }
                    
                    revision_id = equip_slot.revision;
                }
            }
        }        
    }
}
