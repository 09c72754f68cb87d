/*
 * Shows a pop-up panel with three tabs: the player's in-game friends, recommended players and
 * incoming friend invitations. Picking a friend shows that friend's character or guardians, with
 * equipment, skills and a 3D model that can be turned by dragging. The instance getter loads and
 * initializes the panel once. Show or Show_RecommendFriend opens it, and SetTab starts
 * MakeCharList, which waits on PrepareFriends to fill one of three lists from cached data and
 * server requests before it spawns pooled list items. Selecting an item attaches the description
 * slot under it, and Update polls touches each frame for slot taps and model rotation. Hide
 * restores the main scene models that opening the panel hid.
 */
namespace GarriNex.MainUI {
    using TelteLor;
    using TelteLor.Scene;
    using TelteLor.UI;
    using TelteLor.MiniJSON;
    using GarriNex;
    using GarriNex.Popup;
    using GarriNex.SandBox;
    using GarriNex.SNS;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    //! 유저의 팀에 대한 정보를 보여주는 패널을 관리한다.
    [RequireComponent(typeof(PopupPanel))]
    public class UI_FriendInfo : ScrollBoardControl {
        /// singleton 객체(Resources 폴더에 있어야 한다)
        private static UI_FriendInfo _instance;
        /// 리스트뷰에 있는 할당된 생성되는 슬롯
        public UI_FriendInfo_Item item_source;
        /// <summary>
        /// Template for the extra slot added at the end of the in-game friend list when the friend
        /// limit can still grow; its slot_type is set to AddSlot, so selecting it opens no
        /// description.
        /// </summary>
        public UI_FriendInfo_Item item_addslot;
        // Facebook 로그인 유도창
        public ScrollBoardItem item_facebook_login;
        /// <summary>
        /// Offset passed to the ModifyRenderQueue added to each spawned character or guardian model
        /// in _RefreshCharModel, on top of the NGUI queue base; tab frame boards use 51 and 52 in
        /// SetTab.
        /// </summary>
        public int char_render_queue_offset = 51;
        /// 선택된 친구의 정보를 보여주는 슬롯
        public UI_FriendInfo_Desc slot_desc;
        /// 창을 닫는 버튼
        public ButtonControl btn_close;
        /// <summary>
        /// Switches tab 1 to the SNS friend source; InitSingleton picks its label and icon from
        /// sns_icons depending on whether the app is the global version.
        /// </summary>
        public ButtonControl btn_kakao;
        /// <summary>
        /// Switches tab 1 to the server's recommended-player list instead of SNS friends.
        /// </summary>
        public ButtonControl btn_recommend;
        /// <summary>
        /// Enabled by MakeCharList and CheckSendEnergyState only when at least one in-game friend
        /// can receive energy; pressing it disables it right away.
        /// </summary>
        public ButtonControl btn_send_all;
        /// <summary>
        /// Highlight showing which tab-1 source is active; every use checks it for null, so it may
        /// be left unassigned.
        /// </summary>
        public FrameBoard edge_btn_kakao;
        public FrameBoard edge_btn_recommend;
        /// <summary>
        /// Its shader is swapped between the basic and the grayscale UI shader to show whether
        /// send-all is enabled.
        /// </summary>
        public FrameBoard frame_btn_send_all;

        /// <summary>
        /// A touch must start inside this collider for Process_RotateModel to begin turning the
        /// model.
        /// </summary>
        public Collider rotate_area;
        /// <summary>
        /// True from a touch-down inside rotate_area until the next touch-up.
        /// </summary>
        bool rotating;
        /// <summary>
        /// Rotation of char_pos taken once in InitSingleton; every drag angle and every model
        /// rebuild is composed on top of it.
        /// </summary>
        Quaternion or_rotation;
        /// <summary>
        /// Accumulated drag angle in degrees about the Y axis; cur_angle holds the value last
        /// applied to char_pos.
        /// </summary>
        float target_angle;
        float cur_angle;
        /// <summary>
        /// Time.time before which rotation input is ignored; set to three seconds after a character
        /// model is created.
        /// </summary>
        float rotate_wait_time;
        /// 최근 메시지 리스트가 비었을때 보여주는 띄우는 메시지
        public TextLabel text_message;
        /// <summary>
        /// Shows "loaded friends/limit" for tab 0.
        /// </summary>
        public TextLabel text_friend_count;
        public TextLabel text_send_all_info;

        /// 로딩 이미지
        public Transform loading;
        /// <summary>
        /// Parent transform for the spawned character or guardian model; it is what rotation turns.
        /// </summary>
        public Transform char_pos;
        public Transform equip_info;
        public Transform root_title;
        public Transform root_add_friend;
        public Transform root_send_all;
        /// <summary>
        /// Two clippers: index 1 is used on tab 0, where the send-all bar is visible, and index 0
        /// on the other tabs.
        /// </summary>
        public Clipper[] scroll_clipper;
        public Light char_light;

        /// <summary>
        /// Starts at -1 so the first SetTab call never takes the same-tab early return; 0 means
        /// in-game friends, 1 recommendations, 2 invitations, and PrepareFriends and MakeCharList
        /// stop on any other value.
        /// </summary>
        private int selected_tab_index = -1;
        private PopupPanel popup_panel;
        /// <summary>
        /// Each list is filled by PrepareFriends for its own tab and copied into items by
        /// MakeCharList.
        /// </summary>
        private List<sFriendInfo> list_ingame_friend = new List<sFriendInfo>();
        private List<sFriendInfo> list_recommend_friend = new List<sFriendInfo>();
        private List<sFriendInfo> list_invite_request = new List<sFriendInfo>();
        /// <summary>
        /// Account ids whose character request failed; tab 1 and tab 2 skip them on later builds,
        /// and no code in this class clears it, so they stay skipped while the panel exists.
        /// </summary>
        public List<string> list_error_user = new List<string>();
        /// <summary>
        /// Pairs a listed player's character with the leader guardian that Friends holds for that
        /// account.
        /// </summary>
        public struct sFriendInfo
        {
            public PlayerCharacter pc_info;
            public Friends.FriendGuardian leader_g;
        }

        private GameUser user;
        /// <summary>
        /// Set by SetTutorialEnd and cleared by Show; when it is set, Hide opens the login event
        /// pop-up.
        /// </summary>
        private bool tutorial_end = false;
        /// <summary>
        /// Equipment slots; the last one is the stat slot that Show opens with MakeStatOpen.
        /// Guardians use only the first GetMaxEquipSlot slots, and the rest are hidden.
        /// </summary>
        public UI_ItemSlot[] slots;
        /// <summary>
        /// Deck button for the friend's own character; the guardian buttons below fill the same
        /// slots with guardian equipment.
        /// </summary>
        public UI_Challenge_DeckButton btn_char;
        public UI_Challenge_DeckButton[] btn_guardians;
        /// <summary>
        /// Skill icons; guardians fill the first three, and SetCharacterModel fills them from the
        /// character's selected skills.
        /// </summary>
        public UI_Challenge_Skill_Icon[] slot_skills;
        /// <summary>
        /// Description panels for items, stats, skills and runes; the input handlers hide the
        /// others before opening one, so normally only one is visible.
        /// </summary>
        public UI_Equip_ItemDesc item_info_desc;
        public UI_Equip_StatDesc stat_desc;
        public UI_Challenge_Desc_Skill skill_desc;
        public UI_Equip_RuneDesc rune_desc;
        /// <summary>
        /// Panel filled by SetSelectGuardianInfo and hidden by ShowCharInfo.
        /// </summary>
        public Transform guardian_info;
        public Transform root_skill_slots;

        public PictureControl owner_picture;
        public TextLabel cur_char_name;
        public TextLabel cur_char_level;

        public TextLabel guardian_name;
        public TextLabel guardian_level;
        public TextLabel guardian_type;
        public TextLabel guardian_cost;
        public TextLabel guardian_force;
        public TextLabel guardian_shield;
        public MeshSprite guardian_type_icon;
        public MeshSpriteArray guardian_star;
        public TextLabel guardian_enchant;

