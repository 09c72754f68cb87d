/*
 * A tutorial actor that guides the player to claim a quest that is already completed. Start checks
 * that the quest of the given type exists and is completed, and ends the actor if not. Update then
 * advances a step counter: step 0 waits for the quest panel to open, step 1 waits for its info
 * section and points at the control button with msg_2, and step 2 ends the actor once either panel
 * closes. A patch flag and the user's tip progress decide whether Start skips step 0.
 */
using TelteLor;
using GarriNex.SandBox;
using UnityEngine;

namespace GarriNex
{
  namespace MainUI
  {
    public class TA_CompleteQuest : UI_Tutorial_Actor
    {
      int msg_1;
      int msg_2;
      int quest_type;
      int step;
      QuestMainData quest_data;

      public TA_CompleteQuest(int id1, int id2, int qt)
      {
        msg_1 = id1;
        msg_2 = id2;
        quest_type = qt;
      }

      public override void Start()
      {
        base.Start();

        step = 0;

        quest_data = UserQuest.GetInstance().GetQuestMainData((byte)quest_type);

        if (quest_data == null)
        {
          Debug.LogError("can't find quest : " + quest_type);
          EndActor();
          return;
        }

        if (quest_data.IsCompleted() == false)
        {
          Debug.LogError("quest is not completed");
          EndActor();
          return;
        }

        if (!VersionConfig.IsPatchApplied("renewal_guardian_ui"))
        {
          // Without the renewal patch, a user whose tip progress is at the after-battle-10 stage
          // starts at step 1 with no guide shown, so the actor waits directly for the info
          // section.
          if (GarriNexSandBox.instance.GetGameUserInfo().TipProcess == (int)TipProcess.TipProcess_AfterBattle10)
          {
            step = 1;
          }
          else
          {
            step = 0;

            foreach (UI_QuestList_Icon icon in UI_QuestList.instance.icons)
            {
              if (icon.type_index == quest_type)
              {
                // Only the first icon that matches the quest type gets the guide. If no icon
                // matches, no guide is shown, but the step machine still runs.
                ShowTipGuide(msg_1, icon.col);
                break;
              }
            }
          }
        }
        else
        {
          foreach (UI_QuestList_Icon icon in UI_QuestList.instance.icons)
          {
            if (icon.type_index == quest_type)
            {
              ShowTipGuide(msg_1, icon.col);
              break;
            }
          }
        }
      }

      public override void Update()
      {
        base.Update();

        if (step == 0)
        {
          if (IsPopupPanel_Opened(UI_Quest.instance))
          {
            step = 1;

            // The guide stays hidden from here until the info section opens at step 1.
            HideTipGuide();
          }
        }
        else if(step == 1)
        {
          if (IsPopupPanel_Opened(UI_Quest.instance.info_root))
          {
            step = 2;

            ShowTipGuide(msg_2, UI_Quest.instance.GetControlButton().col);
          }
        }
        else if (step == 2)
        {
          if (UI_Quest.instance.gameObject.activeSelf == false ||
              UI_Quest.instance.info_root.gameObject.activeSelf == false)
          {
            EndActor();
          }
        }
      }
    }

  }//! MainUI
} //! GarriNex
