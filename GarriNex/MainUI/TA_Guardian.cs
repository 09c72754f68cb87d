/*
 * Drives the guardian tutorials as step machines that run once per frame. The constructor or
 * RefreshByTutorialData sets which of eight explanations runs and its base message id. Start
 * checks that the player has what that explanation needs, then binds the matching step method to
 * updator, and Update calls that method every frame. Each step method reads and advances the
 * shared step field, waits on popup visibility, a tap or the selected slot, and points the tip
 * guide at the next control with desc_msg or a consecutive id after it. Steps that follow a server
 * request wait until OnSummonFinished advances step, and each method's last step calls EndActor.
 */
using System;
using System.Collections.Generic;
using TelteLor.Audio;
using GarriNex.Popup;
using GarriNex.SandBox;

#pragma warning disable 219
#pragma warning disable 618

namespace GarriNex.MainUI
{
    public class TA_Guardian : UI_Tutorial_Actor
    {
        public enum DescType
        {
            SummonStone,                    // 소환석으로 가디언 소환
            SummonCash,                     // 캐쉬로 가디언 소환
            GrowthBySoulstone,              // 가디언 승급시 영혼석 이용
            usage_mat_guardian_piece,       // 가디언 조각 용도
            desc_rune,                      // 가디언 룬 장착 하는 법
            desc_evolve,                    // 가디언 진화
            desc_exceed,                    // 가디언 초월
            desc_enchant                    // 가디언 마력 연성
        }

        private delegate void update_delegate();

        /// <summary>
        /// Step method chosen by Start from desc_type. Update calls it every frame, so Start must
        /// run before the first Update.
        /// </summary>
        private update_delegate updator;

        private DescType desc_type;
        /// <summary>
        /// Base string id. Later steps show consecutive ids after it, such as desc_msg + 1 and
        /// desc_msg + 2.
        /// </summary>
        private int desc_msg;

        /// <summary>
        /// Position in the bound step method. All step methods and OnSummonFinished share it, and
        /// Start resets it to 0.
        /// </summary>
        private int step;



        /// <summary>
        /// Slot picked in an early step. Later steps wait until the player's selected slot is this
        /// same slot.
        /// </summary>
        private UI_Guardian_Item target_slot;

        /// <summary>
        /// construct
        /// </summary>
        /// <param name="tp"></param>
        public TA_Guardian(DescType tp)
        {
            this.desc_type = tp;
        }

        /// <summary>
        /// construct for debug
        /// </summary>
        /// <param name="tp"></param>
        /// <param name="msg_id"></param>
        public TA_Guardian(DescType tp, int msg_id)
        {
            this.desc_type = tp;
            this.desc_msg = msg_id;
        }

        public override void RefreshByTutorialData(SandBox.RefTutorial.RefTutorial_Record tutorial_Data)
        {
            // Overrides any id given to the constructor.
            this.desc_msg = tutorial_Data.string_ui_id;
        }

        // 가디언 튜토리얼은 메세지 위치 UI_GuardianBox 의 날개영역이 선명하게 나오도록 함.
        public override int GetStartOffset()
        {
            return -1;
        }

