/*
 * Common base for quest panel rows. Setup stores the reference record and the quest data for
 * subclasses and always returns true.
 */
using UnityEngine;

using TelteLor.UI;
using GarriNex.SandBox;

namespace GarriNex.MainUI
{
	public class UI_Quest_ItemBase : ScrollBoardItem
	{
		/// <summary>
		/// Row position; subclasses use it to pick which reward items or which sub-quest to show.
		/// </summary>
		[HideInInspector]
		public int index;
		
		protected RefQuestMain.RefQuestMain_Record	ref_quest = null;
		protected QuestMainData		qmd = null;
		
		public UI_Quest_ItemBase()
		{
		}
		
		public virtual bool Setup( RefQuestMain.RefQuestMain_Record rq, QuestMainData quest_data )
		{
			ref_quest = rq;
			qmd = quest_data;
			return true;
		}
		
	}
}
