/*
 * Holds the state of the logged-in account: currencies, counters, its characters and one
 * sub-object per game feature, with On* handlers that each take one server reply and hand its JSON
 * fragment to the matching part. Scalar values go through properties whose setters bump the
 * inherited revision counter, and most handlers bump it too or leave that to the sub-object they
 * update. The single field battle context is shared: field, challenge and PvP starts all write
 * into it, and ApplyTeamInfo patches its team fields afterwards. Handlers that touch items call
 * GetCurCharacter without a null check, so characters must be loaded and CurrentPcUid set before
 * those replies arrive.
 */
using System;
using System.Collections.Generic;
using TelteLor;
using TelteLor.MiniJSON;

namespace GarriNex.SandBox
{
	// The logged-in account. Each On* handler applies one server reply.
	public class GameUser : BoxedObject
	{
		/// <summary>
		/// Backing fields for the properties below. Clear writes them directly, so it skips the
		/// setters' revision bumps and increments revision once at its end instead.
		/// </summary>
		sec_int      _user_uid                   = 0;
		sec_int      _current_pc_uid             = 0;
		sec_long     _cash                       = 0;
		sec_long     _gold                       = 0;
		sec_int      _friendship_point           = 0;
		sec_int      _max_friendship_point       = 0;
		sec_short    _guardian_slot_count        = 0;
		sec_short    _storage_size               = 0;
		sec_int      _max_decomposing_slot_count = 0;
		int          _tutorial_step              = 0;
		/// <summary>
		/// Server-side date at the last OnLoadUser. It stays MinValue until the first load, so
		/// CheckNeedRefreshIntendedItems returns true before any user record has been read.
		/// </summary>
		DateTime     _last_load_server_date      = DateTime.MinValue;

		/// <summary>
		/// Keyed by PcUid. OnLoadPc swaps in a new dictionary instance, so code that kept a
		/// reference to the old dictionary stops seeing updates.
		/// </summary>
		public Dictionary<int, PlayerCharacter> pc_list = new Dictionary<int, PlayerCharacter>();
		public List<AccountInfo> other_user_account_list = new List<AccountInfo>();

		public bool ReviewUser = false;
		public bool UserAppReviewed = false;
		public int TipProcess = 0;
		public int BattleCountForSurvey = 0;
		public int RandomSeed = 0;
		public int RevisionPostbox = 0;
		public string Config = string.Empty;
		public string TutorialData = string.Empty;
		/// <summary>
		/// Offset added to UtcNow to get server time. Both the stamp in OnLoadUser and the day
		/// check use it, so the two agree only if it holds the same value at both moments.
		/// </summary>
		public TimeSpan DiffServerTime = TimeSpan.Zero;

		public string ChattingServerIp = string.Empty;
		public int ChattingServerPort = 0;
		public string ChattingServerToken = string.Empty;

		public BattleRecorder BattleRecorder = new BattleRecorder();
		public FriendData Friend = new FriendData();

