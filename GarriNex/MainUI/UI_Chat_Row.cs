/*
 * A pooled row of chat item slots; on despawn it restores its height, stops alpha fading and
 * reactivates every slot, so a reused row starts fully visible.
 */
using UnityEngine;
using GarriNex.SandBox;
using TelteLor.UI;

namespace GarriNex.MainUI
{
	public class UI_Chat_Row : ScrollBoardItem
	{
		public float		item_height;
		public UI_Chat_Item[] slots;
		
		public TextLabel sub_title;

		void OnPool_Despawn()
		{
			{
				target_height = item_height;
				RenderBase.EndAlphaFading( transform );
				foreach( UI_Chat_Item item in slots )
				{
					item.gameObject.SetActive( true );
				}
			}
		}
		
		public void SetText( string text )
		{
		}
	}
}
