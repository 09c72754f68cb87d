/*
 * Draws one row of the dormant-friend board and drives that friend's invitation through its steps:
 * send, countdown, claimable reward, reward claimed. Setup fills the row from a DormantFriendInfo
 * and calls RefreshPhaseControl, which shows the control for the current invitation status. While
 * an invitation runs, Update refreshes the countdown, and when it expires the row goes back to the
 * send state. The button coroutines call the server and, on success, rebuild the invitation record
 * locally, so the row changes without a reload. UI_RecallDormant_RewardInfo fills one reward slot
 * of the parent board from a reward table record.
 */
using TelteLor.UI;
using GarriNex.SandBox;
using GarriNex.Popup;

using TelteLor;
using TelteLor.Scene;
using TelteLor.UI;
using TelteLor.MiniJSON;

using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using GarriNex.MainUI;
using GarriNex.SNS;


namespace GarriNex.MainUI
{
    public class UI_RecallDormantUser_Item : ScrollBoardItem
    {
        public MeshSprite guardian_icon;
        public MeshSprite star;
        public TextLabel txt_guardian_enchant;

        public TextLabel txt_level;
        public TextLabel txt_user_name;
        public MeshSprite user_icon;
        public PictureControl user_pic;
        public MeshSprite sns_icon;
        public TextLabel txt_last_access_time;
        public Texture[] sns_icons;
        public Texture[] char_icons;

        public ButtonControl btn_send_req;

        public TextLabel txt_remain_time;
        public ButtonControl btn_reward;
        public FrameBoard board_btn_reward;
        public PlayerCharacter pc_data;
        public Guardian g_data;
        private UI_RecallDormantUser.DormantFriendInfo friend_info;
        /// <summary>
        /// 0 turns the countdown updates off. Any other value is the Time.time at which Update may
        /// refresh the countdown.
        /// </summary>
        private float next_updat_time;

        void Awake()
        {
            // The callbacks are named methods on this object. OnBtnSendPackage and
            // OnBtnReceiveReward are coroutines that take the pressed button.
            btn_send_req.SetCallback(gameObject, "OnBtnSendPackage");
            btn_reward.SetCallback(gameObject, "OnBtnReceiveReward");
        }

        private void AllHide()
        {
            btn_send_req.gameObject.SetActive(false);
            txt_remain_time.gameObject.SetActive(false);
            btn_reward.gameObject.SetActive(false);
        }

