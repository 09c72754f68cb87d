/*
 * Shows the experience reward count with thousands separators. Setup requires
 * ref_quest._reward_exp to be non-null, because it has no null check.
 */
using UnityEngine;

using TelteLor.UI;
using GarriNex.SandBox;

namespace GarriNex.MainUI
{
	public class UI_Quest_RewardExp : UI_Quest_ItemBase
	{
		public TextLabel txt_value;
		
		public UI_Quest_RewardExp()
		{
		}
		
		
		public override bool Setup( RefQuestMain.RefQuestMain_Record ref_quest, QuestMainData quest_data )
		{
			base.Setup( ref_quest, quest_data );
			
			txt_value.SetText( ref_quest._reward_exp.reward_count.ToString("N0") );
			
			return true;
		}
		
	}
}
