/*
 * Wraps the HSP platform SDK for a Unity game as a singleton component that survives scene loads.
 * It covers login, logout, account withdrawal, Facebook remapping, purchases with item delivery,
 * promotions, support and notice web views, and loading Kakao or Facebook friend data. Each SDK
 * call that answers through a callback is wrapped in a small Job_ class: its DoJob coroutine
 * starts the request and polls until the callback stores a result. The controller's coroutines
 * chain these jobs with game-server requests made through SandBox and report their outcome in the
 * shared job_result string, which GetJobResult returns. The flags login_processing,
 * remap_processing and last_login_success coordinate overlapping work, and PrepareSingleton must
 * run before instance is used.
 */
using System;
using TelteLor.MiniJSON;
using TelteLor.UI;
using TelteLor;

using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using UnityEngine;
using System.Security.Cryptography;




namespace GarriNex
{
    /// <summary>
    /// Each public method that returns a Coroutine starts the matching underscore-prefixed
    /// coroutine on this component, so callers can yield on it. The underscore versions can also be
    /// run directly with StartCoroutine.
    /// </summary>
    public class HSPControl : MonoBehaviour
    {
        /// <summary>
        /// Set only by PrepareSingleton and null until it runs. The Facebook jobs start CallApiF
        /// through it, so they need the singleton to exist.
        /// </summary>
        static public HSPControl instance = null;
        /// <summary>
        /// Outcome of the last finished operation. It is "ok" on success, a localized error from
        /// MultiLangTable, or a special value such as "hsp inspection" or "need login". Every
        /// coroutine overwrites it, so read it right after the operation it belongs to.
        /// </summary>
        private string job_result = string.Empty;
        public UiEventListener ui_event_listener = new UiEventListener();
        public string last_loaded_friend_time;

        private string account_id;
        /// <summary>
        /// Set by the login and remap coroutines. It decides guest status in the non-global
        /// version, whether Facebook data is loaded, and whether a Facebook login is suggested
        /// after a purchase.
        /// </summary>
        private HSPCore.HSPLoginType login_type;
        /// <summary>
        /// Provider used for non-guest global logins and mapping type used for remapping. Nothing
        /// in this class changes them.
        /// </summary>
        private HSPCore.HSPOAuthProviderType idp_auth_type = HSPCore.HSPOAuthProviderType.FACEBOOK;
        private HSPCore.HSPMappingType idp_mapping_type = HSPCore.HSPMappingType.ORIGINAL;

        /// <summary>
        /// last_login_success becomes true only when a login coroutine finishes all its steps. The
        /// two processing flags are true while login or remap coroutines run. OnApplicationFocus
        /// checks all three before logging in again, and delivery waits on login_processing.
        /// </summary>
        private bool last_login_success;
        private bool login_processing;
        private bool remap_processing;

        public class UiEventListener : HSPUiLauncher.HSPUiEventListener
        {
            /// <summary>
            /// Cleared on OnShow and set on OnClose. _WaitViewClosing polls it to learn when a
            /// launched web view is gone; OnHide leaves it as it is.
            /// </summary>
            public bool is_close;

            public void OnShow()
            {
                UnityEngine.Debug.Log("[Callback] OnShow");
                is_close = false;
            }
            
            public void OnHide()
            {
                UnityEngine.Debug.Log("[Callback] OnHide");
            }

            public void OnClose()
            {
                UnityEngine.Debug.Log("[Callback] OnClose");
                is_close = true;
            }
        }


	    /// <summary>
	    /// Both DoJob overloads start an HSP login and yield once per frame until OnLogin stores a
	    /// non-null result, with no timeout. result is never reset, so each login needs a new
	    /// instance.
	    /// </summary>
	    public class Job_Login : HSPCore.HSPLoginCB
	    {
		    public HSPResult result;
            public bool isPlayable;

		    /// <summary>
		    /// Logs in through a given OAuth provider. _LoginForGlobal passes NONE for saved guest
		    /// types.
		    /// </summary>
		    public IEnumerator DoJob(HSPCore.HSPOAuthProviderType type)
		    {
			    HSPCore.GetInstance().Login( type, this);
			    while(result == null)
			    {
				    yield return new WaitForEndOfFrame();
			    }
		    }
            /// <summary>
            /// Logs in with a manual flag instead of a provider. _Login and OnApplicationFocus use
            /// this overload.
            /// </summary>
            public IEnumerator DoJob(bool bManual)
            {
                HSPCore.GetInstance().Login(bManual, this);
                while (result == null)
                {
                    yield return new WaitForEndOfFrame();
                }
            }


		    public void OnLogin(HSPResult r, bool i)
		    {
			    // Storing a non-null result ends the DoJob wait at the next frame.
			    result = r;
                isPlayable = i;
                UnityEngine.Debug.Log("[Callback] OnLogin : " + result);
		    }
	    }

        public class Job_QueryKakaoIDs : HSPKakao.HSPQueryKakaoIDsCB
        {
            public HSPResult result;
            public Dictionary<long, string> kakaoIDDic;

            public IEnumerator DoJob()
            {
                // The query list holds only the current member number. _Login then looks that
                // number up in kakaoIDDic to get the account id.
                List<long> ids = new List<long>();
                ids.Add(HSPCore.GetInstance().GetMemberNo());
                HSPKakao.QueryKakaoIds(ids, this);

                while (result == null)
                {
                    yield return new WaitForEndOfFrame();
                }
            }


            public void OnKakaoIDsReceive(Dictionary<long, string> d, HSPResult r)
            {
                result = r;
                kakaoIDDic = d;

                UnityEngine.Debug.Log("[Callback] OnKakaoIDsReceive : " + result);
            }
        }



        /// <summary>
        /// Loads Kakao friends through the native extension, setting result to "ok" or "error". On
        /// success SNS.SNSFriends.SetupKakaoFriends builds the friend data; callers in this class
        /// do not read result.
        /// </summary>
        public class Job_LoadKakaoFriends
        {
            public string result;

            public IEnumerator DoJob()
            {
                KakaoNativeExtension.Instance.Friends(OnFriendsComplete, onFriendsError);

                while (result == null)
                {
                    yield return new WaitForEndOfFrame();
                }
            }

            public void OnFriendsComplete()
            {
                result = "ok";
                SNS.SNSFriends.SetupKakaoFriends();
            }

            public void onFriendsError(string status, string message)
            {
                UnityEngine.Debug.Log("[Callback] onFriendsError: " + status + ":" + message);
                result = "error";
            }
        }