        /// <summary>
        /// Tab buttons; each button's array position must equal its tab_index, because SetTab
        /// highlights tabs by array position.
        /// </summary>
        public UI_Stage_Tab[] tabs;
        /// <summary>
        /// Badge with the invitation count, set from NewInvitationCount in Show and from the loaded
        /// list on tab 2.
        /// </summary>
        public TextLabel invite_request_count;
        public MultiLangTextLabel ml_btn_kakao;
        public MeshSprite icon_kakao;
        /// <summary>
        /// Index 0 is used for the non-global version and index 1 for the global version.
        /// </summary>
        public Texture[] sns_icons;

        public ButtonControl btn_login_facebook;
        public TextLabel facebook_login_cash;

        UI_Equip_ItemSlot down_slot; //< 슬롯(gameobject)을 누르고 있는 정보
        UI_Equip_ItemSlot cur_slot; //< 선택된 슬롯의 정보     
        /// <summary>
        /// Deck button now highlighted; pressing the same button again does nothing.
        /// </summary>
        UI_Challenge_DeckButton selected_deck;
        /// <summary>
        /// Skill icon whose description is open; pressing it again closes the description.
        /// </summary>
        UI_Challenge_Skill_Icon selected_skill_slot;

        /// <summary>
        /// Models created by this panel; they are destroyed before each rebuild and on Hide, and
        /// ShowCharInfo(false) also destroys the character model.
        /// </summary>
        CharModel cur_char_model;
        GuardianModel cur_guardian_model;
		
		/// <summary>
		/// Time of the last successful in-game friend list request, used to allow that request at
		/// most once a minute.
		/// </summary>
		private DateTime last_req_time_ingame_friend;

		[HideInInspector]
        public PlayerCharacter cur_friend;
        [HideInInspector]
        public Guardian cur_guardian;

        public Texture tex_empty_guardian; //<guardian 슬롯이 비어있을때 교체하는 텍스쳐
        public Texture tex_lock_rune; //<guardian 슬롯이 비어있고, 장착이 제한된 rune 슬롯인 경우 교체하는 텍스쳐
        public Texture tex_empty_rune; //<guardian 슬롯이 비어있고, 장착이 가능한 rune 슬롯인 경우 교체하는 텍스쳐

        public TextLabel txt_facebook_bonus_count;
        public TextLabel txt_facebook_suggest_text_2;

        /// <summary>
        /// Picks the tab-1 source: true lists SNS friends who have the app, false lists the
        /// server's recommended players.
        /// </summary>
        private bool kakao_friend = true;

        /// <summary>
        /// Set once the recommended list has loaded and never cleared here, so the request is sent
        /// once per panel instance.
        /// </summary>
        private bool ingame_recommend_loaded = false;
        /// <summary>
        /// Refreshed from the user's friend data on every SetTab call, including calls that return
        /// early.
        /// </summary>
        private int max_friend_count = 0;

        /// <summary>
        /// Told the tab index with phase 0 when MakeCharList starts and phase 1 when it finishes.
        /// </summary>
        private TA_InviteFriend tutorial_callback = null;

        /// UI_FriendInfo가 이미 Instance화 되있는지 체크하는 변수
        public static UI_FriendInfo instance{
            get{
                if(_instance==null){
                    GameObject obj = (GameObject)Instantiate(Resources.Load("ui/UI_FriendInfo",typeof(GameObject)));
                    _instance = obj.GetComponent<UI_FriendInfo>();
                    if(_instance!=null){
                        MainUI_AttachData.AttachToCamera(_instance);
                        obj.SetActive(true);
                        _instance.SendMessage("InitSingleton");
                    }
                }
                return _instance;
            }
        }

        /// 창이 생성될때 초기화 되는 것들
        private void InitSingleton(){
            // FadeIn and FadeOut in Show and Hide rely on this reference.
            popup_panel = GetComponent<PopupPanel>();
            // Undoes the activation done by the instance getter, so the panel stays hidden until
            // Show.
            gameObject.SetActive(false);
            loading.gameObject.SetActive(false);

            // Handlers are bound by method name, so these strings must match the handler methods
            // below.
            btn_close.SetCallback(gameObject, "OnBtnClose");
            foreach(var btn in slot_skills) btn.SetCallback(gameObject, "OnBtnSkillItem");
            foreach(var btn_deck in btn_guardians) btn_deck.SetCallback(gameObject, "OnBtnGuardians");
            btn_char.SetCallback(gameObject, "OnBtnPlayerCharacter");

            foreach(var btn_tab in tabs) btn_tab.SetCallback(gameObject, "OnTab");
            // Taken before any drag, so _RefreshCharModel and Process_RotateModel can rebuild the
            // rotation from this value.
            or_rotation = char_pos.localRotation;


            btn_kakao.SetCallback(gameObject, "OnBtnKakao");
            btn_recommend.SetCallback(gameObject, "OnBtnRecommend");
            btn_send_all.SetCallback(gameObject, "OnBtnSendAll");
            // The global version labels the SNS button for Facebook and uses sns_icons[1]; other
            // versions use the Kakao label and sns_icons[0].
            if(AppControl.instance.IsGlobalVersion()){
                ml_btn_kakao.text_id = "MENU_FRIENDS_BTN_FACEBOOK_FRIEND";
                icon_kakao.SetTexture(sns_icons[1]);
            }else{
                ml_btn_kakao.text_id = "MENU_FRIENDS_BTN_KAKAO_FRIEND";
                icon_kakao.SetTexture(sns_icons[0]);
            }
            
            btn_login_facebook.SetCallback(gameObject, "OnBtnLoginFacebook");
			// Counting from initialization means a Show within a minute uses the friend dictionary
			// already held; for example, Show 30 seconds later gives a 0.5 minute difference,
			// which is not over 1.0, so no request is sent.
			SetLastReqTimeIngameFriend();
        }

        /// <summary>
        /// Opens the panel on the in-game friend tab. It hides the main scene models, raises the
        /// input layer, fades in, and forces a list rebuild with SetTab(0, true) even when tab 0
        /// was already selected.
        /// </summary>
        public void Show(){
            // The reward amount from config is truncated to int; 12.9 shows as "x12".
            int ruby = (int)RefConfig.GetInstance().GetDouble("first_remap_facebook_reward_cash");
            facebook_login_cash.SetText("x" + ruby.ToString());

            // Returns the item template, the description slot and the Facebook prompt to their
            // hidden state before a rebuild.
            HideItem(item_source, slot_desc, item_facebook_login);
            
            // The badge is shown only for a positive count.
            if(GarriNexSandBox.instance.GetGameUserInfo().Friend.NewInvitationCount > 0) {
                invite_request_count.gameObject.SetActive(true);
                invite_request_count.SetText(GarriNexSandBox.instance.GetGameUserInfo().Friend.NewInvitationCount.ToString());
            } else {
                invite_request_count.gameObject.SetActive(false);
            }

            // Hides equipment info and destroys any character model left from the last visit.
            ShowCharInfo(false);
            // Clears the selected friend and closes any open description.
            InitData();

            // 이미 띄워진 캐릭터와 가디언을 제거함.
            MainControl.instance.GetCharModel().gameObject.SetActive(false);
            if (MainControl.instance.GetLeaderGuardianModel() != null) {
                MainControl.instance.GetLeaderGuardianModel().gameObject.SetActive(false);
            }
            
            // 가디언 장비 슬롯에 텍스쳐를 넣어주기 위해 텍스쳐를 미리 읽어둠.
            slots[slots.Length - 1].MakeStatOpen();

            // Raises the input layer and moves this panel onto it; Hide calls LayerDown to undo
            // this, so Show and Hide must be called in pairs.
            InputModule.LayerUp();
            BaseControl.SetInputLayer(transform, InputModule.layer);

            gameObject.SetActive(true);
            popup_panel.FadeIn();

            // true forces MakeCharList to run even if tab 0 was already selected.
            SetTab(0, true);
            if(AppControl.instance.IsGlobalVersion()) {
                text_send_all_info.SetText(MultiLangTable.GetString("MENU_FRIENDS_ABOUT_US_MSG"));
            } else {
                text_send_all_info.SetText(MultiLangTable.GetString("MENU_FRIENDS_ABOUT_KAKAO_MSG_1"));
            }
            
            char_light.gameObject.SetActive(true);
            // Cleared on each opening, so the login event in Hide only follows a tutorial that
            // ended during this visit.
            tutorial_end = false;

            BgManager.HideMainHud_Bottom();
        }

