/*
 * A tutorial actor with three flows, chosen by EventType. The first enchant flow presses enchant
 * and waits for the result callback. The second enchant flow only points out the cost. The
 * decompose flow breaks down one item and sockets the enchant stone it yields into the best item
 * of the type. Start picks the target and material items and assigns the matching update method to
 * updator, which Update invokes every frame. Each method advances the shared step counter when the
 * UI reaches the expected state, and shows messages at desc_msg plus an offset.
 */
using TelteLor;
using GarriNex.Popup;
using GarriNex.SandBox;
using UnityEngine;

namespace GarriNex
{
  namespace MainUI
  {
    public class TA_EnchantItemV2 : UI_Tutorial_Actor
    {
      public enum EventType
      {
        First_Enchant,
        Second_Enchant,
        Decomposit,
      }

      delegate void update_delegate();
      update_delegate updator;
      
      /// <summary>
      /// This is the base message id. The flows read consecutive ids from it; for example, with
      /// desc_msg 100 the decompose flow shows 100, 101, 102, 103 and 104.
      /// </summary>
      int desc_msg;
      int item_type;
      int mat_type;
      EventType enchant_type;

      int step;
      PcInventory inventory;
      PcEquipSlot equip_slot;
      GameItem target_item;
      GameItem material_item;
      UI_ItemSlot target_item_slot;

      public TA_EnchantItemV2(EventType tp, int msgid, int tar_it)
      {
        enchant_type = tp;
        desc_msg = msgid;
        item_type = tar_it;
      }

      /// <summary>
      /// Only the message id is replaced; the event type and item type keep their constructor
      /// values.
      /// </summary>
      public override void RefreshByTutorialData(GarriNex.SandBox.RefTutorial.RefTutorial_Record tutorial_Data)
      {
        desc_msg = tutorial_Data.string_ui_id;
      }

      public override int GetStartOffset()
      {
        return -1;
      }

      public override void Start()
      {
        base.Start();

        // The enchant building's collider is enabled before the guide is aimed at it at the end of
        // Start.
        BgManager.instance.col_enchant.enabled = true;

        inventory = GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter().GetInventory();
        equip_slot = GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter().GetEquips();

        switch (enchant_type)
        {
          case EventType.First_Enchant:
            updator = first_enchat_update;
            break;
          case EventType.Second_Enchant:
            updator = second_enchat_update;
            break;
          case EventType.Decomposit:
            updator = ecomposition_update;
            break;
        }

        // The same inventory list is used both to pick the target and to find a material that is a
        // different item.
        GameItem[] items = inventory.GetItemListByType((short)item_type);

        if (enchant_type == EventType.Decomposit)
        {
          target_item = equip_slot.FindItemByType((short)item_type);

          // For decompose, the target is the highest-grade item of the type, starting from the
          // equipped one. An inventory item replaces it only with a strictly higher grade; for
          // example, equipped grade 3 and inventory grades 2, 4, 4 picks the first grade-4 item.
          int grade = target_item != null ? target_item.GetGrade() : 0;
          foreach (var item in items)
          {
            if (grade < item.GetGrade())
            {
              target_item = item;
              grade = item.GetGrade();
            }
          }

          // When the target or material is missing, the decompose flow swipes back to the square
          // and ends without logging, unlike the enchant flows.
          if (target_item == null)
          {
            BgManager.instance.ForceSwipe(SectionPos.Square);
            EndActor();
            return;
          }

          material_item = null;
          foreach (var item in items)
          {
            if (item.ItemUid == target_item.ItemUid)
              continue;

            // The material must be a different item with a grade above 1, and the first such item
            // in list order is used.
            if (item.GetGrade() > 1)
            {
              material_item = item;
              break;
            }
          }

          if (material_item == null)
          {
            BgManager.instance.ForceSwipe(SectionPos.Square);
            EndActor();
            return;
          }
        }
        else
        {
          // The enchant flows prefer the equipped item. Only when nothing is equipped is the
          // highest-grade inventory item used, and a grade-0 item is never picked because the
          // comparison is strictly greater.
          target_item = equip_slot.FindItemByType((short)item_type);
          if (target_item == null)
          {
            if (items == null ||
              items.Length == 0)
            {
              Debug.LogError("can't find equiped item : " + item_type);
              EndActor();
              return;
            }

            int grade = 0;
            foreach (var item in items)
            {
              if (item.GetGrade() > grade)
              {
                grade = item.GetGrade();
                target_item = item;
              }
            }
          }

          if (target_item == null)
          {
            Debug.LogError("can't find equiped item : " + item_type);
            EndActor();
            return;
          }

          // Any inventory item of the type other than the target serves as material, whatever its
          // grade.
          material_item = null;
          foreach (var item in items)
          {
            if (item.ItemUid != target_item.ItemUid)
            {
              material_item = item;
              break;
            }
          }

          if (material_item == null)
          {
            Debug.LogError("not exist material item by type : " + item_type);
            EndActor();
            return;
          }
        }

        step = 0;
        // Every flow begins with the guide on the enchant building, and step 0 of each update
        // method waits for the forge box to open.
        ShowTipGuide(BgManager.instance.col_enchant);
      }

