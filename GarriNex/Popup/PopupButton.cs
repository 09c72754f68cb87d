/*
 * A serializable popup button pairing a color with a text string, plus ready-made static presets.
 */
namespace GarriNex.Popup
{
	[System.Serializable]
	public class PopupButton
	{
		/// <summary>
		/// The presets are shared instances, so changing the color or text on one changes it
		/// everywhere it is used.
		/// </summary>
		public static PopupButton btn_ok_blue = new PopupButton(ButtonColor.Blue, "POPUP_BUTTON_OK");
		public static PopupButton btn_ok_red = new PopupButton(ButtonColor.Red, "POPUP_BUTTON_OK");
		public static PopupButton btn_ok_yellow = new PopupButton(ButtonColor.Yellow, "POPUP_BUTTON_OK");
		public static PopupButton btn_no = new PopupButton(ButtonColor.Red, "POPUP_BUTTON_NO");
		public static PopupButton btn_yes = new PopupButton(ButtonColor.Yellow, "POPUP_BUTTON_YES");

		public ButtonColor color;
		public string text;

		public PopupButton(ButtonColor c, string t)
		{
			color = c;
			text = t;
		}
	}
}