        public override void Start()
        {
            base.Start();
            // Enabled before the checks. The closing ShowTipGuide in Start points at this
            // collider.
            BgManager.instance.col_guardian.enabled = true;

            PlayerCharacter data = MainControl.instance.GetCharModel().char_data;

            step = 0;
            switch (desc_type)
            {
            case DescType.SummonStone:
                // 소환석이 없으면 (드문 케이스) 바로 종료
                var mat_guardian_summon_types = new List<short>();
                mat_guardian_summon_types.Add(StaticDataType.ItemType.GUARDIAN_SUMMON_STONE_COMMON);
                mat_guardian_summon_types.Add(StaticDataType.ItemType.GUARDIAN_SUMMON_STONE_TK);
                mat_guardian_summon_types.Add(StaticDataType.ItemType.GUARDIAN_SUMMON_STONE_SP);
                mat_guardian_summon_types.Add(StaticDataType.ItemType.JEWELRY_GRID_SUMMON);
                mat_guardian_summon_types.Add(StaticDataType.ItemType.JEWELRY_GRID);
                // Any of the five item types counts. On a null or empty result the actor ends at
                // once, with no updator bound and no guide shown.
                var list = data.GetInventory().GetItemListByType(mat_guardian_summon_types);
                if (list == null || list.Length <= 0)
                {
                    BgManager.instance.ForceSwipe(SectionPos.Square);
                    UnityEngine.Debug.LogError("can't find summone stone");
                    EndActor();
                    return;
                }

                this.updator = new update_delegate(stone_summon_upate);
                break;

            case DescType.SummonCash:
                // The button is made visible before the cash check, so it stays visible even when
                // the actor ends here.
                UI_CashSummon.instance.btn_summon_guardian.gameObject.SetActive(true);
                // The config value is a double and is truncated by the int cast before the
                // comparison. For example, 300.9 compares as 300, so Cash 300 continues and Cash
                // 299 ends the actor.
                double summon_guardian_by_cash_1 = RefConfig.GetInstance().GetDouble("summon_guardian_by_cash_1");
                // 캐쉬가 없으면 ( 드문 케이스) 바로 종료
                if (GarriNexSandBox.instance.GetGameUserInfo().Cash < (int)summon_guardian_by_cash_1)
                {
                    BgManager.instance.ForceSwipe(SectionPos.Square);
                    UnityEngine.Debug.LogError("can't find summone stone");
                    EndActor();
                    return;
                }

                this.updator = new update_delegate(cash_summon_update);
                break;

            // 영혼석이 없으면 진행하지 않음.
            case DescType.GrowthBySoulstone:
                var soulstone_list = data.GetInventory().GetItemListByType(StaticDataType.ItemType.GROW_STONE);
                if (soulstone_list == null || soulstone_list.Length == 0)
                {
                    BgManager.instance.ForceSwipe(SectionPos.Square);
                    UnityEngine.Debug.LogError("can't find summone stone");
                    EndActor();
                    return;
                }

                // 모든 가디언들이 최대 단계 도달시 진행 안함.
                var arr = GarriNexSandBox.instance.GetGameUserInfo().GetUserGuardianSlot().GetDisplayList();
                // Becomes true when some non-event guardian is still below MaxLevel, so growth is possible.
                bool can_grow = false;
                // Stops at the first non-event guardian below its MaxLevel. If only event
                // guardians are below max, or every guardian is at max, can_grow stays false and
                // the actor ends.
                foreach( var elem in arr )
                {
                    // 이벤트 가디언은 스킵합니다.
                    if (elem.UsageType == Guardian.GuardianUsageType.Event)
                        continue;

                    if (elem.Level < elem.MaxLevel)
                    {
                        can_grow = true;
                        break;
                    }
                }
                if ( can_grow == false )
                {
                    BgManager.instance.ForceSwipe(SectionPos.Square);
                    UnityEngine.Debug.LogError("can't find summone stone");
                    EndActor();
                    return;
                }

                this.updator = new update_delegate(enchant_soultone);
                break;

            case DescType.usage_mat_guardian_piece:
                var found_guardian_piece = data.GetInventory().GetItemListByType(StaticDataType.ItemType.GUARDIAN_PIECE);
                if (found_guardian_piece == null || found_guardian_piece.Length == 0)
                {
                    BgManager.instance.ForceSwipe(SectionPos.Square);
                    UnityEngine.Debug.LogError("can't find summone stone");
                    EndActor();
                    return;
                }

                this.updator = new update_delegate(desc_mat_guardian_piece_update);
                break;
            case DescType.desc_rune:
                this.updator = new update_delegate(desc_rune_update);
                break;
            case DescType.desc_evolve:
                this.updator = new update_delegate(desc_evolve_update);
                break;
            case DescType.desc_exceed:
                this.updator = new update_delegate(desc_exceed_update); // 초월시키기.
                break;
            case DescType.desc_enchant:
                this.updator = new update_delegate(desc_enchant_update);// 마력 연성.
                break;
            }


            // Reached only when the chosen case's checks passed. The guide first points at the
            // guardian area.
            ShowTipGuide(BgManager.instance.col_guardian);
        }

        public override void Update()
        {
            // Runs the step method bound in Start.
            this.updator();
        }

