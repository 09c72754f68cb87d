/*
 * Shows the skill picked for a training result: UI_Skill_Board.SetResult finds the slot by skill
 * id and hands it to SetSkillResult, which copies that slot's skill into this panel's own slot and
 * fills the name, level and description labels. Start wires the OK button, which only deactivates
 * the panel.
 */
using UnityEngine;
using TelteLor;
using TelteLor.UI;
using TelteLor.MiniJSON;
using GarriNex.SandBox;

using static GarriNex.SandBox.RefSkillActiveSelect;

namespace GarriNex.MainUI
{
	/// <summary>
	/// Result panel showing the skill after training.
	/// </summary>
	public class UI_Training_Result : PopupPanel
	{
		// [ 기검색 ]
		public UI_Training_Skill_Item result_slot;
		public TelteLor.UI.TextLabel skill_name;
		public TelteLor.UI.TextLabel skill_level;
		public TelteLor.UI.TextLabel skill_desc;
		public TelteLor.UI.Clipper clipper;
		public TelteLor.UI.ButtonControl btn_ok;

		RefSkillActiveSelect_Record complete_skill;

		public override void Start ()
		{
			base.Start ();

			btn_ok.SetCallback(gameObject, "OnBtnOK");
			TelteLor.UI.Clipper.Setup_R(clipper.gameObject, clipper);
		}
		/// <summary>
		/// Every label is read from skill_slot's skill, so the slot passed in must already hold
		/// one.
		/// </summary>
		public void SetSkillResult(UI_Training_Skill_Item skill_slot)
		{
			result_slot.Setup(skill_slot.GetSkillActive());
			// The result slot is only a display copy, so its selection marker stays hidden.
			result_slot.select.gameObject.SetActive(false);

			TelteLor.UI.TextLabel.TextBlock[] descs = skill_slot.GetSkillActive().GetLevelDesc();
			skill_desc.SetTextBlocks(descs);
			skill_name.SetText(skill_slot.GetSkillActive().GetName());

			// The label shows the level plus one, e.g. a skill at level 2 shows "Lv.3".
			int level = skill_slot.GetSkillActive().GetLevel() + 1;
			skill_level.SetText(string.Format("Lv.{0}", level.ToString()));

		}
         void OnBtnOK()
         {
			gameObject.SetActive(false); // 더 자연스러움...
         }
     }
}
