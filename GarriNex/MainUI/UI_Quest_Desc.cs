/*
 * Fills the quest description label and sets the row's target height from the number of wrapped
 * lines.
 */
using UnityEngine;

using TelteLor.UI;
using GarriNex.SandBox;

namespace GarriNex.MainUI
{
	public class UI_Quest_Desc :UI_Quest_ItemBase
	{
		public TextLabel desc;
		
		public float base_height;
		public float line_height;
		
		public UI_Quest_Desc()
		{
		}

		
		public override bool Setup( RefQuestMain.RefQuestMain_Record ref_quest, QuestMainData quest_data )
		{
			base.Setup( ref_quest, quest_data );
			
			TextLabel.TextBlock[] blocks = quest_data.GetDesc();
			desc.SetTextBlocks( blocks );
			desc.MakeLetters();
			
			int nline = desc.GetTextBlockLineCounts();
			// Up to three lines fit in base_height, and each extra line adds line_height. For
			// example, 5 lines give base_height + 2 * line_height.
			if( nline <= 3 )
			{
				target_height = base_height;
			}
			else
			{
				target_height = base_height + line_height * (nline-3);
			}
			
			return true;
		}
		
	}
}
