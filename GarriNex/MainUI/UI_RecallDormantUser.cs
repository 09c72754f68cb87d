/*
 * Shows a pop-up board listing friends who have been inactive for a set number of days, so the
 * player can invite them back and claim event rewards. The board is created once from a prefab and
 * then hidden until Show is called. Show fills the reward slots and starts a coroutine that
 * refreshes the friend data, sorts each friend into the list or leaves them out, and spawns one
 * pooled row per friend that stays. Each raised input layer is lowered again, either when the
 * coroutine ends or fails, or when the fade-out finishes.
 */
using TelteLor.UI;
using GarriNex.Popup;
using GarriNex.SNS;
using GarriNex.SandBox;

using TelteLor;
using TelteLor.Scene;
using TelteLor.UI;
using TelteLor.MiniJSON;

using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace GarriNex.MainUI
{
    public class UI_RecallDormantUser : ScrollBoardControl
    {
        private const int dormancy_day = 15;
        private const int wait_time_hour = 24;

        /// <summary>
        /// Created lazily by the instance getter and kept for the rest of the session.
        /// </summary>
        private static UI_RecallDormantUser _instance = null;
        public static UI_RecallDormantUser instance
        {
            get
            {
                // On first access, the prefab is loaded from Resources, attached to the camera and
                // activated so that InitSingleton can run, and InitSingleton then deactivates it
                // again. Until Show is called, the board stays hidden.
                if (_instance == null)
                {
                    var new_obj = Instantiate(Resources.Load("ui/UI_RecallDormantUser", typeof(GameObject))) as GameObject;
                    _instance = new_obj.GetComponent<UI_RecallDormantUser>();
                    if (_instance != null)
                    {
                        MainUI_AttachData.AttachToCamera(_instance);
                        new_obj.SetActive(true);
                        // InitSingleton is private, so SendMessage is how it gets called from the
                        // static getter.
                        _instance.SendMessage("InitSingleton");
                    }
                }

                return _instance;
            }
        }

        public AlphaFader alpha_fader;
        public MeshSprite loading;
        public UI_RecallDormant_RewardInfo[] rewards;
        public UI_RecallDormantUser_Item item_source;
        public ButtonControl btn_close;
        public Texture tex_empty_guardian;

        private void InitSingleton()
        {
            btn_close.SetCallback(gameObject, "OnBtnClose");
            // item_source is only a template for Pool.Spawn, so it is kept hidden itself.
            item_source.gameObject.SetActive(false);
            gameObject.SetActive(false);
        }

        /// <summary>
        /// A fade-out lowers the input layer that Show raised and hides the board. A fade-in
        /// changes nothing here.
        /// </summary>
        void OnFadeEnd(bool is_fade_out)
        {
            if (is_fade_out)
            {
                InputModule.LayerDown();
                gameObject.SetActive(false);
            }
        }

        [HideInInspector]
        public int dormant_day;
        public EventInfo dormant_event_info;
        public void Show()
        {
            // Calling Show again while the board is open does nothing, so the input layer is not
            // raised twice.
            if (this.gameObject.activeSelf == true)
                return;

            user = GarriNexSandBox.instance.GetGameUserInfo();
            dormant_event_info = UI_MovetoRecallEvent.instance.GetNextEvent();
            // The dormancy threshold is copied into a field, so the filtering in _PrepairFriends
            // reads dormant_day rather than the constant.
            dormant_day = dormancy_day;

            gameObject.SetActive(true);
            alpha_fader.FadeIn();
            InputModule.LayerUp();
            // Gives the board's controls the layer that was just raised, so they keep taking input
            // while lower layers are blocked.
            BaseControl.SetInputLayer(transform, InputModule.layer);
            loading.gameObject.SetActive(true);
            SetupReward();
            // The friend list loads asynchronously, and the loading sprite shows until the
            // coroutine turns it off.
            StartCoroutine(_PrepairFriends());
            SetupPackageInfo();
        }

        [HideInInspector]
        public List<UI_RecallDormantUser_Item> list_item = new List<UI_RecallDormantUser_Item>();
        List<DormantFriendInfo> list_ingame_app_friend = new List<DormantFriendInfo>();
        private DateTime last_req_time_ingame_friend;
        private DateTime last_req_time_dormancyinfos;
        private GameUser user;
        /// <summary>
        /// Takes a row from the pool, activates it, parents it under scroll_root and sets this
        /// board as its owner, so the row can reach it.
        /// </summary>
        private UI_RecallDormantUser_Item MakeNewItem()
        {
            var new_item_obj = Pool.Spawn(item_source.transform).gameObject;

            new_item_obj.gameObject.SetActive(true);
            ChildAttachData.AttachToParent(scroll_root, new_item_obj);

            var item = new_item_obj.GetComponent<UI_RecallDormantUser_Item>();
            item.owner = this;

            return item;
        }

        public void Hide()
        {
            alpha_fader.FadeOut();
        }

        private void OnBtnClose(ButtonControl b)
        {
            Hide();
        }

        /// <summary>
        /// Holds everything one row needs. info is the server's invitation record for the friend,
        /// or null if no invitation exists yet.
        /// </summary>
        public class DormantFriendInfo
        {
            public EventInfo evnt_info;
            public PlayerCharacter pc_info;
            public Friends.FriendGuardian leader_g;
            public UserDormancyFriendInvitationInfo info;
            /// <summary>
            /// Returns false once 24 hours have passed since SentTime. Otherwise it returns true
            /// and writes the remaining time as hh:mm:ss. For example, an invitation sent 20h 30m
            /// ago gives 24h − 20h30m = 3h30m, which becomes "03:30:00".
            /// </summary>
            public bool CheckGetRemainTime(out string remain_time)
            {
                remain_time = string.Empty;
                TimeSpan status_time = new TimeSpan(wait_time_hour, 0, 0);
                TimeSpan diff = DateTime.UtcNow - info.SentTime;
                TimeSpan result = status_time - diff;
                if (result.TotalSeconds <= 0f)
                    return false;

                remain_time = string.Format("{0:00}:{1:00}:{2:00}", result.Hours, result.Minutes, result.Seconds);
                return true;
            }
        }

        /// <summary>
        /// First clears every slot, then fills slots in table order, one per reward record.
        /// Example: with 3 slots and 5 records, the loop stops after 3. With 3 slots and 1 record,
        /// slot 0 is shown and slots 1–2 are hidden by the trailing loop.
        /// </summary>
        void SetupReward()
        {
            foreach (var it in rewards)
                it.Clear();

            int index = 0;
            foreach (var it in RefDormancyFriendEventReward.GetInstance()._table_data.Values)
            {
                rewards[index].Setup(it);
                rewards[index].Show();

                index++;
                if (index >= rewards.Length)
                    break;
            }

            for (; index < rewards.Length; index++)
                rewards[index].Hide();
        }

        /// <summary>
        /// Refreshes the friend data, keeping each request within a time limit. It then picks the
        /// friends to list and builds the rows. A failed friend or character request shows an error
        /// popup, lowers the input layer and ends the coroutine early.
        /// </summary>
        IEnumerator _PrepairFriends()
        {
            InputModule.LayerUp();
            RemoveAllItems();

            // The SNS friend list is reloaded only on a device, for a logged-in non-guest on a
            // non-global build, and only when the stored load time is more than 5 minutes old.
            if (Application.isEditor == false && HSPControl.instance.IsGuestLogin() == false&&AppControl.instance.IsGlobalVersion()==false)
            {
                var last_loaded_kakao_friend = DateTime.Parse(HSPControl.instance.last_loaded_friend_time);
                var diff = DateTime.UtcNow - last_loaded_kakao_friend;
                if (diff.TotalMinutes > 5)
                { 
                    var load_kakao_friends = new HSPControl.Job_LoadKakaoFriends();
                    yield return StartCoroutine(load_kakao_friends.DoJob());
                    // The time is stored as a UTC string, and DateTime.Parse above reads it back
                    // on the next open.
                    HSPControl.instance.last_loaded_friend_time = DateTime.UtcNow.ToString();
                }

            }
            list_ingame_app_friend.Clear();
            list_item.Clear();
            // The same JsonDic receives each response, so it is cleared before every request.
            var result = new JsonDic();
            PlayerCharacter pc_info = null;
            var friend_list = GarriNexSandBox.instance.GetGameUserInfo().Friend.IngameFriendList.data;


            var ingdiff = DateTime.UtcNow - last_req_time_ingame_friend;
            // The in-game friend list is requested at most once a minute. The timestamp is updated
            // only after an "ok" reply, so a failure will retry on the next open.
            if (ingdiff.TotalMinutes > 1)
            {
                result.Clear();
                yield return GarriNexSandBox.instance.LoadIngameFriendListOnceReq(result);

                if (result.GetString("result") != "ok")
                {
                    InputModule.LayerDown();
                    UI_Popup.Spawn_CommonSendReqError(result.GetString("result"));
                    yield break;
                }
                last_req_time_ingame_friend = DateTime.UtcNow;
            }

            var diff_dormancy = DateTime.UtcNow - last_req_time_dormancyinfos;
            if (diff_dormancy.TotalMinutes >= 1)
            {
                result.Clear();
                yield return GarriNexSandBox.instance.LoadDormancyFriendInvitationListReq(result);
                // A failed invitation-list request is only logged. Filtering then goes on with
                // whatever invitation data the user already holds.
                if (result.GetString("result") != "ok")
                {
                    Debug.Log(result.GetString("result"));
                }
            }


            UserDormancyFriendInvitation info = user.GetUserDormancyFriendInvitation();

            // The patch flag decides the source. If it is on, every SNS friend who has installed
            // the app is checked. If it is off, the in-game friend list is used, keeping only
            // friends who are also SNS app friends.
            if (VersionConfig.IsPatchApplied("kakao_dormancy_friend_invitation_event"))
            {
                foreach (var snsf in SNSFriends.friends_install)
                {
                    pc_info = Friends.instance.GetPlayerCharacterByAccountId(snsf.GetAccountID());
                    // If the character is not cached, its data and leader guardian are fetched and
                    // it is looked up again. The guardian request runs only if the character
                    // request succeeded.
                    if (pc_info == null)
                    {
                        result.Clear();
                        yield return GarriNexSandBox.instance.LoadFriendInfoPlayerCharactersReq(snsf.GetAccountID(), "hsp", result);
                        if (result.GetString("result") == "ok")
                        {
                            result.Clear();
                            yield return GarriNexSandBox.instance.LoadFriendInfoGuardianLeaderReq(snsf.GetAccountID(), "hsp", result);
                        }
                        else
                        {
                            InputModule.LayerDown();
                            UI_Popup.Spawn_CommonSendReqError(result.GetString("result"));
                            yield break;
                        }
                        pc_info = Friends.instance.GetPlayerCharacterByAccountId(snsf.GetAccountID());
                    }



                    // Dormancy is measured from LastEnergyChargedTime. For example, a value 16
                    // days ago gives diffa.Days = 16, and 16 ≥ 15 counts as dormant.
                    TimeSpan diffa = DateTime.UtcNow - pc_info.LastEnergyChargedTime;
                    var dormanc_info = info.GetInvitationInfo(pc_info.AccountId, pc_info.AccountType);

                    // A friend with an invitation record is listed if the invitation is still
                    // running or completed, or if they are dormant. Other records are dropped.
                    if (dormanc_info != null)
                    {
                        var friend_info = new DormantFriendInfo();
                        friend_info.pc_info = pc_info;
                        friend_info.leader_g = Friends.instance.GetFriendLeaderGuardian(pc_info.AccountId);
                        friend_info.evnt_info = dormant_event_info;
                        if (dormanc_info.Status == UserDormancyFriendInvitationInfo.INVITE_COMPLETED ||
                            dormanc_info.Status == UserDormancyFriendInvitationInfo.INVITE_INVITATING ||
                            diffa.Days >= dormant_day)
                        {


                            friend_info.info = dormanc_info;
                            list_ingame_app_friend.Add(friend_info);
                        }

                    }
                    else
                    {
                        // A friend with no record is listed only if dormant, with no event info,
                        // and the row will offer the send button.
                        if (diffa.Days >= dormant_day)
                        {
                            var friend_info = new DormantFriendInfo();
                            friend_info.pc_info = pc_info;
                            friend_info.leader_g = Friends.instance.GetFriendLeaderGuardian(pc_info.AccountId);
                            friend_info.evnt_info = null;
                            friend_info.info = dormanc_info;
                            list_ingame_app_friend.Add(friend_info);
                        }
                    }
                }
            }
            else
            {
                // Same selection rules as the patched branch, with the account id and type taken
                // from each in-game friend entry.
                foreach (var v in friend_list)
                {

                    pc_info = Friends.instance.GetPlayerCharacterByAccountId((string)v.Value.account_id);
                    if (pc_info == null)
                    {
                        result.Clear();
                        yield return GarriNexSandBox.instance.LoadFriendInfoPlayerCharactersReq((string)v.Value.account_id, (string)v.Value.account_type, result);
                        if (result.GetString("result") == "ok")
                        {
                            result.Clear();
                            yield return GarriNexSandBox.instance.LoadFriendInfoGuardianLeaderReq((string)v.Value.account_id, (string)v.Value.account_type, result);
                        }
                        else
                        {
                            InputModule.LayerDown();
                            UI_Popup.Spawn_CommonSendReqError(result.GetString("result"));
                            yield break;
                        }
                        pc_info = Friends.instance.GetPlayerCharacterByAccountId((string)v.Value.account_id);
                    }

                    var snsfriend = SNSFriends.GetAppFriend(pc_info.AccountId);
                    if (snsfriend != null)
                    {
                        TimeSpan diffa = DateTime.UtcNow - pc_info.LastEnergyChargedTime;
                        var dormanc_info = info.GetInvitationInfo(pc_info.AccountId, pc_info.AccountType);

                        if (dormanc_info != null)
                        {
                            var friend_info = new DormantFriendInfo();
                            friend_info.pc_info = pc_info;
                            friend_info.leader_g = Friends.instance.GetFriendLeaderGuardian(pc_info.AccountId);
                            friend_info.evnt_info = dormant_event_info;
                            if (dormanc_info.Status == UserDormancyFriendInvitationInfo.INVITE_COMPLETED ||
                                dormanc_info.Status == UserDormancyFriendInvitationInfo.INVITE_INVITATING ||
                                diffa.Days >= dormant_day)
                            {


                                friend_info.info = dormanc_info;
                                list_ingame_app_friend.Add(friend_info);
                            }

                        }
                        else
                        {
                            if (diffa.Days >= dormant_day)
                            {
                                var friend_info = new DormantFriendInfo();
                                friend_info.pc_info = pc_info;
                                friend_info.leader_g = Friends.instance.GetFriendLeaderGuardian(pc_info.AccountId);
                                friend_info.evnt_info = null;
                                friend_info.info = dormanc_info;
                                list_ingame_app_friend.Add(friend_info);
                            }
                        }
                    }
                }
            }
            // Friends whose challenge is already completed are still collected, but no row is
            // built for them.
            foreach (var fi in list_ingame_app_friend)
            {
                if (fi.info != null)
                {
                    if (fi.info.Status == UserDormancyFriendInvitationInfo.CHALLENGE_COMPLETED)
                        continue;
                }

                var new_item = MakeNewItem();
                new_item.Setup(fi);
                list_item.Add(new_item);
            }

            // The base scroll board reads items, so it must be assigned before PostBuildItemList
            // lays out the rows.
            items = list_item.ToArray();
            PostBuildItemList();
            loading.gameObject.SetActive(false);
            InputModule.LayerDown();
        }


        void SetupPackageInfo()
        {
        }
    }

}
