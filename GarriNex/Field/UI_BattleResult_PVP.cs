using UnityEngine;
using TelteLor.UI;
using GarriNex.SandBox;

namespace GarriNex.Field
{
	// PVP result panel: win or lose, then back to the pub or on to the next match.
	public class UI_BattleResult_PVP : MonoBehaviour
	{
		public GameObject win_root;
		public GameObject lose_root;

		public ButtonControl btn_pub;
		public ButtonControl btn_next;

		public void Setup()
		{
			FieldBattleContext battle_info = FieldControl.instance.GetBattleContext();

			win_root.SetActive(battle_info.pvp_battle_won);
			lose_root.SetActive(!battle_info.pvp_battle_won);

			btn_pub.SetCallback(gameObject, "OnBtnPub");
			btn_pub.btn_enable = true;

			// A friend battle has no next match.
			btn_next.gameObject.SetActive(!battle_info.friend_battle);
			btn_next.SetCallback(gameObject, "OnBtnNext");
			btn_next.btn_enable = true;
		}

		void OnBtnPub(ButtonControl b)
		{
			btn_pub.btn_enable = false;
			btn_next.btn_enable = false;
			FieldControl.instance.StartCoroutine(FieldControl.instance.End_EndBattlePVP(0));
		}

		void OnBtnNext(ButtonControl b)
		{
			btn_pub.btn_enable = false;
			btn_next.btn_enable = false;
			FieldControl.instance.StartCoroutine(FieldControl.instance.End_EndBattlePVP(1));
		}
	}
}