		UserStorage                  _storage                  = new UserStorage();
		UserAchievement              _achievement              = new UserAchievement();
		UserQuest                    _quest                    = new UserQuest();
		UserPostbox                  _postbox                  = new UserPostbox();
		UserGuardianSlot             _guardian_slot            = new UserGuardianSlot();
		UserGuardianBook             _guardian_book            = new UserGuardianBook();
		UserGuardianCombinationInfo  _guardian_combination     = new UserGuardianCombinationInfo();
		UserFieldBattleCleared       _field_battle_cleared     = new UserFieldBattleCleared();
		UserJoinBattleTime           _join_battle_time         = new UserJoinBattleTime();
		UserGameFunction             _game_function            = new UserGameFunction();
		UserTimeService              _time_service             = new UserTimeService();
		UserEventShop                _event_shop               = new UserEventShop();
		UserShopBoughtInfo           _shop_bought_info         = new UserShopBoughtInfo();
		UserStageConstraints         _stage_constraints        = new UserStageConstraints();
		UserFriendInvitation         _friend_invitation        = new UserFriendInvitation();
		UserDormancyFriendInvitation _dormancy_invitation      = new UserDormancyFriendInvitation();
		UserPvpInfo                  _pvp_info                 = new UserPvpInfo();
		UserRaidBattleInfo           _raid_battle_info         = new UserRaidBattleInfo();
		ChallengeModeInfo            _challenge_mode_info      = new ChallengeModeInfo();
		UserNewChallengeMode         _new_challenge_mode       = new UserNewChallengeMode();
		EventDailyLoginContext       _event_daily_login        = new EventDailyLoginContext();
		FieldBattleContext           _field_battle_context     = new FieldBattleContext();
		/// <summary>
		/// Null by default and after Clear. Only SetSelectRaidBattleContext fills it, so
		/// GetSelectRaidBattleContext can return null.
		/// </summary>
		FieldBattleContext           _select_raid_context      = null;

		// Properties

		public int UserUid { get { return _user_uid; } set { _user_uid = value; ++revision; } }
		/// <summary>
		/// Every setter bumps revision even when the new value equals the old one, so writing back
		/// the same value still signals a change.
		/// </summary>
		public int CurrentPcUid { get { return _current_pc_uid; } set { _current_pc_uid = value; ++revision; } }
		public long Cash { get { return _cash; } set { _cash = value; ++revision; } }
		public long Gold { get { return _gold; } set { _gold = value; ++revision; } }
		public int FriendshipPoint { get { return _friendship_point; } set { _friendship_point = value; ++revision; } }
		public int MaxFriendshipPoint { get { return _max_friendship_point; } set { _max_friendship_point = value; ++revision; } }
		public short GuardianSlotCount { get { return _guardian_slot_count; } set { _guardian_slot_count = value; ++revision; } }
		public short StorageSize { get { return _storage_size; } set { _storage_size = value; ++revision; } }
		public int MaxDecomposingSlotCount { get { return _max_decomposing_slot_count; } set { _max_decomposing_slot_count = value; ++revision; } }
		public int TutorialStep { get { return _tutorial_step; } set { _tutorial_step = value; ++revision; } }

		// Getters

		public PlayerCharacter GetCurCharacter()
		{
			// Returns null when CurrentPcUid has no entry, for example before OnLoadPc has run.
			// OnStoreItem, UseItem and the other callers here dereference the result directly.
			PlayerCharacter pc = null;
			pc_list.TryGetValue(CurrentPcUid, out pc);
			return pc;
		}

		public PlayerCharacter FindCharacterByClass(int class_type)
		{
			// Returns the first match in dictionary enumeration order. If two characters share a
			// class, this code does not fix which one comes back.
			foreach (PlayerCharacter pc in pc_list.Values)
			{
				if (pc.Class == class_type)
					return pc;
			}
			return null;
		}

		public int GetMaxLevelOfAllCharacters()
		{
			// Starts at 0, so an empty character list yields 0.
			int max_level = 0;
			foreach (PlayerCharacter pc in pc_list.Values)
			{
				if (pc.Level > max_level)
					max_level = pc.Level;
			}
			return max_level;
		}

