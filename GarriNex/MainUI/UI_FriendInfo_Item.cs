/*
 * Drives one row of the friend list: its per-tab buttons, the friend and guardian display, and the
 * send-energy, invite and accept actions. UI_FriendInfo supplies the current tab, shared textures
 * and error list. Setup stores pc_data and the shown guardian, and each action later reads the
 * account id and type from pc_data. Sending energy asks the server first. For an SNS friend
 * outside bulk mode, it then sends an image message and polls a field that the SNS callbacks set.
 * Bulk sending starts with SetAutoSendMode, which routes results to UI_Popup_SendEnergyAll instead
 * of single popups and the panel's own state check.
 */
using TelteLor;
using TelteLor.Scene;
using TelteLor.UI;
using GarriNex.Popup;
using GarriNex.SandBox;
using GarriNex.SNS;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace GarriNex.MainUI
{
    public class UI_FriendInfo_Item : ScrollBoardItem
    {
        /// <summary>
        /// Height the row returns to on select, deselect and despawn.
        /// </summary>
        public float item_height = 0f;

        public FrameBoard board;
        public MeshSprite char_icon;
        public MeshSprite guardian_icon;
        public MeshSprite guardian_type;
        public MeshSpriteArray guardian_star;
        public TextLabel guardian_enchant_level;

        public TextLabel guardian_level;
        public Transform guardian_icon_info;
        public TextLabel char_name;
        public TextLabel char_level;

        public PictureControl account_picture;
        public MeshSprite account_picture_image;
        public MeshSprite kakao_icon;
        public TextLabel last_time;

        public TextLabel send_energy_point;
        public FrameBoard frame_btn_send_energy;
        public ButtonControl btn_send_energy;
        public ButtonControl btn_request_friend;
        public ButtonControl btn_ok;

        public TextLabel txt_request;

        /// <summary>
        /// Indexed by character class minus one, so class 1 uses element 0; class must be at least
        /// 1.
        /// </summary>
        public Texture[] char_icons;
        /// <summary>
        /// Element 0 is the normal board and element 1 the selected board.
        /// </summary>
        public Texture[] board_texs;
        /// <summary>
        /// Indexed by SNS friend type: 0 and 1 match the two types checked in Setup.
        /// </summary>
        public Texture[] sns_icons;

        [HideInInspector]
        public PlayerCharacter pc_data = null;

        public Guardian friend_guardian = null;

        public SlotType slot_type = SlotType.Normal;

        public Vector3 scale_request_txt = Vector3.zero;

        /// <summary>
        /// An AddSlot row opens the friend-slot purchase popup when selected, instead of switching
        /// to the selected board.
        /// </summary>
        public enum SlotType
        {
            Normal,
            AddSlot,
        }

        public override void OnSelected()
        {
            target_height = item_height;


            switch (slot_type)
            {
                case SlotType.Normal:
                    board.SetTexture(board_texs[1]);
                    break;
                case SlotType.AddSlot:
                    UI_Popup_Buy.Spawn_ExpandFriendSlot();
                    break;
            }
        }

        public override void OnDeselected()
        {
            target_height = item_height;

            switch (slot_type)
            {
                case SlotType.Normal:
                    board.SetTexture(board_texs[0]);
                    break;
                case SlotType.AddSlot:
                    break;
            }
        }

        /// <summary>
        /// Restores the height and the normal board and stops any alpha fade, so a pooled row comes
        /// back in its default look.
        /// </summary>
        void OnPool_Despawn()
        {
            target_height = item_height;
            board.SetTexture(board_texs[0]);
            RenderBase.EndAlphaFading(this.transform);
        }

        /// <summary>
        /// Deactivates the row once a fade-out ends; a fade-in changes nothing here.
        /// </summary>
        void OnFadeEnd(bool is_fade_out)
        {
            if (is_fade_out == true)
            {
                gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Sets the button layout first, by tab: 0 shows send energy, 1 the friend request button
        /// and 2 the accept button, and each binds its handler by name. Then it fills the guardian
        /// block, the name, the last time and the SNS identity. Each path sets every part it shows,
        /// so a pooled row keeps no earlier data, except the SNS icon texture for a friend type
        /// other than the two checked.
        /// </summary>
        public void Setup(PlayerCharacter pc, Guardian fg)
        {
            switch (UI_FriendInfo.instance.GetTabIndex())
            {
                // 동료
                case 0:
                    btn_send_energy.SetCallback(gameObject, "OnBtnSendEnergy");
                    btn_send_energy.gameObject.SetActive(true);
                    btn_request_friend.gameObject.SetActive(false);
                    btn_ok.gameObject.SetActive(false);

                    // A friend who cannot get energy now gets a grayscale, disabled button.
                    if (pc.CanSendEnergy == true)
                    {
                        frame_btn_send_energy.SetShader(Shader.Find("DSCommon/UI/Basic"));
                        btn_send_energy.btn_enable = true;
                    }
                    else
                    {
                        frame_btn_send_energy.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
                        btn_send_energy.btn_enable = false;
                    }

                    // Shows the reward from config, truncated to int, so a value of 25.0 shows
                    // "+25". SNS friends read a separate config key.
                    if (SNSFriends.GetAppFriend(pc.AccountId) != null)
                        send_energy_point.SetText(string.Format("+{0}", (int)GarriNex.SandBox.RefConfig.GetInstance().GetDouble("energy_for_sns_friend")));
                    else
                        send_energy_point.SetText(string.Format("+{0}", (int)GarriNex.SandBox.RefConfig.GetInstance().GetDouble("energy_for_friend")));
                    break;

                // 권유 친구
                case 1:
                    // 영어 버전은 "+20"을 출력한 상황에서 버튼의 문구가 "친구 찾기"라서 텍스트 스케일을 줄입니다.
                    if(TelteLor.UI.MultiLangTable.GetCurLanguage() == TelteLor.UI.MultiLangType.ENGLISH)
                        this.txt_request.transform.localScale = this.scale_request_txt;

                    btn_request_friend.SetCallback(gameObject, "OnBtnRequestFriend");
                    btn_send_energy.gameObject.SetActive(false);
                    btn_request_friend.gameObject.SetActive(true);
                    btn_ok.gameObject.SetActive(false);
                    break;

                // 요청 친구
                case 2:
                    btn_ok.SetCallback(gameObject, "OnBtnOk");
                    btn_send_energy.gameObject.SetActive(false);
                    btn_request_friend.gameObject.SetActive(false);
                    btn_ok.gameObject.SetActive(true);
                    break;
            }

            this.pc_data = pc;
            this.friend_guardian = fg;

            // With no guardian, the info block hides and the shared empty texture is shown. The
            // enchant label appears only above +0.
            if (friend_guardian != null)
            {
                guardian_icon.SetTexture(friend_guardian.GetIconTexturePath(), AssetType.etc);
                guardian_icon_info.gameObject.SetActive(true);
                guardian_level.SetText(string.Format("LV.{0}", friend_guardian.Level));
                guardian_type.SetTexture(Guardian.GetGuardianTypeFrame(this.friend_guardian.GetGuardianType()), AssetType.etc);
                
                if (friend_guardian.EnchantedLevel > 0)
                {
                    guardian_enchant_level.gameObject.SetActive(true);
                    guardian_enchant_level.SetText(string.Format("+{0}", friend_guardian.EnchantedLevel));
                }
                else
                    guardian_enchant_level.gameObject.SetActive(false);
                guardian_star.Setup(friend_guardian.GetGrade());
            }
            else
            {
                guardian_icon_info.gameObject.SetActive(false);
                guardian_icon.SetTexture(UI_FriendInfo.instance.tex_empty_guardian);
            }

            char_name.SetText(pc.Name);
            char_level.SetText("Lv." + pc.Level);

            // Time since LastEnergyChargedTime picks the text. For example, 2 days 5 hours shows
            // days and hours, 0 days 3 hours shows hours and minutes, and anything under an hour
            // shows only minutes.
            TimeSpan diff = DateTime.UtcNow - pc.LastEnergyChargedTime;

            if (diff.Days > 0)
            {
                last_time.SetText(string.Format(MultiLangTable.GetString("MENU_FRIENDS_LAST_LOGIN_TIME_1"), diff.Days, diff.Hours));
            }
            else if (diff.Days == 0 && diff.Hours > 0)
            {
                last_time.SetText(string.Format(MultiLangTable.GetString("MENU_FRIENDS_LAST_LOGIN_TIME_2"), diff.Hours, diff.Minutes));
            }
            else
                last_time.SetText(string.Format(MultiLangTable.GetString("MENU_FRIENDS_LAST_LOGIN_TIME_3"), diff.Minutes));

            char_name.SetCheckClipperAtBuildLetter(true);

            // The SNS lookup runs only outside the editor and for non-guest logins. Otherwise the
            // class icon and the game name are used.
            if (Application.isEditor == false && HSPControl.instance.IsGuestLogin() == false)
            {
                var app_friend = SNSFriends.GetAppFriend(pc.AccountId);

                // An SNS friend gets the profile picture and SNS nickname. A non-SNS friend stops
                // the picture update and gets the class icon and game name.
                if (app_friend != null)
                {
                    account_picture.Setup(app_friend.GetProfileImageUrl(), app_friend.GetProfileImageFilePath());

                    char_name.SetTextBlocks(TextLabel.MakeTextBlocks(app_friend.GetNickname()));
                    kakao_icon.gameObject.SetActive(true);

                    if (app_friend.GetFriendType() == SNSFriendType.Kakao)
                    {
                        kakao_icon.SetTexture(sns_icons[0]);
                    }
                    else if (app_friend.GetFriendType() == SNSFriendType.Facebook)
                    {
                        kakao_icon.SetTexture(sns_icons[1]);
                    }
                }
                else
                {
                    account_picture.StopUpate();
                    char_name.SetTextBlocks(TextLabel.MakeTextBlocks(pc.Name));
                    char_icon.SetTexture(char_icons[pc.Class - 1]);
                    kakao_icon.gameObject.SetActive(false);
                }

                // Letters are rebuilt after the text blocks change, then cut with an ellipsis to
                // fit.
                char_name.MakeLetters();
                char_name.SetTextEllipsis();
                char_name.SetColor(new Color(0.745f, 0.5764f, 0.396f));
            }
            else
            {
                char_icon.SetTexture(char_icons[pc.Class - 1]);
                char_name.SetTextBlocks(TextLabel.MakeTextBlocks(pc.Name));
                char_name.MakeLetters();
                char_name.SetTextEllipsis();
                char_name.SetColor(new Color(0.745f, 0.5764f, 0.396f));

                kakao_icon.gameObject.SetActive(false);
            }

        }

        public override void Update()
        {
            base.Update();
        }

        /// <summary>
        /// Null while an SNS send is pending. Once the send ends, it holds "complete",
        /// "status:message" or "kakao_time_out".
        /// </summary>
        private string kakao_result;

        public void OnKakaoSendComplete()
        {
            kakao_result = "complete";
            Debug.Log("Kakao SendMessage Success! (energy)");
        }

        public void OnKakaoSendError(string status, string message)
        {
            kakao_result = string.Format("{0}:{1}", status, message);
        }

        /// <summary>
        /// True while this row is sending as part of a bulk send. Every exit from SendEnergy clears
        /// it, so a later tap counts as a single send.
        /// </summary>
        private bool auto_send = false;
        
        public void SetAutoSendMode()
        {
            auto_send = true;
        }


        /// <summary>
        /// Each exit path calls InputModule.LayerDown exactly once to match the LayerUp at the
        /// start, so input is never left blocked. After a server ok, the energy button is grayed
        /// out on every path. On failure the button stays as it is, and a bulk send is told to
        /// stop.
        /// </summary>
        private IEnumerator SendEnergy()
        {
            InputModule.LayerUp();
            var result = new TelteLor.MiniJSON.JsonDic();

            yield return GarriNexSandBox.instance.SendEnergyToIngameFriend(pc_data.AccountId, pc_data.AccountType, result);

            if (result.GetString("result") == "ok")
            {
                UserQuest.Check_n_Complete(801, 0, 0);
                // The global version skips the SNS message.
                if(AppControl.instance.IsGlobalVersion())
                {
                    InputModule.LayerDown();
                }
                else
                {
                    SNSFriend friend = SNSFriends.GetAppFriend(pc_data.AccountId);

                    if (friend != null && auto_send == false)
                    {
                        // If the receiver blocks messages or pc_data forbids a message, the energy
                        // was still sent. The user is told it went without a message, and the
                        // button is disabled.
                        if (friend.IsMessageBlocked() || pc_data.CanSendKakaoMessage == false)
                        {
                            InputModule.LayerDown();
                            string msg = string.Format(MultiLangTable.GetString("POPUP_FRIENDS_SEND_ENERGY_BUT_NOT_KAKAO"), friend.GetNickname());

                            if (auto_send == true)
                                UI_Popup_SendEnergyAll.instance.SetDesc(msg, true);
                            else
                                UI_Popup.Spawn_CommonConfirm(msg);

                            frame_btn_send_energy.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
                            btn_send_energy.btn_enable = false;

                            auto_send = false;

                            yield break;
                        }

                        // Cleared before sending so the wait loop below sees only this send's
                        // callbacks.
                        kakao_result = null;

                        var meta_info = new Dictionary<string, string>();
                        meta_info["message"] = MultiLangTable.GetString("MENU_FRIEND_SEND_ENERGY_KAKAO_MSG");
                        meta_info["sender_nick"] = SNSLocalUser.GetNickname();
                        meta_info["executeurl"] = "kakao_sender_id=" + HSPControl.instance.GetAccountID() + "&kakao_action=message";

                        string kakao_image = "kakao/kakao_image_02.jpg";

                        KakaoNativeExtension.Instance.SendImageMessage("1271", pc_data.AccountId, kakao_image, string.Empty, meta_info, OnKakaoSendComplete, OnKakaoSendError);

                        // Polls every 0.1 s for up to 10 s. The deadline is checked before each
                        // wait, so after the timeout the loop ends whatever the callbacks do
                        // later.
                        float waitting_time = Time.time + 10.0f;
                        while (kakao_result == null)
                        {
                            if (waitting_time < Time.time)
                            {
                                kakao_result = "kakao_time_out";
                            }
                            else
                                yield return new WaitForSeconds(0.1f);
                        }

                        InputModule.LayerDown();

                        if (kakao_result == "complete")
                        {

                        }
                        else if (kakao_result == "kakao_time_out")
                        {
                            Debug.LogWarning("SendFriendEnergy - TimeOut.. ");
                        }
                        else
                        {
                            // The error text is "status:message" from OnKakaoSendError. Either of
                            // the two checks below leads to the same popup, and any other error
                            // shows both parts in an alert.
                            var kakao_error = kakao_result.Split(':');
                            if (kakao_error[0] == "-16" || kakao_error[1] == "Receiver blocked messages")
                            {
                                string msg = string.Format(MultiLangTable.GetString("POPUP_FRIENDS_SEND_ENERGY_BUT_NOT_KAKAO"), friend.GetNickname());

                                if (auto_send)
                                    UI_Popup_SendEnergyAll.instance.SetDesc(msg, true);
                                else
                                    UI_Popup.Spawn_CommonConfirm(msg);
                            }
                            else
                            {
                                UI_Popup.Spawn_CommonAlert(string.Format("[Status] : {0} , [Message] : {1}", kakao_error[0], kakao_error[1]));
                            }
                        }

                    }
                    else
                        InputModule.LayerDown();
                }
                
                frame_btn_send_energy.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
                btn_send_energy.btn_enable = false;
            }
            else
            {
                InputModule.LayerDown();
                if(auto_send)
                {
                    UI_Popup_SendEnergyAll.instance.SetStop();
                }

                auto_send = false;
                UI_Popup.Spawn_CommonSendReqError(result.GetString("result"));
                yield break;
            }

            // Bulk mode reports completion to the send-all popup, and a single send asks the panel
            // to recheck the energy state.
            if (auto_send)
                UI_Popup_SendEnergyAll.instance.SetComplete();
            else
                UI_FriendInfo.instance.CheckSendEnergyState();

            auto_send = false;
        }

        void OnBtnSendEnergy(ButtonControl b)
        {
            StartCoroutine(SendEnergy());
        }

        /// <summary>
        /// The tutorial gets step 0 on tap, even when the friend limit stops the request, and step
        /// 1 after the server answers.
        /// </summary>
        IEnumerator OnBtnRequestFriend(ButtonControl b)
        {
            UI_FriendInfo.instance.slot_desc.TutorialRequestComplete(0);

            if (UI_FriendInfo.instance.IsMaxFriends() == true)
            {
                UI_Popup.Spawn_CommonAlert(MultiLangTable.GetString("POPUP_FRIENDS_OVER_COUNT_NOT_REQUEST"));
                yield break;
            }

            InputModule.LayerUp();
            var result = new TelteLor.MiniJSON.JsonDic();

            yield return GarriNexSandBox.instance.InviteIngameFriendReq(pc_data.AccountId, pc_data.AccountType, result);
            InputModule.LayerDown();

            if (result.GetString("result") == "ok")
            {
                UI_Popup.Spawn_ConfirmRequestFriend();
            }
            else
            {
                // The failed account id is added to the panel's error list and tab 1 is rebuilt.
                UI_FriendInfo.instance.list_error_user.Add(this.pc_data.AccountId);
                UI_Popup.Spawn_CommonSendReqError(MultiLangTable.GetString(result.GetString("result")));
                UI_FriendInfo.instance.SetTab(1, true);
            }

            UI_FriendInfo.instance.slot_desc.TutorialRequestComplete(1);
        }


        /// <summary>
        /// Checks the friend limit first. On ok the new friend can receive energy and is loaded
        /// from the server, then the friend count and invitation list refresh. On failure the id is
        /// recorded and tab 2 is rebuilt.
        /// </summary>
        IEnumerator OnBtnOk(ButtonControl b)
        {
            if (UI_FriendInfo.instance.IsMaxFriends() == true)
            {
                UI_Popup.Spawn_CommonAlert(MultiLangTable.GetString("POPUP_FRIENDS_OVER_COUNT_CAN_NOT_OK"));
                yield break;
            }

            var result = new TelteLor.MiniJSON.JsonDic();
            yield return GarriNexSandBox.instance.AcceptIngameFriendInvitationReq(pc_data.AccountId, pc_data.AccountType, result);

            if (result.GetString("result") == "ok")
            {
                pc_data.CanSendEnergy = true;

                result.Clear();

                yield return GarriNexSandBox.instance.LoadIngameFriendOnceReq(pc_data.AccountId, pc_data.AccountType, result);
                UI_FriendInfo.instance.RefreshInGameFriendCount();
                UI_FriendInfo.instance.ResetInviteRequest();
            }
            else
            {
                UI_FriendInfo.instance.list_error_user.Add(this.pc_data.AccountId);
                UI_Popup.Spawn_CommonSendReqError(MultiLangTable.GetString(result.GetString("result")));
                UI_FriendInfo.instance.SetTab(2, true);
            }
        }
                
    }
}
