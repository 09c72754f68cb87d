/*
 * Starts battles of three kinds (normal maps, raid and challenge) by sending a step-one start
 * request and, on success, sending analytics about the selected guardians before handing off to
 * EnterToField.Spawn to change scene. Failed requests go through ProcessServerError, which turns
 * server result strings into popups. Each entry coroutine raises the input layer before its
 * request and lowers it on both the failure and success paths. The rest holds login helpers,
 * friend-invitation acceptance driven by the launch URL dictionary, and a coroutine that chains
 * character-data requests through one shared JsonDic, writing "ok" only when every step passed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TelteLor.MiniJSON;

namespace GarriNex.SandBox
{
	public partial class GarriNexSandBox : MonoBehaviour
	{
		#region try to enter map
		/// <summary>
		/// Clears any raid selection and the friend pc data so values from an earlier battle do not
		/// carry into this one, then registers the friend guardian, which may be null. battle_mode
		/// is not read on this path.
		/// </summary>
		private System.Collections.IEnumerator TryToEnterMap_Normal(FieldBattleMode battle_mode, RefMap.RefMap_Record target_map, PlayerCharacter friend, Friends.FriendGuardian friend_guardian)
		{
			GameUser user_info = instance.GetGameUserInfo();

			user_info.SetSelectRaidBattleContext (null);
			user_info.GetFieldBattleContext().friend_pc_data = null;
			UserGuardianSlot.instance.SetFriendGuardian(friend_guardian);

			// Blocks input while the request runs; the failure exit and the success path each call
			// LayerDown before leaving.
			TelteLor.InputModule.LayerUp();
			JsonDic result = new JsonDic();

			// A friend is sent only outside the editor. In the editor the request goes out as solo
			// (flag 0, empty ids) even when a friend was chosen. start_battle_info receives the
			// same arguments as the request, so the stored info matches what was sent.
			if (friend != null && Application.isEditor == false)
			{
				user_info.GetFieldBattleContext().start_battle_info.SetInfo(target_map.ref_id, 1, friend.AccountId, friend.AccountType, friend.UserUid);
				yield return instance.StartFieldBattleV2Step1Req(target_map.ref_id, 1, friend.AccountId, friend.AccountType, friend.UserUid, result);
			}
			else
			{
				user_info.GetFieldBattleContext().start_battle_info.SetInfo(target_map.ref_id, 0, string.Empty, string.Empty, 0);
				yield return instance.StartFieldBattleV2Step1Req(target_map.ref_id, 0, string.Empty, string.Empty, 0, result);
			}

			// The request coroutine fills the shared result dictionary. On failure the normal
			// stage UI is shown again only when no field scene exists, so a player inside a field
			// stays there.
			if (result.GetString("result") != "ok")
			{
				TelteLor.InputModule.LayerDown();
				if(GarriNex.Field.FieldControl.instance == null)
				{
					GarriNex.MainUI.UI_Stage_Normal.instance.Show(false);
				}
				ProcessServerError(result.GetString("result"));
				yield break;
			}

			PlayerCharacter pc_data = instance.GetGameUserInfo().GetCurCharacter();
			// Dungeon and Arena3Vs3 maps save the last played season and floor to PlayerPrefs and
			// log usage with those values. Map types that match no branch log no stage usage.
			if(target_map.map_type == (int)RefMap.Type.Dungeon || target_map.map_type == (int)RefMap.Type.Arena3Vs3)
			{
				UserQuest.Check_n_Complete(500);
				PlayerPrefs.SetInt("last_played_season", target_map.season_id);
				PlayerPrefs.SetInt("last_played_floor", target_map.floor);
				GA_GarriNexEvent.WriteEvent_StageUsage(BattleType.Regular, target_map.season_id, target_map.floor, target_map.stage, pc_data.Level);
			}
			else if(target_map.map_type == (int)RefMap.Type.Event)
			{
				if(VersionConfig.IsPatchApplied("guardian_evolve"))
				{
					if (RefEventScheduledWeek.GetInstance().IsWeekMap(target_map.ref_id))
					{
						UserQuest.Check_n_Complete(453);
					}
				}

				// For event maps the analytics battle type is chosen by floor, and for floor 1
				// also by season_id. For example, floor 13 logs EventItemBox whatever the season,
				// while floor 1 with an unlisted season_id logs nothing.
				if (target_map.floor == 11)
				{
					GA_GarriNexEvent.WriteEvent_StageUsage(BattleType.EventGold, 0, 0, target_map.stage, pc_data.Level);
				}
				else if (target_map.floor == 13)
				{
					GA_GarriNexEvent.WriteEvent_StageUsage(BattleType.EventItemBox, 0, 0, target_map.stage, pc_data.Level);
				}
				else if (target_map.floor == 1)
				{
					if (target_map.season_id == 110100)
					{
						GA_GarriNexEvent.WriteEvent_StageUsage(BattleType.EventAccessory1, 0, 0, target_map.stage, pc_data.Level);
					}
					else if (target_map.season_id == 120100)
					{
						GA_GarriNexEvent.WriteEvent_StageUsage(BattleType.EventAccessory2, 0, 0, target_map.stage, pc_data.Level);
					}
				}
			}
			else if (target_map.map_type == 21)
			{
				PlayerPrefs.SetInt("last_played_event_train_floor", target_map.floor);
				GA_GarriNexEvent.WriteEvent_StageUsage(BattleType.EventTrain, 0, 0, target_map.stage, pc_data.Level);
			}

			// Makes two passes over the guardians in the current skill selection and skips uids
			// the slot cannot find. The first pass collects every found guardian; the second keeps
			// only those at both max level and max enchant. For example, with three uids, one
			// missing and one fully maxed, the ALL event gets 2 guardians and the MAX event gets
			// 1. Each event is sent only when its list is non-empty.
			List<long> atbattle_guardians = pc_data.GetSkillSelected().GetGuardians();

			List<Guardian> list_atBattle = new List<Guardian>();

			foreach(long guardian_uid in atbattle_guardians)
			{
				Guardian g = instance.GetGameUserInfo().GetUserGuardianSlot().FindByUid(guardian_uid);
				if(g != null)
				{
					list_atBattle.Add(g);
				}
			}

			if(list_atBattle.Count > 0)
			{
				GA_GarriNexEvent.WriteEvent_atBattleALL(list_atBattle.ToArray());
			}

			// ToArray already copied the first set into a new array, so clearing the list for
			// reuse does not change what was logged.
			list_atBattle.Clear();

			foreach(long guardian_uid in atbattle_guardians)
			{
				Guardian g = instance.GetGameUserInfo().GetUserGuardianSlot().FindByUid(guardian_uid);
				if(g != null)
				{
					if(g.Level == g.MaxLevel && g.EnchantedLevel == g.MaxEnchantableLevel)
					{
						list_atBattle.Add(g);
					}
				}
			}

			if(list_atBattle.Count > 0)
			{
				GA_GarriNexEvent.WriteEvent_atBattleMAX(list_atBattle.ToArray());
			}

			// The friend is stored as guardian owner even in the editor, where the request itself
			// was sent without that friend.
			instance.GetGameUserInfo().GetFieldBattleContext().guardian_owner_pc_data = friend;

			TelteLor.InputModule.LayerDown();
			MainUI.UI_Stage_Normal.instance.Hide();
			if(Field.UI_BattleResult.instance)
			{
				Field.UI_BattleResult.instance.Hide();
			}

			// Takes release objects from whichever controller exists, preferring MainControl. If
			// neither exists, null is passed to Spawn.
			GameObject[] first_pass_release_objects = null;
			if(MainUI.MainControl.instance != null)
			{
				first_pass_release_objects = MainUI.MainControl.instance.first_pass_release_objects;
			}
			else if(Field.FieldControl.instance != null)
			{
				first_pass_release_objects = Field.FieldControl.instance.first_pass_release_objects;
			}
			// A normal map spawns with mode index 0 and no scene-change hint.
			EnterToField.Spawn(target_map.res_obj, 0, first_pass_release_objects, SceneChangeHint.None);
		}

		/// <summary>
		/// Takes the character from whichever scene controller exists. If there is none, it exits
		/// before LayerUp, so no LayerDown is needed. The target map's ref id is not sent; start
		/// info uses map id 0 and the request names FieldBattleMode.Raid.
		/// </summary>
		private System.Collections.IEnumerator TryToEnterMap_Raid(FieldBattleMode battle_mode, RefMap.RefMap_Record target_map, PlayerCharacter friend, Friends.FriendGuardian friend_guardian)
		{
			JsonDic result = new JsonDic();

			PlayerCharacter pc_data = null;
			if(MainUI.MainControl.instance != null)
			{
				pc_data = MainUI.MainControl.instance.GetCharModel().char_data;
			}
			else if(Field.FieldControl.instance != null)
			{
				pc_data = Field.FieldControl.instance.GetPC().char_data;
			}

			if(pc_data == null)
				yield break;

			TelteLor.InputModule.LayerUp();
			
			GameUser user_info = instance.GetGameUserInfo();
			result.Clear();
			if(friend != null)
			{
				UserGuardianSlot.instance.SetFriendGuardian(friend_guardian);
				
				// In the editor the friend guardian is still set, but the request goes out without
				// the friend.
				if(Application.isEditor)
				{
					user_info.GetFieldBattleContext().start_battle_info.SetInfo(0, 0, string.Empty, string.Empty, 0);
					yield return instance.StartRaidBattleV2Step1Req(FieldBattleMode.Raid, 0, string.Empty, string.Empty, 0, result);
				}
				else
				{
					user_info.GetFieldBattleContext().start_battle_info.SetInfo(0, 1, friend.AccountId, friend.AccountType, friend.UserUid);
					yield return instance.StartRaidBattleV2Step1Req(FieldBattleMode.Raid, 1, friend.AccountId, friend.AccountType, friend.UserUid, result);
				}
			}
			else
			{
				UserGuardianSlot.instance.SetFriendGuardian(null);
				user_info.GetFieldBattleContext().start_battle_info.SetInfo(0, 0, string.Empty, string.Empty, 0);
				yield return instance.StartRaidBattleV2Step1Req(FieldBattleMode.Raid, 0, string.Empty, string.Empty, 0, result);
			}

			// Both friend fields are written before the result check, so they stay set even when
			// the start request fails.
			instance.GetGameUserInfo().GetSelectRaidBattleContext().friend_pc_data = friend;
			instance.GetGameUserInfo().GetSelectRaidBattleContext().guardian_owner_pc_data = friend;

			// Unlike the normal path, a failure here does not re-show any stage UI before
			// reporting the error.
			if (result.GetString("result") != "ok")
			{
				TelteLor.InputModule.LayerDown();
				ProcessServerError(result.GetString("result"));
				yield break;
			}

			GA_GarriNexEvent.WriteEvent_StageUsage(BattleType.Raid, 0, 0, 0, pc_data.Level);
			
			List<long> atbattle_guardians = pc_data.GetSkillSelected().GetGuardians();
			
			List<Guardian> list_atBattle = new List<Guardian>();
			
			foreach(long guardian_uid in atbattle_guardians)
			{
				Guardian g = instance.GetGameUserInfo().GetUserGuardianSlot().FindByUid(guardian_uid);
				if(g != null)
				{
					list_atBattle.Add(g);
				}
			}
			
			if(list_atBattle.Count > 0)
			{
				GA_GarriNexEvent.WriteEvent_atBattleALL(list_atBattle.ToArray());
			}
			
			list_atBattle.Clear();
			
			foreach(long guardian_uid in atbattle_guardians)
			{
				Guardian g = instance.GetGameUserInfo().GetUserGuardianSlot().FindByUid(guardian_uid);
				if(g != null)
				{
					if(g.Level == g.MaxLevel && g.EnchantedLevel == g.MaxEnchantableLevel)
					{
						list_atBattle.Add(g);
					}
				}
			}
			
			if(list_atBattle.Count > 0)
			{
				GA_GarriNexEvent.WriteEvent_atBattleMAX(list_atBattle.ToArray());
			}

			TelteLor.InputModule.LayerDown();
			MainUI.UI_RaidBattle.instance.Hide();
			
			// Passes the Raid enum value as the mode index, with no release objects and the raid
			// scene hint.
			int battle_mode_index = (int)FieldBattleMode.Raid;
			EnterToField.Spawn(target_map.res_obj, battle_mode_index, null, SceneChangeHint.MoveToField_Raid);
		}

		/// <summary>
		/// The "new_challenge_mode" patch flag chooses between the new and the old challenge
		/// request. The map resource is read before the request, and Spawn uses that captured name.
		/// On failure, the challenge UI that matches the flag is shown again.
		/// </summary>
		private IEnumerator TryToEnterMap_Challenge(FieldBattleMode battle_mode, RefMap.RefMap_Record target_map, PlayerCharacter friend, Friends.FriendGuardian friend_guardian)
		{
			instance.GetGameUserInfo().SetSelectRaidBattleContext (null);
			UserGuardianSlot.instance.SetFriendGuardian(null);
			string challenge_map = null;

			TelteLor.InputModule.LayerUp();
			JsonDic dic_result = new JsonDic();
			if (VersionConfig.IsPatchApplied("new_challenge_mode") == true)
			{
				UserNewChallengeMode new_challenge_info = instance.GetGameUserInfo().GetNewChallengeModeInfo();
				challenge_map = new_challenge_info.RefMap.res_obj;
				yield return instance.StartNewChallengeModeBattleStep1Req(new_challenge_info.RefId, dic_result);
			}
			else
			{
				challenge_map = instance.GetGameUserInfo().GetChallengeModeInfo().GetCurrentChallengeModeMap().res_obj;
				yield return instance.StartChallengeModeBattleV2Step1Req(dic_result);
			}
			
			if (dic_result.GetString("result") != "ok")
			{
				TelteLor.InputModule.LayerDown();
				if (VersionConfig.IsPatchApplied("new_challenge_mode") == true)
				{
					MainUI.UI_NewChallenge.instance.Show();
				}
				else
				{
					MainUI.UI_Challenge.instance.Show();
				}
				ProcessServerError(dic_result.GetString("result"));
				yield break;
			}

			// Takes the character from MainControl only, unlike the raid path, which also checks
			// FieldControl.
			PlayerCharacter pc_data = MainUI.MainControl.instance.GetCharModel().char_data;
			GA_GarriNexEvent.WriteEvent_StageUsage(BattleType.Challenge, 0, 0, 0, pc_data.Level);

			List<long> atbattle_guardians = pc_data.GetSkillSelected().GetGuardians();
			List<Guardian> list_atBattle = new List<Guardian>();
			
			foreach(long guardian_uid in atbattle_guardians)
			{
				Guardian g = instance.GetGameUserInfo().GetUserGuardianSlot().FindByUid(guardian_uid);
				if(g != null)
				{
					list_atBattle.Add(g);
				}
			}
			
			if(list_atBattle.Count > 0)
			{
				GA_GarriNexEvent.WriteEvent_atBattleALL(list_atBattle.ToArray());
			}
			
			list_atBattle.Clear();
			
			foreach(long guardian_uid in atbattle_guardians)
			{
				Guardian g = instance.GetGameUserInfo().GetUserGuardianSlot().FindByUid(guardian_uid);
				if(g != null)
				{
					if(g.Level == g.MaxLevel && g.EnchantedLevel == g.MaxEnchantableLevel)
					{
						list_atBattle.Add(g);
					}
				}
			}
			
			if(list_atBattle.Count > 0)
			{
				GA_GarriNexEvent.WriteEvent_atBattleMAX(list_atBattle.ToArray());
			}
			
			TelteLor.InputModule.LayerDown();
			if (VersionConfig.IsPatchApplied("new_challenge_mode") == true)
			{
				MainUI.UI_NewChallenge.instance.Hide();
			}
			else
			{
				MainUI.UI_Challenge.instance.Hide();
			}
			
			// Challenge spawns with mode index 1 and MainControl's release objects.
			EnterToField.Spawn(challenge_map, 1, MainUI.MainControl.instance.first_pass_release_objects, SceneChangeHint.MoveToField_Challenge);
		}
		#endregion

		/// <summary>
		/// Chooses a bag-full voice clip by character class at half volume. Other classes, or no
		/// MainControl instance, play nothing.
		/// </summary>
		public void PlayBagFullSound()
		{
			if(MainUI.MainControl.instance != null)
			{
				if(MainUI.MainControl.instance.GetCharModel().char_data.Class == (int)ClassType.WARRIOR)
				{
					TelteLor.Audio.SoundEffectModule.PlayFromResources("audio_common/warrior@bag_full", 0.5f);
				}
				else if(MainUI.MainControl.instance.GetCharModel().char_data.Class == (int)ClassType.ARCHER)
				{
					TelteLor.Audio.SoundEffectModule.PlayFromResources("audio_common/archer@bag_full", 0.5f);
				}
				else if(MainUI.MainControl.instance.GetCharModel().char_data.Class == (int)ClassType.SORCERESS)
				{
					TelteLor.Audio.SoundEffectModule.PlayFromResources("audio_common/sorceress@bag_full", 0.5f);
				}
			}
		}

		/// <summary>
		/// Maps server result strings to popups. The two energy strings share one popup, "not
		/// enough inventory" also plays the bag-full sound, and "dungeon is not opened" shows its
		/// raw text without a table lookup. Any unlisted string goes to the generic send-request
		/// error together with the raw result.
		/// </summary>
		public void ProcessServerError(string result)
		{
			switch (result)
			{
			case "not enough energy":
			case "SERR_START_BATTLE_NOT_ENOUGH_ENERGY":
				Popup.UI_Popup.Spawn_NotEnoughEnergy();
				break;
			case "not enough rp":
				Popup.UI_Popup.Spawn_CommonAlert(TelteLor.UI.MultiLangTable.GetString("POPUP_BATTLE_NOT_ENOUGH_RP"));
				break;
			case "not enough inventory":
				PlayBagFullSound();
				Popup.UI_Popup.Spawn_CommonAlert(TelteLor.UI.MultiLangTable.GetString("SERR_START_BATTLE_NOT_ENOUGH_INVENTORY"));
				break;
			case "not enough user storage":
				Popup.UI_Popup.Spawn_CommonAlert(TelteLor.UI.MultiLangTable.GetString("POPUP_BATTLE_STORAGE_FULL"));
				break;
			case "too early to join friend":
				Popup.UI_Popup.Spawn_CommonAlert(TelteLor.UI.MultiLangTable.GetString("POPUP_BATTLE_TOO_EARLY_JOIN_FRIEND"));
				break;
			case "not enough hero":
				Popup.UI_Popup.Spawn_CommonAlert(TelteLor.UI.MultiLangTable.GetString("POPUP_BATTLE_NOT_ENOUGH_HERO"));
				break;
			case "join count exceeded":
				Popup.UI_Popup.Spawn_CommonAlert(TelteLor.UI.MultiLangTable.GetString("POPUP_RAID_JOIN_COUNT_EXCEEDED"));
				break;
			case "already finished":
				Popup.UI_Popup.Spawn_CommonAlert(TelteLor.UI.MultiLangTable.GetString("POPUP_RAID_ALREADY_FINISHED"));
				break;
			case "time over and finished":
				Popup.UI_Popup.Spawn_CommonAlert(TelteLor.UI.MultiLangTable.GetString("POPUP_RAID_TIME_OVER_AND_FINISHED"));
				break;
			case "time over and failed":
				Popup.UI_Popup.Spawn_CommonAlert(TelteLor.UI.MultiLangTable.GetString("POPUP_RAID_TIME_OVER_AND_FAILD"));
				break;
			case "dungeon is not opened":
				Popup.UI_Popup.Spawn_CommonAlert("dungeon is not opened");
				break;
			case "not enough guardian slot":
				Popup.UI_Popup.Spawn_CommonAlert(TelteLor.UI.MultiLangTable.GetString("SERR_START_BATTLE_NOT_ENOUGH_GUARDIAN_SLOT"));
				break;
			default:
				Popup.UI_Popup.Spawn_CommonSendReqError(result);
				break;
			}
		}

		/// <summary>
		/// The handle is stored before StartCoroutine, because Unity runs the coroutine up to its
		/// first yield at once, and any early SetProgressText call must already see the handle.
		/// </summary>
		public Coroutine	TryToLogin(SetProgressHandle handle, bool update_server_ip)
		{
			login_progress_handle = handle;
			return base.StartCoroutine(_TryToLogin(update_server_ip));
		}

		/// <summary>
		/// With no handle set, progress text is dropped silently.
		/// </summary>
		private void SetProgressText(string txt)
		{
			if(login_progress_handle != null)
				login_progress_handle(txt);
		}

		public string GetLoginResult()
		{
			return login_result;
		}

		public string GetLoginResultParam()
		{
			return login_result_param;
		}
		
		/// <summary>
		/// Proceeds only when the URL dictionary exists and holds both the action and the sender
		/// keys. In the real launching zone the action must be "invite"; elsewhere any action is
		/// accepted. The server result is only logged, and nothing is returned to the caller.
		/// </summary>
		public IEnumerator Check_n_Send_AcceptFriendInvitationEventReq()
		{
			if(AppControl.instance.kakao_execute_url_dic == null)
			{
				Debug.Log("skip AcceptFriendInvitationEventReq : execute_url_dic is null");
				yield break;
			}
			
			if(AppControl.instance.kakao_execute_url_dic.ContainsKey("kakao_action") == false)
			{
				Debug.Log("skip AcceptFriendInvitationEventReq : kakao_action key isn't exist");
				yield break;
			}
			
			if(AppControl.instance.kakao_execute_url_dic.ContainsKey("kakao_sender_id") == false)
			{
				Debug.Log("skip AcceptFriendInvitationEventReq : kakao_sender_id key isn't exist");
				yield break;
			}

			string action = AppControl.instance.kakao_execute_url_dic["kakao_action"];
			string sender_id = AppControl.instance.kakao_execute_url_dic["kakao_sender_id"];
			Debug.Log("Check_n_Send_AcceptFriendInvitationEventReq : action:" + action + " sender_id:" + sender_id);
			
			if(HSPConfiguration.GetInstance().IsRealLaunchingZone() == true)
			{
				if(action != "invite")
				{
					Debug.Log("skip AcceptFriendInvitationEventReq : kakao_action isn't invite :" + action);
					yield break;
				}
			}

			JsonDic result = new JsonDic();
			// The account type comes from the account_type_hsp field, not from the dictionary.
			yield return instance.AcceptFriendInvitationEventReq(sender_id, account_type_hsp, result);
			if(result.ContainsKey("result") == true)
			{
				Debug.Log("AcceptFriendInvitationEventReq : " + result.GetString("result"));
			}
			else
			{
				Debug.Log("AcceptFriendInvitationEventReq : result is null");
			}
		}

		/// <summary>
		/// Dispose only drops references; success keeps its value. Because the class implements
		/// IDisposable, it can be used in a using block.
		/// </summary>
		public class WebCallTextResult : System.IDisposable
		{
			public JsonDic result_dic;
			public string data;
			public string raw_data;
			public bool success;

			#region IDisposable implementation
			public void Dispose ()
			{
				result_dic = null;
				data = null;
				raw_data = null;
			}
			#endregion
		}

		/// <summary>
		/// It has a Dispose method but does not implement IDisposable, so Dispose must be called
		/// directly rather than through a using statement.
		/// </summary>
		public class DecodeContext
		{
			public byte[] source;
			public string[] response;

			public string raw_data;

			public void Dispose()
			{
				source = null;
				response = null;
				raw_data = null;
			}
		}

		/// <summary>
		/// The caller can yield on the returned Coroutine and then read the "result" key from the
		/// same dictionary it passed in.
		/// </summary>
		public Coroutine LoadCharacterData(JsonDic result, SetProgressHandle progress_text)
		{
			return base.StartCoroutine(_LoadCharacterData(result, progress_text));
		}

		private IEnumerator _LoadCharacterData(JsonDic result, SetProgressHandle progress_txt)
		{
			// Waits until the end of the current frame before reporting progress or sending any
			// request.
			yield return new WaitForEndOfFrame();
			
			if(progress_txt != null)
				progress_txt("Loading CharacterData...");
			
			// Eight requests run in sequence, and each clears and reuses the same dictionary. Load
			// steps accept "ok" or "created", while charge steps accept "ok" or "not yet". At the
			// first other value the coroutine stops and leaves that failing result in the
			// dictionary for the caller.
			result.Clear();
			yield return instance.LoadPcInventoryReq(result);
			if (result.GetString("result") != "ok" && result.GetString("result") != "created")
			{
				yield break;
			}
			
			result.Clear();
			yield return instance.LoadPcEquipSlotReq(result);
			if (result.GetString("result") != "ok" && result.GetString("result") != "created")
			{
				yield break;
			}
			
			result.Clear();
			yield return instance.LoadPcSkillActiveReq(result);
			if (result.GetString("result") != "ok" && result.GetString("result") != "created")
			{
				yield break;
			}
			
			result.Clear();
			yield return instance.LoadPcSkillSelectedReq(result);
			if (result.GetString("result") != "ok" && result.GetString("result") != "created")
			{
				yield break;
			}
			
			result.Clear();
			yield return instance.LoadPcPrivateShopReq(result);
			if (result.GetString("result") != "ok" && result.GetString("result") != "created")
			{
				yield break;
			}
			
			result.Clear();
			yield return instance.LoadPcPrivateShopBuybackReq(result);
			if (result.GetString("result") != "ok" && result.GetString("result") != "created")
			{
				yield break;
			}
			
			result.Clear();
			// For example, "not yet" from ChargeEnergyReq lets loading continue to ChargeRpReq,
			// while any other non-"ok" value stops here.
			yield return instance.ChargeEnergyReq(result);
			if (result.GetString("result") != "ok" && result.GetString("result") != "not yet")
			{
				yield break;
			}

			result.Clear();
			yield return instance.ChargeRpReq(result);
			if (result.GetString("result") != "ok" && result.GetString("result") != "not yet")
			{
				yield break;
			}
			
			// Success always ends as a plain "ok", even when earlier steps answered "created" or
			// "not yet".
			result.Clear();
			result.Add("result", "ok");
		}
	}
}
