/*
 * Runs the guardian box popup: a lazily created singleton panel that lists owned guardians and
 * summon stones, keeps a three-slot deck under a cost limit, shows the selected guardian's 3D
 * model on a stand in the background scene, and routes each slot tap according to the current
 * mode. The instance property builds the panel from resources, and InitSingleton wires every
 * button to a method by name. Show raises the input layer by one and Hide puts it back.
 * cur_show_type is the shared state that OnSelectedGuardianSlot reads to decide whether a tap
 * toggles buttons, feeds a material to the enchant, fusion or rune popups, or loads a model. The
 * summon coroutines send a request, play the stone and slide animations, select the new guardian's
 * slot and wait on the name popup before restoring the UI; the nested RuneMenu and RuneEquip
 * classes drive the rune sub-panels and call back into the singleton.
 */
using UnityEngine;
using GarriNex.SandBox;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using TelteLor.UI;
using TelteLor.MiniJSON;
using TelteLor.Scene;
using TelteLor;
using GarriNex.Effect;
using GarriNex.Popup;
using GarriNex;

namespace GarriNex.MainUI
{
    /// <summary>
    /// Popup panel whose fade state (fading, is_fade_out, FadeOut) comes from the PopupPanel base.
    /// Only one copy exists at a time: it is reached through the static instance property, and the
    /// nested rune classes, the summon flows and other popups all talk to it through that property.
    /// </summary>
    public class UI_GuardianBox : TelteLor.UI.PopupPanel
    {
//--- UI 핸들 영역
        // 가디언 엔티티
        public UI_Guardian_Board guardian;

        /// <summary>
        /// Stand, pivot, front and back are overwritten, together with bg_root, from
        /// BgManager.instance.ref_guardian_tr in SetRefGuardianTransform, so values set on the
        /// prefab are replaced during InitSingleton. Models are parented under guardian_stand, and
        /// the local positions of front and back decide where the two models stand when a pair is
        /// shown for fusion.
        /// </summary>
        public Transform guardian_stand;
        public Transform guardian_pivot;
        public Transform guardian_stand_front;
        public Transform guardian_stand_back;

        public Transform bg_root;

        // 덱에 등록된 가디언 슬롯
        public Transform deck_root;
        /// <summary>
        /// These four mix poses are copied, local position and rotation, onto this panel and onto
        /// the condition, money and cash-summon panels in _StartSummonGuardianByMix, so the mix
        /// summon plays with the whole UI in the slid-out layout without running the slide
        /// animations.
        /// </summary>
        public Transform mix_pos_guardian_box;
        public Transform mix_pos_cash_summon;
        public Transform mix_pos_condition;
        public Transform mix_pos_money_info;

        // 좌하단 닫기 버튼
        public ButtonControl btn_close;
        /// <summary>
        /// In Menu mode SetShowType shows btn_close and hides btn_back; the other modes leave both
        /// as they were. OnBtnBack returns to Menu, while OnBtnClose closes the whole box.
        /// </summary>
        public ButtonControl btn_back;


        // 우하단 가디언 소환 버튼
        public ButtonControl btn_summon;
        /// <summary>
        /// Shown next to btn_summon only for a stone that is not a gold or silver box and whose
        /// stack count is exactly 1; ref_summon_btn_pos then moves btn_summon aside to make room
        /// for it.
        /// </summary>
        public ButtonControl btn_summon_all;

        // 좌하단 가디언 강화 버튼
        public ButtonControl btn_enchant;
        /// <summary>
        /// Frame and label of the enchant button. The button itself is shown or hidden in
        /// OnSelectedGuardianSlot according to whether the guardian can still level or enchant.
        /// </summary>
        public FrameBoard frame_btn_enchant;
        public TextLabel txt_btn_enchant;
        public TextLabel txt_btn_max_enchant;

        // 우하단 가디언 승급 버튼
        public ButtonControl btn_fusion;
        /// <summary>
        /// Frame and label of the fusion button. OnSelectedGuardianSlot switches the shader between
        /// Basic and Grayscale, the frame texture and the text so the one button serves as grow-up,
        /// trade or a greyed max state.
        /// </summary>
        public FrameBoard frame_btn_fusion;
        public TextLabel txt_btn_fusion;

// 덱 슬롯 변수 시작
        public Texture tex_default_empty; // 가디언슬롯에서 가져왔음.

        /// <summary>
        /// Three deck slots. Slot 0 is the one the leader hint in RefreshCost watches, and
        /// SetRegistedGuardian fills slots 0 to 2 from deck list entries 4 to 6. Several loops
        /// assume exactly three entries.
        /// </summary>
        public UI_Select_Skill_Item[] deck_slot_guardians;
        public UI_Equip_GuardianDesc deck_slot_desc;
        /// <summary>
        /// Positions for the deck description card. Index 0 is used on Show, index 1 when the
        /// player switches to another slot, and the selected slot's own index when the player taps
        /// the same slot again, so the array needs at least three entries.
        /// </summary>
        public Vector3[] deck_desc_pos;

        /// <summary>
        /// Shown by RefreshCost only while deck slot 0 is empty.
        /// </summary>
        public TextLabel txt_leader;

        /// <summary>
        /// Index 0 is the summon button's position when it stands alone; index 1 is its position
        /// when btn_summon_all sits beside it.
        /// </summary>
        public Vector3[] ref_summon_btn_pos;

        /// <summary>
        /// Three button groups under the description. In Menu mode exactly one is active: part_menu
        /// for a guardian, part_rune for a rune item and part_summon for any other stone. Every
        /// non-menu mode hides all three.
        /// </summary>
        public GameObject part_menu;
        public GameObject part_summon;
        public GameObject part_rune;
// 덱 슬롯 변수 끝.

        // 타이틀
        public TextLabel txt_title;

        /// <summary>
        /// Shows owned/capacity in Menu mode, and the enchant sub-title in the other modes.
        /// </summary>
        public TextLabel txt_sub_title;
        // 비용표시
        public TextLabel txt_cost;

        /// <summary>
        /// Fusion button frame textures. The red and normal frames are set in the branch for
        /// guardians of LEGEND grade and above, and the yellow frame is set for the trade button.
        /// </summary>
        public Texture frame_btn_normal;
        public Texture frame_btn_max;
        public Texture frame_btn_red;
        public Texture frame_btn_yellow;

// 가디언 하단 룬 장착 버튼 시작
        public RuneMenu rune_menu;
// 가디언 하단 룬 장착 버튼 끝

        public float move_obj_speed = 1.0f;

//--- 내부 변수 영역
        private static UI_GuardianBox _instance;

        // 가디언 회전용 터치 충돌체
        public BoxCollider touch_collider;

// 새로운 룬 장착창
        public RuneEquip rune_equip;

        /// <summary>
        /// Current mode of the panel. It is written only by SetShowType, and by Hide, which resets
        /// it to Menu without refreshing. OnSelectedGuardianSlot and SetupGuardianModel branch on
        /// it.
        /// </summary>
        private ShowType cur_show_type; // 전체 제어


        // 입력 처리용.
        private int prev_layer;


        // 캐슁 정보
        private GuardianModel selected_guardian_model; // 선택된 가디언 모델
        /// <summary>
        /// Second model, shown at the back position while two guardians are displayed for fusion.
        /// It is set only by SetupGuardianModel2.
        /// </summary>
        private GuardianModel selected_guardian_model_2;
        /// <summary>
        /// Stone model spawned by _Spawn_GuardianStone. StartGuardianAppearEffect and
        /// _StartPaidSummonEffect_Cash2 attach their burst effect to it and then destroy it, so a
        /// stone must be spawned before those run.
        /// </summary>
        private ItemModel selected_guardian_stone; // 선택된 가디언 스톤

        /// <summary>
        /// List slot that held the guardian when the enchant or fusion button was pressed.
        /// </summary>
        private UI_Guardian_Item pre_selected_slot;

        // 현재 로딩된 가디언 uid
        private long pre_loaded_guardian_uid = 0;
        /// <summary>
        /// Local rotation of guardian_stand captured in SetRefGuardianTransform.
        /// ClearSelectedGuardian and the summon and fusion buttons put it back, which undoes any
        /// turning left on the stand.
        /// </summary>
        private Quaternion pivot_rot;

        /// <summary>
        /// Slot pressed on touch down. ProcessInput resolves it on touch up only when the finger
        /// lifts over the same collider, so dragging off a slot cancels the tap.
        /// </summary>
        private UI_Select_Skill_Item down_skill_slot;
        /// <summary>
        /// Rune equip slot pressed on touch down. It is looked up only when the touch did not land
        /// on a deck slot, and it is cleared on every touch up.
        /// </summary>
        private UI_Equip_Guardian_Skill down_equipable_rune_slot;

        // 덱 슬롯
        private UI_Select_Skill_Item cur_skill_slot = null;
        /// <summary>
        /// Index 0 to 2 of the selected deck slot, or -1 before any selection.
        /// OnRegisterGuardianSlot does nothing while it is -1.
        /// </summary>
        private int selected_skill_slot = -1;

        /// <summary>
        /// One-shot delay read by the next SetupGuardianModel, which hides the stand for that many
        /// seconds and then resets the value to 0. StartFusionEffect sets 0.8 so the new model
        /// appears after the fusion effect.
        /// </summary>
        private float show_delay_time = 0.0f;

        /// <summary>
        /// Decides how StartGuardianAppearEffect ends. When true, the cash summon result panel is
        /// shown; when false, the slid UI is restored. RestoreSlideUIAnimation always clears it.
        /// </summary>
        private bool paid_summon;
        /// <summary>
        /// Nonzero during a mix summon. StartGuardianAppearEffect then skips the slide animation
        /// and uses this uid instead of reading the result, and resets it to 0.
        /// </summary>
        private long mix_guardian_uid;

        /// <summary>
        /// Multiplies the horizontal drag into degrees of world Y rotation in Update. With 0.5, a
        /// drag of 40 units to the right turns the model by -20 degrees.
        /// </summary>
        public float rotationspeed = 0.5f;
        /// <summary>
        /// x of the last processed touch. It is reset on each move, so every frame rotates only by
        /// the movement since the previous frame.
        /// </summary>
        public float start_x;

        /// <summary>
        /// Tutorial hooks. OnBtnSummon calls OnSummonFinished(0) on both hooks before it starts and
        /// OnSummonFinished(1) after it finishes, except on the box path, which leaves early.
        /// </summary>
        private TA_SummonGuardian tutorial_callback;
        private TA_EnchantGuardian tutorial_callback2;

        #region Initialize Method
        /// <summary>
        /// Reports whether the singleton exists, without creating it the way the instance property
        /// would.
        /// </summary>
        public static bool IsValidateInterface()
        {
            return (_instance != null);
        }

        /// <summary>
        /// False when the panel was never created; otherwise whether its GameObject is active. It
        /// never forces the panel to load.
        /// </summary>
        public static bool IsVisible()
        {
            if (!IsValidateInterface())
            {
                return false;
            }

            return _instance.gameObject.activeSelf;
        }

