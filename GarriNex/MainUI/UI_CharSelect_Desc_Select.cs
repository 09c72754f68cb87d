/*
 * Shows an owned character's level and its energy, RP and exp gauges; the select button makes that
 * character the current one.
 */
using System.Collections;
using System.Collections.Generic;

namespace GarriNex.MainUI
{
	using TelteLor.UI;
	using TelteLor.MiniJSON;

	using GarriNex.SandBox;

	public class UI_CharSelect_Desc_Select : UI_CharSelect_Desc_Base
	{
		public TextLabel condition_text;
		public SpriteGauge energy_gauge;
		public SpriteGauge rp_gauge;
		public SpriteGauge exp_gauge;
		public ButtonControl btn_select;

		PlayerCharacter char_info;

		public override void Awake() {
			btn_select.SetCallback(this.gameObject, "OnBtnSelect");
		}

		public void Setup(PlayerCharacter ci) {
			char_info = ci;

			condition_text.SetText("Level " + char_info.Level.ToString() );
			energy_gauge.SetGauge(char_info.GetEnergyRatio());
			rp_gauge.SetGauge(char_info.GetRpRatio());
			exp_gauge.SetGauge(char_info.GetExpRatio());
		}

		/// <summary>
		/// The new current id is set before SaveUserReq so the save carries it. The shared result
		/// dictionary is cleared before the character data loads; after that the main character is
		/// prepared and the popup is hidden.
		/// </summary>
		IEnumerator OnBtnSelect(ButtonControl b) {
			var result = new JsonDic();
			var gu = GarriNexSandBox.instance.GetGameUserInfo();
			gu.CurrentPcUid = char_info.PcUid;
			yield return GarriNexSandBox.instance.SaveUserReq(result);

			result.Clear();
			yield return GarriNexSandBox.instance.LoadCharacterData(result, null);

			MainControl.instance.PrepareMainChar();
			UI_CharSelect.instance.Hide();
		}
	}
}
