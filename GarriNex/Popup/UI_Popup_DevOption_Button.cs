/*
 * A connect button carrying the label whose text becomes the server address.
 */
using UnityEngine;

using TelteLor;
using TelteLor.UI;

namespace GarriNex.Popup
{
	public class UI_Popup_DevOption_Button : ButtonControl
	{
		public TextLabel server_ip;
	}
}
