/*
 * A row of the create list that shows a class's name and image and, while selected, its model.
 */
namespace GarriNex.MainUI
{
	using TelteLor.MiniJSON;
	using TelteLor.UI;

	public class UI_CreateChar_Item : ScrollBoardItem
	{
		public float item_height;
		public TextLabel class_name;
		public MeshSprite icon;
		public FrameBoard base_board;
		public UnityEngine.Texture[] base_texs;

		[UnityEngine.HideInInspector]
		public CharCreateInfo info;

		public override void OnSelected() {
			base_board.SetTexture(base_texs[1]);
			// A missing model is built by a coroutine run on AppControl. Only a model that already
			// exists at this point is activated here.
			if(info.model == null ) {
				AppControl.instance.StartCoroutine(info.CreateModel());
			}
			if(info.model != null ) {
				info.model.gameObject.SetActive(true);
			}
		}

		public override void OnDeselected() {
			base_board.SetTexture(base_texs[0]);
			if(info.model != null ) {
				info.model.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Grows the row by the panel's height; DetachDesc restores item_height.
		/// </summary>
		public void AttachDesc(UI_CreateChar_Desc desc) {
			target_height = item_height + desc.GetHeight();
		}

		public void DetachDesc() {
			target_height = item_height;
		}

		public void Setup(CharCreateInfo i) {
			info = i;
			class_name.SetText(MultiLangTable.GetString(i.char_name));
			icon.SetTexture(i.class_image);
		}
	}
}
