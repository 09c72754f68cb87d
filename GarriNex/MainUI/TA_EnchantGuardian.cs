/*
 * A tutorial actor that guides the player through summoning a guardian from a summon stone and
 * then enchanting the leader guardian, using a step counter that runs from 0 to 13. Update polls
 * the UI state and moves the guide from one collider to the next. Steps 2 and 8 do nothing in
 * Update; they advance only through OnSummonFinished and OnEnchantFinished, which the guardian box
 * and enchant panel call back after Start registers this actor. Steps 10 and 11 show swipe
 * messages that advance on touches, and the last steps close the panels and swipe back to the
 * square. End unregisters both callbacks.
 */
using System.Collections.Generic;
using TelteLor;
using GarriNex.Popup;
using GarriNex.SandBox;
using UnityEngine;

namespace GarriNex
{
  namespace MainUI
  {
    public class TA_EnchantGuardian : UI_Tutorial_Actor
    {
      int msg_1;
      int msg_2;
      int msg_3;
      int msg_4;
      int msg_5;
      int msg_6;
      int msg_7;
      int msg_8;
      int msg_9;
      int msg_10;
      int msg_11;

      int step;
      UI_Guardian_Item target_slot;

      public TA_EnchantGuardian(int id1, int id2, int id3, int id4, int id5, int id6, int id7, int id8, int id9, int id10, int id11)
      {
        msg_1 = id1;
        msg_2 = id2;
        msg_3 = id3;
        msg_4 = id4;
        msg_5 = id5;
        msg_6 = id6;
        msg_7 = id7;
        msg_8 = id8;
        msg_9 = id9;
        msg_10 = id10;
        msg_11 = id11;
      }

      public override void Start()
      {
        base.Start();

        PlayerCharacter pc = MainControl.instance.GetCharModel().char_data;

        // Any of these five item types counts as a summon stone. If the inventory holds none of
        // them, the tutorial ends before any guide is shown.
        List<short> list = new List<short>();
        list.Add(StaticDataType.ItemType.GUARDIAN_SUMMON_STONE_COMMON);
        list.Add(StaticDataType.ItemType.GUARDIAN_SUMMON_STONE_TK);
        list.Add(StaticDataType.ItemType.GUARDIAN_SUMMON_STONE_SP);
        list.Add(StaticDataType.ItemType.JEWELRY_GRID_SUMMON);
        list.Add(StaticDataType.ItemType.JEWELRY_GRID);

        GameItem[] items = pc.GetInventory().GetItemListByType(list);
        if (items == null || items.Length <= 0)
        {
          Debug.LogError("can't find summone stone");
          EndActor();
          return;
        }

        step = 0;
        ShowTipGuide(msg_1, BgManager.instance.col_guardian);

        // These registrations are the only way steps 2 and 8 can move on, because Update leaves
        // those steps untouched.
        UI_GuardianBox.instance.SetTutorialCallback2(this);
        UI_GuardianEnchant.instance.SetTutorialCallback(this);
      }

