/*
 * Drives the one action button on a quest panel. Setup shows the button as accept when the quest
 * is not performing, as claim reward when it is performing and completed, and hides it otherwise.
 * A click reaches OnBtnClick, which sends a start or a complete request through GarriNexSandBox
 * and keeps an input layer raised while it waits. After a completion it writes analytics events.
 * In confirm mode it then waits for the quest list's first icon to move on to another quest;
 * otherwise it hides the panel and tells the tutorial callback.
 */
using UnityEngine;
using System.Collections;

using GarriNex.SandBox;
using TelteLor;
using TelteLor.UI;
using TelteLor.MiniJSON;
using GarriNex.Popup;

namespace GarriNex.MainUI
{
	public class UI_Quest_Control : UI_Quest_ItemBase
	{
		public ButtonControl btn;
		public TextLabel btn_text;
		
		public UI_Quest_Control()
		{
		}
		
		public void Awake()
		{
			// Binds the click to OnBtnClick by its name, so renaming that method unhooks the
			// button.
			btn.SetCallback( gameObject, "OnBtnClick" );
		}
		
		
		public override bool Setup( RefQuestMain.RefQuestMain_Record ref_quest, QuestMainData quest_data )
		{
			base.Setup( ref_quest, quest_data );
			
			// Completion is checked only for quests that are performing; a quest that is not
			// performing always gets the accept label.
			if( !quest_data.IsPerforming() )
			{
				btn.gameObject.SetActive( true );
				btn_text.SetText( MultiLangTable.GetString("TOWN_QUEST_ACCEPT") );
			}
			else 
			if( quest_data.IsCompleted() )
			{
				btn.gameObject.SetActive( true );
				btn_text.SetText( MultiLangTable.GetString("TOWN_QUEST_REWARD") );
			}
			else
			{
				btn.gameObject.SetActive( false );
			}
			return true;
		}
		
		/// <summary>
		/// Set only through SetTutorialCallback, and notified only on the completion path outside
		/// confirm mode.
		/// </summary>
		TA_WaitCompleteQuest tutorial_callback = null;
		public void SetTutorialCallback( TA_WaitCompleteQuest tc )
		{
			tutorial_callback = tc;
		}
		
		IEnumerator OnBtnClick( ButtonControl b )
		{
			if( !qmd.IsPerforming() )
			{
				InputModule.LayerUp();

				JsonDic result = new JsonDic();
				yield return GarriNexSandBox.instance.UserQuestStartReq( qmd._ref_quest_main.quest_ref_id, result );
				InputModule.LayerDown();

				UI_Quest.instance.SetConfirmMode( false );
				UI_Quest.instance.Hide();
			}
			else
			{
				// Zero is sent when no reward choice is needed; otherwise the chosen slot's seq_id
				// is sent.
				int reward_seq_id = 0;
				if( UI_Quest.instance.MustSelectRewardItem() )
				{
					UI_Quest_RewardItem_Slot sel_item = UI_Quest.instance.GetSelectedItemSlot();
					if( sel_item == null )
					{
						UI_Popup.Spawn_MustSelectRewardItem();
						// Leaves before any request or LayerUp, so no LayerDown is owed here.
						yield break;
					}
					
					reward_seq_id = sel_item.seq_id;
				}
				// Cached so the wait loop below can tell when icon 0 has moved past this quest.
				int quest_ref_id = qmd._ref_quest_main.quest_ref_id;
				
				InputModule.LayerUp();

				JsonDic result = new JsonDic();
				yield return GarriNexSandBox.instance.UserQuestCompleteMainReq( qmd._ref_quest_main.quest_ref_id, reward_seq_id, result );

				// Analytics are written only on an "ok" result; the UI flow below runs either way.
				if (result.GetString("result") == "ok") {
					RefQuestReward.RefQuestReward_Record[] rs= RefQuestReward.GetRewards(qmd._ref_quest_main.quest_ref_id);
					foreach (RefQuestReward.RefQuestReward_Record r in rs) {
						// Only COIN and CASH rewards are logged; every other reward type falls
						// through.
						switch (r.reward_type) {
						case (int)QuestManager.RewardType.COIN:
							GA_GarriNexEvent.WriteEvent_Economy_GetGold_InContents(ContentsType.Quest, qmd.GetName_en(), r.reward_count);
							break;
						case (int)QuestManager.RewardType.CASH:
							GA_GarriNexEvent.WriteEvent_Economy_GetRuby_InContents(ContentsType.Quest, qmd.GetName_en(), r.reward_count);
							break;
						}
					}

					GA_GarriNexEvent.WriteEvent_CompleteContent(1, qmd.GetName());
				}
				
				if( UI_Quest.instance.IsConfirmMode() )
				{
					// 다른 퀘스트가 완료되면 다시 완료 퀘스트로 화면을 그려주자.
					float end_time_out = Time.time + 8f;
					bool time_out = false;
					// Refreshes icon 0 every 0.1 s for up to about 8 s until it shows a different
					// quest. For example, if new data arrives after 0.3 s, the loop runs three
					// times and then shows the next quest.
					while( UI_QuestList.instance.icons[0].qmd._ref_quest_main.quest_ref_id == quest_ref_id )
					{
						if( Time.time > end_time_out )
						{
							time_out = true;
							break;
						}

						UI_QuestList.instance.icons[0].Update();//info data update
						yield return new WaitForSeconds(0.1f);
					}
					// The layer stays raised through the whole wait, so input stays blocked until
					// a new quest shows or the time runs out.
					InputModule.LayerDown();

					if( !time_out )
					{
						UI_Quest.instance.Show( UI_QuestList.instance.icons[0] );
					}
					else
					{
						UI_Quest.instance.Hide();
					}
				}
				else
				{
					InputModule.LayerDown();
					UI_Quest.instance.Hide();						

					if (tutorial_callback != null)
					{
						tutorial_callback.OnCompleteQuest( qmd._ref_quest_main.quest_ref_id );
					}
				}
			}
			
			yield break;
		}
		
		
	}
}