		public UserStorage GetStorage() { return _storage; }
		public UserAchievement GetUserAchievement() { return _achievement; }
		public UserPostbox GetUserPostbox() { return _postbox; }
		public UserGuardianSlot GetUserGuardianSlot() { return _guardian_slot; }
		public UserGuardianCombinationInfo GetUserGuardianCombinationInfo() { return _guardian_combination; }
		public UserFieldBattleCleared GetFieldBattleClearedInfo() { return _field_battle_cleared; }
		public UserGameFunction GetUserGameFunction() { return _game_function; }
		public UserTimeService GetUserTimeService() { return _time_service; }
		public UserEventShop GetUserEventShop() { return _event_shop; }
		public UserShopBoughtInfo GetUserShopBoughtInfo() { return _shop_bought_info; }
		public UserStageConstraints GetUserStageConstraints() { return _stage_constraints; }
		public UserFriendInvitation GetUserFriendInvitation() { return _friend_invitation; }
		public UserDormancyFriendInvitation GetUserDormancyFriendInvitation() { return _dormancy_invitation; }
		public UserPvpInfo GetUserPvpInfo() { return _pvp_info; }
		public UserRaidBattleInfo GetRaidBattleInfo() { return _raid_battle_info; }
		public ChallengeModeInfo GetChallengeModeInfo() { return _challenge_mode_info; }
		public UserNewChallengeMode GetNewChallengeModeInfo() { return _new_challenge_mode; }
		public EventDailyLoginContext GetEventDaliyLoginContext() { return _event_daily_login; }
		public FieldBattleContext GetFieldBattleContext() { return _field_battle_context; }
		public FieldBattleContext GetSelectRaidBattleContext() { return _select_raid_context; }
		public void SetSelectRaidBattleContext(FieldBattleContext ctx) { _select_raid_context = ctx; }

		// True once the server day has moved on since the last user load.
		public bool CheckNeedRefreshIntendedItems()
		{
			// For example, at 23:30 UTC on day D with DiffServerTime of +1h the server date is
			// D+1. If the stamp holds D, this returns true.
			return DateTime.UtcNow.Add(DiffServerTime).Date != _last_load_server_date;
		}

		public void ConfirmCurrentState()
		{
			// Changes no data. It only bumps revision so that observers refresh.
			++revision;
		}

		public void Clear()
		{
			// TipProcess, RandomSeed, BattleCountForSurvey, the chat server fields,
			// _last_load_server_date, _game_function and _pvp_info are not reset here and keep
			// their values.
			_user_uid = 0;
			_current_pc_uid = 0;
			_cash = 0;
			_gold = 0;
			_friendship_point = 0;
			_max_friendship_point = 0;
			_guardian_slot_count = 0;
			_storage_size = 0;
			_max_decomposing_slot_count = 0;
			_tutorial_step = 0;
			pc_list.Clear();
			other_user_account_list.Clear();
			ReviewUser = false;
			UserAppReviewed = false;
			RevisionPostbox = 0;
			Config = string.Empty;
			TutorialData = string.Empty;
			DiffServerTime = TimeSpan.Zero;

			// Sub-objects are cleared in place rather than replaced, so references returned by the
			// getters earlier still point at the live objects.
			BattleRecorder.Clear();
			Friend.Clear();
			_storage.Clear();
			_achievement.Clear();
			_quest.Clear();
			_postbox.Clear();
			_guardian_slot.Clear();
			_guardian_book.Clear();
			_guardian_combination.Clear();
			_field_battle_cleared.Clear();
			_join_battle_time.Clear();
			_time_service.Clear();
			_event_shop.Clear();
			_shop_bought_info.Clear();
			_stage_constraints.Clear();
			_friend_invitation.Clear();
			_dormancy_invitation.Clear();
			_raid_battle_info.Clear();
			_challenge_mode_info.Clear();
			_new_challenge_mode.Clear();
			_event_daily_login.Clear();
			_field_battle_context.Clear();
			// The selected raid context is only dropped to null. The object itself is not cleared.
			_select_raid_context = null;
			++revision;
		}

		// Server replies

