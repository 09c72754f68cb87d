/*
 * Runs a popup where the player spends material guardians or stones on a target guardian, either
 * to grow its level through exp or, at max level, to evolve it to the next grade. Setup on the
 * lazily created singleton fills the target panel (GuardianInfo), picks the mode and lays out the
 * material slots. AddMaterial, taps on filled slots and RerangeMats then change the slots, and
 * BuildNextInfo recomputes cost and the exp preview on a temporary guardian. The action button
 * starts a coroutine that checks gold, sends the server request and plays the effects and the exp
 * gauge animation.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TelteLor;
using TelteLor.Scene;
using TelteLor.UI;
using TelteLor.MiniJSON;
using GarriNex.Effect;
using GarriNex.Popup;
using GarriNex.SandBox;

namespace GarriNex.MainUI
{
    /// <summary>
    /// A single popup object serves both modes; growth_type, cost and mat_slots are shared by every
    /// method below, so Setup must run before any AddMaterial, BuildNextInfo or RerangeMats call.
    /// </summary>
    public class UI_GuardianEvolution : PopupPanel
    {
        /// <summary>
        /// Mode of the popup, chosen by GetGrowthType from the target's level and stored in
        /// growth_type by Setup; every switch in this class branches on it.
        /// </summary>
        public enum GrowthType : int
        {
            Growth,
            Evolve,
        }

        /// <summary>
        /// Set to ReadyToTarget only by SetReadeyMaterial and back to WaitToSelect by Setup and
        /// AddMaterial(GameItem); it is exposed through GetStep and not read elsewhere in this
        /// class.
        /// </summary>
        public enum Step : int
        {
            ReadyToTarget,
            WaitToSelect,
        }

        #region Public Var
        public TextLabel txt_title;

        public TextLabel txt_desc;

        public ButtonControl btn_growth;

        public FrameBoard board_btn_growth;

        public TextLabel txt_btn_growth;

        public ButtonControl btn_close;

        /// <summary>
        /// Widgets and preview state for the target guardian; the baseline values stored by Refresh
        /// are what SetupNextGuardianExp compares its projected stats against.
        /// </summary>
        [System.Serializable]
        public class GuardianInfo
        {
            public TextLabel txt_name;

            public TextLabel txt_level;

            public TextLabel txt_enchance;

            public MeshSprite ms_star;

            public SpriteGauge sg_exp;

            public SpriteGauge sg_exp_glow;

            public TextLabel txt_type;

            public MeshSprite ms_type;

            public TextLabel txt_force;

            public TextLabel txt_shield;

            public TextLabel txt_cost;

            /// <summary>
            /// Baseline attack, shield and cost taken from temp_guardian at the end of Refresh;
            /// SetupNextGuardianExp colours its results green, white or red relative to these.
            /// </summary>
            int force;

            int shield;

            int cost;

            public TextLabel txt_force_add;

            public TextLabel txt_shield_add;

            public TextLabel txt_cost_add;

            public UI_Guardian_Item slot;

            public Transform root_compair_level;

            public TextLabel txt_pre_level;

            public SpriteGauge gauge_pre;

            public TextLabel txt_after_level;

            public SpriteGauge gauge_after;

            public Transform root_compair_grade;

            public Transform root_compair_arrow;

            public MeshSprite ms_pre_star;

            public MeshSprite ms_after_star;

            /// <summary>
            /// Preview copy of the target, rebuilt by Setup and changed by Refresh,
            /// SetupNextGuardianExp and the growth animation in the outer class through
            /// TempGuardian.
            /// </summary>
            Guardian temp_guardian;

            public Guardian TempGuardian
            {
                get { return temp_guardian; }
            }

            /// <summary>
            /// A new preview guardian is made on each call so values left by an earlier preview or
            /// animation do not carry over, and the glow gauge turned on by the growth animation is
            /// hidden again. slot.Setup must come before Refresh because Refresh reads the guardian
            /// back from the slot.
            /// </summary>
            public void Setup(Guardian g, GrowthType tp)
            {
                sg_exp_glow.gameObject.SetActive(false);
                

                temp_guardian = new Guardian();
                slot.Setup(g);
                Refresh(tp);
            }

            /// <summary>
            /// Fills the panel from the real guardian in the slot, builds the preview for the given
            /// mode, copies equipment into it and then takes the baseline stats from the preview.
            /// </summary>
            public void Refresh(GrowthType tp)
            {
                Guardian guardian = slot.GetGuardian();
                txt_name.SetText(guardian.GetName());
                txt_level.SetText(MultiLangTable.GetString("GUARDIAN_DESC_LEVEL",
                                                            new object[] {
																	guardian.Level,
																	guardian.MaxLevel
																}));
                txt_enchance.SetText(string.Format("+ {0}", guardian.EnchantedLevel));
                ms_star.SetRepeatCount(guardian.GetGrade());
                sg_exp.SetGaugeNow(guardian.GetExpRatio());
                ms_type.SetTexture(Guardian.GetGuardianTypeFrame(guardian.GetGuardianType()), AssetType.etc);
                txt_type.SetText(Guardian.GetGuardianTypeName(guardian.GetGuardianType()));

                // Re-shown here because a successful growth hides the arrow while its animation
                // plays.
                root_compair_arrow.gameObject.SetActive(true);

                switch (tp)
                {
                    case GrowthType.Evolve:
                        {
                            root_compair_level.gameObject.SetActive(false);
                            root_compair_grade.gameObject.SetActive(true);

                            ms_pre_star.SetRepeatCount(guardian.GetGrade());
                            // Evolution previews the next grade, looked up through the evolution
                            // group of the current record.
                            ms_after_star.SetRepeatCount(guardian.GetGrade()+1);

                            RefGuardian.RefGuardian_Record rg = RefGuardian.GetGuardian(guardian.RefId);
                            RefGuardian.RefGuardian_Record next_rg = RefGuardian.GetInstance().
                                GetGuardianByEvolutionGroup(rg.evolution_group_id, guardian.GetGrade() + 1);

                            // The evolved preview starts at level 1 with the same max level and
                            // enchant level.
                            temp_guardian.MakeForTemp((int)next_rg.ref_id, 1, guardian.MaxLevel, guardian.EnchantedLevel);
                            txt_force_add.SetText("+0");
                            txt_shield_add.SetText("+0");

                            // The guardian box is switched to the matching show type so its view
                            // follows this popup's mode.
                            UI_GuardianBoxV2.instance.SetShowType(UI_Guardian_BoardV2.ShowType.Evolve);
                        }
                        break;
                    case GrowthType.Growth:
                        {
                            // The growth preview starts as an exact copy of the current level and
                            // exp, so before materials are added its stats match the current
                            // guardian.
                            temp_guardian.MakeForTemp(guardian.RefId, guardian.Level, guardian.MaxLevel, guardian.EnchantedLevel);
                            temp_guardian.Exp = guardian.Exp;

                            root_compair_level.gameObject.SetActive(true);
                            root_compair_grade.gameObject.SetActive(false);
                            // Both the before and after rows start at the current level; only the
                            // after row and gauge are later moved by SetupNextGuardianExp.
                            txt_pre_level.SetText(MultiLangTable.GetString("GUARDIAN_DESC_LEVEL", new object[] { guardian.Level, guardian.MaxLevel }));
                            gauge_pre.SetGaugeNow(guardian.GetExpRatio());
                            txt_after_level.SetText(MultiLangTable.GetString("GUARDIAN_DESC_LEVEL", new object[] { guardian.Level, guardian.MaxLevel }));
                            gauge_after.SetGaugeNow(guardian.GetExpRatio());

                            UI_GuardianBoxV2.instance.SetShowType(UI_Guardian_BoardV2.ShowType.Growth);
                        }
                        break;
                }

                // Equip slots are numbered from 1 through GetMaxEquipSlot, so equipped items are
                // copied into the preview and count toward its stats.
                short slot_max = guardian.GetMaxEquipSlot();
                for (short i = 1; i < slot_max + 1; ++i)
                {
                    GameItem item = guardian.GetEquipedItem(i);
                    temp_guardian.AddItem(i, item);
                }

                // In Evolve mode these come from the next-grade preview at level 1, so the numbers
                // shown are those of the evolved guardian.
                force = temp_guardian.GetGuardianAttack();
                shield = temp_guardian.GetGuardianShield();
                cost = temp_guardian.GetCost();

                txt_force_add.SetColor(Color.white);
                txt_shield_add.SetColor(Color.white);
                txt_cost_add.SetColor(Color.white);

                // "N0" formats with group separators and no decimals, e.g. 12345 becomes "12,345"
                // under an English culture.
                txt_force.SetText(force.ToString("N0"));
                txt_shield.SetText(shield.ToString("N0"));
                txt_cost.SetText(cost.ToString("N0"));

                // Before any material is chosen the "after" values equal the current ones and are
                // shown in white.
                txt_force_add.SetText(force.ToString("N0"));
                txt_shield_add.SetText(shield.ToString("N0"));
                txt_cost_add.SetText(cost.ToString("N0"));
            }

            /// <summary>
            /// Projects the level and exp the target would reach with next_add_exp more exp,
            /// updates the after-level text and gauge, and recolours the three stat texts against
            /// the baseline from Refresh. BuildNextInfo calls it with the summed exp of all
            /// material slots.
            /// </summary>
            public void SetupNextGuardianExp(long next_add_exp)
            {
                Guardian guardian = slot.GetGuardian();

                // At max level no preview is built, so the after-level and stat colours keep the
                // values from Refresh.
                if (guardian.Level == guardian.MaxLevel)
                    return;

                // saved_level is not used after this point.
                int saved_level = temp_guardian.Level;
                // The preview always starts from the real level and exp so repeated calls with
                // different material totals do not accumulate.
                temp_guardian.Exp = guardian.Exp + next_add_exp;
                temp_guardian.Level = guardian.Level;

                // The comparison is strict and exp is never reduced inside the loop, so each new
                // threshold is checked against the same total. Example: level 5, threshold 100,
                // total 100 stays at level 5; total 101 moves to 6 and is then compared with level
                // 6's threshold.
                long next_exp = temp_guardian.GetNextLevelExp();
                // Levels are added while exp exceeds the next threshold, stopping at MaxLevel or
                // when the table returns 0 for the next level.
                while (temp_guardian.Exp > next_exp)
                {
                    // The level is raised before the max check, so the preview can reach MaxLevel
                    // but the loop stops there instead of passing it.
                    temp_guardian.Level++;
                    if (temp_guardian.MaxLevel == temp_guardian.Level)
                        break;

                    next_exp = temp_guardian.GetNextLevelExp();
                    if (next_exp == 0)
                        break;
                }

                txt_after_level.SetText(MultiLangTable.GetString("GUARDIAN_DESC_LEVEL", new object[] { temp_guardian.Level, temp_guardian.MaxLevel }));
                gauge_after.SetGaugeNow(temp_guardian.GetExpRatio());


                // Green for a gain, white for no change and red for a loss against the baseline
                // force.
                int next_force = temp_guardian.GetGuardianAttack();
                if (next_force > force)
                    txt_force_add.SetColor(Color.green);
                else if (next_force == force)
                    txt_force_add.SetColor(Color.white);
                else
                    txt_force_add.SetColor(Color.red);
                txt_force_add.SetText(next_force.ToString("N0"));
                // The pulse plays only for an increase; equal or lower values just change colour.
                if (next_force > force)
                {
                    // Toggling the object off and on restarts the highlight animation from its
                    // first frame.
                    txt_force_add.gameObject.SetActive(false);
                    txt_force_add.gameObject.SetActive(true);
                    txt_force_add.gameObject.GetComponent<Animation>().Play();
                }
                    

                // Shield uses the same colour and pulse rules as force.
                int next_shield = temp_guardian.GetGuardianShield();
                if (next_shield > shield)
                    txt_shield_add.SetColor(Color.green);
                else if (next_shield == shield)
                    txt_shield_add.SetColor(Color.white);
                else
                    txt_shield_add.SetColor(Color.red);
                txt_shield_add.SetText(next_shield.ToString("N0"));
                if (next_shield > shield)
                {
                    txt_shield_add.gameObject.SetActive(false);
                    txt_shield_add.gameObject.SetActive(true);
                    txt_shield_add.gameObject.GetComponent<Animation>().Play();
                }

                // Cost uses the same colour and pulse rules, so a higher cost is shown in green as
                // well.
                int next_cost = temp_guardian.GetCost();
                if (next_cost > cost)
                    txt_cost_add.SetColor(Color.green);
                else if (next_cost == cost)
                    txt_cost_add.SetColor(Color.white);
                else
                    txt_cost_add.SetColor(Color.red);
                txt_cost_add.SetText(next_cost.ToString("N0"));
                if (next_cost > cost)
                {
                    txt_cost_add.gameObject.SetActive(false);
                    txt_cost_add.gameObject.SetActive(true);
                    txt_cost_add.gameObject.GetComponent<Animation>().Play();
                }
            }
        }
        /// <summary>
        /// Target panel; its slot holds the guardian being grown or evolved, and the coroutine
        /// reads and animates its widgets.
        /// </summary>
        public GuardianInfo info;

        /// <summary>
        /// Set by Setup; ClearMats, BuildNextInfo, RerangeMats, RefreshButtonState,
        /// IsMaterialSlotFull, AddMaterial and the coroutine all branch on it.
        /// </summary>
        public GrowthType growth_type;

        public Transform root_mat;
        /// <summary>
        /// Layout positions for root_mat: Evolve uses index grade - 1, Growth always uses index 2.
        /// </summary>
        public Vector3[] mat_slot_poses;

        /// <summary>
        /// Material slots, kept filled from index 0 without gaps; Growth shows slots 0 to 2, Evolve
        /// shows slots 0 to grade - 1 and hides the rest.
        /// </summary>
        public UI_Guardian_Item[] mat_slots;

        /// <summary>
        /// Board texture given to empty or hidden material slots after they are cleared or shifted.
        /// </summary>
        public Texture tex_default_board;

        /// <summary>
        /// Shows the gold cost, or " -" when cost is 0.
        /// </summary>
        public TextLabel txt_cost;
        #endregion


        #region Private Var
        Step step = Step.WaitToSelect;

        /// <summary>
        /// Input layer captured when the popup opens; Process_input ignores taps while
        /// InputModule.layer differs, which includes the time the coroutine holds LayerUp.
        /// </summary>
        int cur_input_layer;

        /// <summary>
        /// Gold needed: in Evolve it is the next grade's evolution cost set in Setup; in Growth it
        /// is summed by BuildNextInfo and reset to 0 by ClearMats. The gold check and
        /// NeedEnchantGold read it.
        /// </summary>
        long cost;
        #endregion


        static UI_GuardianEvolution _instance = null;
        /// <summary>
        /// True once the singleton exists, even while hidden; IsVisible additionally requires the
        /// object to be active.
        /// </summary>
        public static bool IsActivateInstance
        {
            get { return _instance != null; }
        }

		public static bool IsVisible()
		{
			if (_instance == null)
				return false;
			
			return _instance.gameObject.activeSelf;
		}
		
        /// <summary>
        /// The object is activated before InitSingleton is sent, and InitSingleton deactivates it
        /// again, so the popup exists hidden until Setup.
        /// </summary>
        public static UI_GuardianEvolution instance
        {
            get
            {
                if (_instance == null)
                {
                    // Created lazily from the Resources prefab on first access; InitSingleton
                    // hides it again until Setup shows it.
                    GameObject obj = (GameObject)GameObject.Instantiate(Resources.Load("ui/UI_Guardian_Evolution", typeof(GameObject)));
                    obj.name = "UI_GuardianEvolution";

                    _instance = obj.GetComponent<UI_GuardianEvolution>();
                    if (_instance != null)
                    {
                        MainUI_AttachData.AttachToCamera(_instance);

                        obj.SetActive(true);
                        _instance.SendMessage("InitSingleton");
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Only changes step; the state is read back through GetStep.
        /// </summary>
        public void SetReadeyMaterial()
        {
            step = Step.ReadyToTarget;
        }

        public Step GetStep()
        {
            return step;
        }

        #region MonoBehaviour or awake level function
        /// <summary>
        /// Callbacks are registered by method name, so renaming OnBtnProcess or OnBtnCancel would
        /// break the buttons silently.
        /// </summary>
        void InitSingleton()
        {
            btn_growth.SetCallback(gameObject, "OnBtnProcess");
            btn_close.SetCallback(gameObject, "OnBtnCancel");

            gameObject.SetActive(false);
        }

        /// <summary>
        /// Does nothing if already hidden; after FadeOut the object is deactivated in OnFadeEnd.
        /// </summary>
        public void Hide()
        {
            if (gameObject.activeSelf)
            {
                FadeOut();
            }
        }

        
        /// <summary>
        /// Guardians with UsageType 1 in a material slot block the request and show a warning
        /// instead.
        /// </summary>
        void OnBtnProcess(ButtonControl b)
        {
            // All slots are scanned, hidden ones included; the check lives here, so DoProcess,
            // which starts the coroutine directly, skips it.
            foreach (var item in mat_slots)
            {
                if (item.GetGuardian() != null && item.GetGuardian().UsageType == RefGuardian.UsageType.Normal)
                {
                    UI_Popup.Spawn_WarningMatGuardianMelting(
                        MultiLangTable.GetString("POPUP_WARNING_NON_EVOLVE_MAT_GUARDIAN_USED"));
                    return;
                }
            }

            StartCoroutine(_TryToProcess());
        }

        /// <summary>
        /// Starts the same request without the material-guardian check done in OnBtnProcess.
        /// </summary>
        public void DoProcess()
        {
            StartCoroutine(_TryToProcess());
        }

        public long NeedEnchantGold
        {
            get { return cost; }
        }

        /// <summary>
        /// Checks gold, gathers materials, sends the evolve or grow request and then plays effects;
        /// in growth it animates the exp gauge level by level before either closing at max level or
        /// resetting for another round.
        /// </summary>
        IEnumerator _TryToProcess()
        {
            // A tutorial callback is notified before the gold check, so it fires even if the
            // request is refused.
            if (UI_GuardianBoxV2.instance.GetGuardianTutorialCallback() != null)
            {
                UI_GuardianBoxV2.instance.GetGuardianTutorialCallback().OnSummonFinished(0);
            }

            // Gold is checked on the client with the cost built from the selected materials; the
            // server still decides the result.
            if (cost > GarriNex.SandBox.GarriNexSandBox.instance.GetGameUserInfo().Gold)
            {
                UI_Popup.Spawn_NotEnoughMoney(
                    MultiLangTable.GetString("POPUP_NOT_ENOUGH_GOLD"),
                    UI_CashShop.Category_Type.Gold);
                yield break;
            }

            // Raises the input layer so touches on this popup are ignored while the request and
            // effects run; every exit path after this point that returns control lowers it again.
            InputModule.LayerUp();

            // The target is read from the panel slot; materials are read below from every slot,
            // hidden ones included.
            Guardian target_guardian = info.slot.GetGuardian();

            // The uid, name and type lists for guardians are filled together, so index n in each
            // refers to the same material.
            List<long> mat_guardians = new List<long>();
            List<long> mat_stones = new List<long>();
			List<string> mat_guardian_name = new List<string>();
			List<int> mat_guardian_type = new List<int>();
			List<string> mat_stone_name = new List<string>();
			
            // English name and type are taken before the request so the analytics events use the
            // pre-change guardian.
            string guardian_name = target_guardian.GetName_en();
			int guardian_type = target_guardian.GetGuardianType();
			
            // A slot holding a guardian is counted as a guardian only; the stone branch is checked
            // only when it holds none.
            foreach (UI_Guardian_Item gi in mat_slots)
            {
                if (gi.GetGuardian() != null)
                {
                    mat_guardians.Add(gi.GetGuardian().GuardianUid);
					mat_guardian_name.Add (gi.GetGuardian ().GetName_en ());
					mat_guardian_type.Add (gi.GetGuardian ().GetGuardianType ());
                }
                else if (gi.GetGuardianStone() != null)
                {
                    mat_stones.Add(gi.GetGuardianStone().ItemUid);
					mat_stone_name.Add (gi.GetGuardianStone ().GetName_en ());
                }
            }

            // Filled by the request coroutine; its "result" entry is read only after the yield
            // return has completed.
            TelteLor.MiniJSON.JsonDic result = new TelteLor.MiniJSON.JsonDic();

            switch (growth_type)
            {
                case GrowthType.Evolve:
                    // Only guardian uids are sent for evolution; any stones gathered above are not
                    // part of this request.
                    yield return GarriNexSandBox.instance.EvolveGuardianReq(
                        target_guardian.GuardianUid, mat_guardians, result);

                    if(result.GetString("result") == "ok")
                    {						
						GA_GarriNexEvent.WriteEvent_Evolution(guardian_name);

						// mat_guardians and mat_guardian_name/type are filled in the same loop, so
						// their indexes line up.
						for (int mat_num = 0; mat_num < mat_guardians.Count; mat_num++)
						{
							GA_GarriNexEvent.WriteEvent_DiscardedGuardian (mat_guardian_name [mat_num], mat_guardian_type [mat_num], DiscardWhy._Material);
						}
						GA_GarriNexEvent.WriteEvent_Economy_UseGold(ContentsType.GuardianEvolution, guardian_name, cost);

                        // The uid is read before Hide so the evolution effect can target the same
                        // guardian after the popup closes.
                        long uid = info.slot.GetGuardian().GuardianUid;
    		            // The popup is hidden and input is released before the box plays the
    		            // evolution effect on the stored uid.
    		            Hide();
    		            InputModule.LayerDown();
						UI_GuardianBoxV2.instance.SendMessage("StartEvolutionEffect", uid);
                    }
                    else
                    {
                        // On failure the input layer is lowered and the error text from the result
                        // is shown; yield break skips the final tutorial notification.
                        InputModule.LayerDown();
                        UI_Popup.Spawn_CommonSendReqError(result.GetString("result"));
                        yield break;
                    }
                    break;
                case GrowthType.Growth:
                    // While the tutorial UI is active its callback gets a second
                    // OnSummonFinished(0), this time just before the growth request.
                    if (UI_Tutorial.instance.gameObject.activeSelf)
                    {
                        TA_Guardian ta_enchant_g = UI_GuardianBoxV2.instance.GetGuardianTutorialCallback();
                        if (ta_enchant_g != null)
                        {
                            ta_enchant_g.OnSummonFinished(0);
                        }
                    }

					// The preview level is snapshotted and temp_guardian reset to the real level,
					// so the fill animation below can count levels up one by one from the
					// server-confirmed start; the snapshot is restored on failure.
					int temp_guardian_preve_level = info.TempGuardian.Level;
					info.TempGuardian.Level = target_guardian.Level;

                    // Growth sends both stone item uids and guardian uids.
                    yield return GarriNexSandBox.instance.GrowGuardianV1Req(
                        target_guardian.GuardianUid, mat_stones, mat_guardians, result);
                    if (result.GetString("result") == "ok")
                    {
                        // The comparison rows are hidden for the animation; Refresh shows them
                        // again through info.Setup after a non-max result.
                        info.root_compair_level.gameObject.SetActive(false);
                        info.root_compair_arrow.gameObject.SetActive(false);

						for (int mat_num = 0; mat_num < mat_guardians.Count; mat_num++)
						{
							GA_GarriNexEvent.WriteEvent_DiscardedGuardian (mat_guardian_name [mat_num], mat_guardian_type [mat_num], DiscardWhy._Material);
						}
						GA_GarriNexEvent.WriteEvent_Economy_UseGold(ContentsType.GuardianGrowth, guardian_name, cost);

                        // One resource effect is spawned per filled slot, each waited for in turn,
                        // and its gravity parts are pointed at the target slot so they travel
                        // there.
                        foreach (UI_Guardian_Item slot in mat_slots)
                        {
                            if (slot.GetGuardianStone() != null || slot.GetGuardian() != null)
                            {
								Effect_BasicParam.AsyncSpawnResult ar = new Effect_BasicParam.AsyncSpawnResult ();
								yield return Effect_BasicParam.Spawn("ui_guardianenhance_resource", AssetType.etc, slot.board.transform, slot.board.transform, ar);
								Effect_BasicParam ebp = ar.effect_result;

                                ebp.transform.localPosition = Vector3.zero;
                                foreach (GravityEffect gravity in ebp.gravity_effect)
                                {
                                    gravity.gravity_target = info.slot.board.transform;
                                }
                            }
                            
                        }

                        // Waits for the material effects to travel to the target slot before
                        // spawning the receive effect.
                        yield return new WaitForSeconds(1.4f);
						// Passing null as the result spawns the receive effect without waiting for
						// it.
						Effect_BasicParam.Spawn("ui_guardianenhance_receive", AssetType.etc, info.slot.board.transform, info.slot.board.transform, null);

                        float continue_second = 2f;

                        // lv_diff is the number of levels the preview predicted; e.g. preview
                        // level 7 from level 5 gives 2 gauge fills before the remainder.
                        int lv_diff = temp_guardian_preve_level - info.TempGuardian.Level;

                        // full_gauge_ratio is the total gauge distance used for speed;
                        // garrinex_value is the remaining fill, in bar units, that the loop below
                        // consumes.
                        float full_gauge_ratio = 0f;

                        float garrinex_value = 0f;
                        if (lv_diff > 0)
                        {
                            // Total gauge distance in full-bar units: the rest of the current bar,
                            // plus whole bars for middle levels, plus the partial bar of the final
                            // level. From 0.6 to two levels up at 0.3: 0.4 + 1 + 0.3 = 1.7.
                            full_gauge_ratio = (1.0f - info.sg_exp.cur_gauge) + (lv_diff - 1);
                            garrinex_value = lv_diff;
                            // When the preview ends at max level there is no partial bar after the
                            // last garrinex, so only whole bars are counted.
                            if (temp_guardian_preve_level < info.TempGuardian.MaxLevel)
                            {
                                full_gauge_ratio += info.gauge_after.cur_gauge;
                                garrinex_value = lv_diff + info.gauge_after.cur_gauge;
                            }
                        }
                        else
                        {
                            // With no level gained the gauge only moves from the current ratio to
                            // the previewed ratio.
                            full_gauge_ratio = info.gauge_after.cur_gauge - info.sg_exp.cur_gauge;
                            garrinex_value = info.gauge_after.cur_gauge;
                        }

                        // Speed is scaled so the whole distance plays in about continue_second
                        // seconds; the factor of ten matches the SpriteGauge speed unit as used
                        // here.
                        info.sg_exp.speed = full_gauge_ratio * 10f / continue_second;
                        // The glow gauge starts at the same value and speed as the main gauge so
                        // both move together.
                        info.sg_exp_glow.gameObject.SetActive(true);
                        info.sg_exp_glow.SetGaugeNow(info.sg_exp.cur_gauge);
                        info.sg_exp_glow.speed = info.sg_exp.speed;

                        info.sg_exp.update_type = SpriteGauge.UpdateType.Fixed;
                        info.sg_exp_glow.update_type = SpriteGauge.UpdateType.Fixed;

                        // Each pass fills at most one bar; a pass with target 1 counts as a
                        // garrinex, and the leftover fraction is played in the last pass.
                        while (garrinex_value > 0f)
                        {
                            // Example: garrinex_value 2.3 runs passes with targets 1, 1 and 0.3.
                            float remain_value = garrinex_value >= 1f ? 1f : garrinex_value;

                            info.sg_exp.target_gauge = remain_value;
                            info.sg_exp_glow.target_gauge = remain_value;

                            while (true)
                            {
                                // Waits one frame per check while the gauge moves towards its
                                // target.
                                yield return 0;

                                // Stopping at 1 as well as at the target keeps a full bar from
                                // waiting on an exact float match.
                                if (info.sg_exp.cur_gauge == 1f
                                    || info.sg_exp.cur_gauge == info.sg_exp.target_gauge)
                                {
                                    break;
                                }
                            }

                            // Only whole-bar passes raise the level; the final fractional pass
                            // leaves it unchanged.
                            if (remain_value == 1f)
                            {
                                // The preview level was set back to the real level before the
                                // request, so each pass counts up from there; the texts show base
                                // attack and shield, not the equipped values from Refresh.
                                info.TempGuardian.Level = info.TempGuardian.Level+1;
                                info.txt_level.SetText(MultiLangTable.GetString("GUARDIAN_DESC_LEVEL",
                                    new object[] { info.TempGuardian.Level, info.TempGuardian.MaxLevel }));
                                info.txt_force.SetText(info.TempGuardian.GetGuardianBaseAttack().ToString("N0"));
                                info.txt_shield.SetText(info.TempGuardian.GetGuardianBaseShield().ToString("N0"));

                                info.txt_force.gameObject.SetActive(false);
                                info.txt_force.gameObject.SetActive(true);
                                info.txt_force.gameObject.GetComponent<Animation>().Play();

                                info.txt_shield.gameObject.SetActive(false);
                                info.txt_shield.gameObject.SetActive(true);
                                info.txt_shield.gameObject.GetComponent<Animation>().Play();

                                // The bar is reset to empty only when more fill remains, so the
                                // final garrinex leaves the gauge full.
                                if (garrinex_value - 1.0f > 0f)
                                {
                                    info.sg_exp.cur_gauge = 0f;
                                    info.sg_exp_glow.cur_gauge = 0f;
                                }
                            }

                            // Clamping at 0 ends the outer loop after the fractional pass.
                            garrinex_value -= 1f;
                            if (garrinex_value <= 0f)
                                garrinex_value = 0f;
                        }

						// Reaching max level ends the popup and raises the guardian event instead
						// of re-setting up for another growth.
						if (info.slot.GetGuardian() .MaxLevel == info.slot.GetGuardian().Level)
						{
							// The two-second pause leaves the final level-up visible before the
							// popup closes.
							yield return new WaitForSeconds(2f);

							// Input is released before OnBtnCancel hides the popup and gives
							// control back to the guardian box.
							InputModule.LayerDown();
							OnBtnCancel(null);
							if (UI_GuardianBoxV2.instance.GetGuardianTutorialCallback() != null)
							{
								UI_GuardianBoxV2.instance.GetGuardianTutorialCallback().OnSummonFinished(1);
							}

							// Grades below 6 and grade 6 and above raise different guardian
							// events.
							if (info.slot.GetGuardian().GetGrade() < StaticDataType.Guardian.GuardianGrade.LEGEND)
							{
								UserGameFunction.instance.RizeEventGuardian(3);
							}
							else
							{
								UserGameFunction.instance.RizeEventGuardian(4);
							}

							UI_Popup_NewSpecialFuncion.instance.CheckAndPushTutorial();
							yield break;
						}
						else
						{
							// Rebuilds the panel from the guardian now in the slot, which also
							// creates a fresh preview and hides the glow gauge.
							info.Setup(info.slot.GetGuardian (), growth_type);

							// The stone in the first slot is kept before the slots are cleared so
							// the same stone stack can be loaded again if any remain.
							GameItem ga = mat_slots[0].GetGuardianStone();

							// Clears every slot and resets cost to 0, releasing the slot
							// references before the stone is offered again.
							ClearMats();

							// Count is read after the request, so the stone is reloaded only if
							// the stack still has items.
							if (ga != null && ga.Count > 0)
							{
								AddMaterial(ga);
							}

							InputModule.LayerDown();
						}
                    }
                    else
                    {
						// Failure restores the previewed level saved before the request; only a
						// log entry is written, no popup.
						info.TempGuardian.Level = temp_guardian_preve_level;
                        InputModule.LayerDown();
                        Debug.LogError(result.GetString("result"));
                    }
                
                    // Runs after a failed growth or a non-max success; the max-level path has
                    // already left with yield break.
                    UI_GuardianBoxV2.instance.RefreshSlotCount();
                    break;
            }



            // Reached on every path that did not yield break, including a failed growth request.
            if (UI_GuardianBoxV2.instance.GetGuardianTutorialCallback() != null)
            {
                UI_GuardianBoxV2.instance.GetGuardianTutorialCallback().OnSummonFinished(1);
            }

            yield break;
        }

        #endregion

        /// <summary>
        /// Used by the close button and after a max-level growth: hides the popup, re-enables the
        /// box tabs turned off in Setup, restores the box selection for the target and shows the
        /// summon and equip view.
        /// </summary>
        void OnBtnCancel(ButtonControl b)
        {
            Hide();
            UI_GuardianBoxV2.instance.TabSelectEnable(true);

            if (info.slot.GetGuardian() != null)
            {
                UI_GuardianBoxV2.instance.equip_manager.RestoreSelection(info.slot.GetGuardian(), null);
            }

            UI_GuardianBoxV2.instance.ShowSummonAndEquip();
        }

        /// <summary>
        /// is_fade_out is inherited; deactivating only after a fade-out keeps the object active
        /// during fade-in.
        /// </summary>
        void OnFadeEnd()
        {
            if (is_fade_out)
            {
                gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Taps on material slots are polled every frame after the base panel update.
        /// </summary>
        public override void Update()
        {
            base.Update();

            Process_input();
        } 

        /// <summary>
        /// Matches by collider reference; returns null when the tap is not on a material slot,
        /// including the target slot.
        /// </summary>
        UI_Guardian_Item FindSlot(Collider col)
        {
            foreach (var item in mat_slots)
            {
                if (item.col == col)
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// A tap on a filled material slot releases its guardian or stone in the box, empties the
        /// slot and compacts the rest; taps elsewhere or on empty slots are ignored.
        /// </summary>
        private void Process_input()
        {
            // Taps are handled only while the input layer is the one this popup was opened on, so
            // overlays on top of it take the input.
            if (cur_input_layer != InputModule.layer)
                return;

            // Returns null when no new touch started this frame.
            TouchData tap = InputModule.SingleTouchDown();
            if (tap != null)
            {
                Collider col = InputModule.HitCollider(tap.pos);
                if (col != null)
                {
                    UI_Guardian_Item selelcted_slot = FindSlot(col);
                    if (selelcted_slot == null)
                        return;

                    if (selelcted_slot.GetGuardian() == null && selelcted_slot.GetGuardianStone() == null)
                        return;
                    
                    // Released in the box before Init, because Init clears the slot's references.
                    if(selelcted_slot.GetGuardian() != null)
                        UI_GuardianBoxV2.instance.SetUseMatarialGuardian(selelcted_slot.GetGuardian(), false);

                    if (selelcted_slot.GetGuardianStone() != null)
                        UI_GuardianBoxV2.instance.SetUseMatarialItem(selelcted_slot.GetGuardianStone(), false);

                    // Tapping a filled material slot removes that material and marks it unused in
                    // the box.
                    selelcted_slot.Init();

                    // In Evolve the freed slot gets the target's type frame back as a hint for the
                    // required material.
                    if (growth_type == GrowthType.Evolve)
                    {
                        selelcted_slot.type_frame.SetTexture(
                            Guardian.GetGuardianTypeFrame(info.slot.GetGuardian().GetGuardianType()), AssetType.etc);
                        selelcted_slot.type_frame.gameObject.SetActive(true);
                    }
                    
                    // Remaining materials are shifted forward so filled slots stay contiguous from
                    // slot 0.
                    RerangeMats();
                }
            }
        }

        /// <summary>
        /// Only a guardian at max level can be evolved; any other level grows.
        /// </summary>
        public static GrowthType GetGrowthType(Guardian g)
        {
            if (g.MaxLevel == g.Level)
                return GrowthType.Evolve;
            else
                return GrowthType.Growth;
        }

        /// <summary>
        /// Resets the slots for the current mode and refreshes the button; it reads the target from
        /// info.slot, so info.Setup must have run first.
        /// </summary>
        public void ClearMats()
        {
            Guardian guardian = info.slot.GetGuardian();

            int i = 0;
            switch (growth_type)
            {
                case GrowthType.Evolve:
                    // Evolution needs as many material guardians as the target's grade; only that
                    // many slots are shown.
                    for (i = 0; i < guardian.GetGrade(); ++i)
                    {
                        mat_slots[i].gameObject.SetActive(true);
                        mat_slots[i].Init();
                        mat_slots[i].SetupNeedGuardian(guardian.GetGrade(), tex_default_board);
                        mat_slots[i].type_frame.SetTexture(
                            Guardian.GetGuardianTypeFrame(guardian.GetGuardianType()), AssetType.etc);
                        mat_slots[i].type_frame.gameObject.SetActive(true);
                    }

                    for (; i < mat_slots.Length; ++i)
                    {
                        mat_slots[i].gameObject.SetActive(false);
                        mat_slots[i].Init();
                        mat_slots[i].board.SetTexture(tex_default_board);
                    }
                    break;
                case GrowthType.Growth:
                    // Only Growth resets cost; in Evolve the cost set by Setup is kept.
                    cost = 0;
                    txt_cost.SetText(" -");

                    // Growth always uses the first three material slots; the rest are hidden.
                    for (byte loop = 0; loop < 3; ++loop)
                    {
                        mat_slots[loop].gameObject.SetActive(true);
                        mat_slots[loop].Init();
                        mat_slots[loop].SetupNeedGuardian(guardian.GetGrade(), tex_default_board);
                    }

                    for (i = 3; i < mat_slots.Length; ++i)
                    {
                        mat_slots[i].gameObject.SetActive(false);
                        mat_slots[i].Init();
                        mat_slots[i].board.SetTexture(tex_default_board);
                    }
                    break;
            }
            
            RefreshButtonState();
        }

        /// <summary>
        /// info.Setup runs first because ClearMats and the later code read the target from
        /// info.slot; growth_type must be set before ClearMats because ClearMats branches on it.
        /// </summary>
        public void Setup(Guardian g, GrowthType tp)
        {
            UI_GuardianBoxV2.instance.TabSelectEnable(false);

            info.Setup(g, tp);

            growth_type = tp;
            switch (tp)
            {
                case GrowthType.Evolve:
                    {
                        txt_desc.SetText(MultiLangTable.GetString("POPUP_GUARDIAN_EVOLUTION_TIP"));
                        txt_title.SetText(MultiLangTable.GetString("POPUP_EVOLUTION_TITLE"));
                        txt_btn_growth.SetText(MultiLangTable.GetString("BTN_GUARDIAN_EVOLUTION"));

                        // Example: a grade 3 guardian reads the record for grade 4 and uses its
                        // evolution_cost.
                        RefGuardianGradeInfo.RefGuardianGradeInfo_Record next_grade_info = RefGuardianGradeInfo.instance.Get((byte)(g.GetGrade() + 1));
                        cost = next_grade_info.evolution_cost;

                        if (cost == 0)
                            txt_cost.SetText(" -");
                        else
                            txt_cost.SetText(cost.ToString("N0"));

                        // Material slot layout is picked by grade, so grade must be at least 1 and
                        // within mat_slot_poses.
                        root_mat.transform.localPosition = mat_slot_poses[g.GetGrade() - 1];
                    }
                    break;

                case GrowthType.Growth:
                    {
                        txt_desc.SetText(MultiLangTable.GetString("POPUP_GUARDIAN_GROWTH_TIP"));
                        txt_title.SetText(MultiLangTable.GetString("POPUP_EVOLVE_GROWTH_GUARDIAN"));
                        txt_btn_growth.SetText(MultiLangTable.GetString("BTN_GUARDIAN_GROWTH"));

                        root_mat.transform.localPosition = mat_slot_poses[2];
                    }
                    break;
            }

            ClearMats();

            // Reset on every Setup, including a refresh of an open popup.
            step = Step.WaitToSelect;

            // Setup on an already open popup only refreshes contents; input layer, fade and button
            // state are kept.
            if (gameObject.activeSelf)
                return;

            gameObject.SetActive(true);

            // Child controls take the current input layer, and cur_input_layer records it so
            // Process_input works only on this layer.
            TelteLor.UI.BaseControl.SetInputLayer(transform, InputModule.layer);
            cur_input_layer = InputModule.layer;

            FadeIn();

            // The button starts disabled here even though ClearMats already refreshed it, since no
            // material is selected yet.
            btn_growth.btn_enable = false;
            txt_btn_growth.SetColor(Color.gray);
            board_btn_growth.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
        }

        /// <summary>
        /// In Growth mode sums exp and gold for all material slots and passes the exp to the
        /// preview; in both modes it then redraws the cost text.
        /// </summary>
        void BuildNextInfo()
        {
            if (growth_type != GrowthType.Evolve)
            {
                Guardian target_guardian = info.slot.GetGuardian();
                long exp = 0;
                cost = 0;

                // Same-type bonus applies both to guardians of the target's type and to stones
                // whose available_class matches it.
                double enchance_exp_factor = RefConfig.GetInstance().GetFloat("guardian_reinforcement_exp_same_type_bonus_factor");
                // Every slot is visited, hidden ones included; an empty slot keeps cur_exp 0, so
                // it adds nothing even after the factor.
                foreach (UI_Guardian_Item item in mat_slots)
                {
                    long cur_exp = 0;
                    int mat_grade = 0;
                    RefGuardianReinforcementExp.RefGuardianReinforcementExp_Record ref_level_exp = null;

                    if (item.GetGuardian() != null)
                    {
                        Guardian mat_guardian = item.GetGuardian();
                        mat_grade = mat_guardian.GetGrade();
                        ref_level_exp = RefGuardianReinforcementExp.GetInstance().Get(mat_grade);
                        if (ref_level_exp != null)
                        {
                            RefGuardian.RefGuardian_Record ref_data = RefGuardian.GetGuardian(mat_guardian.RefId);
                            if (ref_data != null)
                            {
                                // Material-usage guardians give a fixed exp; others give their
                                // grade exp plus the exp they already carry.
                                if (ref_data.usage_type == (byte)eGuardianUsageType.MATERIAL)
                                {
                                    cur_exp = ref_level_exp.evolution_guardian_exp;
                                }
                                else
                                {
                                    cur_exp = ref_level_exp.guardian_exp;
                                    cur_exp += mat_guardian.Exp;
                                }
                            }
                            // The guardian's gold cost is added whenever the grade record exists,
                            // even if its RefGuardian record is missing.
                            cost += ref_level_exp.evolution_guardian_cost;
                        }

                        if (item.GetGuardian().GetGuardianType() == target_guardian.GetGuardianType())
                        {
                            cur_exp = (long)(cur_exp * enchance_exp_factor);
                        }

                    }
                    else if (item.GetGuardianStone() != null)
                    {
                        mat_grade = item.GetGuardianStone().GetGrade();
                        ref_level_exp = RefGuardianReinforcementExp.GetInstance().Get(mat_grade);

                        if (ref_level_exp != null)
                        {
                            cur_exp = ref_level_exp.soul_stone_exp;

                            RefItems.RefItems_Record ref_item = item.GetGuardianStone().GetRefItem();
                            if (ref_item.available_class == target_guardian.GetGuardianType())
                            {
                                cur_exp = (long)(cur_exp * enchance_exp_factor);
                            }

                            cost += ref_level_exp.soul_stone_cost;
                        }
                    }

                    // The grade gap is clamped to 0..5, so materials of higher grade than the
                    // target count as a gap of 0.
                    int grade_diff = Mathf.Clamp(target_guardian.GetGrade() - mat_grade, 0, 5);
                    RefGuardianReinforcementExpFactor.RefGuardianReinforcementExpFactor_Record factor =
                        RefGuardianReinforcementExpFactor.GetInstance().Get(grade_diff);

                    if (factor != null)
                    {
                        // Example: base 100 exp, same-type factor 1.5, gap factor 0.5 gives 100 →
                        // 150 → 75 exp.
                        cur_exp = (long)(cur_exp * factor.reinforcement_exp_factor);
                    }

                    exp += cur_exp;
                }

                // The total is applied to the preview from the real guardian's exp, so calling
                // this again replaces rather than adds to the last preview.
                info.SetupNextGuardianExp(exp);
            }

            // In evolution mode cost stays at the grade evolution cost set in Setup.
            if (cost == 0)
                txt_cost.SetText(" -");
            else
                txt_cost.SetText(cost.ToString("N0"));
        }

        /// <summary>
        /// Called after a tap empties one slot; a single ascending pass moves each next material
        /// into the gap, e.g. [A, empty, B] becomes [A, B, empty]. It then updates the box,
        /// recomputes the preview and cost, and refreshes the button.
        /// </summary>
        void RerangeMats()
        {
            switch (growth_type)
            {
                case GrowthType.Evolve:
                    {
                        // Evolution compacts only within the grade-count slots; the loop stops at
                        // the first pair where both are empty.
                        for (int i = 0; i < info.slot.GetGuardian().GetGrade() - 1; ++i)
                        {
                            if (mat_slots[i].GetGuardian() == null && mat_slots[i].GetGuardianStone() == null)
                            {
                                if (mat_slots[i + 1].GetGuardian() != null)
                                {
                                    mat_slots[i].Setup(mat_slots[i + 1].GetGuardian());
                                }
                                else if (mat_slots[i + 1].GetGuardianStone() != null)
                                {
                                    mat_slots[i].Setup(mat_slots[i + 1].GetGuardianStone());
                                }
                                else
                                {
                                    mat_slots[i].board.SetTexture(tex_default_board);
                                    break;
                                }

                                // The emptied slot is reset to the needed-guardian frame with the
                                // target's type frame, matching a slot never filled in ClearMats.
                                Guardian target_guardian = info.slot.GetGuardian();
                                mat_slots[i + 1].Init();
                                mat_slots[i + 1].SetupNeedGuardian(target_guardian.GetGrade(), tex_default_board);

                                mat_slots[i + 1].type_frame.SetTexture(
                                    Guardian.GetGuardianTypeFrame(target_guardian.GetGuardianType())
                                        , AssetType.etc);
                                mat_slots[i + 1].type_frame.gameObject.SetActive(true);
                            }
                        }

                        // The last required slot is always reset to the needed-guardian frame
                        // after the shift.
                        mat_slots[info.slot.GetGuardian().GetGrade() - 1].SetupNeedGuardian(
                            info.slot.GetGuardian().GetGrade(), tex_default_board);
                    }
                    break;
                case GrowthType.Growth:
                    {
                        // Growth compaction walks every slot, though only the first three are
                        // shown.
                        for (int i = 0; i < mat_slots.Length - 1; ++i)
                        {
                            if (mat_slots[i].GetGuardian() == null && mat_slots[i].GetGuardianStone() == null)
                            {
                                if (mat_slots[i + 1].GetGuardian() != null)
                                {
                                    mat_slots[i].Setup(mat_slots[i + 1].GetGuardian());
                                }
                                else if (mat_slots[i + 1].GetGuardianStone() != null)
                                {
                                    mat_slots[i].Setup(mat_slots[i + 1].GetGuardianStone());
                                }
                                else
                                {
                                    mat_slots[i].board.SetTexture(tex_default_board);
                                    break;
                                }

                                // The slot whose content moved forward is emptied and given the
                                // default board.
                                mat_slots[i + 1].Init();
                                mat_slots[i + 1].board.SetTexture(tex_default_board);
                            }
                        }

                        mat_slots[mat_slots.Length - 1].board.SetTexture(tex_default_board);
                    }
                    break;
            }

            UI_GuardianBoxV2.instance.guardian.OnSameSlotSelClicked();

            BuildNextInfo();
            RefreshButtonState();
        }

        /// <summary>
        /// Counts filled slots, hidden ones included, and enables the button by mode: Evolve needs
        /// exactly as many as the grade, Growth needs at least one.
        /// </summary>
        public void RefreshButtonState()
        {
            int mat_slot_count = 0;
            foreach (UI_Guardian_Item g in mat_slots)
            {
                if (g.GetGuardian() != null ||  g.GetGuardianStone() != null)
                {
                    mat_slot_count++;
                }
            }

            Guardian now_guardian = info.slot.GetGuardian();
            switch (growth_type)
            {
                case GrowthType.Evolve:
                    {
                        // Evolution is allowed only when the number of filled slots equals the
                        // grade exactly.
                        btn_growth.btn_enable = now_guardian.GetGrade() == mat_slot_count;
                        if (btn_growth.btn_enable)
                        {
                            txt_btn_growth.SetColor(Color.white);
                            board_btn_growth.SetShader(Shader.Find("DSCommon/UI/Basic"));
                        }
                        else
                        {
                            txt_btn_growth.SetColor(Color.gray);
                            board_btn_growth.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
                        }
                    }
                    break;
                case GrowthType.Growth:
                    {
                        btn_growth.btn_enable = mat_slot_count != 0;
                        if (btn_growth.btn_enable)
                        {
                            txt_btn_growth.SetColor(Color.white);
                            board_btn_growth.SetShader(Shader.Find("DSCommon/UI/Basic"));
                        }
                        else
                        {
                            txt_btn_growth.SetColor(Color.gray);
                            board_btn_growth.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
                        }
                    }
                    
                    break;
            }
        }
        
        /// <summary>
        /// Evolve checks only for a guardian in the last required slot; Growth reports full only
        /// when none of the first three slots is empty.
        /// </summary>
        public bool IsMaterialSlotFull
        {
            get
            {
                Guardian guardian = info.slot.GetGuardian();
                switch (growth_type)
                {
                    case GrowthType.Evolve:
                        // Since slots are filled from the front, the last required slot being
                        // taken means all are taken.
                        return mat_slots[guardian.GetGrade() - 1].GetGuardian() != null;
                    case GrowthType.Growth:
                        for (byte loop = 0; loop < 3; ++loop)
                        {
                            if (mat_slots[loop].GetGuardianStone() == null
                                && mat_slots[loop].GetGuardian() == null)
                            {
                                return false;
                            }
                        }
                        return true;
                }
                return true;
            }
        }

        /// <summary>
        /// Evolve puts the guardian into the first active empty slot, so hidden slots past the
        /// grade count are never used; Growth uses the first empty slot of three or replaces slot
        /// 0. Each placed guardian is marked used in the box and the preview is rebuilt.
        /// </summary>
        public void AddMaterial(Guardian guardian)
        {
            switch (growth_type)
            {
                case GrowthType.Evolve:
                    {
                        if (IsMaterialSlotFull)
                        {
                            return;
                        }

                        foreach (var slot in mat_slots)
                        {
                            if (slot.gameObject.activeSelf == false)
                                continue;

                            if (slot.GetGuardian() == null && slot.GetGuardianStone() == null)
                            {
                                slot.Setup(guardian);
                                UI_GuardianBoxV2.instance.SetUseMatarialGuardian(guardian, true);

                                BuildNextInfo();
                                break;
                            }
                        }

                       
                    }
                    break;
                case GrowthType.Growth:
                    {
                        {
                            // 3 is used as the "no empty slot" value, since valid indexes are 0 to
                            // 2.
                            byte empty_slot = 3;
                            for (byte loop = 0; loop < 3; ++loop)
                            {
                                if (mat_slots[loop].GetGuardianStone() == null
                                    && mat_slots[loop].GetGuardian() == null)
                                {
                                    empty_slot = loop;
                                    break;
                                }
                            }

                            // With all three growth slots filled, the new guardian replaces slot 0
                            // and the old one is released.
                            if (empty_slot >= 3)
                            {
                                if (mat_slots[0].GetGuardian() != null)
                                {
                                    UI_GuardianBoxV2.instance.SetUseMatarialGuardian(mat_slots[0].GetGuardian(), false);
                                }
                                if (mat_slots[0].GetGuardianStone() != null)
                                {
                                    UI_GuardianBoxV2.instance.SetUseMatarialItem(mat_slots[0].GetGuardianStone(), false);
                                }
                                mat_slots[0].Setup(guardian);
                                UI_GuardianBoxV2.instance.SetUseMatarialGuardian(guardian, true);

                                BuildNextInfo();
                            }
                            else
                            {
                                mat_slots[empty_slot].Setup(guardian);
                                UI_GuardianBoxV2.instance.SetUseMatarialGuardian(guardian, true);
                                BuildNextInfo();
                            }
                        }
                    }
                    break;
            }

            RefreshButtonState();
        }



        /// <summary>
        /// Evolve only refuses when the required slots are full; both modes then place the stone
        /// with the shared loop below. In Growth, three stones already in place make slot 0's stone
        /// released and cleared so the new one lands there.
        /// </summary>
        public void AddMaterial(GameItem item)
        {
            switch (growth_type)
            {
                case GrowthType.Evolve:
                    {
                        if (IsMaterialSlotFull)
                        {
                            return;
                        }
                    }
                    break;
                case GrowthType.Growth:
                    {
                        // Counts only stones; slots holding guardians leave is_full false.
                        bool is_full = true;
                        for (byte loop = 0; loop < 3; ++loop)
                        {
                            if (mat_slots[loop].GetGuardianStone() == null)
                            {
                                is_full = false;
                                break;
                            }
                        }

                        if (is_full)
                        {
                            UI_GuardianBoxV2.instance.SetUseMatarialItem(mat_slots[0].GetGuardianStone(), false);
                            mat_slots[0].Init();
                            mat_slots[0].board.SetTexture(tex_default_board);
                        }
                    }
                    break;
            }

            // A stone goes into the first empty slot of the three; if none is empty nothing is
            // placed but the stone is still marked used.
            for (byte loop = 0; loop < 3; ++loop)
            {
                if (mat_slots[loop].GetGuardian() == null 
                    && mat_slots[loop].GetGuardianStone() == null)
                {
                    mat_slots[loop].Setup(item);
                    BuildNextInfo();
                    break;
                }
            }

            // Placing a stone ends any ReadyToTarget state set through SetReadeyMaterial.
            step = Step.WaitToSelect;
            UI_GuardianBoxV2.instance.SetUseMatarialItem(item, true);

            RefreshButtonState();
        }

        /// <summary>
        /// Scans every slot, hidden ones included; null is answered with false without scanning.
        /// </summary>
        public bool IsRegisterGuardian(Guardian g)
        {
            if (g == null)
                return false;

            foreach (UI_Guardian_Item item in mat_slots)
            {
                // Compares by reference, so a different object for the same guardian is not
                // matched.
                if (item.GetGuardian() == g)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Like IsRegisterGuardian, a stone counts as registered only if the same item object is in
        /// a slot.
        /// </summary>
        public bool IsRegisterStone(GameItem stone)
        {
            if (stone == null)
                return false;

            foreach (UI_Guardian_Item item in mat_slots)
            {
                if (item.GetGuardianStone() != null)
                {
                    if (item.GetGuardianStone() == stone)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        
    }
}
