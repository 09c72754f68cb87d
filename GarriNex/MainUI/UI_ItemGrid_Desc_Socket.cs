/*
 * Describes a socket item. Setup first registers the three button handlers by method name, then
 * fills the name, the season (hidden for SPECIAL items), the grade and the description. For world
 * stones it also shows the level, the exp progress and up to three option descriptions, and it
 * enables or grays the change-option button by season. Whether the smith buttons show depends on
 * whether the forge box is open and in which forge type. The button handlers open the enchant UI
 * in change-option or enchant-stone mode, or start selling the item.
 */
using UnityEngine;
using System.Collections.Generic;


namespace GarriNex.MainUI
{
	//	소켓 아이템의 설명
	public class UI_ItemGrid_Desc_Socket : UI_ItemGrid_Desc_Base
	{
		public TelteLor.UI.TextLabel item_name;
		public TelteLor.UI.TextLabel item_season;
		public TelteLor.UI.TextLabel item_desc;
		public TelteLor.UI.TextLabel item_level;
		public TelteLor.UI.TextLabel item_grade;
		public TelteLor.UI.TextLabel item_option_info;
		public TelteLor.UI.SpriteGauge exp_gauge;
		public Transform smith_btns;
		public TelteLor.UI.ButtonControl btn_change_option;
		public TelteLor.UI.ButtonControl btn_enchant_stone;
		public TelteLor.UI.ButtonControl btn_sell;
		public TelteLor.UI.ThreeDivFrame frame_enchant_stone;
		public TelteLor.UI.ThreeDivFrame frame_op_change;
		




		#region ItemGrid_Desc_Base overriding ////////////////////

		public override void Setup(UI_ItemSlot item)
		{
			// Handlers are bound by their method name strings, so renaming OnBtnChangeOption,
			// OnEnchantStone or OnBtnSell breaks these buttons without a compile error.
			if(btn_change_option != null) {
				btn_change_option.SetCallback(this.gameObject, "OnBtnChangeOption");
			}
			if(btn_enchant_stone != null) {
				btn_enchant_stone.SetCallback(this.gameObject, "OnEnchantStone");
			}
			if(btn_sell != null) {
				btn_sell.SetCallback(this.gameObject, "OnBtnSell");
			}
			base.Setup(item);

			SandBox.GameItem gi = item.game_item;
			this.Setup(gi);
		}

		