        public void desc_evolve_update()
        {
        switch (step)
        {
        case 0: // 1.가디언 스왑대기.
        {
            // If the guardian box is already open, the swipe is skipped. Otherwise this waits
            // until the background is in its Swipe step, forces it to the Dock and points at the
            // guardian collider.
            if (!IsPopupPanel_Opened(UI_GuardianBoxV2.instance))
            {
                if (BgManager.instance.GetStep() == BgManager.Step.Swipe)
                {
                    BgManager.instance.ForceSwipe(SectionPos.Dock);
                    this.ShowTipGuide(BgManager.instance.col_guardian);
                    this.step++;
                }
            }
            else
            {
                this.step++;
            }
        } break;
        case 1:     // 2.진화시킬 가디언 선택.
        {
            // Waits for the box to be open with the evolution window closed. The slot found here
            // becomes target_slot, and the tip anchors on its max-level text.
            if (IsPopupPanel_Opened(UI_GuardianBoxV2.instance) && !UI_GuardianEvolution.instance.gameObject.activeSelf)
            {
                this.target_slot = UI_GuardianBoxV2.instance.guardian.FindCanEvolveGuardianAndScrollUp();
                this.ShowTipGuide(this.desc_msg, this.target_slot.txt_level_max.transform);
                this.step++;
            }
        } break;
        case 2:     // 3.선택 설명
        {
            // A tap release anywhere moves the tip onto the target slot's collider.
            var st = TelteLor.InputModule.SingleTouchUp();
            if (st != null)
            {
                this.ShowTipGuide(this.desc_msg+1, this.target_slot.col);
                this.step++;
            }
        } break;
        case 3:     // 4.가디언 진화 버튼 설명
        {
            // Advances only when the player has selected the same slot that was found in step 1.
            if (UI_GuardianBoxV2.instance.guardian.GetSelectedGuardianSlot() == this.target_slot)
            {
                this.ShowTipGuide(UI_GuardianBoxV2.instance.btn_guardian_growth.col);
                this.step++;
            }
        } break;
        case 4:     // 5.가디언 강화 창 설명. 진화석 준비부터 설명
        {
            if (IsPopupPanel_Opened(UI_GuardianEvolution.instance))
            {
                // With desc_msg 500, this window shows 502 first, then 503 and 504 on the next two
                // taps.
                this.ShowTipGuide(this.desc_msg + 2, UI_GuardianEvolution.instance.mat_slots[0].transform);
                this.step++;
            }
        } break;
        case 5:     // 6.진화 준비 설명
        {
            if (TelteLor.InputModule.SingleTouchUp() != null)
            {
                this.ShowTipGuide(this.desc_msg + 3, UI_GuardianEvolution.instance.mat_slots[0].transform);
                this.step++;
            }
        } break;
        case 6:     // 7.강화 비용 설명
        {
            if (TelteLor.InputModule.SingleTouchUp() != null)
            {
                this.ShowTipGuide(this.desc_msg + 4, UI_GuardianEvolution.instance.txt_cost.transform);
                // Shows desc_msg+4, then waits for one more tap before ending the actor.
                this.step++;
            }
        } break;
        case 7:     // 8.비용 설명 이후 종료
        {
            // A final tap after the cost message hides the guide and ends the actor.
            if (TelteLor.InputModule.SingleTouchUp() != null)
            {
                this.HideTipGuide();
                this.EndActor();
            }
        } break;
        }
        }

        public void desc_exceed_update()
        {
            switch (this.step)
            {
            case 0:     // 1.가디언 스왑 대기중
            {
                if(!IsPopupPanel_Opened(UI_GuardianBoxV2.instance))
                {
                    if( BgManager.instance.GetStep() == BgManager.Step.Swipe )
                    {
                        BgManager.instance.ForceSwipe(SectionPos.Dock);

                        this.ShowTipGuide(BgManager.instance.col_guardian);
                        this.step++;
                    }
                }
                else
                {
                    this.step++;
                }
            } break;
            case 1:     // 2.초월시킬 가디언 선택
            {
                // Same wait as in evolve, but the slot comes from the exceed search and the tip
                // anchors on the slot's collider.
                if (IsPopupPanel_Opened(UI_GuardianBoxV2.instance) && !UI_GuardianEvolution.instance.gameObject.activeSelf)
                {
                    this.target_slot = UI_GuardianBoxV2.instance.guardian.FindCanExceedGuardianAndScrollup();
                    this.ShowTipGuide(this.desc_msg, this.target_slot.col);
                    this.step++;
                }
            } break;
            case 2:     // 가디언 초월 버튼 설명.
            {
                // Waits until the player selects the target slot, then points at the growth
                // button.
                if (UI_GuardianBoxV2.instance.guardian.GetSelectedGuardianSlot() == this.target_slot)
                {
                    this.ShowTipGuide(UI_GuardianBoxV2.instance.btn_guardian_growth.col);
                    this.step++;
                }
            } break;
            case 3:     // 3.가디언 초월창 설명. 초월석
            {
                // The exceed path opens UI_GuardianEnchant, so this waits for that window.
                if(IsPopupPanel_Opened(UI_GuardianEnchant.instance))
                {
                    this.ShowTipGuide(
                        this.desc_msg + 1, UI_GuardianEnchant.instance.mat_slot.transform);
                    this.step++;
                }
            } break;
            case 4:     // 4.재료 등록한 이후
            {
                // A tap moves from the material slot message (desc_msg + 1) to the cost message
                // (desc_msg + 2). The next tap ends the actor.
                if (TelteLor.InputModule.SingleTouchUp() != null)
                {
                    this.ShowTipGuide(this.desc_msg + 2, UI_GuardianEnchant.instance.txt_cost.transform);
                    this.step++;
                }
            } break;
            case 5:     // 5.비용 설명
            {
                if (TelteLor.InputModule.SingleTouchUp() != null)
                {
                    this.HideTipGuide();
                    this.EndActor();
                }
            } break;
            }
        }

