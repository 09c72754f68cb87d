/*
 * Fills the description panel for a guardian piece item: it shows the name, then builds the
 * description by putting a required count into the item's text. That count comes from one of two
 * making tables, and which one depends on the item type. When the panel belongs to a tooltip,
 * every text block is recolored to one fixed color. A coroutine sends a soul stone making request
 * and refreshes the inventory after a one-second wait. It then selects the slot holding the
 * resulting item, and it raises the input layer before the request and lowers it on both the
 * success and error paths.
 */
using UnityEngine;
using System.Collections;

namespace GarriNex.MainUI
{
	// 수호석
	public class UI_ItemGrid_Desc_Guardian_Piece : UI_ItemGrid_Desc_Base
	{
		public TelteLor.UI.TextLabel txt_name;
		public TelteLor.UI.TextLabel txt_desc;
		public TelteLor.UI.MeshSprite star;


		#region ItemGrid_Desc_Base overriding /////////////////////

		public override void Setup(UI_ItemSlot item)
		{
			base.Setup(item);

			GarriNex.SandBox.GameItem gi = item.game_item;

			txt_name.SetText(gi.GetName());

			// Stays "unknown" when the item type matches neither case or the table has no record
			// for RefId, and is then shown in the description as is.
			string require_count = "unknown";
			switch(gi.GetItemType())
			{
			case (short)SandBox.GameItemPiece.GuardianPieceType.SOUL_STONE:
			{
				SandBox.RefGuardianMakingSoulStone.RefGuardianMakingSoulStone_Record table = SandBox.RefGuardianMakingSoulStone.GetInstance().Get(gi.RefId);
				if(table != null) require_count = table.require_count.ToString();
			} break;
			case (short)SandBox.GameItemPiece.GuardianPieceType.EVOLUTION_MATERIAL:
			{
				SandBox.RefGuardianMakingEvolvingMaterial.RefGuardianMakingEvolvingMaterial_Record table = SandBox.RefGuardianMakingEvolvingMaterial.GetInstance().Get(gi.RefId);
				if(table != null) require_count = table.require_count.ToString();
			} break;
			}
			
			// The inner Format puts require_count into the {0} of the item's text (for example
			// "Need {0}" with "10" gives "Need 10"). The outer "{0}" format passes that result
			// through unchanged.
			string full_str = string.Format("{0}", string.Format(SandBox.RefGameText.GetDesc(gi.RefId), require_count));

			TelteLor.UI.TextLabel.TextBlock[] blocks = TelteLor.UI.TextLabel.MakeTextBlocks(full_str);
			// 부모가 툴팁일 경우에만 강제로 색상을 부여하도록 한다.
			if(popup_tooltip) {
				// Each hex byte is divided by 255 to get Unity's 0..1 color range, for example
				// 0x56 / 255 ≈ 0.337.
				Color new_color = new Color(0x56 / 255f, 0x3f / 255f, 0x3b / 255f);
				foreach(TelteLor.UI.TextLabel.TextBlock block in blocks) {
					block.color = new_color;
				}
			}
			txt_desc.SetTextBlocks(blocks);
		}
		#endregion ////////////////////////////////////////////////


		/// <summary>
		/// Prefers the main UI's character model and falls back to the field's main PC; returns
		/// null when neither singleton exists.
		/// </summary>
		private SandBox.PlayerCharacter GetPCData() {
			if(MainUI.MainControl.instance != null) {
				return MainUI.MainControl.instance.GetCharModel().char_data;
			}
			else if(Field.FieldControl.instance != null) {
				return Field.FieldControl.instance.GetMainPC().char_data;
			}
			return null;
		}


		/// <summary>
		/// Must run as a coroutine, because it yields on the request and on the delay; the LayerUp
		/// here is paired with the LayerDown in each branch, so a new exit path must also lower the
		/// layer.
		/// </summary>
		IEnumerator _tryToCombine()
		{
			TelteLor.InputModule.LayerUp();
			SandBox.GameItem gi = cur_item.game_item;
			UI_ItemSlot result_slot = null;

			TelteLor.MiniJSON.JsonDic map = new TelteLor.MiniJSON.JsonDic();
			// The request fills map while the coroutine waits; "result" holds "ok" or an error
			// code, which is passed to the common error popup.
			yield return SandBox.GarriNexSandBox.instance.MakeSoulStoneReq((int)gi.ItemUid, map);
			string result_code = map.GetString("result");
			if(result_code == "ok") {
				yield return new WaitForSeconds(1f);
				UI_Inventory.instance.Check_n_Refresh();

				SandBox.GameItem result_item = new SandBox.GameItem();
				result_item.Parse(map.GetDic("result_item"));
				// The result is looked up by uid only after Check_n_Refresh; if the slot is not
				// found, result_slot stays null and the selection is left unchanged.
				result_slot = UI_Inventory.instance.FindItem(result_item.ItemUid);

				TelteLor.InputModule.LayerDown();
			}
			else {
				TelteLor.InputModule.LayerDown();
				Popup.UI_Popup.Spawn_CommonSendReqError(result_code);
				yield break;
			}
			

			if(result_slot != null) {
				UI_Inventory.instance.OnSlotSelChanged(result_slot);
			}
		}
	}

}
