/*
 * Describes non-guardian stone items and sets their action buttons. It extends the base setup by
 * enabling the summon-all button only for the three summon-stone item types. In the material menu
 * it gates material selection on the slot being usable and on the evolution screen's material
 * slots not being full. Outside the material menu it hides the summon button for grow stones.
 */
using System;
using System.Linq;
using UnityEngine;
using TelteLor;
using TelteLor.Scene;
using TelteLor.UI;
using GarriNex.SandBox;

namespace GarriNex.MainUI
{
    public class UI_Guardian_Desc_Etc : UI_Guardian_DescBase
    {
        public UI_GuardianBoxV2.StateButton btn_summon;
        public UI_GuardianBoxV2.StateButton btn_summon_all_samestone;
        public UI_GuardianBoxV2.StateButton btn_select_material;

        public override void Setup()
        {
            // base.Setup fills name, description and quality from the same stone.
            base.Setup();

            GameItem stone = desc_target_slot.GetGuardianStone();
            switch (stone.GetItemType())
            {
                case StaticDataType.ItemType.GUARDIAN_SUMMON_STONE_COMMON:
                case StaticDataType.ItemType.GUARDIAN_SUMMON_STONE_TK:
                case StaticDataType.ItemType.GUARDIAN_SUMMON_STONE_SP:
                    // For these types the button is enabled only when Count is below 2. For
                    // example, Count 1 enables it and Count 5 disables it.
                    btn_summon_all_samestone.btn_enable = (stone.Count < 2);
                    break;
                default:
                    btn_summon_all_samestone.btn_enable = false;
                    break;
            }
            
            if (IsMaterialMenu)
            {
                // Reads the UI_GuardianEvolution singleton, so that screen's instance must exist
                // whenever this panel opens in the material menu.
                btn_select_material.btn_enable = (desc_target_slot.IsUseable && !(UI_GuardianEvolution.instance.IsMaterialSlotFull));
            }
            else
            {
                if (stone.GetItemType() == StaticDataType.ItemType.GROW_STONE)
                {
                    btn_summon.btn.gameObject.SetActive(false);
                }
                else
                {
                    btn_summon.btn.gameObject.SetActive(true);
                }
            }
        }   
    }
}
