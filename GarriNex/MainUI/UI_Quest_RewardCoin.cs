/*
 * Shows a quest's coin reward in N0 format, so 12500 shows as 12,500 under an English culture.
 * Setup returns false and stores nothing when there is no coin reward.
 */
using UnityEngine;

using TelteLor.UI;
using GarriNex.SandBox;

namespace GarriNex.MainUI
{
	public class UI_Quest_RewardCoin : UI_Quest_ItemBase
	{
		public TextLabel txt_value;
		
		public UI_Quest_RewardCoin()
		{
		}
		
		
		public override bool Setup( RefQuestMain.RefQuestMain_Record ref_quest, QuestMainData quest_data )
		{
			if( ref_quest._reward_coin == null )
			{
				return false;
			}
			
			base.Setup( ref_quest, quest_data );
			
			txt_value.SetText( ref_quest._reward_coin.reward_count.ToString("N0") );
			
			return true;
		}
		
	}
}
