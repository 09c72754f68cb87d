/*
 * Fills the cinema-intro skill bar from the PC and guardians held by CI_Control. It reuses the
 * base skill-selection panel but hides the exit, speed, auto-select, control-board, friend and
 * challenge widgets. Show reads the PC's active and selected skill sets, then SetupSkills rebuilds
 * the icons: three PC slots with class-specific textures, then each guardian's skills packed into
 * its own icon row. Every icon left visible goes into the icons array in that order, which
 * RearrangeSkillIcons lays out and which, on a cooldown reset, sets each icon's slot_index
 * starting at 1.
 */
using TelteLor.UI;
using GarriNex.Field;

using GarriNex.SandBox;

using UnityEngine;

namespace GarriNex.CinemaIntro
{

public class CI_SelectSkill : UI_SelectSkill
{
    /// <summary>
    /// Set in InitSingleton and cleared in OnDestroy, so it is null while no panel of this type
    /// exists.
    /// </summary>
    public static CI_SelectSkill ci_instance = null;


    // 설정
    public Texture[] warrior_skill_icons;
    /// <summary>
    /// Like warrior_skill_icons, each per-class array is read by PC icon index 0 to 2 in
    /// SetupSkills, so each needs at least three textures.
    /// </summary>
    public Texture[] archer_skill_icons;
    public Texture[] wizard_skill_icons;

    public override void InitSingleton()
    {
        base.InitSingleton();
        ci_instance = this;
        btn_exit.gameObject.SetActive(false);
        btn_speed_x2.gameObject.SetActive(false);
        btn_auto_select.gameObject.SetActive(false);
        ani_controlboard.gameObject.SetActive(false);
        friend_board.gameObject.SetActive(false);
        challenge_board.gameObject.SetActive(false);
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        ci_instance = null;
    }

    public override void Show(bool reset_skill_cooltime)
    {
        // PC data comes from CI_Control, so CI_Control.ci_instance must exist before Show is
        // called.
        cur_pc = CI_Control.ci_instance.GetPC().char_data;
        pc_skills = cur_pc.GetSkillActive();
        pc_skill_selected = cur_pc.GetSkillSelected();

        // Skills are set up before the panel activates and fades in, so the first visible frame
        // already shows the rebuilt icons.
        SetupSkills(reset_skill_cooltime);

        gameObject.SetActive(true);
        this.FadeIn();
    }

