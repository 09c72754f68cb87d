/*
 * Fills and sizes the description panel for a selected guide row. It loads the row's description
 * text and shows an image only when the guide data has a non-empty image_path. It then derives
 * item_height and the board size from the number of text lines. UI_ContentsGuide_Row.AttachDesc
 * reads GetHeight to grow the row by this height.
 */
using UnityEngine;
using TelteLor.UI;
using TelteLor.Scene;
using GarriNex.SandBox;

namespace GarriNex.MainUI
{
	public class UI_ContentsGuide_Desc : AlphaFader
	{//{{{
		public TextLabel txt_desc;
		public MeshSprite img_desc;
		public FrameBoard board;
		public Vector3[] ref_desc_pos;
		public float item_height = 1; // 컨텐츠 가이드 항목에 추가될 높이

		public float ref_text_line_height = 0.1f; // 가이드 한 줄당 높이
		public float ref_height_add_value = 0.3f; // 높이 추가값 (이미지 아이템)

		public float ref_text_line_board = 0.74f; // 가이드 한 줄당 보드 높이
		public float ref_board_add_value = 1.5f; // 보드 추가값

		public override void Awake()
		{
			base.Awake();
		}

		public void Setup(UI_ContentsGuide_Row row)
		{//{{{
			txt_desc.SetTextBlocks(TextLabel.MakeTextBlocks(RefGameText.GetDesc(row.GetRefData().ref_guide_data.guide_ref_id)));
			txt_desc.MakeLetters();

			if (row.GetRefData().ref_guide_data.image_path != string.Empty)
			{
				img_desc.gameObject.SetActive(true);
				img_desc.SetTexture(row.GetRefData().ref_guide_data.image_path, AssetType.etc);
				// ref_desc_pos needs two entries: index 1 positions the text when there is an
				// image, and index 0 when there is not.
				txt_desc.gameObject.transform.localPosition = ref_desc_pos[1];
				// With the default field values and 4 text lines: item_height = 0.7 + 4*0.1 + 0.3
				// = 1.4, and board height = 0.74*7 + 4*0.74 + 1.5 = 9.64.
				item_height = 0.7f + txt_desc.GetTextBlockLineCounts() * ref_text_line_height + ref_height_add_value;
				Vector2 new_size = new Vector2(board.size.x, ref_text_line_board * 7 + txt_desc.GetTextBlockLineCounts() * ref_text_line_board + ref_board_add_value);
				board.SetSize(new_size);
			}
			else
			{
				img_desc.gameObject.SetActive(false);
				txt_desc.gameObject.transform.localPosition = ref_desc_pos[0];
				// With the default values and 4 text lines: item_height = 0.1 + 0.4 + 0.3 = 0.8,
				// and board height = 0.74 + 2.96 + 1.5 = 5.2.
				item_height = 0.1f + txt_desc.GetTextBlockLineCounts() * ref_text_line_height + ref_height_add_value;
				Vector2 new_size = new Vector2(board.size.x, ref_text_line_board + txt_desc.GetTextBlockLineCounts() * ref_text_line_board + ref_board_add_value);
				board.SetSize(new_size);
			}
		}//}}}

		public float GetHeight()
		{//{{{
			return item_height;
		}//}}}
	}//}}}
}