        /// <summary>
        /// Lazy singleton. The first access instantiates the prefab, attaches it to the camera and
        /// runs InitSingleton. If the prefab has no UI_GuardianBox component, the getter returns
        /// null.
        /// </summary>
        public static UI_GuardianBox instance
        {
            get
            {
                if (_instance == null)
                {
                    GameObject ins = (GameObject)GameObject.Instantiate(Resources.Load("ui/UI_GuardianBox", typeof(GameObject)));
                    ins.name = "UI_GuardianBox";

                    _instance = ins.GetComponent<UI_GuardianBox>();
                    if (_instance != null)
                    {
                        // The object is activated before InitSingleton runs through SendMessage,
                        // since that method is private. InitSingleton then deactivates it again,
                        // so the panel stays hidden until Show.
                        MainUI_AttachData.AttachToCamera(_instance);
                        ins.SetActive(true);
                        _instance.SendMessage("InitSingleton");
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// One-time setup. The callbacks are bound by method name string, so renaming any On...
        /// handler silently breaks its button. It also needs BgManager.instance to exist, because
        /// SetRefGuardianTransform reads its reference transforms.
        /// </summary>
        private void InitSingleton()
        {
            gameObject.SetActive(false);

            btn_close.SetCallback(gameObject, "OnBtnClose");
            btn_back.SetCallback(gameObject, "OnBtnBack");

            btn_enchant.SetCallback(gameObject, "OnBtnEnchant");
            btn_fusion.SetCallback(gameObject, "OnBtnFusion");

            btn_summon.SetCallback(gameObject, "OnBtnSummon");
            btn_summon_all.SetCallback(gameObject, "OnBtnSummonAll");

            // Both rune sub-panels start hidden. The try-equip button is hidden and stays that way
            // in the shown code; equipping goes through the popups that EquipRuneCheckAdd opens.
            rune_menu.root_rune_menu.gameObject.SetActive(false);
            rune_menu.btn_rune_socket.SetCallback(gameObject, "OnBtnRuneSocket");
            rune_menu.btn_rune_equip.SetCallback(gameObject, "OnBtnRuneEquip");
            rune_menu.btn_rune_cancel.SetCallback(gameObject, "OnBtnRuneMenuBack");

            rune_equip.root_rune_equip_slot.gameObject.SetActive(false);
            rune_equip.btn_try_equip.SetCallback(gameObject, "OnBtnTryRuneEquip");
            rune_equip.btn_try_equip.gameObject.SetActive(false);
            rune_equip.btn_cancel.SetCallback(gameObject, "OnBtnBackToRuneMenu");

            SetRefGuardianTransform();
        }
        #endregion

        #region Fade Control

        public override void FadeIn()
        {
            base.FadeIn();
        }
        #endregion

        #region Show Guardian Inventory
        /// <summary>
        /// Polls the fade every 0.2 s, waits another 0.2 s after it ends, then opens the cash
        /// summon guardian screen with a null button. Show starts this when it is given a negative
        /// uid.
        /// </summary>
        public System.Collections.IEnumerator _StartCashSummon()
        {
            while (fading)
            {
                yield return new WaitForSeconds(0.2f);
            }
            yield return new WaitForSeconds(0.2f);
            UI_CashSummon.instance.OnBtnSummonGuardian(null);
        }

        // 상위 메뉴에서 가디언 관련 버튼을 누르고 이곳으로 진입했을때 동작
        public void Show(long selected_item_uid, int type)
        {
            // Entry from the upper menu. A positive selected_item_uid selects a slot after the
            // panel is set up (type 0 searches guardian uids, any other type searches item uids),
            // a negative uid opens the cash summon screen, and 0 just opens the list. The rune
            // menu is closed first so SetShowType(Menu) starts clean.
            rune_menu.root_rune_menu.gameObject.SetActive(false);

            this.gameObject.SetActive(true);

            guardian.OnShow();

            SetShowType(ShowType.Menu);


            // The layer is raised by one, so only controls on this panel's new layer take input.
            // The cash summon buttons get the same layer below, and Hide restores prev_layer.
            prev_layer = InputModule.layer;
            InputModule.layer = prev_layer + 1;
            BaseControl.SetInputLayer(this.transform, InputModule.layer);

            // 덱 슬롯 정보 복구.
            deck_slot_desc.transform.localPosition = deck_desc_pos[0];

            FadeIn();


            // Clears the scene-change back-button lock so the device back button works while the
            // box is open.
            AlphaFader.SceneChangeBackButtonLock = false;

            // UserCharacter에 저장되어있는 정보 동기화.
            SetRegistedGuardian(true);

            guardian.desc.SetDescType(UI_Guardian_Desc.GuardianDescType.Guardian);

            UI_CashSummon.instance.btn_summon_guardian.SetInputLayer(InputModule.layer);
            UI_CashSummon.instance.btn_summon_friend_point.SetInputLayer(InputModule.layer);

            BgManager.HideMainHud_Bottom();

            if (selected_item_uid > 0)
            {
                UI_Guardian_Item slot = null;
                if (type == 0)
                {
                    slot = guardian.FindGuardianSlotUid(selected_item_uid);
                }
                else
                {
                    slot = guardian.FindItemSlotUid(selected_item_uid);
                }

                if (slot != null)
                {
                    guardian.OnSlotSelChanged(slot);
                }
            }
            else if (selected_item_uid < 0)
            {
                // Needs a coroutine because the cash summon screen may only open after the fade-in
                // has finished.
                StartCoroutine(_StartCashSummon());
            }
        }

        /// <summary>
        /// Clears the models and the list selection, restores the input layer saved by Show and
        /// starts the fade-out. cur_show_type is reset directly, without SetShowType, so no list
        /// refresh runs while the panel is closing.
        /// </summary>
        public void Hide()
        {
            ClearSelectedGuardian();
            guardian.OnSameSlotSelClicked();

            InputModule.layer = prev_layer;

            UI_CashSummon.instance.Hide();

            UI_CashSummon.instance.btn_summon_guardian.SetInputLayer(InputModule.layer);
            UI_CashSummon.instance.btn_summon_friend_point.SetInputLayer(InputModule.layer);

            cur_show_type = ShowType.Menu;

            FadeOut();
        }

        /// <summary>
        /// Deactivation waits for the end of the fade-out, so the panel stays visible during the
        /// fade. The leader model is prepared first so the main screen has it when the box goes
        /// away.
        /// </summary>
        private void OnFadeEnd(bool is_fade_out)
        {
            if (is_fade_out)
            {
                MainControl.instance.PrepareLeaderGuardianModel();
                this.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Full exit. It hides this panel and every sub-popup, then returns the background and the
        /// bottom HUD. Fusion, grow-step and evolution are hidden only when IsActivateInstance
        /// reports them; the others are hidden through their instance directly.
        /// </summary>
        private void OnBtnClose(ButtonControl b)
        {
            Hide();

            rune_equip.SetActivate(false);
            rune_menu.root_rune_menu.gameObject.SetActive(false);

            UI_GuardianEnchant.instance.Hide();

            if (UI_GuardianFusion.IsActivateInstance == true)
            {
                UI_GuardianFusion.instance.Hide();
            }

            if (UI_GuardianGrowStep.IsActivateInstance == true)
            {
                UI_GuardianGrowStep.instance.Hide();
            }

            UI_RuneSocket.instance.Hide();
            UI_RuneEnchant.instance.Hide();

            if (UI_GuardianEvolution.IsActivateInstance == true)
            {
                UI_GuardianEvolution.instance.Hide();
            }

            BgManager.instance.End_Guardian();

            BgManager.ShowMainHud_Bottom();
        }

        /// <summary>
        /// Back from a sub-mode to the list. It hides the enchant, fusion and rune popups and the
        /// deck card, then SetShowType(Menu) brings back the deck area, the cash summon panel and
        /// the close button.
        /// </summary>
        public void OnBtnBack(ButtonControl b)
        {
            UI_GuardianEnchant.instance.Hide();
            UI_GuardianFusion.instance.Hide();

            UI_RuneEnchant.instance.Hide();
            UI_RuneSocket.instance.Hide();

            ClearSelectedGuardian();

            deck_slot_desc.gameObject.SetActive(false);

            SetShowType(ShowType.Menu);
            guardian.OnSameSlotSelClicked();
        }

        /// <summary>
        /// Picks the deck slot to fill next. Every slot is deselected, then the first slot with no
        /// guardian gets the focus effect and becomes current. For example, with slots [A, empty,
        /// B], slot 1 is selected and selected_skill_slot becomes 1.
        /// </summary>
        public void SetGuardianEmptySlot(bool first)
        {
            for (int i = 0; i < 3; ++i)
            {
                deck_slot_guardians[i].OnDeselected();
            }

            // 빈 슬롯을 찾자
            for (int i = 0; i < 3; ++i)
            {
                if (deck_slot_guardians[i].GetGuardian() == null)
                {
                    deck_slot_guardians[i].OnSelected();

                    cur_skill_slot = deck_slot_guardians[i];
                    selected_skill_slot = i;

                    cur_skill_slot.OnSelected();

                    Effect_BasicParam.Spawn
                        (
                        "ui_select_focus",
                        AssetType.etc, cur_skill_slot.transform, cur_skill_slot.transform
            );

                    return;
                }
            }

            // All three slots are full. With first set, slot 0 is chosen; otherwise the current
            // slot is kept, so it must already be set.
            if (first)
            {
                deck_slot_guardians[0].OnSelected();
                cur_skill_slot = deck_slot_guardians[0];
                selected_skill_slot = 0;
            }

            Effect_BasicParam.Spawn
                (
                    "ui_select_focus",
                    AssetType.etc, cur_skill_slot.transform, cur_skill_slot.transform
            );
            cur_skill_slot.OnSelected();
        }

        // 현재 선택된 슬롯에 가디언 정보를 등록시켜 준다. 
        public void OnRegisterGuardianSlot(UI_Guardian_Item guardian_slot)
        {
            // Toggles a guardian in the deck. A guardian that is already in the deck list is
            // cleared from its UI slot; any other guardian goes into the selected slot if the
            // total cost allows it. Only the deck slots in this panel change here.
            PlayerCharacter pc = MainControl.instance.GetCharModel().char_data;
            List<long> deck_guardian = pc.GetSkillSelected().GetDeck();

            // 덱에 이미 등록 되었는지 확인한다.
            if (deck_guardian.Contains(guardian_slot.GetGuardian().GuardianUid))
            {
                // Clearing is matched by uid against the UI slots, and the focus then moves to the
                // first slot that is now empty.
                for (int i = 0; i < 3; ++i)
                {
                    Guardian g = deck_slot_guardians[i].GetGuardian();
                    if (g != null && g.GuardianUid == guardian_slot.GetGuardian().GuardianUid)
                    {
                        deck_slot_guardians[i].Init();
                        SetGuardianEmptySlot(false);
                        break;
                    }
                }
            }
            else
            {
                if (selected_skill_slot != -1)
                {
                    // 코스트 정비
                    string s = pc.Class.ToString() + ":" + pc.Level.ToString();
                    // The cost limit comes from the level table under the key "Class:Level" built
                    // from the character.
                    RefPcLevel.RefPcLevel_Record pc_level = RefPcLevel.GetInstance()._table_data[s];

                    // The selected slot's current guardian is left out of the sum, so swapping is
                    // judged on the result. With a limit of 10, other slots costing 3 and 4, and a
                    // new guardian costing 4, the total is 11, which is over the limit, so the
                    // popup is shown and nothing changes.
                    int cost = 0;
                    for (int i = 0; i < 3; ++i)
                    {
                        if (selected_skill_slot == i)
                        {
                            // 현재 슬롯이면 넘어간다.
                            continue;
                        }

                        Guardian g = deck_slot_guardians[i].GetGuardian();
                        if (g != null)
                        {
                            cost += g.GetCost();
                        }
                    }

                    cost += guardian_slot.GetGuardian().GetCost();

                    if (cost > pc_level.guardian_cost)
                    {
                        UI_Popup.Spawn_ExceedGuardianCost();
                        return;
                    }

                    deck_slot_guardians[selected_skill_slot].Setup(guardian_slot.GetGuardian());
                    SetGuardianEmptySlot(false);
                }
            }
        }

        /// <summary>
        /// Sets the delay that the next SetupGuardianModel uses.
        /// </summary>
        public void SetShowDealyTime(float t)
        {
            show_delay_time = t;
        }

        /// <summary>
        /// Loads the guardian's model asynchronously and places it under the stand; if loading
        /// yields no object, it stops quietly. It overwrites selected_guardian_model without
        /// destroying the old one, so callers clear or destroy the previous model first.
        /// </summary>
        public System.Collections.IEnumerator SetupGuardianModel(Guardian g)
        {
            AssetLoadResult ar = new AssetLoadResult();
            yield return StartCoroutine(GuardianModel.CreateModel(g, ar));

            if (ar.obj_result == null)
            {
                yield break;
            }

            GameObject new_o = (GameObject)ar.obj_result;

            // 새로운 가디언을 생성하자.
            selected_guardian_model = new_o.GetComponent<GuardianModel>();
            selected_guardian_model.transform.parent = guardian_stand;
            // With no second model, this one stands at the stand's origin; while a pair is shown
            // it takes the front position. selected_guardian_model_2 is read when loading
            // finishes, not when the call started.
            if (selected_guardian_model_2 == null)
            {
                selected_guardian_model.transform.localPosition = Vector3.zero;
            }
            else
            {
                selected_guardian_model.transform.localPosition = guardian_stand_front.localPosition;
            }

            selected_guardian_model.transform.localRotation = Quaternion.identity;
            // Multiplies whatever scale the prefab has, so the model is always 84 percent of its
            // prefab size.
            selected_guardian_model.transform.localScale = selected_guardian_model.transform.localScale * 0.84f;

            // With a delay, the whole stand is hidden for that long. Without one, LookRotation of
            // the negated camera forward points the model's front back toward the camera.
            if (show_delay_time > 0.0f)
            {
                guardian_stand.gameObject.SetActive(false);
                yield return new WaitForSeconds(show_delay_time);
                guardian_stand.gameObject.SetActive(true);
            }
            else
            {
                // 카메라 바라보기.
                selected_guardian_model.transform.rotation = Quaternion.LookRotation(-Camera.main.transform.forward);
            }


            // In Menu mode the select effect stays on the stand; in the other modes it follows the
            // model itself.
            if (cur_show_type == ShowType.Menu)
            {
                Effect_BasicParam.Spawn
                (
                    "guardian_select",
                    AssetType.etc, guardian_stand, guardian_stand
                );
            }
            else
            {
                Effect_BasicParam.Spawn
                (
                    "guardian_select",
                    AssetType.etc,
                    selected_guardian_model.transform, selected_guardian_model.transform
                );
            }

            instance.StartGuardianCameraLook(true);

            show_delay_time = 0.0f;
        }

        /// <summary>
        /// Loads the second fusion model and places it at the back position, with the same 0.84
        /// scale as the first. Unlike SetupGuardianModel, it has no delay or camera-facing step. It
        /// overwrites selected_guardian_model_2 the same way, so callers destroy the previous one
        /// first.
        /// </summary>
        public System.Collections.IEnumerator SetupGuardianModel2(Guardian g)
        {
            AssetLoadResult ar = new AssetLoadResult();
            yield return StartCoroutine(GuardianModel.CreateModel(g, ar));

            if (ar.obj_result == null)
            {
                yield break;
            }

            GameObject new_o = (GameObject)ar.obj_result;

            // 새로운 가디언을 생성하자.
            selected_guardian_model_2 = new_o.GetComponent<GuardianModel>();
            selected_guardian_model_2.transform.parent = guardian_stand;
            selected_guardian_model_2.transform.localPosition = guardian_stand_back.localPosition;
            selected_guardian_model_2.transform.localRotation = Quaternion.identity;
            selected_guardian_model_2.transform.localScale = selected_guardian_model_2.transform.localScale * 0.84f;

            Effect_BasicParam.Spawn
                (
                    "guardian_select",
                    AssetType.etc,
                    selected_guardian_model_2.transform, selected_guardian_model_2.transform
            );

            instance.StartGuardianCameraLook(true);
        }

        /// <summary>
        /// Slides one model between two transforms. pos 1 moves the first model and pos 2 the
        /// second; any other value, or a missing model, does nothing. Each call adds a new
        /// ObjMovePos component in Speed mode at move_obj_speed.
        /// </summary>
        public void MoveGuardian(int pos, Transform tr_start, Transform tr_target)
        {
            ObjMovePos move_pos = null;
            if (pos == 1)
            {
                if (selected_guardian_model == null)
                {
                    return;
                }

                move_pos = selected_guardian_model.gameObject.AddComponent<ObjMovePos>();
            }
            else if (pos == 2)
            {
                if (selected_guardian_model_2 == null)
                {
                    return;
                }

                move_pos = selected_guardian_model_2.gameObject.AddComponent<ObjMovePos>();
            }

            if (move_pos != null)
            {
                move_pos.start_pos = tr_start;
                move_pos.target_pos = tr_target;

                move_pos.move_type = ObjMovePos.MoveType.Speed;

                move_pos.speed = move_obj_speed;
                move_pos.StartMoveObj();
            }
        }

        /// <summary>
        /// Writes "owned/capacity" into the sub-title. It turns red when owned exceeds capacity,
        /// for example "42/40", and uses the neutral light colour otherwise.
        /// </summary>
        private void ShowAndRefreshGuardianSlotCount()
        {
            int owned_count = GarriNexSandBox.instance.GetGameUserInfo().GetUserGuardianSlot().GetGuardianCount();
            int interface_active_count = GarriNexSandBox.instance.GetGameUserInfo().GuardianSlotCount;

            // 가디언 수에 변화가 생겼을때, 텍스트 색깔을 조정해준다.
            if (owned_count > interface_active_count)
            {
                txt_sub_title.SetColor(Color.red);
            }
            else
            {
                txt_sub_title.SetColor(new Color(0.83f, 0.78f, 0.78f, 1f));
            }

            txt_sub_title.SetText(
                string.Format("{0}/{1}",
                owned_count,
                interface_active_count));
        }

        /// <summary>
        /// Greys out a guardian's list slot while it is chosen as a material, and restores the
        /// basic shader when it is released. If that slot is the list's current selection,
        /// OnSameSlotSelClicked is called on it so the description is not left on a consumed
        /// guardian.
        /// </summary>
        public void SetUseMatarialGuardian(Guardian g, bool use)
        {
            UI_Guardian_Item slot = guardian.FindGuardianSlotUid(g.GuardianUid);
            if (slot != null)
            {
                if (use == true)
                {
                    slot.board.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
                    slot.icon.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
                }
                else
                {
                    slot.board.SetShader(Shader.Find("DSCommon/UI/Basic"));
                    slot.icon.SetShader(Shader.Find("DSCommon/UI/Basic"));
                }

                // 만일 선택 슬롯이라면 창을 비워준다.
                if (guardian.GetSelectedGuardianSlot() == slot)
                {
                    guardian.OnSameSlotSelClicked();
                }
            }
        }

        /// <summary>
        /// Same as SetUseMatarialGuardian, for an item slot found by item uid.
        /// </summary>
        public void SetUseMatarialItem(GameItem item, bool use)
        {
            UI_Guardian_Item slot = guardian.FindItemSlotUid(item.ItemUid);
            if (slot != null)
            {
                if (use == true)
                {
                    slot.board.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
                    slot.icon.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
                }
                else
                {
                    slot.board.SetShader(Shader.Find("DSCommon/UI/Basic"));
                    slot.icon.SetShader(Shader.Find("DSCommon/UI/Basic"));
                }

                // 만일 선택 슬롯이라면 창을 비워준다.
                if (guardian.GetSelectedGuardianSlot() == slot)
                {
                    guardian.OnSameSlotSelClicked();
                }
            }
        }

        #endregion

        #region Interface Guardian Method

        /// <summary>
        /// Central handler for a list tap. The mode switch either configures the buttons and falls
        /// through to the model loading at the bottom (break), or hands the tap to another popup
        /// and stops (return). Menu, RuneEnchant and RuneEquip always fall through, as do modes
        /// with no case and step values that no inner case matches.
        /// </summary>
        public void OnSelectedGuardianSlot(UI_Guardian_Item guardian_slot)
        {
            switch (cur_show_type)
            {
                case ShowType.Menu:
                    {
                        // If the rune menu is open, RuneMenuOpen closes it and goes back to Menu,
                        // so tapping another slot dismisses the rune menu.
                        guardian.desc.root_op_buttons.gameObject.SetActive(true);
                        if (rune_menu.Activate == true)
                        {
                            RuneMenuOpen(guardian_slot.GetGuardian());
                        }

                        // 가디언 슬롯이 비었는지 아닌지에 따라서 검 버튼을 보여준다.

                        if (guardian_slot.GetGuardian() != null)
                        {
                            // A guardian slot shows the guardian buttons. A slot with no guardian
                            // is treated as an item slot: rune items get the rune group and every
                            // other stone gets the summon group.
                            part_menu.gameObject.SetActive(true);

                            part_summon.gameObject.SetActive(false);
                            part_rune.gameObject.SetActive(false);
                        }
                        else
                        {
                            part_menu.gameObject.SetActive(false);

                            if (guardian_slot.GetGuardianStone().GetItemType() == GameItemType.I_GUARDIAN_RUNE)
                            {
                                part_summon.gameObject.SetActive(false);
                                part_rune.gameObject.SetActive(true);
                            }
                            else
                            {
                                part_summon.gameObject.SetActive(true);

                                // Summon-all is offered only for a stone that is not a box and
                                // whose stack count is exactly 1. A larger stack or a box keeps
                                // the single button at position 0.
                                if (guardian_slot.GetGuardianStone().GetItemType() != GameItemType.I_GUARDIAN_GOLD_BOX &&
                                    guardian_slot.GetGuardianStone().GetItemType() != GameItemType.I_GUARDIAN_SILVER_BOX &&
                                    guardian_slot.GetGuardianStone().Count == 1)
                                {
                                    btn_summon_all.gameObject.SetActive(true);
                                    btn_summon.transform.localPosition = ref_summon_btn_pos[1];
                                }
                                else
                                {
                                    btn_summon_all.gameObject.SetActive(false);
                                    btn_summon.transform.localPosition = ref_summon_btn_pos[0];
                                }

                                part_rune.gameObject.SetActive(false);
                            }
                        }

                        // Re-checks owned against capacity on every Menu tap, because a summon can
                        // change the owned count.
                        ShowAndRefreshGuardianSlotCount();
                    }
                    break;
                // Rune enchant: while a target is awaited, the select button is hidden for an item
                // that is already a material. In the material step the tapped item is handed to
                // the rune enchant popup, and the code then falls through to the model update.
                case ShowType.RuneEnchant:
                    {
                        switch (UI_RuneEnchant.instance.GetEnchantStep())
                        {
                            case UI_GuardianEnchant.EnchantStep.ReadyTarget:
                                part_rune.gameObject.SetActive(false);
                                part_menu.gameObject.SetActive(false);

                                if (UI_RuneEnchant.instance.IsMatedItem(guardian_slot.GetGuardianStone()) == true)
                                {
                                    guardian.desc.btn_select_enchant.gameObject.SetActive(false);
                                }
                                else
                                {
                                    guardian.desc.btn_select_enchant.gameObject.SetActive(true);
                                }
                                break;
                            case UI_GuardianEnchant.EnchantStep.ReadyWait:
                                guardian.desc.btn_select_enchant.gameObject.SetActive(false);
                                break;
                            case UI_GuardianEnchant.EnchantStep.ReadyMaterial:
                                {
                                    UI_RuneEnchant.instance.SetMatGameItem(guardian_slot.GetGuardianStone(), true);
                                }
                                break;
                        }
                    }
                    break;
                // Rune equip: while a target is awaited, the select button is hidden for runes
                // barred by guardian type or by a duplicate sub type in another slot. In the
                // material step the tapped rune goes to EquipRuneCheckAdd, which resets the step
                // and opens a confirmation popup.
                case ShowType.RuneEquip:
                    {
                        switch (rune_equip.step)
                        {
                            case UI_GuardianEnchant.EnchantStep.ReadyTarget:
                                {
                                    part_menu.gameObject.SetActive(false);

                                    if (rune_equip.IsBlockEquipByType(guardian_slot.GetGuardianStone()) ||
                                        rune_equip.IsBlockEquipByShape(guardian_slot.GetGuardianStone())
                                        )
                                    {
                                        guardian.desc.btn_select_enchant.gameObject.SetActive(false);
                                    }
                                    else
                                    {
                                        guardian.desc.btn_select_enchant.gameObject.SetActive(true);
                                    }
                                }
                                break;
                            case UI_GuardianEnchant.EnchantStep.ReadyWait:
                                guardian.desc.btn_select_enchant.gameObject.SetActive(false);
                                break;
                            case UI_GuardianEnchant.EnchantStep.ReadyMaterial:
                                {
                                    rune_equip.EquipRuneCheckAdd(guardian_slot.GetGuardianStone());
                                }
                                break;
                        }
                    }
                    break;
                case ShowType.RuneSocket:
                    {
                        // Rune socket: the select button is hidden only when the tapped guardian
                        // is already the socket material. In the material step a guardian, if
                        // there is one, becomes the material, and the popup always goes back to
                        // the target step.
                        Guardian g_select_guardian = guardian_slot.GetGuardian();

                        switch (UI_RuneSocket.instance.step)
                        {
							case UI_GuardianEnchant.EnchantStep.ReadyTarget:
								if(UI_RuneSocket.instance.mat_slot.GetGuardian() != null)
								{
									guardian.desc.btn_select_enchant.gameObject.SetActive(UI_RuneSocket.instance.mat_slot.GetGuardian().GuardianUid != g_select_guardian.GuardianUid);
								}
								else
								{
									guardian.desc.btn_select_enchant.gameObject.SetActive(true);
								}
								return;
                            case UI_GuardianEnchant.EnchantStep.ReadyWait:
                                guardian.desc.btn_select_enchant.gameObject.SetActive(false);
                                return;
                            case UI_GuardianEnchant.EnchantStep.ReadyMaterial:
                                {
                                    if (guardian_slot.GetGuardian() != null)
                                    {
                                        UI_RuneSocket.instance.SetMatguardian(g_select_guardian);
                                    }

                                    UI_RuneSocket.instance.SetReadyTarget();
                                }
                                return;
                        }
                    }
                    break;
                case ShowType.Enchant:
                case ShowType.Transcendence:
                    {
                        // Enchant and transcendence share this path. In the target step the select
                        // button is hidden when the tapped guardian or stone is the same object as
                        // the current material.
                        Guardian g_select_guardian = guardian_slot.GetGuardian();

                        switch (UI_GuardianEnchant.instance.GetEnchantStep())
                        {
                            case UI_GuardianEnchant.EnchantStep.ReadyTarget:
                                if (UI_GuardianEnchant.instance.mat_slot.GetGuardian() != null &&
                                    UI_GuardianEnchant.instance.mat_slot.GetGuardian() == guardian_slot.GetGuardian())
                                {
                                    guardian.desc.btn_select_enchant.gameObject.SetActive(false);
                                }
                                else if (UI_GuardianEnchant.instance.mat_slot.GetGuardianStone() != null &&
                                    UI_GuardianEnchant.instance.mat_slot.GetGuardianStone() == guardian_slot.GetGuardianStone())
                                {
                                    guardian.desc.btn_select_enchant.gameObject.SetActive(false);
                                }
                                else
                                {
                                    guardian.desc.btn_select_enchant.gameObject.SetActive(true);
                                }
                                return;
                            case UI_GuardianEnchant.EnchantStep.ReadyWait:
                                guardian.desc.btn_select_enchant.gameObject.SetActive(false);
                                return;
                            case UI_GuardianEnchant.EnchantStep.ReadyMaterial:
                                {
                                    if (guardian_slot.GetGuardian() != null)
                                    {
                                        // A guardian material is refused with a warning when its
                                        // grade is above the target's grade or at LEGEND or
                                        // higher. The early return leaves the step at
                                        // ReadyMaterial, so the player can pick again.
                                        if (UI_GuardianEnchant.instance.GetTargetGuardian().GetGrade() < g_select_guardian.GetGrade()
                                            || g_select_guardian.GetGrade() >= StaticDataType.Guardian.GuardianGrade.LEGEND)
                                        {
                                            UI_Popup.Spawn_WarningEnchantGuardianGrade(g_select_guardian);
                                            return;
                                        }
                                        else
                                        {
                                            UI_GuardianEnchant.instance.SetMatGuardian(g_select_guardian);
                                        }
                                    }
                                    else if (guardian_slot.GetGuardianStone() != null)
                                    {
                                        UI_GuardianEnchant.instance.SetMatGuardianStone(guardian_slot.GetGuardianStone());
                                    }
                                        
                                    UI_GuardianEnchant.instance.SetReadyTarget();
                                }
                                return;
                        }
                    }
                    break;
                // Level exceed: in the target step the select button is shown only for a guardian
                // other than the one in the target slot. Material handling matches the enchant
                // branch.
                case ShowType.LevelExceed:
                    {
                        Guardian g_select_guardian = guardian_slot.GetGuardian();

                        switch (UI_GuardianEnchant.instance.GetEnchantStep())
                        {
                            case UI_GuardianEnchant.EnchantStep.ReadyTarget:
								if (guardian_slot.GetGuardian() != null && UI_GuardianEnchant.instance.target_slot.GetGuardian() != guardian_slot.GetGuardian())
                                {
                                    guardian.desc.btn_select_enchant.gameObject.SetActive(true);
                                }
                                else
                                {
                                    guardian.desc.btn_select_enchant.gameObject.SetActive(false);
                                }
                                return;
                            case UI_GuardianEnchant.EnchantStep.ReadyWait:
                                guardian.desc.btn_select_enchant.gameObject.SetActive(false);
                                return;
                            case UI_GuardianEnchant.EnchantStep.ReadyMaterial:
                                {
                                    if (guardian_slot.GetGuardian() != null)
                                    {
                                        if (UI_GuardianEnchant.instance.GetTargetGuardian().GetGrade() < g_select_guardian.GetGrade()
                                            || g_select_guardian.GetGrade() >= StaticDataType.Guardian.GuardianGrade.LEGEND)
                                        {
                                            UI_Popup.Spawn_WarningEnchantGuardianGrade(g_select_guardian);
                                            return;
                                        }
                                        else
                                        {
                                            UI_GuardianEnchant.instance.SetMatGuardian(g_select_guardian);
                                        }
                                    }
                                    else if (guardian_slot.GetGuardianStone() != null)
                                    {
                                        UI_GuardianEnchant.instance.SetMatGuardianStone(guardian_slot.GetGuardianStone());
                                    }

                                    UI_GuardianEnchant.instance.SetReadyTarget();
                                }
                                return;
                        }
                    }
                    break;
                // Fusion: in the first step any tap shows the select button; in the second step a
                // tapped guardian becomes the second material. Either way the model on the stand
                // is left alone.
                case ShowType.Fusion:
                    {
                        UI_GuardianFusion.FusionStep step = UI_GuardianFusion.instance.GetFusionStep();

                        switch (step)
                        {
                            case UI_GuardianFusion.FusionStep.ReadyOne:
                                guardian.desc.btn_select_enchant.gameObject.SetActive(true);
                                return;
                            case UI_GuardianFusion.FusionStep.ReadyTwo:
                                if (guardian_slot.GetGuardian() != null)
                                {
                                    UI_GuardianFusion.instance.SetMatGuardian(guardian_slot.GetGuardian());
                                }
                                return;
                        }
                    }
                    break;
            }

            if (guardian_slot.GetGuardian() != null)
            {
                // The model is rebuilt only when the uid differs from the one already on the
                // stand, so tapping the same guardian again keeps its model and rotation.
                if (guardian_slot.GetGuardian().GuardianUid != pre_loaded_guardian_uid)
                {
                    ClearSelectedGuardian();

                    StartCoroutine(SetupGuardianModel(guardian_slot.GetGuardian()));
                    pre_loaded_guardian_uid = guardian_slot.GetGuardian().GuardianUid;
                }

                Guardian g = guardian_slot.GetGuardian();
                // At LEGEND grade and above, the fusion button carries the grow-up label and is
                // enabled while any of transcendence, level exceed, the CanGarrinexBy check or
                // enchant is still possible; otherwise it is greyed with the max label.
                if (g.GetGrade() >= StaticDataType.Guardian.GuardianGrade.LEGEND)
                {
                    btn_enchant.gameObject.SetActive(false);
                    btn_fusion.gameObject.SetActive(true);

                    if (Guardian.CanTranscendence(g) == true
                        || Guardian.CanLevelExceed(g) == true
                        || Guardian.CanGarrinexBy(g) == true
                        || Guardian.CanEnchant(g) == true)
                    {
                        txt_btn_fusion.SetText(MultiLangTable.GetString("GUARDIAN_GROWUP_BTN"));
                        btn_fusion.btn_enable = true;
                        frame_btn_fusion.SetShader(Shader.Find("DSCommon/UI/Basic"));
                        txt_btn_fusion.SetColor(Color.white);
                    }
                    else
                    {
                        txt_btn_fusion.SetText(MultiLangTable.GetString("GUARDIAN_BTN_SKILL_ENCHANT_MAX"));
                        btn_fusion.btn_enable = false;
                        frame_btn_fusion.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
                        txt_btn_fusion.SetColor(Color.gray);
                    }
                }
                else
                {
                    // Below LEGEND, the enchant button stays while either level or enchant level
                    // is below its maximum. Once both are at maximum, the fusion button replaces
                    // it.
                    if (g.EnchantedLevel < g.MaxEnchantableLevel ||
                        g.Level < g.MaxLevel)
                    {
                        btn_enchant.gameObject.SetActive(true);
                        btn_fusion.gameObject.SetActive(false);
                    }
                    else
                    {
                        btn_enchant.gameObject.SetActive(false);
                        btn_fusion.gameObject.SetActive(true);

                        if (g.GetGrade() >= StaticDataType.Guardian.GuardianGrade.LEGEND)
                        {
                            if (Guardian.CanTranscendence(g))
                            {
                                btn_fusion.btn_enable = true;

                                frame_btn_fusion.SetShader(Shader.Find("DSCommon/UI/Basic"));
                                frame_btn_fusion.SetTexture(frame_btn_red);

                                txt_btn_fusion.SetColor(Color.white);
                                txt_btn_fusion.SetText(MultiLangTable.GetString("GUARDIAN_BTN_TRANSCENDENCE"));
                            }
                            else
                            {
                                btn_fusion.btn_enable = false;

                                frame_btn_fusion.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
                                frame_btn_fusion.SetTexture(frame_btn_normal);

                                txt_btn_fusion.SetColor(Color.gray);
                                txt_btn_fusion.SetText(MultiLangTable.GetString("GUARDIAN_BTN_SKILL_ENCHANT_MAX"));
                            }
                        }
                        else
                        {
                            // A maxed guardian below LEGEND gets an enabled fusion button with the
                            // yellow frame and the trade label.
                            btn_fusion.btn_enable = true;

                            frame_btn_fusion.SetShader(Shader.Find("DSCommon/UI/Basic"));
                            frame_btn_fusion.SetTexture(frame_btn_yellow);

                            txt_btn_fusion.SetColor(Color.white);
                            txt_btn_fusion.SetText(MultiLangTable.GetString("GUARDIAN_BTN_TRADE"));
                        }
                    }
                }
            }
            else if (guardian_slot.GetGuardianStone() != null)
            {
                // 보석 슬롯을 선택하려고 하는거라면, 가디언은 비워주어야한다.
                if (guardian_slot.GetGuardianStone().ItemUid != pre_loaded_guardian_uid &&
                    guardian_slot.GetGuardianStone().GetItemType() != GameItemType.I_GUARDIAN_RUNE)
                {
                    // A stone shares pre_loaded_guardian_uid with guardians, storing its item uid,
                    // so tapping the same stone twice does not spawn a second stone model. A rune
                    // only clears the stand and leaves the uid at 0, since runes have no stand
                    // model.
                    ClearSelectedGuardian();

                    pre_loaded_guardian_uid = guardian_slot.GetGuardianStone().ItemUid;
                    StartCoroutine(_Spawn_GuardianStone(guardian_slot.GetGuardianStone().GetItemType()));
                }
                else if (guardian_slot.GetGuardianStone().ItemUid != pre_loaded_guardian_uid &&
                        guardian_slot.GetGuardianStone().GetItemType() == GameItemType.I_GUARDIAN_RUNE)
                {
                    ClearSelectedGuardian();
                }
            }
            else
            {
                ClearSelectedGuardian();
            }
        }

        /// <summary>
        /// Spawns the stone model for a summon item type. The friend stone and one other type use
        /// the star model; the normal stone, silver box and gold box use the moon model. The model
        /// is attached under the stand and plays its appear animation, and
        /// StartGuardianAppearEffect later destroys it.
        /// </summary>
        private System.Collections.IEnumerator _Spawn_GuardianStone(int type)
        {
            string name = string.Empty;

            switch (type)
            {
                case GameItemType.I_FRIEND_SUMMON_STONE:
                    name = "mainui_summon_stone_star";
                    break;
                case GameItemType.I_NORMAL_SUMMON_STONE:
                    name = "mainui_summon_stone_moon";
                    break;
                case GameItemType.I_KAKAO_SUMMON_STONE:
                    name = "mainui_summon_stone_star";
                    break;
                case GameItemType.I_GUARDIAN_SILVER_BOX:
                case GameItemType.I_GUARDIAN_GOLD_BOX:
                    name = "mainui_summon_stone_moon";
                    break;
            }

            AssetLoadResult ar = new AssetLoadResult();
            yield return StartCoroutine(ItemModel.CreateModel(name, ar));

            GameObject new_o = (GameObject)ar.obj_result;

            selected_guardian_stone = new_o.GetComponent<ItemModel>();

            ChildAttachData.AttachToParent(guardian_stand, selected_guardian_stone.gameObject);

            selected_guardian_stone.Start_Appear();
        }

        public void OnSameSlotSelClicked()
        {
            switch (cur_show_type)
            {
                case ShowType.Menu:
                    break;
                case ShowType.GrowUp:
                    break;
            }
        }

		/// <summary>
		/// Shows the first guardian of a fusion pair. The old first model is destroyed; a null
		/// guardian only resets the loaded uid. Otherwise the second model slides to the back, the
		/// new first model loads and stands at the front if a second model exists, and the guardian
		/// is marked in the list as a fusion pick.
		/// </summary>
		public void SetDisplayFirstGuardian(Guardian g)
		{
			if(selected_guardian_model != null ||
                        g == null)
			{
				if(selected_guardian_model != null)
					GameObject.Destroy(selected_guardian_model.gameObject);
				selected_guardian_model = null;

				if(g == null)
				{
					pre_loaded_guardian_uid = 0;
					return;
				}
			}

			MoveGuardian(2, guardian_stand, guardian_stand_back);
            StartCoroutine(SetupGuardianModel(g));

            guardian.Check_FusionGuardian(g.GuardianUid, true);

			guardian.OnSameSlotSelClicked();
		}

		/// <summary>
		/// Mirror of SetDisplayFirstGuardian for the second model. The first model slides to the
		/// front and the new one loads at the back.
		/// </summary>
		public void SetDisplaySecondGuardian(Guardian g)
		{
			if(selected_guardian_model_2 != null ||
                        g == null)
			{
				if(selected_guardian_model_2 != null)
					GameObject.Destroy(selected_guardian_model_2.gameObject);
				selected_guardian_model_2 = null;
				
				if(g == null)
				{
					pre_loaded_guardian_uid = 0;
					return;
				}
			}

			MoveGuardian(1, guardian_stand, guardian_stand_front);
			StartCoroutine(SetupGuardianModel2(g));

            guardian.Check_FusionGuardian(g.GuardianUid, true);

			guardian.OnSameSlotSelClicked();
		}

        /// <summary>
        /// Destroys all three stand models and resets the stand. The fields are not set to null,
        /// but Unity's overloaded equality makes a destroyed object compare equal to null once
        /// destruction completes at the end of the frame; until then the checks still see the old
        /// objects.
        /// </summary>
        public void ClearSelectedGuardian()
        {
            if (selected_guardian_model != null)
            {
                GameObject.Destroy(selected_guardian_model.gameObject);
            }

            if (selected_guardian_model_2 != null)
            {
                GameObject.Destroy(selected_guardian_model_2.gameObject);
            }

            if (selected_guardian_stone != null)
            {
                GameObject.Destroy(selected_guardian_stone.gameObject);
            }

            pre_loaded_guardian_uid = 0;
            guardian_stand.localRotation = pivot_rot;
        }
        #endregion

        /// <summary>
        /// Turns the first model by dragging across touch_collider. The collider is deactivated
        /// during the slide animations, so turning stops while a summon or fusion plays.
        /// </summary>
        public override void Update()
        {
            base.Update();

            ProcessInput();

            if (selected_guardian_model != null)
            {
                TouchData touch = InputModule.SingleTouchDown();
                if (touch != null)
                {
                    Collider touch_hit = InputModule.HitCollider(touch.pos);
                    if (touch_hit != null &&
                        touch_hit == touch_collider)
                    {
                        start_x = touch.pos.x;
                    }
                }

                touch = InputModule.SingleTouchMove();
                if (touch != null)
                {
                    Collider touch_hit = InputModule.HitCollider(touch.pos);
                    if (touch_hit != null &&
                        touch_hit == touch_collider)
                    {
                        // Rotates around world Y by the movement since the last frame. The minus
                        // sign makes a drag to the right give a negative angle; for example, 30
                        // units at speed 0.5 gives Rotate(0, -15, 0).
                        float delta_turn = (touch.pos.x - start_x) * rotationspeed;
                        selected_guardian_model.transform.Rotate(0, -delta_turn, 0, Space.World);

                        start_x = touch.pos.x;
                    }
                }
            }
        }

        /// <summary>
        /// Handles deck slot and rune equip slot taps. It acts only while the global input layer
        /// equals the guardian list's input_layer, so LayerUp during a summon or an open popup
        /// blocks it.
        /// </summary>
        private void ProcessInput()
        {
            if (InputModule.layer != UI_GuardianBox.instance.guardian.input_layer)
            {
                return;
            }

            TouchData touch = InputModule.SingleTouchDown();
            if (touch != null)
            {
                Collider touch_hit = InputModule.HitCollider(touch.pos);
                if (touch_hit != null)
                {
                    // Deck slots are checked first; the rune equip slots are checked only if the
                    // touch did not hit a deck slot.
                    down_skill_slot = FindSkillslot(touch_hit);
                    if (down_skill_slot != null)
                    {
                        down_skill_slot.OnDown();
                    }
                    else
                    {
                        down_equipable_rune_slot = FindRuneSlot(touch_hit);

                    }
                }
            }

            touch = InputModule.SingleTouchUp();
            if (touch != null)
            {
                Collider touch_hit = InputModule.HitCollider(touch.pos);

                if (down_skill_slot != null)
                {
                    if (touch_hit != null &&
                        down_skill_slot.col == touch_hit)
                    {
                        // A different deck slot becomes current. Its card is shown at
                        // deck_desc_pos[1] when it holds a guardian and the cash summon panel is
                        // hidden; an empty slot hides the card and shows cash summon instead.
                        if (down_skill_slot != cur_skill_slot)
                        {
                            if (cur_skill_slot != null)
                            {
                                cur_skill_slot.OnDeselected();
                            }

                            down_skill_slot.OnSelected();

                            cur_skill_slot = down_skill_slot;

                            for (int i = 0; i < deck_slot_guardians.Length; ++i)
                            {
                                if (cur_skill_slot == deck_slot_guardians[i])
                                {
                                    selected_skill_slot = i;

                                    if (cur_skill_slot.GetGuardian() != null)
                                    {
                                        deck_slot_desc.Setup(cur_skill_slot.GetGuardian());
                                        deck_slot_desc.transform.localPosition = deck_desc_pos[1];

                                        UI_CashSummon.instance.Hide();
                                    }
                                    else
                                    {
                                        deck_slot_desc.gameObject.SetActive(false);
                                        UI_CashSummon.instance.Show();
                                    }
                                }
                            }
                        }
                        else
                        {
                            // 같은 슬롯을 선택한거라면 해당 슬롯을 설명 보기로 한다.
                            if (down_skill_slot != null) // 가끔씩 null 값이 될수 있으니 한번 체크해준다.
                            {
                                // Tapping the current slot again toggles its card at that slot's
                                // own position. An empty slot always hides the card and shows the
                                // cash summon panel.
                                if (cur_skill_slot.GetGuardian() != null)
                                {
                                    bool toggle = !deck_slot_desc.gameObject.activeSelf;
                                    if (toggle)
                                    {
                                        deck_slot_desc.Setup(cur_skill_slot.GetGuardian());
                                        deck_slot_desc.transform.localPosition = deck_desc_pos[
                                                selected_skill_slot];

                                        UI_CashSummon.instance.gameObject.SetActive(false);
                                        UI_CashSummon.instance.Hide();
                                    }
                                    else
                                    {
                                        deck_slot_desc.gameObject.SetActive(false);
                                        UI_CashSummon.instance.Show();
                                    }
                                }
                                else
                                {
                                    deck_slot_desc.gameObject.SetActive(false);
                                    UI_CashSummon.instance.Show();
                                }
                            }
                        }
                    }


                    // The press is released whether or not the finger lifted over the slot.
                    down_skill_slot.OnUp();
                    down_skill_slot = null;
                }
                else if (down_equipable_rune_slot != null)
                {
                    if (touch_hit != null &&
                        down_equipable_rune_slot.col == touch_hit)
                    {

                        rune_equip.Select(down_equipable_rune_slot);
                    }

                    down_equipable_rune_slot = null;
                }
            }
        }

        /// <summary>
        /// Drops a pending deck slot press without selecting anything.
        /// </summary>
        public void CancelSelectSkillSlot()
        {
            if (down_skill_slot != null)
            {
                down_skill_slot.OnUp();
                down_skill_slot = null;
            }
        }

        /// <summary>
        /// Linear search of the deck slots by collider. Null entries are skipped, and null is
        /// returned when nothing matches.
        /// </summary>
        private UI_Select_Skill_Item FindSkillslot(Collider col)
        {
            foreach (UI_Select_Skill_Item item in deck_slot_guardians)
            {
                if (item != null &&
                    item.col == col)
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Same search over the rune equip slots.
        /// </summary>
        private UI_Equip_Guardian_Skill FindRuneSlot(Collider col)
        {
            foreach (UI_Equip_Guardian_Skill item in rune_equip.rune_equip_slots)
            {
                if (item != null &&
                    item.col == col)
                {
                    return item;
                }
            }

            return null;
        }

        public ShowType GetCurShowType()
        {
            return cur_show_type;
        }

        /// <summary>
        /// Changes the mode, then reselects the slot of post_sel unless the panel is fading out.
        /// The RuneMenu setter uses it to keep the rune menu's guardian selected after the menu
        /// closes.
        /// </summary>
        public void SetShowType(ShowType show_type, Guardian post_sel)
        {
            SetShowType(show_type);

            if (is_fade_out == true)
            {
                return;
            }

            UI_Guardian_Item slot = guardian.FindGuardianSlotUid(post_sel.GuardianUid);
            if (slot != null)
            {
                guardian.OnSlotSelChanged(slot);
            }
        }

        /// <summary>
        /// Item overload of SetShowType, which looks the slot up by item uid.
        /// </summary>
        public void SetShowType(ShowType show_type, GameItem post_sel)
        {
            SetShowType(show_type);

            if (is_fade_out == true)
            {
                return;
            }

            UI_Guardian_Item slot = guardian.FindItemSlotUid(post_sel.ItemUid);
            if (slot != null)
            {
                guardian.OnSlotSelChanged(slot);
            }
        }

        /// <summary>
        /// Sets the mode and rebuilds the shared UI for it. The select button text depends on the
        /// mode, the deck area and cash summon are visible only in Menu, and each group of modes
        /// then refreshes the list and sets the titles.
        /// </summary>
        public void SetShowType(ShowType show_type)
        {
            cur_show_type = show_type;

            if (cur_show_type == ShowType.RuneEquip)
            {
                guardian.desc.txt_btn_select_enchant.SetText(MultiLangTable.GetString("GUARDIAN_RUNE_EQUIP_BTN"));
            }
            else
            {
                guardian.desc.txt_btn_select_enchant.SetText(MultiLangTable.GetString("SMITH_ITEM_SELECT"));
            }

            if (cur_show_type == ShowType.Menu)
            {
                // When the rune menu is open, turning it off runs the RuneMenu setter, which
                // re-enters SetShowType(Menu, target_guardian). The nested call finds the menu
                // already closed, does the Menu setup and reselects the guardian; this call then
                // continues and repeats the setup.
                rune_menu.Activate = false;

                deck_root.gameObject.SetActive(true);
                UI_CashSummon.instance.Show();

                btn_close.gameObject.SetActive(true);
                btn_back.gameObject.SetActive(false);
            }
            else
            {
                // 덱 영역을 숨겨준다.
                deck_root.gameObject.SetActive(false);
                deck_slot_desc.gameObject.SetActive(false);
                UI_CashSummon.instance.Hide();
            }

            // Modes with no case here, such as Summon, get only the shared part above.
            switch (cur_show_type)
            {
                case ShowType.Menu:
                    guardian.RefreshGuardian();
                    part_menu.gameObject.SetActive(true);

                    if (guardian.desc.btn_select_enchant != null)
                    {
                        guardian.desc.btn_select_enchant.gameObject.SetActive(false);
                    }

                    txt_title.SetText(MultiLangTable.GetString("GUARDIAN_LIST"));

                    ShowAndRefreshGuardianSlotCount();
                    guardian.ClearInactivateItem();
                    guardian.RefreshSlotItemState();
                    guardian.RefreshRegisteredState();

                    rune_equip.SetActivate(false);
                    break;
                // Rune equip keeps the previously active button groups except part_menu and sets
                // the enchant titles. RuneEquip.Setup calls it after filling the slots.
                case ShowType.RuneEquip:
                    guardian.RefreshGuardian();
                    guardian.RefreshRegisteredState();

                    part_menu.gameObject.SetActive(false);

                    txt_title.SetText(MultiLangTable.GetString("GUARDIAN_ENCHANT_TITLE"));
                    txt_sub_title.SetColor(new Color(191f / 255f, 141f / 255f, 101f / 255f));
                    txt_sub_title.SetText(MultiLangTable.GetString("GUARDIAN_ENCHANT_SUB_TITLE"));
                    break;
                // All the sub-modes hide the three button groups and the select button. The step
                // logic in OnSelectedGuardianSlot then shows the select button again when a valid
                // pick is tapped.
                case ShowType.Enchant:
                case ShowType.Fusion:
                case ShowType.GrowUp:
                case ShowType.Transcendence:
                case ShowType.LevelExceed:
                case ShowType.RuneMenu:
                case ShowType.RuneSocket:
                case ShowType.RuneEnchant:
                    guardian.RefreshGuardian();
                    guardian.RefreshRegisteredState();
                    
                    guardian.desc.root_op_buttons.gameObject.SetActive(true);

                    part_menu.gameObject.SetActive(false);
                    part_summon.gameObject.SetActive(false);
                    part_rune.gameObject.SetActive(false);
                    guardian.desc.btn_select_enchant.gameObject.SetActive(false);

                    txt_title.SetText(MultiLangTable.GetString("GUARDIAN_ENCHANT_TITLE"));
                    txt_sub_title.SetColor(new Color(191f / 255f, 141f / 255f, 101f / 255f));
                    txt_sub_title.SetText(MultiLangTable.GetString("GUARDIAN_ENCHANT_SUB_TITLE"));
                    break;
            }
        }
        #region Guardian Enchant & Fusion
        public void OnBtnGrowUp(ButtonControl b)
        {
            // 성장시키기 화면
        }

        /// <summary>
        /// Opens the enchant popup on the guardian selected in the list, starting at the first
        /// step, and deselects the list slot. It needs a slot holding a guardian, because the
        /// guardian is read without a check.
        /// </summary>
        public void OnBtnEnchant(ButtonControl b)
        {
            pre_selected_slot = guardian.GetSelectedGuardianSlot();
            Guardian g = pre_selected_slot.GetGuardian();

            UI_GuardianEnchant.instance.SetInitStep();
            UI_GuardianEnchant.instance.Show();
            UI_GuardianEnchant.instance.SetTargetGuardian(g, UI_GuardianEnchant.EnchantType.Normal);

            guardian.OnSameSlotSelClicked();

        }

        /// <summary>
        /// At LEGEND grade and above it opens the growth view and switches to GrowUp. Below that
        /// grade a guardian in the selected deck is refused, one that is not fully maxed gets the
        /// offering guide, and a maxed one opens the fusion popup.
        /// </summary>
        public void OnBtnFusion(ButtonControl b)
        {
            pre_selected_slot = guardian.GetSelectedGuardianSlot();
            Guardian g = pre_selected_slot.GetGuardian();

            if (g.GetGrade() >= StaticDataType.Guardian.GuardianGrade.LEGEND)
            {
                UI_GuardianFusion.instance.SetInitStep();
                UI_GuardianFusion.instance.ShowGrowth();
                UI_GuardianFusion.instance.SetTargetGuardian(g);
                SetShowType(ShowType.GrowUp);
                guardian.Check_FusionGuardian(g.GuardianUid, true);
            }
            else
            {
                PlayerCharacter pc = MainControl.instance.GetCharModel().char_data;

                bool transcendence;
                if (g.GetGrade() == StaticDataType.Guardian.GuardianGrade.LEGEND && g.Level == g.MaxLevel && g.EnchantedLevel >= g.MaxEnchantableLevel)
                {
                    transcendence = true;
                    UI_GuardianEnchant.instance.SetReadyWait();
                }
                else
                {
                    transcendence = false;
                    // A guardian listed in the selected deck is stopped with the equip popup
                    // before anything else opens.
                    if (pc.GetSkillSelected().IsSelectedSkillId(g.GuardianUid))
                    {
                        // Popup 알림 팝업
                        UI_Popup.Spawn_EquipGuardian();

                        return;
                    }
                }


                // A level or enchant level below its maximum shows the offering guide instead; for
                // example, level 30 of 30 with enchant 4 of 5 still shows the guide.
                if (g.MaxEnchantableLevel > g.EnchantedLevel ||
                    g.MaxLevel != g.Level)
                {
                    UI_GuardianOffering_Guide.Spawn();
                }
                else
                {
                    // The stand rotation is reset before the fusion popup takes over, so the
                    // fusion view starts from the rest pose.
                    guardian_stand.localRotation = pivot_rot;

                    UI_GuardianFusion.instance.SetInitStep();
                    UI_GuardianFusion.instance.Show();
                    UI_GuardianFusion.instance.SetTargetGuardian(g);

                    if (transcendence)
                    {
                        SetShowType(ShowType.Transcendence);
                    }
                    else
                    {
                        SetShowType(ShowType.Fusion);
                    }

                    guardian.OnSameSlotSelClicked();
                    guardian.Check_FusionGuardian(g.GuardianUid, true);
                }
            }
        }
        #endregion

        #region Guardian Summon
        /// <summary>
        /// Registers the summon tutorial hook that OnBtnSummon notifies.
        /// </summary>
        public void SetTutorialCallback(TA_SummonGuardian tc)
        {
            tutorial_callback = tc;
        }

        public void SetTutorialCallback2(TA_EnchantGuardian tc)
        {
            tutorial_callback2 = tc;
        }

        /// <summary>
        /// Summons the selected stone, then every other list slot holding a stone with the same
        /// RefId, one after another. The input layer is raised and touch and list refreshes are
        /// locked for the whole run, and they are released only after the last request returns.
        /// </summary>
        public System.Collections.IEnumerator OnBtnSummonAll(ButtonControl b)
        {
            InputModule.LayerUp();

            guardian.SetLockTouch(true);
            UI_Guardian_Item select_slot = guardian.GetSelectedGuardianSlot();

            guardian.OnSameSlotSelClicked();
            ClearSelectedGuardian();

            GameItem guardian_stone = select_slot.GetGuardianStone();
            if (guardian_stone != null)
            {
                guardian.SetRefreshLock(true);

                // The selected slot is removed from the list and summoned first, so it is not
                // summoned twice.
                List<UI_Guardian_Item> list_stone = guardian.GetGuardianStoneList(guardian_stone.RefId);
                list_stone.Remove(select_slot);

                yield return StartCoroutine(_SummonGuardianStoneByInven(select_slot));

                UI_Guardian_Row cur_row = null;

                foreach (UI_Guardian_Item stone_slot in list_stone)
                {
                    // Slots whose stack is larger than 1 are skipped, so only single stones are
                    // summoned in bulk.
                    if (stone_slot.GetGuardianStone().Count > 1)
                    {
                        continue;
                    }

                    if (cur_row != stone_slot.transform.parent)
                    {
                        cur_row = stone_slot.transform.parent.GetComponent<UI_Guardian_Row>();
                        guardian.SetForceScrollToTop(cur_row);
                    }

                    // 0.2 s between requests spaces out the upgrade effects as each slot changes
                    // into a guardian.
                    yield return new WaitForSeconds(0.2f);

                    yield return StartCoroutine(_SummonGuardianStoneByInven(stone_slot));
                }

                guardian.SetRefreshLock(false);
            }


            guardian.SetLockTouch(false);

            InputModule.LayerDown();
        }

        /// <summary>
        /// Summons one stone in place. On "ok" it plays the upgrade effect on the slot board, reads
        /// the first uid in "_guardians", and sets the same slot up again with the new guardian.
        /// Any other result leaves the slot as it was.
        /// </summary>
        private System.Collections.IEnumerator
            _SummonGuardianStoneByInven(UI_Guardian_Item slot)
        {
            GameItem guardian_stone = slot.GetGuardianStone();
            if (guardian_stone != null)
            {
                JsonDic result = new JsonDic();
                yield return GarriNexSandBox.instance.SummonGuardianReq(
                    (int)GuardianSlotType.SLOT_1,
                    guardian_stone.ItemUid,
                    result);

                if (result.GetString("result") == "ok")
                {
                    UserQuest.Check_n_Complete(EQuestClearCondition.GUARDIAN_SUMMON);

                    Effect_BasicParam.AsyncSpawnResult ar = new Effect_BasicParam.AsyncSpawnResult();
                    yield return Effect_BasicParam.Spawn("ui_skill_upgrade", AssetType.etc, slot.board.transform, slot.board.transform, ar);

                    if (ar.effect_result == null)
                    {
                        yield break;
                    }

                    slot.change_ebp = ar.effect_result;
                    // The slot keeps the effect until now plus the animation length, e.g. 1.5 s
                    // after the current time for a 1.5 s animation.
                    slot.change_ebp_destroy_time = Time.time + slot.change_ebp.animation_length;

                    List<object> guardians = result.GetArray("_guardians");
                    JsonDic dic = (JsonDic)guardians[0];
                    long new_guardian_uid = dic.GetLong("guardian_uid");

                    UserGuardianSlot guardian_slot = GarriNexSandBox.instance.GetGameUserInfo().GetUserGuardianSlot();
                    Guardian new_g = guardian_slot.FindByUid(new_guardian_uid);

                    slot.Init();
                    slot.Setup(new_g);

                    guardian.UpdateRevisionImmediately();
                }
            }
        }

        /// <summary>
        /// Summons from the selected stone with the full appear effect. Gold and silver boxes go to
        /// the select-summon popup instead. The chat panel is hidden during the summon, and the
        /// tutorial hooks bracket the run with 0 and 1, except on the box path.
        /// </summary>
        public System.Collections.IEnumerator OnBtnSummon(ButtonControl b)
        {
            UI_Chat.instance.gameObject.SetActive(false);

            if (tutorial_callback != null)
            {
                tutorial_callback.OnSummonFinished(0);
            }

            if (tutorial_callback2 != null)
            {
                tutorial_callback2.OnSummonFinished(0);
            }

            // The selected slot must exist. If it holds a guardian instead of a stone, the method
            // only restores chat and notifies the hooks.
            GameItem guardian_stone = guardian.GetSelectedGuardianSlot().GetGuardianStone();
            if (guardian_stone != null)
            {
                if (guardian_stone.GetItemType() == GameItemType.I_GUARDIAN_GOLD_BOX ||
                    guardian_stone.GetItemType() == GameItemType.I_GUARDIAN_SILVER_BOX)
                {
                    UI_Chat.instance.gameObject.SetActive(true);
                    UI_SelectSummon.instance.Show(guardian_stone);
                    yield break;
                }

                guardian_stand.localRotation = pivot_rot;

                // 가디언 소환을 요청하자. 끝난 이후 정보창에 등록해준다.
                InputModule.LayerUp();

                // Achievement popups are held back while the summon plays, and released once the
                // summon has ended.
                UI_Achievement_Completed.instance.SetUpdateLock(true);

                JsonDic result = new JsonDic();
                yield return GarriNexSandBox.instance.SummonGuardianReq(
                    (int)GuardianSlotType.SLOT_1,
                    guardian_stone.ItemUid,
                    result);

                if (result.GetString("result") == "ok")
                {
                    UserQuest.Check_n_Complete(EQuestClearCondition.GUARDIAN_SUMMON);

                    // A normal summon stone, or a stone whose RefId equals 899, counts as paid.
                    // StartGuardianAppearEffect then ends on the cash summon result panel instead
                    // of restoring the UI.
                    if (guardian_stone.GetItemType() == GameItemType.I_NORMAL_SUMMON_STONE ||
                        guardian_stone.RefId == 899)
                    {
                        paid_summon = true;
                    }
                    else
                    {
                        paid_summon = false;
                    }

                    // The obtained event is written only after the appear effect has selected the
                    // new guardian's slot, and its source is chosen by the stone type.
                    yield return StartCoroutine(StartGuardianAppearEffect(result));

                    if (guardian.GetSelectedGuardianSlot() != null)
                    {
                        Guardian new_g = guardian.GetSelectedGuardianSlot().GetGuardian();

                        if (guardian_stone.GetItemType() == GameItemType.I_NORMAL_SUMMON_STONE)
                            GA_GarriNexEvent.WriteEvent_ObtainedGuardian(new_g.GetName_en(), new_g.GetGuardianType(), ObtainedWhere.Gacha_Cash);
                        else
                            GA_GarriNexEvent.WriteEvent_ObtainedGuardian(new_g.GetName_en(), new_g.GetGuardianType(), ObtainedWhere.GuardianStone);
                    }
                }

                UI_Achievement_Completed.instance.SetUpdateLock(false);

                InputModule.LayerDown();
            }

            UI_Chat.instance.gameObject.SetActive(true);

            if (tutorial_callback != null)
            {
                tutorial_callback.OnSummonFinished(1);
            }

            if (tutorial_callback2 != null)
            {
                tutorial_callback2.OnSummonFinished(1);
            }
        }

        public System.Collections.IEnumerator SendNetGuardianEvolution(long guardian_uid)
        {
            yield break;
        }
        #endregion

        #region Guardian Summon Effect
        /// <summary>
        /// Slides the UI out for a cinematic. BGM is muted, type 1 starts the summon background
        /// animation and type 2 the fusion one, and this panel, condition, money and cash summon
        /// all play their slide animations. Disabling touch_collider stops drag rotation.
        /// </summary>
        public void StartSlideUIAnimation(byte slide_type)
        {
            TelteLor.Audio.BGMModule.Mute(true);

            deck_slot_desc.gameObject.SetActive(false);

            if (slide_type == 1)
            {
                StartCoroutine(BgManager.instance.StartGuardianSummonAni());
            }
            else if (slide_type == 2)
            {
                StartCoroutine(BgManager.instance.StartGuardianFusionAni());
            }

            gameObject.GetComponent<Animation>().Play("ui_guardian_box_slide");

            UI_Condition.instance.GetComponent<Animation>().Play("ui_condition_slide");
            UI_MoneyInfo.instance.GetComponent<Animation>().Play("ui_money_info_slide");
            UI_CashSummon.instance.GetComponent<Animation>().Play("ui_cash_summon_slide");

            touch_collider.gameObject.SetActive(false);
        }

        /// <summary>
        /// Reverses StartSlideUIAnimation. BGM is unmuted only when the option has it on,
        /// paid_summon is cleared, and the summon background end animation is played whichever
        /// slide type started.
        /// </summary>
        public void RestoreSlideUIAnimation()
        {
            paid_summon = false;

            if (UI_Option.instance.op_data.bgm == true)
            {
                TelteLor.Audio.BGMModule.Mute(false);
            }

            StartCoroutine(BgManager.instance.EndGuardianSummonAni());

            gameObject.GetComponent<Animation>().Play("ui_guardian_box_slide_back");

            UI_Condition.instance.GetComponent<Animation>().Play("ui_condition_slide_back");
            UI_MoneyInfo.instance.GetComponent<Animation>().Play("ui_money_info_slide_back");
            UI_CashSummon.instance.GetComponent<Animation>().Play("ui_cash_summon_slide_back");

            touch_collider.gameObject.SetActive(true);
        }

        /// <summary>
        /// Waits 0.5 s for the slide-back to finish before the models turn toward the camera and
        /// the list's deck marks refresh.
        /// </summary>
        private IEnumerator _RestoreSlideUIAnimationAndRefresh()
        {
            RestoreSlideUIAnimation();

            yield return new WaitForSeconds(0.5f);

            StartGuardianCameraLook(true);

            guardian.RefreshRegisteredState();
        }

        public void RestoreSlideUIAnimationAndRefresh()
        {
            StartCoroutine(_RestoreSlideUIAnimationAndRefresh());
        }

        /// <summary>
        /// Plays the fusion result. The effect runs, the source guardians speak ("guardian_say_1"
        /// and "guardian_say_2" from the result), the models are cleared, the new guardian is
        /// selected, recorded in the book and named, and sharing is offered when allowed. It ends
        /// by restoring the UI and releasing the achievement lock. Without the share and name waits
        /// the timeline is about 1 + 0.7 + 6 + 1.3 + 1.2 + 0.8 + 0.5 = 11.5 s.
        /// </summary>
        public IEnumerator StartFusionEffect(JsonDic result)
        {
            StartSlideUIAnimation(2);

            EndGuardianCameraLook();

            TelteLor.Audio.SoundEffectModule.PlayFromResources("audio_common/guardian@exchange");

            Effect_BasicParam.Spawn
                (
                "ui_guardian_pusion",
                AssetType.etc, bg_root, bg_root
            );

            yield return new WaitForSeconds(1.0f);

            Transform tr_target = null;
            Transform[] children = null;

            // With both models, the first speaks at once with the left-hand tooltip and the second
            // 0.7 s later. The speech is attached to the child named "Bip01 HeadNub" found by a
            // full transform search.
            if (selected_guardian_model != null && selected_guardian_model_2 != null)
            {
                children = selected_guardian_model.gameObject.GetComponentsInChildren<Transform>();
                foreach (Transform child in children)
                {
                    if (child.gameObject.name == "Bip01 HeadNub")
                    {
                        tr_target = child;
                        break;
                    }
                }

                if (tr_target != null)
                {
                    UI_SpeechList.instance.CreateSpeechTooltipL(tr_target, result.GetString("guardian_say_1"));
                }

                yield return new WaitForSeconds(0.7f);

                children = selected_guardian_model_2.gameObject.GetComponentsInChildren<Transform>();
                foreach (Transform child in children)
                {
                    if (child.gameObject.name == "Bip01 HeadNub")
                    {
                        tr_target = child;
                        break;
                    }
                }

                if (tr_target != null)
                {
                    UI_SpeechList.instance.CreateSpeechTooltip(tr_target, result.GetString("guardian_say_2"));
                }
            }
            else
            {
                // With only one model, that one speaks the first line.
                GuardianModel gm = null;

                if (selected_guardian_model != null)
                {
                    gm = selected_guardian_model;
                }
                else if (selected_guardian_model_2 != null)
                {
                    gm = selected_guardian_model_2;
                }

                if (gm != null)
                {
                    children = gm.gameObject.GetComponentsInChildren<Transform>();
                    foreach (Transform child in children)
                    {
                        if (child.gameObject.name == "Bip01 HeadNub")
                        {
                            tr_target = child;
                            break;
                        }
                    }

                    if (tr_target != null)
                    {
                        UI_SpeechList.instance.CreateSpeechTooltipL(tr_target, result.GetString("guardian_say_1"));
                    }
                }
            }

            yield return new WaitForSeconds(6.0f);

            ClearSelectedGuardian();

            List<object> guardians = result.GetArray("_guardians");
            JsonDic guardian_data = (JsonDic)guardians[0];
            long new_guardian_uid = guardian_data.GetLong("guardian_uid");

            UI_Guardian_Item guardian_slot = this.guardian.FindGuardianSlotUid(new_guardian_uid);

            // The 0.8 s delay keeps the new model hidden while the effect plays before it appears.
            // The result's first guardian uid must already be in the list, because the slot is
            // used without a null check.
            SetShowDealyTime(0.8f);
            this.guardian.OnSlotSelChanged(guardian_slot);

            EndGuardianCameraLook();
            yield return new WaitForSeconds(1.3f);

            // 북 갱신
            UserGuardianBook.instance.Record(guardian_slot.GetGuardian().RefId);

            UI_GuardianName.instance.Show();
            UI_GuardianName.instance.SetGuardian(guardian_slot.GetGuardian());

            StartGuardianCameraLook(false);

            // No break here, so the last child with the head name wins. Without a first model the
            // array is empty and the previous tr_target is kept.
            children = selected_guardian_model != null ? selected_guardian_model.gameObject.GetComponentsInChildren<Transform>() : new Transform[0];
            foreach (Transform child in children)
            {
                if (child.gameObject.name == "Bip01 HeadNub")
                {
                    tr_target = child;
                }
            }

            if (tr_target != null)
            {
                UI_SpeechList.instance.CreateSpeechTooltip(tr_target, RefGameText.GetDesc((int)RefGuardian.GetInstance()._table_data[guardian_slot.GetGuardian().RefId].script_summoned));
            }

            yield return new WaitForSeconds(1.2f);

            // Polls every frame until the name popup allows hiding.
            while (true)
            {
                yield return 0;

                if (UI_GuardianName.instance.CanHide == true)
                {
                    break;
                }
            }

            // 이펙트를 중지 시킨다.
            UI_GuardianName.instance.Hide();

            // Sharing is offered in debug builds, or in the global version for a result at LEGEND
            // grade or above, and never for a user flagged as ReviewUser.
            bool bCanShare = false;
            if (UnityEngine.Debug.isDebugBuild == true)
            {
                bCanShare = true;
            }
            else if (AppControl.instance.IsGlobalVersion() && guardian_slot.GetGuardian().GetGrade() >= StaticDataType.Guardian.GuardianGrade.LEGEND)
            {
                bCanShare = true;
            }

            if (GarriNexSandBox.instance.GetGameUserInfo().ReviewUser == true)
            {
                bCanShare = false;
            }

            if (bCanShare == true)
            {
                // The share wait runs on AppControl.instance's coroutine, so that object hosts it
                // rather than this panel.
                yield return AppControl.instance.StartCoroutine(ProcessShare(guardian_slot.GetGuardian()));
            }

            yield return new WaitForSeconds(0.8f);

            RestoreSlideUIAnimation();

            UI_Achievement_Completed.instance.SetUpdateLock(false);

            yield return new WaitForSeconds(0.5f);

            StartGuardianCameraLook(true);

            guardian.RefreshRegisteredState();

            UI_Chat.instance.gameObject.SetActive(true);
        }

        /// <summary>
        /// Shows the share popup and polls end_ui every 0.1 s until it is set.
        /// </summary>
        public System.Collections.IEnumerator ProcessShare(Guardian g)
        {
            UI_GuardianFusion_Share.instance.Show(g);

            while (UI_GuardianFusion_Share.instance.end_ui != true)
            {
                yield return new WaitForSeconds(0.1f);
            }
        }

        /// <summary>
        /// Turns both models toward BgManager's main camera, adding ObjRotateLook to a model that
        /// lacks it. auto_end is passed through to the component.
        /// </summary>
        public void StartGuardianCameraLook(bool auto_end)
        {
            if (selected_guardian_model != null)
            {
                ObjRotateLook rotage = selected_guardian_model.gameObject.GetComponent<ObjRotateLook>();

                if (rotage == null)
                {
                    rotage = selected_guardian_model.gameObject.AddComponent<ObjRotateLook>();
                }

                rotage.tr_target_obj = BgManager.instance.main_camera.transform;
                rotage.StartRotateObj(auto_end);
            }

            if (selected_guardian_model_2 != null)
            {
                ObjRotateLook rotage = selected_guardian_model_2.gameObject.GetComponent<ObjRotateLook>();

                if (rotage == null)
                {
                    rotage = selected_guardian_model_2.gameObject.AddComponent<ObjRotateLook>();
                }

                rotage.tr_target_obj = BgManager.instance.main_camera.transform;
                rotage.StartRotateObj(auto_end);
            }
        }

        /// <summary>
        /// Stops the look-at rotation on whichever models have the component. Models without it are
        /// skipped.
        /// </summary>
        public void EndGuardianCameraLook()
        {
            if (selected_guardian_model != null)
            {
                ObjRotateLook rotage = selected_guardian_model.gameObject.GetComponent<ObjRotateLook>();

                if (rotage != null)
                {
                    rotage.EndRotageObj();
                }
            }

            if (selected_guardian_model_2 != null)
            {
                ObjRotateLook rotage = selected_guardian_model_2.gameObject.GetComponent<ObjRotateLook>();

                if (rotage != null)
                {
                    rotage.EndRotageObj();
                }
            }
        }


        /// <summary>
        /// Takes the scene anchors from BgManager by index: 0 background root, 1 stand, 2 pivot, 3
        /// front and 4 back. It records the stand's rotation as the rest pose that
        /// ClearSelectedGuardian restores.
        /// </summary>
        public void SetRefGuardianTransform()
        {
            bg_root = BgManager.instance.ref_guardian_tr[0];
            guardian_stand = BgManager.instance.ref_guardian_tr[1];
            guardian_pivot = BgManager.instance.ref_guardian_tr[2];
            guardian_stand_front = BgManager.instance.ref_guardian_tr[3];
            guardian_stand_back = BgManager.instance.ref_guardian_tr[4];

            pivot_rot = guardian_stand.localRotation;
        }

        /// <summary>
        /// Editor gizmo. It casts a ray from the first model's head bone toward the camera against
        /// the "ui" layer only, draws the hit, logs the point when it hits touch_collider, and
        /// draws a yellow line to the camera.
        /// </summary>
        public void OnDrawGizmos()
        {
            if (selected_guardian_model != null)
            {
                Transform tr_target = null;
                Transform[] children = selected_guardian_model.gameObject.GetComponentsInChildren<Transform>();
                foreach (Transform child in children)
                {
                    if (child.gameObject.name == "Bip01 HeadNub")
                    {
                        tr_target = child;
                        break;
                    }
                }

                if (tr_target == null)
                {
                    return;
                }

                RaycastHit hit_info = new RaycastHit();
                // Turns the layer index into a one-bit mask; for example, an index of 8 gives 1 <<
                // 8 = 256.
                int layerMask = 1 << LayerMask.NameToLayer("ui");
                if (Physics.Raycast(tr_target.position, Camera.main.transform.position - tr_target.position, out hit_info, Mathf.Infinity, layerMask))
                {
                    Debug.DrawLine(tr_target.position, hit_info.point);

                    if (hit_info.collider == touch_collider)
                    {
                        Debug.Log(hit_info.point);
                    }
                }

                Gizmos.color = Color.yellow;
                Gizmos.DrawLine(tr_target.position, Camera.main.transform.position);


            }
        }
        #endregion

        #region Paid Summon Inteface
        // Cash - GarriNex
        public IEnumerator StartPaidSummonEffect_Cash(JsonDic result)
        {
            // Cash summon presentation. The input layer goes up, the summon is marked as paid, the
            // moon stone appears, and after 1.5 s the appear effect runs; the layer comes back
            // down when it ends. The result must carry "_guardians", because the appear effect
            // reads it.
            InputModule.LayerUp();
            paid_summon = true;
            yield return StartCoroutine(_Spawn_GuardianStone(GameItemType.I_NORMAL_SUMMON_STONE));
            yield return new WaitForSeconds(1.5f);
            yield return StartCoroutine(StartGuardianAppearEffect(result));
            InputModule.LayerDown();
        }

        // Friend - GarriNex
        public IEnumerator StartPaidSummonEffect_Friend(JsonDic result)
        {
            // Friend summon presentation, with the star stone. paid_summon is left as it is, so it
            // normally ends by restoring the UI; with a mix uid set, result can be null, because
            // the appear effect does not read it.
            InputModule.LayerUp();
            yield return StartCoroutine(_Spawn_GuardianStone(GameItemType.I_FRIEND_SUMMON_STONE));
            yield return new WaitForSeconds(1.5f);
            yield return StartCoroutine(StartGuardianAppearEffect(result));
            InputModule.LayerDown();
        }

        /// <summary>
        /// One-shot repeat cash summon with its own shorter timeline. It sends the request itself,
        /// speeds time up while the stone plays, selects and names the new guardian, writes the
        /// obtain and ruby-use events using the configured cost, and opens the cash summon result
        /// panel. A failed request only clears paid_summon.
        /// </summary>
        private IEnumerator _StartPaidSummonEffect_Cash2()
        {
            UI_Achievement_Completed.instance.SetUpdateLock(true);

            JsonDic result = new JsonDic();
            yield return GarriNexSandBox.instance.SummonGuardianReq(
				(int)GuardianSlotType.SLOT_5, 1, result);

            if (result.GetString("result") == "ok")
            {
                UserQuest.Check_n_Complete(EQuestClearCondition.GUARDIAN_SUMMON);
                ClearSelectedGuardian();

                // WaitForSeconds uses scaled time, so at 1.5 the 1.5 s and 3.6 s waits below take
                // 1 s and 2.4 s of real time. The scale goes back to 1.0 only on this success
                // path, after the name popup closes.
                Time.timeScale = 1.5f;
                yield return StartCoroutine(_Spawn_GuardianStone(GameItemType.I_NORMAL_SUMMON_STONE));
                yield return new WaitForSeconds(1.5f);

                guardian.SetRefreshLock(true);
                Effect_BasicParam.Spawn
                    (
                    "ui_guardian_stone",
                    AssetType.etc, selected_guardian_stone.transform, selected_guardian_stone.transform
                );
                selected_guardian_stone.Start_Destroy();

                TelteLor.Audio.SoundEffectModule.PlayFromResources("audio_common/guardian@stone_summon01");
                yield return new WaitForSeconds(3.6f);
                guardian.SetRefreshLock(false);
                guardian.Check_n_Refresh();

                List<object> guardians = result.GetArray("_guardians");
                JsonDic dic = (JsonDic)guardians[0];
                long new_guardian_uid = dic.GetLong("guardian_uid");
                UI_Guardian_Item guardian_slot = this.guardian.FindGuardianSlotUid(new_guardian_uid);

                TelteLor.Audio.SoundEffectModule.PlayFromResources("audio_common/guardian@stone_summon_done");
                this.guardian.OnSlotSelChanged(guardian_slot);

                // 북 갱신
                UserGuardianBook.instance.Record(guardian_slot.GetGuardian().RefId);

                UI_GuardianName.instance.Show();
                UI_GuardianName.instance.SetGuardian(guardian_slot.GetGuardian());

                yield return new WaitForSeconds(1.0f);

                Transform tr_target = null;
                Transform[] children = selected_guardian_model != null ? selected_guardian_model.gameObject.GetComponentsInChildren<Transform>() : new Transform[0];
                foreach (Transform child in children)
                {
                    if (child.gameObject.name == "Bip01 HeadNub")
                    {
                        tr_target = child;
                    }
                }

                if (tr_target != null)
                {
                    UI_SpeechList.instance.CreateSpeechTooltip(tr_target, RefGameText.GetDesc((int)RefGuardian.GetInstance()._table_data[guardian_slot.GetGuardian().RefId].script_summoned));
                }

                yield return new WaitForSeconds(1.2f);
                
                while (true)
                {
                    yield return 0;

                    if (UI_GuardianName.instance.CanHide == true)
                    {
                        break;
                    }
                }
                
                // 이펙트를 중지 시킨다.
                UI_GuardianName.instance.Hide();

                Guardian new_g = guardian_slot.GetGuardian();

                GA_GarriNexEvent.WriteEvent_ObtainedGuardian(new_g.GetName_en(), new_g.GetGuardianType(), ObtainedWhere.Gacha_Cash);

                // The ruby amount logged is the configured repeat summon cost, not a value from
                // the server result.
                int summon_cost = RefConfig.GetInstance().GetInt("summon_guardian_by_cash_1_repeat");
                GA_GarriNexEvent.WriteEvent_Economy_UseRuby(ContentsType.CashSummon, string.Empty, summon_cost);


                Time.timeScale = 1.0f;

                UI_CashSummonDC.instance.Show(1, new_g);
            }
            else
            {
                paid_summon = false;
            }

            UI_Achievement_Completed.instance.SetUpdateLock(false);
        }

        /// <summary>
        /// paid_summon is set before the coroutine starts, so anything checking it during the
        /// request already sees a paid summon.
        /// </summary>
        public void StartPaidSummonEffect_Cash2()
        {
            paid_summon = true;
            StartCoroutine(_StartPaidSummonEffect_Cash2());
        }

        /// <summary>
        /// Same presentation as the single cash summon, used for the ten-stone summon.
        /// </summary>
        public IEnumerator StartPaidSummonEffect_10_Stone(JsonDic result)
        {
            InputModule.LayerUp();
            paid_summon = true;
            yield return StartCoroutine(_Spawn_GuardianStone(GameItemType.I_NORMAL_SUMMON_STONE));
            yield return new WaitForSeconds(1.5f);
            yield return StartCoroutine(StartGuardianAppearEffect(result));
            InputModule.LayerDown();
        }

        // Star or Moon Stone 소환
        private System.Collections.IEnumerator
            StartGuardianAppearEffect(JsonDic result)
        {
            // Shared stone-to-guardian reveal for all summons. It needs selected_guardian_stone to
            // be spawned. A mix summon skips the slide, since the mix path already placed the
            // panels. The list refresh is held until the stone effect has finished, then the new
            // guardian is selected, recorded, named and presented.
            if (mix_guardian_uid == 0)
            {
                StartSlideUIAnimation(1);
            }

            guardian.SetRefreshLock(true);

            // Waiting on the spawn keeps the stone alive until its burst effect has been created
            // on it.
            yield return Effect_BasicParam.Spawn
                (
                "ui_guardian_stone",
                AssetType.etc, selected_guardian_stone.transform, selected_guardian_stone.transform
            );

            selected_guardian_stone.Start_Destroy();

            TelteLor.Audio.SoundEffectModule.PlayFromResources("audio_common/guardian@stone_summon01");
            yield return new WaitForSeconds(3.6f);

            guardian.SetRefreshLock(false);
            guardian.Check_n_Refresh();

            long new_guardian_uid = 0;
            // A mix uid takes priority over the result and is cleared once used; otherwise the
            // first entry of "_guardians" gives the uid.
            if (mix_guardian_uid != 0)
            {
                new_guardian_uid = mix_guardian_uid;
                mix_guardian_uid = 0;
            }
            else
            {
                List<object> guardians = result.GetArray("_guardians");
                JsonDic dic = (JsonDic)guardians[0];
                new_guardian_uid = dic.GetLong("guardian_uid");
            }

            UI_Guardian_Item guardian_slot = this.guardian.FindGuardianSlotUid(new_guardian_uid);

            TelteLor.Audio.SoundEffectModule.PlayFromResources("audio_common/guardian@stone_summon_done");
            this.guardian.OnSlotSelChanged(guardian_slot);

            // During an active tutorial the new slot is deselected right after selection.
            if (UI_Tutorial.instance != null &&
                UI_Tutorial.instance.gameObject.activeSelf == true)
            {
                this.guardian.OnSameSlotSelClicked();
            }

            // 북 갱신
            UserGuardianBook.instance.Record(guardian_slot.GetGuardian().RefId);

            UI_GuardianName.instance.Show();
            UI_GuardianName.instance.SetGuardian(guardian_slot.GetGuardian());

            // Waits for the model that the selection is loading, polling every 0.1 s for at most 6
            // s, about 60 polls.
            float time_out = Time.time + 6.0f;


            while (selected_guardian_model == null)
            {
                yield return new WaitForSeconds(0.1f);

                if (time_out < Time.time)
                {
                    break;
                }
            }

            if (selected_guardian_model != null)
            {
                yield return new WaitForSeconds(1.0f);

                Transform tr_target = null;
                Transform[] children = selected_guardian_model.gameObject.GetComponentsInChildren<Transform>();
                foreach (Transform child in children)
                {
                    if (child.gameObject.name == "Bip01 HeadNub")
                    {
                        tr_target = child;
                    }
                }

                if (tr_target != null)
                {
                    UI_SpeechList.instance.CreateSpeechTooltip(tr_target, RefGameText.GetDesc((int)RefGuardian.GetInstance()._table_data[guardian_slot.GetGuardian().RefId].script_summoned));
                }

                yield return new WaitForSeconds(1.2f);

                while (true)
                {
                    yield return 0;

                    if (UI_GuardianName.instance.CanHide == true)
                    {
                        break;
                    }
                }

                // 이펙트를 중지 시킨다.
                UI_GuardianName.instance.Hide();

                yield return new WaitForSeconds(0.8f);

                // A paid summon hands over to the cash summon result panel and leaves the slid UI
                // for it. A free summon slides the UI back, waits 0.5 s, turns the model toward
                // the camera and refreshes the deck marks.
                if (paid_summon == true)
                {
                    UI_CashSummonDC.instance.Show(1, guardian_slot.GetGuardian());
                }
                else
                {
                    RestoreSlideUIAnimation();

                    yield return new WaitForSeconds(0.5f);

                    StartGuardianCameraLook(true);

                    guardian.RefreshRegisteredState();
                }

            }
            else
            {
                // The model never appeared within 6 s: the speech is skipped, but the name popup
                // is still awaited and the UI is restored.
                while (true)
                {
                    yield return 0;

                    if (UI_GuardianName.instance.CanHide == true)
                    {
                        break;
                    }
                }

                UI_GuardianName.instance.Hide();

                RestoreSlideUIAnimation();

                guardian.RefreshRegisteredState();
            }
        }
        #endregion

        #region Guardian Mix Interface
        /// <summary>
        /// Set before StartSummonGuardianByMix. It must be nonzero for that call to do anything.
        /// </summary>
        public void SetMixGuardianUid(long guardian_uid)
        {
            this.mix_guardian_uid = guardian_uid;
        }

        /// <summary>
        /// Plays the mix summon. BGM is muted, the four panels are snapped to the mix poses instead
        /// of sliding, drag rotation is disabled, and the friend stone presentation runs with a
        /// null result, which works because the mix uid replaces the result lookup.
        /// </summary>
        private System.Collections.IEnumerator _StartSummonGuardianByMix()
        {
            TelteLor.Audio.BGMModule.Mute(true);

            gameObject.transform.localPosition = mix_pos_guardian_box.localPosition;
            gameObject.transform.localRotation = mix_pos_guardian_box.localRotation;

            UI_Condition.instance.gameObject.transform.localPosition = mix_pos_condition.localPosition;
            UI_Condition.instance.gameObject.transform.localRotation = mix_pos_condition.localRotation;

            UI_MoneyInfo.instance.gameObject.transform.localPosition = mix_pos_money_info.localPosition;
            UI_MoneyInfo.instance.gameObject.transform.localRotation = mix_pos_money_info.localRotation;

            UI_CashSummon.instance.gameObject.transform.localPosition = mix_pos_cash_summon.localPosition;
            UI_CashSummon.instance.gameObject.transform.localRotation = mix_pos_cash_summon.localRotation;

            touch_collider.gameObject.SetActive(false);

            yield return StartCoroutine(StartPaidSummonEffect_Friend(null));

            UI_Achievement_Completed.instance.SetUpdateLock(false);
        }

        /// <summary>
        /// Opens the box with uid 0, so nothing is preselected and cash summon does not start, then
        /// runs the mix presentation. It does nothing when no mix uid was set.
        /// </summary>
        public void StartSummonGuardianByMix()
        {
            if (this.mix_guardian_uid != 0)
            {
                Show(0, 0);

                StartCoroutine(_StartSummonGuardianByMix());
            }
        }
        #endregion

        #region Summon Friend
        /// <summary>
        /// Returns the Coroutine handle so the caller can yield on the whole friend presentation.
        /// </summary>
        private Coroutine __StartSummonSelectdGuardian(JsonDic result)
        {
            return StartCoroutine(StartPaidSummonEffect_Friend(result));
        }

        /// <summary>
        /// The chat panel stays hidden for the full friend summon presentation.
        /// </summary>
        private System.Collections.IEnumerator _StartSummonSelectdGuardian(JsonDic result)
        {
            UI_Chat.instance.gameObject.SetActive(false);

            yield return __StartSummonSelectdGuardian(result);

            UI_Chat.instance.gameObject.SetActive(true);
        }

        /// <summary>
        /// Clears the stand first, so the friend stone is the only model when the presentation
        /// begins.
        /// </summary>
        public void StartSummonSelectedGuardian(JsonDic result)
        {
            ClearSelectedGuardian();

            StartCoroutine(_StartSummonSelectdGuardian(result));
        }
        #endregion

        #region UI_Control_Guardian_Deck
        /// <summary>
        /// Clears the first deck slot holding the given uid; slots after it are not checked.
        /// </summary>
        public void InitGuardianDeckSlot(long id)
        {
            foreach (UI_Select_Skill_Item each in deck_slot_guardians)
            {
                if (each.GetGuardian() != null &&
                    each.GetGuardian().GuardianUid == id)
                {
                    each.Init();
                    break;
                }
            }
        }

        /// <summary>
        /// Clears every deck slot before SetRegistedGuardian fills them again.
        /// </summary>
        private void InitSkillDeckSlot()
        {
            // 덱 슬롯 변수 초기화
            foreach (UI_Select_Skill_Item each in deck_slot_guardians)
            {
                each.Init();
            }
        }

        /// <summary>
        /// Rebuilds the three deck slots from the character's saved deck, selects the next slot to
        /// fill, hides the card, shows cash summon and refreshes the cost line. It does nothing
        /// when there is no character data.
        /// </summary>
        public void SetRegistedGuardian(bool first)
        {
            PlayerCharacter pc = MainControl.instance.GetCharModel().char_data;

            // 이 영역에 올라와 있는것은 DB에 저장되어있는것을 꺼내 보여주는것이다.
            // 거래창 등에서 등록된 정보는 minfo에서 보고있을 것이다.
            // 따라서 아래는 DB에 저장된 것을 출력한다.
            if (pc == null)
            {
                return;
            }

            // 스킬 슬롯에 맞게 정보 갱신
            InitSkillDeckSlot();
            List<long> deck_guardian = pc.GetSkillSelected().GetDeck();

            byte index = 0;
            foreach (long guardian_uid in deck_guardian)
            {
                // Only list entries at position 4 and later with a nonzero uid are shown, in slot
                // index - 4. For example, with deck [a, b, c, d, 10, 0, 12], slot 0 gets guardian
                // 10, slot 1 stays empty and slot 2 gets guardian 12.
                if (guardian_uid != 0 && index > 3)
                {
                    Guardian g = GarriNexSandBox.instance.GetGameUserInfo().GetUserGuardianSlot().FindByUid(guardian_uid);
                    deck_slot_guardians[index - 4].Setup(g);
                }
                ++index;
            }

            // Passing first through lets an opening call fall back to slot 0 when the deck is
            // full.
            SetGuardianEmptySlot(first);

            deck_slot_desc.gameObject.SetActive(false);
            UI_CashSummon.instance.Show();

            RefreshCost();

        }

        /// <summary>
        /// Shows the deck's total cost against the level limit, e.g. slots costing 3, 4 and 0 with
        /// a limit of 10 show "7/10". It uses the same "Class:Level" table key as
        /// OnRegisterGuardianSlot.
        /// </summary>
        public void RefreshCost()
        {
            PlayerCharacter pc = MainControl.instance.GetCharModel().char_data;

            // 코스트 정비
            string s = pc.Class.ToString() + ":" + pc.Level.ToString();
            RefPcLevel.RefPcLevel_Record pc_level = RefPcLevel.GetInstance()._table_data[s];

            int cost = 0;
            for (int i = 0; i < deck_slot_guardians.Length; ++i)
            {
                Guardian g = deck_slot_guardians[i].GetGuardian();
                if (g != null)
                {
                    cost += g.GetCost();
                }
            }

            txt_cost.SetText(
                string.Format("{0}/{1}",
                cost,
                pc_level.guardian_cost));

            // The leader hint appears only while slot 0 is empty.
            if (deck_slot_guardians[0].GetGuardian() != null)
            {
                txt_leader.gameObject.SetActive(false);
            }
            else
            {
                txt_leader.gameObject.SetActive(true);
            }
        }
        #endregion
        #region guardian_rune_control
        /// <summary>
        /// Toggles the rune menu. An open menu closes and the panel goes back to Menu; a closed
        /// menu opens for a non-null guardian and switches to RuneMenu mode.
        /// </summary>
        public void RuneMenuOpen(Guardian g)
        {
            if (rune_menu.Activate == true)
            {
                rune_menu.Activate = false;
                SetShowType(ShowType.Menu);
            }
            else if (g != null)
            {
                rune_menu.Activate = true;
                rune_menu.Setup(g);
                SetShowType(ShowType.RuneMenu);
            }
        }

        /// <summary>
        /// Closing the menu first returns the panel to Menu with the guardian reselected, then the
        /// socket popup opens for the guardian that target_guardian still holds.
        /// </summary>
        public void OnBtnRuneSocket(ButtonControl b)
        {
            rune_menu.Activate = false;

            Guardian g = rune_menu.target_guardian;
            UI_RuneSocket.instance.Show();
            UI_RuneSocket.instance.SetTargetGuardian(g);
        }

        /// <summary>
        /// Closes the menu and opens the equip panel. SetActivate resets its step, and Setup fills
        /// the slots and switches the panel to RuneEquip mode.
        /// </summary>
        public void OnBtnRuneEquip(ButtonControl b)
        {
            rune_menu.Activate = false;

            Guardian g = rune_menu.target_guardian;
            rune_equip.SetActivate(true);
            rune_equip.Setup(g);
        }

        /// <summary>
        /// Closing through the setter also returns to Menu with the guardian reselected.
        /// </summary>
        public void OnBtnRuneMenuBack(ButtonControl b)
        {
            rune_menu.Activate = false;
        }

        /// <summary>
        /// Goes from the equip panel back to the rune menu for the same guardian.
        /// </summary>
        public void OnBtnBackToRuneMenu(ButtonControl b)
        {
            rune_equip.SetActivate(false);
            RuneMenuOpen(rune_equip.target_guardian);
        }

        /// <summary>
        /// Sends a rune equip request with input blocked. Names are read before the request,
        /// because equipping replaces the rune in that slot. A failure shows the error popup and
        /// goes back to Menu. A success logs the equip, and a replace when a rune was there, plays
        /// the slot effect and refreshes the panel.
        /// </summary>
        private System.Collections.IEnumerator _TryRuneEquip(Guardian g, GameItem new_rune, short slot_index)
        {
            InputModule.LayerUp();

            JsonDic result = new JsonDic();

            string guardian_name = rune_equip.target_guardian.GetName_en();
            string new_rune_name = new_rune.GetName_en();
            string old_rune_name = string.Empty;

            // 교체되는 룬 이름을 기록해 둔다.
            GameItem old_rune = g.GetEquipedItem(slot_index);
            if (old_rune != null)
            {
                old_rune_name = old_rune.GetName_en();
            }

            yield return GarriNexSandBox.instance.EquipRuneItemReq(g.GuardianUid, new_rune.ItemUid, slot_index, result);

            // On failure the input layer is lowered before the popup, so the popup and the Menu
            // view can take input again.
            if (result.GetString("result") != "ok")
            {
                InputModule.LayerDown();

                UI_Popup.Spawn_CommonSendReqError(result.GetString("result"));

                rune_equip.SetActivate(false);
                SetShowType(ShowType.Menu);
                yield break;
            }

            GA_GarriNexEvent.WriteEvent_RuneEquip(guardian_name, new_rune_name);
            if (string.IsNullOrEmpty(old_rune_name) == false)
            {
                GA_GarriNexEvent.WriteEvent_DiscardRune(old_rune_name, DiscardWhy._Replace);
            }

            guardian.RefreshGuardian();

            // slot_index is 1-based, so slot 1 uses effect_pivots[0] and equip_select[0].
            Transform effect_pivot = rune_equip.effect_pivots[slot_index - 1];
            Effect_BasicParam.Spawn
                (
                "ui_rune_equip",
                AssetType.etc, effect_pivot, effect_pivot
            );

            yield return new WaitForSeconds(0.2f);

            rune_equip.equip_select[slot_index - 1].gameObject.SetActive(false);
            rune_equip.Setup(g);
            guardian.RefreshGuardian();

            // Input stays raised for about 1.2 s after success, which covers the effect.
            yield return new WaitForSeconds(1.0f);

            InputModule.LayerDown();
        }

        /// <summary>
        /// Entry from RuneEquip.EquipRuneAddApply, started as a coroutine on this panel.
        /// </summary>
        public void TryRuneEquip(Guardian g, GameItem r, short slot_index)
        {
            StartCoroutine(_TryRuneEquip(g, r, slot_index));
        }
        #endregion
        #region guardian_rune_main_ui
        /// <summary>
        /// Rune menu sub-panel with the socket, equip and cancel buttons for one guardian. Its open
        /// state is the active state of root_rune_menu itself.
        /// </summary>
        [System.Serializable]
        public class RuneMenu
        {
            public Transform root_rune_menu;

            public ButtonControl btn_rune_socket;
            public FrameBoard board_btn_rune_socket;
            public ButtonControl btn_rune_equip;
            public ButtonControl btn_rune_cancel;

            public Guardian target_guardian;

            /// <summary>
            /// Setting the current value does nothing, so the back-button depth is pushed exactly
            /// once per open and popped once per close.
            /// </summary>
            public bool Activate
            {
                get
                {
                    return root_rune_menu.gameObject.activeSelf;
                }

                // Closing also returns the box to Menu and reselects target_guardian, so it must
                // be set before the menu is ever closed.
                set
                {
                    if (root_rune_menu.gameObject.activeSelf == value)
                    {
                        return;
                    }

                    root_rune_menu.gameObject.SetActive(value);

                    if (value == true)
                    {
                        AlphaFader.PushLocalBackButtonDepth(btn_rune_cancel);
                    }
                    else
                    {
                        AlphaFader.PopLocalBackButtonDepth(btn_rune_cancel);
                        UI_GuardianBox.instance.SetShowType(UI_GuardianBox.ShowType.Menu,
                                                            target_guardian);
                    }
                }
            }

            /// <summary>
            /// Stores the guardian and updates the socket button for it.
            /// </summary>
            public void Setup(Guardian g)
            {
                target_guardian = g;

                RefreshButtonState();
            }


            /// <summary>
            /// The socket button is enabled only when the guardian's highest equip slot is locked;
            /// otherwise it is greyed out and disabled.
            /// </summary>
            public void RefreshButtonState()
            {
                if (target_guardian.IsLockEquipItemSlot(target_guardian.GetMaxEquipSlot()) == true)
                {
                    btn_rune_socket.btn_enable = true;
                    board_btn_rune_socket.SetShader(Shader.Find("DSCommon/UI/Basic"));
                }
                else
                {
                    btn_rune_socket.btn_enable = false;
                    board_btn_rune_socket.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
                }
            }
        }
        #endregion
        #region guardian_rune_equip
        /// <summary>
        /// Rune equip sub-panel. It shows the guardian's three rune slots, keeps the chosen slot in
        /// selected_real_slot (1-based), shows a tooltip for that slot, and tracks the pick step
        /// that OnSelectedGuardianSlot reads in RuneEquip mode.
        /// </summary>
        [System.Serializable]
        public class RuneEquip
        {
            /// <summary>
            /// ReadyTarget while browsing and ReadyMaterial after SetReadyMaterial.
            /// EquipRuneCheckAdd puts it back to ReadyTarget, so each material pick handles one
            /// tap.
            /// </summary>
            public UI_GuardianEnchant.EnchantStep step;

            public Transform root_rune_equip_slot;

            /// <summary>
            /// Indexed 0 to 2 for slots 1 to 3. effect_pivots and equip_select use the same
            /// indexing.
            /// </summary>
            public UI_Equip_Guardian_Skill[] rune_equip_slots;
            public Transform[] effect_pivots;
            public MeshSprite[] equip_select;

            public ButtonControl btn_try_equip;
            public FrameBoard board_btn_try_equip;
            public ButtonControl btn_cancel;

            public Guardian target_guardian;

            // 실제 룬 슬롯에서 위치 잡기.
            public Transform root_rune_slot;
            /// <summary>
            /// Position of the slot row by the number of usable slots: a guardian with 2 slots uses
            /// index 1.
            /// </summary>
            public Vector3[] root_rune_pos;

            public Texture tex_lock_rune;
            public Texture tex_empty_rune;


            //툴팁 관련.
            [HideInInspector]
            public int selected_real_slot = 0; // 실제 소지 중인 #번 슬롯.

            /// <summary>
            /// Tooltip for the chosen slot. ms_selected_slot is an arrow that is reparented under
            /// the chosen slot.
            /// </summary>
            public Transform root_tooltip;
            public Transform ms_selected_slot;
            public Vector3 pos_arrow = new Vector3();
            public FrameBoard board_tooltip;

            public TextLabel txt_name;
            public TextLabel txt_tooltip;

            /// <summary>
            /// Shows or hides the panel and pushes or pops the back-button depth with btn_cancel.
            /// Repeating the same value does nothing, and opening always resets the step.
            /// </summary>
            public void SetActivate(bool active)
            {
                if (root_rune_equip_slot.gameObject.activeSelf == active)
                {
                    return;
                }

                root_rune_equip_slot.gameObject.SetActive(active);

                if (active == true)
                {
                    step = UI_GuardianEnchant.EnchantStep.ReadyTarget;

                    AlphaFader.PushLocalBackButtonDepth(btn_cancel);
                }
                else
                {
                    AlphaFader.PopLocalBackButtonDepth(btn_cancel);
                }
            }

            /// <summary>
            /// Fills the three slots for a guardian. Slots past GetMaxEquipSlot are hidden, locked
            /// slots show the lock texture, empty slots show the empty texture, and filled slots
            /// show their rune. It then selects the first empty slot and switches the box to
            /// RuneEquip. A null guardian is ignored.
            /// </summary>
            public void Setup(Guardian g)
            {
                if (g == null)
                {
                    return;
                }

                root_tooltip.gameObject.SetActive(false);
                ms_selected_slot.gameObject.SetActive(false);

                target_guardian = g;

                // 자물쇠 여부, 룬 정보 받아봄.
                int last_sorket = g.GetMaxEquipSlot();
                for (int i = 0; i < 3; ++i)
                {
                    short slot_index = (short)(i + 1);
                    if (last_sorket < slot_index)
                    {
                        // 장착 슬롯 비우기
                        rune_equip_slots[i].gameObject.SetActive(false);
                        continue;
                    }
                    else
                    {
                        rune_equip_slots[i].gameObject.SetActive(true);
                    }

                    if (g.IsLockEquipItemSlot(slot_index) == true)
                    {
                        rune_equip_slots[i].MakeEmpty();
                        rune_equip_slots[i].skill_icon.SetTexture(tex_lock_rune);
                    }
                    else
                    {
                        GameItem rune_item = g.GetEquipedItem(slot_index);

                        if (rune_item == null)
                        {
                            rune_equip_slots[i].MakeEmpty();
                            rune_equip_slots[i].skill_icon.SetTexture(tex_empty_rune);
                        }
                        else
                        {
                            rune_equip_slots[i].Setup(rune_item);
                        }
                    }
                }

                root_rune_slot.localPosition = root_rune_pos[last_sorket - 1];

                // The first empty slot becomes the chosen slot, and its marker is the only one
                // left on.
                selected_real_slot = g.GetFirstEmptyEquipSlot();

                for (int i = 0; i < equip_select.Length; ++i)
                {
                    if (i + 1 == selected_real_slot)
                    {
                        equip_select[i].gameObject.SetActive(true);
                    }
                    else
                    {
                        equip_select[i].gameObject.SetActive(false);
                    }
                }

                SetupTooltip(selected_real_slot);

                UI_GuardianBox.instance.SetShowType(UI_GuardianBox.ShowType.RuneEquip);
            }

            /// <summary>
            /// Shows the rune in the given slot. Five option lines (options 1 to 5) are joined by
            /// newlines, and the board height grows with the line count. An empty slot hides both
            /// the tooltip and the arrow.
            /// </summary>
            public void SetupTooltip(int selected_real_slot)
            {
                GameItem rune_item = target_guardian.GetEquipedItem((short)selected_real_slot);

                if (rune_item != null)
                {
                    txt_name.SetText(rune_item.GetName());
                    // Each option line is described at the rune's enchant level.
                    short level = (short)rune_item.EnchantedLevel;

                    List<TextLabel.TextBlock> tblist = new List<TextLabel.TextBlock>();
                    for (int i = 0; i < 5; ++i)
                    {
                        if (i != 0)
                        {
                            tblist.AddRange(TextLabel.MakeTextBlocks("\n"));
                        }

                        GameItemOption item_opt = rune_item.GetItemOption(i + 1);
                        tblist.AddRange(item_opt.GetOptionRuneDesc(level));
                    }

                    txt_tooltip.SetTextBlocks(tblist.ToArray());
                    txt_tooltip.MakeLetters();

                    // Height is 1.1 for one line plus 0.198 per extra line; for example, 5 lines
                    // give 1.1 + 0.198 * 4 = 1.892.
                    int line = txt_tooltip.GetTextBlockLineCounts();
                    Vector2 v2 = board_tooltip.size;
                    if (line > 0)
                    {
                        v2.y = 1.1f + 0.198f * (line - 1);
                    }
                    else
                    {
                        v2.y = 1.1f;
                    }

                    board_tooltip.SetSize(v2);

                    // The arrow is moved under the chosen slot's transform at pos_arrow, so it
                    // follows that slot.
                    ms_selected_slot.parent = rune_equip_slots[selected_real_slot - 1].transform;
                    ms_selected_slot.localPosition = pos_arrow;
                    ms_selected_slot.gameObject.SetActive(true);

                    root_tooltip.gameObject.SetActive(true);
                }
                else
                {
                    ms_selected_slot.gameObject.SetActive(false);
                    root_tooltip.gameObject.SetActive(false);
                }
            }

            /// <summary>
            /// Changes the chosen slot after a tap on a rune equip slot. The 1-based index is found
            /// by counting through rune_equip_slots. Tapping the current slot or a locked slot does
            /// nothing; otherwise the marker moves, the tooltip updates and the guardian list
            /// refreshes.
            /// </summary>
            public void Select(UI_Equip_Guardian_Skill select)
            {
                short slot_index = 1;
                foreach (UI_Equip_Guardian_Skill rune_slot in rune_equip_slots)
                {
                    if (select == rune_slot)
                    {
                        break;
                    }

                    ++slot_index;
                }

                // 같은 스킬을 선택했으면 그냥 리턴
                if (slot_index == selected_real_slot ||
                    target_guardian.IsLockEquipItemSlot(slot_index) == true)
                {
                    return;
                }

                // All markers are turned off before the new one is turned on, so only one is
                // shown.
                foreach (MeshSprite rune_select in equip_select)
                {
                    rune_select.gameObject.SetActive(false);
                }

                // 원하는 슬롯 활성
                selected_real_slot = slot_index;
                equip_select[selected_real_slot - 1].gameObject.SetActive(true);

                SetupTooltip(selected_real_slot);

                UI_GuardianBox.instance.guardian.RefreshGuardian();
            }

            /// <summary>
            /// Switches to the material step, so the next list tap is handed to EquipRuneCheckAdd.
            /// </summary>
            public void SetReadyMaterial()
            {
                step = UI_GuardianEnchant.EnchantStep.ReadyMaterial;
            }

            /// <summary>
            /// Picks the confirmation popup for equipping a rune into the chosen slot. An occupied
            /// slot gets the overlap warning, a rune whose main option the guardian can't use gets
            /// that warning, and otherwise the plain confirmation appears. All three receive the
            /// rune and slot.
            /// </summary>
            public void EquipRuneCheckAdd(GameItem rune)
            {
                // The step goes back first, so a second tap while the popup is open is treated as
                // a target tap.
                step = UI_GuardianEnchant.EnchantStep.ReadyTarget;

                short slot_index = (short)selected_real_slot;

                //선택 슬롯에 이미 룬이 있으면 경고 팝업
                if (target_guardian.GetEquipedItem(slot_index) != null)
                {
                    UI_Popup.Spawn_RuneOverlapEquipWarning(rune, slot_index);
                }
                else if (target_guardian.IsUnavailableMainOption(rune) == true)
                {
                    UI_Popup.Spawn_RuneEquipNotAvailableOptionWarniing(rune, slot_index);
                }
                else
                {
                    //없으면 바로~
                    UI_Popup.Spawn_RuneEquipWarning(rune, slot_index);
                }
            }

            /// <summary>
            /// Starts the equip request through the singleton for the stored guardian.
            /// </summary>
            public void EquipRuneAddApply(GameItem rune, short slot_index)
            {
                UI_GuardianBox.instance.TryRuneEquip(target_guardian, rune, slot_index);
            }

            /// <summary>
            /// An available_class of 0 lets any guardian type use the rune; any other value must
            /// equal the guardian's type, or the rune is blocked.
            /// </summary>
            public bool IsBlockEquipByType(GameItem rune)
            {
                if(rune.GetRefItem().available_class == 0 ||
                    rune.GetRefItem().available_class == target_guardian.GetGuardianType())
                {
                    return false;
                }

                return true;
            }

            /// <summary>
            /// Blocks a rune whose sub type is already equipped in another visible slot. The chosen
            /// slot is skipped, so replacing a rune with one of the same sub type in that slot is
            /// allowed. For example, if slot 1 holds sub type 2 and slot 2 is chosen, a sub type 2
            /// rune is blocked.
            /// </summary>
            public bool IsBlockEquipByShape(GameItem rune)
            {
                for (int i = 0; i < rune_equip_slots.Length; ++i)
                {
                    if(i == selected_real_slot-1)
                    {
                        continue;
                    }

                    // Setup hides every slot from GetMaxEquipSlot onward, so the first hidden slot
                    // ends the scan.
                    if(rune_equip_slots[i].gameObject.activeSelf == false)
                    {
                        break;
                    }

                    if(rune_equip_slots[i].GetEquipedItem() == null)
                    {
                        continue;
                    }

                    if(rune_equip_slots[i].GetEquipedItem().GetRefItem().sub_type == rune.GetRefItem().sub_type)
                    {
                        return true;
                    }
                    
                }

                return false;
            }
        }
        #endregion guardian_rune_equip

        /// <summary>
        /// Modes stored in cur_show_type. SetShowType sets the UI for each one, and
        /// OnSelectedGuardianSlot uses it to decide what a list tap does.
        /// </summary>
        public enum ShowType
        {
            Menu,
            Enchant,
            Fusion,
            Summon,
            GrowUp,
            Transcendence,
            LevelExceed,
            RuneMenu,
            RuneSocket,
            RuneEquip,
            RuneEnchant,
        }
    }
}