		public void OnLoadUser(JsonDic user_game)
		{
			// A null record changes nothing, including the load-date stamp.
			if (user_game == null)
				return;

			// Each line goes through a property setter, so one full load bumps revision ten times.
			UserUid = user_game.GetInt("user_uid");
			Cash = user_game.GetLong("cash");
			Gold = user_game.GetLong("gold");
			FriendshipPoint = user_game.GetInt("friendship_point");
			MaxFriendshipPoint = user_game.GetInt("max_friendship_point");
			CurrentPcUid = user_game.GetInt("current_pc_uid");
			TutorialStep = user_game.GetInt("tutorial_step");
			// Cast without checking, so values above 32767 wrap. For example, 40000 becomes
			// -25536.
			GuardianSlotCount = (short)user_game.GetInt("guardian_slot_count");
			StorageSize = (short)user_game.GetInt("storage_size");
			MaxDecomposingSlotCount = user_game.GetInt("max_decomposing_slot_count");
			// When the key is absent, the previous Config is kept rather than emptied.
			if (user_game.ContainsKey("config"))
				Config = user_game.GetString("config");
			// Stamped after the fields are applied. This is the date CheckNeedRefreshIntendedItems
			// compares against.
			_last_load_server_date = DateTime.UtcNow.Add(DiffServerTime).Date;
		}

		// The reply's user array holds one record.
		public void OnLoadUser(List<object> user_game)
		{
			if (user_game == null || user_game.Count == 0)
				return;

			// Only the first element is read. Any further records are ignored, and an element that
			// is not a dictionary throws on the cast.
			OnLoadUser((JsonDic)user_game[0]);
		}

		public void OnIncreaseDecomposingMaxSlotCountReq(List<object> user_game)
		{
			// This reply carries the full user record. Reloading it also refreshes the load-date
			// stamp.
			OnLoadUser(user_game);
		}

		public void OnLoadAllUserAccount(List<object> account_list)
		{
			// The list is cleared before the null check, so a null reply empties it without
			// bumping revision.
			other_user_account_list.Clear();
			if (account_list == null)
				return;

			foreach (object o in account_list)
			{
				JsonDic account = (JsonDic)o;
				// Each entry is cast to JsonDic, and an entry of any other type throws
				// InvalidCastException.
				other_user_account_list.Add(new AccountInfo(account.GetString("account_id"), account.GetString("account_type")));
			}
			++revision;
		}

		public void OnLoadChatData(JsonDic chat)
		{
			if (chat == null)
				return;

			ChattingServerIp = chat.GetString("ip");
			ChattingServerPort = chat.GetInt("port");
			ChattingServerToken = chat.GetString("token");
			++revision;
		}

		// Characters already held are parsed again in place, so references to them stay valid.
		public void OnLoadPc(List<object> pc_array)
		{
			if (pc_array == null)
				return;

			// The result is built into a fresh dictionary, so characters missing from the reply
			// are dropped. For example, holding 1 and 2 and receiving 2 and 3 re-parses 2 in
			// place, creates 3 and drops 1.
			Dictionary<int, PlayerCharacter> new_list = new Dictionary<int, PlayerCharacter>();
			foreach (object o in pc_array)
			{
				JsonDic dic = (JsonDic)o;
				PlayerCharacter pc = null;
				if (pc_list.TryGetValue(dic.GetInt("pc_uid"), out pc) == false)
					pc = new PlayerCharacter();
				pc.Parse(dic);
				// Stored under PcUid as read by Parse. If the reply lists one uid twice, the later
				// entry wins.
				new_list[pc.PcUid] = pc;
			}
			pc_list = new_list;
			++revision;
		}

		public void OnCreatePc(JsonDic pc_data)
		{
			PlayerCharacter pc = new PlayerCharacter();
			pc.Parse(pc_data);
			// Replaces any existing entry with the same uid by a new object and makes it current.
			// The CurrentPcUid setter supplies the revision bump.
			pc_list[pc.PcUid] = pc;
			CurrentPcUid = pc.PcUid;
		}

		public void OnLoadUserStorage(List<object> inventory, List<object> items)
		{
			_storage.Parse(inventory, items);
		}