        /// <summary>
        /// Hides every control and then shows only the one that fits the status. No record means
        /// the send button. Invitating means the countdown. Invite completed means an active reward
        /// button. Challenge completed means a grayscale, disabled reward button. Any other status
        /// leaves all three hidden.
        /// </summary>
        public void RefreshPhaseControl()
        {
            AllHide();
            if(friend_info.info == null)
            {
                btn_send_req.gameObject.SetActive(true);
            }
            else
            {
                
                switch (friend_info.info.Status)
                {
                    case UserDormancyFriendInvitationInfo.INVITE_INVITATING:
                        {
                            // The first text is drawn straight away below, and Update takes over
                            // once a second has passed.
                            next_updat_time = Time.time + 1f;
                            txt_remain_time.gameObject.SetActive(true);
                            RefreshRewardReaminTime();
                        }
                        break;
                    case UserDormancyFriendInvitationInfo.INVITE_COMPLETED:
                        {
                            btn_reward.btn_enable = true;
                            board_btn_reward.SetShader(Shader.Find("DSCommon/UI/Basic"));
                            btn_reward.gameObject.SetActive(true);
                        }
                        break;
                    case UserDormancyFriendInvitationInfo.CHALLENGE_COMPLETED:
                        {
                            btn_reward.btn_enable = false;
                            board_btn_reward.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
                            btn_reward.gameObject.SetActive(true);
                        }
                        break;
                }
            }
        }
        /// <summary>
        /// Resets the timer before RefreshPhaseControl can start it again, so a reused pooled row
        /// does not keep the previous friend's countdown.
        /// </summary>
        public void Setup(UI_RecallDormantUser.DormantFriendInfo friendinfo)
        {
            next_updat_time = 0f;
            friend_info = friendinfo;

            var leader_guardian = friend_info.leader_g;
            var chr = friend_info.pc_info;

            // Without a leader guardian, the row shows the board's placeholder texture and hides
            // the stars and enchant label.
            if (leader_guardian == null)
            {
                guardian_icon.SetTexture(UI_RecallDormantUser.instance.tex_empty_guardian);
                star.gameObject.SetActive(false);
                txt_guardian_enchant.gameObject.SetActive(false);
            }
            else
            {
                guardian_icon.SetTexture(leader_guardian.GetIconTexturePath(), AssetType.etc);
                // The star sprite is repeated once per grade level.
                star.SetRepeatCount(leader_guardian.GetGrade());
                if (leader_guardian.EnchantedLevel != 0)
                {
                    txt_guardian_enchant.gameObject.SetActive(true);
                    txt_guardian_enchant.SetText(string.Format("+{0}", leader_guardian.EnchantedLevel));
                }
                else
                {
                    txt_guardian_enchant.gameObject.SetActive(false);
                }
            }


            if (Application.isEditor == false && HSPControl.instance.IsGuestLogin() == false)
            {
                var friend_sns_account = SNS.SNSFriends.GetAppFriend(chr.AccountId);//여기서 null체크를 하는 이유는 DormantEvent때만 null이 나올수있다.
                //카카오에서 친구리스트를 갱신하고 이벤트까지는 최대 2초정도의 시간이 있는데
                //이동하기 버튼을 누르지게 되면 친구리스트갱신을 판단하지 않고 가져오고 
                //그리고 친구리스트에 없는 응답자가 있게 되어 null이 발생하게 된다.
                /*어쩔수 없이 친구가 null인체크는 사진처리 이미지에서만 다음과 같이 해주도록 하겠다*/
                if (friend_sns_account != null)
                {
                    user_pic.Setup(friend_sns_account.GetProfileImageUrl(), friend_sns_account.GetProfileImageFilePath());//친구이미지
                    txt_user_name.SetTextBlocks(TextLabel.MakeTextBlocks(friend_sns_account.GetNickname()));//계정닉네임
                    txt_level.SetText(string.Format("lv.{0}", chr.Level.ToString("N0")));
                    sns_icon.gameObject.SetActive(true);
                    if (friend_sns_account.GetFriendType() == SNSFriendType.Kakao)//플랫폼아이콘
                    {
                        sns_icon.SetTexture(sns_icons[0]);
                    }
                    else if (friend_sns_account.GetFriendType() == SNSFriendType.Facebook)//플랫폼아이콘
                    {
                        // Only Kakao and Facebook get an icon. For any other friend type, sns_icon
                        // stays active with whatever texture it had.
                        sns_icon.SetTexture(sns_icons[1]);
                    }
                }
                else
                {
                    txt_level.SetText(string.Format("lv.{0}", chr.Level.ToString("N0")));
                    txt_user_name.SetTextBlocks(TextLabel.MakeTextBlocks(chr.Name));//유령닉네임
                    // Class is 1-based here: class 1 uses char_icons[0].
                    user_icon.SetTexture(char_icons[chr.Class - 1]);//남아있는 플레이어 캐릭터 정보로 캐릭터얼굴
                    sns_icon.gameObject.SetActive(false);
                }
            }
            else
            {
                // In the editor, or for a guest login, no SNS data is read, and the row uses only
                // the character's own data.
                user_icon.SetTexture(char_icons[chr.Class - 1]);//남아있는 플레이어 캐릭터 정보로 캐릭터얼굴
                txt_user_name.SetTextBlocks(TextLabel.MakeTextBlocks(chr.Name));//유령닉네임
                txt_level.SetText(string.Format("lv.{0}", chr.Level.ToString("N0")));
                sns_icon.gameObject.SetActive(false);
            }

            

            // MakeLetters runs first so that SetTextEllipsis can cut a long name to fit. The color
            // is set after both.
            txt_user_name.MakeLetters();
            txt_user_name.SetTextEllipsis();
            txt_user_name.SetColor(new Color(0.745f, 0.5764f, 0.396f));


            TimeSpan diffa = DateTime.UtcNow - friend_info.pc_info.LastEnergyChargedTime;
            // The largest non-zero unit picks the format. Example: 2 days 3 hours uses TIME_1 with
            // (2, 3). 0 days 5 hours 10 minutes uses TIME_2 with (5, 10). 40 minutes uses TIME_3
            // with (40).
            if (diffa.Days > 0)
            {
                txt_last_access_time.SetText(string.Format(MultiLangTable.GetString("MENU_FRIENDS_LAST_LOGIN_TIME_1"), diffa.Days, diffa.Hours));
            }
            else if (diffa.Days == 0 && diffa.Hours > 0)
            {
                txt_last_access_time.SetText(string.Format(MultiLangTable.GetString("MENU_FRIENDS_LAST_LOGIN_TIME_2"), diffa.Hours, diffa.Minutes));
            }
            else
            {
                txt_last_access_time.SetText(string.Format(MultiLangTable.GetString("MENU_FRIENDS_LAST_LOGIN_TIME_3"), diffa.Minutes));
            }
            RefreshPhaseControl();
        }
        /// <summary>
        /// Once the 24-hour window has passed, the record is cleared and the timer stopped, so
        /// RefreshPhaseControl goes back to the send button.
        /// </summary>
        void RefreshRewardReaminTime()
        {
            string remain_time;
            if (friend_info.CheckGetRemainTime(out remain_time))
            {
                txt_remain_time.SetText( remain_time);
            }
            else
            {
                next_updat_time = 0f;
                friend_info.info = null;
                RefreshPhaseControl();
            }
        }

