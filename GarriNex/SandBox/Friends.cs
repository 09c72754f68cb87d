/*
 * Caches friends' player characters, leader guardians and guardian lists parsed from JSON, most of
 * them keyed by an "account_id:account_type" string. Getters return them sorted by level for
 * display, or look them up by account. Constructing Friends sets the static instance. The parse
 * methods fill the dictionaries, and GetGuardians combines a friend's cached character deck with
 * the cached guardian list. FriendAccountList keeps a separate set of accounts under the same key
 * format, and map-clear queries are forwarded to a FriendMapClearData member.
 */
using System.Collections;
using System.Collections.Generic;
using TelteLor;
using TelteLor.MiniJSON;
using UnityEngine;
using GarriNex.SNS;
using DateTime = System.DateTime;
using StringComparer = System.StringComparer;

namespace GarriNex.SandBox {
	public class FriendAccount
	{
		public sec_string account_id;
		public sec_string account_type;

		/// <summary>
		/// Produces a JSON object with exactly the account_id and account_type keys.
		/// </summary>
		public JsonDic ToJson()
		{
			JsonDic data = new JsonDic();
			data.Add("account_id", account_id);
			data.Add("account_type", account_type);
			return data;
		}
	}
}

namespace GarriNex.SandBox
{
	public class Friends : BoxedObject {
		/// <summary>
		/// Assigned in the constructor, so it refers to the most recently constructed Friends.
		/// </summary>
		public static Friends instance;

		Dictionary<string, PlayerCharacter> pc_dic = new Dictionary<string, PlayerCharacter>(); // AccountID:AccountType
		/// <summary>
		/// Keyed by account_id alone, unlike the other two dictionaries. A later leader guardian
		/// for the same id therefore replaces the earlier one whatever the account type.
		/// </summary>
		Dictionary<string, FriendGuardian> leader_guardian_dic = new Dictionary<string, FriendGuardian>();
		/// <summary>
		/// Keyed by "account_id:account_type". Each list holds guardians with distinct GuardianUid
		/// values.
		/// </summary>
		Dictionary<string, List<Guardian>> guardians_dic = new Dictionary<string, List<Guardian>>();

		FriendMapClearData map_clear_data = new FriendMapClearData();

		public Friends()
		{
			instance = this;
		}

		public void Clear()
		{
			pc_dic.Clear();
			leader_guardian_dic.Clear();
			guardians_dic.Clear();
			map_clear_data.Clear();
		}

		public Dictionary<string, List<Guardian>> guardians_list { get { return guardians_dic; } }

		public Dictionary<string, FriendGuardian> leader_guardian_list { get { return leader_guardian_dic; } }

		public Dictionary<string, PlayerCharacter> pc_list { get { return pc_dic; } }

		/// <summary>
		/// True only after ParseGuardians has received at least one guardian for this account,
		/// because an empty array never creates the key.
		/// </summary>
		public bool IsLoadedFriendGuardians(string account_id, string account_type)
		{
			string key = string.Format("{0}:{1}", account_id, account_type);
			return guardians_dic.ContainsKey(key);
		}

		/// <summary>
		/// Sorts the cached characters by ascending level. List.Sort is not stable, so characters
		/// with equal levels may come out in any order.
		/// </summary>
		public PlayerCharacter[] GetDisplayList()
		{
			var result = new List<PlayerCharacter>();

			foreach(var pc in pc_dic.Values)
				result.Add(pc);

			result.Sort(new Compare_For_Party());

			return result.ToArray();
		}

		public FriendGuardian[] GetLeaderGuardianDisplayList()
		{
			var result = new List<FriendGuardian>();

			foreach (var face in leader_guardian_dic.Values)
				result.Add(face);

			result.Sort(new Compare_For_Guardian());

			return result.ToArray();
		}

		/// <summary>
		/// Looks up by account_id only, matching how ParseLeaderGuardian stores its entries.
		/// </summary>
		public FriendGuardian GetFriendLeaderGuardian(string account_id)
		{
			if (leader_guardian_dic.ContainsKey(account_id))
				return leader_guardian_dic[account_id];
			else
				return null;
		}