		public void OnStoreItem(long item_uid)
		{
			// An unknown uid leaves both inventory and storage unchanged. A missing current
			// character throws here.
			PcInventory inventory = GetCurCharacter().GetInventory();
			GameItem gi = inventory.FindItemByUid(item_uid);
			if (gi == null)
				return;

			// The same GameItem object moves from inventory to storage, so its state carries over.
			inventory.EraseItem(gi);
			_storage.AddItem(gi);
		}

		public void OnWithdrawItem(long item_uid)
		{
			GameItem gi = _storage.FindItemByUid(item_uid);
			if (gi == null)
				return;

			_storage.EraseItem(gi);
			GetCurCharacter().GetInventory().AddItem(gi);
		}

		public void OnBreakItem(long item_uid)
		{
			_storage.EraseItem(_storage.FindItemByUid(item_uid));
		}

		public void OnLoadUserPostbox(List<object> messages)
		{
			_postbox.Parse(messages);
		}

		public void OnConfirmUserMessage(List<object> guardians)
		{
			// The slot list is null here, so AddGuardians takes the single-argument Parse path.
			AddGuardians(null, guardians);
		}

		public void OnLoadUserAchievementReq(List<object> user_achievement)
		{
			_achievement.Parse(user_achievement);
		}

		public void OnUpdateUserAchievement(List<object> user_achievement)
		{
			_achievement.Update(user_achievement);
		}

		public void OnRewardUserAchievementReq(List<object> user_achievement, List<object> items)
		{
			_achievement.Update(user_achievement);
			// When items is null, only the achievement data changes.
			if (items != null)
				GetCurCharacter().OnRewardItems(items);
		}

		public void OnLoadUserQuestReq(List<object> user_quest)
		{
			_quest.Parse(user_quest);
		}

		public void OnUserQuestReadyReq(List<object> user_quest)
		{
			// The ready reply re-parses the whole quest list, while the start and sub-complete
			// replies go through Update.
			_quest.Parse(user_quest);
		}

		public void OnUserQuestStartReq(List<object> user_quest)
		{
			_quest.Update(user_quest);
		}

		public void OnUserQuestCompleteSubReq(List<object> user_quest)
		{
			_quest.Update(user_quest);
		}

		public void OnUserQuestCompleteMainReq(List<object> user_quest)
		{
			_quest.OnUserQuestCompleteMain(user_quest);
		}

		public void OnLoadEventDailyLoginReq(List<object> event_daily_login_context, bool rewarded)
		{
			_event_daily_login.Parse(event_daily_login_context, rewarded);
		}

		public void OnLoadEventDailyLoginV2Req(int event_ref_id, int login_count, bool rewarded)
		{
			_event_daily_login.SetContextData(event_ref_id, login_count, rewarded);
		}

		public void OnLoadUserStageConstraints(List<object> user_stage_constraints)
		{
			_stage_constraints.Parse(user_stage_constraints);
		}

		public void OnLoadUserFriendInvitationReq(List<object> invitation_array, int invited_count)
		{
			_friend_invitation.Parse(invitation_array, invited_count);
		}

		public void OnLoadUserDormancyFriendInvitationReq(List<object> array)
		{
			_dormancy_invitation.Parse(array);
		}

		public void OnLoadFriendInfoJoinBattleTimeReq(List<object> join_battle_time_array)
		{
			_join_battle_time.Parse(join_battle_time_array);
		}

		public void OnResetFriendCoolTimeReq(List<object> join_battle_time_array)
		{
			_join_battle_time.Update(join_battle_time_array);
		}

		// Guardians

		// Guardians from the reply go into the slot and the guardian book.
		void AddGuardians(List<object> guardian_slot, List<object> guardians)
		{
			// The choice of Parse overload depends only on whether a slot list came with the
			// reply.
			if (guardian_slot == null)
				_guardian_slot.Parse(guardians);
			else
				_guardian_slot.Parse(guardian_slot, guardians);

			if (guardians == null)
				return;

			// A guardian is recorded in the book only if it is found in the slot after parsing. A
			// reply guardian whose uid is missing there is skipped.
			foreach (object o in guardians)
			{
				Guardian g = _guardian_slot.FindByUid(((JsonDic)o).GetLong("guardian_uid"));
				if (g != null)
					_guardian_book.Record(g.RefId);
			}
		}