        void Update()
        {
            // Only a row whose invitation is still running, with the timer on, updates. Other rows
            // return straight away.
            if (next_updat_time == 0f || friend_info.info == null || friend_info.info.Status != UserDormancyFriendInvitationInfo.INVITE_INVITATING)
                return;

            if (next_updat_time > Time.time)
            {
                return;
            }

            RefreshRewardReaminTime();

        }

        #region 카카오관련함수
        /// <summary>
        /// Callbacks given to SendImageMessage. Setting kakao_result ends the wait loop in
        /// _SendPresent.
        /// </summary>
        public void OnKakaoSendComplete()
        {
            kakao_result = "complete";
            Debug.Log("Kakao SendMessage Success! (energy)");
        }

        public void OnKakaoSendError(string status, string message)
        {
            // Stored as "status:message", which the error branch of _SendPresent splits on ':'.
            kakao_result = string.Format("{0}:{1}", status, message);
        }

        string kakao_result;

        /// <summary>
        /// Sends an image message to the friend through Kakao and waits for a callback, or gives up
        /// after 10 seconds. Failures only produce a log line or a popup, and the caller goes on
        /// either way.
        /// </summary>
        IEnumerator _SendPresent(UI_RecallDormantUser.DormantFriendInfo friend_info)
        {
            // Cleared first so that a result from an earlier send cannot end this wait.
            kakao_result = null;
            // fi is used only in the blocked-message popup; when it is null the character name is shown.
            var fi = SNSFriends.GetAppFriend(friend_info.pc_info.AccountId);

            Dictionary<string, string> meta_info = new Dictionary<string, string>();

            meta_info["message"] = MultiLangTable.GetString("MENU_FRIEND_SEND_PRESENT_KAKAO_MSG");
            meta_info["sender_nick"] = SNSLocalUser.GetNickname();
            /* 카카오톡으로 메시지를 통해서 앱으로 들어왔을 경우 특정 로직을 수행하기 위해 쿼리 스트링을 담아서 보낸다. */
            meta_info["executeurl"] = "kakao_sender_id=" + HSPControl.instance.GetAccountID() + "&kakao_action=message";
            string kakao_image = "kakao/kakao_image_02.jpg";

            KakaoNativeExtension.Instance.SendImageMessage(
                                    "2344",
                                    friend_info.pc_info.AccountId,
                                kakao_image,
                                string.Empty,
                                meta_info,
                                OnKakaoSendComplete, OnKakaoSendError);

            float waitting_time = Time.time + 10f;
            // Checks every 0.1 seconds. Once the 10-second deadline passes, the timeout marker
            // ends the loop without another wait.
            while (kakao_result == null)
            {
                if (waitting_time < Time.time)
                {
                    kakao_result = "kakao_time_out";
                }
                else
                {
                    yield return new WaitForSeconds(0.1f);
                }
            }


            if (kakao_result == "complete")
            {
                //성공
            }
            else if (kakao_result == "kakao_time_out")
            {
                Debug.LogWarning("SendFriendEnergy - TimeOut.. ");
            }
            else
            {
                /*
                * 실패사유
                * -16 	여러 채널로 메시지를 보낼 수 없는 사용자일 경우에 에러
                * -501 	메신저로 유저에게 메시지를 전송할 수 없는 상태일 경우
                *       1. 앱 미설치 2. 메신저 메시지 차단 3. 기기 오프라인 상태 등
                */
                var kakao_error = kakao_result.Split(':');
                // A -16 status or a "Receiver blocked messages" message leads to the friendly
                // popup. Any other error shows the raw status and message.
                if (kakao_error[0] == "-16" || kakao_error[1] == "Receiver blocked messages")
                {
                    var msg = string.Format(MultiLangTable.GetString("POPUP_FRIENDS_SEND_PRESENT_BUT_NOT_KAKAO"), fi != null ? fi.GetNickname() : friend_info.pc_info.Name);
                    UI_Popup.Spawn_CommonConfirm(msg);
                }
                else
                {
                    UI_Popup.Spawn_CommonAlert( string.Format("[Status] : {0} , [Message] : {1}", kakao_error[0], kakao_error[1]));
                }
            }
        }
        #endregion