      public override void Update()
      {
        updator.Invoke();
      }

      /// <summary>
      /// In the decompose flow, the player selects the material and decomposes it, the enchant
      /// stone it yields is highlighted, that stone is socketed into the target, and the target's
      /// socket details are shown. Step 16 is the exit. The flow reaches it either when the result
      /// has no enchant stone or after the touch at step 15, and it ends once the guardian box is
      /// inactive and the background is in swipe state.
      /// </summary>
      public void ecomposition_update()
      {
        switch (step)
        {
          case 0: //wait forgebox
          {
              if (IsPopupPanel_Opened(UI_ForgeItemBox.instance))
              {
                step = 1;

                // The slot is looked up by uid here, whereas the enchant flows pass the GameItem
                // itself.
                target_item_slot = UI_ForgeItemBox.instance.FindItem(material_item.ItemUid);

                if (target_item_slot == null)
                {
                  Debug.LogError("can't find item slot : " + target_item.GetName());
                  EndActor();
                  return;
                }

                ShowTipGuide(desc_msg, target_item_slot.col);
              }
            }
            break;
          case 1://check touched target / show msg / select decompose
            {
              if (UI_ForgeItemBox.instance.GetSelectedItemSlot() == target_item_slot)
              {
                step++;
                target_item_slot = null;

                ShowTipGuide(desc_msg + 1, UI_ForgeItemBox.instance.btn_decompose.col);
              }
            }
            break;
          case 2://decompose popup
            {
              if (IsPopupPanel_Opened(GarriNex.Popup.UI_Popup_Decompose.instance))
              {
                ShowTipGuide(GarriNex.Popup.UI_Popup_Decompose.instance.btn_confirm.col);
                step++;
              }
            }
            break;
          case 3://show decomposition result
            {
              if (GarriNex.Popup.UI_Popup_Decompose.instance.root_result_slot.gameObject.activeSelf)
              {
                UI_ItemSlot slot = null;
                material_item = null;

                // Only the first active result slot holding an enchant stone is used. From here
                // on, material_item refers to that stone and not to the decomposed item.
                foreach (var item in GarriNex.Popup.UI_Popup_Decompose.instance.result_slot)
                {
                  if (item.gameObject.activeSelf &&
                    item.game_item.GetItemType() == (short)GAME_DEFINE.ITEM_TYPE.ENCHANT_STONE)
                  {
                    material_item = item.game_item;
                    slot = item;
                    break;
                  }
                }

                // If the result has no enchant stone, the guide moves to the forge close button
                // and the flow jumps straight to exit step 16.
                if (material_item == null)
                {
                  ShowTipGuide(UI_ForgeItemBox.instance.btn_close.col);
                  step = 16;
                  break;
                }

                ShowTipGuide(desc_msg + 2, slot.transform);
                step++;
              }
            }
            break;
          case 4://touch up
            {
              if (InputModule.SingleTouchUp() != null)
              {
                ShowTipGuide(GarriNex.Popup.UI_Popup_Decompose.instance.btn_ok.col);
                step++;
              }
            }
            break;
          case 5://click ok
            {
              // Closing the decompose popup advances the flow. If the target item is no longer
              // listed in the forge box, the actor ends here.
              if (!IsPopupPanel_Opened(GarriNex.Popup.UI_Popup_Decompose.instance))
              {
                target_item_slot = UI_ForgeItemBox.instance.FindItem(target_item.ItemUid);
                if (target_item_slot == null)
                {
                  HideTipGuide();
                  EndActor();
                  return;
                }

                ShowTipGuide(desc_msg + 3, target_item_slot.col);
                step++;
              }
            }
            break;
          case 6://click target_item
            {
              if (UI_ForgeItemBox.instance.GetSelectedItemSlot() == target_item_slot)
              {
                target_item_slot = null;

                ShowTipGuide(UI_ForgeItemBox.instance.btn_manage_socket.col);
                step++;
              }
            }
            break;
          case 7://socket popup
            {
              if (IsPopupPanel_Opened(UI_SocketWork.instance))
              {
                // The slot is looked up by the stone's uid, because the stone produced by the
                // decomposition is now in the list.
                target_item_slot = UI_ForgeItemBox.instance.FindItem(material_item.ItemUid);

                ShowTipGuide(target_item_slot.col);
                step++;
              }
            }
            break;
          case 8://selected material_itme(gem)
            {
              // The selected slot is checked for null before its item uid is compared with the
              // stone's uid.
              if (UI_ForgeItemBox.instance.GetSelectedItemSlot() != null &&
                UI_ForgeItemBox.instance.GetSelectedItemSlot().game_item.ItemUid == material_item.ItemUid)
              {
                ShowTipGuide(UI_ForgeItemBox.instance.desc_socket.op_btns[0].col);
                step++;
              }
            }
            break;
          case 9:
            {
              // The flow advances once the socket work panel's material slot holds that same
              // stone.
              if (UI_SocketWork.instance.mat_socket_slot.game_item != null &&
                  UI_SocketWork.instance.mat_socket_slot.game_item.ItemUid == material_item.ItemUid)
              {
                ShowTipGuide(UI_SocketWork.instance.btn_add_socket_stone.col);
                step++;
              }
            }
            break;
          case 10:
            {
              // Steps 10 and 11 wait for IsProcessig to turn on and then off. The guide is hidden
              // while processing runs and then points at the back button.
              if (UI_SocketWork.instance.IsProcessig)
              {
                HideTipGuide();
                step++;
              }
            }
            break;
          case 11:
            {
              if (!UI_SocketWork.instance.IsProcessig)
              {
                ShowTipGuide(UI_SocketWork.instance.btn_back.col);
                step++;
              }
            }
            break;
          case 12:
            {
              if (!UI_SocketWork.instance.gameObject.activeSelf)
              {
                target_item_slot = UI_ForgeItemBox.instance.FindItem(target_item.ItemUid);

                // If the target is still selected after the socket panel closes, step 13 is
                // skipped and the guide goes straight to the first socket slot.
                if (UI_ForgeItemBox.instance.GetSelectedItemSlot() == target_item_slot)
                {
                  ShowTipGuide(UI_ForgeItemBox.instance.desc_equip_new.socket_slots[0].col);
                  step = 14;
                }
                else
                {
                  ShowTipGuide(target_item_slot.col);
                  step++;
                }
              }
            }
            break;
          case 13:
            {
              if (UI_ForgeItemBox.instance.GetSelectedItemSlot() == target_item_slot)
              {
                ShowTipGuide(UI_ForgeItemBox.instance.desc_equip_new.socket_slots[0].col);
                step++;
              }
            }
            break;
          case 14:
            {
              // The flow advances once the equip description's detail base is shown, and the guide
              // then points at the in-equip enchant socket button with desc_msg + 4.
              if (UI_ForgeItemBox.instance.desc_equip_new.detail_base.gameObject.activeSelf)
              {
                ShowTipGuide(desc_msg + 4, UI_ForgeItemBox.instance.btn_in_equip_enchant_socket.transform);
                step++;
              }
            }
            break;
          case 15:
            {
              if (InputModule.SingleTouchUp() != null)
              {
                step++;
                HideTipGuide();
                // Clearing the filters and enabling collision gives the player free input again
                // while step 16 waits for the exit conditions.
                InputModule.col_filters = null;
                InputModule.enable_collision = true;
              }
            }
            break;

          case 16:
          {
              // The guardian box must be inactive and the background must be in swipe state before
              // the view is forced to the square and the actor ends.
              if (!UI_GuardianBoxV2.instance.gameObject.activeSelf && BgManager.instance.GetStep() == BgManager.Step.Swipe)
              {
                HideTipGuide();
                InputModule.col_filters = null;
                InputModule.enable_collision = true;
                BgManager.instance.ForceSwipe(SectionPos.Square);
                EndActor();
              }
            }
            break;
        }
      }