		public void OnLoadUserGuardianSlot(List<object> guardian_slot, List<object> guardians)
		{
			// A plain load does not write to the guardian book, unlike the paths through
			// AddGuardians.
			_guardian_slot.Parse(guardian_slot, guardians);
		}

		public void OnLoadUserGuardianBook(List<object> guardian_book)
		{
			_guardian_book.Parse(guardian_book);
		}

		public void OnLoadUserGuardianCombinationInfo(List<object> guardian_combination_info)
		{
			_guardian_combination.Parse(guardian_combination_info);
		}

		// Summon type 1 uses up one guardian stone, its item uid given as summon_param.
		public void OnSummonGuardian(List<object> guardian_slot, List<object> guardians, int summon_type, long summon_param)
		{
			// For other summon types summon_param is not used here, and nothing is taken from the
			// inventory.
			if (summon_type == 1)
				UseItem(summon_param);
			AddGuardians(guardian_slot, guardians);
		}

		void UseItem(long item_uid)
		{
			PcInventory inventory = GetCurCharacter().GetInventory();
			GameItem gi = inventory.FindItemByUid(item_uid);
			if (gi == null)
				return;
			// Pre-decrement then test. A stack of 1 drops to 0 and is erased, while a stack of 3
			// drops to 2 and only the inventory revision is bumped.
			if (--gi.Count == 0)
				inventory.EraseItem(gi);
			else
				++inventory.revision;
		}

		// Grow type 2 uses up one soul stone, its item uid given in place of the melted guardian's.
		public void OnGrowGuardian(List<object> guardian_slot, List<object> guardians, int grow_type, long guardian_uid_to_be_melted)
		{
			// For any grow type other than 2 the uid names a guardian, which is erased from the
			// slot before the reply is parsed.
			if (grow_type == 2)
				UseItem(guardian_uid_to_be_melted);
			else
				_guardian_slot.Erase(guardian_uid_to_be_melted);
			_guardian_slot.Parse(guardian_slot, guardians);
		}

		public void OnEnchantGuardian(List<object> guardian_slot, List<object> guardians, long guardian_uid_to_be_melted)
		{
			// Enchant results go straight to the slot and are not recorded in the guardian book.
			_guardian_slot.Erase(guardian_uid_to_be_melted);
			_guardian_slot.Parse(guardian_slot, guardians);
		}

		public void OnEnchantGuardianV1(List<object> guardian_slot, List<object> guardians, List<long> material_guardian_uids)
		{
			foreach (long uid in material_guardian_uids)
				_guardian_slot.Erase(uid);
			_guardian_slot.Parse(guardian_slot, guardians);
		}

		public void OnFuseGuardian(List<object> guardian_slot, List<object> guardians, long guardian1_uid, long guardian2_uid)
		{
			// Both source guardians are erased before AddGuardians, which then records the fused
			// result in the book.
			_guardian_slot.Erase(guardian1_uid);
			_guardian_slot.Erase(guardian2_uid);
			AddGuardians(guardian_slot, guardians);
		}

		public void OnFuseGuardianAgain(List<object> guardian_slot, List<object> guardians, long guardian_uid_to_be_fused)
		{
			_guardian_slot.Erase(guardian_uid_to_be_fused);
			AddGuardians(guardian_slot, guardians);
		}

		public void OnCombineGuardian(List<object> guardian_slot, List<object> guardians, List<List<long>> material_guardian_uids)
		{
			// Each inner list is one group of materials, and every uid in every group is erased.
			foreach (List<long> uids in material_guardian_uids)
			{
				foreach (long uid in uids)
					_guardian_slot.Erase(uid);
			}
			AddGuardians(guardian_slot, guardians);
		}

