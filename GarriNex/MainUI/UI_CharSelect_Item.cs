/*
 * A row of the character select list. Setup_Select fills it for an owned character and
 * Setup_Create for a class to buy; a null char_info tells UI_CharSelect to attach the buy panel.
 */
namespace GarriNex.MainUI
{
	using TelteLor.MiniJSON;
	using TelteLor.UI;

	using GarriNex.SandBox;

	public class UI_CharSelect_Item : ScrollBoardItem
	{
		public float item_height;
		public MeshSprite icon;
		public UnityEngine.Texture[] icon_texs;
		public TextLabel char_name;
		public FrameBoard base_board;
		public UnityEngine.Texture[] base_texs;

		[UnityEngine.HideInInspector]
		public PlayerCharacter char_info;

		[UnityEngine.HideInInspector]
		public int char_type;

		/// <summary>
		/// base_texs holds the normal frame at index 0 and the highlighted frame at index 1.
		/// </summary>
		public override void OnSelected() {
			base_board.SetTexture(base_texs[1]);
		}

		public override void OnDeselected() {
			base_board.SetTexture(base_texs[0]);
		}

		/// <summary>
		/// The row's target height becomes its own height plus the panel's height; DetachDesc
		/// shrinks it back.
		/// </summary>
		public void AttachDesc(UI_CharSelect_Desc_Base desc) {
			target_height = item_height + desc.GetHeight();
		}

		public void DetachDesc() {
			target_height = item_height;
		}

		public void Setup_Select(PlayerCharacter c) {
			char_info = c;

			var key_values = new string[] { "CHA_CREATE_WARRIOR", "CHA_CREATE_ARCHER", "CHA_CREATE_SORCERESS" };
			char_name.SetText(MultiLangTable.GetString(key_values[c.Class-1]));
			icon.SetTexture(icon_texs[c.Class-1]);
		}

		public void Setup_Create(int ct) {
			char_info = null;
			char_type = ct;

			var key_values = new string[] { "CHA_CREATE_WARRIOR", "CHA_CREATE_ARCHER", "CHA_CREATE_SORCERESS" };
			char_name.SetText(MultiLangTable.GetString(key_values[ct-1]));
			icon.SetTexture(icon_texs[ct-1]);
		}
	}
}
