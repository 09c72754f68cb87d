/*
 * Guides the player through accepting a quest of one type, in steps that Update drives. The first
 * tip sits on the matching quest-list icon, the second on the quest panel's control button once
 * the info view opens, and the guide ends when the quest starts performing. Start opens the quest
 * list if it is hidden and fetches the quest's main data. It ends the guide at once when that data
 * is missing or the quest is already running. The step field and the cached revision carry
 * progress from frame to frame.
 */
using TelteLor.UI;
using GarriNex.SandBox;

namespace GarriNex.MainUI
{
    public class TA_AcceptQuest : UI_Tutorial_Actor
    {
        int msg_1;
        int msg_2;
        int quest_type;

        /// <summary>
        /// Progress: 0 waits for the quest panel, 1 waits for its info view, 2 watches the quest
        /// data for the quest to start.
        /// </summary>
        int step;

        /// <summary>
        /// Last quest revision seen; step 2 reacts only when the live revision differs from it.
        /// </summary>
        int revision_id;

        QuestMainData quest_data;

        public TA_AcceptQuest(int id1, int id2, int qt)
        {
            msg_1 = id1;
            msg_2 = id2;
            quest_type = qt;
        }

        public override void Start()
        {
            base.Start();

            if (!UI_Quest.instance.gameObject.activeSelf)
                UI_QuestList.instance.Show();

			switch (quest_type)
			{
			case UserQuest.QUEST_DAILY:
                    UI_QuestList.instance.ActiveDailyQuest(true);
				break;
			}


			quest_data = UserQuest.GetInstance().GetQuestMainData((byte)quest_type);
			if (quest_data == null)
			{
				UnityEngine.Debug.LogError("can't find quest main data : " + quest_type);
				EndActor();
				return;
			}
			revision_id = quest_data.revision;


            if (quest_data.IsPerforming())
            {
                UnityEngine.Debug.Log("already performing quest : " + quest_type);
                EndActor();
                return;
            }

            if (VersionConfig.IsPatchApplied("renewal_guardian_ui"))
            {
                // At this tip stage the first tip is skipped and the guide starts at step 1,
                // waiting straight for the info view.
                if (GarriNexSandBox.instance.GetGameUserInfo().TipProcess == (int)TipProcess.TipProcess_AfterBattle10)
                {
                    step = 1;
                    return;
                }

                // If no icon has this quest type, no tip is shown, but step 0 still waits for the
                // panel.
                foreach (UI_QuestList_Icon icon in UI_QuestList.instance.icons)
                {
                    if (icon.type_index == quest_type)
                    {
                        ShowTipGuide(msg_1, icon.col);
                        break;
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

            step = 0;
        }

        public override void Update()
        {
            base.Update();

            if (step == 0)
            {
                if (IsPopupPanel_Opened(UI_Quest.instance))
                {
                    step = 1;
                    HideTipGuide();
                }
            }
            else if (step == 1)
            {
                if (IsPopupPanel_Opened(UI_Quest.instance.info_root))
                {
                    step = 2;
                    ShowTipGuide(msg_2, UI_Quest.instance.GetControlButton().col);
                }
            }
            else if (step == 2)
            {
                // Each revision change is checked once. The quest must also report performing, so
                // a change that leaves it idle only updates the cache and the guide keeps waiting.
                if (revision_id != quest_data.revision)
                {
                    if (quest_data.IsPerforming())
                    {
                        HideTipGuide();
                        EndActor();
                    }

                    revision_id = quest_data.revision;
                }
            }
        }
    }
}
