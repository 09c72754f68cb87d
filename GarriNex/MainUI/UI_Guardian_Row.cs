/*
 * Scroll-list row holding a fixed array of guardian cells. AttachDesc grows target_height by the
 * description's height and parents the description under the row, DetachDesc returns to
 * item_height, and despawning also resets each cell.
 */
using UnityEngine;
using TelteLor.UI;
using GarriNex.SandBox;

namespace GarriNex.MainUI
{
	public class UI_Guardian_Row : ScrollBoardItem {
		
		public float item_height;
		public UI_Guardian_Item[] slots;
		public TextLabel sub_title;
		public TextLabel item_count;

		void OnPool_Despawn()
		{
			target_height = item_height;

			RenderBase.EndAlphaFading( transform );

			foreach(UI_Guardian_Item s in slots) {
				s.OnPool_Despawn();
			}
		}

		public void AttachDesc(UI_Guardian_Desc desc)
		{
			target_height = item_height + desc.GetHeight();

			desc.gameObject.SetActive(true);

			TelteLor.Scene.ChildAttachData.AttachToParent(transform, desc.transform);
		}

		public void DetachDesc()
		{
			target_height = item_height;
		}

		/// <summary>
		/// Slot 0 becomes the add-slot cell and every other slot is locked, so only slot 0 reacts
		/// in OnDown.
		/// </summary>
		public void MakeAddSlot()
		{
			for( int i = 0; i < slots.Length; ++i )
			{
				if(i == 0)
					slots[i].MakeAddSlot();
				else
					slots[i].MakeLock();
			}
		}
	}
}
