/*
 * Client-side request coroutines for PvP battles, raid battles and rune enchanting, each sending a
 * named request through SendReq and folding the server's reply into the shared _user state. Nearly
 * every request coroutine has the same shape: fill a request dictionary, yield until the reply
 * arrives, apply the reply's sections only when its "result" field equals "ok", then copy the
 * whole reply into the caller's result dictionary. The public Coroutine methods just start these
 * coroutines on this MonoBehaviour so callers can yield on them. _TryToStartPvPBattle and
 * _TryToStartFriendBattle chain several requests while input is blocked, set up the field battle
 * context and spawn the PvP field scene. The V2 Step1 and Step2 variants split between them the
 * local updates that the single start request applies at once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System;
using TelteLor;

namespace GarriNex.SandBox
{
	public partial class GarriNexSandBox : MonoBehaviour
	{
		#region PVP
		/// <summary>
		/// Sends no parameters. On "ok" it refreshes the current character from "_pc", hands the
		/// "_items" array to that character as additional items, and reloads user-level data from
		/// "_user_game".
		/// </summary>
		IEnumerator _GetPvpRewardReq(TelteLor.MiniJSON.JsonDic result)
		{
			TelteLor.MiniJSON.JsonDic dic = new TelteLor.MiniJSON.JsonDic();
			TelteLor.MiniJSON.JsonDic dic_result = new TelteLor.MiniJSON.JsonDic();
			yield return SendReq("get_pvp_reward_req", dic, dic_result);
			// "ok" is the only success value checked here. Any other string skips every local
			// update, but the reply still reaches the caller below.
			if ("ok" == dic_result.GetString("result"))
			{
				PlayerCharacter pc = _user.GetCurCharacter();
				pc.Parse(dic_result.GetDic("_pc"));
				pc.OnLoadAdditioanlItem(dic_result.GetArray("_items"));
				_user.OnLoadUser(dic_result.GetDic("_user_game"));
			}
			// The reply is copied even on failure, so the caller can read the error string from
			// result's "result" entry. Local state is touched only on "ok".
			result.CopyFrom(dic_result);
		}

		/// <summary>
		/// The revenge target identifiers are forwarded unchanged. The reply drives three updates
		/// in turn: the current character, the PvP start data held by the user, and achievements.
		/// </summary>
		IEnumerator _StartPvpBattleReq(string revenge_account_id, string revenge_account_type, TelteLor.MiniJSON.JsonDic result)
		{
			TelteLor.MiniJSON.JsonDic dic = new TelteLor.MiniJSON.JsonDic();
			TelteLor.MiniJSON.JsonDic dic_result = new TelteLor.MiniJSON.JsonDic();
			dic.Add("revenge_account_id", revenge_account_id);
			dic.Add("revenge_account_type", revenge_account_type);

			yield return SendReq("start_pvp_battle_req", dic, dic_result);
			if ("ok" == dic_result.GetString("result"))
			{
				TelteLor.MiniJSON.JsonDic pc_data = dic_result.GetDic("_pc");
				PlayerCharacter pc = _user.GetCurCharacter();
				pc.Parse(pc_data);

				// Hands the whole reply to the user object, which takes whatever PvP start data it
				// needs from it.
				_user.OnStartPvpBattleReq(dic_result);

				var user_achievements = dic_result.GetArray("_user_achievement");
				_user.OnUpdateUserAchievement(user_achievements);
			}
			result.CopyFrom(dic_result);
		}

		/// <summary>
		/// First half of the two-step start. It applies "_pc" and the PvP start data but leaves
		/// achievements to step 2.
		/// </summary>
		IEnumerator _StartPvpBattleV2Step1Req(string revenge_account_id, string revenge_account_type, TelteLor.MiniJSON.JsonDic result)
		{
			TelteLor.MiniJSON.JsonDic dic = new TelteLor.MiniJSON.JsonDic();
			TelteLor.MiniJSON.JsonDic dic_result = new TelteLor.MiniJSON.JsonDic();
			dic.Add("revenge_account_id", revenge_account_id);
			dic.Add("revenge_account_type", revenge_account_type);

			yield return SendReq("start_pvp_battle_v2_step1_req", dic, dic_result);
			if ("ok" == dic_result.GetString("result"))
			{
				TelteLor.MiniJSON.JsonDic pc_data = dic_result.GetDic("_pc");
				PlayerCharacter pc = _user.GetCurCharacter();
				pc.Parse(pc_data);

				_user.OnStartPvpBattleReq(dic_result);
			}
			result.CopyFrom(dic_result);
		}

		/// <summary>
		/// Second half of the two-step start. It re-parses "_pc" and applies "_user_achievement",
		/// but does not call OnStartPvpBattleReq.
		/// </summary>
		IEnumerator _StartPvpBattleV2Step2Req(string revenge_account_id, string revenge_account_type, TelteLor.MiniJSON.JsonDic result)
		{
			TelteLor.MiniJSON.JsonDic dic = new TelteLor.MiniJSON.JsonDic();
			TelteLor.MiniJSON.JsonDic dic_result = new TelteLor.MiniJSON.JsonDic();
			dic.Add("revenge_account_id", revenge_account_id);
			dic.Add("revenge_account_type", revenge_account_type);

			yield return SendReq("start_pvp_battle_v2_step2_req", dic, dic_result);
			if ("ok" == dic_result.GetString("result"))
			{
				TelteLor.MiniJSON.JsonDic pc_data = dic_result.GetDic("_pc");
				PlayerCharacter pc = _user.GetCurCharacter();
				pc.Parse(pc_data);

				var user_achievements = dic_result.GetArray("_user_achievement");
				_user.OnUpdateUserAchievement(user_achievements);
			}
			result.CopyFrom(dic_result);
		}

		/// <summary>
		/// Abandoning refreshes the PvP record from "_user_pvp_info" and user data from
		/// "_user_game". The character and achievements are left as they are.
		/// </summary>
		IEnumerator _PvpBattleAbandonedReq(TelteLor.MiniJSON.JsonDic result)
		{
			TelteLor.MiniJSON.JsonDic dic = new TelteLor.MiniJSON.JsonDic();
			TelteLor.MiniJSON.JsonDic dic_result = new TelteLor.MiniJSON.JsonDic();

			yield return SendReq("pvp_battle_abandoned_req", dic, dic_result);
			if ("ok" == dic_result.GetString("result"))
			{
				TelteLor.MiniJSON.JsonDic user_pvp_info = dic_result.GetDic("_user_pvp_info");
				_user.GetUserPvpInfo().Parse(user_pvp_info);
				_user.OnLoadUser(dic_result.GetDic("_user_game"));
			}
			result.CopyFrom(dic_result);
		}

		IEnumerator _PvpBattleFinishedReq(bool won, TelteLor.MiniJSON.JsonDic result)
		{
			TelteLor.MiniJSON.JsonDic dic = new TelteLor.MiniJSON.JsonDic();
			TelteLor.MiniJSON.JsonDic dic_result = new TelteLor.MiniJSON.JsonDic();

			// The outcome goes over the wire as an integer: 1 for a win, 0 for a loss.
			dic.Add("battle_result", won ? 1 : 0);
			// The battle record is attached only when the pvp_record content switch is on.
			// Otherwise the request carries just battle_result.
			if (ContentConfig.pvp_record == true)
			{
				dic.Add("battle_record", _user.BattleRecorder.BattleRecord);
			}

			yield return SendReq("pvp_battle_finished_req", dic, dic_result);
			if ("ok" == dic_result.GetString("result"))
			{
				TelteLor.MiniJSON.JsonDic user_pvp_info = dic_result.GetDic("_user_pvp_info");
				
				// The field battle context receives the raw reply before the PvP info and user
				// data are re-parsed from it.
				_user.GetFieldBattleContext().OnPvpBattleFinishedReq(dic_result);
				_user.GetUserPvpInfo().Parse(user_pvp_info);
				_user.OnLoadUser(dic_result.GetDic("_user_game"));

				var user_achievements = dic_result.GetArray("_user_achievement");
				_user.OnUpdateUserAchievement(user_achievements);
			}
			result.CopyFrom(dic_result);
		}

		IEnumerator _LoadUserPvpRevengeReq(TelteLor.MiniJSON.JsonDic result)
		{
			TelteLor.MiniJSON.JsonDic dic = new TelteLor.MiniJSON.JsonDic();
			TelteLor.MiniJSON.JsonDic dic_result = new TelteLor.MiniJSON.JsonDic();

			yield return SendReq("load_user_pvp_revenge_req", dic, dic_result);
			if ("ok" == dic_result.GetString("result"))
			{
				// The revenge list is stored in the PvpRevenge singleton rather than in _user.
				PvpRevenge.GetInstance().OnLoadPvpRevengeReq(dic_result);
			}
			result.CopyFrom(dic_result);
		}
        
        /// <summary>
        /// Starts a matched or revenge PvP battle. It clears leftover raid and friend selections
        /// and sends the step 1 start request. It then loads the battle's details by battle_id and,
        /// once the opponent's character is found, builds the PvP battle context and spawns the PvP
        /// field scene.
        /// </summary>
        public IEnumerator _TryToStartPvPBattle(string account_id, string account_type, TelteLor.MiniJSON.JsonDic result) 
        {
			GameUser user_info = instance.GetGameUserInfo();
			// Stores the requested account in the start info, with zeros for the remaining
			// arguments.
			user_info.GetFieldBattleContext().start_battle_info.SetInfo(0, 0, account_id, account_type, 0);
			// These three resets keep a raid context or friend helper from a previous battle from
			// staying in place for this PvP battle.
			user_info.SetSelectRaidBattleContext(null);
			user_info.GetFieldBattleContext().friend_pc_data = null;
			UserGuardianSlot.instance.SetFriendGuardian(null);

			// Input stays blocked until a LayerDown call. Both the success and error paths below
			// lower it again.
			InputModule.LayerUp();
			
			yield return instance.StartPvpBattleV2Step1Req(account_id, account_type, result);
			if ("ok" == result.GetString("result"))
			{
				// The opponent is read from the reply rather than taken from account_id, because
				// the reply names the actual opponent.
				string opponent_account_id = result.GetString("opponent_account_id");
				string opponent_account_type = result.GetString("opponent_account_type");
				long battle_id = result.GetLong("battle_id");
				Debug.Log("PvP Opponent(AccountID): " + opponent_account_id + " // (type): " + opponent_account_type + " // (battle id):" + battle_id);

				// result is reused for the next request, so it is cleared first. The step 1 reply
				// is gone after this, which is why the opponent fields were read above.
				result.Clear();
				yield return instance.LoadUserBattleInfo(battle_id, result);

				// Whether the battle goes ahead is decided by the Friends lookup for the opponent,
				// not by the outcome of the battle-info load.
				PlayerCharacter opponent_pc = Friends.instance.GetPlayerCharacterByAccountId(opponent_account_id);
				if (opponent_pc != null)
				{
					// My guardians come from the current character's selected skill set, resolved
					// through the deck. Passing false here, versus true in
					// _TryToStartFriendBattle, is the only difference in the setup call between
					// the two battle kinds.
					Guardian[] my_guardians = UserGuardianSlot.instance.GetListFromDeck(instance.GetGameUserInfo().GetCurCharacter().GetSkillSelected().GetGuardians().ToArray());
					Guardian[] opponent_guardians = Friends.instance.GetGuardians(opponent_account_id, opponent_account_type);
					instance.GetGameUserInfo().GetFieldBattleContext().SetupForPvp(opponent_pc, opponent_guardians, my_guardians, false);

					if (GarriNex.MainUI.UI_PvP.instance.gameObject.activeSelf)
					{
						GarriNex.MainUI.UI_PvP.instance.Hide();
					}
					// The scene is spawned from whichever control exists, main UI first, then
					// field. If neither exists, no scene change happens, but input is still
					// released below.
					if (GarriNex.MainUI.MainControl.instance != null)
					{
						GarriNex.EnterToField.Spawn("PvPPub",
							1, GarriNex.MainUI.MainControl.instance.first_pass_release_objects, SceneChangeHint.MoveToField_PVP);
						
					}
					else if (GarriNex.Field.FieldControl.instance != null)
					{
						GarriNex.EnterToField.Spawn("PvPPub",
							1, GarriNex.Field.FieldControl.instance.first_pass_release_objects, SceneChangeHint.MoveToField_PVP);
					}
				}
				else
				{
					// On this path no scene is spawned. Input is released after the if block.
					Debug.LogError("PvP Opponent is NULL (AccountID): " + opponent_account_id + " // (type): " + opponent_account_type);
				}
			}
			else
			{
				InputModule.LayerDown();
				GarriNex.Popup.UI_Popup.Spawn_CommonSendReqError(result.GetString("result"));
				yield break;
			}
			InputModule.LayerDown();
		}

		/// <summary>
		/// Friend battles send no PvP start request. They load the player's PvP info and the
		/// friend's guardians, and fetch the friend's equipment and skills only when these are not
		/// yet loaded. The battle is then set up with the friend flag and the PvP field scene is
		/// spawned from the main UI.
		/// </summary>
		public IEnumerator _TryToStartFriendBattle(string account_id, string account_type, TelteLor.MiniJSON.JsonDic result)
		{
			instance.GetGameUserInfo().SetSelectRaidBattleContext(null);
			instance.GetGameUserInfo().GetFieldBattleContext().friend_pc_data = null;
			UserGuardianSlot.instance.SetFriendGuardian(null);

			InputModule.LayerUp();

			// load user pvp info
			yield return instance.LoadUserPvpInfoReq(result);
			// A failed PvP info load ends the coroutine after releasing input, without the error
			// popup shown for a failed guardian load below.
			if ("ok" != result.GetString("result"))
			{
				InputModule.LayerDown();
				yield break;
			}

			// load friend guardians
			result.Clear();
			yield return instance.LoadFriendInfoGuardiansReq(account_id, account_type, result);
			if ("ok" == result.GetString("result"))
			{
				PlayerCharacter friend_pc = Friends.instance.GetPlayerCharacterByAccountId(account_id);
				if (friend_pc != null)
				{
					// Each of these two fetches is skipped when the friend's character already
					// holds that info. The setup below runs after them regardless of their
					// results.
					if (!friend_pc.IsLoadedEquipInfo())
					{
						result.Clear();
						// The friend character's PcUid selects which character's equipment is
						// requested.
						yield return instance.LoadFriendInfoEquipReq(account_id, account_type, friend_pc.PcUid, result);
					}
					if (!friend_pc.IsLoadedSkillInfo())
					{
						result.Clear();
						yield return instance.LoadFriendInfoSkillActiveReq(account_id, account_type, friend_pc.PcUid, result);
					}

					Guardian[] my_guardians = UserGuardianSlot.instance.GetListFromDeck(instance.GetGameUserInfo().GetCurCharacter().GetSkillSelected().GetGuardians().ToArray());
					Guardian[] friend_guardians = Friends.instance.GetGuardians(account_id, account_type);
					instance.GetGameUserInfo().GetFieldBattleContext().SetupForPvp(friend_pc, friend_guardians, my_guardians, true);
					
					if (GarriNex.MainUI.UI_FriendInfo.instance.gameObject.activeSelf)
					{
						GarriNex.MainUI.UI_FriendInfo.instance.Hide();
					}
					// Only the main UI control is tried here. Starting from a field scene
					// therefore sets up the battle context but spawns no scene.
					if (GarriNex.MainUI.MainControl.instance != null)
					{
						GarriNex.EnterToField.Spawn("PvPPub",
							1, GarriNex.MainUI.MainControl.instance.first_pass_release_objects, SceneChangeHint.MoveToField_PVP);
					}
				}
				else
				{
					Debug.LogError("PvP Fiield is NULL (AccountID): " + account_id + " // (type): " + account_type);
				}
			}
			else
			{
				InputModule.LayerDown();
				GarriNex.Popup.UI_Popup.Spawn_CommonSendReqError(result.GetString("result"));
				yield break;
			}
			InputModule.LayerDown();
		}
		#endregion // PVP

		#region Raid
		/// <summary>
		/// Each public raid method only starts the matching private coroutine on this MonoBehaviour
		/// and returns its handle. Callers yield on the handle, then read result.
		/// </summary>
		public Coroutine LoadRaidBattleInfoReq(TelteLor.MiniJSON.JsonDic result)
		{
			return StartCoroutine(_LoadRaidBattleInfoReq(result));
		}

		public Coroutine StartRaidBattleReq(FieldBattleMode battle_mode, int _team_type, string _team_member_account_id, string _team_member_account_type, int _team_member_uid, TelteLor.MiniJSON.JsonDic result)
		{
			return StartCoroutine(_StartRaidBattleReq(battle_mode, _team_type, _team_member_account_id, _team_member_account_type, _team_member_uid, result));
		}

		public Coroutine StartRaidBattleV2Step1Req(FieldBattleMode battle_mode, int _team_type, string _team_member_account_id, string _team_member_account_type, int _team_member_uid, TelteLor.MiniJSON.JsonDic result)
		{
			return StartCoroutine(_StartRaidBattleV2Step1Req(battle_mode, _team_type, _team_member_account_id, _team_member_account_type, _team_member_uid, result));
		}

		public Coroutine StartRaidBattleV2Step2Req(FieldBattleMode battle_mode, int _team_type, string _team_member_account_id, string _team_member_account_type, int _team_member_uid, TelteLor.MiniJSON.JsonDic result)
		{
			return StartCoroutine(_StartRaidBattleV2Step2Req(battle_mode, _team_type, _team_member_account_id, _team_member_account_type, _team_member_uid, result));
		}

		public Coroutine RaidBattleFinishedReq(int dealt_hp_damage1, int dealt_shield_damage1, int dealt_hp_damage2, int dealt_shield_damage2, int dealt_hp_damage3, int dealt_shield_damage3, TelteLor.MiniJSON.JsonDic result)
		{
			return StartCoroutine(_RaidBattleFinishedReq(dealt_hp_damage1, dealt_shield_damage1, dealt_hp_damage2, dealt_shield_damage2, dealt_hp_damage3, dealt_shield_damage3, result));
		}

		public Coroutine ClaimRaidRewardOnFail(TelteLor.MiniJSON.JsonDic result)
		{
			return StartCoroutine(_ClaimRaidRewardOnFailReq(result));
		}

		/// <summary>
		/// Sends no parameters. On "ok" it passes the "_user_raid_battle_info" array to the user.
		/// </summary>
		private IEnumerator _LoadRaidBattleInfoReq(TelteLor.MiniJSON.JsonDic result)
		{
			TelteLor.MiniJSON.JsonDic dic = new TelteLor.MiniJSON.JsonDic();
			TelteLor.MiniJSON.JsonDic dic_result = new TelteLor.MiniJSON.JsonDic();

			yield return SendReq("load_raid_battle_info_req", dic, dic_result);
			if ("ok" == dic_result.GetString("result"))
			{
				List<object> raid_battle_info = dic_result.GetArray("_user_raid_battle_info");
				_user.OnLoadRaidBattleInfoReq(raid_battle_info);
			}
			result.CopyFrom(dic_result);
		}

		private IEnumerator _StartRaidBattleReq(FieldBattleMode battle_mode,int _team_type,string _team_member_account_id,string _team_member_account_type,int _team_member_uid, TelteLor.MiniJSON.JsonDic result)
		{
			TelteLor.MiniJSON.JsonDic dic = new TelteLor.MiniJSON.JsonDic();
			TelteLor.MiniJSON.JsonDic dic_result = new TelteLor.MiniJSON.JsonDic();

			// Without a current character the coroutine ends before any request and result is left
			// untouched, so callers must not assume result was filled.
			PlayerCharacter _pc = _user.GetCurCharacter();
			if (_pc == null)
			{
				Debug.Log("start_raid_battle_req : cur character is null");
				yield break;
			}

			// The team fields are sent exactly as passed. battle_mode is not sent; it is only
			// stored locally on success.
			dic.Add("pc_uid", _pc.PcUid);
			dic.Add("team_type", _team_type);
			dic.Add("team_member_account_id", _team_member_account_id);
			dic.Add("team_member_account_type", _team_member_account_type);
			dic.Add("team_member_uid", _team_member_uid);
		
			yield return SendReq("start_raid_battle_req", dic, dic_result);
			if ("ok" == dic_result.GetString("result"))
			{
				List<object> raid_battle_info = dic_result.GetArray("_user_raid_battle_info");

				var energy_info = dic_result.GetDic("energy_info");
				var rp_info = dic_result.GetDic("rp_info");
				var team_info = dic_result.GetDic("team_info");
				
				// DateTime.Parse throws on a string it cannot parse. That would stop the coroutine
				// before result is filled.
				_pc.Energy = energy_info.GetInt("energy");
				_pc.LastEnergyChargedTime = DateTime.Parse(energy_info.GetString("last_energy_charged_time"));
					
				_pc.Rp = rp_info.GetInt("rp");
				_pc.LastRpChargedTime = DateTime.Parse(rp_info.GetString("last_rp_charged_time"));
				instance.GetGameUserInfo().FriendshipPoint = dic_result.GetInt("friendship_point");

				// The raid list and team info go to the user together. The battle mode is then
				// stored on the field battle context for the battle that follows.
				_user.OnStartRaidBattleReq(raid_battle_info, team_info);

				_user.GetFieldBattleContext().battle_mode = battle_mode;

				var user_achievements = dic_result.GetArray("_user_achievement");
				_user.OnUpdateUserAchievement(user_achievements);
			}
			else if ("not enough energy" == dic_result.GetString("result"))
			{
				// The energy failure is only logged. The reply is still copied into result, so the
				// caller decides how to react.
				Debug.Log("cannot enter dungeon, not enough energy");
			}
			result.CopyFrom(dic_result);
		}

		/// <summary>
		/// Step 1 applies only the raid list and the battle mode. Energy, RP, friendship points,
		/// team info and achievements are left for step 2.
		/// </summary>
		private IEnumerator _StartRaidBattleV2Step1Req(FieldBattleMode battle_mode, int _team_type, string _team_member_account_id, string _team_member_account_type, int _team_member_uid, TelteLor.MiniJSON.JsonDic result)
		{
			TelteLor.MiniJSON.JsonDic dic = new TelteLor.MiniJSON.JsonDic();
			TelteLor.MiniJSON.JsonDic dic_result = new TelteLor.MiniJSON.JsonDic();

			PlayerCharacter _pc = _user.GetCurCharacter();
			if (_pc == null)
			{
				Debug.Log("start_raid_battle_v2_step1_req : cur character is null");
				yield break;
			}

			dic.Add("pc_uid", _pc.PcUid);
			dic.Add("team_type", _team_type);
			dic.Add("team_member_account_id", _team_member_account_id);
			dic.Add("team_member_account_type", _team_member_account_type);
			dic.Add("team_member_uid", _team_member_uid);
		
			yield return SendReq("start_raid_battle_v2_step1_req", dic, dic_result);
			if ("ok" == dic_result.GetString("result"))
			{
				List<object> raid_battle_info = dic_result.GetArray("_user_raid_battle_info");

				_user.OnStartRaidBattleV2Step1Req(raid_battle_info);

				_user.GetFieldBattleContext().battle_mode = battle_mode;
			}
			else if ("not enough energy" == dic_result.GetString("result"))
			{
				Debug.Log("cannot enter dungeon, not enough energy");
			}
			result.CopyFrom(dic_result);
		}

		/// <summary>
		/// Step 2 sends the same parameters as step 1 and applies the energy and RP counters,
		/// friendship points, team info and achievements. battle_mode is accepted but not used in
		/// this step.
		/// </summary>
		private IEnumerator _StartRaidBattleV2Step2Req(FieldBattleMode battle_mode, int _team_type, string _team_member_account_id, string _team_member_account_type, int _team_member_uid, TelteLor.MiniJSON.JsonDic result)
		{
			TelteLor.MiniJSON.JsonDic dic = new TelteLor.MiniJSON.JsonDic();
			TelteLor.MiniJSON.JsonDic dic_result = new TelteLor.MiniJSON.JsonDic();

			PlayerCharacter _pc = _user.GetCurCharacter();
			if (_pc == null)
			{
				Debug.Log("start_raid_battle_v2_step2_req : cur character is null");
				yield break;
			}

			dic.Add("pc_uid", _pc.PcUid);
			dic.Add("team_type", _team_type);
			dic.Add("team_member_account_id", _team_member_account_id);
			dic.Add("team_member_account_type", _team_member_account_type);
			dic.Add("team_member_uid", _team_member_uid);

			yield return SendReq("start_raid_battle_v2_step2_req", dic, dic_result);
			if ("ok" == dic_result.GetString("result"))
			{
				var energy_info = dic_result.GetDic("energy_info");
				var rp_info = dic_result.GetDic("rp_info");
				var team_info = dic_result.GetDic("team_info");
				
				_pc.Energy = energy_info.GetInt("energy");
				_pc.LastEnergyChargedTime = DateTime.Parse(energy_info.GetString("last_energy_charged_time"));
					
				_pc.Rp = rp_info.GetInt("rp");
				_pc.LastRpChargedTime = DateTime.Parse(rp_info.GetString("last_rp_charged_time"));
				instance.GetGameUserInfo().FriendshipPoint = dic_result.GetInt("friendship_point");

				_user.OnStartRaidBattleV2Step2Req(team_info);

				var user_achievements = dic_result.GetArray("_user_achievement");
				_user.OnUpdateUserAchievement(user_achievements);
			}
			else if ("not enough energy" == dic_result.GetString("result"))
			{
				Debug.Log("cannot enter dungeon, not enough energy");
			}
			result.CopyFrom(dic_result);
		}

		/// <summary>
		/// Sends the HP and shield damage dealt in three numbered slots, along with the character
		/// uid. On "ok" it passes the raid list, dropped items and item counts to the user,
		/// refreshes achievements, and finally hands the dropped items to the character.
		/// </summary>
		private IEnumerator _RaidBattleFinishedReq
		(
			int dealt_hp_damage1, int dealt_shield_damage1,
			int dealt_hp_damage2, int dealt_shield_damage2,
			int dealt_hp_damage3, int dealt_shield_damage3,
			TelteLor.MiniJSON.JsonDic result
		)
		{
			TelteLor.MiniJSON.JsonDic dic = new TelteLor.MiniJSON.JsonDic();
			TelteLor.MiniJSON.JsonDic dic_result = new TelteLor.MiniJSON.JsonDic();

			PlayerCharacter _pc = _user.GetCurCharacter();
			if (_pc == null)
			{
				Debug.Log("raid_battle_finished_req : cur character is null");
				yield break;
			}

			dic.Add("pc_uid", _pc.PcUid);
			dic.Add("dealt_hp_damage1", dealt_hp_damage1);
			dic.Add("dealt_shield_damage1", dealt_shield_damage1);
			dic.Add("dealt_hp_damage2", dealt_hp_damage2);
			dic.Add("dealt_shield_damage2", dealt_shield_damage2);
			dic.Add("dealt_hp_damage3", dealt_hp_damage3);
			dic.Add("dealt_shield_damage3", dealt_shield_damage3);

			yield return SendReq("raid_battle_finished_req", dic, dic_result);
			if ("ok" == dic_result.GetString("result"))
			{
				List<object> raid_battle_info = dic_result.GetArray("_user_raid_battle_info");
				List<object> dropped_item_list = dic_result.GetArray("dropped_item_list");
				// item_count stays null unless the improve_enchant patch is applied. In that case
				// OnRaidBattleFinishedReq receives null for it.
				List<object> item_count = null;
				if(VersionConfig.IsPatchApplied("improve_enchant"))
				{
					item_count = dic_result.GetArray("item_count");
				}

				_user.OnRaidBattleFinishedReq(raid_battle_info, dropped_item_list, item_count);

				var user_achievements = dic_result.GetArray("_user_achievement");
				_user.OnUpdateUserAchievement(user_achievements);

				// The character receives the same dropped list only after the user-level handling
				// and achievements.
				_pc.OnFieldBattleFinishedReq(dropped_item_list);
			}
			result.CopyFrom(dic_result);
		}

		/// <summary>
		/// Claiming after a failed raid reuses the load handler for the raid list and the normal
		/// battle-finish handler for dropped items.
		/// </summary>
		private IEnumerator _ClaimRaidRewardOnFailReq(TelteLor.MiniJSON.JsonDic result)
		{
			TelteLor.MiniJSON.JsonDic dic = new TelteLor.MiniJSON.JsonDic();
			TelteLor.MiniJSON.JsonDic dic_result = new TelteLor.MiniJSON.JsonDic();

			PlayerCharacter _pc = _user.GetCurCharacter();
			if (_pc == null)
			{
				Debug.Log("claim_raid_reward_on_fail_req : cur character is null");
				yield break;
			}

			dic.Add("pc_uid", _pc.PcUid);

			yield return SendReq("claim_raid_reward_on_fail_req", dic, dic_result);			
			if ("ok" == dic_result.GetString("result"))
			{
				List<object> raid_battle_info = dic_result.GetArray("_user_raid_battle_info");
				List<object> dropped_item_list = dic_result.GetArray("dropped_item_list");

				_user.OnLoadRaidBattleInfoReq(raid_battle_info);

				_pc.OnFieldBattleFinishedReq(dropped_item_list);
			}
			result.CopyFrom(dic_result);
		}
		#endregion // Raid

		#region Rune
		/// <summary>
		/// The rune methods follow the raid wrappers' pattern: start the private coroutine and
		/// return its handle.
		/// </summary>
		public Coroutine EnchantRuneItemReq(long guardian_uid, long item_uid_to_enchant, long item_uid1, long item_uid2, long item_uid3, TelteLor.MiniJSON.JsonDic result)
		{
			return StartCoroutine(_EnchantRuneItemReq(guardian_uid, item_uid_to_enchant, item_uid1, item_uid2, item_uid3, result));
		}

		public Coroutine EquipRuneItemReq(long guardian_uid, long item_uid, short slot_id, TelteLor.MiniJSON.JsonDic result)
		{
			return StartCoroutine(_EquipRuneItemReq(guardian_uid, item_uid, slot_id, result));
		}

		public Coroutine ExtendRuneSocketReq(long guardian_uid_to_extend, long guardian_uid_to_be_melted, TelteLor.MiniJSON.JsonDic result)
		{
			return StartCoroutine(_ExtendRuneSocketReq(guardian_uid_to_extend, guardian_uid_to_be_melted, result));
		}

		public Coroutine UnequipRuneItemReq(long guardian_uid_to_unequip, short slot_id, long remove_item_uid, TelteLor.MiniJSON.JsonDic result)
		{
			return StartCoroutine(_UnequipRuneItemReq(guardian_uid_to_unequip, slot_id, remove_item_uid, result));
		}

		/// <summary>
		/// Enchants one rune, sending three item uids to be melted. The rune may sit in the
		/// inventory or be equipped on a guardian. The character, inventory, guardian and rune are
		/// all checked before sending; if any is missing, the coroutine logs an error and ends
		/// without a request, leaving result untouched.
		/// </summary>
		private IEnumerator _EnchantRuneItemReq(long guardian_uid, long item_uid_to_enchant, long item_uid1, long item_uid2, long item_uid3, TelteLor.MiniJSON.JsonDic result)
		{
			TelteLor.MiniJSON.JsonDic dic = new TelteLor.MiniJSON.JsonDic();
			TelteLor.MiniJSON.JsonDic dic_result = new TelteLor.MiniJSON.JsonDic();

			PlayerCharacter _pc = _user.GetCurCharacter();
			if (_pc == null)
			{
				Debug.LogError("_pc is null");
				yield break;
			}

			PcInventory _inv = _pc.GetInventory();
			if (_inv == null)
			{
				Debug.LogError("_inv is null");
				yield break;
			}
			
			Guardian guardian = null;

			GameItem rune_to_enchant = null;
			if (guardian_uid != 0) //장착 중이라면?
			{
				guardian = _user.GetUserGuardianSlot().FindByUid(guardian_uid);
				if (guardian == null)
				{
					Debug.LogError("guardian is null!!");
					yield break;
				}
				
				// A negative slot index means the guardian does not hold this rune.
				// rune_to_enchant then stays null and the coroutine ends below.
				short slot_idx = guardian.GetEquipItemSlotIndex(item_uid_to_enchant);
				if (-1 < slot_idx)
				{
					rune_to_enchant = guardian.GetEquipedItem(slot_idx);
				}
			}
			else
			{
				rune_to_enchant = _inv.FindItemByUid(item_uid_to_enchant);
			}

			if (rune_to_enchant == null)
			{
				Debug.LogError("rune_to_enchant is null!!");
				yield break;
			}

			// Gold is captured before the request so the amount spent can be computed after
			// OnLoadUser refreshes it. For example, 5000 before and 4200 after logs 800.
			long prev_gold = _user.Gold;

			dic.Add("pc_uid", _pc.PcUid);
			dic.Add("guardian_uid", guardian_uid);
			dic.Add("item_uid_to_enchant", item_uid_to_enchant);
			dic.Add("item_uid_to_be_melted1", item_uid1);
			dic.Add("item_uid_to_be_melted2", item_uid2);
			dic.Add("item_uid_to_be_melted3", item_uid3);

			// The melted items are looked up before the request so they can be erased from the
			// inventory afterwards. A uid not found in the inventory adds null, which the erase
			// loop skips. Capacity 3 matches the three uids.
			List<GameItem> list_melted = new List<GameItem>();
			list_melted.Capacity = 3;
			list_melted.Add(_inv.FindItemByUid(item_uid1));
			list_melted.Add(_inv.FindItemByUid(item_uid2));
			list_melted.Add(_inv.FindItemByUid(item_uid3));

			yield return SendReq("enchant_rune_item_req", dic, dic_result);
			if ("ok" == dic_result.GetString("result"))
			{
				_user.OnLoadUser(dic_result.GetDic("_user_game"));
				// The enchanted rune comes back under "_items" as a single dictionary and is
				// parsed into a new GameItem.
				var json_rune_item = dic_result.GetDic("_items");
				GameItem rune_item = new GameItem();
				rune_item.Parse(json_rune_item);

				// guardian is null exactly when guardian_uid was 0, since a nonzero uid with no
				// guardian ended the coroutine earlier. So an unequipped rune goes back to the
				// inventory, and an equipped one is placed back on its guardian.
				if (guardian == null)
				{
					_inv.UpdateItem(rune_item);
				}
				else
				{
					// The slot is found by the returned item's uid, which relies on the enchanted
					// rune keeping the uid it was sent with.
					short idx = guardian.GetEquipItemSlotIndex(rune_item.ItemUid);
					guardian.AddItem(idx, rune_item);
				}

				foreach (var melted_item in list_melted)
				{
					if (melted_item != null)
					{
						_inv.EraseItem(melted_item);
					}
				}
				// The level gain compares the new item with the one found before the request. A
				// rune going from level 3 to 4 logs a gain of 1, alongside the gold spent.
				EventDesc event_desc = EventDescBuilder_Guardian.UpgradeRune(rune_item, prev_gold - _user.Gold, rune_item.EnchantedLevel - rune_to_enchant.EnchantedLevel);
				UserDataAnalyzer.GetInstance().LogEvent(_user, event_desc);

				var user_achievements = dic_result.GetArray("_user_achievement");
				_user.OnUpdateUserAchievement(user_achievements);

				// The quest check runs only when the guardian_evolve patch is applied.
				if (VersionConfig.IsPatchApplied("guardian_evolve"))
				{
					UserQuest.Check_n_Complete(454, 0, 0);
				}
			}
			result.CopyFrom(dic_result);
		}
		#endregion // Rune
	}
}
