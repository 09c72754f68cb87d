/*
 * Drives the popup where a player spends material to strengthen one selected guardian: ordinary
 * enchant and growth with a guardian or soul stone, the Beyond step, and level exceed with a
 * guardian plus stacked stones. Callers open it with Show, pick the target with SetTargetGuardian,
 * then place material with SetMatGuardian or SetMatGuardianStone. Each of these calls rebuilds the
 * labels, the cost and the enabled state of the enchant button. Pressing enchant runs OnEnchant,
 * which checks gold, sends the matching server request, plays timed effects, and then rebuilds the
 * panel or closes it. The guardian box it talks to is the V2 box or the old one, chosen by the
 * renewal_guardian_ui patch flag, and the slots, the selected guardian and enchant_price are the
 * state these calls share.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using TelteLor;
using TelteLor.UI;
using GarriNex.SandBox;
using GarriNex.Popup;
using GarriNex.Effect;
using TelteLor.MiniJSON;

namespace GarriNex.MainUI
{
    public class UI_GuardianEnchant : TelteLor.UI.PopupPanel
    {
        /// <summary>
        /// Static handle assigned in InitSingleton, so other panels can reach the single live popup
        /// without holding a reference to it.
        /// </summary>
        public static UI_GuardianEnchant instance;

        /// <summary>
        /// Wired in InitSingleton to OnEnchant by method name. It stays greyed out and disabled
        /// until a usable material is placed.
        /// </summary>
        public ButtonControl btn_enchant;
        /// <summary>
        /// Calls OnCancelMaterial. It is shown only while a material sits in the main material
        /// slot.
        /// </summary>
        public ButtonControl btn_mat_remove;
        public ButtonControl btn_close;
        public ButtonControl btn_help;

        /// <summary>
        /// Shows the guardian being strengthened, and OnBtnClose reads its guardian back when
        /// routing the old box to its menu.
        /// </summary>
        public UI_Guardian_Item target_slot;
        /// <summary>
        /// Parent of the material slots, moved to one of pos_mat_slot so the visible slots stay
        /// centred.
        /// </summary>
        public Transform root_matslots;
        /// <summary>
        /// Slot-row positions: index 0 is used when only the main material slot shows, and the last
        /// index when every slot shows for level exceed.
        /// </summary>
        public Vector3[] pos_mat_slot;
        /// <summary>
        /// Index 1 is the main material (a guardian, or a soul stone for growth), and index 0 is
        /// the exceed stone slot. The array needs at least two entries for the two properties
        /// below.
        /// </summary>
        public UI_Guardian_Item[] mat_slots;
        /// <summary>
        /// Parallel to mat_slots. On success, the resource effect for each active slot spawns under
        /// the entry with the same index.
        /// </summary>
        public Transform[] effect_mat;
        /// <summary>
        /// Target that the material effects' gravity pulls toward, and the parent of the main
        /// success, fail and soul effects.
        /// </summary>
        public Transform effect_pivot;
        /// <summary>
        /// Parent of the effects that stay up while the exp gauge animates after a soul stone is
        /// used.
        /// </summary>
        public Transform keep_effect_pivot;
        /// <summary>
        /// Cost display, hidden until a material is placed, because the price only matters once
        /// enchanting is possible.
        /// </summary>
        public Transform cost_root;
        public Transform btn_root;

        public TextLabel txt_title;
        public TextLabel txt_sub_title;
        public TextLabel txt_name;
        public TextLabel txt_level;
        public TextLabel txt_enchant_level;
        public TextLabel txt_guardian_cost;
        public TextLabel txt_type;

        public Transform root_basic_param;
        public TextLabel txt_force;
        public TextLabel txt_shield;
        public TextLabel txt_force_add;
        public TextLabel txt_shield_add;

        public Transform root_level_param;
        public TextLabel txt_max_lv;

        public TextLabel txt_enchant_desc;
        public TextLabel txt_success_ratio;
        public TextLabel txt_enchant_point;
        public TextLabel txt_cost;
        public TextLabel txt_btn_enchant;
        public FrameBoard frame_btn_enchant;

        public SpriteGauge exp_gauge;
        public SpriteGauge exp_gauge_glow;

        public GameObject result_success;
        public GameObject result_fail;

        public MeshSprite ms_type_icon;
        public MeshSpriteArray msa_star;

        public Transform guardian_common_info;
        public Transform item_common_info;

        public Texture tex_default_slot_board;
        public Texture tex_default_slot_board_stone;

        public Transform point_event;
        public TextLabel event_title;

        /// <summary>
        /// The guardian being strengthened. Most methods read it without a null check, so
        /// SetTargetGuardian must run before a material is set or enchant is pressed.
        /// </summary>
        Guardian select_guardian;
        GameItem select_item;
        /// <summary>
        /// Step marker that other code reads through GetEnchantStep and moves through the Set*Step
        /// methods.
        /// </summary>
        EnchantStep cur_step;

        /// <summary>
        /// Gold needed for the current action. SetTargetGuardian and NeedSlotFillForExceed set it,
        /// SetMatGuardianStone zeroes it, and OnEnchant compares it with the player's gold and
        /// reports it to analytics.
        /// </summary>
        int enchant_price = 0;

        /// <summary>
        /// Main material slot; see mat_slots for the index layout.
        /// </summary>
        public UI_Guardian_Item mat_slot { get { return mat_slots[1]; } }
        public UI_Guardian_Item mat_sub_slot { get { return mat_slots[0]; } }
        /// <summary>
        /// Mode chosen by the last SetTargetGuardian call. It selects the slot layout, texts, cost
        /// table, server request and result effects.
        /// </summary>
        EnchantType enchant_type = EnchantType.Normal;

        /// <summary>
        /// Optional tutorial hook. OnEnchant reports 0 to it before the request and 1 after a run
        /// that finishes without an early exit.
        /// </summary>
        TA_EnchantGuardian tutorial_callback;

        /// <summary>
        /// Registers this panel as the static instance, starts it hidden, and binds each button to
        /// a handler by name on this GameObject, so renaming those methods breaks the binding. The
        /// close button is also set as the back-button target.
        /// </summary>
        private void InitSingleton()
        {
            instance = this;

            gameObject.SetActive(false);

            btn_enchant.SetCallback(gameObject, "OnEnchant");
            btn_mat_remove.SetCallback(gameObject, "OnCancelMaterial");
            btn_close.SetCallback(gameObject, "OnBtnClose");
            synced_back_button = btn_close;
            btn_help.SetCallback(gameObject, "OnBtnHelp");
        }

        /// <summary>
        /// Opens the contents guide page for the current mode. Normal and NormalGrowth share one
        /// page, and each other mode has its own.
        /// </summary>
        void OnBtnHelp(ButtonControl b)
        {
            switch (enchant_type)
            {
                case EnchantType.Normal:
                case EnchantType.NormalGrowth:
                    UI_ContentsGuide.instance.ShowDirectGuide(7, 3, 2, 0);
                    break;
                case EnchantType.LevelExceed:
                    UI_ContentsGuide.instance.ShowDirectGuide(7, 3, 3, 0);
                    break;
                case EnchantType.Beyond:
                    UI_ContentsGuide.instance.ShowDirectGuide(7, 3, 4, 0);
                    break;
            }
        }

        /// <summary>
        /// Opens the popup with an empty selection. It does nothing if the popup is already active,
        /// so a second call cannot wipe a selection in progress. All slots return to their empty
        /// board and both result banners are hidden. The target still has to be set afterwards with
        /// SetTargetGuardian.
        /// </summary>
        public void Show()
        {
            if (gameObject.activeSelf)
                return;

            gameObject.SetActive(true);
            select_item = null;
            select_guardian = null;

            cur_step = EnchantStep.None;
            result_success.SetActive(false);
            result_fail.SetActive(false);

            txt_force_add.gameObject.SetActive(false);
            txt_shield_add.gameObject.SetActive(false);
            foreach (var slot in mat_slots)
            {
                slot.Init();
                slot.board.SetTexture(tex_default_slot_board);
            }
            btn_mat_remove.gameObject.SetActive(false);
            btn_help.gameObject.SetActive(true);

            FadeIn();
        }

        public void Hide()
        {
            // Skips the call when the panel is already hidden or is fading out, so FadeOut and the
            // old box's registered-guardian reset are not repeated.
            if (!gameObject.activeSelf || IsFadingOut())
                return;

            FadeOut();
            if (!VersionConfig.IsPatchApplied("renewal_guardian_ui"))
                UI_GuardianBox.instance.SetRegistedGuardian(false);
        }

        /// <summary>
        /// Fade callback. After a fade-out the object is deactivated. After a fade-in the panel's
        /// controls are moved to the current input layer so they accept input above what lies
        /// beneath.
        /// </summary>
        void OnFadeEnd(bool is_fade_out)
        {
            if (is_fade_out)
            {
                gameObject.SetActive(false);
            }
            else
            {
                BaseControl.SetInputLayer(transform, InputModule.layer);
            }
        }

        /// <summary>
        /// Finds the player's character data in the main scene first, then in the field scene. It
        /// returns null when neither controller exists.
        /// </summary>
        PlayerCharacter GetPCData()
        {
            if (MainControl.instance != null)
                return MainControl.instance.GetCharModel().char_data;
            else if (Field.FieldControl.instance != null)
                return Field.FieldControl.instance.GetPC().char_data;

            return null;
        }

        /// <summary>
        /// Fills the level-exceed slots from the exceed table row for the guardian's grade, max
        /// level and type. The main slot shows an empty guardian of the same grade to request, and
        /// the sub slot shows the stones needed against those owned. If no row exists, it returns
        /// after the main slot is set, leaving the price and sub slot untouched.
        /// </summary>
        void NeedSlotFillForExceed(Guardian g)
        {
            int need_cnt = 1;
            int have_cnt = 0;
            int guardian_type = g.GetGuardianType();

            mat_slot.Init();
            mat_slot.SetupNeedGuardian(g.GetGrade(), tex_default_slot_board);
            RefGuardianLevelExceed.RefGuardianLevelExceed_Record record = RefGuardianLevelExceed.GetInstance().GetLevelExceedInfo(g.GetGrade(), g.MaxLevel, guardian_type);
            if (record == null)
                return;

            need_cnt = record.mat_count;

            RefItems.RefItems_Record materialItemRecord = RefItems.GetRefItem(record.mat_item_ref_id);

            // The exceed price comes from the table row's gold, not from the enchant fee table
            // used by the other modes.
            enchant_price = record.gold;
            txt_cost.SetText(enchant_price.ToString("N0"));

            var pcData = GetPCData();
            have_cnt = pcData.GetInventory().GetItemTotalCount(materialItemRecord.ref_id);
            mat_sub_slot.Init();
            // Too few stones: the sub slot shows the need/have counts without a real item, so
            // SetMatGuardian later sees no stone there and keeps the button disabled.
            if (need_cnt > have_cnt)
            {
                txt_enchant_desc.SetTextBlocks(TextLabel.MakeTextBlocks(MultiLangTable.GetString("GUARDIAN_EXCEED_NEED_MORE_MATRIAL_DESC")));
                mat_sub_slot.SetupNeedItem(need_cnt, have_cnt, materialItemRecord.item_icon, null);
            }
            else
            {
                // Enough stones: the real inventory stack is attached, which lets SetMatGuardian
                // and OnEnchant find it through GetGuardianStone.
                mat_sub_slot.SetupNeedItem(need_cnt, have_cnt, materialItemRecord.item_icon, pcData.GetInventory().FindItemByRefId(materialItemRecord.ref_id));
            }
        }

        /// <summary>
        /// Rebuilds the whole panel for guardian g in mode e_type. It resets the price and step,
        /// lays out the slots, fills the name, level, stats and exp gauge, sets the mode texts,
        /// works out the cost, and leaves the enchant button disabled until a material is placed.
        /// OnEnchant also calls it after each result to refresh the numbers. The result banners are
        /// not hidden here, so a shown banner stays until a material is set again.
        /// </summary>
        public void SetTargetGuardian(Guardian g, EnchantType e_type)
        {
            point_event.gameObject.SetActive(false);

            select_item = null;
            select_guardian = g;
            item_common_info.gameObject.SetActive(false);
            guardian_common_info.gameObject.SetActive(true);

            enchant_price = 0;
            cur_step = EnchantStep.ReadyTarget;
            enchant_type = e_type;
            
            string desc = string.Empty;

            if (e_type == EnchantType.LevelExceed)
            {
                if (VersionConfig.IsPatchApplied("renewal_guardian_ui"))
                    UI_GuardianBoxV2.instance.SetShowType(UI_Guardian_BoardV2.ShowType.Exceed);
                else
                    UI_GuardianBox.instance.SetShowType(UI_GuardianBox.ShowType.LevelExceed);

                // 돌파
                foreach(var mat_slot in mat_slots)
                {
                    mat_slot.gameObject.SetActive(true);
                }
                // All slots are shown, so the position entry for the full count is used; with two
                // slots that is index 1.
                root_matslots.localPosition = pos_mat_slot[mat_slots.Length - 1];
            }
            else
            {
                // 인챈트, 만개, 초월
                foreach (var mat_slot in mat_slots)
                {
                    // The loop variable shadows the mat_slot property, which is why the next
                    // statement needs this.mat_slot.
                    mat_slot.gameObject.SetActive(false);
                }
                this.mat_slot.gameObject.SetActive(true);
                root_matslots.localPosition = pos_mat_slot[0];

                if (e_type == EnchantType.Normal)
                {
                    // The event banner appears if any available event is found, and its title
                    // comes from the last available event in the list, because the loop does not
                    // stop at the first.
                    var events = EventManager.GetInstance().GetAvailableEvents(204);
                    foreach (var e in events)
                    {
                        if (e.IsAvailable())
                        {
                            point_event.gameObject.SetActive(true);
                            event_title.SetText(RefGameText.GetName(e.event_ref_id));
                        }
                    }

                    if (VersionConfig.IsPatchApplied("renewal_guardian_ui"))
                        UI_GuardianBoxV2.instance.SetShowType(UI_Guardian_BoardV2.ShowType.Enchant);
                    else
                        UI_GuardianBox.instance.SetShowType(UI_GuardianBox.ShowType.Enchant);
                }
                else if (e_type == EnchantType.NormalGrowth)
                {
                    if (VersionConfig.IsPatchApplied("renewal_guardian_ui"))
                        UI_GuardianBoxV2.instance.SetShowType(UI_Guardian_BoardV2.ShowType.Growth);
                    else
                        UI_GuardianBox.instance.SetShowType(UI_GuardianBox.ShowType.Enchant);
                }
                else
                {
                    if (VersionConfig.IsPatchApplied("renewal_guardian_ui"))
                        UI_GuardianBoxV2.instance.SetShowType(UI_Guardian_BoardV2.ShowType.Transcendence);
                    else
                        UI_GuardianBox.instance.SetShowType(UI_GuardianBox.ShowType.Transcendence);
                }
            }

            if (select_guardian != null)
            {
                target_slot.Setup(select_guardian);
                txt_name.SetText(select_guardian.GetName());
                // Shows current level over max level, for example "Lv 12/30".
                txt_level.SetText(string.Format("Lv {0}/{1}", select_guardian.Level, select_guardian.MaxLevel));
                ms_type_icon.SetTexture(Guardian.GetGuardianTypeFrame(select_guardian.GetGuardianType()), TelteLor.Scene.AssetType.etc);
                txt_type.SetText(Guardian.GetGuardianTypeName(select_guardian.GetGuardianType()));
                msa_star.Setup(select_guardian.GetGrade());
                // The enchant-level label stays hidden in every mode here.
                txt_enchant_level.gameObject.SetActive(false);

                if (e_type == EnchantType.LevelExceed)
                {
                    root_level_param.gameObject.SetActive(true);
                    root_basic_param.gameObject.SetActive(false);

                    // Must run before the text switch below, which then sets the exceed
                    // description again.
                    NeedSlotFillForExceed(select_guardian);

                    txt_max_lv.SetText(select_guardian.MaxLevel.ToString());
                }
                else
                {
                    root_level_param.gameObject.SetActive(false);
                    root_basic_param.gameObject.SetActive(true);

                    
                    // Guardian cost line, for example "<localised GUARDIAN_COST>: 8".
                    txt_guardian_cost.SetText(string.Format("{0}: {1}", MultiLangTable.GetString("GUARDIAN_COST"), select_guardian.GetCost()));

                    txt_force.SetText(select_guardian.GetGuardianBaseAttack().ToString("N0"));
                    txt_shield.SetText(select_guardian.GetGuardianBaseShield().ToString("N0"));

                    // A "+N" bonus label appears only when enchanting has added attack. With zero
                    // it is hidden, so no "+0" is shown.
                    if (select_guardian.GetGuardianEnchantedAttack() > 0)
                    {
                        txt_force_add.SetText(string.Format("+{0}", select_guardian.GetGuardianEnchantedAttack()));
                        txt_force_add.gameObject.SetActive(true);
                    }
                    else
                    {
                        txt_force_add.gameObject.SetActive(false);
                    }

                    if (select_guardian.GetGuardianEnchantedShield() > 0)
                    {
                        txt_shield_add.SetText(string.Format("+{0}", select_guardian.GetGuardianEnchantedShield()));
                        txt_shield_add.gameObject.SetActive(true);
                    }
                    else
                    {
                        txt_shield_add.gameObject.SetActive(false);
                    }
                }

                // Curve rows are keyed "garrinex_type:level", and each holds the total exp needed
                // to reach that level.
                int garrinex_type = (int)RefGuardian.GetInstance()._table_data[select_guardian.RefId].garrinex_type;
                // Gauge fill is progress within the current level. For example, at level 3 with
                // curve totals 100 for level 3 and 250 for level 4 and Exp 160, the gauge is
                // (160-100)/(250-100) = 0.4. The result is clamped to 0..1. At max level the bar
                // is simply full.
                if (select_guardian.MaxLevel > select_guardian.Level)
                {
                    string now_id = string.Format("{0}:{1}", garrinex_type, select_guardian.Level);
                    string next_id = string.Format("{0}:{1}", garrinex_type, (select_guardian.Level + 1));
                    long now_exp = RefGuardianGarrinexCurve.GetInstance()._table_data[now_id].require_exp;
                    long next_exp = RefGuardianGarrinexCurve.GetInstance()._table_data[next_id].require_exp;

                    next_exp = next_exp - now_exp;
                    now_exp = select_guardian.Exp - now_exp;

                    float gauge = (float)now_exp / (float)next_exp;
                    gauge = Mathf.Clamp(gauge, 0f, 1f);

                    exp_gauge.SetGaugeNow(gauge);
                    exp_gauge_glow.SetGaugeNow(gauge);
                }
                else
                {
                    exp_gauge.SetGaugeNow(1f);
                    exp_gauge_glow.SetGaugeNow(1f);
                }
                // The glow copy is kept hidden and is shown only during the soul stone gauge
                // animation in OnEnchant.
                exp_gauge_glow.gameObject.SetActive(false);
            }
            else if (select_item != null)
            {
                target_slot.Setup(select_item);
                txt_name.SetText(select_item.GetName());
                txt_level.SetText(string.Format(MultiLangTable.GetString("GUARDIAN_DESC_ICON_LEVEL"), select_item.GetGrade()));
            }

            // Before any material is chosen, the description shows while the success rate and
            // point lines stay hidden. SetMatGuardian swaps these.
            txt_enchant_desc.gameObject.SetActive(true);
            txt_enchant_point.gameObject.SetActive(false);
            txt_success_ratio.gameObject.SetActive(false);

            switch (enchant_type)
            {
                case EnchantType.Normal:
                    txt_sub_title.SetText(MultiLangTable.GetString("GUARDIAN_SKILL_ENCHANT_SUB_TITLE"));
                    txt_enchant_desc.SetTextBlocks(TextLabel.MakeTextBlocks(MultiLangTable.GetString("GUARDIAN_ENCHANT_MAT_DESC")));
                    txt_btn_enchant.SetText(MultiLangTable.GetString("GUARDIAN_ENCHANT_BTN"));
                    // The first value uses integer division. For example, EnchantPoint 27 gives
                    // (27/10)*5 = 10, and the second value shows the raw 27. The point text is
                    // only made visible later for Normal and NormalGrowth.
                    txt_enchant_point.SetText(string.Format(MultiLangTable.GetString("GUARDIAN_ENCHANT_POINT"), (select_guardian.EnchantPoint / 10) * 5, select_guardian.EnchantPoint));
                    break;
                case EnchantType.NormalGrowth:
                    txt_sub_title.SetText(MultiLangTable.GetString("GUARDIAN_SKILL_ENCHANT_SUB_TITLE"));
                    txt_enchant_desc.SetTextBlocks(TextLabel.MakeTextBlocks(MultiLangTable.GetString("GUARDIAN_ENCHANT_MAT_DESC")));
                    txt_btn_enchant.SetText(MultiLangTable.GetString("GUARDIAN_BTN_USE_SOUL_STONE"));
                    txt_enchant_point.SetText(string.Format(MultiLangTable.GetString("GUARDIAN_ENCHANT_POINT"), (select_guardian.EnchantPoint / 10) * 5, select_guardian.EnchantPoint));
                    break;
                case EnchantType.Beyond:
                    txt_sub_title.SetText(MultiLangTable.GetString("GUARDIAN_SKILL_ENCHANT_SUB_TITLE"));
                    txt_enchant_desc.SetTextBlocks(TextLabel.MakeTextBlocks(MultiLangTable.GetString("GUARDIAN_ENCHANT_TRANSCENDENCE_DESC")));
                    txt_btn_enchant.SetText(MultiLangTable.GetString("GUARDIAN_ENCHANT_BTN"));
                    txt_enchant_point.SetText(string.Format(MultiLangTable.GetString("GUARDIAN_ENCHANT_POINT"), (select_guardian.EnchantPoint / 10) * 5, select_guardian.EnchantPoint));
                    break;
                case EnchantType.LevelExceed:
                    txt_sub_title.SetText(MultiLangTable.GetString("GUARDIAN_ENCHANT_EXCEED_SUB_TITLE"));
                    txt_enchant_desc.SetTextBlocks(TextLabel.MakeTextBlocks(MultiLangTable.GetString("GUARDIAN_ENCHANT_EXCEED_DESC")));
                    txt_btn_enchant.SetText(MultiLangTable.GetString("GUARDIAN_EXCEED_BTN"));
                    break;
                default:
                    // An enum value outside the four known modes only logs. Texts left from the
                    // previous target remain.
                    Debug.LogError("Unknown Enchant type setted!");
                    break;
            }

            // Rebuilds the description glyphs after the text blocks above changed.
            txt_enchant_desc.MakeLetters();
            txt_success_ratio.gameObject.SetActive(false);
            
            {
                float value = -1f;
                switch(enchant_type)
                {
                    case EnchantType.Normal:
                    case EnchantType.NormalGrowth:
                    case EnchantType.Beyond:
                        // The fee table returns -1 when there is no price for the next enchant
                        // level. That case shows a dash instead of a number and leaves
                        // enchant_price at 0.
                        if (RefGuardianEnchantFee.GetInstance().GetPrice(select_guardian.GetGrade(), select_guardian.EnchantedLevel + 1) != -1L)
                        {
                            value = RefGuardianEnchantFee.GetInstance().GetPrice(select_guardian.GetGrade(), select_guardian.EnchantedLevel + 1);
                            // Rounds the fee to the nearest whole gold before storing it. For
                            // example, 1499.6 becomes 1500.
                            enchant_price = (int)(value + 0.5f);
                            txt_cost.SetText(enchant_price.ToString("N0"));
                        }
                        else
                        {
                            txt_cost.SetText("-  ");
                        }
                        
                        break;
                    case EnchantType.LevelExceed:
                        RefGuardianLevelExceed.RefGuardianLevelExceed_Record record = RefGuardianLevelExceed.GetInstance().GetLevelExceedInfo(g.GetGrade(), g.MaxLevel, g.GetGuardianType());
                        if (record != null)
                        {
                            enchant_price = record.gold;
                            txt_cost.SetText(enchant_price.ToString("N0"));
                        }
                        else
                        {
                            txt_cost.SetText("-  ");
                        }
                        break;
                }

                // The cost stays hidden until a material is placed, even though it was just filled
                // in.
                cost_root.gameObject.SetActive(false);
            }

            // The greyscale shader marks the button as disabled. Every path that sets btn_enable
            // also switches between Grayscale and Basic so the look matches the state.
            frame_btn_enchant.SetShader(Shader.Find("DSCommon/UI/Grayscale")); // 비활성화 시퍈이더
            btn_enchant.btn_enable = false;
        }

        /// <summary>
        /// Places guardian g as the main material. First it clears the "used as material" mark in
        /// the guardian box for whatever guardian or stone was in the slot, then marks g, so the
        /// box never shows two materials taken. After that it decides whether enchanting is
        /// allowed, shows the cost, and shows the success rate for this pairing.
        /// </summary>
        public void SetMatGuardian(Guardian g)
        {
            if (VersionConfig.IsPatchApplied("renewal_guardian_ui"))
            {
                if (mat_slot.GetGuardian() != null)
                    UI_GuardianBoxV2.instance.SetUseMatarialGuardian(mat_slot.GetGuardian(), false);
                if (mat_slot.GetGuardianStone() != null)
                    UI_GuardianBoxV2.instance.SetUseMatarialItem(mat_slot.GetGuardianStone(), false);
                UI_GuardianBoxV2.instance.SetUseMatarialGuardian(g, true);
            }
            else
            {
                if (mat_slot.GetGuardian() != null)
                    UI_GuardianBox.instance.SetUseMatarialGuardian(mat_slot.GetGuardian(), false);
                if (mat_slot.GetGuardianStone() != null)
                    UI_GuardianBox.instance.SetUseMatarialItem(mat_slot.GetGuardianStone(), false);

                UI_GuardianBox.instance.SetUseMatarialGuardian(g, true);
            }

            mat_slot.Init();
            mat_slot.Setup(g);
            // For level exceed, the button turns on only when the sub slot holds a real stone
            // stack with at least the row's mat_count. If the sub slot has no stack, the button
            // keeps the disabled state SetTargetGuardian gave it.
            switch (enchant_type)
            {
                case EnchantType.LevelExceed:
                    if (mat_sub_slot.GetGuardianStone() != null)
                    {
                        txt_btn_enchant.SetText(MultiLangTable.GetString("GUARDIAN_EXCEED_BTN"));

                        RefGuardianLevelExceed.RefGuardianLevelExceed_Record record = RefGuardianLevelExceed.GetInstance().GetLevelExceedInfo(
                            select_guardian.GetGrade(), select_guardian.MaxLevel, select_guardian.GetGuardianType());
                        if (record.mat_count <= mat_sub_slot.GetGuardianStone().Count)
                        {
                            frame_btn_enchant.SetShader(Shader.Find("DSCommon/UI/Basic"));
                            btn_enchant.btn_enable = true;    // 활성화 퍈더
                        }
                        else
                        {
                            frame_btn_enchant.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
                            btn_enchant.btn_enable = false;
                        }
                    }
                    break;
                default:
                    btn_mat_remove.gameObject.SetActive(true);
                    // A -1 fee means the guardian is at its last enchant level, so the button
                    // shows the max label and stays off even with a material placed.
                    if (RefGuardianEnchantFee.GetInstance().GetPrice(
                        select_guardian.GetGrade(), select_guardian.EnchantedLevel + 1) == -1L)
                    {
                        txt_btn_enchant.SetText(MultiLangTable.GetString("GUARDIAN_BTN_SKILL_ENCHANT_MAX"));
                        frame_btn_enchant.SetShader(Shader.Find("DSCommon/UI/Grayscale")); // 비활성화 시퍈이더
                        btn_enchant.btn_enable = false;
                    }
                    else
                    {
                        txt_btn_enchant.SetText(MultiLangTable.GetString("GUARDIAN_ENCHANT_BTN"));
                        frame_btn_enchant.SetShader(Shader.Find("DSCommon/UI/Basic"));
                        btn_enchant.btn_enable = true;
                    }
                    break;
            }

            cost_root.gameObject.SetActive(true);
            result_success.SetActive(false);
            result_fail.SetActive(false);
            txt_enchant_desc.gameObject.SetActive(false);

            // The success rate and point lines are only meaningful for guardian-fed enchanting, so
            // Beyond and exceed keep them hidden.
            if (enchant_type == EnchantType.Normal || enchant_type == EnchantType.NormalGrowth)
            {
                txt_success_ratio.gameObject.SetActive(true);
                txt_enchant_point.gameObject.SetActive(true);
            }
            else
            {
                txt_success_ratio.gameObject.SetActive(false);
                txt_enchant_point.gameObject.SetActive(false);
            }

            btn_root.gameObject.SetActive(true);
            cost_root.gameObject.SetActive(true);
            // The success rate is chosen by comparing grades, first match wins. A higher-grade
            // material uses prob_over. At equal grade, the same RefId beats the same type, which
            // beats any other guardian. A material 1 to 5 grades lower uses diff1 to diff5. For
            // example, target grade 5 and material grade 3 picks diff2. A gap over 5 leaves the
            // label's previous text.
            if (select_guardian.GetGrade() < g.GetGrade())
            {
                txt_success_ratio.SetText(string.Format(MultiLangTable.GetString("GUARDIAN_ENCHANT_SUCCESS_PROB"), RefConfig.GetInstance().GetInt("guardian_enchant_prob_over")));
            }
            else if (select_guardian.GetGrade() == g.GetGrade() && select_guardian.RefId == g.RefId)
            {
                txt_success_ratio.SetText(string.Format(MultiLangTable.GetString("GUARDIAN_ENCHANT_SUCCESS_PROB"), RefConfig.GetInstance().GetInt("guardian_enchant_prob_same_guardian")));
            }
            else if (select_guardian.GetGrade() == g.GetGrade() && select_guardian.GetGuardianType() == g.GetGuardianType())
            {
                txt_success_ratio.SetText(string.Format(MultiLangTable.GetString("GUARDIAN_ENCHANT_SUCCESS_PROB"), RefConfig.GetInstance().GetInt("guardian_enchant_prob_same_type")));
            }
            else if (select_guardian.GetGrade() == g.GetGrade())
            {
                txt_success_ratio.SetText(string.Format(MultiLangTable.GetString("GUARDIAN_ENCHANT_SUCCESS_PROB"), RefConfig.GetInstance().GetInt("guardian_enchant_prob_diff_guardian")));
            }
            else if (select_guardian.GetGrade() - g.GetGrade() == 1)
            {
                txt_success_ratio.SetText(string.Format(MultiLangTable.GetString("GUARDIAN_ENCHANT_SUCCESS_PROB"), RefConfig.GetInstance().GetInt("guardian_enchant_prob_diff1")));
            }
            else if (select_guardian.GetGrade() - g.GetGrade() == 2)
            {
                txt_success_ratio.SetText(string.Format(MultiLangTable.GetString("GUARDIAN_ENCHANT_SUCCESS_PROB"), RefConfig.GetInstance().GetInt("guardian_enchant_prob_diff2")));
            }
            else if (select_guardian.GetGrade() - g.GetGrade() == 3)
            {
                txt_success_ratio.SetText(string.Format(MultiLangTable.GetString("GUARDIAN_ENCHANT_SUCCESS_PROB"), RefConfig.GetInstance().GetInt("guardian_enchant_prob_diff3")));
            }
            else if (select_guardian.GetGrade() - g.GetGrade() == 4)
            {
                txt_success_ratio.SetText(string.Format(MultiLangTable.GetString("GUARDIAN_ENCHANT_SUCCESS_PROB"), RefConfig.GetInstance().GetInt("guardian_enchant_prob_diff4")));
            }
            else if (select_guardian.GetGrade() - g.GetGrade() == 5)
            {
                txt_success_ratio.SetText(string.Format(MultiLangTable.GetString("GUARDIAN_ENCHANT_SUCCESS_PROB"), RefConfig.GetInstance().GetInt("guardian_enchant_prob_diff5")));
            }
        }

        /// <summary>
        /// Places soul stone stack i as the main material for level growth. Like SetMatGuardian, it
        /// first clears the box's material mark on the previous occupant. The price is set to 0
        /// because this path spends stones, not gold. The button turns on unless the guardian is
        /// already at its level cap.
        /// </summary>
        public void SetMatGuardianStone(GameItem i)
        {
            if (VersionConfig.IsPatchApplied("renewal_guardian_ui"))
            {
                if (mat_slot.GetGuardian() != null)
                    UI_GuardianBoxV2.instance.SetUseMatarialGuardian(mat_slot.GetGuardian(), false);
                if (mat_slot.GetGuardianStone() != null)
                    UI_GuardianBoxV2.instance.SetUseMatarialItem(mat_slot.GetGuardianStone(), false);
                UI_GuardianBoxV2.instance.SetUseMatarialItem(i, true);
            }
            else
            {
                if (mat_slot.GetGuardian() != null)
                    UI_GuardianBox.instance.SetUseMatarialGuardian(mat_slot.GetGuardian(), false);
                if (mat_slot.GetGuardianStone() != null)
                    UI_GuardianBox.instance.SetUseMatarialItem(mat_slot.GetGuardianStone(), false);

                UI_GuardianBox.instance.SetUseMatarialItem(i, true);
            }

            mat_slot.Setup(i);
            // The stack count label is shown only when more than one stone remains; a single stone
            // shows no count.
            if (i.Count > 1)
            {
                mat_slot.txt_item_count.gameObject.SetActive(true);
            }
            else
            {
                mat_slot.txt_item_count.gameObject.SetActive(false);
            }

            enchant_price = 0;
            btn_mat_remove.gameObject.SetActive(true);
            txt_enchant_desc.gameObject.SetActive(true);
            txt_enchant_point.gameObject.SetActive(false);

            cost_root.gameObject.SetActive(false);
            btn_root.gameObject.SetActive(true);

            if (select_guardian.Level >= select_guardian.MaxLevel)
            {
                txt_btn_enchant.SetText(MultiLangTable.GetString("GUARDIAN_BTN_LEVEL_ENCHANT_MAX"));
                frame_btn_enchant.SetShader(Shader.Find("DSCommon/UI/Grayscale")); // 비활성화 시퍈이더
                btn_enchant.btn_enable = false;
            }
            else
            {
                txt_btn_enchant.SetText(MultiLangTable.GetString("GUARDIAN_BTN_USE_SOUL_STONE"));
                frame_btn_enchant.SetShader(Shader.Find("DSCommon/UI/Basic"));
                btn_enchant.btn_enable = true;
            }
        }

        public override void Update()
        {
            base.Update();
        }
        
        /// <summary>
        /// Set by the tutorial action so OnEnchant can report progress to it; null outside the
        /// tutorial.
        /// </summary>
        public void SetTutorialCallback(TA_EnchantGuardian tc)
        {
            this.tutorial_callback = tc;
        }
        
        /// <summary>
        /// Enchant button handler, run as a coroutine. It checks the exceed stone and the gold,
        /// raises the input layer so nothing else can be pressed, then branches. A guardian
        /// material, or any exceed, sends an enchant, beyond or exceed request. A soul stone sends
        /// a growth request. Each branch plays its effects with fixed waits and lowers the input
        /// layer again before finishing. Early exits after the layer was raised lower it first.
        /// Exits before that point leave it untouched.
        /// </summary>
        IEnumerator OnEnchant(ButtonControl b)
        {
            if (enchant_type == EnchantType.LevelExceed)
            {
                if(mat_sub_slot.GetGuardianStone() == null)
                {
                    UI_Popup.Spawn_CommonAlert(MultiLangTable.GetString("POPUP_GUARDIN_LEVEL_EXCEED_NEED_MORE_MATERIAL"));
                    yield break;
                }
            }
            // Gold is checked against the price chosen for the current target and material. A soul
            // stone set it to 0, so this check passes for growth.
            if (enchant_price > GarriNexSandBox.instance.GetGameUserInfo().Gold)
            {
                UI_Popup.Spawn_NotEnoughMoney(MultiLangTable.GetString("POPUP_NOT_ENOUGH_GOLD"), UI_CashShop.Category_Type.Gold);
                yield break;
            }

            // tutorial 진행 false
            if (tutorial_callback != null)
            {
                // Tells the tutorial that enchanting has started but not finished. The completion
                // report with 1 is at the end of the coroutine and is skipped by every early yield
                // break.
                tutorial_callback.OnEnchantFinished(0);
            }

            if (select_guardian != null || select_item != null)
            {
                // Blocks input on the panels below for the whole request and animation. Each path
                // below that ends the coroutine calls LayerDown to restore it.
                InputModule.LayerUp();

                UserQuest.Check_n_Complete(462, 0, 0);

                string org_name = null;

                string mat_name = string.Empty;
                int mat_type = 0;

                // Material name and type are collected only for the analytics events after a
                // successful request.
                if (enchant_type == EnchantType.LevelExceed)
                {
                    mat_name = mat_slot.GetGuardian().GetName_en();
                    mat_type = mat_slot.GetGuardian().GetGuardianType(); // 돌파에 쓰이는 수호석의 카테고리는 적용 안되므로 타겟 수호석 카테고리
                }
                else
                {
                    if (mat_slot.GetGuardian() != null)
                    {
                        mat_name = mat_slot.GetGuardian().GetName_en();
                        mat_type = mat_slot.GetGuardian().GetGuardianType();
                    }
                    else if (mat_slot.GetGuardianStone() != null)
                    {
                        mat_name = mat_slot.GetGuardianStone().GetName_en();
                        mat_type = mat_slot.GetGuardianStone().GetItemType();
                    }
                }

                JsonDic result = new JsonDic();
                // Exceed goes through this branch even when checked by mode, and it reads
                // mat_slot's guardian in the request. The guardian slot must be filled before
                // enchant is pressed.
                if (mat_slot.GetGuardian() != null || enchant_type == EnchantType.LevelExceed)
                {
                    switch (enchant_type)
                    {
                        case EnchantType.Normal:
                        case EnchantType.NormalGrowth:
                            yield return GarriNexSandBox.instance.EnchantGuardianReq(select_guardian.GuardianUid, mat_slot.GetGuardian().GuardianUid, result);
                            break;
                        case EnchantType.Beyond:
                            yield return GarriNexSandBox.instance.EnchantGuardianBeyondReq(select_guardian.GuardianUid, mat_slot.GetGuardian().GuardianUid, result);
                            break;
                        case EnchantType.LevelExceed:
                            RefGuardianLevelExceed.RefGuardianLevelExceed_Record exr = RefGuardianLevelExceed.GetInstance().GetLevelExceedInfo(select_guardian.GetGrade(), select_guardian.MaxLevel, select_guardian.GetGuardianType());
                            if(exr == null)
                            {
                                Debug.LogError(string.Format("exr is null - grade : {0}, max level : {1}, type : {2}", select_guardian.GetGrade(), select_guardian.MaxLevel, select_guardian.GetGuardianType()));
                            }
                            RefItems.RefItems_Record item = RefItems.GetRefItem(exr.mat_item_ref_id);
                            long mat_item_uid = 0;

                            GameItem[] mats = GetPCData().GetInventory().GetDisplayList();
                            foreach(var mat in mats)
                            {
                                if(mat.RefId == exr.mat_item_ref_id)
                                {
                                    mat_item_uid = mat.ItemUid;
                                    break;
                                }
                            }

                            yield return GarriNexSandBox.instance.ExceedGuardianReq(select_guardian.GuardianUid, mat_slot.GetGuardian().GuardianUid, result);
                            break;
                    }

                    // The server answers "ok" for a processed request even when an enchant roll
                    // failed. Whether the enchant itself succeeded is decided separately below.
                    if (result.GetString("result") == "ok")
                    {
                        btn_mat_remove.gameObject.SetActive(false);
                        if (!VersionConfig.IsPatchApplied("guardian_evolve"))
                        {
                            UserQuest.Check_n_Complete(461, 0, 0);
                        }

                        if (enchant_type == EnchantType.LevelExceed)
                        {
                            GA_GarriNexEvent.WriteEvent_Economy_UseGold(ContentsType.GuardianExceed, select_guardian.GetName_en(), enchant_price);
                            GA_GarriNexEvent.WriteEvent_DiscardedGuardian(mat_name, mat_type, DiscardWhy._Material);
                            GA_GarriNexEvent.WriteEvent_ExceedGuardian(select_guardian.GetName_en(), mat_name);
                        }
                        else
                        {
                            GA_GarriNexEvent.WriteEvent_Economy_UseGold(ContentsType.EnhanceGuardian, select_guardian.GetName_en(), enchant_price);
                            GA_GarriNexEvent.WriteEvent_DiscardedGuardian(mat_name, mat_type, DiscardWhy._Material);
                            GA_GarriNexEvent.WriteEvent_EnhancedGuardian(select_guardian.GetName_en(), mat_name, string.Empty);
                        }

                        // Beyond and exceed count as successful whenever the request is ok. Normal
                        // and growth enchant read the server's "succeeded" flag, where 1 means
                        // success.
                        bool secessed = false;
                        switch (enchant_type)
                        {
                            case EnchantType.Beyond:
                            case EnchantType.LevelExceed:
                                secessed = true;
                                break;
                            default:
                                secessed = result.GetInt("succeeded") == 1;
                                break;
                        }
                        if (secessed)
                        {
                            // 돌파의 경우, 돌파석을 사용했을때도 재료 수호조각의 데이터는 받아오였기 때문에
                            // 돌파 성공했을때가 정확한 퀘스트의 timming이다.
                            if (VersionConfig.IsPatchApplied("guardian_evolve") && enchant_type != EnchantType.LevelExceed)
                                UserQuest.Check_n_Complete(461, 0, 0);


                            // Spawns a resource effect for each visible material slot, one by one,
                            // and points its gravity effects at effect_pivot so the particles fly
                            // into the target.
                            for (int mat_index = 0; mat_index < mat_slots.Length; ++mat_index)
                            {
                                if (mat_slots[mat_index].gameObject.activeSelf)
                                {
                                    Effect_BasicParam.AsyncSpawnResult ar_mat = new Effect_BasicParam.AsyncSpawnResult();
                                    yield return Effect_BasicParam.Spawn("ui_guardianenhance_resource",
                                        TelteLor.Scene.AssetType.etc, effect_mat[mat_index], effect_mat[mat_index], ar_mat);
                                    Effect_BasicParam ebp_mat = ar_mat.effect_result;
                                    ebp_mat.transform.localPosition = Vector3.zero;
                                    foreach (var ge in ebp_mat.gravity_effect)
                                    {
                                        ge.gravity_target = effect_pivot;
                                    }
                                }
                            }
                            yield return new WaitForSeconds(0.5f);
                            // After exceed, the main slot is cleared only when it holds no stone.
                            // Otherwise it is reset for every mode.
                            if (enchant_type == EnchantType.LevelExceed)
                            {
                                GameItem gi = mat_slot.GetGuardianStone();
                                if (gi == null)
                                {
                                    mat_slot.Init();
                                    mat_slot.board.SetTexture(tex_default_slot_board);
                                }
                            }
                            else
                            {
                                mat_slot.Init();
                                mat_slot.board.SetTexture(tex_default_slot_board);
                            }

                            switch(enchant_type)
                            {
                                case EnchantType.Beyond:
                                    Effect_BasicParam.Spawn("ui_guardianenhance_transcendence", TelteLor.Scene.AssetType.etc, effect_pivot, effect_pivot);
                                    yield return new WaitForSeconds(1f);
                                    break;
                                case EnchantType.LevelExceed:
                                    Effect_BasicParam.Spawn("ui_guardianenhance_exceed_us", TelteLor.Scene.AssetType.etc, effect_pivot, effect_pivot);
                                    yield return new WaitForSeconds(1f);
                                    break;
                                default:
                                    Effect_BasicParam.Spawn("ui_guardianenhance_success", TelteLor.Scene.AssetType.etc, effect_pivot, effect_pivot);
                                    yield return new WaitForSeconds(1f);
                                    break;
                            }
                            // The wait covers the main effect before the result banner shows.
                            // Normal success totals about 1.5 + 1 + 3.3 seconds after the request
                            // returns.
                            yield return new WaitForSeconds(3.3f);
                            if (enchant_type != EnchantType.LevelExceed)
                            {
                                result_success.SetActive(true);
                                // Restarts the DelayStart children so the banner animation replays
                                // each time it is shown.
                                foreach (var d in result_success.gameObject.GetComponentsInChildren<DelayStart>())
                                {
                                    d.Start();
                                }
                            }

                            // Rebuilds the panel so level, stats, cost and slots reflect the
                            // server's new guardian data before the bonus labels animate.
                            SetTargetGuardian(select_guardian, enchant_type);
                            if (VersionConfig.IsPatchApplied("renewal_guardian_ui"))
                                UI_GuardianBoxV2.instance.guardian.Refresh(false);
                            else
                                UI_GuardianBox.instance.guardian.CheckOnlyRevision();

                            // Started separately, so the label animations run while this coroutine
                            // goes on to decide whether to stay open.
                            StartCoroutine(StartEnchantResultEffect());

                            // If the guardian can take another step of the same kind, the popup
                            // stays open in that mode. Otherwise, after a short pause, the box
                            // returns to its menu with this guardian selected, and the popup
                            // closes.
                            switch (enchant_type)
                            {
                                case EnchantType.LevelExceed:
                                    if (Guardian.CanLevelExceed(select_guardian))
                                    {
                                        // 계속할 수 있다면 아무튼 초기화는 필요하다.
                                    }
                                    else
                                    {
                                        yield return new WaitForSeconds(1f);
                                        if (VersionConfig.IsPatchApplied("renewal_guardian_ui"))
                                        {
                                            UI_GuardianBoxV2.instance.SetShowMenu(select_guardian);
                                        }
                                        else
                                        {
                                            UI_GuardianBox.instance.SetShowType(UI_GuardianBox.ShowType.Menu);
                                            UI_Guardian_Item guardian_slot = UI_GuardianBox.instance.guardian.FindGuardianSlotUid(select_guardian.GuardianUid);
                                            UI_GuardianBox.instance.guardian.OnSlotSelChanged(guardian_slot);
                                        }
                                        OnBtnClose(null);
                                    }
                                    break;
                                case EnchantType.Normal:
                                case EnchantType.NormalGrowth:
                                    if (Guardian.CanEnchant(select_guardian))
                                    {
                                        if (VersionConfig.IsPatchApplied("renewal_guardian_ui"))
                                            UI_GuardianBoxV2.instance.SetShowType(UI_Guardian_BoardV2.ShowType.Enchant);
                                        else
                                            UI_GuardianBox.instance.SetShowType(UI_GuardianBox.ShowType.Enchant);
                                    }
                                    else
                                    {
                                        if (VersionConfig.IsPatchApplied("renewal_guardian_ui"))
                                        {
                                            UI_GuardianBoxV2.instance.SetShowMenu(select_guardian);
                                        }
                                        else
                                        {
                                            UI_GuardianBox.instance.SetShowType(UI_GuardianBox.ShowType.Menu);
                                            UI_Guardian_Item guardian_slot = UI_GuardianBox.instance.guardian.FindGuardianSlotUid(select_guardian.GuardianUid);
                                            UI_GuardianBox.instance.guardian.OnSlotSelChanged(guardian_slot);
                                        }
                                        OnBtnClose(null);
                                    }
                                    break;
                                case EnchantType.Beyond:
                                    if (Guardian.CanTranscendence(select_guardian))
                                    {
                                        if (VersionConfig.IsPatchApplied("renewal_guardian_ui"))
                                            UI_GuardianBoxV2.instance.SetShowType(UI_Guardian_BoardV2.ShowType.Transcendence);
                                        else
                                            UI_GuardianBox.instance.SetShowType(UI_GuardianBox.ShowType.Transcendence);
                                    }
                                    else
                                    {
                                        if (VersionConfig.IsPatchApplied("renewal_guardian_ui"))
                                        {
                                            UI_GuardianBoxV2.instance.SetShowMenu(select_guardian);
                                        }
                                        else
                                        {
                                            UI_GuardianBox.instance.SetShowType(UI_GuardianBox.ShowType.Menu);
                                            UI_Guardian_Item guardian_slot = UI_GuardianBox.instance.guardian.FindGuardianSlotUid(select_guardian.GuardianUid);
                                            UI_GuardianBox.instance.guardian.OnSlotSelChanged(guardian_slot);
                                        }
                                        OnBtnClose(null);
                                    }
                                    break;
                            }
                        }
                        else
                        {
                            // Failed enchant roll: the fail effect plays, the material slot is
                            // emptied because the material was consumed, and after about 5 seconds
                            // the panel is rebuilt and the fail banner shown.
                            Effect_BasicParam.Spawn("ui_guardianenhance_fail", TelteLor.Scene.AssetType.etc, effect_pivot, effect_pivot);
                            if (VersionConfig.IsPatchApplied("renewal_guardian_ui"))
                                UI_GuardianBoxV2.instance.SetShowType(UI_Guardian_BoardV2.ShowType.Enchant);
                            else
                                UI_GuardianBox.instance.SetShowType(UI_GuardianBox.ShowType.Enchant);
                            yield return new WaitForSeconds(1f);
                            mat_slot.Init();
                            mat_slot.board.SetTexture(tex_default_slot_board);

                            yield return new WaitForSeconds(4f);
                            SetTargetGuardian(select_guardian, enchant_type);
                            result_fail.SetActive(true);
                        }
                    }
                    else
                    {
                        // A non-ok result shows the server's error code in a popup and ends early,
                        // so the tutorial completion report is not sent.
                        InputModule.LayerDown();

                        UI_Popup.Spawn_CommonSendReqError(result.GetString("result"));
                        yield break;
                    }
                }
                else if (mat_slot.GetGuardianStone() != null)
                {
                    result.Clear();
                    // Level before growth, kept to count how many levels the stone added and to
                    // step the labels up one level at a time.
                    int pre_level = select_guardian.Level;
                    string mat_item_name = mat_slot.GetGuardianStone().GetName_en();
                    // Growth request spending one item from the slot's soul stone stack on the
                    // target guardian.
                    yield return GarriNexSandBox.instance.GrowGuardianReq(2, select_guardian.GuardianUid, mat_slot.GetGuardianStone().ItemUid, result);
                    if (result.GetString("result") == "ok")
                    {
                        btn_mat_remove.gameObject.SetActive(false);
                        GA_GarriNexEvent.WriteEvent_EnhancedGuardian(select_guardian.GetName_en(), string.Empty, mat_item_name);

                        yield return Effect_BasicParam.Spawn("ui_guardianenhance_soul", TelteLor.Scene.AssetType.etc, effect_pivot, effect_pivot);
                        yield return new WaitForSeconds(1f);

                        // When the stack is used up, the slot is emptied. Otherwise it is set up
                        // again so its count reflects the server result.
                        if (mat_slot.GetGuardianStone().Count == 0)
                        {
                            mat_slot.Init();
                            mat_slot.board.SetTexture(tex_default_slot_board);
                            btn_mat_remove.gameObject.SetActive(false);
                        }
                        else
                        {
                            mat_slot.Setup(mat_slot.GetGuardianStone());
                        }

                        yield return new WaitForSeconds(0.5f);
                        Effect_BasicParam.AsyncSpawnResult ar2 = new Effect_BasicParam.AsyncSpawnResult();
                        yield return Effect_BasicParam.Spawn("ui_itemenhance_targetkeep02", TelteLor.Scene.AssetType.etc, keep_effect_pivot, keep_effect_pivot, ar2);
                        Effect_BasicParam ebp2 = ar2.effect_result;

                        // The guardian is read back from the user's guardian list after the
                        // request, so its level is the updated one.
                        Guardian result_guardian = GarriNexSandBox.instance.GetGameUserInfo().GetUserGuardianSlot().FindByUid(select_guardian.GuardianUid);
                        // Amount to animate, in bars: levels gained plus the fill of the new level
                        // unless it is the max. For example, going from level 4 to 6 with a 0.3
                        // ratio gives 2.3.
                        float garrinex_value = result_guardian.Level - pre_level;

                        if (result_guardian.Level < result_guardian.MaxLevel)
                        {
                            garrinex_value += select_guardian.GetExpRatio();
                        }

                        exp_gauge_glow.gameObject.SetActive(true);

                        if (garrinex_value > 0f)
                        {
                            // Speed scales with the amount so longer fills take about the same
                            // time. For example, 2.3 gives about 7.67. With nothing gained, a
                            // fixed speed of 10 is used and the loop below is skipped.
                            exp_gauge.speed = garrinex_value * 10f / 3f;
                            exp_gauge_glow.speed = exp_gauge.speed;
                        }
                        else
                        {
                            exp_gauge.speed = 10f;
                            exp_gauge_glow.speed = 10f;
                        }

                        exp_gauge.update_type = SpriteGauge.UpdateType.Time_n_Speed;
                        exp_gauge_glow.update_type = SpriteGauge.UpdateType.Time_n_Speed;

                        Guardian temp_guardian = new Guardian();
                        // Animates one bar per pass. For 2.3 it fills to 1 (level 5) and resets,
                        // fills to 1 (level 6) and resets, then fills to 0.3. Each full bar raises
                        // the level label and recomputes base attack and shield from a temporary
                        // guardian at that level.
                        while (garrinex_value > 0f)
                        {
                            float remain_value = (garrinex_value >= 1f) ? 1f : garrinex_value;
                            exp_gauge.target_gauge = remain_value;
                            exp_gauge_glow.target_gauge = remain_value;

                            // Waits frame by frame until the gauge reaches its target or becomes
                            // full.
                            while (true)
                            {
                                yield return 0;
                                if (exp_gauge.cur_gauge == 1f || exp_gauge.cur_gauge == exp_gauge.target_gauge)
                                    break;
                            }

                            if (remain_value == 1f)
                            {
                                pre_level++;
                                txt_level.SetText(string.Format("Level {0}/{1}", pre_level, result_guardian.MaxLevel));
                                temp_guardian.MakeForTemp(select_guardian.RefId, pre_level, pre_level, select_guardian.EnchantedLevel);
                                txt_force.SetText(temp_guardian.GetGuardianBaseAttack().ToString("N0"));
                                txt_shield.SetText(temp_guardian.GetGuardianBaseShield().ToString("N0"));

                                // The bar is reset to empty only when more filling follows, so the
                                // final full bar at max level stays full.
                                if (garrinex_value - 1f > 0f)
                                {
                                    exp_gauge.cur_gauge = 0f;
                                    exp_gauge_glow.cur_gauge = 0f;
                                }
                            }

                            garrinex_value = garrinex_value - 1f;

                            // When exactly one full bar remains, both gauges switch to
                            // proportional mode at speed 5 for the last fill.
                            if (garrinex_value == 1f)
                            {
                                exp_gauge.update_type = SpriteGauge.UpdateType.Speed_n_Proportion;
                                exp_gauge.speed = 5f;
                                exp_gauge_glow.update_type = SpriteGauge.UpdateType.Speed_n_Proportion;
                                exp_gauge_glow.speed = 5f;
                            }
                        }

                        // The keep effect is removed once the gauge finishes. The panel is then
                        // rebuilt from the guardian's real data, replacing the labels set during
                        // the animation.
                        UnityEngine.Object.Destroy(ebp2.gameObject);
                        SetTargetGuardian(select_guardian, enchant_type);

                        if (select_guardian.Level == select_guardian.MaxLevel)
                        {
                            exp_gauge_glow.gameObject.SetActive(true);
                        }

                        yield return Effect_BasicParam.Spawn("ui_itemenhance_target_complete", TelteLor.Scene.AssetType.etc, keep_effect_pivot, keep_effect_pivot);
                        TelteLor.Audio.SoundEffectModule.PlayFromResources("audio_common/blacksmith@upgade_complete");

                        // Reaching the level cap plays the finish effect and closes the popup.
                        // With the old box, it first goes back to the menu with this guardian
                        // selected.
                        if (select_guardian.Level == select_guardian.MaxLevel)
                        {
                            yield return Effect_BasicParam.Spawn("ui_enhancebar_finish", TelteLor.Scene.AssetType.etc, exp_gauge.transform, exp_gauge.transform);
                            yield return new WaitForSeconds(0.5f);
                            exp_gauge_glow.gameObject.SetActive(false);
                            yield return new WaitForSeconds(1f);
                            if (VersionConfig.IsPatchApplied("renewal_guardian_ui"))
                            {
                                // 개편시 강화가 끝나면 강화창으로 돌아갈 필요 없이 인벤토리로 넘어감.
                            }
                            else
                            {
                                UI_GuardianBox.instance.SetShowType(UI_GuardianBox.ShowType.Menu);
                                UI_Guardian_Item guardian_slot = UI_GuardianBox.instance.guardian.FindGuardianSlotUid(select_guardian.GuardianUid);
                                UI_GuardianBox.instance.guardian.OnSlotSelChanged(guardian_slot);
                            }
                            OnBtnClose(null);
                        }
                        else if (mat_slot.GetGuardianStone() != null)
                        {
                            SetTargetGuardian(select_guardian, enchant_type);
                            SetMatGuardianStone(mat_slot.GetGuardianStone());
                        }
                    }
                    else
                    {
                        InputModule.LayerDown();
                        UI_Popup.Spawn_CommonSendReqError(result.GetString("result"));
                        yield break;
                    }
                }
                else
                {
                    InputModule.LayerDown();
                    yield break;
                }

                InputModule.LayerDown();
            }
            // tutorial 진행 true
            if (tutorial_callback != null)
            {
                tutorial_callback.OnEnchantFinished(1);
            }
        }

        /// <summary>
        /// Removes the main material. It clears the box's used mark on the guardian, or else on the
        /// stone, empties the slot, returns the step to ReadyTarget, and hides the success rate,
        /// remove button and cost. The enchant button's state is not changed here.
        /// </summary>
        void OnCancelMaterial(ButtonControl b)
        {
            if(VersionConfig.IsPatchApplied("renewal_guardian_ui"))
            {
                if (mat_slot.GetGuardian() != null)
                {
                    UI_GuardianBoxV2.instance.SetUseMatarialGuardian(mat_slot.GetGuardian(), false);
                }
                else if (mat_slot.GetGuardianStone() != null)
                {
                    UI_GuardianBoxV2.instance.SetUseMatarialItem(mat_slot.GetGuardianStone(), false);
                }
            }
            else
            {
                if (mat_slot.GetGuardian() != null)
                {
                    UI_GuardianBox.instance.SetUseMatarialGuardian(mat_slot.GetGuardian(), false);
                }
                else if (mat_slot.GetGuardianStone() != null)
                {
                    UI_GuardianBox.instance.SetUseMatarialItem(mat_slot.GetGuardianStone(), false);
                }
            }

            mat_slot.Init();
            mat_slot.board.SetTexture(tex_default_slot_board);
            cur_step = EnchantStep.ReadyTarget;
            txt_success_ratio.gameObject.SetActive(false);
            txt_enchant_point.gameObject.SetActive(true);
            txt_enchant_desc.gameObject.SetActive(true);
            btn_mat_remove.gameObject.SetActive(false);
            cost_root.gameObject.SetActive(false);
        }

        /// <summary>
        /// Hides the popup and hands control back to the guardian box. The V2 box restores the
        /// selection to this guardian and shows summon and equip. The old box returns to its menu
        /// below LEGEND grade, and otherwise opens the fusion growth view for the guardian.
        /// OnEnchant also calls it with a null button. It reads select_guardian, so it needs a
        /// target set.
        /// </summary>
        void OnBtnClose(ButtonControl b)
        {
            Hide();

            if (VersionConfig.IsPatchApplied("renewal_guardian_ui"))
            {
                UI_GuardianBoxV2.instance.equip_manager.RestoreSelection(GetTargetGuardian());
                UI_GuardianBoxV2.instance.ShowSummonAndEquip();
            }
            else
            {
                if (select_guardian.GetGrade() < StaticDataType.Guardian.GuardianGrade.LEGEND)
                {
                    UI_GuardianBox.instance.SetShowType(UI_GuardianBox.ShowType.Menu, target_slot.GetGuardian());
                }
                else
                {
                    UI_GuardianFusion.instance.ShowGrowth();
                    UI_GuardianFusion.instance.SetTargetGuardian(select_guardian);
                    UI_GuardianBox.instance.SetShowType(UI_GuardianBox.ShowType.GrowUp);
                }
            }
        }

        /// <summary>
        /// Lets outside flow code read the step. In this class only Show and SetInitStep set None,
        /// and SetTargetGuardian and OnCancelMaterial set ReadyTarget.
        /// </summary>
        public EnchantStep GetEnchantStep()
        {
            return cur_step;
        }

        public void SetInitStep()
        {
            cur_step = EnchantStep.None;
        }

        public void SetReadyTarget()
        {
            cur_step = EnchantStep.ReadyTarget;
        }

        public void SetReadyWait()
        {
            cur_step = EnchantStep.ReadyWait;
        }

        public void SetReadyMaterial()
        {
            cur_step = EnchantStep.ReadyMaterial;
        }

        public Guardian GetTargetGuardian()
        {
            return select_guardian;
        }

        public GameItem GetTargetItem()
        {
            return select_item;
        }

        /// <summary>
        /// Shows the max level and both bonus labels and replays each one's Animation component, so
        /// each of the three labels needs one. The final 3 second wait only delays the coroutine's
        /// end.
        /// </summary>
        public IEnumerator StartEnchantResultEffect()
        {
            txt_max_lv.gameObject.SetActive(true);
            txt_force_add.gameObject.SetActive(true);
            txt_shield_add.gameObject.SetActive(true);

            txt_force_add.gameObject.GetComponent<Animation>().Play();
            txt_shield_add.gameObject.GetComponent<Animation>().Play();
            txt_max_lv.gameObject.GetComponent<Animation>().Play();
            yield return new WaitForSeconds(3f);
        }

        /// <summary>
        /// Serializable helper for a help popup whose parts are assigned in the inspector.
        /// </summary>
        [Serializable]
        public class PopupHelp
        {
            public Transform popup_help;

            public TextLabel txt_title;
            public TextLabel txt_desc;

            public ButtonControl btn_ok;

            /// <summary>
            /// Opening pushes btn_ok onto the local back-button stack so the back key closes this
            /// popup first, and puts it on the current input layer. Closing pops it, so every open
            /// call needs a matching close to keep the stack balanced.
            /// </summary>
            public void SetActivate(bool active)
            {
                if (active)
                {
                    AlphaFader.PushLocalBackButtonDepth(btn_ok);
                    btn_ok.SetInputLayer(InputModule.layer);
                }
                else
                {
                    AlphaFader.PopLocalBackButtonDepth(btn_ok);
                }

                popup_help.gameObject.SetActive(active);
            }

            /// <summary>
            /// Sets the title and body text. The popup is shown separately with SetActivate.
            /// </summary>
            public void SetHelp(string title, string desc)
            {
                txt_title.SetText(title);
                txt_desc.SetText(desc);
            }
        }

        /// <summary>
        /// Enchant flow steps, stored in cur_step and exposed through GetEnchantStep and the
        /// Set*Step methods.
        /// </summary>
        public enum EnchantStep
        {
            None, ReadyTarget, ReadyWait, ReadyMaterial, Result
        }

        /// <summary>
        /// Modes chosen in SetTargetGuardian. Beyond is the transcendence step, and LevelExceed
        /// raises the guardian's level cap.
        /// </summary>
        public enum EnchantType
        {
            Normal, NormalGrowth, Beyond, LevelExceed
        }
    }
} // namespace end