		public PlayerCharacter GetPlayerCharacter(string friend_key)
		{
			PlayerCharacter pc = null;
			if(pc_dic.TryGetValue(friend_key, out pc) == false)
			{
				return null;
			}

			return pc;
		}

		/// <summary>
		/// Linear scan that returns the first character whose AccountId matches, whatever its
		/// account type.
		/// </summary>
		public PlayerCharacter GetPlayerCharacterByAccountId(string account_id)
		{
			foreach(var pc in pc_dic.Values)
			{
				if (pc.AccountId == account_id)
					return pc;
			}

			return null;
		}

		/// <summary>
		/// Creates the entry on first use, then parses into it. Unlike ParsePlayerCharacters, it
		/// does not increment revision.
		/// </summary>
		public void ParsePlayerCharacter(JsonDic dic_pc_data, string account_id, string account_type)
		{
			string key = string.Format("{0}:{1}", account_id, account_type);

			PlayerCharacter pc = null;
			if (pc_dic.TryGetValue(key, out pc) == false)
			{
				pc = new PlayerCharacter();
				pc_dic.Add(key, pc);
			}

			pc.Parse(dic_pc_data);
		}

		/// <summary>
		/// Every element builds the same key, so all entries are parsed in turn into one
		/// PlayerCharacter.
		/// </summary>
		public void ParsePlayerCharacters(List<object> pc_data_array, string account_id, string account_type)
		{
			if (pc_data_array == null)
				return;

			foreach(JsonDic dic_pc_data in pc_data_array)
			{
				string temp_key = string.Format("{0}:{1}", account_id, account_type);

				PlayerCharacter temp_pc = null;
				if (pc_dic.TryGetValue(temp_key, out temp_pc) == false)
				{
					temp_pc = new PlayerCharacter();
					pc_dic.Add(temp_key, temp_pc);
				}

				temp_pc.Parse(dic_pc_data);
			}
			++revision;
		}

		/// <summary>
		/// Does nothing when this friend's character has not been parsed yet.
		/// </summary>
		public void ParseEquip(string account_id, string account_type, int friend_pc_uid, List<object> equipslot, List<object> items)
		{
			string key = string.Format("{0}:{1}", account_id, account_type);

			PlayerCharacter pc = null;
			if (pc_dic.TryGetValue(key, out pc) == false)
				return;

			pc.OnLoadEquipSlot(equipslot, items);
			++revision;
		}

		public void ParseSkillActive(string account_id, string account_type, int friend_pc_uid, List<object> skill_active, List<object> skill_selected)
		{
			string key = string.Format("{0}:{1}", account_id, account_type);

			PlayerCharacter pc = null;
			if (pc_dic.TryGetValue(key, out pc) == false)
				return;

			pc.OnLoadPcSkillActiveReq(skill_active);
			pc.OnLoadPcSkillSelectedReq(skill_selected);
			++revision;
		}

		/// <summary>
		/// Accepts exactly one guardian. An empty list is ignored silently, and more than one is
		/// logged and ignored. The new entry replaces any existing one for the account id.
		/// </summary>
		public void ParseLeaderGuardian(string friend_account_id, string friend_account_type, int friend_user_uid, List<object> guardians)
		{
			if (guardians.Count == 0)
				return;

			if (guardians.Count != 1)
			{
				UnityEngine.Debug.LogError("invalid guardian count!");
				return;
			}

			var guardian_data_dic = (JsonDic)guardians[0];
			FriendGuardian guardian = new FriendGuardian();
			guardian.Parse(guardian_data_dic, friend_user_uid);
			guardian.AccountID = friend_account_id;
			guardian.AccountType = friend_account_type;

			if (leader_guardian_dic.ContainsKey(friend_account_id) == true)
				leader_guardian_dic.Remove(friend_account_id);

			leader_guardian_dic.Add(friend_account_id, guardian);
		}