        public class Job_LoadKakaoLocalUser
        {
            public string result;

            public IEnumerator DoJob()
            {
                KakaoNativeExtension.Instance.LocalUser(OnLocalUserComplete, onLocalUserError);
                while (result == null)
                {
                    yield return new WaitForEndOfFrame();
                }
            }

            /// <summary>
            /// The local user is set up before result turns "ok". On error there is only a log
            /// entry and "error".
            /// </summary>
            public void OnLocalUserComplete()
            {
                SNS.SNSLocalUser.Setup_Kakao();
                result = "ok";
            }

            public void onLocalUserError(string status, string message)
            {
                UnityEngine.Debug.Log("[Callback] onLocalUserError: " + status + ":" + message);
                result = "error";
            }
        }


        public class Job_InitKakaoExtension
	    {
		    public string result;

		    public IEnumerator DoJob()
		    {
                // Tokens come from PlayerPrefs, which gives empty strings for missing keys. Only
                // OnInitComplete ends the wait; no error callback is passed.
                string accessToken = PlayerPrefs.GetString(KakaoStringKey.access_token);
                string refreshToken = PlayerPrefs.GetString(KakaoStringKey.refresh_token);

                KakaoNativeExtension.Instance.Init(accessToken, refreshToken, OnInitComplete, OnTokens);
                while(result == null)
			    {
				    yield return new WaitForEndOfFrame();
			    }
		    }

		    public void OnInitComplete()
		    {
			    result = "ok";
		    }

            /// <summary>
            /// Refreshed tokens reported during init go to the extension's token cache. This does
            /// not end the wait.
            /// </summary>
            public void OnTokens(string accessToken, string refreshToken)
            {
                KakaoNativeExtension.Instance.updateTokenCache(accessToken, refreshToken);
            }
        }


        public class Job_Logout : HSPCore.HSPLogoutCB
	    {
		    public HSPResult result;

		    public IEnumerator DoJob()
		    {
			    // Yields each frame until OnLogout stores the result.
			    HSPCore.GetInstance().Logout(this);
			    while(result == null)
			    {
				    yield return new WaitForEndOfFrame();
			    }
		    }


		    public void OnLogout(HSPResult r)
		    {
			    result = r;
			    UnityEngine.Debug.Log("[Callback] OnLogout: " + result.ToString());
		    }
	    }



        public class Job_CheckPromotion : HSPCGP.HSPCheckPromotionCB
	    {
		    public HSPResult result;
            /// <summary>
            /// Meaningful only when result is a success; _Check_n_Start_Promotion checks result
            /// first.
            /// </summary>
            public HSPCGP.HSPPromotionState promotionState;


            public IEnumerator DoJob()
		    {
			    HSPCGP.CheckPromotion(this);
			    while(result == null)
			    {
				    yield return new WaitForEndOfFrame();
			    }
		    }

            public void OnCheckPromotion(HSPCGP.HSPPromotionState s, HSPResult r)
		    {
			    result = r;
                promotionState = s;

                UnityEngine.Debug.Log("[Callback] OnCheckPromotion : " + promotionState.ToString() + " result: " + result);
            }
	    }


        public class Job_WithdrawAccount : HSPCore.HSPWithdrawAccountCB
	    {
		    public HSPResult result;

		    public IEnumerator DoJob()
		    {
                // Yields each frame until OnAccountWithdraw stores the result.
                HSPCore.GetInstance().WithdrawAccount(this);
                while(result == null)
			    {
				    yield return new WaitForEndOfFrame();
			    }
		    }


            public void OnAccountWithdraw(HSPResult r)
		    {
			    result = r;
                UnityEngine.Debug.Log("[Callback] OnWithdrawAccount :  result: " + result.ToString());
            }
	    }


        public class Job_PurchaseItem : HSPPayment.HSPPurchaseCB
	    {
		    public HSPResult result;

		    public IEnumerator DoJob(string itemCode)
		    {
			    // Starts the purchase of one item code; _PurchaseItem interprets the result code.
			    HSPPayment.Purchase( itemCode, this);
			    while(result == null)
			    {
				    yield return new WaitForEndOfFrame();
			    }
		    }


		    public void OnPurchase(HSPResult r)
		    {
			    result = r;
			    UnityEngine.Debug.Log("[Callback] OnPurchase : " + result.ToString());
		    }
	    }


	    public class Job_RequestItemDelivery : HSPItemDelivery.HSPRequestItemDeliveryCB
	    {
		    public HSPResult result;
            /// <summary>
            /// transactionId, the item list and the receipt come straight from the callback.
            /// _Check_n_Delivery_PurchasedItem forwards them to the game server.
            /// </summary>
            public long transactionId;
            public List< HSPItemDelivery.HSPItemInfo > itemInfoList;
            public string receipt;

            public List<long> itemSequences;
            public string sequenceString;

		    public IEnumerator DoJob()
		    {
			    HSPItemDelivery.RequestItemDelivery(this);
			    while(result == null)
			    {
				    yield return new WaitForEndOfFrame();
			    }
		    }


		    public void OnRequestItemDelivery(HSPResult r, long t, List< HSPItemDelivery.HSPItemInfo > i, string re)
		    {
			    result = r;
                transactionId = t;
                itemInfoList = i;
                receipt = re;
                // When a list arrives, its sequence numbers are collected both as a list and as a
                // comma-joined string. For example, sequences 12 and 34 give itemSequences [12,
                // 34] and sequenceString "12,34". A null list leaves both null; an empty list
                // gives an empty string.
                if (itemInfoList != null)
                {
                    itemSequences = new List<long>();
                    sequenceString = string.Empty;

                    foreach (HSPItemDelivery.HSPItemInfo iteminfo in itemInfoList)
                    {
                        itemSequences.Add(iteminfo.GetItemSequence());
                        // A comma goes before every item except the first, so the string has no
                        // leading or trailing separator.
                        if (sequenceString.Length>0)
                        {
                            sequenceString += ",";
                        }
                        sequenceString += iteminfo.GetItemSequence().ToString();
                    }
                }
                UnityEngine.Debug.Log("[Callback] OnRequestItemDelivery : " + result.ToString());
		    }
	    }



        public class Job_AlertViewWithToastTerms : HSPUtil.HSPAlertViewWithToastTermsCB
        {
            public bool is_complete ;
            public bool is_agree;

            public IEnumerator DoJob()
            {
                // The callback returns a plain bool, so completion is tracked with is_complete
                // instead of a null result. It is reset here so every run waits for a fresh
                // answer.
                is_complete = false;
                HSPUtil.AlertViewWithToastTerms(this);
                while (is_complete == false)
                {
                    yield return new WaitForEndOfFrame();
                }
            }