        /// <summary>
        /// Opens the panel like Show, but skips the reward label, the send-all text and the tab-0
        /// build, and goes straight to the recommended-player source of tab 1.
        /// </summary>
        public void Show_RecommendFriend() {
            HideItem(item_source, slot_desc, item_facebook_login);

            // 우편함 갯수 리셋
            if (GarriNexSandBox.instance.GetGameUserInfo().Friend.NewInvitationCount > 0) {
                invite_request_count.gameObject.SetActive(true);
                invite_request_count.SetText(GarriNexSandBox.instance.GetGameUserInfo().Friend.NewInvitationCount.ToString());
            } else {
                invite_request_count.gameObject.SetActive(false);
            }

            ShowCharInfo(false);
            InitData();

            // 이미 띄워진 캐릭터와 가디언을 제거함.
            MainControl.instance.GetCharModel().gameObject.SetActive(false);
            if (MainControl.instance.GetLeaderGuardianModel() != null) {
                MainControl.instance.GetLeaderGuardianModel().gameObject.SetActive(false);
            }

            // 가디언 장비 슬롯에 텍스쳐를 넣어주기 위해 텍스쳐를 미리 읽어둠.
            slots[slots.Length - 1].MakeStatOpen();

            InputModule.LayerUp();
            BaseControl.SetInputLayer(transform, InputModule.layer);

            gameObject.SetActive(true);
            popup_panel.FadeIn();

            char_light.gameObject.SetActive(true);
            
            BgManager.HideMainHud_Bottom();

            // Passing null skips the already-on-recommend check in OnBtnRecommend, so SetTab(1,
            // true) always runs here.
            OnBtnRecommend(null);
        }

        /// <summary>
        /// Closes the panel, destroys the models it created, and restores and re-animates the main
        /// scene character and leader guardian that Show hid.
        /// </summary>
        public void Hide(){
            // Matches the LayerUp in Show or Show_RecommendFriend.
            InputModule.LayerDown();
            // The object stays active until OnFadeEnd is called with a fade-out.
            popup_panel.FadeOut();

            // 생성했던 캐릭터가 있다면 지움
            if (cur_char_model != null) {
                Destroy(cur_char_model.gameObject);
                cur_char_model = null;
            }

            // 생성했던 가디언이 있다면 지움
            if (cur_guardian_model != null) {
                Destroy(cur_guardian_model.gameObject);
                cur_guardian_model = null;
            }
            // Turns the main character back on, since Show deactivated it.
            MainControl.instance.GetCharModel().gameObject.SetActive(true);
            if (MainControl.instance.GetLeaderGuardianModel() != null) {
                MainControl.instance.GetLeaderGuardianModel().gameObject.SetActive(true);
                // The leader guardian is told to follow the player character again after being
                // reactivated.
                MainControl.instance.GetLeaderGuardianModel().Start_FollowPC();
            }
            // This local hides the char_pos field and holds the main character's current position
            // instead.
            Transform char_pos = null;
            if (MainControl.instance.GetCharModel() != null) {
                char_pos = MainControl.instance.GetCharModel().GetCurPos();
            }
            if (char_pos != null) {
                MainControl.instance.GetCharModel().Start_Appear(char_pos);
            }
            BgManager.ShowMainHud_Bottom();

            // The login event is shown only if SetTutorialEnd ran since the last Show.
            if(tutorial_end) {
                UI_LoginEvent.Check_n_Show(true);
            }
        }