        public void desc_enchant_update()
        {
            switch (this.step)
            {
            case 0: // 스페셜 강화창 닫기.
            {
                // If the special-function popup is showing, the guide is hidden and input filters
                // are cleared so the player can close it. Otherwise steps 0 and 1 are skipped.
                if(UI_Popup_NewSpecialFuncion.instance.gameObject.activeSelf)
                {
                    this.HideTipGuide();
                    TelteLor.InputModule.col_filters = null;
                    TelteLor.InputModule.enable_collision = true;
                    this.step++;
                }
                else
                {
                    this.step = 2;
                }
            } break;
            case 1: // 강화창 닫을때 까지 대기.
            {
                // Every frame, keeps the popup's OK button on the current input layer until the
                // popup closes. Then collision is turned off again.
                if(UI_Popup_NewSpecialFuncion.instance.btn_ok.input_layer != TelteLor.InputModule.layer)
                {
                    UI_Popup_NewSpecialFuncion.instance.btn_ok.SetInputLayer(TelteLor.InputModule.layer);
                }

                if (!UI_Popup_NewSpecialFuncion.instance.gameObject.activeSelf)
                {
                    TelteLor.InputModule.enable_collision = false;
                    this.step++;
                }
            } break;
            case 2: // 1.준비 가디언 스왑.
            {
                if (!IsPopupPanel_Opened(UI_GuardianBoxV2.instance))
                {
                    if (BgManager.instance.GetStep() == BgManager.Step.Swipe)
                    {
                        BgManager.instance.ForceSwipe(SectionPos.Dock);

                        this.ShowTipGuide(BgManager.instance.col_guardian);
                        this.step++;
                    }
                }
                else
                {
                    this.step++;
                }
            } break;
            case 3: // 2.강화 시킬 가디언 선택.
            {
                // Waits for the box to open. The enchant search supplies target_slot.
                if (IsPopupPanel_Opened(UI_GuardianBoxV2.instance))
                {
                    this.target_slot = UI_GuardianBoxV2.instance.guardian.FindCanEnchantGuardianSlotAndScorllup();
                    this.ShowTipGuide(this.desc_msg, this.target_slot.col);
                    this.step++;
                }
            } break;
            case 4: // 강화 버튼 설명
            {
                if (UI_GuardianBoxV2.instance.guardian.GetSelectedGuardianSlot() == this.target_slot)
                {
                    // Reuses desc_msg rather than a later id while pointing at the enchant button.
                    this.ShowTipGuide(this.desc_msg, UI_GuardianBoxV2.instance.btn_guardian_enchant.col);
                    this.step++;
                }
            } break;
            case 5: // 3.가디언 연성 창 설명. 진화석
            {
                // Points at the first material entry of the evolve-enchant window.
                if (IsPopupPanel_Opened(UI_Guardian_Evolve_Enchant.instance))
                {
                    this.ShowTipGuide(
                        this.desc_msg + 1, UI_Guardian_Evolve_Enchant.instance.material_info.materials[0].transform);
                    this.step++;
                }
            } break;
            case 6: // 4.재료 등록한 이후
            {
                if (TelteLor.InputModule.SingleTouchUp() != null)
                {
                    this.ShowTipGuide(this.desc_msg + 2, UI_Guardian_Evolve_Enchant.instance.txt_cost.transform);
                    this.step++;
                }
            } break;
            case 7: // 5.비용 설명
            {
                if (TelteLor.InputModule.SingleTouchUp() != null)
                {
                    this.HideTipGuide();
                    this.EndActor();
                }
            } break;
            }
        }