		public void OnExceedGuardian(List<object> guardians, long guardian_uid_to_be_melted)
		{
			_guardian_slot.Erase(guardian_uid_to_be_melted);
			// The exceed reply has no slot list, so the single-argument Parse is used.
			_guardian_slot.Parse(guardians);
		}

		public void OnSacrificeGuardian(List<object> pc_inventory, List<object> items, long guardian_uid_to_sacrifice)
		{
			// The inventory is reloaded from the reply before the guardian is erased. A missing
			// current character throws here and leaves the guardian in place.
			GetCurCharacter().OnLoadInventory(pc_inventory, items);
			_guardian_slot.Erase(guardian_uid_to_sacrifice);
		}

		public void OnSellGuardian(long guardian_uid)
		{
			_guardian_slot.Erase(guardian_uid);
		}

		// Battles

		// team_info echoes the team the battle was started with.
		void ApplyTeamInfo(JsonDic team_info)
		{
			// Without team_type the start info is left exactly as it was.
			if (team_info == null || team_info.ContainsKey("team_type") == false)
				return;

			StartBattleInfo info = _field_battle_context.start_battle_info;
			// Keeps the current map_ref_id and replaces only the team fields.
			info.SetInfo(info.map_ref_id, team_info.GetInt("team_type"), team_info.GetString("team_member_account_id"), team_info.GetString("team_member_account_type"), team_info.GetInt("team_member_uid"));
		}

		public void OnLoadFieldBattleInfoReq(List<object> field_battle_info)
		{
			// An empty or null reply leaves the current stage info untouched.
			if (field_battle_info == null || field_battle_info.Count == 0)
				return;

			_field_battle_context.UpdateStageInfo(field_battle_info);
		}

		public void OnLoadFieldBattleClearedReq(List<object> field_battle_cleared)
		{
			_field_battle_cleared.Parse(field_battle_cleared);
		}

		public void OnStartFieldBattleReq(List<object> field_battle_info, List<object> field_monster_info, JsonDic team_info)
		{
			// The one-step start applies both halves at once. The V2 flow splits them across the
			// Step1 and Step2 replies.
			OnStartFieldBattleV2Step1Req(field_battle_info, field_monster_info);
			ApplyTeamInfo(team_info);
		}

		public void OnStartFieldBattleV2Step1Req(List<object> field_battle_info, List<object> field_monster_info)
		{
			_field_battle_context.Parse(field_battle_info, field_monster_info, 0);
			// The owner is set after Parse, so the parse cannot overwrite it.
			_field_battle_context.SetOwnerUserID(UserUid);
		}

		public void OnStartFieldBattleV2Step2Req(JsonDic team_info)
		{
			ApplyTeamInfo(team_info);
		}

		public void OnFieldBattleFinishedReq(List<object> field_battle_cleared, List<object> dropped_item_list, List<object> item_count, long gain_gold, long exp_old, long exp_new, short level_old, short level_new, int cost_old, int cost_new, int attack_old, int attack_new, int hp_old, int hp_new, int energy_old, int energy_new, long gain_cash, int friendship, List<object> guardian_slot, List<object> guardians)
		{
			// Read before the reply's cleared list is applied, so it reflects the state before
			// this battle. For a map being cleared for the first time it is true.
			bool new_map = _field_battle_cleared.IsCleared(_field_battle_context.map_ref_id) == false;
			if (field_battle_cleared != null)
				_field_battle_cleared.Parse(field_battle_cleared, true);

			_field_battle_context.OnFieldBattleFinished(dropped_item_list, item_count, gain_gold, exp_old, exp_new, level_old, level_new, cost_old, cost_new, attack_old, attack_new, hp_old, hp_new, energy_old, energy_new, gain_cash, friendship, new_map, guardian_slot, guardians);
			// Incremented on every finished field battle. Clear does not reset it.
			++BattleCountForSurvey;
		}