            public void onCheckResult(bool agreeTrueFalse)
            {
                UnityEngine.Debug.Log("[Callback] OnCheckResult : " + agreeTrueFalse);
                is_agree = agreeTrueFalse;
                is_complete = true;
            }
        }


        public class Job_AccountRemapping : HSPCore.HSPReMappingAndMemberNoCB
        {
            public HSPResult result;
            public long prevMemberNo;

            public IEnumerator DoJob(HSPCore.HSPMappingType type, bool force_remapping)
            {
                // Cleared first so the same instance can run again. _RemapToFacebook reuses it for
                // the forced second attempt, which would otherwise return at once with the first
                // result.
                result = null;
                HSPCore.GetInstance().RequestMappingToAccount(type, force_remapping, this);
                while (result == null)
                {
                    yield return new WaitForEndOfFrame();
                }
            }


            public void OnIdpIDMap(HSPResult r, long pn)
            {
                result = r;
                // After a failure with the conflict code, _RemapToFacebook uses prevMemberNo to
                // look up and offer the earlier account.
                prevMemberNo = pn;
                UnityEngine.Debug.Log("[Callback] OnIdpIDMap : " + result);
            }
        }

	    /// <summary>
	    /// Holds only the callback result. There is no DoJob, so whoever starts the suspend request
	    /// must wait on result itself.
	    /// </summary>
	    public class Job_Suspend : HSPCore.HSPSuspendCB
	    {
		    public HSPResult result;

		    public void OnSuspend(HSPResult r)
		    {
			    result = r;
			    UnityEngine.Debug.Log("[Callback] OnSuspend : " + result);
		    }
	    }

        public interface HSPSuspendCB
        {
            void OnSuspend(HSPResult result);
        }



        public class Job_Load_FacebookMe
        {
            /// <summary>
            /// Clears the local user, then reads the user's name, id and picture from the Facebook
            /// Graph API with the HSP OAuth token. If the request fails, the local user stays
            /// cleared. Otherwise the parsed body under "data" goes to
            /// SNS.SNSLocalUser.Setup_Facebook.
            /// </summary>
            public IEnumerator DoJob()
            {
                SNS.SNSLocalUser.Clear();

                JsonDic result = new JsonDic();
                // This job is a plain class, not a MonoBehaviour, so CallApiF has to be started
                // through HSPControl.instance.
                yield return HSPControl.instance.StartCoroutine(CallApiF("https://graph.facebook.com/me?fields=name,id,picture&access_token=" + HSPCore.GetInstance().GetOAuthAccessToken(), result));
                if (result.GetString("result") != "success")
                {
                    yield break;
                }

                SNS.SNSLocalUser.Setup_Facebook(result.GetDic("data"));
            }
        }


        public class Job_Verfiy_FacebookLogin : HSPFacebook.HSPFacebookVerifyAuthenticationCB
        {
		    public HSPResult result;
            public IEnumerator DoJob()
            {
                // Reset so the instance can be reused. The wait below polls every 0.05 seconds
                // instead of every frame.
                result = null;

                HSPFacebook.VerifyAuthentication(this);
                while (result == null)
                {
                    yield return new WaitForSeconds(0.05f);
                }
            }


            public void OnAuthenticationVerify(HSPResult r)
            {
			    result = r;
		    }
        }

        public class Job_Load_FacebookFriends : HSPSocial.HSPQueryHSPMemberNosCB
        {
            public Dictionary<string, SNS.SNSFriend> f_dic = new Dictionary<string, SNS.SNSFriend>();
            public List<string> f_ids = new List<string>();

            private bool query_member_no_end = false;


            /// <summary>
            /// Fetches the friend list from the Graph API page by page. It then asks HSPSocial for
            /// the HSP member numbers of those Facebook ids. Each friend with an account id is
            /// added to SNS.SNSFriends.friends_install and dic_friends_install.
            /// </summary>
            public IEnumerator DoJob()
            {
                // These lists are emptied before loading, so a failed request leaves them empty
                // instead of stale.
                SNS.SNSFriends.friends_install.Clear();
                SNS.SNSFriends.friends_not_install.Clear();

                JsonDic result = new JsonDic();
                yield return HSPControl.instance.StartCoroutine(CallApiF("https://graph.facebook.com/me/friends?fields=name,id,picture&access_token=" + HSPCore.GetInstance().GetOAuthAccessToken(), result));
                if (result.GetString("result") != "success")
                {
                    yield break;
                }

                bool bContinue = true;

                // Each pass reads one page from result's "data". result is refilled only when
                // paging has a "next" link and that request succeeds; otherwise the loop ends
                // after this page. For example, three pages where the first two link onward take
                // three passes.
                while (bContinue)
                {
                    JsonDic result_body = result.GetDic("data");
                    if (result_body == null)
                    {
                        yield break;
                    }

                    List<object> f_list = result_body.GetArray("data");
                    foreach (JsonDic f_data in f_list)
                    {
                        SNS.SNSFriend friend = new SNS.SNSFriend(f_data);
                        f_ids.Add(friend.GetFacebookId());
                        // Dictionary.Add throws if a Facebook id is already in f_dic, for example
                        // when the same friend appears on two pages.
                        f_dic.Add(friend.GetFacebookId(), friend);
                    }
                    bContinue = false;

                    JsonDic paging_data = result_body.GetDic("paging");
                    if (paging_data != null)
                    {
                        string next_url = paging_data.GetString("next");
                        if (next_url != null)
                        {
                            // Cleared before reuse; CallApiF clears it again as well.
                            result.Clear();
                            yield return HSPControl.instance.StartCoroutine(CallApiF(next_url + "&access_token" + HSPCore.GetInstance().GetOAuthAccessToken(), result));
                            if (result.GetString("result") == "success")
                            {
                                bContinue = true;
                            }
                        }
                    }
                }

                // With no friends, the member-number query is skipped and the install lists stay
                // empty.
                if (f_ids.Count > 0)
                {
                    query_member_no_end = false;
                    HSPSocial.QueryHSPMemberNos(f_ids, this);
                    // onHSPMemberNosReceive sets the flag on both success and failure, so this
                    // wait ends either way.
                    while (query_member_no_end == false)
                    {
                        yield return new WaitForSeconds(0.05f);
                    }

                    foreach (SNS.SNSFriend sf in f_dic.Values)
                    {
                        // Friends whose account id is still empty are logged and left out of both
                        // install collections.
                        if (string.IsNullOrEmpty(sf.GetAccountID()))
                        {
                            UnityEngine.Debug.LogError("can't receive member id of facebook friends : " + sf.GetFacebookId() + " : " + sf.GetNickname());
                            continue;
                        }

                        SNS.SNSFriends.friends_install.Add(sf);

                        // The dictionary keeps the first friend for each account id.
                        // friends_install gets every friend that passed the check above.
                        if (false == SNS.SNSFriends.dic_friends_install.ContainsKey(sf.GetAccountID()))
                        {
                            SNS.SNSFriends.dic_friends_install.Add(sf.GetAccountID(), sf);
                        }
                    }
                }
            }


