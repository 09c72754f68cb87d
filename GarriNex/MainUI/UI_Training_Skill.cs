using GarriNex.Effect;

namespace GarriNex.MainUI
{
	// Active-skill training board.
	public class UI_Training_Skill : UI_Skill_Board
	{
		// skill_index counts the slots row by row from 0; null when there is no such slot.
		public UI_Training_Skill_Item FindIndexedSkillSlot(int skill_index)
		{
			if (items == null) { return null; }

			foreach (UI_Training_Skill_Row row in items)
			{
				if (skill_index < row.slots.Length) { return row.slots[skill_index]; }
				skill_index -= row.slots.Length;
			}
			return null;
		}

		public void ShowAddPointEffect()
		{
			if (selected_skill_item == null) { return; }

			Effect_BasicParam.Spawn("ui_skill_upgrade", TelteLor.Scene.AssetType.etc, selected_skill_item.effect_target, selected_skill_item.effect_target);
		}
	}
}
