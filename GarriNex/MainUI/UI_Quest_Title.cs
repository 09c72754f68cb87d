/*
 * Header row that puts the name from the quest data into the title label after the base Setup
 * stores the references.
 */
using UnityEngine;

using GarriNex.SandBox;
using TelteLor.UI;

namespace GarriNex.MainUI
{
	public class UI_Quest_Title :UI_Quest_ItemBase
	{
		public TextLabel title;
		
		public float base_height;
		public float line_height;
		
		public UI_Quest_Title()
		{
		}
		
		
		public override bool Setup( RefQuestMain.RefQuestMain_Record ref_quest, QuestMainData quest_data )
		{
			base.Setup( ref_quest, quest_data );
			title.SetText( quest_data.GetName() );
			return true;
		}
		
	}
}