        #region 코루틴버튼관련함수
        /// <summary>
        /// The invitation counts as sent once the server accepts it. The message result is not
        /// checked before the row switches to the countdown.
        /// </summary>
        IEnumerator OnBtnSendPackage(ButtonControl b)
        {
            InputModule.LayerUp();
            var result = new JsonDic();
            var time = DateTime.UtcNow;
            yield return GarriNexSandBox.instance.InviteDormancyFriendReq(friend_info.pc_info.AccountId, friend_info.pc_info.AccountType, result);//초대요청
            if (result.GetString("result") == "ok")
            {
                yield return StartCoroutine(_SendPresent(this.friend_info));//초대요청한 친구에게 선물함보내기로.
                next_updat_time = 0f;
                JsonDic accdic = new JsonDic();
                accdic.Add("friend_account_id", friend_info.pc_info.AccountId);
                accdic.Add("friend_account_type", friend_info.pc_info.AccountType);
                // Builds the record locally from the same keys the server data uses. sent_time is
                // now, so the countdown starts at "24:00:00" and runs down to zero.
                double status = UserDormancyFriendInvitationInfo.INVITE_INVITATING;
                accdic.Add("status", status);
                accdic.Add("sent_time", DateTime.UtcNow.ToString());
                var new_info = new UserDormancyFriendInvitationInfo();
                new_info.Parse(accdic);
                this.friend_info.info = new_info;
                RefreshPhaseControl();
                RefreshRewardReaminTime();
                // The next countdown update is set one second ahead, since RefreshRewardReaminTime
                // has just drawn it.
                next_updat_time = Time.time + 1f;
            }
            else
            {
                InputModule.LayerDown();
                UI_Popup.Spawn_CommonSendReqError(result.GetString("result"));
                yield break;
            }
            InputModule.LayerDown();
        }
        /// <summary>
        /// On a successful reward claim, the record is rebuilt with CHALLENGE_COMPLETED. It keeps
        /// the original account id, type and sent time, so the row switches to the grayscale,
        /// disabled button.
        /// </summary>
        IEnumerator OnBtnReceiveReward(ButtonControl b)
        {
            InputModule.LayerUp();
            var result = new JsonDic();
            yield return GarriNexSandBox.instance.GetDormancyFriendInvitationEventSendRewardReq(friend_info.pc_info.AccountId, friend_info.pc_info.AccountType, result);//보상요청
            if (result.GetString("result") == "ok")
            {

                JsonDic accdic = new JsonDic();
                accdic.Add("friend_account_id", this.friend_info.info.FriendAccountId);
                accdic.Add("friend_account_type", this.friend_info.info.FriendAccountType);
                double status = UserDormancyFriendInvitationInfo.CHALLENGE_COMPLETED;
                accdic.Add("status", status);
                accdic.Add("sent_time", this.friend_info.info.SentTime.ToString());
                var new_info = new UserDormancyFriendInvitationInfo();
                new_info.Parse(accdic);
                this.friend_info.info = new_info;
                RefreshPhaseControl();

            }
            else
            {
                InputModule.LayerDown();
                UI_Popup.Spawn_CommonSendReqError(result.GetString("result"));
                yield break;
            }
            InputModule.LayerDown();
            yield break;
        }