            public void onHSPMemberNosReceive(Dictionary<string, long> memberNoMap, HSPResult result)
            {
                UnityEngine.Debug.Log("[Callback] OnHSPMemberNosReceive : " + result);
                // On failure no member numbers are set, and the wait in DoJob still ends.
                if (result.IsSuccess() == false)
                {
                    query_member_no_end = true;
                    return;
                }

                foreach (KeyValuePair<string, long> pair in memberNoMap)
                {
                    string facebook_id = pair.Key;
                    long memberNo = pair.Value;

                    SNS.SNSFriend f;
                    // Returned Facebook ids that are not in f_dic are ignored.
                    if (f_dic.TryGetValue(facebook_id, out f))
                    {
                        f.SetMemberNo(memberNo.ToString());
                    }
                }

                query_member_no_end = true;
            }
        }


        public static void PrepareSingleton()
        {
            // Creates the object only once; later calls change nothing while instance is set.
            // HSPUnityPluginController is added to the same object.
            if (instance == null)
            {
                GameObject go = new GameObject();
                go.name = "HSPControl";
                instance = go.AddComponent<HSPControl>();
                go.AddComponent<HSPUnityPluginController>();
            }
        }

        private void Awake()
        {
            // Keeps this object, with its registered UI listener and running coroutines, alive
            // across scene loads.
            DontDestroyOnLoad(gameObject);
        }


	    /// <summary>
	    /// Kakao-side login. It clears last_login_success, logs in, and for non-guest logins
	    /// resolves the Kakao account id of the current member number into account_id. Every exit
	    /// path clears login_processing. Only a full pass sets job_result to "ok" and
	    /// last_login_success to true.
	    /// </summary>
	    public IEnumerator _Login( bool bManual )
	    {
            login_processing = true;
            last_login_success = false;

            Job_Login login = new Job_Login();
            yield return StartCoroutine(login.DoJob(true));
            if (false == login.result.IsSuccess())
            {
                // The maintenance and service-stop codes become special job_result strings instead
                // of a localized error. PostProcessLoginFail maps them the same way.
                if (login.result.GetCode() == 0x2004 /*C_INSPECTION*/ ||
                    login.result.GetCode() == 0x2005 /*C_QAOPERATION*/ ||
                    login.result.GetCode() == 0x2006 /*C_SERVICE_STOP*/)
                {
                    string result_str = login.result.ToString();
                    // A detail code of 200e in the result text selects the plain "hsp inspection"
                    // value. Any other detail selects the detail-view value.
                    if (result_str.Contains("DetailCode=200e"))
                    {
                        job_result = "hsp inspection";
                    }
                    else
                    {
                        job_result = "hsp inspection detail view";
                    }
                    login_processing = false;
                    yield break;
                }

                job_result = MultiLangTable.GetString("HSP_ERROR_LOGIN", login.result.GetCode().ToString());
                login_processing = false;
                yield break;
            }

            login_type = HSPCore.HSPLoginType.IDP_KAKAO;

            if ( false == IsGuestLogin() )
            {
                Job_QueryKakaoIDs query_kakao_id = new Job_QueryKakaoIDs();
                yield return StartCoroutine( query_kakao_id.DoJob() );
                if (false == query_kakao_id.result.IsSuccess() )
                {
                    job_result = MultiLangTable.GetString("HSP_ERROR_QUERY_KAKAO_ID", query_kakao_id.result.GetCode().ToString());
                    login_processing = false;
                    yield break;
                }
                // If the current member number has no entry, the error uses the parameter "-1111".
                // TryGetValue has already set account_id to null.
                if ( false == query_kakao_id.kakaoIDDic.TryGetValue(HSPCore.GetInstance().GetMemberNo(), out account_id) )
                {
                    job_result = MultiLangTable.GetString("HSP_ERROR_QUERY_KAKAO_ID", "-1111");
                    login_processing = false;
                    yield break;
                }
            }

            job_result = "ok";
            login_processing = false;
            last_login_success = true;
        }


        public Coroutine LoadSNSData()
        {
            return StartCoroutine(_LoadSNSData());
        }

        public IEnumerator _LoadSNSData()
        {
            // Global builds load Facebook data only after a Facebook login. Other builds always
            // load Kakao friends first and then the Kakao local user.
            if( AppControl.instance.IsGlobalVersion())
            {
                if (login_type == HSPCore.HSPLoginType.IDP_FACEBOOK)
                {
                    yield return this.Load_Facebook_Friends();
                }
            }
            else
            {
                yield return this.Load_Kakao_Friends();
                yield return this.Load_Kakao_LocalUser();
            }
        }

        public Coroutine Load_Facebook_Friends()
        {
            return StartCoroutine(_Load_Facebook_Friends());
        }

        public IEnumerator _Load_Facebook_Friends()
        {
            //get local user nickname, profile_image
            Job_Load_FacebookMe me = new Job_Load_FacebookMe();
            // The local user loads before the friends, and neither job touches job_result.
            yield return StartCoroutine(me.DoJob());


            //get facebook friends info
            Job_Load_FacebookFriends lf = new Job_Load_FacebookFriends();
            yield return StartCoroutine(lf.DoJob());
        }

        public Coroutine Load_Kakao_Friends()
        {
            return StartCoroutine(_Load_Kakao_Friends());
        }

        public IEnumerator _Load_Kakao_Friends()
        {
            Job_InitKakaoExtension init_kakao_extension = new Job_InitKakaoExtension();
            yield return StartCoroutine(init_kakao_extension.DoJob());

            Job_LoadKakaoFriends load_kakao_friends = new Job_LoadKakaoFriends();
            yield return StartCoroutine(load_kakao_friends.DoJob());
            
            // Set once both jobs finish, whatever their own result fields hold.
            job_result = "ok";
        }

