/*
 * One row of the monster picker: it keeps its RefMonster record, shows a label for it, and shows
 * or hides a highlight board as the row is selected or deselected.
 */
using UnityEngine;
using TelteLor.UI;

using GarriNex.SandBox;

namespace GarriNex.BattleTest
{
	public class BT_Select_Mob_Item : ScrollBoardItem
	{
		public TextLabel txt_name;
		public FrameBoard board;
		public RefMonster.RefMonster_Record ref_mob;

		public BT_Select_Mob_Item() {}

		public void Setup ( RefMonster.RefMonster_Record rm )
		{
			ref_mob = rm;

			// The label reads name(ref_id)(resource with "monster/prefab" removed). For example, a
			// record named Slime with id 101 and resource monster/prefab/slime reads
			// Slime(101)(/slime).
			txt_name.SetText( RefGameText.GetName((int)ref_mob.ref_id) + "(" + ref_mob.ref_id + ")(" + ref_mob.resource.ToString().Replace("monster/prefab", string.Empty) + ")" );

			board.gameObject.SetActive(false);
		}

		override public void OnSelected()
		{
			board.gameObject.SetActive(true);
		}

		override public void OnDeselected()
		{
			board.gameObject.SetActive(false);
		}
	}
}