        #endregion
    }

    /// <summary>
    /// One reward slot on the dormant-friend board. SetupReward calls Clear, then Setup and Show,
    /// or Hide.
    /// </summary>
    public class UI_RecallDormant_RewardInfo : MonoBehaviour
    {
        public TextLabel txt_name;
        public TextLabel txt_count;
        public MeshSprite icon;

        /// <summary>
        /// Hides only the child labels and icon. The slot object itself stays active until Show or
        /// Hide.
        /// </summary>
        public void Clear()
        {
            txt_name.gameObject.SetActive(false);
            txt_count.gameObject.SetActive(false);
            icon.gameObject.SetActive(false);
        }
        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Returns null for any type other than coin or ruby. Setup calls it only in those two
        /// cases.
        /// </summary>
        string GetRewardIcon(int reward_type)
        {
            switch (reward_type)
            {
                case PurchaseType.Coin:
                    return "shop_gold_05";
                case PurchaseType.Ruby:
                    return "shop_ruby_04";
            }
            return null;
        }
        /// <summary>
        /// Coin and ruby show the amount from reward_param1 with thousands separators: 1500 coins
        /// become "1,500" plus the coin name. An item reward looks up reward_param1 in RefItems and
        /// shows the count from reward_param2.
        /// </summary>
        public void Setup(RefDormancyFriendEventReward.RefDormancyFriendEventReward_Record reward)
        {
            txt_name.gameObject.SetActive(true);
            icon.gameObject.SetActive(true);

            RefItems.RefItems_Record refitem = null;
            switch (reward.reward_type)
            {
                case PurchaseType.Coin:
                    {
                        icon.SetTexture(GetRewardIcon(reward.reward_type), AssetType.etc);
                        txt_name.SetText(string.Format("{0} {1}", reward.reward_param1.ToString("N0"), MultiLangTable.GetString("SHOP_CATEGORY_NAME_COIN")));
                        txt_count.gameObject.SetActive(false);
                    }
                    break;
                case PurchaseType.Ruby:
                    {
                        icon.SetTexture(GetRewardIcon(reward.reward_type), AssetType.etc);
                        txt_name.SetText(string.Format("{0} {1}", reward.reward_param1.ToString("N0"), MultiLangTable.GetString("SHOP_CATEGORY_NAME_RUBY")));
                        txt_count.gameObject.SetActive(false);
                    }
                    break;
                case InventoryType.Item:
                    // If the item id is not in the table, the name and icon stay active with
                    // whatever they held before, and the count stays hidden from Clear.
                    if (RefItems.instance._table_data.TryGetValue(reward.reward_param1, out refitem))
                    {
                        icon.SetTexture(refitem.item_icon, AssetType.etc);
                        txt_name.SetText(RefGameText.GetName(refitem.ref_id));
                        txt_count.gameObject.SetActive(true);
                        txt_count.SetText(string.Format("x {0}", string.Format(MultiLangTable.GetString("SHOP_ITEM_COUNT"), reward.reward_param2.ToString("N0"))));
                    }
                    break;
            }
        }
    }

}
