using UnityEngine;
using TelteLor.UI;

namespace GarriNex.Field
{
	// Raid result panel; raid results show on the normal panel, this one gives the back button.
	public class UI_BattleResult_Raid : MonoBehaviour
	{
		public ButtonControl btn_town;
	}
}
