using System;
using System.Collections.Generic;
using GarriNex;
using GarriNex.MainUI;
using GarriNex.Popup;
using GarriNex.SandBox;
using GarriNex.SNS;
using TelteLor;
using TelteLor.MiniJSON;
using TelteLor.UI;
using UnityEngine;
using Xunit;

// The device path (Application.isEditor false): HSP sign-in, account, billing, promotion, Kakao, push and
// analytics through HSPControl, GarriNexSandBox and AppControl on the vendor stand-ins and the game server's stand-in.
public class PlatformTests : IDisposable
{
	readonly GameServerFixture f = new GameServerFixture();
	readonly List<string> log = new List<string>();
	readonly string server_setting = Environment.GetEnvironmentVariable("GARRINEX_SERVER");

	public PlatformTests()
	{
		// A fresh install's saved settings.
		Application.persistentDataPath = System.IO.Path.Combine(f.cache_dir, "persistent");
		Application.isEditor = false;
		Application.platform = RuntimePlatform.Android;
		Engine.Logged += (type, msg) => log.Add(msg);
		Environment.SetEnvironmentVariable("GARRINEX_SERVER", f.server.Address);
		// The UI fonts the game ships (art): the ui text table swaps labels to them.
		Resources.Add("font/NanumGothicBold", TestFont());
		Resources.Add("font/BRLNSDB", TestFont());
	}

	// The Startup scene makes HSPControl; its Start runs on the first frame.
	HSPControl StartHsp(bool global)
	{
		AppControl.instance.global_version = global;
		HSPControl.PrepareSingleton();
		Engine.RunFrame();
		return HSPControl.instance;
	}

	public void Dispose()
	{
		Environment.SetEnvironmentVariable("GARRINEX_SERVER", server_setting);
		HSPCore.guestMemberNo = 1;
		HSPCore.loginResult = null;
		HSPCore.mappingResult = new HSPResult(-1);
		HSPCore.mappedMemberNo = 0;
		HSPKakao.kakaoIds.Clear();
		HSPPayment.paid = false;
		HSPCGP.state = HSPCGP.HSPPromotionState.NONE;
		HSPCGP.info = new HSPCGP.HSPPromotionInfo();
		HSPUtil.agreeTerms = false;
		KakaoFriends.Instance.friends.Clear();
		KakaoFriends.Instance.appFriends.Clear();
		KakaoLocalUser.Instance.userId = string.Empty;
		GA.events.Clear();
		AdXTracking.events.Clear();
		Toast.Analytics.GameAnalytics.events.Clear();
		Application.persistentDataPath = null;
		f.Dispose();
	}

	static KakaoFriends.Friend Friend(string id, string nickname, bool blocked)
	{
		KakaoFriends.Friend k = new KakaoFriends.Friend();
		k.userid = id;
		k.nickname = nickname;
		k.messageBlocked = blocked;
		return k;
	}

