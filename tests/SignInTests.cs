/*
 * Tests of sign-in, each on a fresh GameServerFixture whose Client coroutines run through f.Run
 * against f.server, which logs every request, counts requests by message_id, and can script the
 * next answer or fail the next HTTP call. Most tests call f.SignIn first and check its result
 * string. They then inspect the client's GameUser, the Ref* table singletons or the server's
 * request log. f.StartClient begins a new client against the same server and account, so a second
 * SignIn exercises the returning-account and cached-table paths.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using GarriNex.SandBox;
using TelteLor;
using TelteLor.MiniJSON;
using TelteLor.UI;
using Xunit;

// Sign-in through GarriNexSandBox.instance against the game server's stand-in on loopback.
public class SignInTests : System.IDisposable
{
	/// <summary>
	/// xUnit builds a new instance of this class for each test, so each test gets its own fixture
	/// and server.
	/// </summary>
	readonly GameServerFixture f = new GameServerFixture();

	public void Dispose()
	{
		// The flag is static and HttpFailureIsRetried turns it off; restoring it before the
		// fixture goes keeps it from carrying into later tests.
		InputModule.enable_collision = true;
		f.Dispose();
	}

	/// <summary>
	/// Runs CreatePcReq to completion, requires an "ok" result, and returns the GameUser's current
	/// character, which the tests treat as the one just made.
	/// </summary>
	PlayerCharacter CreatePc(string name, byte class_type)
	{
		JsonDic result = new JsonDic();
		Assert.True(f.Run(f.Client.CreatePcReq(name, class_type, result)));
		Assert.Equal("ok", result.GetString("result"));
		return f.Client.GetGameUserInfo().GetCurCharacter();
	}

	[Fact]
	public void SignInLoadsTheTablesAndTheAccount()
	{
		Assert.Equal("ok", f.SignIn());

		// Every call after login_req carries the ruid that login_req gave.
		string ruid = f.Account.ruid;
		// A non-empty ruid is needed, or the loop below could pass by comparing empty strings.
		Assert.False(string.IsNullOrEmpty(ruid));
		List<JsonDic> requests = f.server.Requests;
		// The loop starts at index 1 because login_req is the call that yields the ruid and
		// carries none itself.
		Assert.Equal("login_req", requests[0].GetString("message_id"));
		for (int i = 1; i < requests.Count; i++)
			Assert.Equal(ruid, requests[i].GetString("ruid"));

		// Tables are parsed (a record by id) and stored in the cache.
		Assert.Equal("icon_sword", RefItems.GetRefItem(1001).item_icon);
		Assert.Equal(30, RefPcLevel.GetInstance()._table_data["2:1"].max_energy);
		Assert.Equal(60, RefMonster.GetMonster(5001).hp);
		Assert.Equal(5001, RefMap.GetInstance().GetFirstSeason().GetFloor(1).maps[0].monster_ref_id);
		// GetRefTableData looks the table up by name and returns the shared base type, so the cast
		// is needed to reach its text broker.
		RefUiText ui_text = (RefUiText)RefData.GetInstance().GetRefTableData("ref_ui_text");
		Assert.Equal("확인", ui_text._ui_module_broker.GetString("POPUP_TITLE_CONFIRM", MultiLangType.KOREAN));
		Assert.NotNull(RefData.GetInstance().ReadText("ref_items"));
		Assert.Equal(1, RefData.GetInstance().GetCurrentRevision());

		// A new account: load_user_req answered "created", and GameUser holds it.
		GameUser user = f.Client.GetGameUserInfo();
		// A freshly created account shows the account record's user_uid, 1000 gold and no
		// characters.
		Assert.Equal(f.Account.user.GetInt("user_uid"), user.UserUid);
		Assert.Equal(1000, user.Gold);
		Assert.Empty(user.pc_list);
	}

	[Fact]
	public void TablesComeFromTheCdnOncePerRevision()
	{
		List<string> log = new List<string>();
		// Collects every engine log message so the test can look for error text afterwards.
		UnityEngine.Engine.Logged += (type, msg) => log.Add(msg);
		Assert.Equal("ok", f.SignIn());
		// The two CDN paths a first sign-in fetches, in this order: Assert.Equal compares the
		// array with the recorded list element by element.
		string[] first = { "/cdn/ref_data/1/ref_revision", "/cdn/ref_data/1/ref_datas" };
		Assert.Equal(first, f.server.CdnRequests);
		Assert.DoesNotContain(log, m => m.StartsWith("load ref data revision error"));
		// The bundle's files are the cache: load_ref_data_req still runs, with the bundle header's revision, and downloads nothing.
		Assert.Equal(System.IO.File.ReadAllText(System.IO.Path.Combine(f.server.RefDataDir, "ref_items.json")), RefData.GetInstance().ReadText("ref_items"));
		Assert.Equal(1, f.server.Requests.Find(r => r.GetString("message_id") == "load_ref_data_req").GetInt("current_revision"));
		// No per-table download happens, because the bundle already filled the cache.
		Assert.Equal(0, f.server.CountReceived("load_ref_table_data_slim_req"));

		// The next app start at the same revision is up to date: no bundle.
		f.StartClient();
		Assert.Equal("ok", f.SignIn());
		// Only ref_revision is fetched again on the second start; ref_datas is not requested.
		Assert.Equal(new[] { first[0], first[1], first[0] }, f.server.CdnRequests);
	}

	[Fact]
	public void RevisionWithoutTotalFallsBackToTheServer()
	{
		List<string> log = new List<string>();
		UnityEngine.Engine.Logged += (type, msg) => log.Add(msg);
		// The scripted ref_revision answer carries a revision but no "total".
		f.server.AnswerNext("ref_revision", new JsonDic { { "revision", 1 } });
		Assert.Equal("ok", f.SignIn());
		Assert.Contains("ref_revision data is invalid", log);
		// After the invalid revision answer the bundle path is not fetched at all.
		Assert.Equal(new[] { "/cdn/ref_data/1/ref_revision" }, f.server.CdnRequests);
		// load_ref_data_req downloads every table instead.
		Assert.Equal(f.server.TableNames().Count, f.server.CountReceived("load_ref_table_data_slim_req"));
	}

	[Fact]
	public void CreatePcMakesTheFirstCharacter()
	{
		Assert.Equal("ok", f.SignIn());
		PlayerCharacter pc = CreatePc("Robin", 2);

		GameUser user = f.Client.GetGameUserInfo();
		Assert.Single(user.pc_list);
		// pc_list is keyed by PcUid and holds the same object CreatePc returned.
		Assert.Same(pc, user.pc_list[pc.PcUid]);
		Assert.Equal(2, pc.Class);
		Assert.Equal(1, pc.Level);
		Assert.Equal("Robin", pc.Name);
		// The level table loaded at sign-in has data for this class and level.
		Assert.NotNull(pc.GetLevelData());
	}

	[Fact]
	public void SkillTrainingDummyLoadsItsSlots()
	{
		Assert.Equal("ok", f.SignIn());
		PlayerCharacter pc = CreatePc("Robin", 1);
		// No public wrapper calls it (CharCreateTest's button ends at once): the client method itself.
		JsonDic result = new JsonDic();
		// GetMethod with NonPublic and Instance finds the private coroutine; Invoke returns its
		// IEnumerator, which is then started on the client. If the method is renamed, GetMethod
		// returns null and Invoke throws.
		IEnumerator req = (IEnumerator)typeof(GarriNexSandBox).GetMethod("_LoadPcSkillTrainingDummyReq", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(f.Client, new object[] { result });
		Assert.True(f.Run(f.Client.StartCoroutine(req)));
		Assert.Equal("ok", result.GetString("result"));
		// Slot 1 is learnable, slot 2 locked, and GetEmptySlot returns the slot 1 object itself.
		Assert.True(pc.GetSkillTrainingDummy().GetTrainingDummy(1).IsLearnable());
		Assert.True(pc.GetSkillTrainingDummy().GetTrainingDummy(2).IsLocked());
		Assert.Same(pc.GetSkillTrainingDummy().GetTrainingDummy(1), pc.GetSkillTrainingDummy().GetEmptySlot());
	}

	[Fact]
	public void ReturningAccountLoadsItsCharacter()
	{
		Assert.Equal("ok", f.SignIn());
		// Only the uid is kept, since StartClient replaces the client and its GameUser.
		int pc_uid = CreatePc("Robin", 2).PcUid;

		f.StartClient();
		Assert.Equal("ok", f.SignIn());
		// One load_user_req per sign-in, two in all.
		Assert.Equal(2, f.server.CountReceived("load_user_req"));
		PlayerCharacter pc = f.Client.GetGameUserInfo().GetCurCharacter();
		Assert.Equal(pc_uid, pc.PcUid);

		// Energy spent since: charge_energy_req's answer is what the client keeps.
		f.Account.pcs[pc_uid].pc["energy"] = 12;
		JsonDic result = new JsonDic();
		Assert.True(f.Run(f.Client.LoadCharacterData(result, null)));
		Assert.Equal("ok", result.GetString("result"));

		Assert.Equal(9001, pc.GetInventory().GetItemList()[0].RefId);
		Assert.Equal(30, pc.GetInventory().Size);
		Assert.Equal(2001, pc.GetEquips().FindItemBySlotId(1).RefId);
		Assert.Equal(2002, pc.GetEquips().FindItemBySlotId(3).RefId);
		Assert.Equal(2, pc.GetSkillActive().GetSkillDictionary().Count);
		// Deck position 1 holds skill 201, stored as a long.
		Assert.Equal(201L, pc.GetSkillSelected().GetDeck()[1]);
		Assert.Equal(12, pc.Energy);
		Assert.Equal(10, pc.Rp);
	}

	[Fact]
	public void WrongProtocolIsRefused()
	{
		// The server reports a protocol version other than the client's.
		f.server.ProtocolVersion = 104;
		Assert.Equal("invalid protocol", f.SignIn());
		// With the protocol refused, sign-in stops before the user is loaded.
		Assert.Equal(0, f.server.CountReceived("load_user_req"));
	}

	[Fact]
	public void EnterChatServerGivesTheChatAddress()
	{
		f.server.ChatPort = 12345;
		Assert.Equal("ok", f.SignIn());
		JsonDic result = new JsonDic();
		Assert.True(f.Run(f.Client.EnterChatReq(result)));
		GameUser user = f.Client.GetGameUserInfo();
		Assert.Equal("127.0.0.1", user.ChattingServerIp);
		Assert.Equal(12345, user.ChattingServerPort);
		// The chat token handed to the client is the login ruid.
		Assert.Equal(f.Account.ruid, user.ChattingServerToken);
	}

	[Fact]
	public void Ehr04SignsInAgainAndResends()
	{
		// The next enter_lobby_req is answered with the EHR04 code instead of a normal reply.
		f.server.AnswerNext("enter_lobby_req", "EHR04");
		Assert.Equal("ok", f.SignIn());
		// The client logged in again and then resent enter_lobby_req, so each appears twice.
		Assert.Equal(2, f.server.CountReceived("login_req"));
		Assert.Equal(2, f.server.CountReceived("enter_lobby_req"));
		// The resent request, the last one logged, carries the ruid from the second login.
		Assert.Equal(f.Account.ruid, f.server.Requests[f.server.Requests.Count - 1].GetString("ruid"));
	}

	[Fact]
	public void HttpFailureIsRetried()
	{
		// With input locked no popup shows: the client waits a second and sends again.
		InputModule.enable_collision = false;
		// Only the next load_user_req fails; the retry goes through.
		f.server.FailNextHttp("load_user_req");
		Assert.Equal("ok", f.SignIn());
		Assert.Equal(2, f.server.CountReceived("load_user_req"));
	}

	[Fact]
	public void UnknownTableInTheFullFormIsLeftOut()
	{
		Assert.Equal("ok", f.SignIn());
		// The table list names one the server does not ship: it answers "invalid table", the client skips it.
		f.server.AnswerNext("load_ref_data_req", new JsonDic { { "result", "ok" }, { "total", 1 }, { "tables", new JsonDic { { "ref_map", 1 }, { "ref_nothing", 1 } } } });
		JsonDic result = new JsonDic();
		Assert.True(f.Run(f.Client.LoadRefDataReq(result, null, false, false)));
		Assert.Equal("ok", result.GetString("result"));
		// The text stored under ref_nothing is the server's "invalid table" reply, while ref_map
		// still parses below.
		Assert.Contains("invalid table", RefData.GetInstance().ReadText("ref_nothing"));
		Assert.Equal(1001, RefMap.GetInstance().GetFirstSeason().GetFloor(1).maps[0].ref_id);
	}

	[Fact]
	public void SameRevisionReadsTheTablesFromTheCache()
	{
		Assert.Equal("ok", f.SignIn());
		int downloads = f.server.CountReceived("load_ref_table_data_slim_req");
		// StartParse resets the parsed items, so record 1001 is gone until the table is parsed
		// again.
		RefData.GetInstance().GetRefTableData("ref_items").StartParse();
		Assert.Null(RefItems.GetRefItem(1001));

		f.StartClient();
		// The new client already has record 1001 before signing in, so starting it parses the
		// cached tables.
		Assert.Equal("icon_sword", RefItems.GetRefItem(1001).item_icon);
		Assert.Equal("ok", f.SignIn());
		// The second sign-in downloads no tables.
		Assert.Equal(downloads, f.server.CountReceived("load_ref_table_data_slim_req"));
		// The cached header's revision was sent, and the server answered "same_revision".
		JsonDic last = f.server.Requests.FindLast(r => r.GetString("message_id") == "load_ref_data_req");
		Assert.Equal(1, last.GetInt("current_revision"));
		Assert.Equal("icon_sword", RefItems.GetRefItem(1001).item_icon);
	}
}
