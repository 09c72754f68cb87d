/*
 * Description panel for the create list. Setup shows the entry's localized text and sizes the
 * panel with the same rule as the buy panel. The create button opens the create popup with the
 * entry's type index and name.
 */
using UnityEngine;

namespace GarriNex.MainUI
{
	using TelteLor.UI;
	using TelteLor.MiniJSON;

	public class UI_CreateChar_Desc : AlphaFader
	{
		public FrameBoard board;
		public TextLabel text;
		public ButtonControl btn_create;

		public float base_height;
		public float line_height;
		public float base_board_y;

		CharCreateInfo info;
		float total_height;

		public override void Awake() {
			base.Awake();

			btn_create.SetCallback(this.gameObject, "OnBtnCreate");
		}

		public void Setup(CharCreateInfo i) {
			info = i;

			var str = MultiLangTable.GetString(info.desc);
			int line_cnt = TextLabel.CalcTextLineCounts(str);
			text.SetText(str);

			// Each line past four adds one line height, on top of base_height plus 1.5 line
			// heights.
			if(line_cnt > 4) {
				line_cnt -= 4;
			} else {
				line_cnt = 0;
			}
			total_height = base_height + line_cnt * line_height + line_height * 1.5f;

			var board_size = board.size;
			board_size.y = base_board_y + line_height / board.transform.localScale.y * (line_cnt + 1) ;
			board.SetSize(board_size);
		}

		void OnBtnCreate(ButtonControl b) {
			GarriNex.Popup.UI_Popup_CreateChar.instance.Show(0, info.type_index, info.char_name );
		}

		public float GetHeight() {
			return total_height;
		}
	}
}
