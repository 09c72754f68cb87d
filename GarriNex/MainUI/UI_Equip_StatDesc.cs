/*
 * Shows one character's stats and redraws only when that character's equipment revision changes,
 * checked every frame from Update. The character is the external one when set, else the
 * main-screen model, else the field player. ResetRevision forces the next check to redraw.
 */
using TelteLor.UI;
using GarriNex.SandBox;

namespace GarriNex.MainUI
{
	// Stat panel of the current or an external character; redraws on equipment change.
	public class UI_Equip_StatDesc : AlphaFader
	{
		public TextLabel txt_name;
		public TextLabel txt_level;
		public TextLabel txt_hp;
		public TextLabel txt_shield;
		public TextLabel txt_attack;
		public TextLabel txt_critical_rate;
		public TextLabel txt_critical_damage;
		public TextLabel txt_dodge_rate;

		PlayerCharacter external_character = null;
		/// <summary>
		/// -1 marks nothing drawn, so the first check after a reset redraws unless the equipment
		/// revision itself is -1.
		/// </summary>
		int revision_id = -1;

		public override void Update()
		{
			base.Update();

			Check_n_Refresh();
		}

		public void SetMyCharacter()
		{
			external_character = null;
			// No redraw here; the next Update's check does it.
			ResetRevision();
		}

		public void SetExternalCharacter(PlayerCharacter pc_data)
		{
			external_character = pc_data;
			ResetRevision();
			Check_n_Refresh();
		}

		public void Setup()
		{
			ResetRevision();
			Check_n_Refresh();
		}

		public void ResetRevision()
		{
			revision_id = -1;
		}

		PlayerCharacter GetCharacter()
		{
			// The external character wins over both scenes, and the main screen over the field;
			// with none of them, nothing is drawn.
			if (external_character != null) {
				return external_character;
			} else if (MainControl.instance != null) {
				return MainControl.instance.GetCharModel().char_data;
			} else if (Field.FieldControl.instance != null) {
				return Field.FieldControl.instance.GetPC().char_data;
			}
			return null;
		}

		public void Check_n_Refresh()
		{
			PlayerCharacter pc = GetCharacter();
			if (pc == null) { return; }

			// Only the equipment revision is watched, e.g. drawn at 7 and still 7 skips, 8
			// redraws; other stat changes wait for a reset.
			if (pc.GetEquips().revision == revision_id) { return; }
			revision_id = pc.GetEquips().revision;

			RefreshInfos();
		}

		public void RefreshInfos()
		{
			PlayerCharacter pc = GetCharacter();
			if (pc == null) { return; }

			pc.InitBattle();

			txt_name.SetText(pc.Name);
			txt_level.SetText(string.Format("Lv.{0}", pc.Level));
			txt_hp.SetText(pc.Hp.ToString("N0"));
			txt_shield.SetText(pc.GuardianShield.ToString("N0"));
			txt_attack.SetText(string.Format("{0}~{1}", pc.GetMinAttack().ToString("N0"), pc.GetMaxAttack().ToString("N0")));
			// "F2" gives two decimals, e.g. 12.5 shows as 12.50%.
			txt_critical_rate.SetText(string.Format("{0}%", pc.GetCriticalRateForView().ToString("F2")));
			txt_critical_damage.SetText(string.Format("{0}%", pc.GetCriticalDamageRateForView().ToString("F2")));
			txt_dodge_rate.SetText(string.Format("{0}%", pc.GetDodgeRateForView().ToString("F2")));
		}

		public void OnFadeEnd(bool is_fade_out)
		{
			if (is_fade_out) {
				gameObject.SetActive(false);
			}
		}
	}
}