    public override void SetupSkills(bool reset_skill_cool_time)
    {
        // A pressed icon is released and its tooltip closed first, so no press state carries over
        // into the rebuilt icon set.
        if (cur_down != null)
        {
            SkillIcon_OnUp(cur_down);
            HideToolTip();
            cur_down = null;
        }

        selected_skill = null;

        int[] default_skills = SkillConst.GetDefaultSkills();
        // Class is used one-based: class 1 reads default_skills[0], class 2 reads
        // default_skills[1].
        int default_skill_id = default_skills[cur_pc.Class - 1];
        long[] arr_skill_selected = pc_skill_selected.GetDeck().ToArray();

        System.Collections.Generic.List<UI_SelectSkill_Icon> actives = new System.Collections.Generic.List<UI_SelectSkill_Icon>();
        // Slot 0 always shows the class default skill, and slots 1 and 2 take the deck entry at
        // the same index. A slot whose skill is not found is hidden and left out of actives.
        for (int i = 0; i < 3; ++i)
        {
            SkillActive data = null;
            if (i == 0)
            {
                data = pc_skills.FindSkill(default_skill_id);
                if (data == null)
                {
                    Debug.LogError("default skill : " + default_skill_id);
                }
            }
            else
            {
                data = pc_skills.FindSkill((int)arr_skill_selected[i]);
            }

            if (data != null)
            {
                pc_icons[i].gameObject.SetActive(true);
                pc_icons[i].SetupForCinema(data);
                actives.Add(pc_icons[i]);
            }
            else
            {
                pc_icons[i].gameObject.SetActive(false);
            }


            // 종류별 스킬 아이콘 세팅
            if (cur_pc.Class == (byte)ClassType.WARRIOR)
            {
                // The texture is chosen by class and slot index, not by the skill found, and is
                // set even on hidden icons. For any other class the icon keeps its current
                // texture.
                pc_icons[i].icon.SetTexture(warrior_skill_icons[i]);
            }
            else if (cur_pc.Class == (byte)ClassType.ARCHER)
            {
                pc_icons[i].icon.SetTexture(archer_skill_icons[i]);
            }
            else if (cur_pc.Class == (byte)ClassType.SORCERESS)
            {
                pc_icons[i].icon.SetTexture(wizard_skill_icons[i]);
            }
        }

        //----------------------------------------------------------

        FieldGuardian[] fgs = CI_Control.ci_instance.ci_guardians;
        // Runs over as many guardians as both the intro's guardian list and g_infos allow. For any
        // index above 2, the switch leaves arr_icons on g1_icons.
        for (int gi = 0; gi < fgs.Length && gi < g_infos.Length; ++gi)
        {
            UI_SelectSkill_Icon[] arr_icons = g1_icons;
            Guardian cur_guardian_data = fgs[gi].GetGuardianInfo();
            switch (gi)
            {
                case 0:
                    arr_icons = g1_icons;
                    break;
                case 1:
                    arr_icons = g2_icons;
                    break;
                case 2:
                    arr_icons = g3_icons;
                    break;
            }

            // All icons are turned on here and then hidden slot by slot below, so the hidden count
            // reflects only this pass.
            g_infos[gi].gameObject.SetActive(true);
            foreach (UI_SelectSkill_Icon icon in arr_icons)
                icon.gameObject.SetActive(true);

            g_infos[gi].SetupForCinema(cur_guardian_data);
            // Guardian portraits start at index 3 of ci_icon_guardian: guardian 0 uses entry 3 and
            // guardian 1 uses entry 4.
            g_infos[gi].icon.SetTexture(CI_Control.ci_instance.ci_icon_guardian[gi+3]);

            int slot_index = 0;
            // Skill slot 1 is read only for the first guardian; the others start at slot 2. Found
            // skills are packed to the front, so a guardian with skills in slots 2 and 3 fills
            // icons 0 and 1.
            for (int skill_slot = 1; skill_slot <= 3; ++skill_slot)
            {
                if (skill_slot == 1 && gi != 0)
                    continue;

                SkillActive skill_data = cur_guardian_data.GetSkill(skill_slot);
                if (skill_data == null)
                {
                    // A missing skill hides the icon at the current packed position without
                    // advancing slot_index, so the next found skill reuses that icon.
                    arr_icons[slot_index].gameObject.SetActive(false);
                    continue;
                }
                else
                {
                    arr_icons[slot_index].gameObject.SetActive(true);
                    arr_icons[slot_index].SetupForCinema(cur_guardian_data, skill_data);
                    actives.Add(arr_icons[slot_index]);
                    ++slot_index;
                }
            }
            for (int sub_index = slot_index; sub_index < arr_icons.Length; ++sub_index)
            {
                arr_icons[sub_index].gameObject.SetActive(false);
            }

            // Counts hidden icons in this guardian's row; for a three-icon row holding two skills
            // the count is 1.
            g_icon_hidden_counts[gi] = 0;
            for (int k = 0; k < arr_icons.Length; ++k)
            {
                if (arr_icons[k].gameObject.activeSelf == false)
                {
                    g_icon_hidden_counts[gi]++;
                }
            }
        }

        // Order: PC slots first, then each guardian in turn, each in skill-slot order.
        icons = actives.ToArray();

        RearrangeSkillIcons();

        if (reset_skill_cool_time == true)
        {
            // slot_index numbers icons from 1 in array order. Only icons with a PC skill that are
            // not friend icons get ResetCoolTime(true).
            int slot_index = 1;
            foreach (UI_SelectSkill_Icon icon in icons)
            {
                icon.slot_index = slot_index;
                slot_index++;

                if (icon.pc_skill != null && icon.is_friend == false)
                {
                    icon.pc_skill.ResetCoolTime(true);
                }
            }
        }
    }


}


} // namespace GarriNex.CinemaIntro
