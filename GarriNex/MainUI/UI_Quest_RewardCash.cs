/*
 * Shows a quest's cash reward count with thousands separators. Setup returns false and stores
 * nothing when the quest has no cash reward.
 */
using UnityEngine;

using TelteLor.UI;
using GarriNex.SandBox;

namespace GarriNex.MainUI
{
	public class UI_Quest_RewardCash : UI_Quest_ItemBase
	{
		public TextLabel txt_value;
		
		public UI_Quest_RewardCash()
		{
		}
		
		
		public override bool Setup( RefQuestMain.RefQuestMain_Record ref_quest, QuestMainData quest_data )
		{
			if( ref_quest._reward_cash == null )
			{
				return false;
			}
			
			base.Setup( ref_quest, quest_data );
			
			txt_value.SetText( ref_quest._reward_cash.reward_count.ToString("N0") );
			
			return true;
		}
		
	}
}
