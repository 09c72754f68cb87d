/*
 * Fills the rune description with the name, enchant level out of the maximum, grade stars, socket
 * slot, class type name, exp progress, five option rows and an optional price. It then enables or
 * grays out the enchant button, depending on whether more enchant levels remain. The slot-based
 * Setup runs the base setup and then passes the game item to the item-based Setup, which does all
 * the filling.
 */
using UnityEngine;

namespace GarriNex.MainUI
{
	public class UI_ItemGrid_Desc_Rune : UI_ItemGrid_Desc_Base
	{
		/// <summary>
		/// Position of the enchant button in op_btns; it is only used when op_btns has more than
		/// one entry.
		/// </summary>
		const int btn_index_enchant = 1;
		public TelteLor.UI.TextLabel txt_item_name;
		public TelteLor.UI.TextLabel txt_item_enchant;
		public TelteLor.UI.SpriteGauge exp_gauge;
		public TelteLor.UI.MeshSpriteArray ms_icon_star;
		public TelteLor.UI.TextLabel txt_socket_pos;
		public TelteLor.UI.TextLabel txt_type;
		public TelteLor.UI.TextLabel txt_price;
		public UI_Guardian_Rune_option[] options;


		#region ItemGrid_Desc_Base overriding ////////////////////

		public override void Setup(UI_ItemSlot item)
		{
			base.Setup(item);

			SandBox.GameItem gi = item.game_item;

			this.Setup(gi);
		}

		public void Setup(SandBox.GameItem game_item)
		{
			if(game_item != null)
			{
				txt_item_name.SetText(game_item.GetName());
				txt_item_enchant.SetText(string.Format(TelteLor.UI.MultiLangTable.GetString("GUARDIAN_DESC_LEVEL"), game_item.EnchantedLevel, game_item.MaxEnchantableLevel));
				ms_icon_star.Setup(game_item.GetGrade());
				txt_socket_pos.SetText(game_item.GetRuneSlotString());
				txt_type.SetText(SandBox.Guardian.GetGuardianTypeName(game_item.GetRefItem().available_class));

				// Left at 1.0 when the rune is at its maximum level, so the gauge shows full.
				float fExpRatio = 1.0f;
				if(game_item.MaxEnchantableLevel > game_item.EnchantedLevel)
				{
					// Exp thresholds are cumulative: with the previous level at 100, the next at
					// 250 and item Exp 175, need becomes 150 and now becomes 75, giving a ratio of
					// 0.5.
					long prev_enchat_level_exp = 0L;
					if (game_item.EnchantedLevel > 0)
						prev_enchat_level_exp = SandBox.RefEnchantLevelExp.GetInstance()._table_data [game_item.GetItemGarrinexDataKey(0)].exp;

					long need_exp = (long)SandBox.RefEnchantLevelExp.GetInstance()._table_data[game_item.GetItemGarrinexDataKey(1)].exp;

					need_exp = need_exp - prev_enchat_level_exp;
					long now_exp = game_item.Exp - prev_enchat_level_exp;

					// A zero now or need value gives 0 instead of dividing by zero; a negative
					// ratio is clamped to 0 below.
					fExpRatio = (now_exp != 0L && need_exp != 0L) ? (float)now_exp / need_exp : 0.0f;

					if (fExpRatio < 0.0f)
						fExpRatio = 0.0f;
				}

				exp_gauge.SetGaugeNow(fExpRatio);

				// 옵션을 생성해준다.
				for(int option_index = 0; option_index < 5; ++option_index) 
				{
					SandBox.GameItemOption op = game_item.GetItemOption(option_index + 1);
					this.options[option_index].Setup(op, game_item.EnchantedLevel);
				}

				if(this.txt_price != null) {
					this.txt_price.SetText(game_item.GetPrice().ToString("N0"));
				}


				if(this.op_btns.Length > 1)
				{
					if(game_item.MaxEnchantableLevel > game_item.EnchantedLevel)
					{
						this.op_btns[UI_ItemGrid_Desc_Rune.btn_index_enchant].btn_enable = true;
						this.op_btns[UI_ItemGrid_Desc_Rune.btn_index_enchant].button_image.SetShader(Shader.Find("DSCommon/UI/Basic"));
						this.op_btns[UI_ItemGrid_Desc_Rune.btn_index_enchant].button_text.SetColor(Color.white);
					}
					else
					{
						this.op_btns[UI_ItemGrid_Desc_Rune.btn_index_enchant].btn_enable = false;
						this.op_btns[UI_ItemGrid_Desc_Rune.btn_index_enchant].button_image.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
						this.op_btns[UI_ItemGrid_Desc_Rune.btn_index_enchant].button_text.SetColor(Color.gray);
					}
				}
			}
		}
		#endregion ////////////////////////////////////////////////
	}
}
