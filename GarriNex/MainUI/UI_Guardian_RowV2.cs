/*
 * Row variant with the same height handling, but the description supplies its scroll height and
 * fades in when attached; despawning restores the base height, ends alpha fading and resets every
 * cell.
 */
using UnityEngine;
using TelteLor.UI;
using GarriNex.SandBox;

namespace GarriNex.MainUI
{
	public class UI_Guardian_RowV2 : ScrollBoardItem {

		public float item_height;
		public UI_Guardian_Item[] slots;

		void OnPool_Despawn()
		{
			target_height = item_height;
			
			RenderBase.EndAlphaFading( transform );
			
			foreach(UI_Guardian_Item s in slots) {
				s.OnPool_Despawn();
			}
		}
		
		public void AttachDesc(UI_Guardian_DescBase desc)
		{
			target_height = item_height + desc.GetDescScrollHeight();
			
			desc.gameObject.SetActive(true);
			desc.FadeIn();
			
			TelteLor.Scene.ChildAttachData.AttachToParent(transform, desc.transform);
		}
		
		public void DetachDesc()
		{
			target_height = item_height;
		}
	}
}