	static T Child<T>(GameObject parent, string name) where T : Component
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		return go.AddComponent<T>();
	}

	static T Part<T>(GameObject prefab, string name) where T : Component
	{
		GameObject go = Engine.NewPrefab(name);
		go.transform.parent = prefab.transform;
		return go.AddComponent<T>();
	}

	static T Closed<T>() where T : Component
	{
		GameObject go = new GameObject(typeof(T).Name);
		go.SetActive(false);
		return go.AddComponent<T>();
	}

	static Font TestFont()
	{
		return new Font { material = new Material(Shader.Find("Unlit/Transparent")) };
	}

	static TextLabel Label(GameObject parent, string name)
	{
		TextLabel t = Child<TextLabel>(parent, name);
		t.font = TestFont();
		return t;
	}

	// The common popup of the main scene, with its title, text and four buttons.
	static UI_Popup MakePopup()
	{
		GameObject go = new GameObject("UI_Popup");
		UI_Popup p = go.AddComponent<UI_Popup>();
		p.title = Label(go, "title");
		p.desc = Label(go, "desc");
		p.buttons = new ButtonControl[4];
		p.button_images = new FrameBoard[3];
		p.button_texts = new TextLabel[3];
		p.button_colors = new Texture[4];
		for (int i = 0; i < 4; i++)
			p.buttons[i] = Child<ButtonControl>(go, i == 1 ? "btn_other" : "btn" + i);
		for (int i = 0; i < 3; i++)
		{
			p.button_images[i] = Child<FrameBoard>(go, "img" + i);
			p.button_texts[i] = Label(go, "txt" + i);
		}
		p.SendMessage("InitSingleton");
		return p;
	}

	// A Kakao build's sign-in: HSP member 42 whose Kakao id is k-42, with one friend in the game and one not.
	string KakaoSignIn()
	{
		StartHsp(false);
		HSPCore.guestMemberNo = 42;
		HSPKakao.kakaoIds[42] = "k-42";
		KakaoFriends.Instance.appFriends.Clear();
		KakaoFriends.Instance.friends.Clear();
		KakaoFriends.Instance.appFriends.Add(Friend("k-7", "Ann", false));
		KakaoFriends.Instance.friends.Add(Friend("k-8", "Bob", true));
		KakaoLocalUser.Instance.userId = "k-42";
		KakaoLocalUser.Instance.nickName = "Me";
		f.Run(f.Client.TryToLogin(null, true));
		return f.Client.GetLoginResult();
	}

	// A test's own payment of the store item ruby_100 (100 cash), bought from the main scene's shop (closed panels).
	void PayFromTheShop()
	{
		HSPPayment.paid = true;
		f.server.ItemCash["ruby_100"] = 100;
		UI_EventShop.instance = Closed<UI_EventShop>();
		UI_CashShop.instance = Closed<UI_CashShop>();
	}

	PlayerCharacter CreatePc()
	{
		JsonDic result = new JsonDic();
		f.Run(f.Client.CreatePcReq("Robin", 2, result));
		Assert.Equal("ok", result.GetString("result"));
		return f.Client.GetGameUserInfo().GetCurCharacter();
	}

	[Fact]
	public void KakaoBuildSignsInThroughHspAtTheAddressHspGivesAndLoadsKakaoData()
	{
		// The client starts pointed elsewhere; sign-in asks HSP for the game server's address.
		f.Client.ServerAddr = "127.0.0.1:1";
		Assert.Equal("ok", KakaoSignIn());
		Assert.Equal(f.server.Address, f.Client.ServerAddr);

		JsonDic login = f.server.Requests[0];
		Assert.Equal("login_req", login.GetString("message_id"));
		Assert.Equal("k-42", login.GetString("account_id"));
		Assert.Equal("hsp", login.GetString("account_type"));
		Assert.Equal("42", login.GetString("hsp_uid"));
		Assert.Equal("k-42", CrashReporter.UserID);

		// Kakao friends and the local user, as the extension gave them.
		Assert.Equal("Ann", SNSFriends.GetAppFriend("k-7").GetNickname());
		Assert.Single(SNSFriends.friends_install);
		Assert.True(SNSFriends.friends_not_install[0].IsMessageBlocked());
		Assert.Equal("k-42", SNSLocalUser.GetID());
		Assert.Equal("pi_k-42", SNSLocalUser.GetProfileImageFilePath());

		// Analytics: access times per step and the adbrix first-time marks.
		Assert.Contains(GA.events, e => e.StartsWith("Design|Access:01HSPLogin|"));
		Assert.Contains(GA.events, e => e.StartsWith("Design|Access:02LoadKakaoData|"));
		Assert.Contains("adbrix first time experience : KaKaoTalkConnectSuccess", log);

		// A member with no Kakao id can't sign in on this build.
		HSPKakao.kakaoIds.Clear();
		f.Run(HSPControl.instance.Login(true));
		Assert.Equal("HSP_ERROR_QUERY_KAKAO_ID", HSPControl.instance.GetJobResult());
	}

	[Fact]
	public void GlobalBuildSignsInWithTheMemberNoAndHspStopsSignInForMaintenance()
	{
		StartHsp(true);
		HSPCore.guestMemberNo = 77;
		HSPUtil.agreeTerms = true;
		Assert.Equal("ok", f.SignIn());
		JsonDic login = f.server.Requests[0];
		Assert.Equal("77", login.GetString("account_id"));
		Assert.Equal("hsp", login.GetString("account_type"));
		Assert.Equal("77", login.GetString("hsp_uid"));
		Assert.Equal(1, PlayerPrefs.GetInt("App_TermsAgree"));
		Assert.Equal("GUEST", PlayerPrefs.GetString("App_LoginType"));

		// HSP answers "inspection" (code 0x2004, detail 0x200e): no request reaches the game server.
		HSPCore.loginResult = new HSPResult(0x2004, 0x200e);
		int sent = f.server.Requests.Count;
		Assert.Equal("hsp inspection", f.SignIn());
		Assert.Equal(sent, f.server.Requests.Count);
	}

	[Fact]
	public void LogoutWithdrawalAndRemapToFacebook()
	{
		Assert.Equal("ok", KakaoSignIn());
		CreatePc();

		// Remap: the Facebook id already belongs to member 555; the remap popup finds no data of it, so the
		// mapping is forced onto this account and its SNS id saved.
		HSPCore.mappingResult = new HSPResult(0x0014006D);
		HSPCore.mappedMemberNo = 555;
		UI_Popup_RemapAccount._instance = new GameObject("remap").AddComponent<UI_Popup_RemapAccount>();
		f.Run(HSPControl.instance.RemapToFacebook());
		Assert.Equal("ok", HSPControl.instance.GetJobResult());
		JsonDic existing = f.LastSent("load_existing_friend_info_once_req");
		Assert.Equal("555", ((JsonDic)existing.GetArray("account_list")[0]).GetString("_account_id"));
		Assert.Equal("555", f.LastSent("load_friend_info_guardians_req").GetString("friend_account_id"));
		Assert.Equal("k-42", f.LastSent("save_sns_info_req").GetString("sns_uid"));
		Assert.Equal("IDP_FACEBOOK", PlayerPrefs.GetString("App_LoginType"));

		// Logout clears the game user.
		f.Run(HSPControl.instance.Logout());
		Assert.Equal("ok", HSPControl.instance.GetJobResult());
		Assert.False(HSPControl.instance.IsSessionOnline());
		Assert.Equal(0, f.Client.GetGameUserInfo().UserUid);

		// Withdrawal: HSP first, then the game server drops the account (then the scene changer goes back to Startup).
		Assert.Equal("ok", KakaoSignIn());
		f.Run(HSPControl.instance.UnregisterAccount());
		Assert.Equal(1, f.server.CountReceived("withdraw_user_req"));
		Assert.False(f.server.Accounts.ContainsKey("k-42"));
		Assert.False(HSPControl.instance.IsSessionOnline());
	}

	[Fact]
	public void AGuestCannotBuy()
	{
		// An HSP guest on the Kakao build.
		PlayerPrefs.SetString("App_LoginType", "GUEST");
		f.Run(StartHsp(false).LoginForGlobal());
		Assert.True(HSPControl.instance.IsGuestLogin());
		UI_Popup popup = MakePopup();
		int layer = InputModule.layer;
		f.Run(HSPControl.instance.PurchaseItem("ruby_100", 501));
		Assert.True(popup.gameObject.activeSelf);
		Assert.Equal("POPUP_NOT_AVAILABLE_IN_GUEST_MODE", popup.desc.text);
		Assert.Equal(layer + 1, InputModule.layer);
		Assert.Empty(GA.events.FindAll(e => e.StartsWith("Business|")));
	}

	[Fact]
	public void UnpaidPurchaseFailsAndAPaidOneIsDeliveredByTheServer()
	{
		Assert.Equal("ok", KakaoSignIn());
		PlayerCharacter pc = CreatePc();
		UI_Popup popup = MakePopup();
		long cash = f.Client.GetGameUserInfo().Cash;
		int layer = InputModule.layer;

		f.Run(HSPControl.instance.PurchaseItem("ruby_100", 501));
		Assert.StartsWith("HSP_ERROR_PURCHASE", popup.desc.text);
		Assert.Equal(layer + 1, InputModule.layer);
		Assert.Equal(0, f.server.CountReceived("deliver_item_req"));
		Assert.Equal(cash, f.Client.GetGameUserInfo().Cash);

		// Paid: HSP hands the item for delivery and the server credits it.
		PayFromTheShop();
		layer = InputModule.layer;
		f.Run(HSPControl.instance.PurchaseItem("ruby_100", 501));
		JsonDic deliver = f.LastSent("deliver_item_req");
		Assert.Equal("ruby_100", deliver.GetString("delivery_receipt"));
		Assert.Equal(pc.PcUid, deliver.GetInt("pc_uid"));
		Assert.False(string.IsNullOrEmpty(deliver.GetString("delivery_sequences")));
		Assert.Equal(cash + 100, f.Client.GetGameUserInfo().Cash);
		Assert.Contains("Business|ruby_100|KRW|1100", GA.events);
		Assert.Equal(layer, InputModule.layer);
	}

	[Fact]
	public void PromotionRewardIsCompletedOnlyAfterTheServerTakesTheCode()
	{
		Assert.Equal("ok", KakaoSignIn());
		UI_MenuShortCut.instance = Closed<UI_MenuShortCut>();
		UI_HSPCGP_RewardImage.instance = new GameObject("reward").AddComponent<UI_HSPCGP_RewardImage>();
		UI_HSPCGP_RewardImage.instance.url_image = Child<PictureControl>(UI_HSPCGP_RewardImage.instance.gameObject, "img");

		f.Run(HSPControl.instance.Check_n_Start_Promotion());
		Assert.Equal("nothing to promotion", HSPControl.instance.GetJobResult());

		// A code the server refuses: the promotion stays open.
		HSPCGP.state = HSPCGP.HSPPromotionState.READY_FOR_REWARD;
		HSPCGP.info.rewardCode = "PROMO-8";
		f.Run(HSPControl.instance.Check_n_Start_Promotion());
		Assert.Equal(HSPCGP.HSPPromotionState.READY_FOR_REWARD, HSPCGP.state);

		f.server.Coupons.Add("PROMO-7");
		HSPCGP.info.rewardCode = "PROMO-7";
		f.Run(HSPControl.instance.Check_n_Start_Promotion());
		JsonDic coupon = f.LastSent("use_coupon_req");
		Assert.Equal(101, coupon.GetInt("coupon_type"));
		Assert.Equal("PROMO-7", coupon.GetString("coupon_id"));
		Assert.Equal(HSPCGP.HSPPromotionState.NONE, HSPCGP.state);
		Assert.True(UI_HSPCGP_RewardImage.instance.gameObject.activeSelf);
	}

	UI_InviteFriends_Item InviteSlot(string account_id)
	{
		UI_InviteFriends_Item slot = new GameObject("slot").AddComponent<UI_InviteFriends_Item>();
		slot.account_id = account_id;
		slot.blind = Child<FrameBoard>(slot.gameObject, "blind");
		slot.btn_invite = Child<ButtonControl>(slot.gameObject, "btn_invite");
		slot.blind.gameObject.SetActive(false);
		return slot;
	}

	[Fact]
	public void KakaoInviteMessageSentThenConfirmedByTheServerOrItsErrorShown()
	{
		Assert.Equal("ok", KakaoSignIn());
		KakaoFriends.Instance.friends.Add(Friend("k-2", "Di", false));
		GameObject prefab = Engine.NewPrefab("UI_InviteFriends");
		UI_InviteFriends list = prefab.AddComponent<UI_InviteFriends>();
		list.btn_close = Part<ButtonControl>(prefab, "btn_close");
		list.total_invited_count = Part<TextLabel>(prefab, "total");
		list.total_invited_count.font = TestFont();
		list.gauge_invite = Part<SpriteGauge>(prefab, "gauge");
		Resources.Add("ui/UI_InviteFriends", prefab);
		UI_InviteFriends.instance.gameObject.SetActive(true);
		UI_Popup popup = MakePopup();

		// The player confirms the invite popup: the server allows it, Kakao sends, the server records it.
		UI_InviteFriends_Item slot = InviteSlot("k-2");
		UI_Popup.Spawn_SendInviteKakaoMessage(slot);
		popup.SendMessage("OnBtnClick", popup.buttons[1]);
		GameServerFixture.RunUntil(() => slot.blind.gameObject.activeSelf);
		Assert.Equal("complete", UI_InviteFriends.instance.kakao_result);
		Assert.Equal("k-2", f.LastSent("invite_friend_req").GetString("friend_account_id"));
		Assert.False(slot.btn_invite.gameObject.activeSelf);
		Assert.Equal("POPUP_FRIEND_SUCCESS_INVITE_MSG", popup.desc.text);

		// Kakao refuses a receiver who is not a friend: its status and message are shown, the server is not told.
		UI_InviteFriends_Item stranger = InviteSlot("k-404");
		UI_Popup.Spawn_SendInviteKakaoMessage(stranger);
		popup.SendMessage("OnBtnClick", popup.buttons[1]);
		GameServerFixture.RunUntil(() => popup.desc.text.StartsWith("[Status]"));
		Assert.Equal("[Status] : -1 , [Message] : no such friend", popup.desc.text);
		Assert.Equal(1, f.server.CountReceived("invite_friend_req"));
	}

	[Fact]
	public void PushRegistrationAnswerKeepsTheRegistrationId()
	{
		GCMControl gcm = new GameObject("GCMControl").AddComponent<GCMControl>();
		GCMControl.Register();
		gcm.SendMessage("OnGCMCallback", "{\"cmd\":\"register\",\"result\":\"success\",\"reg_id\":\"reg-1\"}");
		Assert.Equal("reg-1", GCMControl.reg_id);
		Assert.Contains("GCM registered :reg-1:True", log);

		PushNotification.SetEnableNotify(false);
		Assert.NotNull(PushNotification.instance);
	}

	[Fact]
	public void GlobalBuildReportsLaunchAndSalesToAnalyticsAndAds()
	{
		AppControl.instance.market_type = MarketType.AppStore;
		StartHsp(true);
		Assert.Equal(new[] { "reportAppOpen|YOUR_ADX_APP_KEY|YOUR_ADX_CLIENT_ID|YOUR_ITUNES_APP_ID", "SendAdXEvent|Launch||" }, AdXTracking.events);
		Assert.NotNull(Upsight_Control.instance);

		GA_GarriNexEvent.WriteEvent_AcqFunnel(FunnelStep.Login, 5, "Tutorial");
		Assert.Contains("Design|AcqFunnel:04Login:05Tutorial", GA.events);

		// A purchase on the global build: every tracker gets the sale at the store's price, then Facebook is offered.
		Assert.Equal("ok", f.SignIn());
		CreatePc();
		PayFromTheShop();
		GameObject prefab = Engine.NewPrefab("UI_Popup_Suggest_Facebook_Login");
		UI_Popup_Suggest_Facebook_Login suggest = prefab.AddComponent<UI_Popup_Suggest_Facebook_Login>();
		suggest.btn_login = Part<ButtonControl>(prefab, "btn_login");
		suggest.btn_cancel = Part<ButtonControl>(prefab, "btn_cancel");
		suggest.btn_close = Part<ButtonControl>(prefab, "btn_close");
		suggest.txt_bonus_count = Part<TextLabel>(prefab, "bonus");
		suggest.txt_suggest_text_2 = Part<TextLabel>(prefab, "text");
		Resources.Add("ui/UI_Popup_Suggest_Facebook_Login", prefab);
		f.Run(HSPControl.instance.PurchaseItem("ruby_100", 501));
		Assert.Contains("Business|ruby_100|USD|499", GA.events);
		Assert.Contains("SendAdXEvent|Sale|4.99|USD", AdXTracking.events);
		Assert.Contains("tracePurchase|ruby_100|4.99|4.99|USD|1", Toast.Analytics.GameAnalytics.events);
		Assert.True(UI_Popup_Suggest_Facebook_Login.instance.gameObject.activeSelf);
	}
}
