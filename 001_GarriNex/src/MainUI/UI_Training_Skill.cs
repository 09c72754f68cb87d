using UnityEngine;
using GarriNex.Effect;

namespace GarriNex.MainUI
{
	/// <summary>
	/// Active-skill training board: the skill board plus slot lookup by index and the effect
	/// shown when a point was added.
	/// </summary>
	public class UI_Training_Skill : UI_Skill_Board
	{
		/// <summary>
		/// skill_index counts the slots row by row from 0; null when there is no such slot.
		/// </summary>
		public UI_Training_Skill_Item FindIndexedSkillSlot(int skill_index)
		{
			if (items == null || skill_index < 0) { return null; }

			foreach (UI_Training_Skill_Row row in items)
			{
				if (skill_index < row.slots.Length) { return row.slots[skill_index]; }
				skill_index -= row.slots.Length;
			}
			return null;
		}

		public void ShowAddPointEffect()
		{
			if (selected_skill_item == null || selected_skill_item.effect_target == null) { return; }

			Effect_BasicParam.Spawn("ui_skill_upgrade", TelteLor.Scene.AssetType.etc, selected_skill_item.effect_target, selected_skill_item.effect_target);
		}
	}
}
