/*
 * Boss variant of the monster card. After the shared Setup builds cur_skills, it shows one skill
 * slot per skill and hides the remaining slots. Each frame it checks whether a touch landed on a
 * slot's collider, and if so it shows a tooltip with that skill's name, passive marker and
 * description. Any touch release hides the tooltip again.
 */
using UnityEngine;

namespace GarriNex.MainUI
{
	public class UI_Stage_FieldMonsterDeck_Item_Boss : UI_Stage_FieldMonsterDeck_Item
	{
		// Skill
		public UI_Select_Skill_Item[] skills;

		// Tooltip
		public Transform root_tooltip;
		public TelteLor.UI.FrameBoard board_tooltip;
		public TelteLor.UI.TextLabel txt_tooltip_skill_name;
		public TelteLor.UI.TextLabel txt_tooltip_skill_cool;
		public TelteLor.UI.TextLabel txt_tooltip_skill_desc;


		/// <summary>
		/// The tooltip starts hidden and opens only when a skill slot is touched.
		/// </summary>
		private void Awake()
		{
			root_tooltip.gameObject.SetActive(false);
		}


		public override void Setup(SandBox.RefMonster.RefMonster_Record ref_mob_data, int level)
		{
			base.Setup(ref_mob_data, level);

			int i = 0;
			// Expects skills to have at least as many slots as cur_skills, which holds at most
			// five.
			foreach (SandBox.SkillActive data in cur_skills)
			{
				skills[i].gameObject.SetActive(true);
				skills[i].Setup(data);
				++i;
			}
			// 빈 슬롯 처리
			for (; i < skills.Length; ++i)
			{
				skills[i].gameObject.SetActive(false);
			}
		}


		UI_Select_Skill_Item findSlot(Collider col)
		{
			foreach (var slot in skills)
			{
				if (slot.col == col) return slot;
			}

			return null;
		}

		public override void Process_Input()
		{
			// 툴팁관련
			var touch = TelteLor.InputModule.SingleTouchDown();
			if (touch != null)
			{
				var col = TelteLor.InputModule.HitCollider(touch.pos);
				if (col != null)
				{
					var touched = findSlot(col);

					if (touched != null)
					{
						// The frame and all three labels have their clipper cleared before the
						// tooltip is shown.
						board_tooltip.clipper = null;
						txt_tooltip_skill_cool.clipper = null;
						txt_tooltip_skill_name.clipper = null;
						txt_tooltip_skill_desc.clipper = null;
						root_tooltip.gameObject.SetActive(true);
						SetupSkillTooltip(touched);
					}
				}
			}
			// Any touch release closes an open tooltip, wherever the release lands.
			touch = TelteLor.InputModule.SingleTouchUp();
			if (touch != null)
			{
				if (root_tooltip.gameObject.activeSelf)
				{
					root_tooltip.gameObject.SetActive(false);
				}
			}
		}


		void SetupSkillTooltip(UI_Select_Skill_Item slot)
		{
			SandBox.SkillActive skill = slot.GetSkillActive();

			txt_tooltip_skill_name.SetText(skill.GetName());

			// The cooldown label shows the localized passive text for passive skills and stays
			// empty otherwise.
			if (skill.IsPassive())
				txt_tooltip_skill_cool.SetText(TelteLor.UI.MultiLangTable.GetString("INVENTORY_ITEM_INFO_SKILL_PASSIVE"));
			else
				txt_tooltip_skill_cool.SetText(string.Empty);

			var desc = skill.GetSkillSelectDesc();
			txt_tooltip_skill_desc.SetTextBlocks(desc);
			txt_tooltip_skill_desc.MakeLetters();
		}
	}
}
