/*
 * A scroll-board row of skill item slots that can host a description panel; its target_height is
 * item_height alone, or item_height plus the panel's GetHeight while a panel is attached.
 */
using UnityEngine;

using TelteLor.Scene;
using TelteLor.UI;

namespace GarriNex
{
	namespace MainUI
	{
		public class UI_Training_Skill_Row : ScrollBoardItem
		{
			public float item_height;
			public UI_Training_Skill_Item[] slots ;
			public TextLabel sub_title;

			void OnPool_Despawn()
			{
				// Returning to the pool resets the height, ends fading and reshows every slot.
				target_height = item_height;

				RenderBase.EndAlphaFading(transform);
				
				foreach (UI_Training_Skill_Item i in slots) {
					i.gameObject.SetActive(true);
				}
			}

			public void AttachDesc(UI_Training_Skill_Desc desc)
			{
				target_height = item_height + desc.GetHeight();
				
				desc.gameObject.SetActive(true);
				
				ChildAttachData.AttachToParent(transform, desc.transform);
			}

			public void DetachDesc()
			{
				target_height = item_height;
			}
		}
	}
}