        public Coroutine Load_Kakao_LocalUser()
        {
            return StartCoroutine(_Load_Kakao_LocalUser());
        }

        public IEnumerator _Load_Kakao_LocalUser()
        {
            Job_LoadKakaoLocalUser load_kakao_localuser = new Job_LoadKakaoLocalUser();
            yield return StartCoroutine(load_kakao_localuser.DoJob());

            job_result = "ok";
        }





        /// <summary>
        /// Guests are identified by their HSP member number and other users by the account_id set
        /// at login. _LoginForGlobal also fills account_id with the member number.
        /// </summary>
        public string GetAccountID()
        {
            if (IsGuestLogin())
            {
                return GetHSPMemberNo();
            }
            return account_id;
        }
        public string GetHSPMemberNo()
        {
            return HSPCore.GetInstance().GetMemberNo().ToString();
        }
        public string GetAccountType()
        {
            // Returns "guest" exactly when IsGuestLogin is true, so the global version always
            // returns "hsp".
            if ( IsGuestLogin() )
            {
                return "guest";
            }

            return "hsp";
        }


        public Coroutine Logout()
        {
            return StartCoroutine(_Logout());
        }

	    public IEnumerator _Logout()
	    {
            Job_Logout logout = new Job_Logout();
            yield return StartCoroutine(logout.DoJob());
            if (false == logout.result.IsSuccess())
            {
                job_result = MultiLangTable.GetString("HSP_ERROR_LOGOUT", logout.result.GetCode().ToString());
                yield break;
            }

            // Local game user info is cleared only after a successful SDK logout. On failure it
            // stays and job_result holds a localized error.
            SandBox.GarriNexSandBox.instance.GetGameUserInfo().Clear();

            job_result = "ok";
	    }






	    public string GetJobResult()
	    {
		    return job_result;
	    }

        public bool IsSessionOnline()
        {
            return HSPCore.GetInstance().GetState() == HSPCore.HSPState.ONLINE_STATE;
        }

        public bool IsGuestLogin()
        {
            // The global version never reports a guest, even for a saved guest login type.
            // Guest-only limits, such as the purchase block, then do not apply.
            if (AppControl.instance.IsGlobalVersion())
            {
                return false;
            }
            else
            {
                return (login_type == HSPCore.HSPLoginType.GUEST);
            }
        }

        /// <summary>
        /// Shared failure mapping for _LoginForGlobal. Callers still clear login_processing
        /// themselves.
        /// </summary>
        public void PostProcessLoginFail(Job_Login login)
        {
            if (login.result.GetCode() == 0x2004 /*C_INSPECTION*/ ||
                login.result.GetCode() == 0x2005 /*C_QAOPERATION*/ ||
                login.result.GetCode() == 0x2006 /*C_SERVICE_STOP*/)
            {
                string str = login.result.ToString();

                if (str.Contains("DetailCode=200e"))
                {
                    job_result = "hsp inspection";
                }
                else
                {
                    job_result = "hsp inspection detail view";
                }
            }
            else
            {
                job_result = MultiLangTable.GetString("HSP_ERROR_LOGIN", login.result.GetCode().ToString());
            }
        }

        public void SpawnSupportUI()
        {
            // Returns without opening anything in the editor. Elsewhere the launch result is only
            // logged, not returned.
            if (Application.isEditor)
            {
                return;
            }

            HSPUiUri SupportUri = HSPUiFactory.GetUiUri("supports.cscenter");
            SupportUri.SetParameter("_gnbShow", "false");
            bool res = HSPUiLauncher.GetInstance().Launch(SupportUri);
            HSPLog.Debug("Launch CS Center : " + res);
        }

        public void SpawnCommunityUI()
        {
            if (Application.isEditor)
            {
                return;
            }

            string url;
            // The page address depends on IsGlobalVersion and is shown in the SDK web view. A
            // failed launch is only logged.
            if (AppControl.instance.IsGlobalVersion())
            {
                url = "http://forum.example/community";
            }
            else
            {
                url = "http://cafe.example/community";
            }

            HSPUiUri CommunityUri = HSPUiFactory.GetUiUri("webview");
            CommunityUri.SetParameter("weburl", url);
            CommunityUri.SetParameter("_gnbShow", "false");
            bool res = HSPUiLauncher.GetInstance().Launch(CommunityUri);
            HSPLog.Debug("Launch Web View : " + res);
        }

        public IEnumerator SpawnNoticeUI()
        {
            if (Application.isEditor)
            {
                yield break;
            }

            // Shows each image notice from the sandbox in order and waits for each Show coroutine.
            // Then it opens the notice page, if there is one, and waits for it to close.
            List<object> image_list = SandBox.GarriNexSandBox.instance.GetImageUrlList();
            if (image_list != null)
            {
                foreach (JsonDic image_dic in image_list)
                {
                    Debug.Log("image_list : " + image_dic.ConvertToString());
                    yield return StartCoroutine(MainUI.UI_ImageNotice.instance.Show(image_dic));
                }
            }

            string notice_url = SandBox.GarriNexSandBox.instance.GetNoticeUrl();
            if (string.IsNullOrEmpty(notice_url))
            {
                yield break;
            }

            if (notice_url.Length <= 7)
            {
                yield break;
            }

            // Reset before launching so a close left over from an earlier view cannot end the wait
            // at once.
            ui_event_listener.is_close = false;

            HSPUiUri uiUri = HSPUiFactory.GetUiUri("webview");
            uiUri.SetParameter("weburl", notice_url);
            uiUri.SetParameter("_gnbShow", "false");
            bool res = HSPUiLauncher.GetInstance().Launch(uiUri);
            HSPLog.Debug("Launch Web View : " + res);
            yield return WaitViewClosing();
        }

        public Coroutine WaitViewClosing()
        {
            return StartCoroutine(_WaitViewClosing());
        }

        public IEnumerator _WaitViewClosing()
        {
            // Polls every 0.05 seconds, with no timeout, until the listener reports OnClose.
            while (ui_event_listener.is_close == false)
            {
                yield return new WaitForSeconds(0.05f);
            }
        }