        /// 가디언 룬 장착 설명.
        public void desc_rune_update()
        {
            switch (this.step)
            {
            case 0:
            {
                // Points at the first guardian slot once the box is open. No swipe handling comes
                // first here.
                if (IsPopupPanel_Opened(UI_GuardianBoxV2.instance))
                {
                    // 가디언 탭 포인트.
                    UI_Guardian_Item slot = UI_GuardianBoxV2.instance.guardian.FindFirstGuardianSlot();
                    this.ShowTipGuide(this.desc_msg, slot.col);
                    this.step++;
                }
                break;
            }
            case 1:
            {
                // When the equip panel appears, the tip anchors on its second slot (index 1) for
                // two messages in a row.
                if (UI_GuardianBoxV2.instance.equip_manager.gameObject.activeSelf)
                {
                    this.ShowTipGuide(this.desc_msg + 1, UI_GuardianBoxV2.instance.equip_manager.slots[1].transform);
                    this.step++;
                }
            } break;

            case 2:
            {
                if (TelteLor.InputModule.SingleTouchUp() != null)
                {
                    this.ShowTipGuide(this.desc_msg + 2, UI_GuardianBoxV2.instance.equip_manager.slots[1].transform);
                    this.step++;
                }
            } break;
            case 3:
            {
                if (TelteLor.InputModule.SingleTouchUp() != null)
                {
                    this.ShowTipGuide(UI_GuardianBoxV2.instance.btn_close.col);
                    this.step++;
                }
            } break;
            case 4:
            {
                // Ends only once the box has closed and the background is back in its Swipe step,
                // then swipes to the square.
                if (!UI_GuardianBoxV2.instance.gameObject.activeSelf && BgManager.instance.GetStep() == BgManager.Step.Swipe)
                {
                    BgManager.instance.ForceSwipe(SectionPos.Square);

                    this.HideTipGuide();
                    this.EndActor();
                }
            } break;
            }
        }

        /// 가디언 조각 용도 설명.
        public void desc_mat_guardian_piece_update()
        {
            switch (this.step)
            {
            case 0: // 설명
            {
                // Start has already checked that at least one guardian piece existed, so the first
                // entry of the list is used.
                if(IsPopupPanel_Opened(UI_GuardianBoxV2.instance))
                {
                    PlayerCharacter data = MainControl.instance.GetCharModel().char_data;
                    GameItem[] found_list;
                    found_list = data.GetInventory().GetItemListByType(StaticDataType.ItemType.GUARDIAN_PIECE);
                    UI_Guardian_Item slot = UI_GuardianBoxV2.instance.guardian.FindItemSlotUid(found_list[0].ItemUid);
                    // 가디언 페이지 조각과 조각 배합 노트로 안내.
                    UI_GuardianBoxV2.instance.guardian.SetForceScrollToTop(slot.owner2);
                    this.ShowTipGuide(this.desc_msg, slot.col);
                    this.step++;
                }
            } break;
            case 1: // 상세 정보창에서 조작 버튼 부분.
            {
                // Waits for the piece detail panel, then points at the combine button.
                if(UI_GuardianBoxV2.instance.guardian.desc_guardian_piece.gameObject.activeSelf)
                {
                    // 가디언 페이지 조각과 조각 배합 노트로 안내.
                    this.ShowTipGuide(UI_GuardianBoxV2.instance.btn_piece_combine.col);
                    this.step++;
                }
            } break;
            case 2: // 제작창.
            {
                if (IsPopupPanel_Opened(UI_GuardianForge.instance))
                {
                    GameItem item = UI_GuardianForge.instance.TargetItem;
                    short item_type = item.GetItemType();
                    // Item type 31 reads its required count from the evolving-material table and
                    // type 30 from the soul-stone table. Any other type keeps 0, so the count
                    // check below passes.
                    int required_count = 0;
                    switch (item_type)
                    {
                    case 31:
                    {
                        var record = RefGuardianMakingEvolvingMaterial.GetInstance().Get(item.RefId);
                        required_count = record.require_count;
                    } break;
                    case 30:
                    {
                        var record = RefGuardianMakingSoulStone.GetInstance().Get(item.RefId);
                        required_count = record.require_count;
                    } break;
                    }

                    // For example, with 3 pieces against a required 5, the guide is hidden, input
                    // is freed and the flow jumps to step 7 to wait for the box to close.
                    // Otherwise the actor registers for the build response.
                    if (item.Count < required_count)
                    {
                        this.HideTipGuide();
                        TelteLor.InputModule.col_filters = null;
                        TelteLor.InputModule.enable_collision = true;
                        this.step = 7;
                    }
                    else
                    {
                        UI_GuardianBoxV2.instance.SetGuardianTutorialCallback(this);
                        this.ShowTipGuide(UI_GuardianForge.instance.btn_build.col);
                        this.step++;
                    }
                }
            } break;
            // Stays here until OnSummonFinished advances step.
            case 3: // 제작 버튼 누르면 응답 올때 까지 대기.
            {
            } break;

            // Runs for one frame after the response and points at the forge close button.
            case 4: // 응답 이후 닫기 버튼.
            {
                this.HideTipGuide();

                this.ShowTipGuide(UI_GuardianForge.instance.btn_close.col);
                this.step++;
            } break;

            case 5: // 제작창 닫기 받기 기다림.
            {
                if (!UI_GuardianForge.instance.gameObject.activeSelf)
                {
                    UI_Guardian_Desc_Guardian desc_slot = (UI_Guardian_Desc_Guardian)UI_GuardianBoxV2.instance.guardian.desc_guardian;
                    // If no guardian detail view is present after the forge closes, the actor
                    // swipes to the square and ends.
                    if (desc_slot == null)
                    {
                        this.HideTipGuide();
                        BgManager.instance.ForceSwipe(SectionPos.Square);
                        this.EndActor();
                        break;
                    }
                    this.ShowTipGuide(this.desc_msg + 1, desc_slot.skill_info.skill_slots[1].col);
                    this.step++;
                }
            } break;

            case 6: // 스킬 설명창 이후.
            {
                UI_Guardian_Desc_Guardian desc_slot = (UI_Guardian_Desc_Guardian)UI_GuardianBoxV2.instance.guardian.desc_guardian;
                // Once the skill tooltip opens, the guide is hidden and input is freed. Step 7
                // then waits for the box to close.
                if (desc_slot.skill_info.root_tooltip.gameObject.activeSelf)
                {
                    this.HideTipGuide();
                    TelteLor.InputModule.col_filters = null;
                    TelteLor.InputModule.enable_collision = true;
                    this.step++;
                }
            } break;

            case 7:
            {
                // Final exit, shared with the low-piece-count branch of step 2.
                if (!UI_GuardianBoxV2.instance.gameObject.activeSelf && BgManager.instance.GetStep() == BgManager.Step.Swipe)
                {
                    this.HideTipGuide();

                    TelteLor.InputModule.col_filters = null;
                    TelteLor.InputModule.enable_collision = true;

                    BgManager.instance.ForceSwipe(SectionPos.Square);
                    this.EndActor();
                }
            } break;
            }
        }

