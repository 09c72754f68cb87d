/*
 * One scroll board row of item slots. Attaching a description parents it under the row and grows
 * the row's target height by the description's height. Detaching or a pool despawn sets the height
 * back to a single row.
 */
using UnityEngine;

namespace GarriNex.MainUI
{
	public class UI_ItemGrid_Row : TelteLor.UI.ScrollBoardItem
	{
		public float height_item;
		public UI_ItemSlot[] items;


		void OnPool_Despawn()
		{
			target_height = height_item;

			TelteLor.UI.RenderBase.EndAlphaFading(transform);
		}

		public void AttachDesc(UI_ItemGrid_Desc_Base desc)
		{
			target_height = height_item + desc.GetHeight();
			desc.gameObject.SetActive(true);
			TelteLor.Scene.ChildAttachData.AttachToParent(transform, desc.transform);
		}

		public void DetachDesc()
		{
			target_height = height_item;
		}
		
		public void MakeAddSlot()
		{
			// The first slot becomes the add slot and every later slot is locked.
			for(int stall=0; stall<items.Length; ++stall)
			{
				if(stall == 0)
					items[stall].MakeAddSlot();
				else
					items[stall].MakeLock();
			}
		}
	}
}
