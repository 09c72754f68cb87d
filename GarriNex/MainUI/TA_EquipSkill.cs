/*
 * Teaches registering a skill. Start takes the second entry of the character's available skills as
 * the target and points at the inventory's third tab. Update then waits for the skill board to
 * show, points at that skill's slot, then at the register button, then at the inventory's close
 * button once the skill counts as selected, and ends when the inventory is hidden. If the target
 * skill is already selected when the board opens, it closes the inventory and ends straight away.
 */
using UnityEngine;


using GarriNex.SandBox;

using GarriNex.MainUI;
using GarriNex.Field;
using GarriNex.Popup;


namespace GarriNex.MainUI
{
    public class TA_EquipSkill : UI_Tutorial_Actor
    {
        int msg_1;
        int msg_2;
        int msg_3;
        int msg_4;

        int step;

        PcSkillActive skill_active;
        PcSkillSelected skill_selected;

        int skill_target_ref_id;
        UI_Training_Skill_Item target_skill_slot;

        /// <summary>
        /// The initial -1 is replaced with skill_selected.revision when step 1 completes, before
        /// step 2 reads it.
        /// </summary>
        int revision_id =-1;

        public TA_EquipSkill(int id1, int id2, int id3, int id4)
        {
            msg_1 = id1;
            msg_2 = id2;
            msg_3 = id3;
            msg_4 = id4;
        }

        public override void Start()
        {

            base.Start();


            PlayerCharacter character = GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter();
            skill_active = character.GetSkillActive();
            skill_selected = character.GetSkillSelected();

            // Index 1 is used, so this needs GetAvailableSkills(true) to return at least two
            // skills.
            SkillActive[] skills = skill_active.GetAvailableSkills(true);
            skill_target_ref_id = skills[1].GetSkillID();

            step = 0;

            // tabs[2] is the third tab; step 0 only checks whether skill_board has become active,
            // not which tab was pressed.
            ShowTipGuide(msg_1, UI_Inventory.instance.tabs[2].col);
        }

        public override void Update()
        {

            base.Update();

            if (step == 0)
            {
                if (UI_Inventory.instance.skill_board.gameObject.activeSelf)
                {
                    if (skill_selected.IsSelectedSkillId(skill_target_ref_id))
                    {
                        Debug.LogError("already selected");

                        if( UI_Inventory.instance.gameObject.activeSelf )
                        {
                            UI_Inventory.instance.OnBtnClose(null);
                        }
                        
                        EndActor();
                        return;
                    }


                    target_skill_slot = UI_Inventory.instance.skill_board.FindSkillSlot(skill_target_ref_id);

                    step = 1;
                    ShowTipGuide(msg_2, target_skill_slot.col);
                }
            }
            else if (step == 1)
            {
                if (UI_Inventory.instance.skill_board.GetSelectedSkillSlot() == target_skill_slot)
                {
                    step = 2;
                    ShowTipGuide(msg_3, UI_Inventory.instance.skill_board.desc.btn_register.col);
                    revision_id = skill_selected.revision;
                }
            }
            else if (step == 2)
            {
                // A revision change that does not select the target skill only refreshes the
                // snapshot below, so the step stays at 2 until the target itself is registered.
                if (revision_id != skill_selected.revision)
                {
                    if (skill_selected.IsSelectedSkillId(skill_target_ref_id))
                    {
                        step = 3;
                        ShowTipGuide(msg_4, UI_Inventory.instance.btn_close.col);
                    }

                    revision_id = skill_selected.revision;

                }
            }
            else if(step == 3)
            {
                if( UI_Inventory.instance.gameObject.activeSelf == false )
                {
                    EndActor();
                }
            }

        }

    }
}