		/// <summary>
		/// An empty array returns without touching the cached list. Otherwise the list is cleared
		/// and refilled, keeping only the first guardian seen for each GuardianUid.
		/// </summary>
		public void ParseGuardians(string friend_account_id, string friend_account_type, List<object> guardians)
		{
			if (guardians.Count == 0)
				return;

			List<Guardian> guardian_list = null;
			if (guardians_dic.TryGetValue(friend_account_id + ":" + friend_account_type, out guardian_list) == false)
			{
				guardian_list = new List<Guardian>();
				guardians_dic.Add(friend_account_id + ":" + friend_account_type, guardian_list);
			}
			guardian_list.Clear();

			foreach (JsonDic guardian_data_dic in guardians)
			{			
				Guardian guardian = new Guardian();
				guardian.Parse(guardian_data_dic);

				bool is_dupicate = false;
				foreach( var g in guardian_list )
				{
					if( g.GuardianUid == guardian.GuardianUid )
						is_dupicate = true; 
				}

				if( is_dupicate == false )
					guardian_list.Add(guardian);
			}
		}

		public void ParseSkillSelected(string account_id, string account_type, List<object> skill_selected)
		{
			string key = string.Format("{0}:{1}", account_id, account_type);

			PlayerCharacter pc = null;
			if (pc_dic.TryGetValue(key, out pc) == false)
				return;

			pc.OnLoadPcSkillSelectedReq(skill_selected);
			++revision;
		}

		/// <summary>
		/// The character must already be cached. can_send_energy 1 means true and any other value
		/// means false. A non-empty config string is parsed as JSON, and its flag turns messaging
		/// off only when it is 0. An empty config leaves messaging on.
		/// </summary>
		public void ParseAdditionalInfo(string friend_account_id, string friend_account_type, JsonDic additional_info)
		{
			string key = string.Format("{0}:{1}", friend_account_id, friend_account_type);
			int can_send_energy = additional_info.GetInt("can_send_energy");
			var pc = GetPlayerCharacter(key);
			pc.CanSendEnergy = can_send_energy == 1 ? true : false;

			// SNS Notification On/Off flag
			var config = additional_info.GetString("config");
			if (config.Length > 0)
			{
				var jsonObj = Json.Deserialize(config) as JsonDic;
				int sendKakao = jsonObj.GetInt("kakao");
				if (sendKakao == 0)
					pc.CanSendKakaoMessage = false;
				else
					pc.CanSendKakaoMessage = true;
			}
			else
			{
				pc.CanSendKakaoMessage = true;
			}
		
			pc.LastMapRefIdNormal = additional_info.GetInt("last_map_ref_id_normal");
			pc.LastMapRefIdTrain = additional_info.GetInt("last_map_ref_id_train");
		}

		public void RefreshMapClearData()
		{
			map_clear_data.Refresh();
		}

		//특정 맵에 같이 플레이할 수 있는 친구를 찾는다.
		public List<SNSFriend> FindFriend_At(int map_ref_id)
		{
			// Returns null when no clear data exists for the map.
			List<SNSFriend> friend_list = null;
			if (map_clear_data.TryGetValue(map_ref_id, out friend_list))
				return friend_list;
			else
				return null;
		}

		public List<SNSFriend> GetAdvancedFriends_Normal()
		{
			return map_clear_data.advanced_friends_normal;
		}

		public List<SNSFriend> GetAdvancedFriends_Train()
		{
			return map_clear_data.advanced_friends_train;
		}

		/// <summary>
		/// Returns an empty array when no guardian list is cached. Otherwise it returns a
		/// three-slot array filled from deck positions 4 to 6 of the friend's selected skills. For
		/// example, deck[5] = 77 puts the cached guardian with uid 77 into slot 1. A uid of 0, or
		/// one missing from the list, leaves that slot null.
		/// </summary>
		public Guardian[] GetGuardians(string account_id, string account_type)
		{
			List<Guardian> guardian_list = null;
			string key = account_id + ":" + account_type;
			if (guardians_list.TryGetValue(key, out guardian_list) == false)
				return new List<Guardian>().ToArray();

			var pc = GetPlayerCharacterByAccountId(account_id);
			long[] deck = pc.GetSkillSelected().GetDeck().ToArray();

			var guardians = new Guardian[3];

			for (int i = 4; i <= 6; i++)
			{
				long guardian_uid = deck[i];
				guardians[i - 4] = null;
				if (guardian_uid == 0)
					continue;

				foreach (var guardian in guardian_list)
				{
					if (guardian.GuardianUid == guardian_uid)
						guardians[i - 4] = guardian;
				}
			}

			return guardians;
		}

