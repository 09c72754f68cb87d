using UnityEngine;
using TelteLor.UI;
using GarriNex.SandBox;

namespace GarriNex.MainUI
{
	// Skill description; with a next skill also the grade that opens it.
	public class UI_Challenge_Desc_Skill : AlphaFader
	{
		public TextLabel txt_name;
		public TextLabel txt_level;
		public TextLabel txt_cool_turn;
		public TextLabel txt_desc;
		public TextLabel txt_next;
		public Transform leader_mark;

		public void Setup(SkillActive skill_data)
		{
			Setup(skill_data, null, 0, false);
		}

		public void Setup(SkillActive skill_data, SkillActive next_skill_data, int next_open_grade, bool is_leader)
		{
			// Without a current skill the next one is described instead, greyed as not yet open.
			SkillActive s = skill_data != null ? skill_data : next_skill_data;
			if (s == null) { return; }

			txt_name.SetText(s.GetName());
			txt_level.SetText(s.GetLevelText());
			txt_cool_turn.SetText(string.Format(MultiLangTable.GetString("INVENTORY_ITEM_INFO_COOLTURN"), s.GetCoolTimeTurn()));
			txt_desc.SetTextBlocks(s.GetLevelDesc("^G", "^F"));
			txt_desc.MakeLetters();

			txt_next.gameObject.SetActive(next_skill_data != null);
			if (next_skill_data != null) {
				txt_next.SetText(MultiLangTable.GetString("CAN_UPGRADE_SKILL_IN_GRADE", next_open_grade.ToString()));
			}
			leader_mark.gameObject.SetActive(is_leader);
		}

		public void OnFadeEnd(bool is_fade_out)
		{
			if (is_fade_out) {
				gameObject.SetActive(false);
			}
		}
	}
}
