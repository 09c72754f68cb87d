/*
 * Shows an equipment item's details in the inventory. It adds a formatted price, and marks the
 * required level and the second operation button as unusable when the current character can use
 * the item's class but is below its required level.
 */
using UnityEngine;
using GarriNex.SandBox;
using TelteLor.UI;

namespace GarriNex.MainUI
{
	public class UI_Inventory_Desc_Equip : UI_ItemGrid_Desc_Equip 
	{
		public TextLabel price;

		public override void Setup(UI_ItemSlot item) 
		{
			base.Setup(item);

			if (item==null)
				return;

			GameItem gi = item.game_item;
			if (gi==null)
				return;

			if (price != null) {
				long p = gi.GetPrice ();
				price.SetText(p.ToString("N0"));	
			}

			// The level colour and button state are set back to usable first, because the same
			// panel gets Setup again for other items and would otherwise keep the red, disabled
			// state from an earlier item.
			require_level.SetColor (Color.white);
			if(op_btns[1]!=null)
			{
				op_btns[1].btn_enable = true;
				op_btns[1].button_image.SetShader(Shader.Find("DSCommon/UI/Basic"));
			}

			PlayerCharacter pc = MainControl.instance.GetCharModel().char_data;
			if(pc!=null)
			{
				if(item.game_item.CanEquip(pc.Class))  //선택한 아이템과 현재 캐릭터 직업이 유효한 경우만 활성
				{
					if(!item.game_item.CanEquip_ItemLevel(pc.Level))		//배울 수 있는 아이템 레벨보다 낮은 경우
					{
						require_level.SetColor (Color.red);
						op_btns[1].btn_enable = false;
						op_btns[1].button_image.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
					}
				}
			}
		}

	}
}
