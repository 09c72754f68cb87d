/*
 * Runs a popup in which a rune item is enchanted by consuming material runes, and then animates
 * the result. The panel is a lazily created singleton. SetTargetItem picks the rune and clears the
 * slots. SetMatGameItem fills the first empty slot and marks that item as in use in the guardian
 * box. BuildCost prices the current materials and enables or disables the enchant button.
 * OnBtnEnchant checks gold, sends the request, plays the material, gauge and option-unlock
 * effects, and then resets the panel to the returned item. Patch flags choose between the old and
 * the renewed guardian box screens.
 */
namespace GarriNex.MainUI
{
    using TelteLor;
    using TelteLor.MiniJSON;
    using TelteLor.Scene;
    using TelteLor.UI;
    using GarriNex.Effect;
    using GarriNex.Popup;
    using GarriNex.SandBox;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    public class UI_RuneEnchant : PopupPanel
    {
        /// <summary>
        /// Slot that shows the rune being enchanted; it is filled together with target_item in
        /// SetTargetItem.
        /// </summary>
        public UI_Enchant_MatSlot equip_slot;
        /// <summary>
        /// Material slots, kept packed from index 0 by RearrangeMatSlots; OnBtnEnchant reads
        /// indices 0 to 2, so at least three slots are expected.
        /// </summary>
        public UI_Enchant_MatSlot[] mat_slots;
        public Texture tex_empty_mat_board;
        public Transform target_effect_root;
        /// <summary>
        /// Per-slot effect anchors; they are indexed in step with mat_slots, so they need at least
        /// as many entries.
        /// </summary>
        public Transform[] effect_pivot;
        /// <summary>
        /// Anchors for the option unlock effect at levels 5, 10, 15 and 20, indexed 0 to 3.
        /// </summary>
        public Transform[] option_effect_pivot;
        public TargetSlotDesc target_item;
        public ButtonControl btn_close;
        public ButtonControl btn_enchant;
        public ButtonControl btn_help;
        public TextLabel txt_btn_enchant;
        public FrameBoard board_btn_enchant;
        public TextLabel txt_cost;
        /// <summary>
        /// Gold price of the current materials; BuildCost derives it, and PullOutAll and
        /// SetTargetItem reset it to 0.
        /// </summary>
        private long cost;
        private Guardian target_guardian;
        /// <summary>
        /// Stage of the enchant flow as reported by GetEnchantStep; SetMatGameItem, SetTargetItem
        /// and SetReadyMaterial set it.
        /// </summary>
        private UI_GuardianEnchant.EnchantStep step;
        private static UI_RuneEnchant _instance;

        /// <summary>
        /// Coroutine for the enchant button. Input is blocked from LayerUp until every later exit
        /// path calls LayerDown. Values that the animation later needs (material uids and names,
        /// the old level, the old options 2 to 5) are captured before the request, because the
        /// slots are emptied and the item is replaced afterwards.
        /// </summary>
        public IEnumerator OnBtnEnchant(ButtonControl btn)
        {
            // The gold check happens before LayerUp, so returning here leaves the input layer
            // untouched.
            if (this.cost > GarriNexSandBox.instance.GetGameUserInfo().Gold)
            {
                UI_Popup.Spawn_NotEnoughMoney(MultiLangTable.GetString("POPUP_NOT_ENOUGH_GOLD"), UI_CashShop.Category_Type.Gold, 0);
                yield break;
            }
            InputModule.LayerUp();
            JsonDic result = new JsonDic();
            // A uid of 0 marks an empty slot; the request and the effect loop both treat 0 as "no
            // material".
            long[] mat_item_uid = new long[this.mat_slots.Length];
            for (int i = 0; i < this.mat_slots.Length; i++)
            {
                mat_item_uid[i] = this.mat_slots[i].IsEmpty() ? 0L : this.mat_slots[i].game_item.ItemUid;
            }
            int enchant_val_old = this.target_item.target_item.EnchantedLevel;
            string target_i_name = this.target_item.target_item.GetName_en();
            List<string> mat_names = new List<string>();
            foreach (UI_Enchant_MatSlot mat_slot in this.mat_slots)
            {
                if (!mat_slot.IsEmpty())
                {
                    mat_names.Add(mat_slot.game_item.GetName_en());
                }
            }
            Dictionary<short, GameItemOption> old_option = new Dictionary<short, GameItemOption>();
            // Snapshot of unlockable options 2 to 5, used later to tell whether a level milestone
            // newly added or activated an option.
            for (short option_index = 2; option_index <= 5; option_index++)
            {
                GameItemOption op = this.target_item.target_item.GetItemOption(option_index);
                if (op != null)
                {
                    old_option.Add(option_index, op);
                }
            }
            GameItem rune_item = null;
            long guardian_uid = (this.target_guardian != null) ? this.target_guardian.GuardianUid : 0L;
            yield return GarriNexSandBox.instance.EnchantRuneItemReq(guardian_uid, this.target_item.target_item.ItemUid, mat_item_uid[0], mat_item_uid[1], mat_item_uid[2], result);
            // On any result other than "ok", input is unblocked and the panel closes before the
            // error popup is shown.
            if (result.GetString("result") != "ok")
            {
                InputModule.LayerDown();
                this.OnBtnClose(btn);
                UI_Popup.Spawn_CommonSendReqError(result.GetString("result"));
                yield break;
            }
            // Each consumed material produces one enchant event and one discard event under the
            // target's English name.
            foreach (string mat in mat_names)
            {
                GA_GarriNexEvent.WriteEvent_RuneEnchant(target_i_name, mat);
                GA_GarriNexEvent.WriteEvent_DiscardRune(mat, DiscardWhy._Material);
            }
            GA_GarriNexEvent.WriteEvent_Economy_UseGold(ContentsType.RuneEnchant, target_i_name, this.cost);
            JsonDic json_rune_item = result.GetDic("_items");
            Effect_BasicParam.AsyncSpawnResult ar1 = new Effect_BasicParam.AsyncSpawnResult();
            Effect_BasicParam ebp1 = null;
            // For each filled slot, an effect is spawned at that slot's pivot and its gravity
            // effects are aimed at the target, and after 0.2 seconds the slot is cleared. The
            // target keep effect is spawned once, on the first material.
            for (int uid_index = 0; uid_index < mat_item_uid.Length; uid_index++)
            {
                if (mat_item_uid[uid_index] == 0L)
                {
                    continue;
                }
                Effect_BasicParam.AsyncSpawnResult ar_res = new Effect_BasicParam.AsyncSpawnResult();
                yield return Effect_BasicParam.Spawn("ui_runeenhance_resource_us", AssetType.etc, this.effect_pivot[uid_index], this.effect_pivot[uid_index], ar_res);
                Effect_BasicParam ebp_res = ar_res.effect_result;
                ebp_res.transform.localPosition = Vector3.zero;
                foreach (GravityEffect ge in ebp_res.gravity_effect)
                {
                    ge.gravity_target = this.target_effect_root;
                }
                yield return new WaitForSeconds(0.2f);
                this.mat_slots[uid_index].MakeEmpty();
                this.mat_slots[uid_index].board.SetTexture(this.tex_empty_mat_board);
                if (ebp1 == null)
                {
                    yield return Effect_BasicParam.Spawn("ui_GuardianEnhance_targetkeep01_us", AssetType.etc, this.target_effect_root, this.target_effect_root, ar1);
                    ebp1 = ar1.effect_result;
                }
            }
            // The guardian box is refreshed right after the materials are consumed, before the
            // gauge animation, and again at the end.
            if (VersionConfig.IsPatchApplied("renewal_guardian_ui"))
            {
                UI_GuardianBoxV2.instance.guardian.Refresh(false);
            }
            else
            {
                UI_GuardianBox.instance.guardian.RefreshGuardian();
            }
            rune_item = new GameItem();
            rune_item.Parse(json_rune_item);
            // Number of levels gained by this request, e.g. old level 3 and new level 5 give 2.
            int val_enchanted = rune_item.EnchantedLevel - enchant_val_old;
            yield return new WaitForSeconds(1f);
            float after_ratio = 1f;
            // Fraction of the way to the next level after enchanting; it stays 1 at max level.
            // Example: table exp 100 for key 0, 250 for key 1 and item Exp 175 give next_exp 150
            // and cur_exp 75, so the ratio is 0.5. At level 0 the base exp is taken as 0.
            if (rune_item.EnchantedLevel < rune_item.MaxEnchantableLevel)
            {
                long cur_exp = (rune_item.EnchantedLevel > 0) ? RefEnchantLevelExp.GetInstance()._table_data[rune_item.GetItemGarrinexDataKey(0)].exp : 0L;
                long next_exp = RefEnchantLevelExp.GetInstance()._table_data[rune_item.GetItemGarrinexDataKey(1)].exp;
                next_exp -= cur_exp;
                cur_exp = rune_item.Exp - cur_exp;
                after_ratio = (cur_exp == 0L) ? 0f : (((float) cur_exp) / ((float) next_exp));
            }
            this.target_item.exp_gauge_deco.gameObject.SetActive(true);
            bool op_opend = false;
            Effect_BasicParam.AsyncSpawnResult ar2 = new Effect_BasicParam.AsyncSpawnResult();
            yield return Effect_BasicParam.Spawn("ui_GuardianEnhance_targetkeep02_us", AssetType.etc, this.target_effect_root, this.target_effect_root, ar2);
            Effect_BasicParam ebp2 = ar2.effect_result;
            // Runs val_enchanted + 1 times. Each gained level fills the gauge to 1 and bumps the
            // shown level, and the last pass fills it only to after_ratio. Example: gaining 2
            // levels fills to 1, 1, then after_ratio.
            while (val_enchanted >= 0)
            {
                float remain_value = (val_enchanted > 0) ? 1f : after_ratio;
                this.target_item.exp_gauge.target_gauge = remain_value;
                this.target_item.exp_gauge_deco.target_gauge = remain_value;
                // Waits frame by frame until the gauge reaches 0.92 or hits its target, so a full
                // fill does not wait for the last few percent.
                do
                {
                    yield return 0;
                }
                while ((this.target_item.exp_gauge.cur_gauge < 0.92f) && (this.target_item.exp_gauge.cur_gauge != this.target_item.exp_gauge.target_gauge));
                if (val_enchanted > 0)
                {
                    enchant_val_old++;
                    string enchetedpoint = MultiLangTable.GetString("GUARDIAN_DESC_LEVEL", new object[] { enchant_val_old, this.target_item.target_item.MaxEnchantableLevel });
                    this.target_item.txt_enchanted.SetText(enchetedpoint);
                    // The gauges are reset to empty for the next level; option 1 in options[0] is
                    // refreshed at every level.
                    this.target_item.exp_gauge.SetGaugeNow(0f);
                    this.target_item.exp_gauge_deco.SetGaugeNow(0f);
                    this.target_item.options[0].Setup(rune_item.GetItemOption(1), enchant_val_old);
                    int op_effect_index = -1;
                    GameItemOption new_op = null;
                    // Milestones map to options: level 5 gives unlock_index 0 and option 2, and
                    // level 20 gives unlock_index 3 and option 5. Example: level 10 gives option
                    // 3, pivot 1 and options[2].
                    if ((enchant_val_old == 5) || (enchant_val_old == 10) || (enchant_val_old == 15) || (enchant_val_old == 20))
                    {
                        int unlock_index = (enchant_val_old / 5) - 1;
                        short option_no = (short) (unlock_index + 2);
                        new_op = rune_item.GetItemOption(option_no);
                        if (new_op != null)
                        {
                            GameItemOption old_op;
                            // The effect plays only when the option was absent before, or when it
                            // was not active (status 1) and now is.
                            if (!old_option.TryGetValue(option_no, out old_op) || (((byte) old_op.activation_status != 1) && ((byte) new_op.activation_status == 1)))
                            {
                                op_effect_index = unlock_index;
                            }
                        }
                    }
                    if (op_effect_index >= 0)
                    {
                        op_opend = true;
                        Effect_BasicParam.Spawn("ui_rune_unleash_us", AssetType.etc, this.option_effect_pivot[op_effect_index], this.option_effect_pivot[op_effect_index], null);
                        yield return new WaitForSeconds(0.5f);
                        // When the unlock lands on the final level, the deco gauge is hidden and a
                        // bar finish effect is played.
                        if (rune_item.EnchantedLevel == enchant_val_old)
                        {
                            this.target_item.exp_gauge_deco.gameObject.SetActive(false);
                            Effect_BasicParam.Spawn("ui_enhancebar_finish", AssetType.etc, this.target_item.exp_gauge.transform, this.target_item.exp_gauge.transform, null);
                        }
                        this.target_item.options[op_effect_index + 1].Setup(new_op, enchant_val_old);
                    }
                    if (enchant_val_old > 0)
                    {
                        this.target_item.txt_icon_enchant.gameObject.SetActive(true);
                        this.target_item.txt_icon_enchant.SetText($"+{enchant_val_old}");
                    }
                }
                val_enchanted--;
            }
            // An extra half second lets an unlock effect finish before the keep effects are
            // destroyed.
            if (op_opend)
            {
                yield return new WaitForSeconds(0.5f);
            }
            if (ebp1 != null)
            {
                UnityEngine.Object.Destroy(ebp1.gameObject);
            }
            if (ebp2 != null)
            {
                UnityEngine.Object.Destroy(ebp2.gameObject);
            }
            Effect_BasicParam.Spawn("ui_GuardianEnhance_target_complete_us", AssetType.etc, this.target_effect_root, this.target_effect_root, null);
            // Clears the materials and shows the returned item, so the panel reflects the server's
            // level, exp and options.
            this.PullOutAll();
            this.SetTargetItem(rune_item, this.target_guardian);
            if (VersionConfig.IsPatchApplied("renewal_guardian_ui"))
            {
                UI_GuardianBoxV2.instance.guardian.Refresh(false);
            }
            else
            {
                UI_GuardianBox.instance.guardian.RefreshGuardian();
            }
            InputModule.LayerDown();
            // When the rune reached its max level, the panel closes after a second instead of
            // staying open for more enchanting.
            if (this.target_item.target_item.EnchantedLevel == this.target_item.target_item.MaxEnchantableLevel)
            {
                yield return new WaitForSeconds(1f);
                this.OnBtnClose(btn);
                yield break;
            }
            this.SetTargetItem(rune_item, this.target_guardian);
        }

        /// <summary>
        /// Sums a gold price over the filled material slots, then styles the enchant button: a cost
        /// of 0 disables it and shows it grayscale, and "- " is shown in place of the number.
        /// </summary>
        private void BuildCost()
        {
            this.cost = 0L;
            // Renewed pricing: each material adds its value (ref enchant_exp or coin value, plus
            // its Exp), scaled by a penalty looked up by grade gap. Example: target grade 5 and
            // material grade 3 give a gap of 2; if no record exists, the rate stays 1.
            if (VersionConfig.IsPatchApplied("renewal_growth"))
            {
                UI_Enchant_MatSlot[] mat_slots = this.mat_slots;
                int index = 0;
                int length = mat_slots.Length;
                while (index < length)
                {
                    UI_Enchant_MatSlot slot = mat_slots[index];
                    if (slot.game_item != null)
                    {
                        float pv = 0f;
                        if (VersionConfig.IsPatchApplied("improve_enchant"))
                        {
                            pv = slot.game_item.GetRefItem().enchant_exp + slot.game_item.Exp;
                        }
                        else
                        {
                            pv = slot.game_item.GetCoinBasedValue() + slot.game_item.Exp;
                        }
                        float penaltyRate = 1f;
                        // The difference is cast to sbyte, so a material of higher grade gives a
                        // negative gap.
                        sbyte grade_gap = (sbyte) (this.target_item.target_item.GetGrade() - slot.game_item.GetGrade());
                        RefRuneEnchantPenalty.RefRuneEnchantPenalty_Record record = RefRuneEnchantPenalty.GetInstance().Get(grade_gap);
                        if (record != null)
                        {
                            penaltyRate = (float) record.penalty_rate;
                        }
                        pv *= penaltyRate;
                        // Each material's value is truncated separately before being added.
                        this.cost += (long) pv;
                    }
                    index++;
                }
            }
            else
            {
                // Legacy pricing: a factor of 0 means no cost, and the method returns before
                // updating the button or the label.
                float factor = RefConfig.GetInstance().GetFloat("rune_enchant_cost_factor");
                if (factor == 0f)
                {
                    return;
                }
                UI_Enchant_MatSlot[] mat_slots = this.mat_slots;
                int index = 0;
                int length = mat_slots.Length;
                while (index < length)
                {
                    UI_Enchant_MatSlot slot = mat_slots[index];
                    GameItem item = slot.game_item;
                    if (item != null)
                    {
                        RefRuneGradeInfo.RefRuneGradeInfo_Record grade_info = RefRuneGradeInfo.GetInstance().Get((byte) item.GetGrade());
                        if (grade_info != null)
                        {
                            // Price per material is factor raised to the target level, times the
                            // grade's enchant_cost, rounded half up. Example: factor 1.1, level 2
                            // and cost 100 give about 121.
                            float sv = Mathf.Pow(factor, (float) this.target_item.target_item.EnchantedLevel) * ((long) grade_info.enchant_cost);
                            this.cost += (long) (sv + 0.5f);
                        }
                    }
                    index++;
                }
            }
            if (this.cost == 0L)
            {
                this.txt_cost.SetColor(Color.red);
                this.btn_enchant.btn_enable = false;
                this.txt_btn_enchant.SetColor(Color.gray);
                this.board_btn_enchant.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
            }
            else
            {
                this.txt_cost.SetColor(Color.white);
                this.btn_enchant.btn_enable = true;
                this.txt_btn_enchant.SetColor(Color.white);
                this.board_btn_enchant.SetShader(Shader.Find("DSCommon/UI/Basic"));
            }
            if (this.cost <= 0L)
            {
                this.txt_cost.SetText("- ");
            }
            else
            {
                this.txt_cost.SetText(this.cost.ToString("N0"));
            }
        }

        public UI_GuardianEnchant.EnchantStep GetEnchantStep() => 
            this.step;

        public Guardian GetTargetGuardian() => 
            this.target_guardian;

        public GameItem GetTargetItem() => 
            this.target_item.target_item;

        /// <summary>
        /// Invoked once by name through SendMessage from the instance getter. It binds the buttons
        /// by method name, numbers and empties the slots, and leaves the panel inactive until Show.
        /// </summary>
        private void InitSingleton()
        {
            this.btn_close.SetCallback(base.gameObject, "OnBtnClose");
            this.btn_enchant.SetCallback(base.gameObject, "OnBtnEnchant");
            this.btn_help.SetCallback(base.gameObject, "OnBtnHelp");
            base.synced_back_button = this.btn_close;
            int slot_index = 0;
            foreach (UI_Enchant_MatSlot mat_slot in this.mat_slots)
            {
                mat_slot.SetSlotInfo(slot_index, UI_Enchant_MatSlot.Parent_Type.RuneEnchant);
                mat_slot.MakeEmpty();
                mat_slot.board.SetTexture(this.tex_empty_mat_board);
                slot_index++;
            }
            base.gameObject.SetActive(false);
        }

        public static bool IsValidInstance() => 
            (_instance != null);

        /// <summary>
        /// False when the singleton was never created, so callers can check it without creating the
        /// panel.
        /// </summary>
        public static bool IsVisible()
        {
            if (_instance == null)
            {
                return false;
            }
            return _instance.gameObject.activeSelf;
        }

        /// <summary>
        /// Stops at the first empty slot, which relies on the slots being packed from index 0 by
        /// RearrangeMatSlots.
        /// </summary>
        public bool IsMatedItem(GameItem gi)
        {
            foreach (UI_Enchant_MatSlot mat_slot in this.mat_slots)
            {
                if (mat_slot.IsEmpty())
                {
                    break;
                }
                if (mat_slot.game_item.ItemUid == gi.ItemUid)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// After a fade-out the panel is deactivated; after a fade-in its input layer is set to the
        /// current InputModule layer.
        /// </summary>
        private void OnFadeEnd(bool is_fade_out)
        {
            if (is_fade_out)
            {
                base.gameObject.SetActive(false);
            }
            else
            {
                BaseControl.SetInputLayer(base.transform, InputModule.layer);
            }
        }

        /// <summary>
        /// Hides the panel and returns the guardian box to its menu, keeping the focus on the
        /// guardian when there is one, otherwise on the rune.
        /// </summary>
        public void OnBtnClose(ButtonControl b)
        {
            this.Hide();
            if (VersionConfig.IsPatchApplied("renewal_guardian_ui"))
            {
                UI_GuardianBoxV2.instance.equip_manager.RestoreSelection(this.target_guardian, this.target_item.target_item);
                UI_GuardianBoxV2.instance.ShowSummonAndEquip();
            }
            else if (this.target_guardian != null)
            {
                UI_GuardianBox.instance.SetShowType(UI_GuardianBox.ShowType.Menu, this.target_guardian);
            }
            else if (this.target_item.target_item != null)
            {
                UI_GuardianBox.instance.SetShowType(UI_GuardianBox.ShowType.Menu, this.target_item.target_item);
            }
            else
            {
                UI_GuardianBox.instance.SetShowType(UI_GuardianBox.ShowType.Menu);
            }
        }

        public void OnBtnHelp(ButtonControl b)
        {
            UI_ContentsGuide.instance.ShowDirectGuide(10, 3, 0, 0);
        }

        /// <summary>
        /// Empties every slot and zeroes the cost, but neither clears the in-use marks in the
        /// guardian box nor restyles the button.
        /// </summary>
        public void PullOutAll()
        {
            UI_Enchant_MatSlot[] mat_slots = this.mat_slots;
            int index = 0;
            int length = mat_slots.Length;
            while (index < length)
            {
                UI_Enchant_MatSlot slot = mat_slots[index];
                slot.MakeEmpty();
                slot.board.SetTexture(this.tex_empty_mat_board);
                index++;
            }
            this.cost = 0L;
        }

        /// <summary>
        /// Unmarks the item in the guardian box before emptying the slot, then repacks the
        /// remaining materials and reprices them.
        /// </summary>
        public void PullOutMatslot(UI_Enchant_MatSlot slot)
        {
            if (slot.game_item != null)
            {
                if (VersionConfig.IsPatchApplied("renewal_guardian_ui"))
                {
                    UI_GuardianBoxV2.instance.SetUseMatarialItem(slot.game_item, false);
                }
                else
                {
                    UI_GuardianBox.instance.SetUseMatarialItem(slot.game_item, false);
                }
                slot.MakeEmpty();
                this.RearrangeMatSlots();
            }
        }

        /// <summary>
        /// Collects the filled items in order, clears all slots, and re-adds the items to the front
        /// slots. build_cost is false there so that the cost is computed once at the end.
        /// </summary>
        private void RearrangeMatSlots()
        {
            List<GameItem> item_list = new List<GameItem>();
            foreach (UI_Enchant_MatSlot mat_slot in this.mat_slots)
            {
                if (mat_slot.game_item != null)
                {
                    item_list.Add(mat_slot.game_item);
                }
            }
            this.PullOutAll();
            foreach (GameItem item in item_list)
            {
                this.SetMatGameItem(item, false);
            }
            this.BuildCost();
        }

        /// <summary>
        /// Puts the item into the first empty slot; when all slots are full the item is neither
        /// placed nor marked, yet the step still becomes ReadyTarget.
        /// </summary>
        public void SetMatGameItem(GameItem gi, bool build_cost)
        {
            for (int i = 0; i < this.mat_slots.Length; i++)
            {
                if (this.mat_slots[i].IsEmpty())
                {
                    this.mat_slots[i].Setup(gi);
                    if (VersionConfig.IsPatchApplied("renewal_guardian_ui"))
                    {
                        UI_GuardianBoxV2.instance.SetUseMatarialItem(gi, true);
                    }
                    else
                    {
                        UI_GuardianBox.instance.SetUseMatarialItem(gi, true);
                    }
                    break;
                }
            }
            if (build_cost)
            {
                this.BuildCost();
            }
            this.step = UI_GuardianEnchant.EnchantStep.ReadyTarget;
        }

        public void SetReadyMaterial()
        {
            this.step = UI_GuardianEnchant.EnchantStep.ReadyMaterial;
        }

        /// <summary>
        /// Resets the panel around a new target: it stores the owner, which may be null, clears the
        /// materials and cost, disables the enchant button, and switches the guardian box to its
        /// rune enchant view.
        /// </summary>
        public void SetTargetItem(GameItem tar_item, Guardian owner = null)
        {
            this.target_guardian = owner;
            this.target_item.Setup(tar_item);
            this.equip_slot.Setup(tar_item);
            this.step = UI_GuardianEnchant.EnchantStep.ReadyTarget;
            this.cost = 0L;
            if (this.cost <= 0L)
            {
                this.txt_cost.SetText("- ");
            }
            else
            {
                this.txt_cost.SetText(this.cost.ToString());
            }
            int slot_index = 0;
            foreach (UI_Enchant_MatSlot mat_slot in this.mat_slots)
            {
                mat_slot.SetSlotInfo(slot_index, UI_Enchant_MatSlot.Parent_Type.RuneEnchant);
                mat_slot.MakeEmpty();
                mat_slot.board.SetTexture(this.tex_empty_mat_board);
                slot_index++;
            }
            this.btn_enchant.btn_enable = false;
            this.txt_btn_enchant.SetColor(Color.gray);
            this.board_btn_enchant.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
            if (VersionConfig.IsPatchApplied("renewal_guardian_ui"))
            {
                UI_GuardianBoxV2.instance.SetShowType(UI_Guardian_BoardV2.ShowType.Rune_Enchant);
            }
            else
            {
                UI_GuardianBox.instance.SetShowType(UI_GuardianBox.ShowType.RuneEnchant);
            }
        }

        /// <summary>
        /// Activates the panel first, because the fade needs an active object; calling it again
        /// while visible does nothing.
        /// </summary>
        public void Show()
        {
            if (!base.gameObject.activeSelf)
            {
                base.gameObject.SetActive(true);
                base.FadeIn();
            }
        }

        /// <summary>
        /// Only starts the fade-out; OnFadeEnd deactivates the object when the fade finishes.
        /// </summary>
        public void Hide()
        {
            if (base.gameObject.activeSelf)
            {
                base.FadeOut();
            }
        }

        /// <summary>
        /// Lazy singleton: on first access it loads and instantiates the prefab, attaches it to the
        /// camera and initializes it. If the prefab has no UI_RuneEnchant component, null is
        /// returned and the next access tries again.
        /// </summary>
        public static UI_RuneEnchant instance
        {
            get
            {
                if (_instance == null)
                {
                    GameObject obj = (GameObject) UnityEngine.Object.Instantiate(Resources.Load("ui/UI_Rune_Enchant", typeof(GameObject)));
                    _instance = obj.GetComponent<UI_RuneEnchant>();
                    if (_instance != null)
                    {
                        MainUI_AttachData.AttachToCamera(_instance);
                        obj.SetActive(true);
                        _instance.name = "UI_RuneEnchant";
                        _instance.SendMessage("InitSingleton");
                    }
                }
                return _instance;
            }
        }

        [Serializable]
        public class TargetSlotDesc
        {
            public GameItem target_item;
            public TextLabel txt_name;
            public MeshSprite star;
            public TextLabel txt_icon_enchant;
            public TextLabel txt_enchanted;
            public SpriteGauge exp_gauge;
            public SpriteGauge exp_gauge_deco;
            public TextLabel txt_available_class;
            public TextLabel txt_socket_num;
            public UI_Guardian_Rune_option[] options;

            public void Refresh()
            {
                this.Setup(this.target_item);
            }

            /// <summary>
            /// A null item leaves the display unchanged. The gauge shows progress within the
            /// current level, clamped to 0 to 1 in table exp steps, and shows full at max level.
            /// options[0..4] show item options 1 to 5, so at least five option widgets are needed.
            /// </summary>
            public void Setup(GameItem gi)
            {
                if (gi != null)
                {
                    this.target_item = gi;
                    this.txt_name.SetText(gi.GetName());
                    this.star.SetRepeatCount(gi.GetGrade());
                    string str = MultiLangTable.GetString("GUARDIAN_DESC_LEVEL", new object[] { gi.EnchantedLevel, gi.MaxEnchantableLevel });
                    this.txt_enchanted.SetText(str);
                    if (gi.EnchantedLevel > 0)
                    {
                        this.txt_icon_enchant.gameObject.SetActive(true);
                        this.txt_icon_enchant.SetText($"+{gi.EnchantedLevel}");
                    }
                    else
                    {
                        this.txt_icon_enchant.gameObject.SetActive(false);
                    }
                    this.txt_available_class.SetText(Guardian.GetGuardianTypeName(gi.GetRefItem().available_class));
                    this.txt_socket_num.SetText(GameItem.GetRuneSlotNameString((byte) gi.GetRefItem().sub_type));
                    if (this.target_item.EnchantedLevel < this.target_item.MaxEnchantableLevel)
                    {
                        long exp = (this.target_item.EnchantedLevel <= 0) ? 0L : RefEnchantLevelExp.GetInstance()._table_data[this.target_item.GetItemGarrinexDataKey(0)].exp;
                        long next_exp = RefEnchantLevelExp.GetInstance()._table_data[this.target_item.GetItemGarrinexDataKey(1)].exp;
                        next_exp -= exp;
                        exp = this.target_item.Exp - exp;
                        exp = (long) Mathf.Clamp((float) exp, 0f, (float) next_exp);
                        if (exp == 0L)
                        {
                            this.exp_gauge.SetGaugeNow(0f);
                            this.exp_gauge_deco.SetGaugeNow(0f);
                        }
                        else
                        {
                            float rv = ((float) exp) / ((float) next_exp);
                            this.exp_gauge.SetGaugeNow(rv);
                            this.exp_gauge_deco.SetGaugeNow(rv);
                        }
                    }
                    else
                    {
                        this.exp_gauge.SetGaugeNow(1f);
                        this.exp_gauge_deco.SetGaugeNow(1f);
                    }
                    // The deco gauge stays hidden until OnBtnEnchant turns it on for the fill
                    // animation.
                    this.exp_gauge_deco.gameObject.SetActive(false);
                    for (int i = 0; i < 5; i++)
                    {
                        GameItemOption op = gi.GetItemOption((short) (i + 1));
                        this.options[i].Setup(op, gi.EnchantedLevel);
                    }
                }
            }
        }
    }
}
