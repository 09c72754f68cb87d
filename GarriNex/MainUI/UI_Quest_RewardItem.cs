/*
 * Lays out one row of reward item slots from the list for the current character's class, paged by
 * row index. The row's target height grows while an item description is attached under it.
 */
using UnityEngine;

using TelteLor.UI;
using TelteLor.Scene;
using GarriNex.SandBox;

namespace GarriNex.MainUI
{
	public class UI_Quest_RewardItem : UI_Quest_ItemBase
	{
		public float item_height;
		public UI_Quest_RewardItem_Slot[] slots;
		

		public UI_Quest_RewardItem()
		{
		}
		
  		/// <summary>
  		/// Resets the target height and ends any alpha fade, so a pooled row comes back at its
  		/// plain size.
  		/// </summary>
  		void OnPool_Despawn()
		{
			target_height = item_height;
			RenderBase.EndAlphaFading(transform);
		}

		public override bool Setup( RefQuestMain.RefQuestMain_Record ref_quest, QuestMainData quest_data )
		{
			base.Setup( ref_quest, quest_data );
			
			height = target_height = item_height;
			
			for( int i=0; i<slots.Length; i++ )
			{
				// The row index pages through the reward list. With 4 slots, row 1 shows entries 4
				// to 7, and any slot past the end of the list is hidden.
				int seq_idx = index * slots.Length + i;

				RefQuestReward.RefQuestReward_Record[] rewrardArray = ref_quest._GetRewardItemList (GarriNexSandBox.instance.GetGameUserInfo ().GetCurCharacter ().Class);
				if (seq_idx >= rewrardArray.Length) 
				{
					slots[i].gameObject.SetActive(false);
				}
				else
				{
					slots[i].gameObject.SetActive(true);
					RefQuestReward.RefQuestReward_Record rew = rewrardArray[seq_idx];
					slots[i].Setup( rew.sequence, rew.reward_ref_id, rew.reward_count );
				}
			}
			
			return true;
		}
		
		public void AttachDesc( UI_ItemGrid_Desc_Base desc )
		{
			// Makes room for the description under the row and parents the description to this
			// row.
			target_height = item_height + desc.GetHeight();
			desc.gameObject.SetActive( true );
			ChildAttachData.AttachToParent( transform, desc.transform );
		}
		
		public void DetachDesc()
		{
			// Only shrinks the target height; the description object is left to the caller.
			target_height = item_height;
		}
		
	}
}
