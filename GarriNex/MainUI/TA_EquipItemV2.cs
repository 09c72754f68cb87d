/*
 * Guides the player from the menu's inventory button to equipping an item of a given type that the
 * current class can wear, then to closing the inventory. Start shows the inventory shortcut and
 * enables the character model's collider when both exist. It ends at once if no item of the type
 * passes CanEquip for the character's class. Update is a four-step machine: wait for the inventory
 * popup and point at the first equippable item's slot, wait for that slot to be selected and point
 * at Equip, wait for the equipment revision to change and point at Close, then end when the
 * inventory is closed.
 */
using UnityEngine;

using GarriNex.SandBox;

using GarriNex.MainUI;
using GarriNex.Field;
using GarriNex.Popup;


namespace GarriNex.MainUI
{
    public class TA_EquipItemV2 : UI_Tutorial_Actor
    {
        int[] desc_msgs;
        UI_ItemSlot target_item_slot;
        GameItem target_game_item;
        PcInventory inventory;
        PcEquipSlot equip_slot;
        int revision_id;
        int item_type;
        /// <summary>
        /// Class of the current character, read once in Start and passed to CanEquip for every
        /// candidate item.
        /// </summary>
        byte available_class;

        /// <summary>
        /// 0 waits for the inventory, 1 for the selection, 2 for an equip, 3 for closing.
        /// </summary>
        int step;

        public TA_EquipItemV2(int[] msgs, int it)
        {
            desc_msgs = msgs;
            item_type = it;
        }

        public override void Start()
        {
            base.Start();

            UI_MenuShortCut.instance.btn_inventory.gameObject.SetActive(true);

            if ((MainControl.instance != null) &&
                (MainControl.instance.GetCharModel() != null))
                {
                   MainControl.instance.GetCharModel().col.enabled = true;
                }

            available_class = GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter().Class;
            inventory = GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter().GetInventory();
            equip_slot = GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter().GetEquips();

            GameItem[] items = inventory.GetItemListByType((short)item_type);
            // Only checks that some equippable item exists; the actual target is chosen later in
            // step 0, once the inventory is open and its slots can be searched.
            bool found = false;
            foreach (GameItem gi in items)
                if (gi.CanEquip(available_class))
                {
                    found = true;
                    break;
                }
                    
            if (!found)
            {
                Debug.LogError("can't find item by type : " + item_type);
                EndActor();
                return;
            }
            
            ShowTipGuide(UI_MenuShortCut.instance.btn_inventory.col);

            step = 0;
        }


        public override void Update()
        {
            base.Update();

            switch (step)
            {
                case 0: // 인벤토리 창이 켜졌을때
                    {
                        if (IsPopupPanel_Opened(UI_Inventory.instance))
                        {
                            // The list is read again here, and the first item that passes CanEquip
                            // becomes the target; quality plays no part, unlike TA_EquipItem.
                            GameItem[] items = inventory.GetItemListByType((short)item_type);
                            GameItem target = null;
                            foreach (GameItem gi in items)
                            {
                                if (gi.CanEquip(available_class))
                                {
                                    target = gi;
                                    break;
                                }
                            }

                            target_item_slot = UI_Inventory.instance.FindItem(target);
                            if (target_item_slot == null)
                            {
                                EndActor();
                                return;
                            }

                            target_game_item = target_item_slot.game_item;
                         

                            ShowTipGuide(desc_msgs[0], target_item_slot.col);
                            step = 1;
                        }
                    }
                    break;
                case 1: // 아이템을 선택했을때
                    if (UI_Inventory.instance.GetSelectedItemSlot() == target_item_slot)  // 선택됨
                    {
                        step = 2;
                        // Cleared so step 1 cannot match again after moving on.
                        target_item_slot = null;

                        UI_ItemGrid_Desc_Button btn_equip = UI_Inventory.instance.GetCurDescButton(UI_ItemGrid_Desc_Button.ButtonType.Equip);
                        ShowTipGuide(btn_equip.col);

                        // Any equipment change after this point advances to step 2; the equipped
                        // item is not checked against the target.
                        revision_id = equip_slot.revision;
                    }
                    break;
                case 2: // 착용할 아이템을 선택하고 착용 버튼을 눌렀을때
                    if (revision_id != equip_slot.revision)         // 장착됨
                    {
                        ShowTipGuide(UI_Inventory.instance.btn_close.col);

                        step = 3;
                        revision_id = equip_slot.revision;
                        
                    }
                    break;
                case 3: // 인벤토리 창 닫을 때
                    {
                        if (!IsPopupPanel_Opened(UI_Inventory.instance))
                        {
                            EndActor();
                        }

                    }
                    break;

            }    
        }
        

    }

}