        /// <summary>
        /// Deactivates the panel only at the end of a fade-out; a finished fade-in leaves it
        /// active.
        /// </summary>
        private void OnFadeEnd(bool is_fade_out) {
            if (is_fade_out) {
                gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Coroutine that fills the list for selected_tab_index. It uses cached characters where it
        /// can, and otherwise requests the character and then the leader guardian for each account.
        /// A failed list request ends it early with yield break, which leaves that tab's list as it
        /// was, and MakeCharList then builds from the old contents.
        /// </summary>
        private IEnumerator PrepareFriends() {

            // 카카오는 5분 주기로 다시받는다
            if(!Application.isEditor && !HSPControl.instance.IsGuestLogin() && !AppControl.instance.IsGlobalVersion()) {
                DateTime last_loaded_kakao_friend = DateTime.Parse(HSPControl.instance.last_loaded_friend_time);
                TimeSpan diff = DateTime.UtcNow - last_loaded_kakao_friend;
                if(diff.TotalMinutes > 5.0) {
                    HSPControl.Job_LoadKakaoFriends load_kakao_friends = new HSPControl.Job_LoadKakaoFriends();
                    yield return StartCoroutine(load_kakao_friends.DoJob());
                    // Stored as a UTC string so the next check can subtract it from
                    // DateTime.UtcNow.
                    HSPControl.instance.last_loaded_friend_time = DateTime.UtcNow.ToString();
                }
            }

            //! 리스트뷰에 아이템을 만들고 보여주는 과정(친구리스트)
            // my info를 제일 앞으로 가져옴.
            PlayerCharacter my_pc = MainControl.instance.GetCharModel().char_data;
            // These two locals are shared by all three tab cases.
            Dictionary<string, FriendAccount> friend_list = null;
            PlayerCharacter pc_info = null;

            // One result dictionary is reused for every request and cleared before each one, so
            // the "result" key read after a yield belongs to the request just made.
            JsonDic result = new JsonDic();

            switch (selected_tab_index) {
                case 0:
                    // The list is requested only when more than a minute has passed since the last
                    // success; a failed request leaves the timestamp unchanged, so the next visit
                    // tries again.
                    TimeSpan diff = DateTime.UtcNow - last_req_time_ingame_friend;
                    if(diff.TotalMinutes > 1.0) {
                        result.Clear();
                        yield return GarriNexSandBox.instance.LoadIngameFriendListOnceReq(result);
                        if(result.GetString("result") != "ok") {
                            yield break;
                        }
                        SetLastReqTimeIngameFriend();
                    }

                    // Reads the in-game friend dictionary, whether it was refreshed just now or is
                    // the one already held.
                    friend_list = GarriNexSandBox.instance.GetGameUserInfo().Friend.IngameFriendList.data;
                    list_ingame_friend.Clear();

                    foreach (KeyValuePair<string, FriendAccount> account in friend_list) {
                        // A cache miss triggers the character request and, if that succeeds, the
                        // leader guardian request, followed by a second lookup. Unlike tabs 1 and
                        // 2, failures here are not added to list_error_user, so they are retried
                        // on every build.
                        pc_info = Friends.instance.GetPlayerCharacterByAccountId((string)account.Value.account_id);
                        if(pc_info == null) {
                            result.Clear();
                            yield return GarriNexSandBox.instance.LoadFriendInfoPlayerCharactersReq((string)account.Value.account_id, (string)account.Value.account_type, result);
                            if (result.GetString("result") == "ok") {
                                result.Clear();
                                yield return GarriNexSandBox.instance.LoadFriendInfoGuardianLeaderReq((string)account.Value.account_id, (string)account.Value.account_type, result);
                            }
                            pc_info = Friends.instance.GetPlayerCharacterByAccountId((string)account.Value.account_id);
                        }

                        // Accounts that still have no character after the requests are left out of
                        // the list.
                        if(pc_info == null) {
                            continue;
                        }

                        sFriendInfo friend_info = new sFriendInfo();
                        friend_info.pc_info = pc_info;
                        friend_info.leader_g = Friends.instance.GetFriendLeaderGuardian(pc_info.AccountId);

                        list_ingame_friend.Add(friend_info);
                    }
                    break;

                case 1:
                    result.Clear();
                    // Invitation data is requested before the recommendation list is built; if it
                    // fails, list_recommend_friend keeps its previous contents.
                    yield return GarriNexSandBox.instance.LoadIngameFriendInvitationListReq(result);
                    if(result.GetString("result") != "ok") {
                        yield break;
                    }

                    // The recommendation list request runs only on the first successful visit to
                    // tab 1.
                    if(!ingame_recommend_loaded) {
                        result.Clear();
                        yield return GarriNexSandBox.instance.GetIngameRecommendFriendListOnceReq(result);
                        if(result.GetString("result") != "ok") {
                            yield break;
                        }
                        ingame_recommend_loaded = true;
                    }

                    list_recommend_friend.Clear();

                    // SNS branch: lists friends who have the app installed, passing the fixed
                    // account type "hsp" to the requests.
                    if(kakao_friend) {
                        if(edge_btn_kakao != null)
                            edge_btn_kakao.gameObject.SetActive(true);
                        if(edge_btn_recommend != null)
                            edge_btn_recommend.gameObject.SetActive(false);

                        foreach(SNSFriend account in SNSFriends.friends_install) {
                            // Accounts that failed before are skipped without a new request.
                            if(list_error_user.Contains(account.GetAccountID())) {
                                continue;
                            }

                            pc_info = Friends.instance.GetPlayerCharacterByAccountId(account.GetAccountID());
                            if(pc_info == null) {
                                result.Clear();
                                yield return GarriNexSandBox.instance.LoadFriendInfoPlayerCharactersReq(account.GetAccountID(), "hsp", result);
                                if(result.GetString("result") == "ok") {
                                    result.Clear();
                                    yield return GarriNexSandBox.instance.LoadFriendInfoGuardianLeaderReq(account.GetAccountID(), "hsp", result);
                                    pc_info = Friends.instance.GetPlayerCharacterByAccountId(account.GetAccountID());
                                } else {
                                    // The failure is recorded; pc_info stays null, so this account
                                    // is not added.
                                    list_error_user.Add(account.GetAccountID());
                                }
                            }

                            if(pc_info != null) {
                                // 이미 친구 목록에 띄워진 경우 제외함.
                                string friend_key = string.Format("{0}:{1}", pc_info.AccountId, pc_info.AccountType);
                                FriendData friend_data = GarriNexSandBox.instance.GetGameUserInfo().Friend;
                                // Players who are already friends, have a pending invitation
                                // either way, or are the player themselves are left out.
                                if(friend_data.IngameFriendList.data.ContainsKey(friend_key)) {
                                    continue;
                                }

                                if(friend_data.InvitedFriendList.data.ContainsKey(friend_key)) {
                                    continue;
                                }

                                if(friend_data.InviterFriendList.data.ContainsKey(friend_key)) {
                                    continue;
                                }

                                // 나는 친구가 아님
                                if(pc_info.AccountId == my_pc.AccountId) {
                                    continue;
                                }

                                sFriendInfo friend_info = new sFriendInfo();
                                friend_info.pc_info = pc_info;
                                friend_info.leader_g = Friends.instance.GetFriendLeaderGuardian(pc_info.AccountId);

                                list_recommend_friend.Add(friend_info);
                            }
                        }
                    } else {
                        if(edge_btn_kakao != null)
                            edge_btn_kakao.gameObject.SetActive(false);
                        if(edge_btn_recommend != null)
                            edge_btn_recommend.gameObject.SetActive(true);

                        // Server recommendation branch: walks the recommended-player dictionary
                        // and keeps at most 20 players.
                        friend_list = GarriNexSandBox.instance.GetGameUserInfo().Friend.RecommendFriendList.data;
                        FriendData friend_data = GarriNexSandBox.instance.GetGameUserInfo().Friend;

                        foreach(KeyValuePair<string, FriendAccount> account in friend_list) {
                            if(list_error_user.Contains((string)account.Value.account_id)) {
                                continue;
                            }

                            pc_info = Friends.instance.GetPlayerCharacterByAccountId((string)account.Value.account_id);
                            if(pc_info == null) {
                                result.Clear();
                                yield return GarriNexSandBox.instance.LoadFriendInfoPlayerCharactersReq((string)account.Value.account_id, (string)account.Value.account_type, result);
                                if(result.GetString("result") == "ok") {
                                    result.Clear();
                                    yield return GarriNexSandBox.instance.LoadFriendInfoGuardianLeaderReq((string)account.Value.account_id, (string)account.Value.account_type, result);
                                } else {
                                    // The id is recorded on failure, but the cache lookup below
                                    // still runs, so a character cached by other means can still
                                    // be listed this time.
                                    list_error_user.Add((string)account.Value.account_id);
                                }

                                pc_info = Friends.instance.GetPlayerCharacterByAccountId((string)account.Value.account_id);
                            }

                            if(pc_info != null) {
                                // 이미 친구 리스트에 아이템이있는 플레이어는 pass 한다.

                                string friend_key = string.Format("{0}:{1}", pc_info.AccountId, pc_info.AccountType);
                                if(friend_data.IngameFriendList.data.ContainsKey(friend_key)) {
                                    continue;
                                }

                                if(friend_data.InvitedFriendList.data.ContainsKey(friend_key)) {
                                    continue;
                                }

                                if(friend_data.InviterFriendList.data.ContainsKey(friend_key)) {
                                    continue;
                                }

                                // 카카오 프렌드에 존재하는 플레이어
                                if(SNSFriends.GetAppFriend(pc_info.AccountId) != null) {
                                    continue;
                                }

                                // 나는 친구가 아님
                                if(pc_info.AccountId == my_pc.AccountId) {
                                    continue;
                                }

                                sFriendInfo friend_info = new sFriendInfo();
                                friend_info.pc_info = pc_info;
                                friend_info.leader_g = Friends.instance.GetFriendLeaderGuardian(pc_info.AccountId);

                                list_recommend_friend.Add(friend_info);
                                // Only players actually added count toward the cap of 20; skipped
                                // entries do not.
                                if(list_recommend_friend.Count >= 20) {
                                    break;
                                }
                            }
                        }
                    }
                    break;

                case 2:
                    result.Clear();
                    // Tab 2 always requests the invitation list again before reading the inviter
                    // dictionary.
                    yield return GarriNexSandBox.instance.LoadIngameFriendInvitationListReq(result);
                    if(result.GetString("result") != "ok") {
                        yield break;
                    }

                    friend_list = GarriNexSandBox.instance.GetGameUserInfo().Friend.InviterFriendList.data;
                    list_invite_request.Clear();

                    foreach (KeyValuePair<string, FriendAccount> account in friend_list) {
                        pc_info = Friends.instance.GetPlayerCharacterByAccountId((string)account.Value.account_id);
                        if (pc_info == null) {
                            result.Clear();
                            yield return GarriNexSandBox.instance.LoadFriendInfoPlayerCharactersReq((string)account.Value.account_id, (string)account.Value.account_type, result);
                            if (result.GetString("result") == "ok") {
                                result.Clear();
                                yield return GarriNexSandBox.instance.LoadFriendInfoGuardianLeaderReq((string)account.Value.account_id, (string)account.Value.account_type, result);
                            } else {
                                // A failed character request is recorded and the account is
                                // skipped right away.
                                list_error_user.Add((string)account.Value.account_id);
                                continue;
                            }
                            pc_info = Friends.instance.GetPlayerCharacterByAccountId((string)account.Value.account_id);
                        }

                        if (pc_info != null) {
                            // Also skips cached characters whose accounts failed earlier on
                            // another tab.
                            if(list_error_user.Contains(pc_info.AccountId)) {
                                continue;
                            }
                            sFriendInfo friend_info = new sFriendInfo();
                            friend_info.pc_info = pc_info;
                            friend_info.leader_g = Friends.instance.GetFriendLeaderGuardian(pc_info.AccountId);

                            list_invite_request.Add(friend_info);
                        }
                    }

                    // The badge shows how many invitations could be listed, which can be lower
                    // than the NewInvitationCount that Show displays.
                    if (list_invite_request.Count > 0) {
                        invite_request_count.gameObject.SetActive(true);
                        invite_request_count.SetText(list_invite_request.Count.ToString());
                    } else {
                        invite_request_count.gameObject.SetActive(false);
                    }
                    break;

                default:
                    yield break;
            }
        }

        public void SetTutorialCallback(TA_InviteFriend tc)
        {
            tutorial_callback = tc;
        }
        
        /// <summary>
        /// The Facebook prompt is a single scene object that is reused, so it is only hidden; list
        /// items came from Pool.Spawn and go back to the pool.
        /// </summary>
        public override void DeleteItem(ScrollBoardItem item) {
            if(item == this.item_facebook_login) {
                HideItem(item.transform);
            } else {
                Pool.Despawn(item.transform);
            }
        }

        /// 리스트뷰를 만든다.
        /// 리스트뷰를 처음 만들때는 Show()로 실행됨.
        private IEnumerator MakeCharList() {
            // Phase 0 tells the tutorial that a rebuild of this tab has started.
            if(tutorial_callback != null) {
                tutorial_callback.OnMakeCharList(selected_tab_index, 0);
            }
            // The description slot is parented under the selected item by OnSelChanged, so it is
            // moved back under the scroll root before the items are removed.
            ChildAttachData.AttachToParent(this.scroll_root.transform, this.slot_desc.gameObject);
            this.slot_desc.gameObject.SetActive(false);

            RemoveAllItems();
            // Blocks input to the panel while loading. Both LayerDown calls below match it, and
            // LayerDown still runs after PrepareFriends stops early, because this coroutine
            // carries on once the inner one finishes.
            InputModule.LayerUp();
            loading.gameObject.SetActive(true);

            // 허브에서 아바타 정보를 받아오는게 비동기적이므로 리스트뷰 생성을 여기서 시작함.
            yield return StartCoroutine(PrepareFriends());

            // 먼저 FriendInfo를 모두 받아옴, 요구사항 이벤트에서 연관된 데이터를 사용하기 때문
            sFriendInfo[] pc_list = null;
            switch (selected_tab_index) {
                case 0:
                    pc_list = list_ingame_friend.ToArray();
                    // For example, 12 loaded friends with a limit of 30 shows "12/30"; accounts
                    // without a loaded character are not counted.
                    text_friend_count.SetText(string.Format("{0}/{1}", pc_list.Length, max_friend_count));
                    break;

                case 1:
                    pc_list = list_recommend_friend.ToArray();
                    break;

                case 2:
                    pc_list = list_invite_request.ToArray();
                    break;

                default:
                    InputModule.LayerDown();
                    yield break;
            }

            // Only in-game friends count toward enabling send-all.
            bool have_send_energy = false;

            List<ScrollBoardItem> list_item = new List<ScrollBoardItem>();
            foreach (sFriendInfo fi in pc_list) {
                UI_FriendInfo_Item new_item = MakeNewItem();
                new_item.Setup(fi.pc_info, fi.leader_g);
                list_item.Add(new_item);

                if (selected_tab_index == 0 && fi.pc_info.CanSendEnergy) {
                    have_send_energy = true;
                }
            }

            if (have_send_energy) {
                frame_btn_send_all.SetShader(Shader.Find("DSCommon/UI/Basic"));
                btn_send_all.btn_enable = true;
            } else {
                frame_btn_send_all.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
                btn_send_all.btn_enable = false;
            }

            // 최대 슬롯 갯수보다 적우면 친구공간확장 슬롯 보여줌
            if (selected_tab_index == 0 && max_friend_count < (int)RefConfig.GetInstance().GetDouble("expending_max_ingame_friend_count")) {
                GameObject new_item_add_slot = Pool.Spawn(item_addslot.transform).gameObject;
                new_item_add_slot.gameObject.SetActive(true);
                ChildAttachData.AttachToParent(scroll_root, new_item_add_slot);

                UI_FriendInfo_Item script = new_item_add_slot.GetComponent<UI_FriendInfo_Item>();
                script.owner = this;
                script.slot_type = UI_FriendInfo_Item.SlotType.AddSlot;
                list_item.Add(script);
            }

            // FaceBook Login 버튼 추가
            if(AppControl.instance.IsGlobalVersion() && selected_tab_index == 1 && kakao_friend && 
                HSPCore.GetInstance().GetLoginType() != HSPCore.HSPLoginType.HSPLoginTypeFacebook) {
                // The Facebook prompt is appended only in the global version, on the SNS source of
                // tab 1, when the current login is not through Facebook.
                ChildAttachData.AttachToParent(this.scroll_root.transform, this.item_facebook_login.gameObject);
                this.item_facebook_login.gameObject.SetActive(true);
                list_item.Add(item_facebook_login);

                int ruby = (int)RefConfig.GetInstance().GetDouble("first_remap_facebook_reward_cash");
                txt_facebook_bonus_count.SetText("x" + ruby.ToString());
                // N0 formats the reward with group separators, so 1000 becomes "1,000" in an
                // English culture.
                txt_facebook_suggest_text_2.SetText(MultiLangTable.GetString("SUGGEST_FACEBOOK_LOGIN_TEXT_2", ruby.ToString("N0")));
            }

            // 모든 아이템을 다 만들고난 뒤 처리해야할 작업들
            items = list_item.ToArray();
            // Runs the base class layout pass over the items array that was just assigned.
            this.PostBuildItemList();
            this.slot_desc.cur_user_uid = 0;

            loading.gameObject.SetActive(false);
            // Matches the LayerUp at the start of this coroutine.
            InputModule.LayerDown();

            if(tutorial_callback != null) {
                // Phase 1 tells the tutorial that the list is built and GetFirstItem can return an
                // item.
                tutorial_callback.OnMakeCharList(selected_tab_index, 1);
            }
        }

        private void InitData(){
            // A null friend clears cur_friend and collapses any open description.
            SelectFriend(null);
            Check_n_Refresh();
        }

        /// 동적으로 아이템을 만드는 부분
        private UI_FriendInfo_Item MakeNewItem() {
            GameObject obj;
            // Spawns a pooled copy of the friend item template, which DeleteItem later returns to
            // the pool.
            obj = Pool.Spawn(this.item_source.transform).gameObject;
            obj.gameObject.SetActive(true);
            ChildAttachData.AttachToParent(this.scroll_root, obj);
            UI_FriendInfo_Item script = obj.GetComponent<UI_FriendInfo_Item>();
            // Gives the item a reference back to this panel.
            script.owner = this;
            return script;
        }

        public override void Update(){
            // Runs the scroll board's own update first, then slot taps, then model rotation; the
            // last two read the same touch events in the same frame.
            base.Update();
            ProcessInput();
            Check_n_Refresh();
            Process_RotateModel();
        }

        private void Check_n_Refresh(){
        }

        //! 리스트뷰의 스크롤 아이템이 선택됐을때의 동작
        protected override void OnSelChanged(ScrollBoardItem new_item){
            UI_FriendInfo_Item script = (UI_FriendInfo_Item)new_item;

            if(selected_item){
                selected_item.OnDeselected();
            }
            new_item.OnSelected();
            selected_item = new_item;

            // Selecting the add-slot clears the selection and opens no description.
            if(script.slot_type == UI_FriendInfo_Item.SlotType.AddSlot) {
                HideItem(slot_desc.transform);
                selected_item = null;
                return;
            }
            
            slot_desc.gameObject.SetActive(true);
            // The description slot is parented under the chosen item, and the item's target height
            // grows by the slot's height, so the list makes room below it; for example, 120 plus
            // 300 gives 420.
            ChildAttachData.AttachToParent(new_item.transform, slot_desc.gameObject);
            slot_desc.Setup(new_item as UI_FriendInfo_Item);
            new_item.target_height = script.item_height + slot_desc.GetHeight();
            
            // Resets the fade to hidden before fading in, so the description fades in again even
            // when it was already visible.
            slot_desc.SetFadeOut();
            slot_desc.FadeIn();

            // Asks the scroll board to scroll so the chosen item is at the top.
            force_scroll_to_item = new_item;
            force_scroll_to_top = true;

            SelectFriend(script.pc_data);
        }

        //! 리스트뷰의 스크롤 아이템에서 같은 슬롯을 선택됐을때의 동작
        protected override void OnSameSelClicked(){
            // Clicking the selected item again collapses its description and clears the selection.
            if(selected_item){
                HideItem(slot_desc.transform);
                selected_item.OnDeselected();
                selected_item = null;
            }
        }

        //! 스킬 슬롯을 선택했을 시의 동작
        private void OnBtnSkillItem(ButtonControl b) {
            // Icons without a skill do nothing.
            UI_Challenge_Skill_Icon skill_slot = b.GetComponent<UI_Challenge_Skill_Icon>();
            if(skill_slot.skill_data == null) {
                return;
            }

            // Deselects every equipment slot before a skill is shown or hidden.
            foreach(var slot in slots) {
                slot.OnDeselected();
            }

            // A second press on the same icon closes the skill description.
            if(skill_slot == selected_skill_slot) {
                if (skill_desc.gameObject.activeSelf) {
                    skill_desc.FadeOut();
                }
                selected_skill_slot = null;
                skill_slot.SetSelect(false);
            } else {
                if (selected_skill_slot != null) {
                    selected_skill_slot.SetSelect(false);
                }

                selected_skill_slot = skill_slot;
                skill_slot.SetSelect(true);

                if (skill_slot.skill_data != null) {
                    // Closes the other description panels so only the skill description is
                    // visible.
                    if (stat_desc.gameObject.activeSelf) {
                        stat_desc.FadeOut();
                    }
                    if (item_info_desc.gameObject.activeSelf) {
                        item_info_desc.FadeOut();
                    }
                    if(rune_desc.gameObject.activeSelf) {
                        rune_desc.FadeOut();
                    }

                    skill_desc.Setup(skill_slot.skill_data);
                    skill_desc.gameObject.SetActive(true);
                    skill_desc.FadeIn();
                }
            }
        }

        //! 가디언 버튼을 선택했을 시의 동작
        private void OnBtnGuardians(UI_Challenge_DeckButton d) {
            // Pressing the guardian already selected does nothing.
            if(selected_deck == d) {
                return;
            }

            if (selected_deck != null) {
                selected_deck.SetSelect(false);
            }

            item_info_desc.gameObject.SetActive(false);
            rune_desc.gameObject.SetActive(false);

            selected_deck = d;
            selected_deck.SetSelect(true);

            // Clearing cur_friend makes _RefreshCharModel build the guardian model instead of a
            // character.
            cur_friend = null;
            cur_guardian = d.g_data;

            int i = 0;
            // Equip slot numbers start at 1, so UI slot i shows equip slot i+1; with a maximum of
            // 3, UI slots 0 to 2 show equip slots 1 to 3. An empty slot shows the lock texture if
            // that slot is restricted, and the empty rune texture otherwise.
            for (; i < cur_guardian.GetMaxEquipSlot(); i++) {
                short slot_num = (short)(i + 1);
                GameItem target_item = cur_guardian.GetEquipedItem(slot_num);

                slots[i].gameObject.SetActive(true);

                if (target_item != null) {
                    slots[i].Setup(target_item);
                } else {
                    slots[i].MakeEmpty();
                    if(cur_guardian.IsLockEquipItemSlot(slot_num)) {
                        slots[i].board.SetTexture(tex_lock_rune);
                    } else {
                        slots[i].board.SetTexture(tex_empty_rune);
                    }
                }
            }

            // Goes on from where the loop above stopped and hides the remaining UI slots.
            for (; i < slots.Length; i++) {
                slots[i].gameObject.SetActive(false);
            }
            // 스킬
            for (int i2 = 0; i2 < 3; i2++) {
                SkillActive skill = cur_guardian.GetSkill(i2 + 1);
                if (skill != null) {
                    slot_skills[i2].Setup(skill);
                } else {
                    slot_skills[i2].MakeEmpty();
                }
            }
            // Rebuilds the model for this guardian and fills the guardian info panel.
            RefreshCharModel();
            SetSelectGuardianInfo();
        }

        private void OnBtnPlayerCharacter(UI_Challenge_DeckButton d) {
            if(selected_deck == d) {
                return;
            }
            if (selected_deck != null) {
                selected_deck.SetSelect(false);
            }

            // Shows every slot and empties all but the last one, which is the stat slot.
            foreach(var btn in slots) {
                btn.gameObject.SetActive(true);
                if(btn != slots[slots.Length - 1]) btn.MakeEmpty();
            }

            cur_friend = d.pc_data;
            cur_guardian = null;
            // Maps each equipment enum key to a UI slot index from 0 to 5; any other key keeps -1
            // and is skipped.
            Dictionary<short, GameItem> equips = cur_friend.GetEquips().GetEquips();
            foreach (KeyValuePair<short, GameItem> item in equips) {
                int equip_idx = -1;
                switch (item.Key) {
                    case (short)EquipCtrl.EquipSlot.EQUIP_HEAD_WEAPON:
                        equip_idx = 0;
                        break;
                    case (short)EquipCtrl.EquipSlot.EQUIP_ARMOR:
                        equip_idx = 1;
                        break;
                    case (short)EquipCtrl.EquipSlot.EQUIP_LEG_ACCESSORY:
                        equip_idx = 2;
                        break;
                    case (short)EquipCtrl.EquipSlot.EQUIP_HEAD_EXPENDITURE:
                        equip_idx = 3;
                        break;
                    case (short)EquipCtrl.EquipSlot.EQUIP_ARM_WEAPON:
                        equip_idx = 4;
                        break;
                    case (short)EquipCtrl.EquipSlot.EQUIP_ARM_ACCESSORY:
                        equip_idx = 5;
                        break;
                }

                if(equip_idx >= 0 && equip_idx < instance.slots.Length) {
                    slots[equip_idx].Setup(item.Value);
                }
            }

            // SetCharacterModel also sets selected_deck to btn_char; the line below then sets it
            // to the pressed button.
            SetCharacterModel(d.pc_data);

            selected_deck = d;
        }

        //! 창을 닫는 버튼의 동작
        private void OnBtnClose(ButtonControl b){
            Hide();
        }

        //! 카카오 버튼 선택
        private void OnBtnKakao(ButtonControl b) {
            // Does nothing if the SNS source is already active.
            if(this.kakao_friend == true) {
                return;
            }

            this.kakao_friend = true;
            if(edge_btn_kakao != null)
                edge_btn_kakao.gameObject.SetActive(true);
            if(edge_btn_recommend != null)
                edge_btn_recommend.gameObject.SetActive(false);

            SetTab(1, true);
        }

        //! Recommend 버튼 선택
        private void OnBtnRecommend(ButtonControl b) {
            // A button press is ignored if the recommendation source is already active, but a null
            // caller always gets through.
            if(this.kakao_friend == false && b != null) {
                return;
            }

            this.kakao_friend = false;
            if(edge_btn_kakao != null)
                edge_btn_kakao.gameObject.SetActive(false);
            if(edge_btn_recommend != null)
                edge_btn_recommend.gameObject.SetActive(true);

            SetTab(1, true);
        }

        private void OnBtnSendAll(ButtonControl b) {
            // Hands the current list items to the send-all pop-up and disables the button at once;
            // CheckSendEnergyState can enable it again.
            UI_Popup_SendEnergyAll.instance.Show(items);
            frame_btn_send_all.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
            btn_send_all.btn_enable = false;
        }

        private void OnTab(UI_Stage_Tab t) {
            // false means pressing the tab that is already selected does not rebuild the list.
            SetTab(t.tab_index, false);
        }

        public void SetTab(int index, bool immediately_refresh) {
            // Read before the early return, so even a press on the current tab refreshes the limit
            // used by IsMaxFriends.
            max_friend_count = GarriNexSandBox.instance.GetGameUserInfo().Friend.MaxFriendCount;

            if (selected_tab_index == index && immediately_refresh == false) {
                return;
            }

            selected_tab_index = index;

            for (int i = 0; i < tabs.Length; ++i) {
                if (i == index) {
                    tabs[i].SetSelect(true);
                    // The selected tab's frame gets render queue offset 52 and the others 51, so
                    // it is drawn after its neighbours.
                    tabs[i].frame_board.render_queue_offset = 52;
                } else {
                    tabs[i].SetSelect(false);
                    tabs[i].frame_board.render_queue_offset = 51;
                }
            }
            // Tab 0 shows the send-all bar and uses the matching clipper.
            if (index == 0) {
                root_send_all.gameObject.SetActive(true);
                clipper = scroll_clipper[1];
            } else {
                root_send_all.gameObject.SetActive(false);
                clipper = scroll_clipper[0];
            }

            if (index == 1) {
                // On tab 1 the title is shown only when the "renewal_guardian_ui" patch is
                // applied; the other tabs always show it.
                if (VersionConfig.IsPatchApplied("renewal_guardian_ui")) {
                    root_title.gameObject.SetActive(true);
                } else {
                    root_title.gameObject.SetActive(false);
                }
                
                root_add_friend.gameObject.SetActive(true);
            } else {
                root_title.gameObject.SetActive(true);
                root_add_friend.gameObject.SetActive(false);
            }

            // Each call starts a new MakeCharList coroutine, which clears and rebuilds the list.
            StartCoroutine(MakeCharList());
        }

        //! 캐릭터가 장착한 무기, 방어구, 액세서리를 보여주는 함수
        public void SetCharacterModel(PlayerCharacter pc_data) {
            // Empties every skill icon before filling them from the character's selected skills.
            foreach(var slot_skill in slot_skills) {
                slot_skill.MakeEmpty();
            }

            // 캐릭터가 선택한 스킬을 UI에 반영
            List<int> skills = pc_data.GetSkillSelected().GetSkills();
            int skill_count = 0;
            foreach(int skill_code in skills) {
                if(skill_code == 0) {
                    skill_count++;
                    continue;
                } else {
                    SkillActive skill_data = pc_data.GetSkillActive().FindSkill(skill_code);
                    if(skill_data.IsDefaultSkill()) {
                        continue;
                    }

                    slot_skills[skill_count].Setup(skill_data);
                    skill_count++;
                }                
            }

			foreach(var btn in slots) {
				btn.gameObject.SetActive(true);
			}

            // The friend, deck button and selection are set before RefreshCharModel, which reads
            // cur_friend.
            cur_friend = pc_data;

            btn_char.Setup(pc_data);
            btn_char.SetSelect(true);
            selected_deck = btn_char;

            // 캐릭터에 data를 넘김
            RefreshCharModel();
        }

        public void RefreshCharModel() {
            // Starts the model rebuild as a coroutine because the model is loaded asynchronously.
            StartCoroutine(_RefreshCharModel());
        }

        /// <summary>
        /// Destroys any current models, restores char_pos to or_rotation, then creates a character
        /// model from cur_friend or, if that is null, a guardian model from cur_guardian. It adds
        /// ModifyRenderQueue so the model is drawn in the panel's queue range.
        /// </summary>
        public IEnumerator _RefreshCharModel() {
            // 캐릭터에게 data를 넘김
            if (cur_char_model != null) {
                Destroy(cur_char_model.gameObject);
                cur_char_model = null;
            }

            if (cur_guardian_model != null) {
                Destroy(cur_guardian_model.gameObject);
                cur_guardian_model = null;
            }
            
            // Multiplying by the identity leaves or_rotation unchanged, so the model always starts
            // facing the same way.
            char_pos.localRotation = or_rotation * Quaternion.identity;

            ModifyRenderQueue script = null;

            if (cur_friend != null) {
                AssetLoadResult ar = new AssetLoadResult();
                yield return StartCoroutine(CharModel.CreateModel(cur_friend, ar));

                if (ar.obj_result != null) {
                    GameObject new_o = (GameObject)ar.obj_result;
                    cur_char_model = new_o.GetComponent<CharModel>();
                    cur_char_model.transform.position = char_pos.position;
                    cur_char_model.transform.parent = char_pos.transform;
                    cur_char_model.Start_Appear(char_pos);
                    script = cur_char_model.gameObject.AddComponent<ModifyRenderQueue>();
                }
                // Rotation input waits three seconds after a character build, even when loading
                // returned no object.
                rotate_wait_time = Time.time + 3.0f;

                // Only the character branch shows the equipment info panel.
                ShowCharInfo(true);
            } else if (cur_guardian != null) {
                AssetLoadResult ar = new AssetLoadResult();
                yield return StartCoroutine(GuardianModel.CreateModel(cur_guardian, ar));

                if (ar.obj_result != null) {
                    GameObject new_o = (GameObject)ar.obj_result;
                    cur_guardian_model = new_o.GetComponent<GuardianModel>();
                    cur_guardian_model.transform.position = char_pos.position;
                    // The guardian is scaled to 45% of its prefab scale; for example, 2.0 becomes
                    // 0.9.
                    cur_guardian_model.transform.localScale = cur_guardian_model.transform.localScale * 0.45f;
                    cur_guardian_model.transform.localRotation = Quaternion.Euler(0, 0, 0);
                    // Position and rotation are set before parenting, and assigning
                    // transform.parent keeps the world pose, so the model stays at char_pos and
                    // then turns with it.
                    cur_guardian_model.transform.parent = char_pos.transform;
                    cur_guardian_model.Start_Stand();

                    script = cur_guardian_model.gameObject.AddComponent<ModifyRenderQueue>();
                }
            }
            // Render queue settings apply to the model's children, use the NGUI base plus
            // char_render_queue_offset, and are put into effect by Reset.
            if (script != null) {
                script.children = true;
                script.queue_base = ModifyRenderQueue.QueueTag.NGUI;
                script.queue_offset = this.char_render_queue_offset;
                script.Reset();
            }
        }

        //! 선택한 가디언의 정보를 보여준다.
        public void SetSelectGuardianInfo() {
            // Does nothing when no guardian is selected, which leaves guardian_info in its last
            // state.
            if (cur_guardian != null) {
                guardian_info.gameObject.SetActive(true);

                guardian_name.SetText(cur_guardian.GetName());
                guardian_level.SetText(string.Format("Lv.{0}", cur_guardian.Level));

                // With the "guardian_evolve" patch the class type name and frame are shown;
                // otherwise the older guardian type is shown.
                if (VersionConfig.IsPatchApplied("guardian_evolve")) {
                    guardian_type.SetText(Guardian.GetGuardianClassTypeName(cur_guardian.GetGuardianClassType()));
                    guardian_type_icon.SetTexture(Guardian.GetGuardianClassTypeFrame(cur_guardian.GetGuardianClassType()));
                } else {
                    guardian_type.SetText(Guardian.GetGuardianTypeName(cur_guardian.GetGuardianType()));
                    guardian_type_icon.SetTexture(Guardian.GetGuardianTypeFrame(cur_guardian.GetGuardianType()));
                }

                guardian_cost.SetText(cur_guardian.GetCost().ToString());
                guardian_force.SetText(cur_guardian.GetGuardianAttack().ToString("N0"));
                guardian_shield.SetText(cur_guardian.GetGuardianShield().ToString("N0"));
                guardian_star.Setup(cur_guardian.GetGrade());
                // The enchant label is shown only above zero; a level of 3 shows "+3".
                if(cur_guardian.EnchantedLevel > 0) {
                    guardian_enchant.SetText(string.Format("+{0}", cur_guardian.EnchantedLevel));
                    guardian_enchant.gameObject.SetActive(true);
                } else {
                    guardian_enchant.gameObject.SetActive(false);
                }
            }
        }

        //! 리스트뷰의 아이템들에서 선택된 슬롯을 표시한다.
        public void SelectFriend(PlayerCharacter pc_data) {
            this.cur_friend = pc_data;

            // Passing null collapses any open description as well as clearing the friend.
            if(cur_friend == null) {
                if(selected_item != null) {
                    HideItem(slot_desc.transform);
                    selected_item.OnDeselected();
                    selected_item = null;
                }
            }
            // The description slot's buttons are updated on every call, whether a friend was set
            // or cleared.
            slot_desc.UpdateButton();
        }

        private UI_Equip_ItemSlot FindSlot(Collider col) {
            // Linear search over the equipment slots by collider; returns null if the collider
            // belongs to none of them.
            foreach(UI_Equip_ItemSlot script in slots) {
                if(script.col == col) {
                    return script;
                }
            }
            return null;
        }

        //! 입력처리, 장비 슬롯 선택 처리
        private void ProcessInput() {
            // A tap counts only when the touch goes down and comes up on the same slot collider. A
            // new slot closes every description and restores the previous slot; tapping the
            // current slot again closes its description.
            TouchData td;
            td = InputModule.SingleTouchDown();
            if(td != null) {
                Collider col = InputModule.HitCollider(td.pos);
                if(col != null) {
                    // Remembers the slot under the touch-down so the touch-up can check it is the
                    // same one.
                    down_slot = FindSlot(col);
                    if(down_slot != null) {
                        down_slot.OnDown();
                    }
                }
            }

            td = InputModule.SingleTouchUp();
            if(td != null) {

                Collider col = InputModule.HitCollider(td.pos);
                if(down_slot != null) {
                    if(col != null && down_slot.col == col) {
                        // A different slot was tapped: every description panel is hidden before
                        // the new one opens.
                        if(down_slot != cur_slot) {
                            stat_desc.gameObject.SetActive(false);
                            item_info_desc.gameObject.SetActive(false);
                            skill_desc.gameObject.SetActive(false);
                            rune_desc.gameObject.SetActive(false);

                            if(cur_slot != null) {
                                // A previous stat slot left closed is reopened, and a previous
                                // normal slot is deselected.
                                if (cur_slot.IsStatClose()) {
                                    cur_slot.MakeStatOpen();
                                } else if (cur_slot.IsNormal()) {
                                    cur_slot.OnDeselected();
                                }
                            }

                            if(down_slot.IsNormal()) {
                                // Runes open the rune description, and other items open the item
                                // description; the other panel is reset to its faded-out state
                                // first.
                                if (down_slot.game_item.GetItemType() == (short)ItemType.RUNE) {
                                    rune_desc.Setup(down_slot);
                                    rune_desc.gameObject.SetActive(true);
                                    item_info_desc.SetFadeOut();
                                    rune_desc.SetFadeOut();
                                    rune_desc.FadeIn();
                                } else {
                                    item_info_desc.Setup(down_slot);
                                    item_info_desc.gameObject.SetActive(true);
                                    item_info_desc.SetFadeOut();
                                    rune_desc.SetFadeOut();
                                    item_info_desc.FadeIn();
                                }
                                down_slot.OnSelected();
                                // Deselects the skill icons so the item selection is the only one
                                // highlighted.
                                foreach(var slot in this.slot_skills) {
                                    slot.SetSelect(false);
                                }
                            } else if (down_slot.IsStatOpen()) {
                                stat_desc.gameObject.SetActive(true);
                                stat_desc.SetExternalCharacter(this.cur_friend);
                                stat_desc.SetFadeOut();
                                stat_desc.FadeIn();
                                down_slot.MakeStatClose();
                            }
                            cur_slot = down_slot;
                        } else if(down_slot != null) {
                            // The same slot was tapped again, so cur_slot equals down_slot here,
                            // and the description it opened is closed.
                            if(cur_slot.IsNormal()) {
                                cur_slot.OnDeselected();
                                item_info_desc.FadeOut();
                                rune_desc.FadeOut();
                                cur_slot = null;
                            } else if (cur_slot.IsStatClose()) {
                                cur_slot.MakeStatOpen();
                                stat_desc.FadeOut();
                                cur_slot = null;
                            }
                        }
                    }

                    // OnUp runs on every release that followed a touch-down on a slot, wherever
                    // the touch ends.
                    down_slot.OnUp();
                    down_slot = null;
                }
            }
        }

        //! 캐릭터 모델 회전
        private void Process_RotateModel() {
            // Rotation input is ignored until rotate_wait_time has passed.
            if(rotate_wait_time > Time.time) {
                return;
            }
            TouchData td = InputModule.SingleTouchDown();
            if(td != null) {
                if(InputModule.HitCollider(rotate_area, td.pos)) {
                    rotating = true;
                    last_touch = td;
                }
            }
            td = InputModule.SingleTouchMove();
            if(td != null) {
                if(rotating) {
                    float xp = td.pos.x - last_touch.pos.x;
                    // A drag across the whole screen width turns the model 720 degrees; on a 1080
                    // px wide screen, dragging 270 px right lowers target_angle by 180.
                    target_angle -= xp * 720.0f / Screen.width;
                }
                last_touch = td;
            }

            td = InputModule.SingleTouchUp();
            if(td != null) {
                rotating = false;
            }

            // The rotation is reapplied only when the angle has changed, always composed on
            // or_rotation.
            if(target_angle != cur_angle) {
                cur_angle = target_angle;
                char_pos.localRotation = or_rotation * Quaternion.Euler(0, cur_angle, 0);
            }
        }

        public void SetSelectCharOwnerInfo(string account_id, string char_name, string char_level) {
            // 캐릭터 사진 처리
            SNSFriend search_app_friend = SNSFriends.GetAppFriend(account_id);
            if(search_app_friend != null) {
                owner_picture.gameObject.SetActive(true);
                owner_picture.Setup(search_app_friend.GetProfileImageUrl(), search_app_friend.GetProfileImageFilePath());
            } else {
                owner_picture.gameObject.SetActive(false);
            }
            // The name is split into text blocks and shortened with an ellipsis if it does not
            // fit.
            cur_char_name.SetTextBlocks(TextLabel.MakeTextBlocks(char_name));
            cur_char_name.MakeLetters();
            cur_char_name.SetTextEllipsis();
            cur_char_level.SetText(char_level);
        }

        public void ShowCharInfo(bool b) {
            // true shows the equipment info and hides the empty-list message; false does the
            // opposite and also destroys the character model.
            if(b) {
                equip_info.gameObject.SetActive(true);
                text_message.gameObject.SetActive(false);
            } else {
                equip_info.gameObject.SetActive(false);
                text_message.gameObject.SetActive(true);
                if (cur_char_model != null) {
                    Destroy(cur_char_model.gameObject);
                    cur_char_model = null;
                }
            }

            // Every description panel and the guardian info are hidden in both cases.
            stat_desc.gameObject.SetActive(false);
            item_info_desc.gameObject.SetActive(false);
            skill_desc.gameObject.SetActive(false);
            guardian_info.gameObject.SetActive(false);
            rune_desc.gameObject.SetActive(false);
        }

        public void ResetInGameFriends() {
            // Clears the in-game list and forces a rebuild of tab 0; the one-minute limit in
            // PrepareFriends still decides whether the server is asked again.
            list_ingame_friend.Clear();
            SetTab(0, true);
        }

        public void ResetRecommendFriends() {
            // 리스트 숨기고, 재정리 하도록함.
            list_recommend_friend.Clear();
            SetTab(1, true);
        }

        public void ResetInviteRequest() {
            // Clears the invitation list and forces a rebuild of tab 2, which always requests
            // invitations again.
            list_invite_request.Clear();
            SetTab(2, true);
        }

        public int GetTabIndex() {
            return selected_tab_index;
        }

        public bool IsMaxFriends() {
            // Compares the limit read at the last SetTab with the current size of the friend
            // dictionary, so the result is true when they are equal.
            if(max_friend_count <= GarriNexSandBox.instance.GetGameUserInfo().Friend.IngameFriendList.data.Count) {
                return true;
            }
            return false;
        }

        public UI_FriendInfo_Item GetFirstItem() {
            // Returns null when no list has been built yet, the list is empty, or the first item
            // is not a UI_FriendInfo_Item.
            if(items == null) {
                return null;
            }

            if(items.Length <= 0) {
                return null;
            }

            return items[0] as UI_FriendInfo_Item;
        }

        public void SetTutorialEnd() {
            // Read by Hide, which then opens the login event pop-up.
            tutorial_end = true;
        }

		public void SetLastReqTimeIngameFriend() {
			// Calling this restarts the one-minute wait before PrepareFriends requests the in-game
			// friend list again.
			last_req_time_ingame_friend = DateTime.UtcNow;
		}

        public void RefreshInGameFriendCount() {
            // Counts every entry in the friend dictionary, while MakeCharList counts only the
            // friends whose character loaded.
            text_friend_count.SetText(string.Format("{0}/{1}", GarriNexSandBox.instance.GetGameUserInfo().Friend.IngameFriendList.data.Count, max_friend_count));
        }

        public void CheckSendEnergyState() {
            // Recomputes the send-all state from the built items; only tab 0 items with a
            // character that can receive energy enable it.
            bool have_send_energy = false;

            if (items != null) {
                foreach (UI_FriendInfo_Item script in items) {
                    if (selected_tab_index == 0 && script.pc_data != null && script.pc_data.CanSendEnergy) {
                        have_send_energy = true;
                    }
                }
            }

            if (have_send_energy) {
                frame_btn_send_all.SetShader(Shader.Find("DSCommon/UI/Basic"));
                btn_send_all.btn_enable = true;
            } else {
                frame_btn_send_all.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
                btn_send_all.btn_enable = false;
            }
        }

        /// <summary>
        /// Waits for the account remap to Facebook to finish, then rebuilds tab 1, which rechecks
        /// the login type that decides whether the Facebook prompt is shown.
        /// </summary>
        public IEnumerator OnBtnLoginFacebook(ButtonControl b) {
            yield return HSPControl.instance.RemapToFacebook();
            SetTab(1, true);
        }
    }
}
