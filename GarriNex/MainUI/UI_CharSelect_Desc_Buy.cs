/*
 * Fills the buy panel for a class the user lacks: icon, localized description, price, and the
 * height the selected row grows by. When the price is above the user's cash, Setup shows it in red
 * and clears available, and OnBtnBuy then does nothing.
 */
using UnityEngine;

namespace GarriNex.MainUI
{
	using TelteLor.UI;

	using GarriNex.SandBox;
	using GarriNex.Popup;

	public class UI_CharSelect_Desc_Buy : UI_CharSelect_Desc_Base
	{
		public FrameBoard board;
		public MeshSprite icon;
		public TextLabel desc;
		public TextLabel price;
		public ButtonControl btn_buy;

		public Texture[] icon_texs;

		public float line_height;
		public float base_board_y;

		int class_type;
		float total_height;
		/// <summary>
		/// Set on every Setup from whether the user can afford the selected class.
		/// </summary>
		bool available;

		public override void Awake() {
			btn_buy.SetCallback(this.gameObject, "OnBtnBuy");
			available = true;
		}

		public void Setup(int ct) {
			class_type = ct;

			icon.SetTexture(icon_texs[ct-1]);

			var key_values = new string[] { "CHA_CREATE_WARRIOR_INFO", "CHA_CREATE_ARCHER_INFO", "CHA_CREATE_SORCERESS_INFO" };

			int cost = RefShopInfo.GetInstance().GetCharacterPrice(ct);
			this.price.SetText(cost.ToString("N0"));

			if(cost > GarriNexSandBox.instance.GetGameUserInfo().Cash) {
				price.SetColor(UnityEngine.Color.red);
				available = false;
			} else {
				price.SetColor(UnityEngine.Color.white);
				available = true;
			}

			var str = MultiLangTable.GetString(key_values[ct-1]);
			int line_cnt = TextLabel.CalcTextLineCounts(str);
			this.desc.SetText(str);

			// Only lines beyond four add height. For example, six lines leave 2, so total_height
			// is base_height plus 3.5 line heights and the board grows by three line heights. Four
			// or fewer lines give base_height plus 1.5.
			if(line_cnt > 4) {
				line_cnt -= 4;
			} else {
				line_cnt = 0;
			}
			total_height = base_height + line_cnt * line_height + line_height * 1.5f;

			var board_size = board.size;
			// Dividing by the board's vertical scale converts line_height into the board's local
			// units.
			board_size.y = base_board_y + line_height / board.transform.localScale.y * (line_cnt + 1) ;
			board.SetSize(board_size);
		}

		void OnBtnBuy(ButtonControl b) {
			var key_values = new string[] { "CHA_CREATE_WARRIOR", "CHA_CREATE_ARCHER", "CHA_CREATE_SORCERESS" };

			if(!available) {
				return ;
			}

			UI_Popup_Buy.Spawn_BuyCharacter( class_type, MultiLangTable.GetString(key_values[class_type-1]) );
		}

		public override float GetHeight() {
			return total_height;
		}
	}
}
