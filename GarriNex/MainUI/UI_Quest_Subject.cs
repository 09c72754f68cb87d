/*
 * Renders one sub-quest line. The row index maps to sub-quest number index+1. While the quest is
 * performing, a progress block is appended to the description. The frame size, row height and
 * check mark then follow the text.
 */
using UnityEngine;

using GarriNex.SandBox;
using TelteLor.UI;


namespace GarriNex.MainUI
{
	public class UI_Quest_Subject : UI_Quest_ItemBase
	{
		public FrameBoard board;
		public TextLabel text;
		public MeshSprite check;
		public float line_height;
		
		public UI_Quest_Subject()
		{
		}
		
  		void OnPool_Despawn()
		{
			RenderBase.EndAlphaFading( transform );
		}
  		
		public override bool Setup( RefQuestMain.RefQuestMain_Record ref_quest, QuestMainData quest_data )
		{
			base.Setup( ref_quest, quest_data );
			
			QuestSubData sub = quest_data.GetQuestSubData( index+1 );

			// A missing sub-quest logs a warning and returns true, leaving the text, size and
			// check mark as they were.
			if( sub == null )
			{
				Debug.LogWarning("no sub data:"+ (index+1) );
				return true;
			}
			TextLabel.TextBlock[] blocks = sub.GetDesc();
			
			if( quest_data.IsPerforming() && sub != null )
			{
				// Progress is looked up by the zero-based index, while GetQuestSubData above takes
				// the one-based number.
				TextLabel.TextBlock work_info = ref_quest._GetSubStatus( index, (int)sub.repeated_count );
				if( work_info != null )
				{
					System.Array.Resize<TextLabel.TextBlock>( ref blocks, blocks.Length+1 );
					blocks[ blocks.Length-1] = work_info;
				}
			}
			
			text.SetTextBlocks( blocks );
			text.MakeLetters();

			int nline = text.GetTextBlockLineCounts();
			Vector2 size = board.size;
			// Adds one line of padding, so 2 text lines with a line_height of 10 give a board
			// height of 30.
			size.y = line_height *(nline+1);
			board.SetSize( size );

			// Adds a quarter-line gap, then scales by the board's local y scale.
			this.target_height = this.height = (board.size.y+ line_height*0.25f) * board.transform.localScale.y;
			
			if( quest_data.IsPerforming() && sub.IsCompleted() )
			{
				check.gameObject.SetActive( true );
			}
			else
			{
				check.gameObject.SetActive( false );
			}
			
			return true;
		}
	}
}