		public void OnFieldBattleAbandonedReq()
		{
			_field_battle_context.Clear();
		}

		public void OnLoadRaidBattleInfoReq(List<object> raid_battle_info)
		{
			// An empty reply clears raid info rather than keeping it, unlike the field and
			// challenge loaders, which return early.
			if (raid_battle_info == null || raid_battle_info.Count == 0)
			{
				_raid_battle_info.Clear();
				return;
			}

			_raid_battle_info.Parse((JsonDic)raid_battle_info[0]);
		}

		public void OnStartRaidBattleReq(List<object> raid_battle_info, JsonDic team_info)
		{
			OnStartRaidBattleV2Step1Req(raid_battle_info);
			ApplyTeamInfo(team_info);
		}

		public void OnStartRaidBattleV2Step1Req(List<object> raid_battle_info)
		{
			OnLoadRaidBattleInfoReq(raid_battle_info);
			FieldBattleContext ctx = _raid_battle_info.GetFieldBattleContext();
			ctx.SetOwnerUserID(UserUid);
			// The raid owner's user_uid is cast to int to serve as the dungeon key.
			ctx.SetDungeonKey((int)_raid_battle_info.user_uid);
		}

		public void OnStartRaidBattleV2Step2Req(JsonDic team_info)
		{
			ApplyTeamInfo(team_info);
		}

		public void OnRaidBattleFinishedReq(List<object> raid_battle_info, List<object> dropped_item_list, List<object> item_count)
		{
			OnLoadRaidBattleInfoReq(raid_battle_info);
			// Drops are handed to the current character only when the reply contains a drop list.
			if (dropped_item_list != null)
				GetCurCharacter().OnReceiveRaidRewardReq(dropped_item_list);
		}

		public void OnLoadChallengeModeInfoReq(List<object> challenge_mode_info)
		{
			if (challenge_mode_info == null || challenge_mode_info.Count == 0)
				return;

			_challenge_mode_info.Parse((JsonDic)challenge_mode_info[0]);
		}

		// The challenge battle runs on the field context, set to the challenge map.
		public void OnStartChallengeModeBattleReq(JsonDic challenge_info)
		{
			// The map comes from the stored challenge mode info, so OnLoadChallengeModeInfoReq
			// must have filled it before this call.
			_field_battle_context.Parse(_challenge_mode_info.GetCurrentChallengeModeMap(), null, 0);
			_field_battle_context.battle_mode = FieldBattleMode.Challenge;
		}

		public void OnStartChallengeModeBattleV1Req(JsonDic challenge_info)
		{
			OnStartChallengeModeBattleReq(challenge_info);
		}

		public void OnStartChallengeModeBattleV2Step1Req(JsonDic challenge_info)
		{
			OnStartChallengeModeBattleReq(challenge_info);
		}

		public void OnChallengeModeBattleFinishedReq(JsonDic challenge_info)
		{
			// Only bumps the challenge info revision. No other data is changed.
			++_challenge_mode_info.revision;
		}

		public void OnLoadNewChallengeMode(JsonDic user_new_challenge_mode, List<object> user_new_challenge_mode_score)
		{
			_new_challenge_mode.Parse(user_new_challenge_mode, user_new_challenge_mode_score);
		}

		public void OnStartNewChallengeModeBattleStep1Req(JsonDic challenge_info)
		{
			// RefId from the reply is stored before the map is read from the same object.
			_new_challenge_mode.RefId = challenge_info.GetInt("challenge_mode_ref_id");
			_field_battle_context.Parse(_new_challenge_mode.RefMap, null, 0);
			_field_battle_context.battle_mode = FieldBattleMode.Challenge;
		}

		public void OnStartPvpBattleReq(JsonDic dic_result)
		{
			// PvP also runs on the shared field battle context, so starting it replaces any field
			// or challenge battle state held there.
			_field_battle_context.ParseForPvp(dic_result);
		}
	}
}