      /// <summary>
      /// The second enchant flow uses the same selection steps as the first but never presses
      /// enchant. After the material is placed, it shows desc_msg + 1 at the cost display, frees
      /// input on the next touch release, and swipes to the square and ends once the forge box
      /// closes.
      /// </summary>
      public void second_enchat_update()
      {
        if (step == 0)//wait forgebox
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

            // No message is shown here, unlike the first enchant flow, which shows desc_msg on the
            // target slot.
            ShowTipGuide(target_item_slot.col);
          }
        }
        else if (step == 1)//check touched target / show msg / select enchant
        {
          if (UI_ForgeItemBox.instance.GetSelectedItemSlot() == target_item_slot)
          {
            step = 2;
            target_item_slot = null;
            ShowTipGuide(UI_ForgeItemBox.instance.btn_enchant_new.col);
          }
        }
        else if (step == 2)//enchant popup / check material_item slot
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

            ShowTipGuide(desc_msg, target_item_slot.col);
          }
        }
        else if (step == 3)//check material_item selected
        {
          if (UI_ForgeItemBox.instance.GetSelectedItemSlot() == target_item_slot)
          {
            step = 4;

            UI_ItemGrid_Desc_Button btn = UI_ForgeItemBox.instance.GetCurDescButton(UI_ItemGrid_Desc_Button.ButtonType.Select);
            ShowTipGuide(btn.col);
          }
        }
        else if (step == 4)//check eanchant ready
        {
          if (UI_Enchant.instance.IsReadyToEnchant() && UI_Enchant.instance.btn_enchant.col.enabled == true)
          {
            ShowTipGuide(desc_msg + 1, UI_Enchant.instance.enchant_cost.transform);
            step = 5;
          }
        }
        else if (step == 5)//click any where
        {
          if (InputModule.SingleTouchUp() != null)
          {
            HideTipGuide();
            InputModule.col_filters = null;
            InputModule.enable_collision = true;
            step++;
          }
        }
        else if (step == 6)
        {
          if (IsPopupPanel_Opened(UI_ForgeItemBox.instance) == false)
          {
            BgManager.instance.ForceSwipe(SectionPos.Square);
            EndActor();
          }
        }
      }

      /// <summary>
      /// In the first enchant flow, the player selects the target, opens enchant, selects the
      /// material and presses enchant. Step 5 waits for OnEnchantFinished, and step 6 ends the
      /// actor when the forge box closes.
      /// </summary>
      public void first_enchat_update()
      {
        if (step == 0)//wait forgebox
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

            ShowTipGuide(desc_msg, target_item_slot.col);
          }
        }
        else if (step == 1)//check touched target / show msg / select enchant
        {
          if (UI_ForgeItemBox.instance.GetSelectedItemSlot() == target_item_slot)
          {
            step = 2;
            target_item_slot = null;
            ShowTipGuide(UI_ForgeItemBox.instance.btn_enchant_new.col);
          }
        }
        else if (step == 2)//enchant popup / check material_item slot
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

            ShowTipGuide(desc_msg + 1, target_item_slot.col);
          }
        }
        else if (step == 3)//check material_item selected
        {
          if (UI_ForgeItemBox.instance.GetSelectedItemSlot() == target_item_slot)
          {
            step = 4;

            UI_ItemGrid_Desc_Button btn = UI_ForgeItemBox.instance.GetCurDescButton(UI_ItemGrid_Desc_Button.ButtonType.Select);
            ShowTipGuide(btn.col);
          }
        }
        else if (step == 4)//check eanchant ready
        {
          if (UI_Enchant.instance.IsReadyToEnchant() && UI_Enchant.instance.btn_enchant.col.enabled == true)
          {
            step = 5;
            // Only this flow registers the callback with the enchant panel, so within this class
            // only first enchants rely on OnEnchantFinished.
            UI_Enchant.instance.SetTutorialCallback(this);

            ShowTipGuide(UI_Enchant.instance.btn_enchant.col);
          }
        }
        else if (step == 5)//enchant one time
        {
          //desc request awake callback
        }
        else if (step == 6)//close popup
        {
          if (UI_ForgeItemBox.instance.gameObject.activeSelf == false)
          {
            EndActor();
          }
        }
      }

      /// <summary>
      /// Zero hides the guide and leaves step 5 waiting. Any other value moves to step 6, guides
      /// the forge close button and unregisters the callback.
      /// </summary>
      public void OnEnchantFinished(int s)
      {
        if (s == 0)
        {
          HideTipGuide();
          return;
        }

        step = 6;
        ShowTipGuide(UI_ForgeItemBox.instance.btn_close.col);

        UI_Enchant.instance.SetTutorialCallback((TA_EnchantItemV2)null);
      }
    }

  }//! MainUI
} //! GarriNex