        /// 가디언 마력 연성
        public void enchant_soultone()
        {
            switch (this.step)
            {
            case 0: // 마력 연성시킬 가디언.
            {
                // Repeats the scan from Start and takes the first non-event guardian below its
                // MaxLevel. Start had ended the actor when none existed.
                if(IsPopupPanel_Opened(UI_GuardianBoxV2.instance))
                {
                    // 모든 가디언들이 최대 단계 도달시 진행 안함.
                    var arr = GarriNexSandBox.instance.GetGameUserInfo().GetUserGuardianSlot().GetDisplayList();
                    Guardian found = null;
                    foreach (var elem in arr)
                    {
                        // 이벤트 가디언은 스킵합니다.
                        if (elem.UsageType == Guardian.GuardianUsageType.Event)
                            continue;

                        if (elem.Level < elem.MaxLevel)
                        {
                            found = elem;
                            break;
                        }
                    }

                    UI_Guardian_Item slot = UI_GuardianBoxV2.instance.guardian.FindGuardianSlotUid(found.GuardianUid);
                    this.ShowTipGuide(this.desc_msg, slot.col);

                    this.step++;
                }
            } break;
            case 1: // 가디언 강화 버튼 들어갈때 까지 대기
            {
                // Waits for the guardian detail view, then points at the growth button.
                if (UI_GuardianBoxV2.instance.guardian.desc_guardian.gameObject.activeSelf)
                {
                    this.ShowTipGuide(UI_GuardianBoxV2.instance.btn_guardian_growth.col);
                    this.step++;
                }
            } break;
            case 2: // 연성창이 열렸을때. 영혼석 일 때 강화시 추가 강화 사용하는 부분.
            {
                if (IsPopupPanel_Opened(UI_GuardianEvolution.instance))
                {
                    PlayerCharacter data = MainControl.instance.GetCharModel().char_data;
                    GameItem[] found_list;
                    // The first grow stone in the inventory gives the slot that the guide points
                    // at.
                    found_list = data.GetInventory().GetItemListByType(StaticDataType.ItemType.GROW_STONE);
                    UI_Guardian_Item slot = UI_GuardianBoxV2.instance.guardian.FindItemSlotUid(found_list[0].ItemUid);
                    this.ShowTipGuide(slot.col);
                    this.step++;
                }
            } break;
            case 3: // 강화석 이미지를 터치하면.
            {
                // Advances when the stone's detail panel is showing, and then points at the
                // material select button.
                if (UI_GuardianBoxV2.instance.guardian.desc_etc.gameObject.activeInHierarchy)
                {
                    this.ShowTipGuide(UI_GuardianBoxV2.instance.btn_select_ston_material.col);
                    this.step++;
                }
            } break;
            case 4: // 강화석 등록하면 강화 비용 설명.
            {
                // Waits until a stone is placed in the first material slot, then explains the
                // cost.
                if (UI_GuardianEvolution.instance.mat_slots[0].GetGuardianStone() != null)
                {
                    this.ShowTipGuide(this.desc_msg + 1, UI_GuardianEvolution.instance.txt_cost.transform);
                    this.step++;
                }
            } break;
            case 5: // 가디언 강화 버튼 터치하면 패스
            {
                if(TelteLor.InputModule.SingleTouchUp() != null)
                {
                    // On a tap, if the needed gold exceeds the player's gold, steps 6 and 7 are
                    // skipped by jumping to 7, which only points at the close button. Otherwise
                    // the actor registers for the response and points at the growth button.
                    if (UI_GuardianEvolution.instance.NeedEnchantGold > GarriNexSandBox.instance.GetGameUserInfo().Gold)
                    {
                        this.step = 7;
                    }
                    else
                    {
                        UI_GuardianBoxV2.instance.SetGuardianTutorialCallback(this);
                        this.ShowTipGuide(UI_GuardianEvolution.instance.btn_growth.col);
                        this.step ++;
                    }
                }
            } break;
            // Stays here until OnSummonFinished advances step.
            case 6: // 가디언 강화 요청 왔을때까지 대기.
            {
            } break;
            
            // Runs for a single frame. It swaps the guide onto the close button and moves on.
            case 7: // 가디언 강화창 닫기 전까지 대기
            {
                this.HideTipGuide();

                this.ShowTipGuide(UI_GuardianEvolution.instance.btn_close.col);
                this.step++;
            } break;

            case 8: // 강화 연출끝나고 상세하게 가디언 정보가 표시되면 설명 시작.
            {
                // If no guardian detail view is present, the actor swipes to the square and ends.
                // Otherwise the tip anchors on the selected slot with desc_msg + 2.
                if (!UI_GuardianEvolution.instance.gameObject.activeSelf)
                {
                    UI_Guardian_Desc_Guardian desc_slot = (UI_Guardian_Desc_Guardian)UI_GuardianBoxV2.instance.guardian.desc_guardian;
                    if (desc_slot == null)
                    {
                        this.HideTipGuide();
                        BgManager.instance.ForceSwipe(SectionPos.Square);
                        this.EndActor();
                        break;
                    }
                    var slot = UI_GuardianBoxV2.instance.guardian.GetSelectedGuardianSlot();
                    this.ShowTipGuide(this.desc_msg + 2, slot.transform);
                    this.step++;
                }
            } break;

            case 9: // 마력 연성하여 얻은 마력 스킬 설명.
            {
                if (TelteLor.InputModule.SingleTouchUp() != null)
                {
                    UI_Guardian_Desc_Guardian desc_slot = (UI_Guardian_Desc_Guardian)UI_GuardianBoxV2.instance.guardian.desc_guardian;
                    // 점금 해제 상태의 스킬 슬롯중 첫번째..
                    var found_slot = desc_slot.skill_info.FirstGetLockedSlot();
                    if (found_slot == null)
                    {
                        // 전부 스킬을 얻어서 첫슬롯 혹은 2번째슬롯이 풀려 있으면 이부분 넘어가도록 합니다.
                        this.HideTipGuide();
                        TelteLor.InputModule.col_filters = null;
                        TelteLor.InputModule.enable_collision = true;
                        this.step = 11;
                    }
                    else
                    {
                        // 두번째 잠금 해제된 스킬 슬롯.
                        this.ShowTipGuide(this.desc_msg + 3, found_slot.col);
                        this.step++;
                    }
                }
            } break;
            case 10: // 스킬 상세 설명에 들어가면.
            {
                UI_Guardian_Desc_Guardian desc_slot = (UI_Guardian_Desc_Guardian)UI_GuardianBoxV2.instance.guardian.desc_guardian;
                // Once the skill tooltip opens, the guide is hidden and input is freed for the
                // final close.
                if (desc_slot.skill_info.root_tooltip.gameObject.activeSelf)
                {
                    this.HideTipGuide();
                    TelteLor.InputModule.col_filters = null;
                    TelteLor.InputModule.enable_collision = true;
                    this.step++;
                }
            } break;

            case 11: // 스킬 상세 설명 이후. 닫기로 닫힘
            {
                // Ends only after the box closes and the background is in its Swipe step.
                if (!UI_GuardianBoxV2.instance.gameObject.activeSelf && BgManager.instance.GetStep() == BgManager.Step.Swipe)
                {
                    this.HideTipGuide();

                    TelteLor.InputModule.col_filters = null;
                    TelteLor.InputModule.enable_collision = true;

                    BgManager.instance.ForceSwipe(SectionPos.Square);
                    this.EndActor();
                }
            } break;
            }
        }

