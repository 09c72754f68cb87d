/*
 * Stage selection button that styles itself after the base setup. Locked stages get a gray label,
 * a closed board texture and no effects. Unlocked stages get an open texture plus the normal or
 * event opening effect, and in event mode the complete icon depends on the field battle clear
 * count. Finally it shows a top-item marker when the map reports top item info, spawning one under
 * scale_pivot the first time and reusing it afterward.
 */
using TelteLor.Scene;
using TelteLor.UI;
using GarriNex.SandBox;
using UnityEngine;

namespace GarriNex.MainUI
{
	public class UI_Stage_Normal_Item : UI_Stage_Normal_ItemBase
	{
		public Transform open_effect_normal;
		public Transform open_effect_event;

		public override void Setup(RefMap.RefMap_Record m, int index)
		{
			base.Setup(m, index);

			if(locked) {
				text.SetColor(Color.gray * 1.2f);
				// The board texture name is the stage icon name with a "_close" or "_open" suffix,
				// so both variants must exist as assets.
				board.SetTexture(m._GetStageIcon() + "_close", AssetType.etc);
				open_effect_normal.gameObject.SetActive(false);
				open_effect_event.gameObject.SetActive(false);
				icon_complete.gameObject.SetActive(false);
			}
			else {
				text.SetColor(Color.white);
				board.SetTexture(m._GetStageIcon() + "_open", AssetType.etc);

				// The complete icon is only ever shown for unlocked field battles in event mode;
				// every other path hides it.
				if(UI_Stage_Normal.instance.IsEventMode() == true) {
					open_effect_normal.gameObject.SetActive(false);
					open_effect_event.gameObject.SetActive(true);

					if(ref_map.map_type == (int)GarriNex.SandBox.RefMap.TYPE.FIELD_BATTLE) {
						UserFieldBattleCleared	ufbc = GarriNexSandBox.instance.GetGameUserInfo().GetFieldBattleClearedInfo();
						UserFieldBattleCleared.ClearedInfo	ufbci = ufbc.GetClearedInfo(ref_map.ref_id);
						// In event mode a field battle shows complete only after being cleared
						// clear_count_limit times; no record counts as not cleared, and a limit of 0
						// (unlimited) never completes.
						if(ufbci == null  || ref_map.clear_count_limit == 0 || (int)ufbci.clear_count < ref_map.clear_count_limit)
							icon_complete.gameObject.SetActive(false);
						else
							icon_complete.gameObject.SetActive(true);
					}
					else {
						icon_complete.gameObject.SetActive(false);
					}
				}
				else {
					open_effect_normal.gameObject.SetActive(true);
					open_effect_event.gameObject.SetActive(false);
					icon_complete.gameObject.SetActive(false);
				}
			}

			// Any marker from earlier setups is hidden first, so a reused button whose new map has
			// no top item does not keep showing one.
			if(sub_top_item != null) {
				sub_top_item.gameObject.SetActive(false);
			}
			string	asset;
			string	sprite_name;
			if(ref_map._GetTopItemInfo(out asset, out sprite_name)) {
				if(sub_top_item == null) {
					sub_top_item = UI_Stage_Normal_TopItem.Spawn(scale_pivot);
				}
				sub_top_item.gameObject.SetActive(true);
			}
		}
	}
}
