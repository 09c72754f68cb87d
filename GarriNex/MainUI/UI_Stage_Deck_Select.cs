/*
 * Runs the pre-battle deck selection popup: it shows the stage title, enemy lineup, reward preview
 * and entrance constraints, lets the player fill skill, guardian and friend-guardian slots, and
 * saves the chosen deck to the server before a battle starts. A single instance is built on demand
 * from a Resources prefab. Each Show overload and ShowPvpBattle stores the map, mode and event,
 * then runs Init and SetupTitleInfo and after them SetupEnemyInfo, SetupMyDeckInfo and
 * SetupUIState, which read those stored fields. Tapping a deck slot goes through OnSelectMyDeck to
 * SetSelState, which opens one pick list, and picks come back through SelectDeckitem, which checks
 * guardian cost and re-evaluates the enter button against enter_conditions. OnBtnEnter validates
 * the deck and runs the _try_to_enter coroutine, which saves the deck, loads friend data, hides
 * the popup and starts the battle.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GarriNex.SandBox;
using static GarriNex.SandBox.Friends;
using TelteLor;
using TelteLor.UI;
using GarriNex.Popup;

namespace GarriNex.MainUI
{

    public class UI_Stage_Deck_Select : PopupPanel
    {
        /// <summary>
        /// Result codes for CheckForEnter. OnBtnEnter turns each non-zero code into a popup: the
        /// warning codes open a battle-enter warning and the error codes (11 and up) open a common
        /// alert. CheckForEnter itself returns only enter_ok, enter_error_skill_not_exist or
        /// enter_error_leader_not_exist.
        /// </summary>
        private const int enter_ok = 0;
        private const int enter_warning_skill = 1;
        private const int enter_warning_guardian = 2;
        private const int enter_error_skill_not_exist = 11;
        private const int enter_error_leader_not_exist = 12;

        [System.Serializable]
        public class StateButton
        {
            public ButtonControl btn;
            public TelteLor.UI.TextLabel txt;
            public FrameBoard board;

            public bool btn_enable
            {
                get { return btn.btn_enable; }
                set
                {
                    // Returning early when the state is unchanged skips the Shader.Find lookup and
                    // the shader swap on repeated assignments.
                    if (btn.btn_enable == value)
                        return;
                    btn.btn_enable = value;
                    if (value)
                        board.SetShader(Shader.Find("DSCommon/UI/Basic"));
                    else
                        board.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
                }
            }

            public string text
            {
                set { txt.SetText(value); }
            }

            /// <summary>
            /// The callback is bound by method name on the target GameObject, so renaming the
            /// receiving method breaks the binding without a compile error.
            /// </summary>
            public void SetCallback(GameObject obj, string methord)
            {
                btn.SetCallback(obj, methord);
            }
        }

        [System.Serializable]
        public class RewardInfo
        {
            /// <summary>
            /// Indices into reward_pos; the chosen entry becomes the local position of
            /// root_reward_slot, so reward_pos needs at least as many entries as the highest index
            /// used.
            /// </summary>
            const int pos_index_item_only = 0;
            const int pos_index_guardian_only = 1;
            const int pos_index_guardian_n_item = 2;

            public Transform root;
            public Transform root_reward_slot;
            public Vector3[] reward_pos;
            public UI_ItemSlot reward;
            public MeshSprite icon_get_reward;
            public TelteLor.UI.TextLabel txyt_goods_amount;
            public UI_Guardian_Item reward2;
            public MeshSprite icon_get_reward2;
            public TelteLor.UI.TextLabel txt_reward_type;
            /// <summary>
            /// Currency icons for training-room rewards, read by the switch in SetMapInfo: index 0
            /// for Energy, 1 for Rp and 2 for PCExp.
            /// </summary>
            public Texture[] tx_reward_goods;

            public Transform root_desc;
            public UI_ItemGrid_Desc_Base[] descs;

            /// <summary>
            /// Both fields hold state between a touch-down and the next touch-up: the slot that was
            /// pressed and the description panel opened for it.
            /// </summary>
            UI_ItemSlot down_item = null;
            UI_ItemGrid_Desc_Base cur_desc = null;

            public void SetMapInfo(RefMap.RefMap_Record map_info, FieldBattleMode battle_mode, EventInfo event_info)
            {
                icon_get_reward.gameObject.SetActive(false);
                icon_get_reward2.gameObject.SetActive(false);

                reward.gameObject.SetActive(false);
                reward2.gameObject.SetActive(false);
                // The item frame is turned back on by default, because the currency branches below
                // switch it off and that state would otherwise carry over to the next opening.
                reward.board.gameObject.SetActive(true);

                txyt_goods_amount.gameObject.SetActive(false);
                txt_reward_type.gameObject.SetActive(false);

                reward.MakeEmpty();
                reward2.Init();

                // Challenge and PVP show no reward and stop here after the reset. For PVP this
                // also matters because ref_map is null in that mode, and the lines below read
                // map_info.
                if (battle_mode == FieldBattleMode.Challenge || battle_mode == FieldBattleMode.PVP)
                    return;

                // The drop list is read up front, but only the final fallback branch uses it.
                RefItems.RefItems_Record[] items = map_info._GetDropItems();
                PlayerCharacter pc_data = UI_Stage_Deck_Select.GetPCData();

                if (event_info != null && event_info.event_week_dungeon != null)
                {
                    GameItem reward_item = new GameItem();
                    reward_item.Parse(event_info.event_week_dungeon.drop_item_ref_id1, 1);
                    reward_item.ConfirmedItem = true;

                    reward.board.gameObject.SetActive(true);
                    reward.Setup(reward_item);
                    reward.gameObject.SetActive(true);
                }
                else if (map_info.map_type == (int)FieldData.MapType.TrainingRoom)
                {
                    // The training-room reward is looked up by the map's ref_id with a second
                    // argument of 1.
                    RefTrainReward.RefTrainReward_Record train_reward = RefTrainReward.GetInstance().GetTrainRewardData(map_info.ref_id, 1);


                    reward.gameObject.SetActive(true);
                    // If there is no training reward row, the slot stays active but empty and
                    // root_reward_slot keeps its previous position.
                    if (train_reward != null)
                    {
                        reward.MakeEmpty();
                        reward.icon.gameObject.SetActive(true);
                        // Rp, Energy and PCExp hide the item frame and show a currency texture and
                        // the amount formatted with N0, so 12345 shows as "12,345" where the
                        // culture uses comma grouping. Item rewards instead build a real item from
                        // reward_param1 (reference id) and reward_param2 (count).
                        switch (train_reward.reward_type)
                        {
                            case RefTrainReward.ResultType.Rp:
                            {
                                reward.board.gameObject.SetActive(false);
                                reward.icon.SetTexture(tx_reward_goods[1]);
                                txyt_goods_amount.gameObject.SetActive(true);
                                txyt_goods_amount.SetText(train_reward.reward_param1.ToString("N0"));
                                txt_reward_type.gameObject.SetActive(true);
                                txt_reward_type.SetText(TelteLor.UI.MultiLangTable.GetString("STAGE_CONFIRMATION_REWARD"));
                            }
                                break;
                            case RefTrainReward.ResultType.Energy:
                            {
                                reward.board.gameObject.SetActive(false);
                                reward.icon.SetTexture(tx_reward_goods[0]);
                                txyt_goods_amount.gameObject.SetActive(true);
                                txyt_goods_amount.SetText(train_reward.reward_param1.ToString("N0"));
                                txt_reward_type.gameObject.SetActive(true);
                                txt_reward_type.SetText(TelteLor.UI.MultiLangTable.GetString("STAGE_CONFIRMATION_REWARD"));
                            }
                                break;
                            case RefTrainReward.ResultType.Item:
                            {
                                GameItem reward_item = new GameItem();
                                reward_item.Parse((int)train_reward.reward_param1, (int)train_reward.reward_param2);
                                reward_item.ConfirmedItem = true;

                                reward.board.gameObject.SetActive(true);
                                reward.Setup(reward_item);
                                
                                txt_reward_type.gameObject.SetActive(true);
                                txt_reward_type.SetText(TelteLor.UI.MultiLangTable.GetString("STAGE_CONFIRMATION_REWARD"));
                            }
                                break;
                            case RefTrainReward.ResultType.PCExp:
                            {
                                reward.board.gameObject.SetActive(false);
                                reward.icon.SetTexture(tx_reward_goods[2]);
                                txyt_goods_amount.gameObject.SetActive(true);
                                txyt_goods_amount.SetText(train_reward.reward_param1.ToString("N0"));
                                txt_reward_type.gameObject.SetActive(true);
                                txt_reward_type.SetText(TelteLor.UI.MultiLangTable.GetString("STAGE_CONFIRMATION_REWARD"));
                            }
                                break;
                        }
                        // Every training reward that was found uses the item-only slot position.
                        root_reward_slot.localPosition = reward_pos[pos_index_item_only];
                    }

                }
                else if (map_info.map_type == (int)FieldData.MapType.ConditionalMap)
                {
                    // This branch reads event_info.event_ref_id, so a conditional map needs a
                    // non-null event_info when the popup is opened.
                    List<RefEventScheduledCondition.RefEventScheduledCondition_Record> cond_infos =
                        RefEventScheduledCondition.GetInstance().GetCondition(event_info.event_ref_id);

                    RefConditionReward.RefConditionReward_Record cond_reward = RefConditionReward.GetConditionReward(map_info.ref_id);

                    if (cond_reward != null)
                    {
                        // The position index follows what is shown: a guardian alone gives
                        // pos_index_guardian_only, an item alone gives pos_index_item_only, and
                        // guardian plus item stays on pos_index_guardian_only. For example,
                        // guardian_ref_id 5 with reward_item 7 ends at index 1.
                        int pos_index = 0;
                        if (cond_reward.guardian_ref_id != 0)
                        {
                            reward2.gameObject.SetActive(true);

                            Guardian guardian = new Guardian();
                            // Builds a temporary guardian from guardian_ref_id only to draw it in
                            // the second reward slot.
                            guardian.MakeForTemp(cond_reward.guardian_ref_id, 1, 20, 0);
                            reward2.Setup(guardian);

                            // The "already obtained" mark is shown once this map has been cleared.
                            if (GarriNexSandBox.instance.GetGameUserInfo().GetFieldBattleClearedInfo().IsCleared(map_info.ref_id))
                            {
                                icon_get_reward2.gameObject.SetActive(true);
                            }
                            else
                            {
                                icon_get_reward2.gameObject.SetActive(false);
                            }

                            pos_index = pos_index_guardian_only;
                        }
                        if (cond_reward.reward_item != 0)
                        {
                            if (cond_reward.guardian_ref_id == 0)
                            {
                                reward.gameObject.SetActive(true);
                                pos_index = pos_index_item_only;
                            }
                            else
                            {
                                pos_index = pos_index_guardian_only;
                            }

                            // The item slot is emptied and refilled here even when a guardian is
                            // also shown.
                            reward.MakeEmpty();
                            reward.board.gameObject.SetActive(true);

                            GameItem item = new GameItem();
                            item.Parse(cond_reward.reward_item, 1);
                            item.ConfirmedItem = true;

                            reward.board.gameObject.SetActive(true);
                            reward.Setup(item);

                            if (GarriNexSandBox.instance.GetGameUserInfo().GetFieldBattleClearedInfo().IsCleared(map_info.ref_id))
                            {
                                icon_get_reward.gameObject.SetActive(true);
                            }
                            else
                            {
                                icon_get_reward.gameObject.SetActive(false);
                            }
                        }
                        txt_reward_type.gameObject.SetActive(true);
                        txt_reward_type.SetText(TelteLor.UI.MultiLangTable.GetString("STAGE_CONFIRMATION_REWARD"));

                        // When the condition reward holds neither a guardian nor an item, the slot
                        // keeps its old position and the reward label that was just turned on is
                        // hidden again.
                        if(cond_reward.guardian_ref_id != 0 || cond_reward.reward_item != 0)
                            root_reward_slot.localPosition = reward_pos[pos_index];
                        else
                            txt_reward_type.gameObject.SetActive(false);
                    }
                    else
                    {
                        // With no condition-reward row, the guardian slot and the label are
                        // hidden.
                        reward2.gameObject.SetActive(false);
                        reward2.gameObject.SetActive(false);
                        txt_reward_type.gameObject.SetActive(false);
                    }
                }
                else
                {
                    // Scans the drop list in order. The first item that is not equipment is shown
                    // at once and ends the scan. Equipment counts only if the player can equip it
                    // and its record quality is 6, and that also ends the scan. All other
                    // equipment is skipped. For example, [equippable equipment of quality 3,
                    // potion] shows the potion, while [equippable equipment of quality 6, potion]
                    // shows the equipment.
                    if (items != null && items.Length > 0)
                    {
                        int target_ref_id = 0;
                        GameItem targetItem = null;
                        foreach (RefItems.RefItems_Record reward_item in items)
                        {
                            GameItem item = new GameItem();
                            item.Parse(reward_item.ref_id, 1);
                            item.ConfirmedItem = true;

                            // This reads as: not equipment, or equipment that the current
                            // character can equip.
                            if (item.GetDescType() != (int)MainUI.UI_Base.ITEM_TYPE.EQUIP
                                || item.GetDescType() == (int)MainUI.UI_Base.ITEM_TYPE.EQUIP && pc_data.CanEquip(item))
                            {
                                if (item.GetDescType() == (int)MainUI.UI_Base.ITEM_TYPE.EQUIP)
                                {
                                    if (reward_item.quality == 6)
                                    {
                                        target_ref_id = reward_item.ref_id;
                                        targetItem = item;
                                        break;
                                    }
                                }
                                else
                                {
                                    reward.Setup(item);
                                    reward.gameObject.SetActive(true);
                                    break;
                                }
                            }
                        }
                        // The reward label is turned on only in the equipment and skill paths. A
                        // non-equipment pick shows the slot without the label, because the label
                        // was hidden during the reset.
                        if (target_ref_id > 0)
                        {
                            reward.Setup(targetItem);
                            reward.gameObject.SetActive(true);
                            txt_reward_type.gameObject.SetActive(true);
                        }
                    }
                    else if (map_info.top_item_type == (int)RefItems.ItemType.Skill)
                    {
                        GameItem item = new GameItem();
                        item.Parse(69, 1);
                        item.ConfirmedItem = true;
                        reward.Setup(item);
                        reward.gameObject.SetActive(true);
                        txt_reward_type.gameObject.SetActive(true);
                    }
                    else
                    {
                        reward.gameObject.SetActive(false);
                        txt_reward_type.gameObject.SetActive(false);
                    }

                    // The label text is set even when the label is hidden: it reads as the
                    // confirmation reward before the first clear and as the best reward after it.
                    if (!GarriNexSandBox.instance.GetGameUserInfo().GetFieldBattleClearedInfo().IsCleared(map_info.ref_id))
                    {
                        txt_reward_type.SetText(TelteLor.UI.MultiLangTable.GetString("STAGE_CONFIRMATION_REWARD"));
                    }
                    else
                    {
                        txt_reward_type.SetText(TelteLor.UI.MultiLangTable.GetString("STAGE_BEST_REWARD"));
                    }
                }
            }

            /// <summary>
            /// A hit on either reward collider yields the item slot, and only while that slot holds
            /// a game_item. Every other hit yields null.
            /// </summary>
            UI_ItemSlot findSlot(Collider col)
            {
                if (reward.col == col || reward2.col == col)
                {
                    if (reward.game_item != null)
                        return reward;
                }
                return null;
            }

            /// <summary>
            /// On touch-down over a reward slot, this places and opens the description panel that
            /// matches the item's desc type. Any later touch-up closes it, wherever the finger is
            /// released.
            /// </summary>
            public void Process_Input()
            {
                TouchData touch_d = InputModule.SingleTouchDown();
                if (touch_d != null)
                {
                    Collider col = InputModule.HitCollider(touch_d.pos);
                    if (col != null)
                    {
                        down_item = findSlot(col);
                        if (down_item != null)
                        {
                            // The description is anchored to the guardian slot when the matched
                            // slot object is inactive, and to the item slot otherwise.
                            if (down_item.gameObject.activeSelf == false)
                            {
                                root_desc.localPosition = reward2.transform.localPosition;
                            }
                            else
                            {
                                root_desc.localPosition = reward.transform.localPosition;
                            }

                            // descs is indexed directly by GetDescType, so it needs an entry for
                            // every desc type value an item can return.
                            cur_desc = descs[down_item.game_item.GetDescType()];

                            cur_desc.Setup(down_item);
                            cur_desc.gameObject.SetActive(true);
                        }
                    }
                }


                // A release anywhere on the screen closes the open description, which is why it is
                // not tied to a collider.
                touch_d = InputModule.SingleTouchUp();
                if (touch_d != null)
                {
                    if (cur_desc != null)
                    {
                        cur_desc.gameObject.SetActive(false);
                        cur_desc = null;
                    }
                }
            }
        }



        /// <summary>
        /// Pairs a battle group id with its monster level. Arrays of these go to
        /// field_monster_deck.MakeItem to build the enemy lineup.
        /// </summary>
        public class DeckGroupInfo
        {
            public int group_id;
            public int level;

            public DeckGroupInfo(int id, int lv)
            {
                this.group_id = id;
                this.level = lv;
            }
        }




        public TelteLor.UI.TextLabel txt_Season;
        public TelteLor.UI.TextLabel txt_floor;
        public TelteLor.UI.TextLabel txt_stage;

        public MeshSprite[] icon_trophys;
        /// <summary>
        /// Mode of the battle being prepared. It is set by every show entry point and read by
        /// setup, validation and entry code.
        /// </summary>
        public FieldBattleMode battle_mode;

        public UI_Stage_FieldMonsterDeck field_monster_deck;

        public UI_Stage_PlayerDeck pvp_enemy_deck;

        public MeshSprite icon_leader;

        public UI_Stage_PlayerDeck my_deck;

        public Texture tx_default_guardian_board;
        public Texture tx_default_skill_board;

        /// <summary>
        /// Which pick list is open. None is used only to refresh the lists without a selection mode
        /// (see SetupUIState).
        /// </summary>
        public enum DeckSelectState
        {
            Common,
            Select_Guardian,
            Select_Skill,
            Select_FriendGuardian,
            None,
        }

        public TelteLor.UI.TextLabel txt_stage_condition;

        /// <summary>
        /// Current pick mode. It is changed through SetSelState, except that SetupMyDeckInfo resets
        /// it directly to Common.
        /// </summary>
        private DeckSelectState _state;

        Transform cur_sel_view;
        public UI_SelectDeck_Board skill_list;
        public UI_SelectDeck_Board guardian_list;
        public UI_SelectDeck_Board_FriendGuardian friend_list;
        public RewardInfo reward_info;

        public StateButton btn_enter;
        public Transform root_energy_info;
        public Texture[] tx_enegy_type_icon;
        public TelteLor.UI.TextLabel txt_energy_count;
        public MeshSprite ms_energy_type;
        public StateButton btn_cancel;


        public ButtonControl btn_auto;
        public ButtonControl btn_speedup;
        /// <summary>
        /// Toggle values that are always 0 or 1. They index tx_btn_auto and tx_btn_speedup and are
        /// stored in PlayerPrefs.
        /// </summary>
        int auto = 0;
        int speedup = 1;

        /// <summary>
        /// Set only by the close button and reset by Init. Hide uses it to send a dead character
        /// back to town.
        /// </summary>
        bool go_town = false;

        public MeshSprite board_auto;
        public MeshSprite board_speedup;
        public Texture[] tx_btn_auto;
        public Texture[] tx_btn_speedup;

        public static UI_Stage_Deck_Select _instance = null;

        /// <summary>
        /// The map being prepared. It is null for PVP, which SetMapInfo, SetupUIState and the
        /// deck-set choice in _try_to_enter all allow for.
        /// </summary>
        RefMap.RefMap_Record ref_map = null;
        EventInfo event_stage;

        public UI_Equip_GuardianDesc guardian_desc;
        public UI_Equip_SkillDesc skill_desc;

        /// <summary>
        /// Returns the character data from the main menu controller when it exists, otherwise from
        /// the field controller's main character, and null when neither controller is present.
        /// </summary>
        public static PlayerCharacter GetPCData()
        {
            if (MainControl.instance != null)
                return MainControl.instance.GetCharModel().char_data;
            else if (Field.FieldControl.instance != null)
            {
                return Field.FieldControl.instance.GetMainPC().char_data;
            }
            return null;
        }

        public static UI_Stage_Deck_Select instance
        {
            get
            {
                if (_instance == null)
                {
                    GameObject obj = (GameObject)GameObject.Instantiate(Resources.Load("ui/UI_Stage_Deck_Select", typeof(GameObject)));
                    obj.name = "UI_Stage_Deck_Select";

                    // If the prefab has no UI_Stage_Deck_Select component, _instance stays null
                    // and the next access instantiates the prefab again.
                    _instance = obj.GetComponent<UI_Stage_Deck_Select>();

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

        public DeckSelectState select_state { get { return _state; } }


        void SetSelState(DeckSelectState state)
        {
            if (_state == state)
                return;

            _state = state;

            if (state == DeckSelectState.Common)
            {
                friend_list.gameObject.SetActive(false);
                skill_list.gameObject.SetActive(false);
                guardian_list.gameObject.SetActive(false);
            }
            else if (state == DeckSelectState.Select_FriendGuardian)
            {
                friend_list.gameObject.SetActive(true);
                skill_list.gameObject.SetActive(false);
                guardian_list.gameObject.SetActive(false);
                // The friend list is refreshed and told which friend guardian already occupies the
                // friend slot.
                friend_list.Refrsh();
                friend_list.RefreshDeckRegisterState(my_deck.friend_guardian);
            }
            else if (state == DeckSelectState.Select_Guardian)
            {
                friend_list.gameObject.SetActive(false);
                skill_list.gameObject.SetActive(false);
                guardian_list.gameObject.SetActive(true);
                guardian_list.Refrsh(state, my_deck.decks);
                guardian_list.RefreshDeckRegisterState(my_deck.selected, my_deck.decks);
            }
            else if (state == DeckSelectState.Select_Skill)
            {
                friend_list.gameObject.SetActive(false);
                skill_list.gameObject.SetActive(true);
                guardian_list.gameObject.SetActive(false);
                skill_list.Refrsh(state, my_deck.decks);
                skill_list.RefreshDeckRegisterState(my_deck.selected, my_deck.decks);
            }
            _state = state;
        }

        public RefMap.RefMap_Record GetMap()
        {
            return ref_map;
        }

        void InitSingleton()
        {
            gameObject.SetActive(false);

            btn_enter.SetCallback(this.gameObject, "OnBtnEnter");
            btn_cancel.SetCallback(this.gameObject, "OnBtnClose");

            my_deck.SetCallback(this.gameObject, "OnSelectMyDeck");


            btn_auto.SetCallback(this.gameObject, "OnBtnAutoPlay");
            btn_speedup.SetCallback(this.gameObject, "OnBtnSpeedupPlay");

            guardian_desc.gameObject.SetActive(false);
            skill_desc.gameObject.SetActive(false);
        }

        void OnFadeEnd(bool is_fade_out)
        {
            if (is_fade_out)
            {
                gameObject.SetActive(false);
            }
            
        }

        void SetupTitleInfo(RefMap.RefMap_Record map, EventInfo evntinfo, FieldBattleMode mode)
        {
            RefMap.RefMap_Floor floor = null;

            switch (mode)
            {
                case FieldBattleMode.Normal:
                {
                    txt_Season.gameObject.SetActive(true);
                    txt_Season.SetText(RefGameText.GetName(map.season_id));
                    // The floor label shows the name of the floor's first map, looked up by season
                    // and floor.
                    floor = RefMap.GetInstance().GetFloor(map.season_id, map.floor);
                    txt_floor.SetText(RefGameText.GetName(floor.GetFirstMap().ref_id));
                    txt_stage.SetText(TelteLor.UI.MultiLangTable.GetString("DECK_SELECT_TITLE_STAGE", new object[] { map.stage.ToString() }));

                    UserDataAnalyzer.GetInstance().LogEvent(GarriNexSandBox.instance.GetGameUserInfo(), EventDescBuilder_Common.Field());
                }
                break;

                case FieldBattleMode.Event:
                {
                    // An Event without event info returns at once and leaves the labels as the
                    // previous opening set them, with no analytics event.
                    if (evntinfo == null)
                        return;

                    txt_Season.gameObject.SetActive(true);
                    txt_Season.SetText(TelteLor.UI.MultiLangTable.GetString("DECK_SELECT_TITLE_EVENT"));

                    if (evntinfo == null)
                    {
                        RefMap.RefMap_Season season = RefMap.GetInstance()._infinite_season;
                        floor = season.GetFloor(map.floor);
                        txt_floor.SetText(RefGameText.GetName(floor.GetFirstMap().ref_id));
                        txt_stage.SetText(TelteLor.UI.MultiLangTable.GetString("DECK_SELECT_TITLE_STAGE", new object[] { map.stage.ToString() }));
                    }
                    else if (evntinfo.event_week_dungeon != null)
                    {
                        txt_floor.SetText(TelteLor.UI.MultiLangTable.GetString("DUNGEON_DAY_OF_WEEK"));
                        RefMap.RefMap_Record week_dung_map = RefMap.GetInstance().GetMap(evntinfo.event_week_dungeon.map_ref_id);
                        txt_stage.SetText(RefGameText.GetName(week_dung_map.monster_ref_id));
                    }
                    else
                    {
                        txt_floor.SetText(RefGameText.GetName(evntinfo.event_ref_id));
                        txt_stage.SetText(TelteLor.UI.MultiLangTable.GetString("DECK_SELECT_TITLE_STAGE", new object[] { map.stage.ToString() }));
                    }

                    UserDataAnalyzer.GetInstance().LogEvent(GarriNexSandBox.instance.GetGameUserInfo(), EventDescBuilder_Common.Special());
                }
                break;

                case FieldBattleMode.PVP:
                {
                    txt_Season.gameObject.SetActive(false);

                    txt_floor.SetText(TelteLor.UI.MultiLangTable.GetString("DECK_SELECT_TITLE_PVP"));
                    txt_stage.SetText(string.Empty);

                    UserDataAnalyzer.GetInstance().LogEvent(GarriNexSandBox.instance.GetGameUserInfo(), EventDescBuilder_Common.Pvp());
                }
                break;

                case FieldBattleMode.Raid:
                {
                    txt_Season.gameObject.SetActive(true);
                    txt_Season.SetText(RefGameText.GetName(map.season_id));
                    txt_floor.SetText(TelteLor.UI.MultiLangTable.GetString("DECK_SELECT_TITLE_RAID"));
                    txt_stage.SetText(RefGameText.GetName(map.monster_ref_id));
                }
                break;

                case FieldBattleMode.Challenge:
                {
                    txt_Season.gameObject.SetActive(false);

                    txt_floor.SetText(TelteLor.UI.MultiLangTable.GetString("CHALLENGE_TITLE"));
                    txt_stage.SetText(string.Empty);

                    UserDataAnalyzer.GetInstance().LogEvent(GarriNexSandBox.instance.GetGameUserInfo(), EventDescBuilder_Common.Challenge());
                }
                break;
            }
        }

        void Init()
        {
            TelteLor.InputModule.LayerUp();
            BaseControl.SetInputLayer(this.transform, TelteLor.InputModule.layer);

            foreach (MeshSprite spr in icon_trophys)
            {
                spr.gameObject.SetActive(false);
            }


            skill_list.input_layer = TelteLor.InputModule.layer;
            guardian_list.input_layer = TelteLor.InputModule.layer;
            friend_list.input_layer = TelteLor.InputModule.layer;

            field_monster_deck.input_layer = TelteLor.InputModule.layer;
            pvp_enemy_deck.input_layer = TelteLor.InputModule.layer;

            my_deck.input_layer = TelteLor.InputModule.layer;

            my_deck.friend_guardian.txt_name.SetText(TelteLor.UI.MultiLangTable.GetString("BATTLE_UI_INFO_FRIEND"));

            // A friend picked during the previous opening is forgotten.
            selected_friend_pc_data = null;

            // Restores the saved toggles. The stored values index the texture arrays, and the
            // toggle handlers only ever write 0 or 1.
            auto = PlayerPrefs.GetInt("battle_auto", 0);
            board_auto.SetTexture(tx_btn_auto[auto]);

            speedup = PlayerPrefs.GetInt("battle_spped_2x", 0);
            board_speedup.SetTexture(tx_btn_speedup[speedup]);

            txt_stage_condition.gameObject.SetActive(false);
            go_town = false;
        }

        public void Show(RefMap.RefMap_Record map, EventInfo eventinfo, FieldBattleMode mode)
        {
            if (this.gameObject.activeSelf)
                return;

            Init();
            SetupTitleInfo(map, eventinfo, mode);

            this.event_stage = eventinfo;
            this.ref_map = map;
            this.battle_mode = mode;

            this.gameObject.SetActive(true);
            this.FadeIn();

            SetupEnemyInfo();
            SetupMyDeckInfo();
            SetupUIState();

        }

        public void ShowPvpBattle(FieldBattleMode mode, string account_id, string account_type)
        {
            if (this.gameObject.activeSelf)
                return;

            this.pvp_account_id = account_id;
            this.pvp_account_type = account_type;

            Init();
            if (mode != FieldBattleMode.Event)
            {
                this.event_stage = null;
            }

            SetupTitleInfo(null, null, mode);

            this.ref_map = null;
            this.battle_mode = FieldBattleMode.PVP;

            this.gameObject.SetActive(true);
            this.FadeIn();

            SetupEnemyInfo();
            SetupMyDeckInfo();
            SetupUIState();

        }
        public void Show(RefMap.RefMap_Record map, FieldBattleMode mode)
        {
            if (this.gameObject.activeSelf)
                return;

            Init();
            if (mode != FieldBattleMode.Event)
            {
                this.event_stage = null;
            }
            
            SetupTitleInfo(map, null, mode);

            this.ref_map = map;
            this.battle_mode = mode;

            this.gameObject.SetActive(true);
            this.FadeIn();

            SetupEnemyInfo();
            SetupMyDeckInfo();
            SetupUIState();
        }

        public void Show(EventInfo eventinfo, FieldBattleMode mode)
        {
            if (this.gameObject.activeSelf)
                return;

            this.gameObject.SetActive(true);
            this.FadeIn();

            Init();

            this.event_stage = eventinfo;
           
            if (this.event_stage.event_week_dungeon != null)
            {
                this.ref_map = RefMap.GetInstance().GetMap(this.event_stage.event_week_dungeon.map_ref_id);
            }

            this.battle_mode = mode;

            SetupTitleInfo(ref_map, eventinfo, mode);

            SetupEnemyInfo();
            SetupMyDeckInfo();
            SetupUIState();
        }

        public void Hide()
        {
            my_deck.CheckIn();
            skill_list.RemoveAllItems();
            guardian_list.RemoveAllItems();
            TelteLor.InputModule.LayerDown();


            if (this.gameObject.activeSelf)
                FadeOut();

            if (Field.FieldControl.instance != null && go_town == true)
            {
                if (Field.FieldControl.instance.GetPC().IsDead())
                {
                    Field.FieldControl.instance.End_EndBattle(Field.FieldControl.EndBattleType.Town);
                }
            }
        }

        void OnBtnAutoPlay(ButtonControl b)
        {
            if (auto == 0)
            {
                auto = 1;
            }
            else 
            {
                auto = 0;
            }
            PlayerPrefs.SetInt("battle_auto", auto);
            board_auto.SetTexture(tx_btn_auto[auto]);
        }

        void OnBtnSpeedupPlay(ButtonControl b)
        {
            if (speedup == 0)
            {
                speedup = 1;
            }
            else
            {
                speedup = 0;
            }
            PlayerPrefs.SetInt("battle_spped_2x", speedup);
            board_speedup.SetTexture(tx_btn_speedup[speedup]);
        }

        int CheckForEnter(List<long> deck)
        {
            SkillActive[] sks = GetPCData().GetSkillActive().GetAvailableSkills(false);

            int count = 0;

            foreach (SkillActive sk in sks)
            {
                if (sk.GetLevel() > 0 && !sk.IsDefaultSkill())
                {
                    count++;
                }
            }

            int deckCount = 0;

            for (int i = 1; i < 3; i++)
            {
                if (deck[i] != 0)
                {
                    deckCount++;
                }
            }


            // For example, in PVP the deck [0, 0, 0, x, 12, ...] returns the skill error. In other
            // modes, empty skill slots pass through to the leader check.
            if (deck[1] == 0 && deck[2] == 0 && battle_mode == FieldBattleMode.PVP)
                return enter_error_skill_not_exist; // 스킬이 전혀 없으면 입장 불가
            // A zero id in slot 4 means no leader guardian, and entry is refused in every mode.
            if (deck[4] == 0)
                return enter_error_leader_not_exist;

            return enter_ok;
        }

        void OnBtnEnter(ButtonControl b)
        {
            if (!RefreshGuardianCost())
            {
                    UI_Popup.Spawn_CommonAlert(TelteLor.UI.MultiLangTable.GetString("GUARDIAN_OVER_COST_MSG"));
                return;
            }

            List<long> des = my_deck.GetCurrentDecks();
            int enter_state = CheckForEnter(des);
            if (enter_state != enter_ok)
            {
                switch (enter_state)
                {
                    case enter_warning_skill:
                        UI_Popup.Spawn_BattleEnterWarning(
                            TelteLor.UI.MultiLangTable.GetString("POPUP_ENTER_MAP_WARNING_SKILL_IS_NOT_YET"));
                        break;
                    case enter_warning_guardian:
                        UI_Popup.Spawn_BattleEnterWarning(
                            TelteLor.UI.MultiLangTable.GetString("POPUP_ENTER_MAP_WANING_GUARDIAN_IS_NOT_YET"));
                        break;
                    case enter_error_skill_not_exist:
                        UI_Popup.Spawn_CommonAlert(TelteLor.UI.MultiLangTable.GetString("POPUP_PVP_NEED_DECK_SETTING"));
                        break;
                    case enter_error_leader_not_exist:
                        UI_Popup.Spawn_CommonAlert(TelteLor.UI.MultiLangTable.GetString("SERR_START_BATTLE_INVALID_LEADER_GUARDIAN"));
                        break;
                }
            }
            else
            {
                StartCoroutine(_try_to_enter());
            }
        }

        public void ForceEnter()
        {
            StartCoroutine(_try_to_enter());
        }

        IEnumerator _try_to_enter()
        {
            // For example, with a cost limit of 30 and a deck cost of 32, the alert opens and
            // nothing is saved.
            if (current_aceptable_guardian_cost < my_deck.GetCurrentGuardianCost())
            {
                UI_Popup.Spawn_CommonAlert(TelteLor.UI.MultiLangTable.GetString("SERR_START_BATTLE_GUARDIAN_COST_EXCEEDED"));
                yield break;
            }

            PlayerCharacter pcdata = GetPCData();

            // The inventory counts as full when the displayed item count reaches InventorySize;
            // 100 items with a size of 100 blocks entry. The check is skipped when there is no
            // character data.
            if (pcdata != null && pcdata.GetInventory().GetDisplayList().Length >= pcdata.InventorySize)
            {
                UI_Popup.Spawn_CommonAlert(TelteLor.UI.MultiLangTable.GetString("SERR_START_BATTLE_NOT_ENOUGH_INVENTORY"));
                yield break;
            }

            // Guardian type and class constraints are applied to deck indices 4 to 6, the three
            // guardian slots. Each guardian's value must appear in that constraint's parameter
            // list.
            if (VersionConfig.IsPatchApplied("stage_constraints"))
            {
                List<int> values = null;

                if (enter_conditions.TryGetValue(RefStageEntranceConstraints.Const.guardian_type, out values))
                {
                    for (int i = 4; i < 7; ++i)
                    {
                        Guardian g = this.my_deck.decks[i].GetGuardian();
                        if (!values.Contains(g.GetGuardianType()))
                        {
                            UI_Popup.Spawn_CommonAlert(TelteLor.UI.MultiLangTable.GetString("SERR_START_BATTLE_GUARDIAN_CONDITION"));
                            yield break;
                        }
                    }
                }

                if (enter_conditions.TryGetValue(RefStageEntranceConstraints.Const.guardian_class, out values))
                {
                    for (int i = 4; i < 7; ++i)
                    {
                        Guardian g = this.my_deck.decks[i].GetGuardian();
                        if (!values.Contains(g.GetGuardianClassType()))
                        {
                            UI_Popup.Spawn_CommonAlert(TelteLor.UI.MultiLangTable.GetString("SERR_START_BATTLE_GUARDIAN_CONDITION"));
                            yield break;
                        }
                    }
                }
            }

            // Input is blocked while the server requests run. Every exit path below this point
            // lowers the layer again.
            TelteLor.InputModule.LayerUp();


            PlayerCharacter pc_data = GetPCData();
            PlayerCharacter friend_pc = selected_friend_pc_data;

            FriendGuardian friend_guardian = null;
            if (my_deck.friend_guardian != null)
            {
                friend_guardian = (FriendGuardian)my_deck.friend_guardian.GetGuardian();
            }

            // Picks the deck set to save into: 3 for Challenge, 4 for PVP, and the map's
            // deck_group_id otherwise. The default case reads ref_map, which is null only in PVP,
            // and PVP has its own case.
            int deckset = 0;

            switch (battle_mode)
            {
                case FieldBattleMode.Challenge:
                    deckset = 3;
                    break;
                case FieldBattleMode.PVP:
                    deckset = 4;
                    break;
                default:
                    deckset = ref_map.deck_group_id;
                    break;
            }


            List<long> current_decks = my_deck.GetCurrentDecks();
            // Skill and guardian slots 1 to 6 are written both to the default selection and to the
            // selection of the chosen deck set.
            for (int i = 1; i < 7; ++i)
            {
                pc_data.GetSkillSelected().SetSelectedId(i, current_decks[i]);
                pc_data.GetSkillSelected().SetSelectedId(deckset, i, current_decks[i]);
            }

            TelteLor.MiniJSON.JsonDic jd = new TelteLor.MiniJSON.JsonDic();
            // A failed save to the mode's deck set is only logged. The save to deck set 1 that
            // follows is the one whose failure aborts entry with an error popup.
            yield return GarriNexSandBox.instance.SavePcSkillSelectedReq(deckset, current_decks, jd);
            if (jd.GetString("result") != "ok")
            {
                Debug.LogError(string.Format("deck save fail deckid:{0}", deckset));
            }
            jd.Clear();
            yield return GarriNexSandBox.instance.SavePcSkillSelectedReq(1, current_decks, jd);
            if (jd.GetString("result") != "ok")
            {
                TelteLor.InputModule.LayerDown();
                UI_Popup.Spawn_CommonSendReqError(jd.GetString("result"));
                yield break;
            }

            my_deck.CheckIn();

            // The friend guardian is used only when both the friend character and the guardian are
            // set. Its equipment and then its active skills are loaded. If either request fails,
            // the friend list is reloaded once and entry is aborted.
            if (friend_pc != null && friend_guardian != null)
            {
                jd.Clear();
                yield return GarriNexSandBox.instance.LoadFriendInfoEquipReq(friend_pc.AccountId, friend_pc.AccountType,
                                                                              friend_pc.PcUid, jd);
                if (jd.GetString("result") != "ok")
                {
                    jd.Clear();
                    yield return GarriNexSandBox.instance.LoadIngameFriendListOnceReq(jd);

                    TelteLor.InputModule.LayerDown();
                    UI_Popup.Spawn_CommonAlert(TelteLor.UI.MultiLangTable.GetString("SERR_INVALID_USER_INFO"));
                    yield break;
                }

                jd.Clear();
                yield return GarriNexSandBox.instance.LoadFriendInfoSkillActiveReq(friend_pc.AccountId, friend_pc.AccountType,
                                                                              friend_pc.PcUid, jd);
                if (jd.GetString("result") != "ok")
                {
                    jd.Clear();
                    yield return GarriNexSandBox.instance.LoadIngameFriendListOnceReq(jd);

                    TelteLor.InputModule.LayerDown();
                    UI_Popup.Spawn_CommonAlert(TelteLor.UI.MultiLangTable.GetString("SERR_INVALID_USER_INFO"));
                    yield break;
                }
            }

            TelteLor.InputModule.LayerDown();

            // Hide runs before the battle starts. go_town was reset by Init and is set only by the
            // close button, so this Hide never sends the character to town.
            Hide();

            jd.Clear();
            // PVP waits on the match start request for the stored opponent account. Every other
            // mode calls TryToEnterMap directly, with the friend character and guardian.
            switch (battle_mode)
            {
                case FieldBattleMode.PVP:
                {
                    yield return GarriNexSandBox.instance.TryToStartPvPBattle(this.pvp_account_id, this.pvp_account_type, jd);

                }
                break;

                default:
                {
                    GarriNexSandBox.instance.TryToEnterMap(battle_mode, ref_map, friend_pc, friend_guardian);
                }
                break;
            }
        }

        void OnBtnClose(ButtonControl b)
        {
            go_town = true;
            Hide();
        }

        void SetupComonBattleSelect(DeckGroupInfo[] battle_select_ids)
        {
            field_monster_deck.MakeItem(battle_select_ids, ref_map.monster_ref_id);
        }



        /// <summary>
        /// Opponent account for a PVP match, stored by ShowPvpBattle and used both to load the
        /// enemy deck and to start the match.
        /// </summary>
        string pvp_account_id;
        string pvp_account_type;


        void SetupPvpDeckSelect()
        {
            if (pvp_account_id != string.Empty && pvp_account_type != string.Empty)
            {
                pvp_enemy_deck.FriendDeckEnable(false);
                pvp_enemy_deck.LoadPvpOpponentFriendPlayerDeck(pvp_account_id, pvp_account_type);
            }
            else
            {
                pvp_enemy_deck.FriendDeckEnable(false);
                pvp_enemy_deck.LoadPvpOpponentPlayerDeck();
            }
        }
        DeckGroupInfo[] GetMapBattleGroupIDs()
        {
            List<DeckGroupInfo> values = new List<DeckGroupInfo>();

            if (ref_map.battle_group1 != 0)
                values.Add(new DeckGroupInfo(ref_map.battle_group1, ref_map.mlv1));
            if (ref_map.battle_group2 != 0)
                values.Add(new DeckGroupInfo(ref_map.battle_group2, ref_map.mlv2));
            if (ref_map.battle_group3 != 0)
                values.Add(new DeckGroupInfo(ref_map.battle_group3, ref_map.mlv3));
            if (ref_map.battle_group4 != 0)
                values.Add(new DeckGroupInfo(ref_map.battle_group4, ref_map.mlv4));
            if (ref_map.battle_group5 != 0)
                values.Add(new DeckGroupInfo(ref_map.battle_group5, ref_map.mlv5));
            if (ref_map.battle_group6 != 0)
                values.Add(new DeckGroupInfo(ref_map.battle_group6, ref_map.mlv6));
            if (ref_map.battle_group7 != 0)
                values.Add(new DeckGroupInfo(ref_map.battle_group7, ref_map.mlv7));
            if (ref_map.battle_group8 != 0)
                values.Add(new DeckGroupInfo(ref_map.battle_group8, ref_map.mlv8));
            if (ref_map.battle_group9 != 0)
                values.Add(new DeckGroupInfo(ref_map.battle_group9, ref_map.mlv9));
            if (ref_map.battle_group10 != 0)
                values.Add(new DeckGroupInfo(ref_map.battle_group10, ref_map.mlv10));

            return values.ToArray();
        }

        DeckGroupInfo[] GetChallengeBattleGroups()
        {
            EventInfo[] evnts = EventManager.GetInstance().GetAvailableEvents(101); 
            EventInfo  evnt = null;

            foreach (EventInfo evnt_try in evnts)
            {
                if (evnt_try.IsAvailable())
                {
                    evnt = evnt_try;
                    break;
                }
            }

            int battle_ref_id = 0;
            if (VersionConfig.IsPatchApplied("new_challenge_mode"))
            {
                RefNewChallengeMode.RefNewChallengeMode_Record refNewChallengeMode_record = RefNewChallengeMode.GetInstance().Get(evnt.event_ref_id);
                battle_ref_id = refNewChallengeMode_record.ref_id;
            }
            else
            {
                RefChallengeModeV1.RefChallengeModeV1_Record record = RefChallengeModeV1.GetInstance().GetChallengeModeInfo(evnt.event_ref_id);
                battle_ref_id = record.ref_id;
            }

            RefChallengeModeV1BattleGroup.RefChallengeModeV1BattleGroup_Record
                battle_record = RefChallengeModeV1BattleGroup.GetInstance().GetChallengeModeBattleGroup(battle_ref_id, 1);

            
            List<DeckGroupInfo> values = new List<DeckGroupInfo>();

            values.Add(new DeckGroupInfo(battle_record.battle_group_id, 1));

            return values.ToArray();
        }


        void SetupEnemyInfo()
        {
            bool isPvpBattle = battle_mode == FieldBattleMode.PVP;

            field_monster_deck.gameObject.SetActive(!isPvpBattle);
            pvp_enemy_deck.gameObject.SetActive(isPvpBattle);

            if(event_stage != null && event_stage.event_week_dungeon != null)
            {
                my_deck.FriendDeckEnable(false);
                SetupComonBattleSelect(GetMapBattleGroupIDs());
            }
            else
            {
                switch (battle_mode)
                {
                    case FieldBattleMode.Event:
                    {
                        my_deck.FriendDeckEnable(false);
                        SetupComonBattleSelect(GetMapBattleGroupIDs());
                    }
                    break;
                    case FieldBattleMode.Normal:
                    {   
                        my_deck.FriendDeckEnable(false);
                        SetupComonBattleSelect(GetMapBattleGroupIDs());
                    }
                    break;
                    case FieldBattleMode.Challenge:
                    {
                        my_deck.FriendDeckEnable(false);
                        SetupComonBattleSelect(GetChallengeBattleGroups());
                    }
                    break;
                    case FieldBattleMode.Raid:
                    {
                        my_deck.FriendDeckEnable(false);
                        SetupComonBattleSelect(GetMapBattleGroupIDs());
                    }
                    break;
                    case FieldBattleMode.PVP:
                    {
                        my_deck.FriendDeckEnable(false);
                        SetupPvpDeckSelect();
                    }
                    break;
                }
            }
        }

        void OnSelectMyDeck()
        {
            UI_SelectDeck_Item sdi = my_deck.selected;
            if (sdi == null)
            {
                SetSelState(DeckSelectState.Common);
            }
            else if (my_deck.IsFriendGuardianSlot())
            {
                SetSelState(DeckSelectState.Select_FriendGuardian);

                if (my_deck.friend_guardian.GetGuardian() == null)
                    selected_friend_pc_data = null;
                friend_list.RefreshDeckRegisterState(my_deck.friend_guardian);
            }
            else if (sdi.contain_lock_type == UI_SelectDeck_Item.ContainType.skill)
            {
                SetSelState(DeckSelectState.Select_Skill);
                skill_list.RefreshDeckRegisterState(my_deck.selected, my_deck.decks);
            }
            else
            {
                SetSelState(DeckSelectState.Select_Guardian);
                guardian_list.RefreshDeckRegisterState(my_deck.selected, my_deck.decks);
                RefreshGuardianCost();
            }
        }

        public bool RefreshGuardianCost()
        {
            int current_cost = my_deck.GetCurrentGuardianCost();
            int current_max_cost = current_aceptable_guardian_cost;

            my_deck.txt_cost.SetText(string.Format("{0} : {1}/{2}", TelteLor.UI.MultiLangTable.GetString("GUARDIAN_COST"), current_cost, current_max_cost));
            if (current_cost > current_max_cost)
            {
                my_deck.txt_cost.SetColor(Color.red);
                return false;
            }
            else
            {
                my_deck.txt_cost.SetColor(Color.white);
            }
            return true;
        }
        int current_aceptable_guardian_cost
        {
            get
            {
                if (VersionConfig.IsPatchApplied("stage_constraints"))
                {
                    List<int> values = null;
                    if (enter_conditions.TryGetValue(RefStageEntranceConstraints.Const.guardian_total_cost_below, out values))
                    {
                        return values[0];
                    }
                }
            
                PlayerCharacter pc = GetPCData();
                string key = pc.Class.ToString() + ":" + pc.Level.ToString();
                RefPcLevel.RefPcLevel_Record pc_level = RefPcLevel.GetInstance()._table_data[key];
            
                return pc_level.guardian_cost;
            }
        }
        public void SelectDeckitem(UI_SelectDeck_Item sdi)
        {
            if (my_deck.selected == null)
                return;

            int cost = 0;
            int current_cost = my_deck.GetCurrentGuardianCost();
            switch (_state)
            {
                case DeckSelectState.Select_FriendGuardian:
                    {
                        my_deck.selected.Setup(sdi.guardian);
                        // The friend character is stored alongside the guardian because
                        // _try_to_enter needs the friend's account to load their equipment and
                        // skills.
                        my_deck.selected.SetFriendPC(sdi.friend_pc);
                        selected_friend_pc_data = sdi.friend_pc;

                        friend_list.RefreshDeckRegisterState(my_deck.selected);
                        
                    }
                    break;
                case DeckSelectState.Select_Guardian:
                    {
                        if (my_deck.selected.guardian != null)
                        {
                            cost = my_deck.selected.guardian.GetCost();
                        }
                        
                        // The new total is the current total minus the replaced guardian's cost
                        // plus the picked one's. For example, current 28, replacing a cost-5
                        // guardian with a cost-8 one and a limit of 30 gives 31, so a confirm
                        // popup opens and the slot is left unchanged.
                        if (current_aceptable_guardian_cost < current_cost + sdi.guardian.GetCost() - cost)
                        {
                            UI_Popup.Spawn_CommonConfirm(
                                TelteLor.UI.MultiLangTable.GetString("GUARDIAN_OVER_COST_MSG"));

                            return;
                        }
                        my_deck.selected.Setup(sdi.guardian);
                        guardian_list.RefreshDeckRegisterState(my_deck.selected, my_deck.decks);
                        my_deck.RefreshLeaderSkillDesc();

                        RefreshGuardianCost();
                    }
                    break;
                case DeckSelectState.Select_Skill:
                    {
                        my_deck.selected.Setup(sdi.skill);
                        skill_list.RefreshDeckRegisterState(my_deck.selected, my_deck.decks);
                    }
                    break;
            }

            btn_enter.btn_enable = GetCurEnterStete();
        }

        public void SelectDeepTouched(UI_SelectDeck_Item sdi)
        {
            if (sdi.GetSkillActive() != null)
            {

                skill_desc.Setup(sdi.GetSkillActive());
                skill_desc.Show();
            }
            else if (sdi.GetGuardian() != null)
            {
                guardian_desc.Setup(sdi.GetGuardian());
                guardian_desc.Show();
            }
        }

        
        void SetupMyDeckInfo()
        {
            my_deck.Clear();

            skill_list.gameObject.SetActive(false);
            guardian_list.gameObject.SetActive(false);
            friend_list.gameObject.SetActive(false);

            reward_info.SetMapInfo(ref_map, battle_mode, event_stage);

            _state = DeckSelectState.Common;
            my_deck.LoadAndSetup(ref_map, battle_mode);
            RefreshGuardianCost();
        }

        void SetupUIState()
        {
            foreach (MeshSprite spr in icon_trophys)
            {
                spr.gameObject.SetActive(false);
            }

            if (ref_map != null && VersionConfig.IsPatchApplied("stage_trophy"))
            {
                // The trophy help text uses the turn conditions of trophy rows 2 and 3, passed as
                // row 3 first. A missing row contributes 0.
                int trophy_cond_2_num = 0;
                int trophy_cond_3_num = 0;

                RefStageTrophy.RefStageTrophy_Record tci2 = RefStageTrophy.GetInstance().Get(2);
                if (tci2 != null)
                {
                    trophy_cond_2_num = tci2.condition_turn;
                }

                RefStageTrophy.RefStageTrophy_Record tci3 = RefStageTrophy.GetInstance().Get(3);
                if (tci3 != null)
                {
                    trophy_cond_3_num = tci3.condition_turn;
                }

                txt_trophy_help.SetText(TelteLor.UI.MultiLangTable.GetString("POPUP_DESC_TROPHY_NUM_CONDITION",
                    new object[] { trophy_cond_3_num, trophy_cond_2_num }));
                root_trophy_help.gameObject.SetActive(false);

                // Trophy icons appear only for dungeon and 3-vs-3 arena maps with a recorded
                // clear. Icons below the best trophy level use the basic shader and the rest use
                // grayscale; a best level of 2 with three icons lights the first two.
                if (ref_map.map_type == (int)RefMap.Type.Dungeon || ref_map.map_type == (int)RefMap.Type.Arena3Vs3)
                {
                    UserFieldBattleCleared.ClearedInfo clear_info = GarriNexSandBox.instance.GetGameUserInfo().GetFieldBattleClearedInfo().GetClearedInfo(ref_map.ref_id);
                    if (clear_info != null)
                    {
                        var trophy_condition = (RefStageTrophy.Level)(int)clear_info.best_cleared_trophy;

                        if (trophy_condition > RefStageTrophy.Level.None)
                        {
                            int i = 0;
                            foreach (MeshSprite spr in icon_trophys)
                            {
                                spr.gameObject.SetActive(true);
                                if (i < (int)trophy_condition)
                                {
                                    spr.SetShader(Shader.Find("DSCommon/UI/Basic"));
                                }
                                else
                                {
                                    spr.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
                                }

                                i++;
                            }
                        }
                    }
                }

            }

            // Lists are filled with state None so that they hold current entries before any slot
            // is selected.
            skill_list.Refrsh(DeckSelectState.None, my_deck.decks);
            guardian_list.Refrsh(DeckSelectState.None, my_deck.decks);

            // enter_conditions is rebuilt only here when a map is set, and cleared when there is
            // no map.
            if (VersionConfig.IsPatchApplied("stage_constraints"))
            {
                if (ref_map != null && VersionConfig.IsPatchApplied("stage_constraints"))
                {
                    StageConditionSetup();
                    // The constraint table is also handed to the deck display.
                    my_deck.PosetConditionSetup(enter_conditions);
                }
                else
                {
                    enter_conditions.Clear();
                }
            }
            // The cost label is refreshed after the constraints, because a total-cost-below
            // constraint replaces the level-based limit.
            RefreshGuardianCost();
            int energy = GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter().Energy;
            int rp = GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter().Rp;

            if (ref_map != null)
            {
                // When a map costs both energy and RP, only energy is shown. "have/need" appears
                // only when the player is short; otherwise the cost alone is shown. For example,
                // energy 3 against a cost of 5 shows "3/5", and energy 10 shows "5".
                if ((ref_map.play_energy == 0) && (ref_map.play_rp == 0))
                {
                    root_energy_info.gameObject.SetActive(false);
                }
                else
                {
                    root_energy_info.gameObject.SetActive(true);

                    if (ref_map.play_energy != 0)
                    {
                        ms_energy_type.SetTexture(tx_enegy_type_icon[0]);
                        if (energy < ref_map.play_energy)
                        {
                            txt_energy_count.SetText(string.Format("{0}/{1}", energy.ToString(), ref_map.play_energy.ToString()));
                        }
                        else
                        {
                            txt_energy_count.SetText(ref_map.play_energy.ToString());
                        }
                    }
                    else if (ref_map.play_rp != 0)
                    {
                        ms_energy_type.SetTexture(tx_enegy_type_icon[1]);
                        if (rp < ref_map.play_rp)
                        {
                            txt_energy_count.SetText(string.Format("{0}/{1}", rp.ToString(), ref_map.play_rp.ToString()));
                        }
                        else
                        {
                            txt_energy_count.SetText(ref_map.play_rp.ToString());
                        }
                    }
                }
            }
            else if (battle_mode == FieldBattleMode.PVP)
            {
                // PVP has no map, so the RP cost comes from the pvp_rp_to_match config with the
                // same "have/need when short" rule. root_energy_info is left as it was.
                ms_energy_type.SetTexture(tx_enegy_type_icon[1]);

                int require_rp_to_pvp = RefConfig.GetInstance().GetInt("pvp_rp_to_match");
                if (rp < require_rp_to_pvp)
                {
                    txt_energy_count.SetText(string.Format("{0}/{1}", rp.ToString(), require_rp_to_pvp.ToString()));
                }
                else
                {
                    txt_energy_count.SetText(require_rp_to_pvp.ToString());
                }
            }
            // The speed-up button is hidden in every opening, and the auto button appears only
            // once a specific game function is open.
            btn_speedup.gameObject.SetActive(false);

            btn_auto.gameObject.SetActive(UserGameFunction.instance.IsFuncOpend(UserGameFunction.GameFunc.GaneFunc_GuardianCashSummon));
            // The tutorial starts only when the map's stage-select tutorial is not complete and a
            // tutorial event exists for this map.
            if (ref_map != null && !UserGameFunction.instance.IsComplete(UserGameFunction.EventID.STageSelect, ref_map.ref_id) && UserGameFunction.instance.RizeEventSelectMap(ref_map.ref_id) != null)
            {
                UI_Tutorial.instance.StartTutorial();
            }

            my_deck.SetDefaultSelectSelect();


            btn_enter.btn_enable = GetCurEnterStete();
        }
        
        bool GetCurEnterStete()
        {
            foreach (KeyValuePair<int, List<int>> condition in this.enter_conditions)
            {
                switch (condition.Key)
                {
                    case 1:
                        PlayerCharacter pc_data = GetPCData();
                        if (pc_data.Level < condition.Value[0])
                            return false;
                        break;
                    case 2:
                        foreach (Guardian guardian in this.my_deck.GetSelectedGuardians())
                        {
                            if (!condition.Value.Contains(guardian.GetGuardianType()))
                                return false;
                        }
                        break;
                    case 3:
                        foreach (Guardian guardian in this.my_deck.GetSelectedGuardians())
                        {
                            if (!condition.Value.Contains(guardian.GetGuardianClassType()))
                                return false;
                        }
                        break;
                    case 4:
                        foreach (Guardian guardian in this.my_deck.GetSelectedGuardians())
                        {
                            if (guardian.GetCost() < condition.Value[0])
                                return false;
                        }
                        break;
                    case 5:
                        foreach (Guardian guardian in this.my_deck.GetSelectedGuardians())
                        {
                            if (guardian.GetCost() > condition.Value[0])
                                return false;
                        }
                        break;
                    case 6:
                        // For example, a parameter of 30 with a deck total of 31 disables entry.
                        if(this.my_deck.GetCurrentGuardianCost() > condition.Value[0])
                            return false;
                        break;
                    case 7:
                        if(this.my_deck.GetCurrentGuardianCost() < condition.Value[0])
                            return false;
                        break;
                    default:
                        Debug.LogError(string.Format("Not Asigned Constrain Type {0}", condition.Key));
                        break;
                }
            }

            return true;
        }

        /// <summary>
        /// Constraint type mapped to its parameters. A type that appears in several records
        /// collects all their params, such as a list of allowed guardian types, while single-value
        /// types are read at index 0.
        /// </summary>
        Dictionary<int, List<int>> enter_conditions = new Dictionary<int, List<int>>();
        void StageConditionSetup()
        {
            enter_conditions.Clear();

            List<RefStageEntranceConstraints.RefStageEntranceConstraints_Record> constrains = RefStageEntranceConstraints.GetInstance().Get(ref_map.ref_id);

            if (constrains != null && constrains.Count > 0)
            {
                List<int> constain_type = null; 

                foreach (RefStageEntranceConstraints.RefStageEntranceConstraints_Record constrain in constrains)
                {
                    if (enter_conditions.TryGetValue(constrain.constraints, out constain_type))
                    {
                        constain_type.Add(constrain.param);
                    }
                    else
                    {
                        constain_type = new List<int>();
                        constain_type.Add(constrain.param);
                        enter_conditions.Add(constrain.constraints, constain_type);
                    }
                }
            }

            // Any cost constraint disables the friend guardian slot.
            if (enter_conditions.ContainsKey(RefStageEntranceConstraints.Const.each_guardian_cost_above)
                || enter_conditions.ContainsKey(RefStageEntranceConstraints.Const.each_guardian_cost_below)
                || enter_conditions.ContainsKey(RefStageEntranceConstraints.Const.guardian_total_cost_above)
                || enter_conditions.ContainsKey(RefStageEntranceConstraints.Const.guardian_total_cost_below))
            {
                my_deck.FriendDeckEnable(false);
            }


            List<TelteLor.UI.TextLabel.TextBlock> blocks =  new List<TelteLor.UI.TextLabel.TextBlock>();

            foreach (KeyValuePair<int, List<int>> condition in this.enter_conditions)
            {   
                // A "/" block is inserted only between constraints, never before the first one.
                if (blocks.Count > 0)
                {
                    TelteLor.UI.TextLabel.TextBlock split = new TelteLor.UI.TextLabel.TextBlock();
                    split.text = "/";
                    blocks.Add(split);
                }

                switch (condition.Key)
                {
                    case RefStageEntranceConstraints.Const.pc_level:
                    {
                        TelteLor.UI.TextLabel.TextBlock block = new TelteLor.UI.TextLabel.TextBlock();
                        block.text = TelteLor.UI.MultiLangTable.GetString("STAGE_CONSTRAINTS_PC_LEVEL", condition.Value[0]);
                        
                        PlayerCharacter pc_data = GetPCData();
                        // Only the level constraint is colored by the current state: white when
                        // met, red when the character is below it.
                        if(pc_data.Level >= condition.Value[0])
                            block.color = Color.white;
                        else
                            block.color = Color.red;
                        
                        blocks.Add(block);
                    }
                        break;
                    case RefStageEntranceConstraints.Const.guardian_type:
                    {
                        TelteLor.UI.TextLabel.TextBlock block = new TelteLor.UI.TextLabel.TextBlock();
                        string param = string.Empty;
                        
                        foreach (int type in condition.Value)
                        {
                            if(!string.IsNullOrEmpty(param))
                                param += ", ";
                            
                            param += Guardian.GetGuardianTypeName(type);
                        }
                        
                        block.text = TelteLor.UI.MultiLangTable.GetString("STAGE_CONSTRAINTS_GUARDIAN_SERIES", param);
                        
                        blocks.Add(block);
                    }
                        break;
                    case RefStageEntranceConstraints.Const.guardian_class:
                    {
                        TelteLor.UI.TextLabel.TextBlock block = new TelteLor.UI.TextLabel.TextBlock();
                        string param = string.Empty;
                            
                        foreach (int tpye in condition.Value)
                        {
                            if(!string.IsNullOrEmpty(param))
                                param += ", ";

                            param += Guardian.GetGuardianClassTypeName(tpye);
                        }
                            
                        block.text = TelteLor.UI.MultiLangTable.GetString("STAGE_CONSTRAINTS_GUARDIAN_CLASS", param);
                            
                        blocks.Add(block);
                    }
                        break;
                    case RefStageEntranceConstraints.Const.each_guardian_cost_above:
                    {
                        TelteLor.UI.TextLabel.TextBlock block = new TelteLor.UI.TextLabel.TextBlock();
                        block.text = TelteLor.UI.MultiLangTable.GetString("STAGE_CONSTRAINTS_EACH_GUARDIAN_COST_ABOVE", condition.Value[0]);
                        blocks.Add(block);
                    }
                        break;
                    case RefStageEntranceConstraints.Const.each_guardian_cost_below:
                    {
                        TelteLor.UI.TextLabel.TextBlock block = new TelteLor.UI.TextLabel.TextBlock();
                        block.text = TelteLor.UI.MultiLangTable.GetString("STAGE_CONSTRAINTS_EACH_GUARDIAN_COST_BELOW", condition.Value[0]);
                        blocks.Add(block);
                    }
                        break;
                    case RefStageEntranceConstraints.Const.guardian_total_cost_above:
                    {
                        TelteLor.UI.TextLabel.TextBlock block = new TelteLor.UI.TextLabel.TextBlock();
                        block.text = TelteLor.UI.MultiLangTable.GetString("STAGE_CONSTRAINTS_TOTAL_GUARDIAN_COST_ABOVE", condition.Value[0]);
                        blocks.Add(block);
                    }
                        break;
                    case RefStageEntranceConstraints.Const.guardian_total_cost_below:
                    {
                        TelteLor.UI.TextLabel.TextBlock block = new TelteLor.UI.TextLabel.TextBlock();
                        block.text = TelteLor.UI.MultiLangTable.GetString("STAGE_CONSTRAINTS_TOTAL_GUARDIAN_COST_BELOW", condition.Value[0]);
                        blocks.Add(block);
                    }
                        break;
                    default:
                        Debug.LogError(string.Format("Not Asigned Constrain Type {0}", condition.Key));
                        break;
                }
            }

           // The label is shown whenever this runs, even with no constraints, in which case it
           // gets an empty block list.
           txt_stage_condition.SetTextBlocks(blocks.ToArray());
           txt_stage_condition.gameObject.SetActive(true);
        }
    

        public List<int> GetEnterCondition(int type)
        {
            List<int> values = null;
            this.enter_conditions.TryGetValue(type, out values);

            return values;
        }

        /// <summary>
        /// Friend whose guardian fills the friend slot. It is set by SelectDeckitem, cleared by
        /// Init and whenever the friend slot is found empty, and read by _try_to_enter.
        /// </summary>
        PlayerCharacter selected_friend_pc_data = null;
        // Update is called once per frame
        void Update()
        {
            base.Update();

            // The reward press-and-hold only runs while the reward panel is visible.
            if (reward_info.root.gameObject.activeSelf)
                reward_info.Process_Input();

            _trophy_help_process();

        }

        void _trophy_help_process()
        {
            base.Update();


            TouchData t_down = InputModule.SingleTouchDown();
            if (t_down != null)
            {
                Collider col = InputModule.HitCollider(t_down.pos);
                if (col == trophy_help_pop_col)
                {
                    root_trophy_help.gameObject.SetActive(true);
                }
            }

            
            TouchData t_up = InputModule.SingleTouchUp();
            if (t_up != null)
            {
                if (root_trophy_help.gameObject.activeSelf)
                {
                    root_trophy_help.gameObject.SetActive(false);
                }
            }

        }

        /// <summary>
        /// Trophy help popup, its text and the collider that opens it. The text is filled in
        /// SetupUIState and the popup is hidden there.
        /// </summary>
        public Transform root_trophy_help;
        public TelteLor.UI.TextLabel txt_trophy_help;
        public Collider trophy_help_pop_col;
    }

}