        /// 캐쉬로 소환.
        public void cash_summon_update()
        {
            switch (this.step)
            {
            case 0: // 캐쉬 소환 버튼.
            {
                // Waits for the box, then points at the cash summon button that Start made
                // visible.
                if( IsPopupPanel_Opened(UI_GuardianBoxV2.instance))
                {
                    this.ShowTipGuide(this.desc_msg, UI_CashSummon.instance.btn_summon_guardian.col);
                    this.step++;
                }
            } break;
            case 1: // 진행 대기.
            {
                // Once the purchase confirm popup opens, the actor registers with the guardian box
                // for the summon response.
                if (IsPopupPanel_Opened(UI_Popup_ConfirmBuy.instance))
                {
                    this.ShowTipGuide(UI_Popup_ConfirmBuy.instance.btn_confirm.col);
                    UI_GuardianBoxV2.instance.SetGuardianTutorialCallback(this);

                    this.step++;
                }
            } break;

            // Stays here until OnSummonFinished advances step.
            case 2: // 소환 응답 기다림.
            {
            } break;

            // Runs for one frame after the response and points at the box's close button.
            case 3: // 닫기 버튼.
            {
                this.ShowTipGuide(UI_GuardianBoxV2.instance.btn_close.col);
                this.step++;
            } break;

            case 4: // 닫힌 후. 설명 마침.
            {
                // Waits for the box to close and the background to return to its Swipe step before
                // ending and swiping to the square.
                if (!UI_GuardianBoxV2.instance.gameObject.activeSelf && BgManager.instance.GetStep() == BgManager.Step.Swipe)
                {
                    this.EndActor();
                    this.HideTipGuide();

                    BgManager.instance.ForceSwipe(SectionPos.Square);
                }
            } break;
            }
        }
            