        public Coroutine Check_n_Start_Promotion()
        {
            return StartCoroutine(_Check_n_Start_Promotion());
        }
        public IEnumerator _Check_n_Start_Promotion()
        {
            // A failed check and the NONE state each leave a descriptive job_result. The two
            // handled paths below do not set job_result.
            Job_CheckPromotion check_promotion = new Job_CheckPromotion();
            yield return StartCoroutine(check_promotion.DoJob());
            if (false == check_promotion.result.IsSuccess())
            {
                job_result = "check promotion fail : " + check_promotion.result.GetCode();
                yield break;
            }

            if (check_promotion.promotionState == HSPCGP.HSPPromotionState.NONE)
            {
                job_result = "nothing to promotion";
                yield break;
            }

            if (UnityEngine.Debug.isDebugBuild)
            {
                UnityEngine.Debug.Log("promotion state:" + check_promotion.promotionState.ToString());
            }
            // The reward is claimed on the game server with the promotion's reward code.
            // CompletePromotion is called only when the server answers "ok"; a failed claim
            // returns without completing.
            if (check_promotion.promotionState == HSPCGP.HSPPromotionState.READY_FOR_REWARD)
            {
                HSPCGP.HSPPromotionInfo p_info = HSPCGP.GetPromotionInfo();
                string reward_code = p_info.GetRewardCode();

                if (UnityEngine.Debug.isDebugBuild)
                {
                    Debug.Log("request reward :" + reward_code);
                }
                JsonDic result = new JsonDic();
                yield return SandBox.GarriNexSandBox.instance.UseCouponReq(101, reward_code, result);
                if (result.GetString("result") != "ok")
                {
                    Debug.LogError("HSPCGP reward fail : " + result.GetString("result"));
                    yield break;
                }

                bool complete_result = HSPCGP.CompletePromotion();
                Debug.Log("complete promotion : " + complete_result);

                // After the reward is granted, server messages are reloaded and the promotion
                // banner image is shown.
                MainUI.UI_MenuShortCut.instance.LoadMessageFromServer(false);
                MainUI.UI_HSPCGP_RewardImage.instance.Show(p_info.GetPromotionBannerLandUrl());
            }
            else
            {
                // Any other state besides NONE and READY_FOR_REWARD only sets up the promotion
                // button.
                MainUI.UI_HSPCGP_Button.instance.Setup();
            }
        }


        public Coroutine UnregisterAccount()
        {
            return StartCoroutine(_UnregisterAccount());
        }
        public IEnumerator _UnregisterAccount()
        {
            Job_WithdrawAccount withdraw_account = new Job_WithdrawAccount();
            yield return StartCoroutine(withdraw_account.DoJob());
            // Server-side withdrawal and the return to the login scene happen only after a
            // successful SDK withdrawal. The server result is not checked before exiting. On SDK
            // failure nothing changes, including job_result.
            if (withdraw_account.result.IsSuccess())
            {
                JsonDic result = new JsonDic();
                yield return SandBox.GarriNexSandBox.instance.WithdrawUserReq(result);
                AppControl.instance.ExitToLogin(SceneChangeHint.MoveToStartup_Logout);
            }
        }

        public Coroutine PurchaseItem(string itemCode, int product_ref_id)
        {
            return StartCoroutine(_PurchaseItem(itemCode, product_ref_id));
        }

        public IEnumerator _PurchaseItem(string itemCode, int product_ref_id)
        {
            // Guests get an alert and no purchase. After LayerUp, every exit path calls LayerDown,
            // so input stays blocked through the purchase, delivery and shop refresh.
            if (IsGuestLogin())
            {
                Popup.UI_Popup.Spawn_CommonAlert(MultiLangTable.GetString("POPUP_NOT_AVAILABLE_IN_GUEST_MODE"));
                yield break;
            }

            InputModule.LayerUp();
            Job_PurchaseItem purchase_item = new Job_PurchaseItem();
            yield return StartCoroutine(purchase_item.DoJob(itemCode));
            if (false == purchase_item.result.IsSuccess())
            {
                InputModule.LayerDown();
                // A failure with code 524296 closes without an alert and leaves job_result
                // unchanged. Every other failure shows a localized error.
                if (purchase_item.result.GetCode() != 524296)
                {
                    job_result = MultiLangTable.GetString("HSP_ERROR_PURCHASE", purchase_item.result.GetCode().ToString());
                    Popup.UI_Popup.Spawn_CommonAlert(job_result);
                }
                yield break;
            }

            // Business events go to three analytics services, and only after a successful
            // purchase.
            GA_GarriNexEvent.WriteEvent_Business(itemCode, product_ref_id);
            Upsight_Control.WriteEvent_Business(itemCode, product_ref_id);
            ADX_Control.WriteEvent_Business(itemCode, product_ref_id);

            if( AppControl.instance.IsGlobalVersion() )
            {
                SandBox.PlayerCharacter pc_data = SandBox.GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter();
                // The reference price is cast to float and sent as both price values in USD, along
                // with the current character's level.
                float price = (float)SandBox.RefPurchaseInfo.GetInstance().GetPrice( product_ref_id );

                Toast.Analytics.GameAnalytics.tracePurchase(itemCode, price, price, "USD", (int)pc_data.Level);
            }

            // Delivery grants the bought item through the game server. Its job_result decides
            // whether the shops are refreshed or an alert is shown.
            yield return this.Check_n_Delivery_PurchasedItem();
            if (job_result != "ok")
            {
                InputModule.LayerDown();
                Popup.UI_Popup.Spawn_CommonAlert(job_result);
                yield break;
            }
            job_result = "ok";

            JsonDic result = new JsonDic();
            yield return SandBox.GarriNexSandBox.instance.LoadUserEventShopReq(result);

            // With the goblin_shop patch applied, the premium shop's bought info is reloaded from
            // the server. Otherwise the event shop and the cash shop's Ruby category are
            // refreshed.
            if( SandBox.VersionConfig.IsPatchApplied("goblin_shop"))
            {
                result.Clear();
                yield return SandBox.GarriNexSandBox.instance.ReloadUserShopBoughtInfoReq(result);
                MainUI.UI_PremiumShop.instance.RefreshProductList();
            }
            else
            {
                MainUI.UI_EventShop.instance.CheckEventShopState();
                MainUI.UI_CashShop.instance.ShowCategoryItem(MainUI.UI_CashShop.Category_Type.Ruby);
            }
            InputModule.LayerDown();

            // Global users who did not log in with Facebook are then offered a Facebook login.
            if (AppControl.instance.IsGlobalVersion())
            {
                if (login_type != HSPCore.HSPLoginType.IDP_FACEBOOK)
                {
                    Popup.UI_Popup_Suggest_Facebook_Login.instance.Show();
                }
            }
        }


