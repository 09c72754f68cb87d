/*
 * Reward item slot that keeps the reward's sequence id, which the quest button sends as the chosen
 * reward, and shows a GameItem built from its id and count.
 */
using UnityEngine;

using GarriNex.SandBox;
using TelteLor.UI;

namespace GarriNex.MainUI
{
	public class UI_Quest_RewardItem_Slot : UI_ItemSlot 
	{
		public UI_Quest_RewardItem	reward_item_owner;
		public TextLabel text_name;
		
		[HideInInspector]
		public int seq_id;
  		
		public UI_Quest_RewardItem_Slot()
		{
		}
		
		
		public void Setup( int si, int ref_id, int count )
		{
			seq_id = si;
			
			GameItem gi = new GameItem();
			gi.Parse( ref_id, count );
			Setup( gi );
		}
	}
}
