/*
 * Static header row for the reward item section; Setup only stores the quest references and
 * returns true.
 */
using UnityEngine;

using GarriNex.SandBox;

namespace GarriNex.MainUI
{
	public class UI_Quest_RewardItemTitle : UI_Quest_ItemBase
	{
		
		public UI_Quest_RewardItemTitle()
		{
		}
		
		
		public override bool Setup( RefQuestMain.RefQuestMain_Record ref_quest, QuestMainData quest_data )
		{
			base.Setup( ref_quest, quest_data );
			
			return true;
		}
	}
}
