/*
 * Runs the client login sequence as one coroutine and reports the outcome through the login_result
 * field, plus login_result_param for some server errors. Outside the editor it first signs in
 * through HSPControl, stores the account id, member number and type in shared fields, and may
 * replace the game server address; in the editor a device-based id is used instead. It then sends
 * LoginReq, downloads reference data from a CDN path built from the asset download URL, requests
 * reference data from the server, picks the UI language for global builds, and runs a fixed chain
 * of user-data requests. Each request writes its reply into one shared JsonDic that is cleared
 * before the call, and the first result that is not accepted stops the chain with that result
 * stored in login_result. Progress text and analytics timings are emitted between stages.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TelteLor;
using TelteLor.Scene;
using TelteLor.UI;
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using GarriNex.SNS;
using MiniJSON = TelteLor.MiniJSON;


namespace GarriNex.SandBox
{
    public partial class GarriNexSandBox : MonoBehaviour
    {
        /// <summary>
        /// Signature for callbacks that take one progress message string.
        /// </summary>
        public delegate void SetProgressHandle(string txt);


        /// <summary>
        /// Callers wait on this coroutine and then read login_result, which holds "ok" only when
        /// every stage passed and otherwise holds an error string. When update_server_ip is true
        /// and the HSP path runs, ServerAddr is overwritten with the ZGameWebAPI address from HSP
        /// before any game request is sent. The editor path ignores the flag.
        /// </summary>
        IEnumerator _TryToLogin(bool update_server_ip)
        {
            // Set first so that a caller polling login_result during the run does not see the "ok"
            // from an earlier run.
            login_result = "try to login";
            MiniJSON.JsonDic req_ret = new MiniJSON.JsonDic();

            string hsp_login_id = string.Empty;
            if (Application.isEditor)
            {
                // In the editor the account id is the device identifier with a fixed prefix, so
                // each machine maps to its own account. hsp_login_type and hsp_login_id_member_no
                // are not assigned on this path and keep whatever values the fields already hold.
                string id_str = "UnityEditor:" + SystemInfo.deviceUniqueIdentifier;
                string type = account_type_unity_editor;

                hsp_login_id = id_str;

                Debug.Log("Account Id : " + id_str + ", Type : " + type);
            }
            else
            {
                GA_GarriNexEvent.Start_AccessTime();
                AppControl.instance.write_adbrix_first_time_experience("KaKaoTalkConnectTry");
                yield return new WaitForEndOfFrame();

                SetProgressText("Logging In HSP...");
                // Global builds use a separate HSP login routine. Both routines leave their
                // outcome in GetJobResult, which is checked right after.
                if (AppControl.instance.IsGlobalVersion())
                {
                    yield return HSPControl.instance.LoginForGlobal();
                }
                else
                {
                    yield return HSPControl.instance.Login(true);
                }

                // Any job result other than "ok" is copied into login_result as it is and ends the
                // coroutine before any game server request.
                if (HSPControl.instance.GetJobResult() != "ok")
                {
                    login_result = HSPControl.instance.GetJobResult();
                    yield break;
                }
                else
                {
                    AppControl.instance.write_adbrix_first_time_experience("KaKaoTalkConnectSuccess");

                    GA_GarriNexEvent.End_AccessTime("01HSPLogin");
                    hsp_login_id = HSPControl.instance.GetAccountID();
                    hsp_login_id_member_no = HSPControl.instance.GetHSPMemberNo();
                    hsp_login_type = HSPControl.instance.GetAccountType();

                    CrashReporter.UserID = hsp_login_id;

                    Debug.Log("account id : " + hsp_login_id + " member no : " + hsp_login_id_member_no);
                    // SNS data is loaded only for non-guest accounts, so the 02LoadKakaoData
                    // timing is recorded only on that path.
                    if (HSPControl.instance.IsGuestLogin() == false)
                    {
                        yield return HSPControl.instance.LoadSNSData();

                        GA_GarriNexEvent.End_AccessTime("02LoadKakaoData");
                    }

                    // The friend load time is stamped as a UTC string after every successful HSP
                    // login, guest or not.
                    HSPControl.instance.last_loaded_friend_time = System.DateTime.UtcNow.ToString();
                    if (update_server_ip == true)
                    {
                        string realserver_ip = HSPCore.GetInstance().GetServiceProperties().GetServerAddress(HSPServiceProperties.HSPServerName.ZGameWebAPI);
                        Debug.Log("gamesvr ip : " + realserver_ip);
                        GarriNexSandBox.instance.ServerAddr = realserver_ip;
                    }

                }
            }

            yield return new WaitForEndOfFrame();

            SetProgressText("Connecting...");
            // Game user info and the shared reply dictionary are emptied so that LoginReq starts
            // from no leftover data.
            GarriNexSandBox.instance.GetGameUserInfo().Clear();
            req_ret.Clear();
            yield return GarriNexSandBox.instance.LoginReq(hsp_login_id, hsp_login_type, hsp_login_id_member_no, 0, req_ret); //ios 의 내부 콜인 경우 플래그값은 0 로 대입

            string login_req_result = req_ret.GetString("result");
            // Known server codes are turned into readable login_result values, and some also fill
            // login_result_param with a message or URL for the caller. Any other code is passed
            // through unchanged. Every non-ok case ends the coroutine.
            if (login_req_result != "ok")
            {
                switch (login_req_result)
                {
                    case "EHR05":
                        login_result = "Invalid request param";
                        break;
                    case "EHR06":
                        // Both store URLs are logged, but only the Google one is kept in
                        // login_result_param.
                        Debug.Log("apple : " + req_ret.GetString("update_url_apple"));
                        Debug.Log("google : " + req_ret.GetString("update_url_google"));
                        string url_invalid = string.Empty;
                        url_invalid = req_ret.GetString("update_url_google");
                        login_result = "invalid protocol";
                        login_result_param = url_invalid;
                        break;
                    case "EHR07":
                        string message = req_ret.GetString("custom_msg");
                        login_result = "server under inspection";
                        login_result_param = message;
                        break;
                    case "EHR11":
                        String denied_message = req_ret.GetString("custom_msg");
                        login_result = "login was denied";
                        login_result_param = denied_message;
                        break;
                    case "EHR12":
                        login_result = "blocked user";
                        // custom_msg is used as a format string with blocked_info as its argument,
                        // so a {0} in the message is replaced by the block details.
                        login_result_param = string.Format(req_ret.GetString("custom_msg"), req_ret.GetString("blocked_info"));
                        break;
                    default:
                        login_result = login_req_result;
                        break;
                }
                yield break;
            }

            yield return new WaitForEndOfFrame();

            SetProgressText("Loading RefData...");

            GA_GarriNexEvent.Start_AccessTime();

            // The server's reference data version selects the CDN folder below.
            int _server_ref_version = req_ret.GetInt("server_ref_data_version");

            string target_url = "";
            // Builds the CDN base by dropping the last path segment of the asset download URL and
            // appending ref_data/<version>. For example, a URL ending in "a/b/c" with version 12
            // becomes "a/b/ref_data/12". Every kept segment gets a trailing slash, so the empty
            // segment from a scheme's double slash is rebuilt as "//".
            string[] url_split = AssetManager.GetInstance().GetDownloadUrl().Split('/');
            for (int i = 0; i < url_split.Length - 1; i++)
            {
                target_url = target_url + url_split[i] + '/';
            }

            target_url = target_url + "ref_data/" + _server_ref_version;

            DownloadFileResult ret = new DownloadFileResult();

            yield return StartCoroutine(RefData.GetInstance().LoadFromCDN(ret, target_url));

            GA_GarriNexEvent.End_AccessTime("03LoadRefDataFromCDN");

            bool is_slim_data = true;
            bool is_dic_data = false;
            req_ret.Clear();
            yield return GarriNexSandBox.instance.LoadRefDataReq(req_ret, login_progress_handle, is_slim_data, is_dic_data); //false : 레퍼런스 데이터 일부 로드, true : 모두 로드

            if (req_ret.GetString("result") != "ok")
            {
                login_result = req_ret.GetString("result");
                yield break;
            }
            GA_GarriNexEvent.End_AccessTime("04LoadRefDataFromGWAS");

            // Global builds choose the UI language from the saved option_lang preference, falling
            // back to the device language code. The string must parse as a MultiLangType member.
            // If Enum.Parse throws, English is used, so a code with no matching member still
            // yields a usable table.
            if (AppControl.instance.IsGlobalVersion())
            {
                MultiLangType lang_type = MultiLangType.ENGLISH;
                string lang = PlayerPrefs.GetString("option_lang", "unknown");
                if (lang == "unknown")
                {
                    lang = AppControl.instance.system_language_code;
                }
                try
                {
                    lang_type = (MultiLangType)Enum.Parse(typeof(MultiLangType), lang);
                }
                catch (Exception e)
                {
                    lang_type = MultiLangType.ENGLISH;
                    Debug.Log(e.ToString());
                }

                MultiLangTable.ChangeLanguage(lang_type);
            }
            yield return new WaitForEndOfFrame();

            SetProgressText("Loading UserInfo...");
            req_ret.Clear();
            yield return GarriNexSandBox.instance.LoadUserReq(req_ret);

            // Besides "ok", "created" counts as success here. Several later steps likewise accept
            // "created" or "no data" and stop only on any other result.
            if (req_ret.GetString("result") != "ok" && req_ret.GetString("result") != "created")
            {
                login_result = req_ret.GetString("result");
                yield break;
            }

            // The Facebook id is saved only on global builds logged in through Facebook that have
            // a non-empty local SNS id. A failed save is logged and does not stop login.
            if (AppControl.instance.IsGlobalVersion() && HSPCore.GetInstance().GetLoginType() == HSPCore.HSPLoginType.HSPLoginTypeFacebook
                && string.IsNullOrEmpty(SNSLocalUser.GetID()) == false)
            {
                req_ret.Clear();
                yield return GarriNexSandBox.instance.SaveSnsInfoReq(account_type_facebook, SNSLocalUser.GetID(), req_ret);
                if (req_ret.GetString("result") != "ok")
                {
                    Debug.LogError("save sns info req result - " + req_ret.GetString("result"));
                }        
            }

            req_ret.Clear();
            yield return GarriNexSandBox.instance.EnterLobbyReq(req_ret);

            if (req_ret.GetString("result") != "ok")
            {
                login_result = req_ret.GetString("result");
                yield break;
            }

            req_ret.Clear();
            yield return GarriNexSandBox.instance.LoadUserAchievementReq(req_ret);
            if (req_ret.GetString("result") != "ok" && req_ret.GetString("result") != "no data")
            {
                login_result = req_ret.GetString("result");
                yield break;
            }

            req_ret.Clear();
            yield return GarriNexSandBox.instance.LoadUserQuestReq(req_ret);
            if (req_ret.GetString("result") != "ok" && req_ret.GetString("result") != "no data")
            {
                login_result = req_ret.GetString("result");
                yield break;
            }

            req_ret.Clear();
            yield return GarriNexSandBox.instance.LoadFieldBattleInfoReq(req_ret);
            if (req_ret.GetString("result") != "ok" && req_ret.GetString("result") != "created")
            {
                login_result = req_ret.GetString("result");
                yield break;
            }

            req_ret.Clear();
            yield return GarriNexSandBox.instance.LoadFriendInfoJoinBattleTimeReq(req_ret);
            if (req_ret.GetString("result") != "ok" && req_ret.GetString("result") != "no data")
            {
                login_result = req_ret.GetString("result");
                yield break;
            }

            req_ret.Clear();
            yield return GarriNexSandBox.instance.LoadFriendInvitationReq(req_ret);
            if (req_ret.GetString("result") != "ok" && req_ret.GetString("result") != "no data")
            {
                login_result = req_ret.GetString("result");
                yield break;
            }

            req_ret.Clear();
            yield return GarriNexSandBox.instance.LoadFieldBattleClearedReq(req_ret);
            if (req_ret.GetString("result") != "ok")
            {
                login_result = req_ret.GetString("result");
                yield break;
            }

            // Called only after LoadFieldBattleClearedReq has returned "ok".
            UserGameFunction.instance.CheckAndOpenGameFuncByCleardInfo();

            req_ret.Clear();
            yield return GarriNexSandBox.instance.LoadRaidBattleInfoReq(req_ret);
            if (req_ret.GetString("result") != "ok")
            {
                login_result = req_ret.GetString("result");
                yield break;
            }

            req_ret.Clear();
            yield return GarriNexSandBox.instance.LoadUserGuardianSlotReq(req_ret);
            if (req_ret.GetString("result") != "ok" && req_ret.GetString("result") != "created")
            {
                login_result = req_ret.GetString("result");
                yield break;
            }

            req_ret.Clear();
            yield return GarriNexSandBox.instance.LoadUserGuardianBookReq(req_ret);
            if (req_ret.GetString("result") != "ok")
            {
                login_result = req_ret.GetString("result");
                yield break;
            }

            req_ret.Clear();
            yield return GarriNexSandBox.instance.LoadUserGuardianCombinationInfo(req_ret);
            if (req_ret.GetString("result") != "ok")
            {
                login_result = req_ret.GetString("result");
                yield break;
            }

            // The patch flag picks which challenge mode request fills req_ret. Both requests share
            // the result check below, which also accepts "created".
            req_ret.Clear();
            if (VersionConfig.IsPatchApplied("new_challenge_mode") == true)
            {
                yield return GarriNexSandBox.instance.LoadNewChallengeModeInfoReq(req_ret);
            }
            else
            {
                yield return GarriNexSandBox.instance.LoadChallengeModeInfoReq(req_ret);
            }
            if (req_ret.GetString("result") != "ok" && req_ret.GetString("result") != "created")
            {
                login_result = req_ret.GetString("result");
                yield break;
            }

            req_ret.Clear();
            yield return GarriNexSandBox.instance.LoadIngameFriendBaseInfoReq(req_ret);
            if (req_ret.GetString("result") != "ok")
            {
                login_result = req_ret.GetString("result");
                yield break;
            }

            req_ret.Clear();
            yield return GarriNexSandBox.instance.LoadIngameFriendListOnceReq(req_ret); //코지 이펙트 떄문에 목록 데이터를 한번 로드함 , ㅈ인게임 친구 세팅에서 사용
            if (req_ret.GetString("result") != "ok")
            {
                login_result = req_ret.GetString("result");
                yield break;
            }

            // The friend invitation event check runs only on non-global builds with that patch
            // applied, and its outcome does not change login_result.
            if (AppControl.instance.IsGlobalVersion() == false && VersionConfig.IsPatchApplied("friend_invitation_event") == true)
            {
                yield return StartCoroutine(Check_n_Send_AcceptFriendInvitationEventReq());
            }

            // Reached only when every stage above has passed.
            login_result = "ok";

            GA_GarriNexEvent.End_AccessTime("05LoadUserDataFromServer");
        }
    }
}
