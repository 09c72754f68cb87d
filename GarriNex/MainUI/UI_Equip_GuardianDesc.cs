/*
 * Shows one guardian's details in a popup and drives the actions offered for it. Setup stores the
 * guardian, fills the skill and rune icons, calls RefreshInfo for the labels, stars, stats and exp
 * gauge, and picks the action button. RefreshInfo and RefreshSkillTooltip read that stored
 * guardian, so Setup must run first. Each Update, ProcessInput turns touches on icon colliders
 * into a tooltip built from the icon's skill or rune item. Button handlers, bound by name in
 * Start, hand off to the equip, guardian box, PvP or fusion screens, and disarming saves the
 * guardian deck before refreshing the open screen.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TelteLor;
using TelteLor.UI;
using TelteLor.MiniJSON;

using TelteLor.Scene;
using GarriNex.SandBox;
using GarriNex.Popup;

namespace GarriNex.MainUI
{
    /// <summary>
    /// Popup panel for a single guardian. Its state is the stored guardian plus the two icon
    /// references that track the current touch and the icon whose tooltip is open.
    /// </summary>
    public class UI_Equip_GuardianDesc : PopupPanel
    {
        /// <summary>
        /// Setup sizes this board from base_sizes: index 0 is used when root_rune is assigned,
        /// index 1 when it is not.
        /// </summary>
        public FrameBoard base_board;
        public Vector2[] base_sizes;

        /// <summary>
        /// root_icon_pos is indexed by the number of visible skills minus one. With two skills, for
        /// example, entry 1 is used, so up to three entries can be read.
        /// </summary>
        public GameObject root_icon;
        public Vector3[] root_icon_pos;

        /// <summary>
        /// root_rune_pos is indexed by GetMaxEquipSlot() minus one, so it needs an entry for every
        /// slot count a guardian can have, starting at one.
        /// </summary>
        public GameObject root_rune;
        public Vector3[] root_rune_pos;

        /// <summary>
        /// The arrow is re-parented under whichever icon is pressed and placed at pos_arrow in that
        /// icon's local space.
        /// </summary>
        public GameObject select_arrow;
        public Vector3 pos_arrow = new Vector3();

        /// <summary>
        /// skill_icons must have at least as many entries as the guardian has skills, up to three.
        /// rune_icons must cover the largest slot count; any entries beyond a guardian's slots are
        /// hidden.
        /// </summary>
        public UI_Equip_Guardian_Skill[] skill_icons;
        public UI_Equip_Guardian_Skill[] rune_icons;

        public TextLabel skill_name;
        public TextLabel cool_turn;

        public TextLabel skill_desc;

        public TextLabel guardian_name;
        public TextLabel guardian_level;
        public TextLabel guardian_enchant;
        public TextLabel guardian_type;

        public TextLabel cost;

        public TextLabel val_force;
        public TextLabel val_shield;

        public TextLabel val_force_add;
        public TextLabel val_shield_add;

        public MeshSprite ms_guardian_type;

        public MeshSpriteArray guardian_star;
        public MeshSprite guardian_single_star;

        public SpriteGauge exp_gauge;

        public ButtonControl btn_disarmed;
        public ButtonControl btn_enchant;
        public ButtonControl btn_extra_action;

        public ButtonControl btn_close;

        public FrameBoard frame_btn_extra_action;
        public TextLabel txt_btn_extra_action;

        /// <summary>
        /// tooltip_pos is indexed by the pressed icon's row_index. When the array is empty, the
        /// tooltip keeps its current position.
        /// </summary>
        public GameObject root_tooltip;
        public Vector3[] tooltip_pos;

        public Texture tex_lock_rune;
        public Texture tex_empty_rune;

        /// <summary>
        /// Set only by Setup. RefreshInfo, RefreshSkillTooltip and the button handlers all read it.
        /// </summary>
        private Guardian guardian;

        /// <summary>
        /// cur_icon is the icon whose tooltip is shown. down_icon is the icon hit on touch down,
        /// held until the matching touch up.
        /// </summary>
        private UI_Equip_Guardian_Skill cur_icon;
        private UI_Equip_Guardian_Skill down_icon;

        /// <summary>
        /// Handlers are bound by method name, so renaming OnBtnDisArmed, OnBtnEnchant,
        /// OnBtnExtraAction or OnBtnClose requires changing these strings as well.
        /// </summary>
        public override void Start()
        {
            if (btn_disarmed != null)
            {
                btn_disarmed.SetCallback(gameObject, "OnBtnDisArmed");
            }

            if (btn_enchant != null)
            {
                btn_enchant.SetCallback(gameObject, "OnBtnEnchant");
            }

            if (btn_extra_action != null)
            {
                btn_extra_action.SetCallback(gameObject, "OnBtnExtraAction");
            }

            if (btn_close != null)
            {
                btn_close.SetCallback(gameObject, "OnBtnClose");
            }
        }

        /// <summary>
        /// Raises the input layer and moves this panel's controls onto the new top layer, so input
        /// goes to the popup. OnBtnClose lowers it again, so the two calls must stay paired.
        /// </summary>
        public void Show()
        {
            if (!gameObject.activeSelf)
                gameObject.SetActive(true);
            
            InputModule.LayerUp();
            BaseControl.SetInputLayer(transform, InputModule.layer);
        }

        /// <summary>
        /// Lowers the input layer that Show raised, after hiding the panel.
        /// </summary>
        public void OnBtnClose(ButtonControl b)
        {
            gameObject.SetActive(false);
            InputModule.LayerDown();
        }

        public override void Update()
        {
            base.Update();

            ProcessInput();
        }

        /// <summary>
        /// Works in one of two modes chosen by the "renewal_guardian_ui" patch flag. With it, the
        /// tooltip shows while an icon is held and hides on release. Without it, a tap, meaning
        /// down and up on the same icon collider, toggles the tooltip.
        /// </summary>
        private void ProcessInput()
        {
            // Both touch down and touch up are checked in the same frame, so a very short tap can
            // be handled within a single Update.
            TouchData data = InputModule.SingleTouchDown();

            if(data != null)
            {
                Collider col = InputModule.HitCollider(data.pos);

                if(col != null)
                {
                    // down_icon becomes null when the touch hits a collider that belongs to no
                    // skill or rune icon.
                    down_icon = FindIcon(col);

                    if (down_icon != null)
                    {
                        if (VersionConfig.IsPatchApplied("renewal_guardian_ui"))
                        {
                            cur_icon = down_icon;
                            RefreshSkillTooltip();
                        }
                    }
                }
            }

            data = InputModule.SingleTouchUp();

            if (data != null)
            {
                // cur_icon is cleared on every release. Only the tap path below sets it again.
                cur_icon = null;
                Collider col = InputModule.HitCollider(data.pos);

                // Only releases whose press began on an icon affect the tooltip. Other releases
                // leave it as it is.
                if (down_icon != null)
                {
                    if (VersionConfig.IsPatchApplied("renewal_guardian_ui"))
                    {
                        root_tooltip.SetActive(false);
                        select_arrow.gameObject.SetActive(false);
                    }
                    else if (col != null && down_icon.col == col)
                    {
                        cur_icon = down_icon;

                        // When a tooltip is already open, tapping any icon closes it rather than
                        // switching to that icon. A second tap then opens the tooltip for the
                        // tapped icon.
                        if(root_tooltip.activeSelf)
                        {
                            root_tooltip.SetActive(false);
                            select_arrow.gameObject.SetActive(false);
                        }
                        else
                        {
                            RefreshSkillTooltip();
                        }
                    }
                
                    // Cleared so that a later release without a new press on an icon does nothing.
                    down_icon = null;
                }
            }
        }

        /// <summary>
        /// Searches skill icons before rune icons, skips null entries, and returns the first icon
        /// whose collider matches. It returns null when nothing matches.
        /// </summary>
        private UI_Equip_Guardian_Skill FindIcon(Collider col)
        {
            for (int i = 0; i < skill_icons.Length; ++i)
            {
                if (skill_icons[i] != null && skill_icons[i].col == col)
                    return skill_icons[i];
            }

            for (int i = 0; i < rune_icons.Length; ++i)
            {
                if (rune_icons[i] != null && rune_icons[i].col == col)
                    return rune_icons[i];
            }

            return null;
        }

        /// <summary>
        /// Fills the popup in a fixed order: skill icons, rune icons, labels via RefreshInfo,
        /// tooltip reset, then the choice of action button.
        /// </summary>
        public void Setup(Guardian g)
        {
            gameObject.SetActive(true);

            guardian = g;

            // All skill icons are hidden first, so icons left over from a guardian with more
            // skills do not stay visible.
            for(int i = 0; i < skill_icons.Length; ++i)
            {
                skill_icons[i].gameObject.SetActive(false);
            }

            int skill_count = 0;

            // Skill indices 1 to 3 are queried, and missing skills are skipped, so the visible
            // ones pack to the front. For example, skills at 1 and 3 fill icons 0 and 1,
            // skill_count becomes 2, and root_icon moves to root_icon_pos[1].
            for (int i = 0; i < 3; ++i)
            {
                SkillActive sa = guardian.GetSkill(i + 1);

                if(sa != null)
                {
                    skill_icons[skill_count].gameObject.SetActive(true);
                    skill_icons[skill_count].Setup(sa);

                    ++skill_count;
                }
            }

            // With no skills at all, root_icon keeps whatever position it already had.
            if(skill_count != 0)
            {
                root_icon.transform.localPosition = root_icon_pos[skill_count - 1];
            }

            if (root_rune != null)
            {
                for (int j = 0; j < rune_icons.Length; ++j)
                {
                    rune_icons[j].gameObject.SetActive(false);
                }

                base_board.SetSize(base_sizes[0]);

                // Slot indices passed to the guardian are 1-based, while rune_icons is 0-based.
                // With max_slot 3, icons 0 to 2 show slots 1 to 3, and the second loop hides icon
                // 3 onward.
                int max_slot = guardian.GetMaxEquipSlot();

                root_rune.transform.localPosition = root_rune_pos[max_slot - 1];

                // Declared outside the loop so that the hiding loop below continues from max_slot.
                short i = 0;

                for(; i < max_slot; ++i)
                {
                    short slot_index = (short)(i + 1);

                    rune_icons[i].gameObject.SetActive(true);

                    // Locked and empty slots call MakeEmpty and differ only in texture. Because
                    // they hold neither a skill nor an item, touching them closes the tooltip in
                    // RefreshSkillTooltip.
                    if(guardian.IsLockEquipItemSlot(slot_index))
                    {
                        rune_icons[i].MakeEmpty();
                        rune_icons[i].skill_icon.SetTexture(tex_lock_rune);
                    }
                    else
                    {
                        GameItem item = guardian.GetEquipedItem(slot_index);

                        if(item != null)
                        {
                            rune_icons[i].Setup(item);
                        }
                        else
                        {
                            rune_icons[i].MakeEmpty();
                            rune_icons[i].skill_icon.SetTexture(tex_empty_rune);
                        }
                    }
                }

                for(; i < rune_icons.Length; ++i)
                {
                    rune_icons[i].gameObject.SetActive(false);
                }
            }
            else
            {
                if (root_rune != null)
                    root_rune.gameObject.SetActive(false);

                base_board.SetSize(base_sizes[1]);
            }

            // Cleared because the icon that was showing a tooltip may now hold different content.
            cur_icon = null;

            RefreshInfo();

            root_tooltip.SetActive(false);
            select_arrow.gameObject.SetActive(false);
            

            // Both buttons start hidden, and each branch turns on the one that applies. The
            // buttons are only managed when both are assigned.
            if (btn_enchant != null && btn_extra_action != null)
            {
                btn_enchant.gameObject.SetActive(false);
                btn_extra_action.gameObject.SetActive(false);

                // For LEGEND grade, the extra-action button is shown disabled, in grayscale, with
                // the max label only when no level-exceed record exists for the max level and the
                // guardian is at max level and max enchant. Any other LEGEND state shows the
                // enchant button instead.
                if (g.GetGrade() == StaticDataType.Guardian.GuardianGrade.LEGEND)
                {
                    RefGuardianLevelExceed.RefGuardianLevelExceed_Record level_exceed_record = RefGuardianLevelExceed.GetInstance().GetLevelExceedInfo(g.GetGrade(), g.MaxLevel, g.GetGuardianType());

                    if ((level_exceed_record == null) && (g.Level == g.MaxLevel) && (g.EnchantedLevel == g.MaxEnchantableLevel))
                    {
                        btn_extra_action.gameObject.SetActive(true);
                        btn_extra_action.btn_enable = false;

                        frame_btn_extra_action.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
                        txt_btn_extra_action.SetText(MultiLangTable.GetString("GUARDIAN_BTN_SKILL_ENCHANT_MAX"));
                    }
                    else
                    {
                        btn_enchant.gameObject.SetActive(true);
                    }
                }
                else if ((g.GetGrade() == StaticDataType.Guardian.GuardianGrade.LEGEND) && (g.Level == g.MaxLevel) && (g.EnchantedLevel >= 5))
                {
                    btn_enchant.gameObject.SetActive(false);
                    btn_extra_action.gameObject.SetActive(true);

                    if (g.EnchantedLevel == 8)
                    {
                        btn_extra_action.btn_enable = false;

                        frame_btn_extra_action.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
                        txt_btn_extra_action.SetText(MultiLangTable.GetString("GUARDIAN_BTN_SKILL_ENCHANT_MAX"));
                    }
                    else
                    {
                        btn_extra_action.btn_enable = true;

                        frame_btn_extra_action.SetShader(Shader.Find("DSCommon/UI/Basic"));
                        txt_btn_extra_action.SetText(MultiLangTable.GetString("GUARDIAN_BTN_EXTRA_ACTION"));
                    }
                }
                else if ((g.Level == g.MaxLevel) && (g.EnchantedLevel == g.MaxEnchantableLevel))
                {
                    // A non-LEGEND guardian at max level and max enchant gets an enabled
                    // extra-action button with the trade label. OnBtnExtraAction then opens the
                    // equip-guardian popup for grades below LEGEND.
                    btn_extra_action.gameObject.SetActive(true);
                    btn_extra_action.btn_enable = true;

                    frame_btn_extra_action.SetShader(Shader.Find("DSCommon/UI/Basic"));
                    txt_btn_extra_action.SetText(MultiLangTable.GetString("GUARDIAN_BTN_TRADE"));
                }
                else
                {
                    // In every other case, the enchant button is offered.
                    btn_enchant.gameObject.SetActive(true);
                    btn_extra_action.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Rewrites the labels, stars, type, stats and exp gauge from the stored guardian and
        /// closes any open tooltip. It does not touch the icons or buttons.
        /// </summary>
        public void RefreshInfo()
        {
            root_tooltip.SetActive(false);
            select_arrow.gameObject.SetActive(false);

            guardian_name.SetText(guardian.GetName());

            // At max level, the label takes only the max value. Below it, the label takes the
            // current level and the max level as two arguments.
            if (guardian.Level == guardian.MaxLevel)
            {
                guardian_level.SetText(MultiLangTable.GetString("GUARDIAN_DESC_ICON_LEVEL_MAX_V2", guardian.MaxLevel.ToString()));
            }
            else
            {
                guardian_level.SetText(MultiLangTable.GetString("GUARDIAN_DESC_LEVEL", guardian.Level.ToString(), guardian.MaxLevel.ToString()));
            }

            // The enchant label is hidden while the enchant level is 0.
            if (guardian.EnchantedLevel > 0)
            {
                guardian_enchant.gameObject.SetActive(true);
                guardian_enchant.SetText(string.Format("+ {0}", guardian.EnchantedLevel));
            }
            else
            {
                guardian_enchant.gameObject.SetActive(false);
            }
            

            // When the single-star sprite is assigned, it is repeated once per grade step and the
            // star array is not used.
            if(guardian_single_star != null)
            {
                guardian_single_star.SetRepeatCount(guardian.GetGrade());
            }
            else
            {
                guardian_star.Setup(guardian.GetGrade());
            }

            // The "guardian_evolve" patch flag switches both the type text and the frame from the
            // guardian type to the guardian class type.
            if (VersionConfig.IsPatchApplied("guardian_evolve"))
            {
                guardian_type.SetText(Guardian.GetGuardianClassTypeName(guardian.GetGuardianClassType()));
                ms_guardian_type.SetTexture(Guardian.GetGuardianClassTypeFrame(guardian.GetGuardianClassType()), AssetType.etc);
            }
            else
            {
                guardian_type.SetText(Guardian.GetGuardianTypeName(guardian.GetGuardianType()));
                ms_guardian_type.SetTexture(Guardian.GetGuardianTypeFrame(guardian.GetGuardianType()), AssetType.etc);
            }

            // When the add label exists, the base value and the enchant bonus are shown
            // separately, and the bonus is hidden when it is not above 0. Otherwise
            // GetGuardianAttack alone goes into val_force.
            if (val_force_add != null)
            {
                // "N0" prints no decimals, with group separators from the current culture; in an
                // English culture, 12345 becomes "12,345".
                val_force.SetText(guardian.GetGuardianBaseAttack().ToString("N0"));

                if (guardian.GetGuardianEnchantedAttack() > 0)
                {
                    val_force_add.SetText(string.Format("+{0}", guardian.GetGuardianEnchantedAttack().ToString("N0")));
                    val_force_add.gameObject.SetActive(true);
                }
                else
                {
                    val_force_add.gameObject.SetActive(false);
                }
            }
            else
            {
                val_force.SetText(guardian.GetGuardianAttack().ToString("N0"));
            }

            // Shield follows the same split as attack: base plus a separate bonus when the add
            // label exists, otherwise the single shield value.
            if (val_shield_add != null)
            {
                val_shield.SetText(guardian.GetGuardianBaseShield().ToString("N0"));

                if (guardian.GetGuardianEnchantedShield() > 0)
                {
                    val_shield_add.SetText(string.Format("+{0}", guardian.GetGuardianEnchantedShield().ToString("N0")));
                    val_shield_add.gameObject.SetActive(true);
                }
                else
                {
                    val_shield_add.gameObject.SetActive(false);
                }
            }
            else
            {
                val_shield.SetText(guardian.GetGuardianShield().ToString("N0"));
            }

            cost.SetText(guardian.GetCost().ToString());

            if (exp_gauge != null)
            {
                // The curve table is keyed by the guardian's garrinex_type read from its reference
                // record, which is looked up by RefId.
                int garrinex_type = (int)(RefGuardian.GetInstance()._table_data[guardian.RefId].garrinex_type);
                // Both curve keys are built as "garrinex_type:level", so the table must hold the
                // current level and the next one for every level below MaxLevel.
                if (guardian.MaxLevel > guardian.Level)
                {
                    string f = string.Format("{0}:{1}", garrinex_type, guardian.Level);
                    string n = string.Format("{0}:{1}", garrinex_type, guardian.Level + 1);

                    long floor_exp = RefGuardianGarrinexCurve.GetInstance()._table_data[f].require_exp;
                    long next_exp = RefGuardianGarrinexCurve.GetInstance()._table_data[n].require_exp;

                    // The gauge shows progress within the current level. With a floor of 1000, a
                    // next value of 1600 and Exp 1300, next_exp becomes 600, floor_exp becomes
                    // 300, and percent is 0.5.
                    next_exp -= floor_exp;
                    floor_exp = guardian.Exp - floor_exp;
                    float percent = (float)floor_exp / (float)next_exp;
                    // An Exp below the level floor would give a negative ratio, so it is clamped
                    // to an empty gauge.
                    if (percent < 0)
                        percent = 0;
                    
                    exp_gauge.SetGaugeNow(percent);
                }
                else
                {
                    // At max level there is no next curve entry to read, so the gauge is drawn
                    // full.
                    exp_gauge.SetGaugeNow(1.0f);
                }
            }
        }

        /// <summary>
        /// Requires cur_icon to be set. It opens the tooltip, attaches the arrow to the icon, and
        /// fills the description from the icon's skill or, failing that, its equipped item. It
        /// closes again when the icon holds neither.
        /// </summary>
        public void RefreshSkillTooltip()
        {
            root_tooltip.SetActive(true);
            select_arrow.gameObject.SetActive(true);

            // The localPosition is set after re-parenting because Unity's parent setter keeps the
            // world position; without this step the arrow would not sit at pos_arrow relative to
            // the new icon.
            select_arrow.transform.parent = cur_icon.transform;
            select_arrow.transform.localPosition = pos_arrow;
            
            if(tooltip_pos.Length > 0)
            {
                // row_index must be a valid index into tooltip_pos whenever the array is not
                // empty.
                root_tooltip.transform.localPosition = tooltip_pos[cur_icon.row_index];
            }

            SkillActive sa = cur_icon.GetSkillActive();
            GameItem gi = cur_icon.GetEquipedItem();

            TextLabel.TextBlock[] skill_text_blocks = null;
            TextLabel.TextBlock[] text_blocks = null;


            if(sa != null)
            {
                skill_name.SetText(cur_icon.GetSkillActive().GetName());
                cool_turn.SetText(string.Format(MultiLangTable.GetString("INVENTORY_ITEM_INFO_COOLTURN"), cur_icon.GetSkillActive().GetCoolTimeTurn()));
                skill_text_blocks = sa.GetSkillSelectDesc();
                // Defaults to the plain skill description. It is replaced below only for a leader
                // skill.
                text_blocks = skill_text_blocks;

                Guardian skill_owner = sa.GetSkillOwner() as Guardian;

                if(skill_owner != null)
                {
                    TextLabel.TextBlock[] leader_skill_text_blocks = null;

                    // A leader skill gets a header line prepended, with a passive marker for
                    // passive skills. The header blocks come first and the skill blocks follow.
                    if (skill_owner.IsLeaderSkill(sa.GetSkillID()))
                    {
                        if (sa.IsPassive())
                        {
                            leader_skill_text_blocks = TextLabel.MakeTextBlocks(string.Format("^F[{0} - {1}]\n", MultiLangTable.GetString("INVENTORY_ITEM_INFO_SKILL_LEADER"), MultiLangTable.GetString("INVENTORY_ITEM_INFO_SKILL_PASSIVE")));
                        }
                        else
                        {
                            leader_skill_text_blocks = TextLabel.MakeTextBlocks(string.Format("^F[{0}]\n", MultiLangTable.GetString("INVENTORY_ITEM_INFO_SKILL_LEADER")));
                        }

                        // For example, a 1-block header and a 4-block description make a 5-block
                        // array, and the description is copied starting at offset 1.
                        text_blocks = new TextLabel.TextBlock[leader_skill_text_blocks.Length + skill_text_blocks.Length];

                        System.Array.Copy(leader_skill_text_blocks, 0, text_blocks, 0, leader_skill_text_blocks.Length);
                        System.Array.Copy(skill_text_blocks, 0, text_blocks, leader_skill_text_blocks.Length, skill_text_blocks.Length);
                    }
                }
            }
            else if(gi != null)
            {
                skill_name.SetText(string.Empty);
                cool_turn.SetText(string.Empty);
              
                List<TextLabel.TextBlock> temp_text_blocks = new List<TextLabel.TextBlock>();

                // Rune items list options 1 to 5, with a newline block between options but none
                // before the first. Every index must return an option, because the result is used
                // directly. Each description uses the item's enchant level.
                for (int i = 0; i < 5; ++i)
                {
                    if (i != 0)
                        temp_text_blocks.AddRange(TextLabel.MakeTextBlocks("\n"));

                    GameItemOption item_option = gi.GetItemOption(i + 1);
                    
                    temp_text_blocks.AddRange(item_option.GetOptionRuneDesc((short)gi.EnchantedLevel, true));
                }
                text_blocks = temp_text_blocks.ToArray();
            }
            else
            {
                // Reached for empty or locked rune icons. The tooltip closes and its text is left
                // unchanged.
                select_arrow.gameObject.SetActive(false);
                root_tooltip.SetActive(false);
                
                return;
            }

            // MakeLetters runs after SetTextBlocks, so the letters are built from the new blocks.
            skill_desc.SetTextBlocks(text_blocks);
            skill_desc.MakeLetters();
        }

        /// <summary>
        /// Runs as a coroutine. The first active screen, checked in the order equip, guardian box,
        /// then PvP, clears this guardian from its deck. The guardian uids of three deck slots are
        /// then written into selected ids 4 to 6, with 0 for an empty slot. After the save request,
        /// the handler refreshes the open screens and hides the panel.
        /// </summary>
        private IEnumerator OnBtnDisArmed(ButtonControl b)
        {
            if (guardian != null)
            {
                PlayerCharacter pc_data = MainControl.instance.GetCharModel().char_data;

                // Filled by the save request and read after it to decide between the refresh path
                // and the error popup.
                JsonDic result = new JsonDic();

                if (UI_Equip.instance.gameObject.activeSelf)
                {
                    UI_Equip.instance.InitSkillDeckSlot(guardian.GuardianUid);

                    // Ids 4 to 6 map to deck_slots 2 to 4 here, to deck_slot_guardians 0 to 2 in
                    // the guardian box, and to pvp_deck_slots 2 to 4 in PvP.
                    pc_data.GetSkillSelected().SetSelectedId(4, UI_Equip.instance.deck_slots[2].GetGuardian() != null ? UI_Equip.instance.deck_slots[2].GetGuardian().GuardianUid : 0);
                    pc_data.GetSkillSelected().SetSelectedId(5, UI_Equip.instance.deck_slots[3].GetGuardian() != null ? UI_Equip.instance.deck_slots[3].GetGuardian().GuardianUid : 0);
                    pc_data.GetSkillSelected().SetSelectedId(6, UI_Equip.instance.deck_slots[4].GetGuardian() != null ? UI_Equip.instance.deck_slots[4].GetGuardian().GuardianUid : 0);

                    // Yielding the request means result is read only once the request has run.
                    yield return GarriNexSandBox.instance.SavePcSkillSelectedReq(1, pc_data.GetSkillSelected().GetDeck(), result);
                }
                else if (UI_GuardianBox.instance.gameObject.activeSelf)
                {
                   
                    UI_GuardianBox.instance.InitGuardianDeckSlot(guardian.GuardianUid);

                    pc_data.GetSkillSelected().SetSelectedId(4, UI_GuardianBox.instance.deck_slot_guardians[0].GetGuardian() != null ? UI_GuardianBox.instance.deck_slot_guardians[0].GetGuardian().GuardianUid : 0);
                    pc_data.GetSkillSelected().SetSelectedId(5, UI_GuardianBox.instance.deck_slot_guardians[1].GetGuardian() != null ? UI_GuardianBox.instance.deck_slot_guardians[1].GetGuardian().GuardianUid : 0);
                    pc_data.GetSkillSelected().SetSelectedId(6, UI_GuardianBox.instance.deck_slot_guardians[2].GetGuardian() != null ? UI_GuardianBox.instance.deck_slot_guardians[2].GetGuardian().GuardianUid : 0);

                    yield return GarriNexSandBox.instance.SavePcSkillSelectedReq(1, pc_data.GetSkillSelected().GetDeck(), result);
                }
                else if(UI_PvP.instance.gameObject.activeSelf)
                {
                   
                    UI_PvP.instance.InitSkillDeckSlot(guardian.GuardianUid);

                    pc_data.GetSkillSelected().SetSelectedId(4, UI_PvP.instance.pvp_deck_slots[2].GetGuardian() != null ? UI_PvP.instance.pvp_deck_slots[2].GetGuardian().GuardianUid : 0);
                    pc_data.GetSkillSelected().SetSelectedId(5, UI_PvP.instance.pvp_deck_slots[3].GetGuardian() != null ? UI_PvP.instance.pvp_deck_slots[3].GetGuardian().GuardianUid : 0);
                    pc_data.GetSkillSelected().SetSelectedId(6, UI_PvP.instance.pvp_deck_slots[4].GetGuardian() != null ? UI_PvP.instance.pvp_deck_slots[4].GetGuardian().GuardianUid : 0);

                    yield return GarriNexSandBox.instance.SavePcSkillSelectedReq(1, pc_data.GetSkillSelected().GetDeck(), result);
                }

                // This empty-slot update runs before the result check, so it also happens when the
                // save fails.
                if (UI_Equip.instance.gameObject.activeSelf)
                {
                    UI_Equip.instance.SetGuardianEmptySlot(true);
                }
                else if (UI_GuardianBox.instance.gameObject.activeSelf)
                {
                    UI_GuardianBox.instance.SetGuardianEmptySlot(true);
                }
                else if (UI_PvP.instance.gameObject.activeSelf)
                {
                    UI_PvP.instance.SetGuardianEmptySlot(true);
                }

                // On any result other than "ok", an error popup is shown and the coroutine stops.
                // The panel stays open and the registered-state refresh below does not run.
                if (result.GetString("result") == "ok")
                {
                    if(UI_Equip.instance.gameObject.activeSelf)
                    {
                        UI_Equip.instance.RefreshMiniStat();
                    }
                }
                else
                {
                    UI_Popup.Spawn_CommonSendReqError(result.GetString("result"));
                    yield break;
                }

                // These three checks are independent, unlike the else-if chains above, so every
                // active screen among them is refreshed.
                if (UI_Equip.instance.gameObject.activeSelf)
                {
                    UI_Inventory.instance.guardian_board.RefreshLocalRegisteredState();
                    UI_Inventory.instance.guardian_board.RefreshRegisteredState();
                }

                if (UI_PvP.instance.gameObject.activeSelf)
                {
                    UI_PvP.instance.guardian_board.RefreshLocalRegisteredState();
                    UI_PvP.instance.guardian_board.RefreshRegisteredState();
                    UI_PvP.instance.RefreshCost();
                }

                if (UI_GuardianBox.instance.gameObject.activeSelf)
                {
                    // After the registered state is refreshed, the still-selected guardian slot is
                    // re-applied so that the box shows current data, and the cost is recomputed.
                    UI_GuardianBox.instance.guardian.RefreshRegisteredState();

                    UI_GuardianBox.instance.SetGuardianEmptySlot(false);

                    UI_Guardian_Item selected_item = UI_GuardianBox.instance.guardian.GetSelectedGuardianSlot();
                    if (selected_item != null)
                    {
                        UI_GuardianBox.instance.guardian.OnSlotSelChanged(selected_item);
                    }

                    UI_GuardianBox.instance.RefreshCost();
                }

                // The panel is hidden before the guardian box reopens cash summon and cancels any
                // pending skill slot selection.
                gameObject.SetActive(false);

                if (UI_GuardianBox.instance.gameObject.activeSelf)
                {
                    UI_CashSummon.instance.Show();
                    UI_GuardianBox.instance.CancelSelectSkillSlot();
                }
            }
        }

        /// <summary>
        /// LEGEND guardians go to the fusion screen in growth mode with this guardian as the
        /// target, and the guardian box is set to GrowUp. Other grades select this guardian's slot
        /// in the guardian box and run its enchant handler. Either way, the panel is then hidden.
        /// </summary>
        private void OnBtnEnchant(ButtonControl b)
        {
            if (guardian != null)
            {
                if(guardian.GetGrade() == StaticDataType.Guardian.GuardianGrade.LEGEND)
                {
                    UI_GuardianFusion.instance.SetInitStep();

                    UI_GuardianFusion.instance.ShowGrowth();
                    UI_GuardianFusion.instance.SetTargetGuardian(guardian);

                    UI_GuardianBox.instance.SetShowType(UI_GuardianBox.ShowType.GrowUp);
                    UI_GuardianBox.instance.guardian.Check_FusionGuardian(guardian.GuardianUid, true);
                }
                else
                {
                    UI_Guardian_Item slot = UI_GuardianBox.instance.guardian.FindGuardianSlotUid(guardian.GuardianUid);

                    UI_GuardianBox.instance.guardian.OnSlotSelChanged(slot);

                    UI_GuardianBox.instance.OnBtnEnchant(null);
                }

                gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Grades at LEGEND or higher select this guardian's slot in the guardian box and start
        /// fusion. Lower grades open the equip-guardian popup. This handler leaves the panel open.
        /// </summary>
        private void OnBtnExtraAction(ButtonControl b)
        {
            if (guardian != null)
            {
                if (guardian.GetGrade() >= StaticDataType.Guardian.GuardianGrade.LEGEND)
                {
                    UI_Guardian_Item slot = UI_GuardianBox.instance.guardian.FindGuardianSlotUid(guardian.GuardianUid);

                    UI_GuardianBox.instance.guardian.OnSlotSelChanged(slot);

                    UI_GuardianBox.instance.OnBtnFusion(null);
                }
                else
                {
                    UI_Popup.Spawn_EquipGuardian();
                }
            }
        }
    }

    /// <summary>
    /// An icon cell that holds a skill, an equipped item, or neither. Each Setup clears the other
    /// kind and MakeEmpty clears both, and the popup reads which one is set to decide the tooltip
    /// text.
    /// </summary>
    public class UI_Equip_Guardian_Skill : MonoBehaviour
    {
        public MeshSprite skill_icon;
        public Collider col;

        private SkillActive skill_active;
        private SkillActive next_skill_active;
        /// <summary>
        /// Stored by SetupNext and returned by GetNextOpenGrade; nothing else in this class reads
        /// it.
        /// </summary>
        private int open_grade;

        private GameItem equiped_item;

        public TextLabel txt_enchant_lvl;

        public MeshSprite stars;

        /// <summary>
        /// Indexes the popup's tooltip_pos array to place the tooltip for this icon.
        /// </summary>
        public int row_index;

        public short item_slot_index;

        /// <summary>
        /// Clears any item. With a null skill, the current texture stays. Stars and the enchant
        /// label are always hidden for skills.
        /// </summary>
        public void Setup(SkillActive sa)
        {
            skill_active = sa;
            equiped_item = null;

            if (skill_active != null)
            {
                skill_icon.SetShader(Shader.Find("DSCommon/UI/Basic"));
                skill_icon.SetTexture(sa.GetIconTexturePath(), AssetType.etc);
            }

            if (stars != null)
            {
                stars.gameObject.SetActive(false);
            }

            if (txt_enchant_lvl != null)
            {
                txt_enchant_lvl.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Both values are stored in every case. The next skill's icon is drawn in grayscale only
        /// when the cell has no current skill.
        /// </summary>
        public void SetupNext(SkillActive sa, int open)
        {
            next_skill_active = sa;
            open_grade = open;

            if (skill_active == null && next_skill_active != null)
            {
                skill_icon.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
                skill_icon.SetTexture(sa.GetIconTexturePath(), AssetType.etc);
            }
        }

        /// <summary>
        /// The item must not be null when stars or txt_enchant_lvl are assigned, because both read
        /// it. The stars repeat once per item grade, and the enchant label shows "+n" only above 0.
        /// </summary>
        public void Setup(GameItem gi)
        {
            skill_active = null;
            equiped_item = gi;

            if (skill_active == null && equiped_item != null)
            {
                skill_icon.SetShader(Shader.Find("DSCommon/UI/Basic"));
                skill_icon.SetTexture(equiped_item.GetIconTexturePath(), AssetType.etc);
            }

            if (stars != null)
            {
                stars.gameObject.SetActive(true);
                stars.SetRepeatCount(equiped_item.GetGrade());
            }

            if(txt_enchant_lvl != null)
            {
                if(gi.EnchantedLevel > 0)
                {
                    txt_enchant_lvl.gameObject.SetActive(true);
                    txt_enchant_lvl.SetText(string.Format("+{0}", gi.EnchantedLevel));
                }
                else
                {
                    txt_enchant_lvl.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Leaves the texture unchanged. The popup sets the lock or empty rune texture right after
        /// calling this.
        /// </summary>
        public void MakeEmpty()
        {
            skill_active = null;
            equiped_item = null;

            if (stars != null)
            {
                stars.gameObject.SetActive(false);
            }

            if (txt_enchant_lvl != null)
            {
                txt_enchant_lvl.gameObject.SetActive(false);
            }
        }

        public SkillActive GetSkillActive()
        {
            return skill_active;
        }

        public SkillActive GetNextSkillActive()
        {
            return next_skill_active;
        }

        public int GetNextOpenGrade()
        {
            return open_grade;
        }

        public GameItem GetEquipedItem()
        {
            return equiped_item;
        }

    }

    /// <summary>
    /// A stat card filled once from a guardian. It always uses the guardian type frame and the
    /// combined attack and shield values, and it clears the add labels.
    /// </summary>
    public class UI_Equip_Guardian_Stat : MonoBehaviour
    {
        public MeshSprite type_icon;

        public TextLabel guardian_name;

        public TextLabel force;
        public TextLabel shield;

        public TextLabel add_force;
        public TextLabel add_shield;

        public TextLabel critical_damage;
        public TextLabel critical_rate;     // 치명타 확률

        public void Setup(Guardian g)
        {
            guardian_name.SetText(g.GetName());

            type_icon.SetTexture(Guardian.GetGuardianTypeFrame(g.GetGuardianType()), AssetType.etc);

            force.SetText((g.GetGuardianAttack()).ToString("N0"));
            shield.SetText(g.GetGuardianShield().ToString("N0"));
                        
            critical_damage.gameObject.SetActive(true);
            // "F2" keeps two decimals, so a value of 12.5 prints as "12.50%".
            critical_damage.SetText(string.Format("{0}%", g.GetCriticalDamageRateForView().ToString("F2")));

            critical_rate.gameObject.SetActive(true);
            critical_rate.SetText(string.Format("{0}%", g.GetCriticalRateForView().ToString("F2")));

            add_force.SetText(string.Empty);
            add_shield.SetText(string.Empty);
        }
    }

    /// <summary>
    /// Item description panel that relies on the base setup and then adjusts the board and socket
    /// slots.
    /// </summary>
    public class UI_Equip_ItemDesc : UI_ItemGrid_Desc_Equip
    {
        public FrameBoard equip_desc_board;

        public override void Awake()
        {
            base.Awake();
        }

        /// <summary>
        /// After the base setup, the board height is fixed at 3.6 with its width kept, and every
        /// socket slot is made visible.
        /// </summary>
        public override void Setup(UI_ItemSlot item)
        {
            base.Setup(item);

            equip_desc_board.SetSize(new Vector2(equip_desc_board.size.x, 3.6f));

            foreach (UI_ItemSlot slot in socket_slots)
            {
                slot.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Only a finished fade-out hides the panel; a finished fade-in leaves it as it is.
        /// </summary>
        public override void OnFadeEnd(bool is_fade_out)
        {
            if (is_fade_out)
                gameObject.SetActive(false);
        }
    }
}