        public Coroutine Check_n_Delivery_PurchasedItem()
        {
            return StartCoroutine(_Check_n_Delivery_PurchasedItem());
        }
        public IEnumerator _Check_n_Delivery_PurchasedItem()
        {
            // Waits for any running login to finish before requesting delivery. The elapsed time
            // is logged only when it passed 0.01 seconds, which means a real wait took place.
            if (login_processing)
            {
                UnityEngine.Debug.Log("start waiting hsp login");
            }
            float st_time = Time.realtimeSinceStartup;
            while (login_processing)
            {
                yield return new WaitForEndOfFrame();
            }
            float d_time = Time.realtimeSinceStartup - st_time;
            if (d_time > 0.01f)
            {
                UnityEngine.Debug.Log("end waiting hsp login : " + d_time);
            }

            Job_RequestItemDelivery item_delivery = new Job_RequestItemDelivery();
            yield return StartCoroutine(item_delivery.DoJob());
            // Asks HSP for undelivered items. Any remaining items are sent to the game server with
            // the transaction id, the sequence string and the receipt.
            if (false == item_delivery.result.IsSuccess())
            {
                job_result = MultiLangTable.GetString("HSP_ERROR_ITEM_DELIVERY", item_delivery.result.GetCode().ToString());
                yield break;
            }

            // Having no pending items counts as success.
            if (item_delivery.itemInfoList == null || item_delivery.itemInfoList.Count <= 0)
            {
                job_result = "ok";
                yield break;
            }

            JsonDic result = new JsonDic();
            yield return SandBox.GarriNexSandBox.instance.PurchaseCash(result, item_delivery.transactionId.ToString(), item_delivery.sequenceString, item_delivery.receipt);
            // A server failure sets job_result and also shows a request-error popup.
            if (result.GetString("result") != "ok")
            {
                job_result = "PurchseCash fail : " + result.GetString("result");
                Popup.UI_Popup.Spawn_CommonSendReqError(result.GetString("result"));
                yield break;
            }

            job_result = "ok";
        }

        public Coroutine PostProcess_StartMain()
        {
            return StartCoroutine(_PostProcess_StartMain());
        }
        public IEnumerator _PostProcess_StartMain()
        {
            // The promotion check runs first and delivery second. Delivery also waits for any
            // login in progress.
            yield return Check_n_Start_Promotion();
            yield return Check_n_Delivery_PurchasedItem();
        }

        private void Start()
        {
            // In the editor the SDK is never created, and the Spawn methods also return early
            // there. If AppControl is not ready, this is only logged and creation goes ahead with
            // its values. The UI listener is registered here, so waiting for a view to close
            // depends on Start having run.
            if (Application.isEditor)
            {
                return;
            }

            if (AppControl.instance.IsReady() == false)
            {
                UnityEngine.Debug.LogError("AppControl is not ready");
            }

            HSPCore.CreateInstance(AppControl.instance.gameNo, AppControl.instance.gameID, AppControl.instance.gameVersion );

            HSPUiLauncher.GetInstance().addUiEventListener(ui_event_listener);

            if (AppControl.instance.IsGlobalVersion() )
            {
                ADX_Control.PrepareSingleton();
                Upsight_Control.PrepareSingleton();
            }
        }

        public IEnumerator OnApplicationFocus(bool bFocus)
        {
            // When focus returns after a successful login, with no login or remap running, this
            // logs in again with the non-manual overload. The result is not checked and no flags
            // change.
            if (bFocus && login_processing == false && remap_processing == false && last_login_success == true)
            {
                HSPControl.Job_Login login = new HSPControl.Job_Login();
                yield return StartCoroutine(login.DoJob(false));
            }

            yield break;
        }

        public IEnumerator OnApplicationPause(bool bPause)
        {
            yield break;
        }

	    /// <summary>
	    /// On a transport error, fills result with "result" = "fail" plus "error". Otherwise it
	    /// fills "result" = "success" plus the parsed JSON under "data". Callers check "result"
	    /// before reading "data".
	    /// </summary>
	    public static IEnumerator CallApiF(string full_uri, JsonDic result)
	    {
            result.Clear();

		    // Only the part before '?' is logged, which keeps the query string and its access
		    // token out of the log.
		    UnityEngine.Debug.Log("call:" + full_uri.Split('?')[0]);
		    using (WWW www = new WWW(full_uri))
		    {
			    yield return www;

			    if (www.error != null)
			    {
                    result.Add("result", "fail");
                    result.Add("error", www.error);
				    UnityEngine.Debug.LogError(www.error);
                    yield break;
			    }
			    else
			    {
				    UnityEngine.Debug.Log("result:" + www.text);
			    }

                // The response body must be a JSON object, because the cast to JsonDic fails for
                // other JSON values.
                JsonDic result_data = (JsonDic)Json.Deserialize(www.text);

                result.Add("result", "success");
                result.Add("data", result_data);
		    }
	    }


        public Coroutine Login( bool bManual )
        {
            return StartCoroutine( _Login( bManual) );
        }


        public Coroutine LoginForGlobal()
        {
            return StartCoroutine(_LoginForGlobal());
        }
        public IEnumerator _LoginForGlobal()
        {
            // Global login flow. Every exit path clears login_processing, and only a full pass
            // sets last_login_success and job_result "ok".
            login_processing = true;
            last_login_success = false;

            // Terms are shown until they are accepted once. A refusal is not saved, so the alert
            // returns next time, and login goes ahead either way.
            if (PlayerPrefs.GetInt("App_TermsAgree", 0) == 0)
            {
                Job_AlertViewWithToastTerms terms = new Job_AlertViewWithToastTerms();
                yield return StartCoroutine(terms.DoJob());
                UnityEngine.Debug.Log("terms : " + terms.is_agree);
                if (terms.is_agree)
                {
                    PlayerPrefs.SetInt("App_TermsAgree", 1);
                }
            }

            // The saved string must match an HSPLoginType name, because Enum.Parse throws
            // otherwise. With nothing saved it is UNKNOWN, which takes the provider branch below.
            login_type = (HSPCore.HSPLoginType)System.Enum.Parse(typeof(HSPCore.HSPLoginType), PlayerPrefs.GetString("App_LoginType", HSPCore.HSPLoginType.UNKNOWN.ToString()));
            UnityEngine.Debug.Log("saved login type : " + login_type.ToString());

            Job_Login login = new Job_Login();

            // Saved guest types log in with provider NONE. Any other value, UNKNOWN included, logs
            // in with idp_auth_type.
            if (login_type == HSPCore.HSPLoginType.GUEST || login_type == HSPCore.HSPLoginType.IDP_GUEST)
            {
                yield return StartCoroutine(login.DoJob(HSPCore.HSPOAuthProviderType.NONE));
                if (false == login.result.IsSuccess())
                {
                    PostProcessLoginFail(login);
                    login_processing = false;
                    yield break;
                }
                // The login type HSP actually grants replaces the saved one and is stored for the
                // next start.
                login_type = HSPCore.GetInstance().GetLoginType();
                UnityEngine.Debug.Log("save login type : " + login_type.ToString());
                PlayerPrefs.SetString("App_LoginType", login_type.ToString());
            }
            else
            {
                yield return StartCoroutine(login.DoJob(idp_auth_type));
                if (false == login.result.IsSuccess())
                {
                    PostProcessLoginFail(login);
                    login_processing = false;
                    yield break;
                }
                login_type = HSPCore.GetInstance().GetLoginType();
                UnityEngine.Debug.Log("save login type : " + login_type.ToString());
                PlayerPrefs.SetString("App_LoginType", login_type.ToString());
            }

            // In this flow the account id is the HSP member number.
            account_id = GetHSPMemberNo();

            job_result = "ok";
            login_processing = false;
            last_login_success = true;
        }