      public override void Update()
      {
        base.Update();

        if (step == 0)
        {
          if (IsPopupPanel_Opened(UI_GuardianBox.instance))
          {
            // If the box has no summon-stone slot, the view is forced back to the square section
            // before the actor ends, and the same happens at steps 3 and 5.
            target_slot = UI_GuardianBox.instance.guardian.FindFirstGuardianSummonStone();

            if (target_slot == null)
            {
              BgManager.instance.ForceSwipe(SectionPos.Square);
              Debug.LogError("can't find summon stone slot");
              EndActor();
              return;
            }

            step = 1;
            ShowTipGuide(msg_2, target_slot.col);
          }
        }
        else if (step == 1)
        {
          // Slots are compared by reference, so the player must select exactly the slot the guide
          // points at.
          if (UI_GuardianBox.instance.guardian.GetSelectedGuardianSlot() == target_slot)
          {
            step = 2;
            ShowTipGuide(msg_3, UI_GuardianBox.instance.btn_summon.col);
          }
        }
        else if (step == 2)
        {
          //desc request awake callback
        }
        else if (step == 3)
        {
          // Step 3 runs once, in the first Update after a successful summon callback, and finds
          // the leader guardian to aim the guide at.
          target_slot = UI_GuardianBox.instance.guardian.FindLeaderGuardian();

          if (target_slot == null)
          {
            BgManager.instance.ForceSwipe(SectionPos.Square);
            Debug.LogError("can't find leader guardian slot");
            EndActor();
            return;
          }

          step = 4;
          ShowTipGuide(msg_4, target_slot.col);
        }
        else if (step == 4)
        {
          if (UI_GuardianBox.instance.guardian.GetSelectedGuardianSlot() == target_slot)
          {
            step = 5;
            ShowTipGuide(msg_5, UI_GuardianBox.instance.btn_enchant.col);
          }
        }
        else if (step == 5)
        {
          if (IsPopupPanel_Opened(UI_GuardianEnchant.instance))
          {
            target_slot = UI_GuardianBox.instance.guardian.FindFirstEnchantMaterialItem();

            if (target_slot == null)
            {
              BgManager.instance.ForceSwipe(SectionPos.Square);
              Debug.LogError("can't find enchant material guardian slot");
              EndActor();
              return;
            }

            step = 6;
            ShowTipGuide(msg_6, target_slot.col);
          }
        }
        else if (step == 6)
        {
          if (UI_GuardianBox.instance.guardian.GetSelectedGuardianSlot() == target_slot)
          {
            step = 7;
            ShowTipGuide(msg_7, UI_GuardianBox.instance.guardian.desc.btn_select_enchant.col);
          }
        }
        else if (step == 7)
        {
          // The enchant button is guided only when the enchant panel is in its ready-target state
          // and a material guardian is in the material slot.
          if (UI_GuardianEnchant.instance.GetEnchantStep() == UI_GuardianEnchant.EnchantStep.ReadyTarget &&
            UI_GuardianEnchant.instance.mat_slot.GetGuardian() != null)
          {
            step = 8;

            ShowTipGuide(msg_8, UI_GuardianEnchant.instance.btn_enchant.col);
          }
        }
        else if (step == 8)
        {
          //desc request awake callback
        }
        else if (step == 9)
        {
          step = 10;

          HideTipGuide();
          ShowSwipeMessage(msg_9);
        }
        else if (step == 10)
        {
          // Steps 10 and 11 each wait for a fresh single touch, play the touch sound and move on.
          // The touch at step 11 also closes the enchant panel through SendMessage.
          TouchData t = InputModule.SingleTouchDown();

          if (t != null)
          {
            step = 11;
            TelteLor.Audio.SoundEffectModule.Play(UI_Tutorial.instance.a_touch, 0.0f);
            ShowSwipeMessage(msg_10);
          }
        }
        else if (step == 11)
        {
          TouchData t = InputModule.SingleTouchDown();

          if (t != null)
          {
            step = 12;
            TelteLor.Audio.SoundEffectModule.Play(UI_Tutorial.instance.a_touch, 0.0f);
            HideSwipeMessage();

            ShowTipGuide(msg_11, UI_GuardianBox.instance.btn_close.col);

            UI_GuardianEnchant.instance.SendMessage("OnBtnClose", UI_GuardianEnchant.instance.btn_close);
          }
        }
        else if (step == 12)
        {
          if (UI_GuardianBox.instance.gameObject.activeSelf == false)
          {
            // The final swipe is forced only after the guardian box has closed and the background
            // is back in swipe state. Step 13 then waits for the camera move to finish.
            if(BgManager.instance.GetStep() == BgManager.Step.Swipe)
            {
              step = 13;
              HideTipGuide();
              BgManager.instance.ForceSwipe(SectionPos.Square);
            }
          }
        }
        else if (step == 13)
        {
          if (BgManager.instance.main_camera.IsUpdateTransformEnded())
            EndActor();
        }
      }

      /// <summary>
      /// A result of zero hides the guide and leaves the step unchanged, so the actor keeps waiting
      /// for another callback. Any other value moves to step 3; for example, s = 1 at step 2 makes
      /// the next Update look up the leader guardian.
      /// </summary>
      public void OnSummonFinished(int s)
      {
        if (s == 0)
        {
          HideTipGuide();
          return;
        }

        step = 3;
      }

      /// <summary>
      /// This follows the same rule as OnSummonFinished: zero hides the guide, and any other value
      /// jumps to step 9, which starts the swipe messages.
      /// </summary>
      public void OnEnchantFinished(int s)
      {
        if (s == 0)
        {
          HideTipGuide();
          return;
        }

        step = 9;
      }

      public override void End(bool last_actor)
      {
        base.End(last_actor);

        // The callbacks are cleared after base.End, so neither panel calls back into this actor
        // once it has ended.
        UI_GuardianBox.instance.SetTutorialCallback2(null);
        UI_GuardianEnchant.instance.SetTutorialCallback(null);
      }
    }

  }//! MainUI
} //! GarriNex
