/*
 * A tutorial actor that guides one enchant of the equipped item of a given type, using the first
 * listed inventory item of the enchant type as material. Start looks up both items and ends early
 * if either is missing. Update then steps through opening the forge box, selecting the target,
 * opening the enchant panel, selecting the material and pressing enchant. Step 5 waits for
 * OnEnchantFinished, which the enchant panel calls once Update has registered this actor, and step
 * 6 ends the actor when the forge box closes.
 */
using GarriNex.Popup;
using GarriNex.SandBox;
using UnityEngine;

namespace GarriNex
{
  namespace MainUI
  {
    public class TA_EnchantItem : UI_Tutorial_Actor
    {
      int msg_1;
      int msg_2;
      int msg_3;
      int msg_4;
      int msg_5;
      int msg_6;
      int msg_7;
      int item_type;

      int step;
      PcInventory inventory;
      PcEquipSlot equip_slot;
      GameItem target_item;
      GameItem material_item;
      UI_ItemSlot target_item_slot;

      public TA_EnchantItem(int id1, int id2, int id3, int id4, int id5, int id6, int id7, int it)
      {
        msg_1 = id1;
        msg_2 = id2;
        msg_3 = id3;
        msg_4 = id4;
        msg_5 = id5;
        msg_6 = id6;
        msg_7 = id7;
        item_type = it;
      }

      public override void Start()
      {
        base.Start();

        inventory = GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter().GetInventory();
        equip_slot = GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter().GetEquips();

        target_item = equip_slot.FindItemByType((short)item_type);
        if (target_item == null)
        {
          Debug.LogError("can't find equiped item : " + item_type);
          EndActor();
          return;
        }

        // From here on, item_type holds the material type, so later log lines print the material
        // type and not the equipped item type.
        item_type = (int)ItemType.ENCHANT_ITEM;
        GameItem[] items = inventory.GetItemListByType((short)item_type);
        if (items.Length <= 0)
        {
          Debug.LogError("can't find item by type : " + item_type);
          EndActor();
          return;
        }

        // The first listed material is taken, so which item is used depends on the order
        // GetItemListByType returns.
        material_item = items[0];

        step = 0;
        ShowTipGuide(msg_1, BgManager.instance.col_enchant);
      }

      public override void Update()
      {
        base.Update();

        if (step == 0)
        {
          if (IsPopupPanel_Opened(UI_ForgeItemBox.instance))
          {
            step = 1;

            target_item_slot = UI_ForgeItemBox.instance.FindItem(target_item);

            if (target_item_slot == null)
            {
              Debug.LogError("can't find item slot : " + target_item.GetName());
              EndActor();
              return;
            }

            ShowTipGuide(msg_2, target_item_slot.col);
          }
        }
        else if (step == 1)
        {
          if (UI_ForgeItemBox.instance.GetSelectedItemSlot() == target_item_slot)
          {
            step = 2;
            // The slot is cleared here because the same field holds the material slot from step 2
            // on.
            target_item_slot = null;
            ShowTipGuide(msg_3, UI_ForgeItemBox.instance.btn_enchant_new.col);
          }
        }
        else if (step == 2)
        {
          if (IsPopupPanel_Opened(UI_Enchant.instance))
          {
            step = 3;
            target_item_slot = UI_ForgeItemBox.instance.FindItem(material_item);

            if (target_item_slot == null)
            {
              Debug.LogError("can't find item slot : " + target_item.GetName());
              EndActor();
              return;
            }

            ShowTipGuide(msg_4, target_item_slot.col);
          }
        }
        else if (step == 3)
        {
          if (UI_ForgeItemBox.instance.GetSelectedItemSlot() == target_item_slot)
          {
            step = 4;

            UI_ItemGrid_Desc_Button btn = UI_ForgeItemBox.instance.GetCurDescButton(UI_ItemGrid_Desc_Button.ButtonType.Select);
            ShowTipGuide(msg_5, btn.col);
          }
        }
        else if (step == 4)
        {
          // Both checks must pass: the panel must report it is ready, and the enchant button's
          // collider must be enabled, before the guide points at the button.
          if (UI_Enchant.instance.IsReadyToEnchant() && UI_Enchant.instance.btn_enchant.col.enabled == true)
          {
            step = 5;
            ShowTipGuide(msg_6, UI_Enchant.instance.btn_enchant.col);

            // The callback is registered only now, just before the enchant button is guided, and
            // OnEnchantFinished clears it again.
            UI_Enchant.instance.SetTutorialCallback(this);
          }
        }
        else if (step == 5)
        {
          //desc request awake callback
        }
        else if (step == 6)
        {
          if (UI_ForgeItemBox.instance.gameObject.activeSelf == false)
          {
            EndActor();
          }
        }
      }

      /// <summary>
      /// Zero hides the guide and keeps step 5 waiting. Any other value moves to step 6, guides the
      /// forge close button and unregisters the callback.
      /// </summary>
      public void OnEnchantFinished(int s)
      {
        if (s == 0)
        {
          HideTipGuide();
          return;
        }

        step = 6;
        ShowTipGuide(msg_7, UI_ForgeItemBox.instance.btn_close.col);

        UI_Enchant.instance.SetTutorialCallback((TA_EnchantItem)null);
      }
    }

  }//! MainUI
} //! GarriNex
