/*
 * Drives three stage-scene panels. UI_BattleMode is a popup that shows a map's monster. Each
 * UI_BattleMode_Slot styles itself and, on Enter, closes that popup and opens the party screen for
 * its map and mode_index. UI_Co_op is a horizontal scroll board of co-op battle slots with a
 * search button. UI_BattleMode and UI_Co_op publish themselves through static instance fields that
 * other panels call. UI_Co_op runs a Ready/Find/StandBy state machine: Update watches user and
 * raid-battle revisions to recompute the stand-by deadline, and while not Ready it calls
 * RefreshData once a second to show countdowns. The OnBtnSearch coroutine checks the unlock level
 * and raid maps, then in Ready picks friend accounts to invite under a configured cap.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GarriNex.SandBox;
using TelteLor;
using TelteLor.UI;
using TelteLor.Scene;
using TelteLor.MiniJSON;

namespace GarriNex.MainUI
{
    //---------------------------------------------------------------------
    /*!
     * \brief UI_Stage Scene에서의 전투 모드 패널을 처리하는 클래스
     */
    public class UI_BattleMode : PopupPanel
    {
        /// <summary>
        /// Set by InitSingleton; UI_BattleMode_Slot.OnBtnEnter reaches the popup through it, so it
        /// is null until InitSingleton has run.
        /// </summary>
        public static UI_BattleMode instance;

        public MeshSprite mob_icon;
        public TextLabel mob_name;
        public TextLabel map_name;
        public MeshSprite[] item_icons;
        public MeshSprite[] item_bases;
        public TextLabel[] item_names;
        public UI_BattleMode_Slot[] modes;
        public ButtonControl btn_close;

        /// <summary>
        /// Map passed to the latest Show, kept after the call returns.
        /// </summary>
        [HideInInspector]
        public RefMap.RefMap_Record ref_map;

        void InitSingleton ()
        {
            instance = this;

            // Starts hidden; Show activates it again.
            gameObject.SetActive(false);
            // The handler is named by a string, so OnBtnClose must keep this exact name.
            btn_close.SetCallback(gameObject, "OnBtnClose");
        }
        
        //---------------------------------------------------------------------
        public void Show (RefMap.RefMap_Record rm)
        {
            ref_map = rm;

            // When the map has no monster record, the icon and name keep whatever an earlier Show
            // set.
            var ref_Mon = ref_map._GetRefMonster();
            if (ref_Mon != null)
            {
                string name = ref_Mon._GetTitleImageName();
                mob_icon.SetTexture(name, AssetType.scene);
                // The name text is looked up by the monster's ref_id cast to int.
                string monster_name = RefGameText.GetName((int)ref_Mon.ref_id);                
                mob_name.SetText(monster_name);
            }

            // Raises the input layer and puts this panel on the new layer. Hide lowers it once, so
            // every Show needs one matching Hide, or the layer count keeps rising.
            InputModule.LayerUp();
            BaseControl.SetInputLayer(transform, InputModule.layer);

            // Activated before FadeIn so the fade runs on an active object; OnFadeEnd deactivates
            // it after the fade-out.
            gameObject.SetActive(true);
            FadeIn();
        }

        public void Hide ()
        {
            // Lowers the layer at once, before the fade-out ends, so input below is live again
            // while the panel is still fading.
            InputModule.LayerDown();
            FadeOut();
        }

        void OnFadeEnd(bool is_fade_out)
        {
            if (is_fade_out)
            {
                gameObject.SetActive(false);
            }
        }

        void OnBtnClose (ButtonControl b)
        {
            Hide();
        }
    }

    //---------------------------------------------------------------------
    /*!
     * \brief UI_Stage Scene에서의 모드 슬롯 클래스
     */
    public class UI_BattleMode_Slot : MonoBehaviour
    {
        /// <summary>
        /// Passed to UI_Party.Show as the chosen mode.
        /// </summary>
        public int mode_index;
        public ThreeDivFrame board;
        public TextLabel mode_name;
        public ButtonControl btn_enter;
        public ButtonControl btn_locked;
        public MeshSprite title_image;
        public Transform clear_mark;
        public MeshSprite[] item_base_list;

        [HideInInspector]
        public RefMap.RefMap_Record ref_map;

        void Start ()
        {
            btn_enter.SetCallback(gameObject, "OnBtnEnter");
        }

        void Update ()
        {
        }

        /// <summary>
        /// Binds the slot to a map and styles it. The locked branch shows btn_locked, greys
        /// mode_name and moves the board, title and item bases to the grayscale shader. The other
        /// branch restores the basic shader, white text and the Enter button. With is_locked false
        /// as set here, the unlocked branch runs.
        /// </summary>
        public void Setup (RefMap.RefMap_Record rm)
        {
            ref_map = rm;

            bool is_locked = false;

            if (is_locked)
            {
                btn_locked.gameObject.SetActive(true);
                btn_enter.gameObject.SetActive(false);

                mode_name.SetColor(Color.gray);
                // Shader.Find returns null when the named shader isn't available in the build.
                board.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
                title_image.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
                foreach (MeshSprite item_base in item_base_list)
                {
                    item_base.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
                }
            }
            else
            {
                btn_locked.gameObject.SetActive(false);
                btn_enter.gameObject.SetActive(true);

                mode_name.SetColor(Color.white);
                board.SetShader(Shader.Find("DSCommon/UI/Basic"));
                title_image.SetShader(Shader.Find("DSCommon/UI/Basic"));
                foreach (MeshSprite item_base in item_base_list)
                {
                    item_base.SetShader(Shader.Find("DSCommon/UI/Basic"));
                }
            }
        }

        void OnBtnEnter (ButtonControl b)
        {
            // Passing null clears whatever raid battle context was selected before.
            GarriNexSandBox.instance.GetGameUserInfo().SetSelectRaidBattleContext(null);
            // Hides the mode popup first, which also lowers the input layer raised by
            // UI_BattleMode.Show. It then opens the party panel with this slot's map and
            // mode_index.
            UI_BattleMode.instance.Hide();
            UI_Party.instance.Show(ref_map, mode_index, false);
        }
    }

    //---------------------------------------------------------------------
    /*!
     * \brief UI_Stage Scene에서의 다른 유저 스팟 정보를 받아서 보여주는 스크롤 뷰 제어 클래스 
     */
    public class UI_Co_op : ScrollBoardControlH
    {
        public static UI_Co_op instance;

        public UI_Co_op_ItemSlot item_source_item;
        public UI_Co_op_ItemSlot_Desc slot_desc;
        public UI_Co_op_SearchButton btn_search;

        public float refresh_time_interval = 10;

        /// <summary>
        /// Update starts SendRefreshReq once Time.time passes refresh_time while send_refresh_msg
        /// is false.
        /// </summary>
        private float refresh_time = 0;
        private bool send_refresh_msg = false;

        public GameObject text_search;
        public TextLabel text_next_search_time;
        public TextLabel text_item_count;

        /// <summary>
        /// Ready shows the search prompt and stops RefreshData. Find counts down to battle_end_time
        /// plus the map cooldown. StandBy counts down to stand_by_time until the search prompt
        /// returns.
        /// </summary>
        public enum Search_State
        {
            Ready,
            Find,
            StandBy,
        }

        /// <summary>
        /// Fetched lazily in Update; stays null until the sandbox returns user info.
        /// </summary>
        GameUser user = null;

        // Sort by category from RefShopInfo_Re
        public class Sort_By_Category : System.Collections.Generic.IComparer<RefShopInfo.RefShopInfo_Record>
        {
            /// <summary>
            /// Ascending by category: a record with category 2 sorts before one with 5, and equal
            /// categories return 0.
            /// </summary>
            public int Compare(RefShopInfo.RefShopInfo_Record a, RefShopInfo.RefShopInfo_Record b)
            {
                if (a.category < b.category)
                {
                    return -1;
                }
                else if (a.category > b.category)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
        };

        // Sort by display_order from RefShopInfo_Re
        public class Sort_By_Display : System.Collections.Generic.IComparer<RefShopInfo.RefShopInfo_Record>
        {
            /// <summary>
            /// Same ascending scheme as Sort_By_Category, keyed on display_order.
            /// </summary>
            public int Compare(RefShopInfo.RefShopInfo_Record a, RefShopInfo.RefShopInfo_Record b)
            {
                if (a.display_order < b.display_order)
                {
                    return -1;
                }
                else if (a.display_order > b.display_order)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
        };

		/// <summary>
		/// Sets instance in Awake, after the base Awake, so other components can reach this board
		/// from their Start.
		/// </summary>
		public override void Awake()
		{
			base.Awake();
			instance = this;
		}

        public override void Start ()
        {
            base.Start();

            item_source_item.gameObject.SetActive(false);
            // OnBtnSearch is a coroutine method, named here by string.
            btn_search.SetCallback(gameObject, "OnBtnSearch");
        }

        /// <summary>
        /// End of the current battle, compared against DateTime.UtcNow; the Find state counts down
        /// to it.
        /// </summary>
        DateTime battle_end_time;
        /// <summary>
        /// Raid finish_time plus the map's play_cooltime minutes, set in Update when the raid info
        /// revision changes.
        /// </summary>
        DateTime stand_by_time;
        RefMap.RefMap_Record ref_map;
        Search_State cur_search_state;

        /// <summary>
        /// Time.time at which RefreshData may next run; RefreshData sets it one second ahead, which
        /// gives a once-per-second refresh.
        /// </summary>
        float next_update_time = 0.0f;
        public override void Update()
        {
            base.Update();

            if (user == null)
            {
                // User info is taken on the first frame it is available; revision_id is reset so
                // the next check copies that user's revision.
                user = GarriNexSandBox.instance.GetGameUserInfo();
                revision_id = -1;
            }

            if (user != null && revision_id != user.revision)
            {
                revision_id = user.revision;
            }

            // Nothing below runs until a user with a current character exists.
            if (user != null)
            {
                if (user.GetCurCharacter() == null)
                    return;
            }
            else
                return;

            if (char_revision_id != user.GetCurCharacter().revision)
            {
                char_revision_id = user.GetCurCharacter().revision;
            }


            if (Time.time > refresh_time && !send_refresh_msg)
            {
                StartCoroutine(SendRefreshReq());
            }
            
            // A new raid battle revision recomputes the stand-by deadline. Example: with
            // play_cooltime 30, stand_by_time becomes finish_time plus 30 minutes. DateTime.Parse
            // throws FormatException if finish_time is not a readable date.
            if (raid_battle_context_revision != GarriNexSandBox.instance.GetGameUserInfo().GetRaidBattleInfo().revision)
            {
                raid_battle_context_revision = GarriNexSandBox.instance.GetGameUserInfo().GetRaidBattleInfo().revision;

                var ctx = GarriNexSandBox.instance.GetGameUserInfo().GetRaidBattleInfo();
                stand_by_time = DateTime.Parse((string)ctx.finish_time);
                stand_by_time = stand_by_time.AddMinutes(ctx.ref_map_data.play_cooltime);
            }

            // In Ready the countdown text is left alone; in other states RefreshData runs at most
            // once per second.
            if (cur_search_state != Search_State.Ready)
            {
                if (Time.time >= next_update_time)
                {
                    RefreshData();
                }
            }
        }
    
        /// <summary>
        /// Last seen revisions of the user, the character and the raid info; each starts at -1.
        /// </summary>
        private int revision_id = -1;
        private int char_revision_id = -1;
        private int raid_battle_context_revision = -1;
        private int item_row = 0;
        /// <summary>
        /// Slots keyed by "dungeonkey:owner_uid": dungeonkey 7001 and owner_uid 42 give "7001:42".
        /// DeleteBattleInfo removes entries and OnItemFold rebuilds items from it.
        /// </summary>
        private Dictionary<string, UI_Co_op_ItemSlot> dic_battle_slot = new Dictionary<string, UI_Co_op_ItemSlot>();

        /// <summary>
        /// Resets the board. slot_desc is reparented under scroll_root before RemoveAllItems, the
        /// row counter restarts at 1 and the slot map is emptied.
        /// </summary>
        public void MakeBattleList()
        {
            ChildAttachData.AttachToParent(scroll_root.transform, slot_desc.transform);
            RemoveAllItems();
            item_row = 1;

            dic_battle_slot.Clear();
        }

        public void UpdateBattleList()
        {
        }
        
        /// <summary>
        /// Unknown keys are ignored. For a known slot, the current selection is dropped and
        /// slot_desc hidden, then the key is removed. Only after that is SetFold called, so any
        /// rebuild from dic_battle_slot in OnItemFold already leaves this slot out.
        /// </summary>
        public void DeleteBattleInfo(int owner_uid, long dungeonkey)
        {
            string info_key = string.Format("{0}:{1}", dungeonkey, owner_uid);
            if (dic_battle_slot.ContainsKey(info_key))
            {
                UI_Co_op_ItemSlot slot = dic_battle_slot[info_key];

                SameSelClicked();
                
                dic_battle_slot.Remove(info_key);

                slot.SetFold();
            }
        }

        System.Collections.IEnumerator SendRefreshReq()
        {
            yield return 0;
        }

        protected override void OnSelChanged(ScrollBoardItemH new_item)
        {
            base.OnSelChanged(new_item);
        }

        /// <summary>
        /// Tapping the selected item again hides slot_desc and clears the selection; with nothing
        /// selected it does nothing.
        /// </summary>
        protected override void OnSameSelClicked()
        {
            if (selected_item)
            {
                HideItem(slot_desc.transform);
                selected_item.OnDeselected();
                selected_item = null;
            }
        }

        /// <summary>
        /// Returns the folded slot to the pool and rebuilds items from the remaining dictionary
        /// values. Their order follows Dictionary enumeration, which isn't guaranteed to match
        /// insertion order.
        /// </summary>
        public override void OnItemFold(ScrollBoardItemH c)
        {
            Pool.Despawn(c.transform);
            List<UI_Co_op_ItemSlot> tmp_list = new List<UI_Co_op_ItemSlot>();

            foreach(var e in dic_battle_slot)
            {
                tmp_list.Add(e.Value);
            }
            
            items = tmp_list.ToArray();
            PostBuildItemList();
        }

        public bool IsSelectedItem(UI_Co_op_ItemSlot slot)
        {
            if (selected_item == slot)
                return true;           
            
            return false;
        }

        /// <summary>
        /// Public entry to OnSameSelClicked, used by DeleteBattleInfo.
        /// </summary>
        public void SameSelClicked()
        {
            OnSameSelClicked();
        }
        
        /// <summary>
        /// Returns to Ready: the search prompt is shown, the countdown hidden, and Update stops
        /// calling RefreshData.
        /// </summary>
        public void SetReady()
        {
            cur_search_state = Search_State.Ready;
            text_search.gameObject.SetActive(true);
            text_next_search_time.gameObject.SetActive(false);
        }

        public void Setup()
        {
        }

        /// <summary>
        /// Runs as a coroutine. It stops early in two cases: the highest level across all
        /// characters is below raid_dungeon_unlock_level, which shows the locked popup, or the
        /// current season and floor have no raid maps. Only the Ready state goes further.
        /// </summary>
        System.Collections.IEnumerator OnBtnSearch()
        {
            int char_level = GarriNexSandBox.instance.GetGameUserInfo().GetMaxLevelOfAllCharacters();
            if (char_level < RefConfig.GetInstance().GetInt("raid_dungeon_unlock_level"))
            {
                GarriNex.Popup.UI_Popup.Spawn_CoOpLocked();
                yield break;
            }

            int cur_season_id = MainUI.UI_Stage_Normal.instance.GetCurSeasonID();
            int cur_floor = MainUI.UI_Stage_Normal.instance.GetCurFloor();
            RefMap.RefMap_Record[] raid_maps = RefMap.GetInstance().GetRaidModeMaps(cur_season_id, cur_floor);
            
            if (raid_maps.Length < 1)
            {
                Debug.LogWarning("-- Load Fail Raid Map Info !!");
                yield break;
            }

            switch (cur_search_state)
            {
                case Search_State.Ready:
                    {
                        // Raised here and lowered at the end of the Ready case; the early exits
                        // above return before the raise.
                        InputModule.LayerUp();
                        JsonDic result = new JsonDic();

                        if (Application.isEditor)
                        {
                            List<FriendAccount> list_friend = new List<FriendAccount>();
                            result.Clear();
                            // Waits for the account request. The accounts are then read from
                            // other_user_account_list on the user info, not from result.
                            yield return GarriNexSandBox.instance.LoadAllUserAccountReq("facebook", result);
                            
                            // This branch takes accounts in list order and stops once the list
                            // holds the limit minus one. Example: a limit of 4 adds three
                            // accounts. With a limit of 1, the check comes after the first add, so
                            // one account is still taken.
                            double send_friend_count = RefConfig.GetInstance().GetDouble("max_invitation_limit_for_raid");

                            foreach (AccountInfo account in GarriNexSandBox.instance.GetGameUserInfo().other_user_account_list)
                            {
                                FriendAccount fa = new FriendAccount();
                                fa.account_id = (sec_string)account.account_id;
                                fa.account_type = (sec_string)account.account_type;
                                list_friend.Add(fa);

                                if (list_friend.Count >= (send_friend_count - 1))
                                    break;
                            }

                            if (Debug.isDebugBuild)
                            {
                                Debug.Log("User SendCount : " + list_friend.Count);
                                foreach (FriendAccount fa in list_friend)
                                {
                                    Debug.Log("Account ID : < " + (string)fa.account_id + ">");
                                }
                            }
                        }
                        else
                        {
                            List<FriendAccount> list_friend = new List<FriendAccount>();
                            result.Clear();
                            // Every loaded account goes into list_facebook_friends with send_count
                            // 0 and a random index from Util.IntRandom(0, 10000).
                            yield return GarriNexSandBox.instance.LoadAllUserAccountReq("facebook", result);
                            foreach (AccountInfo account in GarriNexSandBox.instance.GetGameUserInfo().other_user_account_list)
                            {
                                FriendAccount fa = new FriendAccount();
                                fa.account_id = (sec_string)account.account_id;
                                fa.account_type = (sec_string)account.account_type;

                                sFriend_Info info;
                                info.friend_account = fa;
                                info.send_count = 0;
                                info.random_index = Util.IntRandom(0, 10000);
                                list_facebook_friends.Add(info);
                            }

                            // Sorted by random index, then by ascending send_count, which decides
                            // the final order.
                            list_facebook_friends.Sort(new Compare_For_RandomIdx());
                            list_facebook_friends.Sort(new Compare_For_SendCount());

                            sFriend_Info[] arr_friends = list_facebook_friends.ToArray();
                            double send_friend_count = RefConfig.GetInstance().GetDouble("max_invitation_limit_for_raid");

                            // Takes entries while i is below the limit minus one. A limit of 4
                            // takes indices 0 to 2, three accounts; a limit of 1 or less takes
                            // none.
                            for (int i = 0; i < arr_friends.Length; i++)
                            {
                                if (i >= (send_friend_count - 1))
                                    break;

                                list_friend.Add(arr_friends[i].friend_account);
                                arr_friends[i].send_count++;
                            }

                            if (Debug.isDebugBuild)
                            {
                                Debug.Log("User SendCount : " + list_friend.Count);
                                foreach (FriendAccount fa in list_friend)
                                {
                                    Debug.Log("Account ID : < " + (string)fa.account_id + ">");
                                }
                            }
                        }
                        
                        InputModule.LayerDown();
                    }
                    break;

                case Search_State.Find:
                    break;

                case Search_State.StandBy:
                    break;
            }
        }

        public void SetSearchResult ()
        {
        }

        /// <summary>
        /// Picks the largest unit whose total exceeds 1 and shows it with the next unit. Example: 1
        /// day 5 h 3 m left gives TotalDays 1.2, so "1d 5h". Exactly 1 h is not above 1, so it
        /// falls through to "60m 0s". A past end time reaches the last branch and gives a negative
        /// value such as "-12s".
        /// </summary>
        public string GetRemainBattleTimeText ()
        {
            TimeSpan diff_time = battle_end_time - DateTime.UtcNow;

            if (diff_time.TotalDays > 1)
            {
                return string.Format("{0}d {1}h", (int)diff_time.TotalDays, diff_time.Hours);
            }
            else if (diff_time.TotalHours > 1)
            {
                return string.Format("{0}h {1}m", (int)diff_time.TotalHours, diff_time.Minutes);
            }
            else if (diff_time.TotalMinutes > 1)
            {
                return string.Format("{0}m {1}s", (int)diff_time.TotalMinutes, diff_time.Seconds);
            }
            else
            {
                return ((int)diff_time.TotalSeconds).ToString() + "s";
            }
        }

        /// <summary>
        /// Whole seconds left, truncated toward zero. The result turns negative only a full second
        /// after the end, and RefreshData tests it against 0.
        /// </summary>
        public float GetRemainBattleTime ()
        {
            TimeSpan diff_time = battle_end_time - DateTime.UtcNow;
            return (int)diff_time.TotalSeconds;
        }

        /// <summary>
        /// Same unit rules as GetRemainBattleTimeText, counting down to stand_by_time.
        /// </summary>
        public string GetRemainStandByTimeText()
        {
            TimeSpan diff_time = stand_by_time - DateTime.UtcNow;

            if (diff_time.TotalDays > 1)
            {
                return string.Format("{0}d {1}h", (int)diff_time.TotalDays, diff_time.Hours);
            }
            else if (diff_time.TotalHours > 1)
            {
                return string.Format("{0}h {1}m", (int)diff_time.TotalHours, diff_time.Minutes);
            }
            else if (diff_time.TotalMinutes > 1)
            {
                return string.Format("{0}m {1}s", (int)diff_time.TotalMinutes, diff_time.Seconds);
            }
            else
            {
                return ((int)diff_time.TotalSeconds).ToString() + "s";
            }
        }
        public float GetRemainStandByTime()
        {
            TimeSpan diff_time = stand_by_time - DateTime.UtcNow;
            return (int)diff_time.TotalSeconds;
        }
        
        /// <summary>
        /// Before the battle ends, counts down to battle_end_time plus ref_map.play_cooltime
        /// minutes. Once GetRemainBattleTime is negative, it shows the stand-by countdown instead.
        /// </summary>
        public string GetRemainSearchTimeText ()
        {
            if (GetRemainBattleTime() < 0)
            {
                return GetRemainStandByTimeText();
            }
            else
            {
                TimeSpan diff_time = battle_end_time.AddMinutes(ref_map.play_cooltime) - DateTime.UtcNow;

                if (diff_time.TotalDays > 1)
                {
                    return string.Format("{0}d {1}h", (int)diff_time.TotalDays, diff_time.Hours);
                }
                else if (diff_time.TotalHours > 1)
                {
                    return string.Format("{0}h {1}m", (int)diff_time.TotalHours, diff_time.Minutes);
                }
                else if (diff_time.TotalMinutes > 1)
                {
                    return string.Format("{0}m {1}s", (int)diff_time.TotalMinutes, diff_time.Seconds);
                }
                else
                {
                    return ((int)diff_time.TotalSeconds).ToString() + "s";
                }
            }
        }

        /// <summary>
        /// Started from RefreshData when the battle time runs out; waits for the raid battle info
        /// request.
        /// </summary>
        System.Collections.IEnumerator SendLoadRaidBattleInfo()
        {
            JsonDic result = new JsonDic();
            yield return GarriNexSandBox.instance.LoadRaidBattleInfoReq(result);


            if (result.GetString("result") == "ok")
            {
            }
        }

        /// <summary>
        /// In Find, it shows the countdown; once battle time is negative it requests raid info and
        /// switches to StandBy. In StandBy, it shows the search prompt once stand-by time has
        /// passed and the countdown before that; the state stays StandBy either way.
        /// next_update_time moves one second ahead after the switch.
        /// </summary>
        void RefreshData()
        {
            switch (cur_search_state)
            {
                case Search_State.Find:
                    {
                        text_search.gameObject.SetActive(false);
                        text_next_search_time.gameObject.SetActive(true);

                        if (GetRemainBattleTime() < 0)
                        {
                            StartCoroutine(SendLoadRaidBattleInfo());

                            text_next_search_time.SetText(GetRemainSearchTimeText());
                            cur_search_state = Search_State.StandBy;
                        }
                        else
                        {
                            text_next_search_time.SetText(GetRemainSearchTimeText());
                        }
                    }
                    break;

                case Search_State.StandBy:
                    {
                        if (GetRemainStandByTime() < 0)
                        {
                            text_search.gameObject.SetActive(true);
                            text_next_search_time.gameObject.SetActive(false);
                        }
                        else
                        {
                            text_search.gameObject.SetActive(false);
                            text_next_search_time.gameObject.SetActive(true);
                            text_next_search_time.SetText(GetRemainSearchTimeText());
                        }
                    }
                    break;
            }

            next_update_time = Time.time + 1.0f;
        }
       
        /// <summary>
        /// Invitation candidate: the account, how many times it was picked, and a random sort key.
        /// </summary>
        public struct sFriend_Info
        {
            public FriendAccount friend_account;
            public int send_count;
            public int random_index;
        }

        /// <summary>
        /// Candidates gathered by OnBtnSearch outside the editor.
        /// </summary>
        List<sFriend_Info> list_facebook_friends = new List<sFriend_Info>();

        /// <summary>
        /// Ascending send_count, so the least-picked friends come first.
        /// </summary>
        public class Compare_For_SendCount : System.Collections.Generic.IComparer<sFriend_Info>
        {
            public int Compare(sFriend_Info a, sFriend_Info b)
            {
                if (a.send_count < b.send_count)
                {
                    return -1;
                }
                else if (a.send_count > b.send_count)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
        };

        /// <summary>
        /// Ascending random_index; sorted first so candidates are shuffled.
        /// </summary>
        public class Compare_For_RandomIdx : System.Collections.Generic.IComparer<sFriend_Info>
        {
            public int Compare(sFriend_Info a, sFriend_Info b)
            {
                if (a.random_index < b.random_index)
                {
                    return -1;
                }
                else if (a.random_index > b.random_index)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
        };
    }
}