		public void Setup(SandBox.GameItem game_item)
		{
			if(game_item != null)
			{
				item_name.SetText(game_item.GetName());
				if(game_item.GetItemType() == (sbyte)SandBox.SbDefine.ITEM_TYPE.SPECIAL)
					item_season.gameObject.SetActive(false);
				else
				{
					item_season.gameObject.SetActive(true);
					item_season.SetText(SandBox.RefGameText.GetName(game_item.GetSeasonId()));

					if(item_grade != null)
						item_grade.SetText(game_item.GetItemGradeName());
				}

				string str = game_item.GetDesc();
				item_desc.SetTextBlocks(TelteLor.UI.TextLabel.MakeTextBlocks(str));

				// Only world stones show the level, exp gauge and option list; other item types
				// hide the gauge and the option list in the non-socket-forge branch below.
				if(game_item.GetItemType() == (int)SandBox.SbDefine.ITEM_TYPE.WORLD_STONE)
				{
					exp_gauge.gameObject.SetActive(true);
					item_option_info.gameObject.SetActive(true);
					item_level.SetText( string.Format("{0}/{1}", game_item.EnchantedLevel.ToString(), game_item.MaxEnchantableLevel.ToString()) );
					
					
					// Same cumulative exp ratio as the rune panel: the item's exp above the
					// previous level's threshold is divided by the gap to the next threshold, and
					// a zero value gives 0; at max level the gauge is set to full.
					if (game_item.EnchantedLevel < game_item.MaxEnchantableLevel)
					{
						// 세계석이 만렙이 아닐때만 exp 프로그래스를 보여준다.
						long prev_enchat_level_exp = 0L;
						if (game_item.EnchantedLevel > 0)
							prev_enchat_level_exp = SandBox.RefEnchantLevelExp.GetInstance()._table_data [game_item.GetItemGarrinexDataKey(0)].exp;
						
						long need_exp = (long)SandBox.RefEnchantLevelExp.GetInstance()._table_data[game_item.GetItemGarrinexDataKey(1)].exp;
						
						need_exp = need_exp - prev_enchat_level_exp;
						long now_exp = game_item.Exp - prev_enchat_level_exp;
						
						float fExpRatio = (now_exp != 0L && need_exp != 0L) ? (float)now_exp / need_exp : 0.0f;
						
						if (fExpRatio < 0.0f)
							fExpRatio = 0.0f;
						exp_gauge.SetGaugeNow(fExpRatio);
					}
					else
					{
						exp_gauge.SetGaugeNow(1.0f);
					}
					
					// Merges options 1 to 3 into one text. Each present option adds its blocks
					// followed by a newline block, an option with no blocks adds a "? " line, and
					// a null option adds nothing.
					List<TelteLor.UI.TextLabel.TextBlock> lstForPlus = new List<TelteLor.UI.TextLabel.TextBlock>();
					for(int i=1; i<=3; ++i)
					{
						SandBox.GameItemOption op = game_item.GetItemOption(i);

						if(op == null) continue;

						TelteLor.UI.TextLabel.TextBlock[] blocks = op.GetOptionDesc((short)game_item.EnchantedLevel, false);
						foreach(TelteLor.UI.TextLabel.TextBlock block in blocks) {
							lstForPlus.Add(block);
						}


						// 새로운 친구를 하나 넣어줘야 한다.
						TelteLor.UI.TextLabel.TextBlock blk = new TelteLor.UI.TextLabel.TextBlock();
						if(blocks.Length == 0) {
							blk.text = "? \n";
						}
						else {
							blk.text = "\n";
						}
						lstForPlus.Add(blk);
					}
					item_option_info.SetTextBlocks(lstForPlus.ToArray());

					if(btn_change_option != null) {
						// Season id 100100 disables the change-option button and grays its frame;
						// any other season enables it and restores the basic shader.
						if(game_item.GetSeasonId() == 100100) {
							btn_change_option.btn_enable = false;
							if(frame_op_change != null) frame_op_change.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
						}
						else {
							btn_change_option.btn_enable = true;
							if(frame_op_change != null) frame_op_change.SetShader(Shader.Find("DSCommon/UI/Basic"));
						}

					}

				}
				
				// While the forge box is open in SOCKET mode, the smith buttons are hidden for
				// every item type; this branch leaves the gauge and option info in whatever state
				// the world-stone check above set.
				if(UI_ForgeItemBox.instance.gameObject.activeSelf && UI_ForgeItemBox.instance.cur_forge_type == (int)GAME_DEFINE.SMITH_TYPE.SOCKET)
				{
					if(this.smith_btns != null)
						this.smith_btns.gameObject.SetActive(false);
				}
				else
				{
					if( game_item.GetItemType() == (int)SandBox.SbDefine.ITEM_TYPE.WORLD_STONE )
					{
						// A world stone also hides its smith buttons while the forge box is open
						// for ENCHANT; otherwise they are shown.
						if( (UI_ForgeItemBox.instance.gameObject.activeSelf) && (UI_ForgeItemBox.instance.cur_forge_type == (int)GAME_DEFINE.SMITH_TYPE.ENCHANT) )
						{
							if(this.smith_btns != null)
								this.smith_btns.gameObject.SetActive(false);
						}
						else
						{
							if(this.smith_btns != null) {
								this.SetButtons(null, false);
								this.smith_btns.gameObject.SetActive(true);
							}
						}
					}
					else
					{
						exp_gauge.gameObject.SetActive(false);
						item_option_info.gameObject.SetActive(false);
						if(this.smith_btns != null)
							this.smith_btns.gameObject.SetActive(false);
					}
				}

			}
		}
		#endregion ////////////////////////////////////////////////

		// 변경
		public void OnBtnChangeOption()
		{
			// Opens the enchant UI in change-option mode for the current item and switches the
			// forge box to CHANGE_OPTION.
			UI_Enchant.instance.Show(UI_Enchant.Enchant_Type.ChangeOption);
			UI_Enchant.instance.SetEquipmentItem(this.cur_item.game_item);
			UI_ForgeItemBox.instance.SetItemForgeBoxType((int)GAME_DEFINE.SMITH_TYPE.CHANGE_OPTION);
		}
		
		// 강화석
		public void OnEnchantStone()
		{
			UI_Enchant.instance.Show(UI_Enchant.Enchant_Type.EnchantStone);
			UI_Enchant.instance.SetEquipmentItem(this.cur_item.game_item);
			// SOCKET is the forge type that Setup checks before hiding smith_btns.
			UI_ForgeItemBox.instance.SetItemForgeBoxType((int)GAME_DEFINE.SMITH_TYPE.SOCKET);
		}

		public void OnBtnSell()
		{
			// Non-stackable items go to the equipment sell popup; stackable ones open the stack
			// count popup so the player can choose how many to sell.
			if(!cur_item.game_item.IsStackable()) {
				Popup.UI_Popup_Buy.Spawn_SellEquipItem(cur_item.game_item);
			}
			else {
				Popup.UI_Popup_StackCount.instance.Show(cur_item.game_item);
			}
		}
	}
}