		/// <summary>
		/// A Guardian that also carries the owning friend's user uid and account. UserUid can only
		/// be set through Parse(JsonDic, int).
		/// </summary>
		public class FriendGuardian : Guardian
		{
			sec_int _user_uid;
			sec_string _account_id;
			sec_string _account_type;

			public int UserUid { get { return _user_uid; } }
			public string AccountID { get { return _account_id; } set { _account_id = value; } }
			public string AccountType { get { return _account_type; } set { _account_type = value; } }

			public void Parse(JsonDic guardian_data, int user_uid)
			{
				Parse(guardian_data);
				_user_uid = user_uid;
			}
		}

		/// <summary>
		/// Orders by ascending Level and returns 0 for equal levels.
		/// </summary>
		public class Compare_For_Party : IComparer<PlayerCharacter>
		{
			////오름 차순
			public int Compare(PlayerCharacter a, PlayerCharacter b)
			{
				if (a.Level < b.Level) return -1;
				if (a.Level > b.Level) return 1;
				return 0;
			}
		}

		/// <summary>
		/// Uses the same ascending Level ordering, here for leader guardians.
		/// </summary>
		public class Compare_For_Guardian : IComparer<FriendGuardian>
		{
			////오름 차순
			public int Compare(FriendGuardian a, FriendGuardian b)
			{
				if (a.Level < b.Level) return -1;
				if (a.Level > b.Level) return 1;
				return 0;
			}
		}

	}

	/// <summary>
	/// Stores FriendAccount entries under the same "account_id:account_type" key format that
	/// Friends uses.
	/// </summary>
	public class FriendAccountList : BoxedObject
	{
		Dictionary<string, FriendAccount> dic_data = new Dictionary<string, FriendAccount>();

		public Dictionary<string, FriendAccount> data { get { return dic_data; }}

		public string MakeKey(string account_id, string account_type)
		{
			return string.Format("{0}:{1}", account_id, account_type);
		}
		
		public void Clear()
		{
			dic_data.Clear();
			++revision;
		}

		/// <summary>
		/// An empty array returns early. Each entry goes through Add, so duplicates are logged and
		/// skipped.
		/// </summary>
		public void Parse(List<object> account_array)
		{
			if (account_array.Count == 0)
				return;

			foreach(JsonDic dic in account_array)
			{
				Add(dic.GetString("account_id"), dic.GetString("account_type"));
			}
		}

		/// <summary>
		/// A duplicate key logs an error and keeps the existing entry. Only a successful insert
		/// increments revision.
		/// </summary>
		public void Add(string account_id, string account_type)
		{
			string key = MakeKey(account_id, account_type);

			if(dic_data.ContainsKey(key))
			{
				UnityEngine.Debug.LogError("already has data!! (key : " + key);
				return;
			}

			FriendAccount data = new FriendAccount();
			data.account_id = account_id;
			data.account_type = account_type;

			dic_data.Add(string.Format("{0}:{1}", data.account_id, data.account_type), data);
			++revision;
		}

		/// <summary>
		/// Removing a missing key does nothing, and revision is not incremented either way.
		/// </summary>
		public void Remove(string account_id, string account_type)
		{
			string key = MakeKey(account_id, account_type);
			dic_data.Remove(key);
		}

		public bool ContainsKey(string account_id, string account_type)
		{
			string key = MakeKey(account_id, account_type);
			if (dic_data.ContainsKey(key))
				return true;

			return false;
		}
	}
}