        /// 소환석 으로 소환.
        public void stone_summon_upate()
        {
            switch (this.step)
            {
            case 0: // 소환석 상자열기.
            {
                if (IsPopupPanel_Opened(UI_GuardianBoxV2.instance))
                {
                    // Registers for the response before any slot is found, then scrolls to the
                    // first summon stone and makes it target_slot.
                    UI_GuardianBoxV2.instance.SetGuardianTutorialCallback(this);

                    // auto scroll 시킴. 소환석을 찾아서 그리고 설명.
                    this.target_slot = UI_GuardianBoxV2.instance.guardian.FindFirstGuardianSummonStone();
                    this.step++;
                    this.ShowTipGuide(this.desc_msg, this.target_slot.col);
                }
            } break;
            case 1: // 소환석 선택하고 버튼 목록 열렸을때.
            {
                // Advances when the stone is selected, points at the summon button and registers
                // the callback again.
                if (UI_GuardianBoxV2.instance.guardian.GetSelectedGuardianSlot() == this.target_slot)
                {
                    this.step++;

                    this.ShowTipGuide(UI_GuardianBoxV2.instance.btn_summon.col);
                    UI_GuardianBoxV2.instance.SetGuardianTutorialCallback(this);
                }
            } break;

            // Stays here until OnSummonFinished advances step.
            case 2: // 응답 대기.
            {
            } break;

            case 3: // 닫기 버튼.
            {
                this.ShowTipGuide(UI_GuardianBoxV2.instance.btn_close.col);
                this.step++;
            } break;

            case 4: // 닫힌후 설명 마침.
            {
                // Ends and swipes to the square after the box closes. The guide is not hidden in
                // this branch.
                if (!UI_GuardianBoxV2.instance.gameObject.activeSelf && BgManager.instance.GetStep() == BgManager.Step.Swipe)
                {
                    this.EndActor();

                    BgManager.instance.ForceSwipe(SectionPos.Square);
                }
            } break;
            }
        }

        /// <summary>
        /// Response handler for the request steps. It does nothing while the tutorial UI is
        /// inactive. When s is 0, it only hides the guide and leaves step unchanged. Any other
        /// value moves past the waiting step and clears the guardian box callback.
        /// </summary>
        public void OnSummonFinished(int s)
        {
            if (!UI_Tutorial.instance.gameObject.activeSelf)
            {
                return;
            }
            if (s == 0)
            {
                this.HideTipGuide();
            }
            else
            {
                this.step++;
                UI_GuardianBoxV2.instance.SetGuardianTutorialCallback(null);
            }
        }
    }
}
