/*
 * Static header row for the rewards section; it stores the quest references through the base Setup
 * and returns true.
 */
using UnityEngine;

using GarriNex.SandBox;

namespace GarriNex.MainUI
{
	public class UI_Quest_RewardTitle : UI_Quest_ItemBase
	{
		
		public UI_Quest_RewardTitle()
		{
		}
		
		
		public override bool Setup( RefQuestMain.RefQuestMain_Record ref_quest, QuestMainData quest_data )
		{
			base.Setup( ref_quest, quest_data );
			
			return true;
		}
	}
}
