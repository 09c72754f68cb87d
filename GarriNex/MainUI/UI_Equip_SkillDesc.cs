/*
 * Setup fills the labels from a SkillActive and calls Show to fade the panel in; OnFadeEnd
 * deactivates it once a fade-out completes.
 */
using TelteLor.UI;
using GarriNex.SandBox;

namespace GarriNex.MainUI
{
	// Tooltip for the active skill in a deck slot: name, level, cool turns and level text.
	public class UI_Equip_SkillDesc : AlphaFader
	{
		public TextLabel txt_name;
		public TextLabel txt_level;
		public TextLabel txt_cool_turn;
		public TextLabel txt_desc;

		public void Setup(SkillActive s)
		{
			// A null skill leaves the labels and visibility unchanged.
			if (s == null) { return; }

			txt_name.SetText(s.GetName());
			txt_level.SetText(s.GetLevelText());
			txt_cool_turn.SetText(string.Format(MultiLangTable.GetString("INVENTORY_ITEM_INFO_COOLTURN"), s.GetCoolTimeTurn()));
			txt_desc.SetTextBlocks(s.GetLevelDesc("^G", "^F"));
			txt_desc.MakeLetters();

			Show();
		}

		public void Show()
		{
			// A panel already visible and not fading out is left as is; otherwise it is set to the
			// faded-out state and faded in again.
			if (gameObject.activeSelf && !IsFadingOut()) { return; }

			gameObject.SetActive(true);
			SetFadeOut();
			FadeIn();
		}

		public void OnFadeEnd(bool is_fade_out)
		{
			if (is_fade_out) {
				gameObject.SetActive(false);
			}
		}
	}
}
