/*
 * Describes a guardian: header stats, up to three skill slots with press-and-hold tooltips, and
 * the action buttons for the current show type. Setup fills the header through GuardianCommonInfo
 * and the skill row through GuardianSkills, then sets button states from the guardian's grade,
 * level and the "guardian_evolve" patch flag. When that patch is applied, the skill row also shows
 * locked skills that later evolution grades unlock. Update polls touches each frame: touching the
 * shield collider opens the guardian help, and touching a skill slot opens its tooltip. Any
 * touch-up closes both. RefreshDesc clears the free-text description, so the board keeps its
 * original size.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using TelteLor;
using TelteLor.Scene;
using TelteLor.UI;
using GarriNex.SandBox;

namespace GarriNex.MainUI
{
	public class UI_Guardian_Desc_Guardian : UI_Guardian_DescBase
	{
        /// <summary>
        /// Header widgets for one guardian: cost, level with experience gauge, enchant level, type
        /// and grade stars.
        /// </summary>
        [System.Serializable]
        public class GuardianCommonInfo
        {
            public TextLabel txt_val_cost;
            public TextLabel txt_level;
            public TextLabel txt_enchant;
            public SpriteGauge exp_gauge;
            public TextLabel txt_type;
            public MeshSprite ms_type;

            public MeshSprite ms_star;

            public void Setup(Guardian g)
            {
                txt_val_cost.SetText(g.GetCost().ToString());
                // At max level the gauge is pinned full and the max-level string is used;
                // otherwise the gauge shows the experience ratio and the text shows level over max
                // level.
                if (g.MaxLevel == g.Level)
                {
                    exp_gauge.SetGauge(1f);
                    txt_level.SetText(MultiLangTable.GetString("GUARDIAN_DESC_ICON_LEVEL_MAX_V2", g.Level));
                }
                else
                {
                    exp_gauge.SetGauge(g.GetExpRatio());
                    txt_level.SetText(MultiLangTable.GetString("GUARDIAN_DESC_LEVEL", g.Level, g.MaxLevel));
                }
                // The enchant label is hidden at enchant level 0. Level 3, for example, shows
                // "+3".
                if (g.EnchantedLevel != 0)
                {
                    txt_enchant.gameObject.SetActive(true);
                    txt_enchant.SetText(string.Format("+{0}", g.EnchantedLevel));
                }
                else
                {
                    txt_enchant.gameObject.SetActive(false);
                }

                // With the evolve patch the label shows the class type, and class type 0 hides the
                // type icon. Without it, the older guardian type name and frame are used.
                if (VersionConfig.IsPatchApplied("guardian_evolve"))
                {
                    txt_type.SetText(Guardian.GetGuardianClassTypeName(g.GetGuardianClassType()));
                    if (g.GetGuardianClassType() == 0)
                    {
                        ms_type.gameObject.SetActive(false);
                    }
                    else
                    {
                        ms_type.gameObject.SetActive(true);
                        ms_type.SetTexture(Guardian.GetGuardianClassTypeFrame(g.GetGuardianClassType()), AssetType.etc);
                    }
                }
                else
                {
                    txt_type.SetText(Guardian.GetGuardianTypeName(g.GetGuardianType()));
                    ms_type.SetTexture(Guardian.GetGuardianTypeFrame(g.GetGuardianType()), AssetType.etc);
                }
                // Star count equals grade; a grade-4 guardian shows four stars.
                ms_star.SetRepeatCount(g.GetGrade());
            }
        }

        /// <summary>
        /// Skill slot row and its tooltip. Slot i-1 holds skill i, and the row root is moved to a
        /// preset position chosen by how many slots are visible.
        /// </summary>
        [System.Serializable]
        public class GuardianSkills
        {
            /// <summary>
            /// Indexed by visible slot count minus one, so at least as many entries as skills shown
            /// are needed.
            /// </summary>
            public Vector3[] skill_poses;
            public Vector3 select_offset;

            public MeshSprite ms_leader_Skill;
            public MeshSprite ms_selected;

            public Transform root_skill_slot;

            public UI_Equip_Guardian_Skill[] skill_slots;

            public Transform root_tooltip;
            public TextLabel txt_skill_name;
            public TextLabel txt_skill_cool;
            public TextLabel txt_skill_desc;



            /// <summary>
            /// Skill IDs for slots 1 to 3 taken from the evolution-group record of one grade.
            /// </summary>
            public class EvolveSkill
            {
                public int grade;
                public int[] skill_ref = new int[3];
            }
            /// <summary>
            /// Keyed by grade and rebuilt by BuildEvolvSkill for each guardian shown.
            /// </summary>
            private Dictionary<int/* grade */, EvolveSkill> evolvable_akills = new Dictionary<int, EvolveSkill>();

            /// <summary>
            /// Linear search by collider; returns null when the touched collider belongs to no
            /// slot.
            /// </summary>
            public UI_Equip_Guardian_Skill FindSlot(Collider col)
            {
                foreach(var slot in skill_slots)
                {
                    if(slot.col == col)
                    {
                        return slot;
                    }
                }
                return null;
            }
            
            /// <summary>
            /// Builds the tooltip for a slot with one of three texts: the owned skill, with a note
            /// when it can still improve; a locked skill, with a red note giving the evolution
            /// grade it needs; or nothing, which hides the tooltip.
            /// </summary>
            public void SetupSkillTooltip(UI_Equip_Guardian_Skill skillslot)
            {
                SkillActive skill = skillslot.GetSkillActive();
                SkillActive next = skillslot.GetNextSkillActive();

                // 우선 선택되었다는 표시부터 해준다.
                ms_selected.transform.parent = skillslot.transform;
                // Parenting the marker to the slot and applying select_offset keeps it on
                // whichever slot was touched.
                ms_selected.transform.localPosition = select_offset;

                if (skill != null)
                {
                    txt_skill_name.SetText(skill.GetName());
                    if (skill.IsPassive())
                    {
                        txt_skill_cool.SetText(MultiLangTable.GetString("INVENTORY_ITEM_INFO_SKILL_PASSIVE"));
                    }
                    else
                    {
                        txt_skill_cool.SetText(MultiLangTable.GetString("INVENTORY_ITEM_INFO_COOLTURN", skill.GetCoolTimeTurn().ToString()));
                    }
                    
                    // 설명의 길이를 늘린다.
                    var lines = skill.GetSkillSelectDesc();
                    // An owned skill with a next version gets a green line naming the grade at
                    // which it upgrades.
                    if( next != null)
                    {
                        string string_grade = string.Format("\n{0}", MultiLangTable.GetString("CAN_UPGRADE_SKILL_IN_GRADE", skillslot.GetNextOpenGrade()));
                        lines = TextLabel.AddTail(lines, string_grade, new Color(76f / 255f, 161f / 255f, 0));
                    }

                    txt_skill_desc.SetTextBlocks(lines);
                }
                else if(next != null)
                {
                    txt_skill_name.SetText(next.GetName());
                    if (next.IsPassive())
                    {
                        txt_skill_cool.SetText(MultiLangTable.GetString("INVENTORY_ITEM_INFO_SKILL_PASSIVE"));
                    }
                    else
                    {
                        txt_skill_cool.SetText(MultiLangTable.GetString("INVENTORY_ITEM_INFO_COOLTURN", next.GetCoolTimeTurn().ToString()));
                    }
                    
                    // A locked slot has no owned skill, so its text is built from the next skill's
                    // ID, highlights and parameters, with ^E and ^F passed as the highlight marks.
                    var lines = RefGameText.GetDesc_TextBlock(next.GetSkillID(), next.GetDefaultDescHightLightings(), "^E", "^F", (object[])next.GetDescParamList());
                    string string_grade = string.Format("\n{0}", MultiLangTable.GetString("NEED_EVOLUTION_SKILL", skillslot.GetNextOpenGrade()));
                    lines = TextLabel.AddTail(lines, string_grade, Color.red);
                    txt_skill_desc.SetTextBlocks(lines);
                }
                else
                {
                    // 둘다 null 일때는 표시해줄 필요가 없다. 이런 일 없겠지만.
                    root_tooltip.gameObject.SetActive(false);
                    ms_selected.gameObject.SetActive(false);
                }
            }
            
            /// <summary>
            /// The evolve path runs only when the patch is applied and the guardian's record usage
            /// is not SELLING; otherwise only owned skills are shown.
            /// </summary>
            public void Setup(Guardian g)
            {
                RefGuardian.RefGuardian_Record rec = RefGuardian.GetGuardian(g.RefId);

                if (VersionConfig.IsPatchApplied("guardian_evolve") && rec.usage_type != Guardian.USE_TYPE.SELLING)
                {
                    InitSkillWithEvolve(g);
                }
                else
                {
                    InitSkillOnly(g);
                }
            }

            /// <summary>
            /// slotid is 1-based and selects skill_ref[slotid-1]. Entries are scanned in
            /// enumeration order, and the first whose ID for that slot differs from cur_skillid
            /// wins; it is returned at skill level 1 with its grade. Example: current ID 1001 and a
            /// grade-7 entry with 1002 gives 1002 at grade 7. An entry whose ID equals 1001 is
            /// skipped. With no match the outputs are null and 0.
            /// </summary>
            private bool GetGuardianNext(Guardian g, int slotid, long cur_skillid, out SkillActive next_skill, out int grade)
            {
                foreach (var skill in evolvable_akills.Values)
                {
                    if (skill.skill_ref[slotid - 1] != cur_skillid)
                    {
                        grade = skill.grade;
                        next_skill = new SkillActive(g);
                        next_skill.Init(skill.skill_ref[slotid - 1], 1);
                        return true;
                    }
                }

                next_skill = null;
                grade = 0;
                return false;
            }
            
            /// <summary>
            /// Walks grades upward from the guardian's grade plus one until the evolution-group
            /// lookup returns null. A grade-4 guardian with records for grades 5 and 6 gets two
            /// entries and stops at 7.
            /// </summary>
            public void BuildEvolvSkill(Guardian g)
            {
                // Clearing first keeps Add from meeting an existing key when the same component
                // shows another guardian.
                evolvable_akills.Clear();

                int loop_grade = g.GetGrade() + 1;
                while (true)
                {
                    var rec = RefGuardian.GetInstance().GetGuardianByEvolutionGroup(g.GetEvolutionGroupID(), loop_grade);
                    if (rec == null)
                    {
                        break;
                    } 

                    EvolveSkill es_item = new EvolveSkill();
                    es_item.grade = loop_grade;
                    es_item.skill_ref[0] = (int)rec.skill_id1;
                    es_item.skill_ref[1] = (int)rec.skill_id2;
                    es_item.skill_ref[2] = (int)rec.skill_id3;

                    evolvable_akills.Add(loop_grade, es_item);

                    ++loop_grade;
                }
            }

            /// <summary>
            /// Keeps skill i in slot i-1 so an empty position can still show the skill that
            /// evolution unlocks there. A slot shows when it has an owned skill, a next skill, or
            /// both.
            /// </summary>
            public void InitSkillWithEvolve(Guardian g)
            {
                BuildEvolvSkill(g);                

                int grade;
                int skill_count = 0;
                for (int i = 1; i < 4; ++i)
                {
                    SkillActive next_skill = null;
                    SkillActive skill = g.GetSkill(i);
                    long cur_skill_id = 0;
                    bool is_view = false;

                    // 보이는 방법은 두가지 이다.
                    // 스킬이 존재하거나
                    if (skill != null)
                    {
                        cur_skill_id = skill.GetSkillID();
                        skill_slots[i - 1].Setup(skill);
                        // Clears next-skill data left from a previous guardian before the
                        // evolution table is checked.
                        skill_slots[i - 1].SetupNext(null, 0);
                        is_view = true;
                    }
                    else
                    {
                        skill_slots[i - 1].MakeEmpty();
                    }

                    // 강화 테이블에 다음 스킬이 있을때
                    if(GetGuardianNext(g, i, cur_skill_id, out next_skill, out grade))
                    {
                        skill_slots[i - 1].SetupNext(next_skill, grade);
                        is_view = true;
                    }

                    // A slot with neither an owned nor a next skill is hidden but still keeps its
                    // position, since slots are not packed here.
                    skill_slots[i - 1].gameObject.SetActive(is_view);
                    if (is_view)
                    { skill_count++; }

                    // leader
                    if (i == 1)
                    {
                        // The leader marker belongs to skill 1 and follows that slot's visibility.
                        ms_leader_Skill.gameObject.SetActive(is_view);
                    }
                }

                // Uses the layout position for the visible count; with no visible slot, layout 0.
                root_skill_slot.localPosition = skill_poses[skill_count == 0 ? 0 : skill_count - 1];

                // Hides the slots past the three skill slots; slots 0 to 2 were set above.
                for (int k = 3; k < skill_slots.Length; ++k)
                {
                    skill_slots[k].gameObject.SetActive(false);
                }
            }

            /// <summary>
            /// Packs owned skills into consecutive slots. Skills 1 and 3, for example, fill slots 0
            /// and 1, and the row uses skill_poses[1].
            /// </summary>
            public void InitSkillOnly(Guardian g)
            {
                int idx = 1;
                int count = 0;
                for (; idx < 4; ++idx)
                {
                    SkillActive skill = g.GetSkill(idx);
                    if (skill != null)
                    {
                        skill_slots[count].gameObject.SetActive(true);
                        skill_slots[count].Setup(skill);
                        skill_slots[count].SetupNext(null, 0);

                        if (idx == 1)
                        {
                            // The leader marker is turned on only when skill 1 exists; this method
                            // never turns it off in that case.
                            ms_leader_Skill.gameObject.SetActive(true);
                        }
                        count += 1;
                    }
                }

                // With no skills, one empty slot with no icon is shown at the one-slot position,
                // so the row never appears blank.
                if (count != 0)
                {
                    root_skill_slot.localPosition = skill_poses[count - 1];
                    for (; count < skill_slots.Length; ++count)
                    {
                        skill_slots[count].gameObject.SetActive(false);
                    }
                }
                else
                {
                    // 길드원이 가진 스킬이 하나도 없다. 그렇다면?
                    skill_slots[0].gameObject.SetActive(true);
                    skill_slots[0].MakeEmpty();
                    skill_slots[0].skill_icon.SetTexture((Texture)null);
                    ms_leader_Skill.gameObject.SetActive(false);

                    count = 1;
                    
                    root_skill_slot.localPosition = skill_poses[count - 1];
                    for (; count < skill_slots.Length; ++count)
                    {
                        skill_slots[count].gameObject.SetActive(false);
                    }
                }
            }
            
            /// <summary>
            /// Returns the first slot with no owned skill but a next skill, or null. Only the
            /// evolve path fills next skills with a value.
            /// </summary>
            public UI_Equip_Guardian_Skill FirstGetLockedSlot()
            {
                foreach (UI_Equip_Guardian_Skill slot in skill_slots)
                {
                    if (slot.GetSkillActive() == null && slot.GetNextSkillActive() != null)
                    {
                        return slot;
                    }
                }

                return null;
            }

        }

        public GuardianCommonInfo common_info;
        public GuardianSkills skill_info;

        // 강화 및 연금만 불가능 하도록 보여줄 루트
        public Transform root_grow_only;
        public UI_GuardianBoxV2.StateButton btn_growth2;
        public UI_GuardianBoxV2.StateButton btn_sell2;
        
        // 강화 등급은 강화만 가능한 녀석들
        public Transform root_grow;
        public UI_GuardianBoxV2.StateButton btn_enchant;
        public UI_GuardianBoxV2.StateButton btn_growth;
        public UI_GuardianBoxV2.StateButton btn_sell;

        public UI_GuardianBoxV2.StateButton btn_select_matrial;

        // 방패 클릭시 길드원 정보 표시
        public Collider guardian_info_col;
        public UI_Guardian_Info_Help guardian_help;

        /// <summary>
        /// In the material menu, only the select-material button is updated. Otherwise, the
        /// enchant, growth and sell buttons are set from the guardian's state.
        /// </summary>
        private void RefreshButtonState()
        {
            if (IsMaterialMenu)
            {
                switch (show_type)
                {
                    // These show types need only a usable slot; growth and evolve also need free
                    // evolution material slots. Other types keep the value set in Setup.
                    case UI_Guardian_BoardV2.ShowType.Enchant:          // 강화
                    case UI_Guardian_BoardV2.ShowType.Fusion:           // 연금
                    case UI_Guardian_BoardV2.ShowType.Transcendence:    // 신성력초월
                    case UI_Guardian_BoardV2.ShowType.Exceed:           // 초월
                    case UI_Guardian_BoardV2.ShowType.Rune_Socket:      // 룬소켓
                        btn_select_matrial.btn_enable = (desc_target_slot.IsUseable);
                        break;

                    case UI_Guardian_BoardV2.ShowType.Growth:           // 성장
                    case UI_Guardian_BoardV2.ShowType.Evolve:           // 진화
                        btn_select_matrial.btn_enable = (desc_target_slot.IsUseable && !(UI_GuardianEvolution.instance.IsMaterialSlotFull));
                        break;

                    default:
                        break;
                }
            }
            else
            {
                // With no guardian in the slot, the buttons keep their previous state.
                Guardian guardian = desc_target_slot.GetGuardian();
                if (guardian == null)
                {
                    return;
                }

                // The main menu shows the full enchant, growth and sell row and hides the
                // grow-only row.
                root_grow_only.gameObject.SetActive(false);
                root_grow.gameObject.SetActive(true);
                
                if (root_grow.gameObject.activeSelf)
                {
                    if (btn_enchant != null)
                    {
                        // Enchant button order: enchant when allowed. Otherwise, with the patch,
                        // it is disabled and labeled by usage type. Without the patch, above grade
                        // 5 it becomes transcendence; grade 5 and below, trade. Example without
                        // the patch: a grade-6 guardian at level 15 gets a yellow, disabled
                        // transcendence button.
                        if (Guardian.CanEnchant(guardian))
                        {
                            btn_enchant.board.SetTexture(UI_GuardianBoxV2.instance.frame_btn_normal);
                            btn_enchant.btn_enable = true;
                            btn_enchant.text = MultiLangTable.GetString("GUARDIAN_ENCHANT_BTN");
                        }
                        // 가드
                        else if (VersionConfig.IsPatchApplied("guardian_evolve"))
                        {
                            btn_enchant.board.SetTexture(UI_GuardianBoxV2.instance.frame_btn_normal);
                            btn_enchant.btn_enable = false;
                            if (guardian.UsageType == RefGuardian.UsageType.Material)
                            {
                                btn_enchant.text = MultiLangTable.GetString("GUARDIAN_ENCHANT_BTN");
                            }
                            else
                            {
                                btn_enchant.text = MultiLangTable.GetString("GUARDIAN_BTN_SKILL_ENCHANT_MAX");
                            }
                        }
                        else
                        {
                            // Below level 20 transcendence shows but stays disabled; from 20 up it
                            // is enabled when CanTranscendence allows, and otherwise the button
                            // shows the max label.
                            if (guardian.GetGrade() > 5)
                            {
                                if (guardian.Level < 20)
                                {
                                    btn_enchant.board.SetTexture(UI_GuardianBoxV2.instance.frame_btn_yellow);
                                    btn_enchant.btn_enable = false;
                                    btn_enchant.text = MultiLangTable.GetString("GUARDIAN_BTN_TRANSCENDENCE");
                                }
                                else if (Guardian.CanTranscendence(guardian))
                                {
                                    btn_enchant.board.SetTexture(UI_GuardianBoxV2.instance.frame_btn_yellow);
                                    btn_enchant.btn_enable = true;
                                    btn_enchant.text = MultiLangTable.GetString("GUARDIAN_BTN_TRANSCENDENCE");
                                }
                                else
                                {
                                    btn_enchant.board.SetTexture(UI_GuardianBoxV2.instance.frame_btn_normal);
                                    btn_enchant.btn_enable = false;
                                    btn_enchant.text = MultiLangTable.GetString("GUARDIAN_BTN_SKILL_ENCHANT_MAX");
                                }
                            }
                            else
                            {
                                btn_enchant.board.SetTexture(UI_GuardianBoxV2.instance.frame_btn_yellow);
                                btn_enchant.text = MultiLangTable.GetString("GUARDIAN_BTN_TRADE");
                                btn_enchant.btn_enable = Guardian.CanFusion(guardian);
                            }
                        }
                    }
                    if (btn_growth != null)
                    {
                        // Garrinex takes priority. Above grade 5 the button turns into exceed.
                        // With the evolve patch, grades 5 and below turn into evolution.
                        if (Guardian.CanGarrinexBy(guardian))
                        {
                            btn_growth.board.SetTexture(UI_GuardianBoxV2.instance.frame_btn_normal);
                            btn_growth.btn_enable = true;
                            btn_growth.text = MultiLangTable.GetString("POPUP_EVOLVE_GROWTH_GUARDIAN");
                        }
                        else if (guardian.GetGrade() > 5)
                        {
                            // At max level, exceed is shown in yellow but disabled; below it,
                            // CanLevelExceed decides.
                            if (Guardian.IsMaxLevel(guardian))
                            {
                                btn_growth.board.SetTexture(UI_GuardianBoxV2.instance.frame_btn_yellow);
                                btn_growth.btn_enable = false;
                                btn_growth.text = MultiLangTable.GetString("GUARDIAN_EXCEED_BTN");
                            }
                            else if (Guardian.CanLevelExceed(guardian))
                            {
                                btn_growth.board.SetTexture(UI_GuardianBoxV2.instance.frame_btn_yellow);
                                btn_growth.btn_enable = true;
                                btn_growth.text = MultiLangTable.GetString("GUARDIAN_EXCEED_BTN");
                            }
                            else
                            {
                                // Material-use guardians keep the exceed label; others show the
                                // level-growth max label.
                                if (guardian.UsageType == RefGuardian.UsageType.Material)
                                {
                                    btn_growth.text = MultiLangTable.GetString("GUARDIAN_EXCEED_BTN");
                                }
                                else
                                {
                                    btn_growth.text = MultiLangTable.GetString("GUARDIAN_BTN_LEVEL_GROWTH_MAX");
                                }
                                btn_growth.board.SetTexture(UI_GuardianBoxV2.instance.frame_btn_normal);
                                btn_growth.btn_enable = false;
                            }
                        }
                        // 가드
                        else if (VersionConfig.IsPatchApplied("guardian_evolve"))
                        {
                            btn_growth.btn_enable = Guardian.CanEvolution(guardian);
                            btn_growth.board.SetTexture(UI_GuardianBoxV2.instance.frame_btn_yellow);
                            btn_growth.text = MultiLangTable.GetString("GUARDIAN_EVOLVE_BTN_EVOLUTION");
                        }
                        else
                        {
                            btn_growth.board.SetTexture(UI_GuardianBoxV2.instance.frame_btn_normal);
                            btn_growth.btn_enable = false;
                            btn_growth.text = MultiLangTable.GetString("GUARDIAN_BTN_LEVEL_GROWTH_MAX");
                        }
                    }
                    if (btn_sell != null)
                    {
                        // Selling is allowed only below LEGEND grade.
                        btn_sell.btn_enable = (guardian.GetGrade() < StaticDataType.Guardian.GuardianGrade.LEGEND);
                    }
                }
                else
                {
                    if (btn_growth2 != null)
                    {
                        if (Guardian.CanGarrinexBy(guardian))
                        {
                            btn_growth2.board.SetTexture(UI_GuardianBoxV2.instance.frame_btn_normal);
                            btn_growth2.btn_enable = true;
                            btn_growth2.text = MultiLangTable.GetString("GUARDIAN_EVOLVE_BTN_GROWTH");
                        }
                        else if (guardian.GetGrade() > 5)
                        {
                            if (Guardian.CanLevelExceed(guardian))
                            {
                                btn_growth2.board.SetTexture(UI_GuardianBoxV2.instance.frame_btn_yellow);
                                btn_growth2.btn_enable = true;
                                btn_growth2.text = MultiLangTable.GetString("GUARDIAN_EXCEED_BTN");
                            }
                            else
                            {
                                btn_growth2.board.SetTexture(UI_GuardianBoxV2.instance.frame_btn_normal);
                                btn_growth2.btn_enable = false;
                                btn_growth2.text = MultiLangTable.GetString("GUARDIAN_BTN_LEVEL_GROWTH_MAX");
                            }
                        }
                        else
                        {
                            btn_growth2.btn_enable = Guardian.CanEvolution(guardian);
                            btn_growth2.board.SetTexture(UI_GuardianBoxV2.instance.frame_btn_yellow);
                            btn_growth2.text = MultiLangTable.GetString("GUARDIAN_EVOLVE_BTN_EVOLUTION");
                        }
                    }

                    if (btn_sell2 != null)
                    {
                        btn_sell2.btn_enable = (guardian.GetGrade() < StaticDataType.Guardian.GuardianGrade.LEGEND);
                    }
                }
            }
        }

		/// <summary>
		/// This override does not call base.Setup: the name comes from the guardian, and
		/// RefreshDesc empties the description text.
		/// </summary>
		public override void Setup()
		{
            Guardian guardian = desc_target_slot.GetGuardian();
            if (guardian != null)
            {
                txt_name.SetText(guardian.GetName());
                common_info.Setup(guardian);
                skill_info.Setup(guardian);

                if (IsMaterialMenu)
                {
                    // RefreshButtonState then overwrites this value for show types it handles and
                    // adds the material-slot check for growth and evolve.
                    btn_select_matrial.btn_enable = desc_target_slot.IsUseable;
                }
                
                RefreshButtonState();
            }
            // 일단 툴팁을 꺼준다.
            skill_info.root_tooltip.gameObject.SetActive(false);
            skill_info.ms_selected.gameObject.SetActive(false);
        }

        /// <summary>
        /// Tooltip and help are press-and-hold. A touch-down opens one, and any touch-up in a later
        /// frame closes both, wherever the finger is.
        /// </summary>
        public override void Update()
        {
            base.Update();

            TouchData touch = InputModule.SingleTouchDown();
            if (touch != null)
            {
                Collider col = InputModule.HitCollider(touch.pos);
                // The shield collider is checked first; any other collider is looked up among the
                // skill slots.
                if(col == guardian_info_col)
                {
                    Guardian g = desc_target_slot.GetGuardian();
                    guardian_help.Show(g);
                }
                else if (col != null)
                {
                    // 해당 슬롯을 검출한다.
                    UI_Equip_Guardian_Skill slot = skill_info.FindSlot(col);
                    if (slot != null)
                    {
                        skill_info.root_tooltip.gameObject.SetActive(true);
                        skill_info.ms_selected.gameObject.SetActive(true);
                        skill_info.SetupSkillTooltip(slot);
                    }
                }
            }

            touch = InputModule.SingleTouchUp();
            if (touch != null)
            {
                if (skill_info.root_tooltip.gameObject.activeSelf)
                {
                    skill_info.root_tooltip.gameObject.SetActive(false);
                    skill_info.ms_selected.gameObject.SetActive(false);
                }
                if(guardian_help.gameObject.activeSelf)
                {
                    guardian_help.Hide();
                }
            }
        }

        /// <summary>
        /// Zero extra lines returns the board to its Awake size and scroll_height to
        /// org_scroll_height. Setup(item, showtype) resizes once more right after this.
        /// </summary>
        public override void RefreshDesc()
        {
            // 아무것도 넣지 않는다.
            txt_desc.SetText(string.Empty);
            additional_line_count = 0;
            // 사이즈 조절
            RefreshBoardSize();
        }
    }
}