        public Coroutine RemapToFacebook()
        {
            return StartCoroutine(_RemapToFacebook());
        }
        public IEnumerator _RemapToFacebook()
        { 
            // Moves the current login to Facebook. The first mapping attempt is not forced, so an
            // identity already tied to another member comes back as a failure with prevMemberNo
            // set. remap_processing holds off focus re-logins meanwhile.
            if (login_type == HSPCore.HSPLoginType.IDP_FACEBOOK)
            {
                UnityEngine.Debug.LogError("already remaped to facebook");
                yield break;
            }
            UnityEngine.Debug.Log("start remapping : " + HSPCore.GetInstance().GetLoginType().ToString() + " : " + HSPCore.GetInstance().GetState().ToString());

            remap_processing = true;

            Job_AccountRemapping remap_account = new Job_AccountRemapping();
            yield return StartCoroutine(remap_account.DoJob(idp_mapping_type, false));
            if (remap_account.result.IsSuccess())
            {
                login_type = HSPCore.GetInstance().GetLoginType();
                UnityEngine.Debug.Log("save login type : " + login_type.ToString());
                PlayerPrefs.SetString("App_LoginType", login_type.ToString());
            }
            else if (remap_account.result.GetCode() == 0x0014006D) // already used facebook member id
            {
                List<string> prev_member_list = new List<string>();
                JsonDic prev_member_result = new JsonDic();

                // The earlier account is looked up as member number plus ":hsp", e.g. "12345:hsp",
                // and then its guardians are loaded. Only when both answer "ok" is the user asked
                // to choose.
                prev_member_list.Add(remap_account.prevMemberNo.ToString() + ":hsp");

                bool select_result = false;
                yield return SandBox.GarriNexSandBox.instance.LoadExistingFriendInfoReq(prev_member_list, prev_member_result);

                if (prev_member_result.GetString("result") == "ok")
                {
                    prev_member_result.Clear();
                    yield return SandBox.GarriNexSandBox.instance.LoadFriendInfoGuardiansReq(remap_account.prevMemberNo.ToString(), "hsp", prev_member_result);
                    if (prev_member_result.GetString("result") == "ok")
                    {
                        yield return StartCoroutine(Popup.UI_Popup_RemapAccount.instance.Spawn(remap_account.prevMemberNo.ToString()));
                        select_result = Popup.UI_Popup_RemapAccount.instance.select_result;
                    }
                    else
                    {
                        UnityEngine.Debug.LogError("can't find existing guardians : " + remap_account.prevMemberNo.ToString()  );
                        select_result = false;
                    }
                }
                else
                {
                    UnityEngine.Debug.LogError("can't find existing user : " + remap_account.prevMemberNo.ToString());
                    select_result = false;
                }

                // Choosing the earlier account logs out, returns to the login scene and stores
                // IDP_FACEBOOK. The next global login then takes the provider branch with
                // Facebook.
                if (select_result)
                {
                    Job_Logout logout = new Job_Logout();
                    yield return StartCoroutine(logout.DoJob());
                    if (false == logout.result.IsSuccess())
                    {
                        job_result = MultiLangTable.GetString("HSP_ERROR_LOGIN", logout.result.GetCode().ToString());
                        remap_processing = false;
                        yield break;
                    }

                    AppControl.instance.ExitToLogin(SceneChangeHint.MoveToStartup_Logout);

                    job_result = "need login";

                    login_type = HSPCore.HSPLoginType.IDP_FACEBOOK;
                    UnityEngine.Debug.Log("save login type : " + login_type.ToString());
                    PlayerPrefs.SetString("App_LoginType", login_type.ToString());
                }
                else
                {
                    // Keeping the current account forces the mapping onto it with the same job
                    // instance. It then reloads SNS data and saves the Facebook id to the server.
                    yield return StartCoroutine(remap_account.DoJob(idp_mapping_type, true));
                    if (false == remap_account.result.IsSuccess())
                    {
                        job_result = MultiLangTable.GetString("HSP_ERROR_LOGIN", remap_account.result.GetCode().ToString());
                        remap_processing = false;
                        yield break;
                    }
                    login_type = HSPCore.GetInstance().GetLoginType();
                    UnityEngine.Debug.Log("save login type : " + login_type.ToString());
                    PlayerPrefs.SetString("App_LoginType", login_type.ToString());

                    yield return this.LoadSNSData();
                    JsonDic json_result = new JsonDic();
                    json_result.Clear();
                    yield return SandBox.GarriNexSandBox.instance.SaveSnsInfoReq("facebook", SNS.SNSLocalUser.GetID(), json_result);
                }
            }
            else
            {
                // Other failures still load SNS data and save the Facebook id when one was found.
                // job_result keeps the localized error, and remap_processing is cleared before
                // returning.
                yield return this.LoadSNSData();
                job_result = MultiLangTable.GetString("HSP_ERROR_LOGIN", remap_account.result.GetCode().ToString());
                remap_processing = false;

                if (false == string.IsNullOrEmpty(SNS.SNSLocalUser.GetID()))
                {
                    JsonDic result = new JsonDic();
                    yield return SandBox.GarriNexSandBox.instance.SaveSnsInfoReq("facebook", SNS.SNSLocalUser.GetID(), result);
                    Debug.LogError("save sns info req result - " + result.GetString("result"));
                }
                yield break;
            }

            // Reached after a first-try success, after choosing the earlier account, or after a
            // successful forced remap.
            job_result = "ok";
            remap_processing = false;
        }
    }
}
