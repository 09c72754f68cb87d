/*
 * Sends field event battle and friend requests to the server as Unity coroutines, and applies
 * successful replies to the local user, character and friend caches. Each public method starts a
 * matching private iterator and returns its Coroutine, so a caller can yield on it and then read
 * the caller-owned result dictionary. Each iterator fills a request JsonDic, yields on SendReq,
 * and reads the reply from dic_result once it resumes. Local state changes only when the reply's
 * "result" is "ok". The whole reply is then copied into result, except where an iterator stops
 * early because there is no current character. The friend invitation loaders switch to the v1
 * endpoints when the "friend_invitation_event" patch is applied.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TelteLor.MiniJSON;

namespace GarriNex.SandBox
{
    public partial class GarriNexSandBox : MonoBehaviour
    {
        //-----------------------------------------------------
        //fieldbattle 
        public Coroutine StartEventBattleReq(FieldBattleMode battle_mode, int map_ref_id, int team_type, string team_member_account_id, string team_member_account_type, int team_member_uid, JsonDic result)
        {
            // The caller's result dictionary is written only at the end of the iterator, so it
            // should be read after yielding on the returned Coroutine, not right after this call
            // returns.
            return StartCoroutine(_StartEventBattleReq(battle_mode, map_ref_id, team_type, team_member_account_id, team_member_account_type, team_member_uid, result));
        }

        public Coroutine EventBattleFinishedReq(JsonDic result)
        {
            return StartCoroutine(_EventBattleFinishedReq(result));
        }

        public Coroutine EventBattleAbandonedReq(JsonDic result)
        {
            return StartCoroutine(_EventBattleAbandonedReq(result));
        }
        /// <summary>
        /// Starts an event battle for the current character with one chosen team member. On "ok" it
        /// refreshes energy and RP with their charge timestamps, the friendship point, the field
        /// battle context and achievements from the reply. On "not enough energy" it only logs. Any
        /// other result changes no local state, but the reply still reaches the caller.
        /// </summary>
        private IEnumerator _StartEventBattleReq(FieldBattleMode battle_mode, int _map_ref_id, int _team_type, string _team_member_account_id, string _team_member_account_type, int _team_member_uid, JsonDic result)
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            PlayerCharacter _pc = _user.GetCurCharacter();
            // With no current character nothing is sent and result.CopyFrom is never reached. The
            // caller's result keeps whatever it held before, so callers must not assume a "result"
            // key is present.
            if (_pc == null)
            {
                Debug.Log("start_event_battle_req : cur character is null");
                yield break;
            }

            dic.Add("pc_uid", _pc.PcUid);
            dic.Add("map_ref_id", _map_ref_id);
            dic.Add("team_type", _team_type);
            dic.Add("team_member_account_id", _team_member_account_id);
            dic.Add("team_member_account_type", _team_member_account_type);
            dic.Add("team_member_uid", _team_member_uid);
            // The reply is read from dic_result once this yield resumes, so every read below
            // depends on SendReq having filled that dictionary.
            yield return SendReq("start_event_battle_req", dic, dic_result);

            if ("ok" == dic_result.GetString("result"))
            {
                List<object> field_battle_info = dic_result.GetArray("_user_field_battle_info");

                List<object> field_monster_info = dic_result.GetArray("_field_monster_info");
                JsonDic energy_info = dic_result.GetDic("energy_info");
                JsonDic rp_info = dic_result.GetDic("rp_info");
                JsonDic team_info = dic_result.GetDic("team_info");
                // The friendship point comes from the reply as an absolute value that replaces the
                // local one, not a delta. It is written through instance.GetGameUserInfo(), while
                // the rest of this method goes through _user.
                instance.GetGameUserInfo().FriendshipPoint = dic_result.GetInt("friendship_point");


                _pc.Energy = energy_info.GetInt("energy");
                // DateTime.Parse throws on a null or malformed timestamp. An exception inside this
                // iterator ends the coroutine before the rest of the block and the final CopyFrom
                // run, so the caller would receive no reply at all.
                _pc.LastEnergyChargedTime = DateTime.Parse(energy_info.GetString("last_energy_charged_time"));
                _pc.Rp = rp_info.GetInt("rp");
                _pc.LastRpChargedTime = DateTime.Parse(rp_info.GetString("last_rp_charged_time"));
                
                // The battle info, monster info and team info arrays go to the user object first.
                // battle_mode is stored on the field battle context only after that call, so the
                // caller's mode is the value left on the context when this block finishes.
                _user.OnStartFieldBattleReq(field_battle_info, field_monster_info, team_info);
                _user.GetFieldBattleContext().battle_mode = battle_mode;

                _user.OnUpdateUserAchievement(dic_result.GetArray("_user_achievement"));
            }
            else if (("not enough energy") == dic_result.GetString("result"))
            {
                Debug.Log("cannot enter dungeon, not enough energy");
            }
            // The full reply, including a non-"ok" result, is handed back on this path so callers
            // can branch on it themselves.
            result.CopyFrom(dic_result);
        }

        /// <summary>
        /// Reports that the current event battle finished. On "ok" it takes the new gold,
        /// experience, level, HP, energy and passive skill points from the reply. It then hands the
        /// before and after values, the rewards and the guardian data to the user object so it can
        /// present the result.
        /// </summary>
        private IEnumerator _EventBattleFinishedReq(JsonDic result)
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            PlayerCharacter _pc = _user.GetCurCharacter();
            if (_pc == null)
            {
                Debug.Log("event_battle_finished_req : cur character is null");
                yield break;
            }

            dic.Add("pc_uid", _pc.PcUid);
            yield return SendReq("event_battle_finished_req", dic, dic_result);
            if ("ok" == dic_result.GetString("result"))
            {
                List<object> user_field_battle_cleared = dic_result.GetArray("_user_field_battle_cleared");
                List<object> dropped_item_list = dic_result.GetArray("dropped_item_list");
                List<object> guardian_slot = dic_result.GetArray("_user_guardian_slot");
                List<object> guardians = dic_result.GetArray("_guardians");

                {
                    // Values are snapshotted before they are overwritten so the callback can
                    // receive differences. For example, with gold 1000 before and user_gold 1250
                    // in the reply, the gold delta passed on is 250.
                    long gold_old = _user.Gold;
                    long exp_old = _pc.Exp;
                    short level_old = _pc.Level;
                    // The level data fields are read here, before Level is replaced below. The
                    // same fields are read again in the callback arguments after the update, so
                    // each pair carries the reading from before the new level was set and the
                    // reading from after.
                    int cost_old = _pc.GetLevelData().guardian_cost;
                    int attack_old = _pc.GetLevelData().max_attack;
                    int hp_old = _pc.GetLevelData().hp;
                    int energy_old = _pc.GetLevelData().max_energy;
                    // Cash and friendship point are snapshotted the same way. Their deltas are
                    // taken against _user's values at the moment of the callback.
                    long cash_old = _user.Cash;
                    int friendship_old = _user.FriendshipPoint;

                    _user.Gold = dic_result.GetLong("user_gold");
                    _pc.Exp = dic_result.GetLong("pc_exp");
                    // The server level arrives as an int and is narrowed to short. Values outside
                    // the short range do not keep their numeric value.
                    _pc.Level = (short)dic_result.GetInt("pc_level");
                    // Current HP and energy are set directly from the reply. The max values passed
                    // to the callback come from level data instead.
                    _pc.Hp = dic_result.GetInt("pc_hp");
                    _pc.Energy = dic_result.GetInt("pc_energy");
                    _pc.PassiveSkillPoint = dic_result.GetInt("pc_passive_skill_point");

                    List<object> user_event_shop_data = dic_result.GetArray("_user_event_shop");
                    // Event shop data is optional in this reply. The shop is reparsed only when
                    // the array is present, so an absent key leaves the previous shop state in
                    // place.
                    if (user_event_shop_data != null)
                    {
                        _user.GetUserEventShop().Parse(user_event_shop_data);
                    }

                    // user time service info
                    UserTimeServiceData user_exp_time_service = _user.GetUserTimeService().GetTimeService_Exp();
                    // Exp and gold time services may not exist for the user. A ratio from the
                    // reply is stored only on an entry that already exists, and no entry is
                    // created here.
                    if (user_exp_time_service != null)
                    {
                        user_exp_time_service.ratio = dic_result.GetDouble("exp_ratio");
                    }
                    UserTimeServiceData user_gold_time_service = _user.GetUserTimeService().GetTimeService_Gold();
                    if (user_gold_time_service != null)
                    {
                        user_gold_time_service.ratio = dic_result.GetDouble("gold_ratio");
                    }

                    // Arguments are ordered as old/new pairs (exp, level, guardian cost, max
                    // attack, HP, max energy), plus deltas for gold, cash and friendship. The
                    // third argument is passed as null. Keep this order in step with the callee's
                    // parameter list.
                    _user.OnFieldBattleFinishedReq(user_field_battle_cleared, dropped_item_list,
                        null, _user.Gold - gold_old,
                        exp_old, _pc.Exp,
                        level_old, _pc.Level,
                        cost_old, _pc.GetLevelData().guardian_cost,
                        attack_old, _pc.GetLevelData().max_attack,
                        hp_old, _pc.GetLevelData().hp,
                        energy_old, _pc.GetLevelData().max_energy,
                        _user.Cash - cash_old,
                        _user.FriendshipPoint - friendship_old,
                        guardian_slot,
                        guardians
                    );
                }

                // The character gets the same dropped item list after the user-level callback has
                // run. Both calls see the same list object.
                _pc.OnFieldBattleFinishedReq(dropped_item_list);
                
                // Achievements are updated last, after rewards and character stats have been
                // applied.
                _user.OnUpdateUserAchievement(dic_result.GetArray("_user_achievement"));
            }
            result.CopyFrom(dic_result);
        }

        /// <summary>
        /// Abandoning sends an empty request and needs no current character. Unlike the start and
        /// finish requests, it always reaches CopyFrom.
        /// </summary>
        private IEnumerator _EventBattleAbandonedReq(JsonDic result)
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            yield return SendReq("event_battle_abandoned_req", dic, dic_result);

            if ("ok" == dic_result.GetString("result"))
            {
                _user.OnFieldBattleAbandonedReq();
            }
            result.CopyFrom(dic_result);
        }
        //-----------------------------------------------------

        // friend invitation req
        public Coroutine LoadFriendInvitationReq(JsonDic result)
        {
            // The patch flag chooses which server endpoint family is used. The v1 iterator also
            // reads invitation_count from the reply. The older one passes 0 as the count to the
            // same user callback.
            if (VersionConfig.IsPatchApplied("friend_invitation_event") == true)
                return StartCoroutine(_LoadFriendInvitationV1Req(result));

            return StartCoroutine(_LoadFriendInvitationReq(result));
        }

        public Coroutine InviteFriendReq(string friend_account_id, string friend_account_type, JsonDic result)
        {
            // Uses the same patch switch as the load request, so loading and inviting stay on one
            // endpoint version.
            if (VersionConfig.IsPatchApplied("friend_invitation_event") == true)
                return StartCoroutine(_InviteFriendV1Req(friend_account_id, friend_account_type, result));

            return StartCoroutine(_InviteFriendReq(friend_account_id, friend_account_type, result));
        }

        public Coroutine IsAvailableToInviteFriendReq(string friend_account_id, string friend_account_type, JsonDic result)
        {
            // Only a check: its iterator changes no local state, and the caller must read the
            // verdict from result.
            return StartCoroutine(_IsAvailableToInviteFriendReq(friend_account_id, friend_account_type, result));
        }

        private IEnumerator _LoadFriendInvitationReq(JsonDic result)
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            yield return SendReq("load_friend_invitation_req", dic, dic_result);
            if ("ok" == dic_result.GetString("result"))
            {
                List<object> invitation_array = dic_result.GetArray("_user_friend_invitation");
                // The older endpoint returns no count, so 0 is passed to fill the count parameter.
                _user.OnLoadUserFriendInvitationReq(invitation_array, 0);
            }
            result.CopyFrom(dic_result);
        }

        private IEnumerator _LoadFriendInvitationV1Req(JsonDic result)
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            yield return SendReq("load_friend_invitation_v1_req", dic, dic_result);
            if ("ok" == dic_result.GetString("result"))
            {
                List<object> invitation_array = dic_result.GetArray("_user_friend_invitation");
                // The v1 reply includes a separate invitation_count, passed alongside the
                // invitation array.
                int invitation_count = dic_result.GetInt("invitation_count");
                _user.OnLoadUserFriendInvitationReq(invitation_array, invitation_count);
            }
            result.CopyFrom(dic_result);
        }

        /// <summary>
        /// A successful invite reply carries the refreshed invitation list. That list is applied
        /// through the same callback as a load, so no separate reload is needed after inviting.
        /// </summary>
        private IEnumerator _InviteFriendReq(string friend_account_id, string friend_account_type, JsonDic result)
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            dic.Add("friend_account_id", friend_account_id);
            dic.Add("friend_account_type", friend_account_type);

            yield return SendReq("invite_friend_req", dic, dic_result);
            if ("ok" == dic_result.GetString("result"))
            {
                List<object> invitation_array = dic_result.GetArray("_user_friend_invitation");
                _user.OnLoadUserFriendInvitationReq(invitation_array, 0);
            }
            result.CopyFrom(dic_result);
        }

        private IEnumerator _InviteFriendV1Req(string friend_account_id, string friend_account_type, JsonDic result)
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            dic.Add("friend_account_id", friend_account_id);
            dic.Add("friend_account_type", friend_account_type);

            yield return SendReq("invite_friend_v1_req", dic, dic_result);
            if ("ok" == dic_result.GetString("result"))
            {
                List<object> invitation_array = dic_result.GetArray("_user_friend_invitation");
                int invitation_count = dic_result.GetInt("invitation_count");
                _user.OnLoadUserFriendInvitationReq(invitation_array, invitation_count);
            }
            result.CopyFrom(dic_result);
        }

        private IEnumerator _IsAvailableToInviteFriendReq(string friend_account_id, string friend_account_type, JsonDic result)
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            dic.Add("friend_account_id", friend_account_id);
            dic.Add("friend_account_type", friend_account_type);

            // No fields of the reply are read here. Whether the friend can be invited is left
            // entirely to the caller's copy.
            yield return SendReq("is_available_to_invite_friend_req", dic, dic_result);
            result.CopyFrom(dic_result);
        }

        // friend v2 req
        public Coroutine LoadIngameFriendBaseInfoReq(JsonDic result)
        {
            return StartCoroutine(_LoadIngameFriendBaseInfoReq(result));
        }
        public Coroutine LoadIngameFriendInvitationCountReq(JsonDic result)
        {
            return StartCoroutine(_LoadIngameFriendInvitationCountReq(result));
        }
        public Coroutine LoadIngameFriendListOnceReq(JsonDic result)
        {
            return StartCoroutine(_LoadIngameFriendListOnceReq(result));
        }
        public Coroutine LoadIngameFriendOnceReq(string friend_account_id, string friend_account_type, JsonDic result)
        {
            return StartCoroutine(_LoadIngameFriendOnceReq(friend_account_id, friend_account_type, result));
        }

        /// <summary>
        /// Like the wrappers around it, this one only starts its matching private iterator and
        /// returns the Coroutine for the caller to yield on.
        /// </summary>
        public Coroutine LoadIngameFriendListReq(JsonDic result)
        {
            return StartCoroutine(_LoadIngameFriendListReq(result));
        }
        public Coroutine GetIngameRecommendFriendListOnceReq(JsonDic result)
        {
            return StartCoroutine(_GetIngameRecommendFriendListOnceReq(result));
        }
        public Coroutine GetIngameRecommendFriendListReq(JsonDic result)
        {
            return StartCoroutine(_GetIngameRecommendFriendListReq(result));
        }

        public Coroutine LoadIngameFriendInvitationListReq(JsonDic result)
        {
            return StartCoroutine(_LoadIngameFriendInvitationListReq(result));
        }
        public Coroutine LoadIngameFriendInvitationListOnceReq(JsonDic result)
        {
            return StartCoroutine(_LoadIngameFriendInvitationListOnceReq(result));
        }
        public Coroutine InviteIngameFriendReq(string friend_account_id, string friend_account_type, JsonDic result)
        {
            return StartCoroutine(_InviteIngameFriendReq(friend_account_id, friend_account_type, result));
        }
        public Coroutine AcceptIngameFriendInvitationReq(string friend_account_id, string friend_account_type, JsonDic result)
        {
            return StartCoroutine(_AcceptIngameFriendInvitationReq(friend_account_id, friend_account_type, result));
        }
        public Coroutine RejectIngameFriendInvitationReq(string account_id, string account_type, JsonDic result)
        {
            return StartCoroutine(_RejectIngameFriendInvitationReq(account_id, account_type, result));
        }

        public Coroutine DeleteIngameFriendReq(string account_id, string account_type, JsonDic result)
        {
            return StartCoroutine(_DeleteIngameFriendReq(account_id, account_type, result));
        }

        public Coroutine SendEnergyToIngameFriend(string account_id, string account_type, JsonDic result)
        {
            return StartCoroutine(_SendEnergyToIngameFriend(account_id, account_type, result));
        }

        public Coroutine ResetFriendCoolTimeReq(string account_id, string account_type, JsonDic result)
        {
            return StartCoroutine(_ResetFriendCoolTimeReq(account_id, account_type, result));
        }

        public Coroutine ExtendSlotOfUserIngameFriendReq(JsonDic result)
        {
            return StartCoroutine(_ExtendSlotOfUserIngameFriendReq(result));
        }

        public Coroutine GetLastStageInfoOfIngameFriendReq(string account_id, string account_type, JsonDic result)
        {
            return StartCoroutine(_GetLastStageInfoOfIngameFriendReq(account_id, account_type, result));
        }

        public Coroutine AcceptFriendInvitationEventReq(string friend_account_id, string friend_account_type, JsonDic result)
        {
            return StartCoroutine(_AcceptFriendInvitationEventReq(friend_account_id, friend_account_type, result));
        }

        public Coroutine LoadDormancyFriendInvitationListReq(JsonDic result)
        {
            return StartCoroutine(_LoadDormancyFriendInvitationListReq(result));
        }

        public Coroutine InviteDormancyFriendReq(string friend_account_id, string friend_account_type, JsonDic result)
        {
            return StartCoroutine(_InviteDormancyFriendReq(friend_account_id, friend_account_type, result));
        }

        public Coroutine GetDormancyFriendInvitationEventSendRewardReq(string friend_account_id, string friend_account_type, JsonDic result)
        {
            return StartCoroutine(_GetDormancyFriendInvitationEventSendRewardReq(friend_account_id, friend_account_type, result));
        }

        public Coroutine AcceptDormancyFriendInvitationEventReq(JsonDic result)
        {
            return StartCoroutine(_AcceptDormancyFriendInvitationEventReq(result));
        }

        public Coroutine LoadExistingFriendInfoReq(List<string> list_account, JsonDic result)
        {
            return StartCoroutine(_LoadExistingFriendInfoReq(list_account, result));
        }
        /// <summary>
        /// Fetches the friend capacity. On "ok" only MaxFriendCount is replaced.
        /// </summary>
        private IEnumerator _LoadIngameFriendBaseInfoReq(JsonDic result)
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            yield return SendReq("load_ingame_friend_base_info_req", dic, dic_result);

            if ("ok" == dic_result.GetString("result"))
            {
                GarriNexSandBox.instance.GetGameUserInfo().Friend.MaxFriendCount = dic_result.GetInt("max_friend_count");
            }
            result.CopyFrom(dic_result);
        }

        private IEnumerator _LoadIngameFriendInvitationCountReq(JsonDic result)
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            yield return SendReq("load_ingame_friend_invitation_count_req", dic, dic_result);

            if ("ok" == dic_result.GetString("result"))
            {
                // This count is taken from the server as-is. The invitation list loaders below
                // overwrite it with the length of the list they receive.
                GarriNexSandBox.instance.GetGameUserInfo().Friend.NewInvitationCount = dic_result.GetInt("invitation_count");
            }
            result.CopyFrom(dic_result);
        }

        /// <summary>
        /// The "once" variant receives full friend records rather than bare account ids. For each
        /// record it fills the shared _friends_info cache with characters, leader guardian and
        /// extra info, then registers the account in IngameFriendList.
        /// </summary>
        private IEnumerator _LoadIngameFriendListOnceReq(JsonDic result)
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            yield return SendReq("load_ingame_friend_list_once_req", dic, dic_result);

            if ("ok" == dic_result.GetString("result"))
            {
                List<object> friend_list = dic_result.GetArray("friend_list");

                if (friend_list == null)
                {
                    Debug.LogError("friend_list is null!!");
                }

                // The list is cleared before refilling so that, after a success, it holds exactly
                // the accounts in this reply.
                GarriNexSandBox.instance.GetGameUserInfo().Friend.IngameFriendList.Clear();

                foreach (JsonDic friend_info in friend_list)
                {
                    JsonDic account_info = friend_info.GetDic("account_info");
                    JsonDic additional_info = friend_info.GetDic("additional_info");
                    List<object> player_character = friend_info.GetArray("_pc");
                    List<object> guardian = friend_info.GetArray("_guardians");

                    string account_id = account_info.GetString("account_id");
                    string account_type = account_info.GetString("account_type");
                    int user_uid = account_info.GetInt("user_uid");

                    // Each friend is keyed by account id plus account type. The user uid is needed
                    // only to parse the leader guardian.
                    _friends_info.ParsePlayerCharacters(player_character, account_id, account_type);
                    _friends_info.ParseLeaderGuardian(account_id, account_type, user_uid, guardian);
                    _friends_info.ParseAdditionalInfo(account_id, account_type, additional_info);

                    GarriNexSandBox.instance.GetGameUserInfo().Friend.IngameFriendList.Add(account_id, account_type);
                }

                // Friend count analytics are sent only for the global build, after the loop, so
                // the reported number is the size of the rebuilt list.
                if (AppControl.instance.IsGlobalVersion())
                {
                    Toast.Analytics.GameAnalytics.traceFriendCount(GarriNexSandBox.instance.GetGameUserInfo().Friend.IngameFriendList.data.Count);
                }
            }

            result.CopyFrom(dic_result);
        }

        /// <summary>
        /// Loads one friend's full record by account. Unlike the list loader it does not clear
        /// IngameFriendList, so the reply's entries are added on top of the existing contents.
        /// </summary>
        private IEnumerator _LoadIngameFriendOnceReq(string friend_account_id, string friend_account_type, JsonDic result)
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            dic.Add("friend_account_id", friend_account_id);
            dic.Add("friend_account_type", friend_account_type);

            yield return SendReq("load_ingame_friend_once_req", dic, dic_result);

            if ("ok" == dic_result.GetString("result"))
            {
                List<object> friend_list = dic_result.GetArray("friend_list");

                if (friend_list == null)
                {
                    Debug.LogError("friend_list is null!!");
                }

                foreach (JsonDic friend_info in friend_list)
                {
                    JsonDic account_info = friend_info.GetDic("account_info");
                    JsonDic additional_info = friend_info.GetDic("additional_info");
                    List<object> player_character = friend_info.GetArray("_pc");
                    List<object> guardian = friend_info.GetArray("_guardians");

                    string account_id = account_info.GetString("account_id");
                    string account_type = account_info.GetString("account_type");
                    int user_uid = account_info.GetInt("user_uid");

                    _friends_info.ParsePlayerCharacters(player_character, account_id, account_type);
                    _friends_info.ParseLeaderGuardian(account_id, account_type, user_uid, guardian);
                    _friends_info.ParseAdditionalInfo(account_id, account_type, additional_info);

                    GarriNexSandBox.instance.GetGameUserInfo().Friend.IngameFriendList.Add(account_id, account_type);
                }
            }

            result.CopyFrom(dic_result);
        }

        /// <summary>
        /// The non-"once" variant receives only account_list. It rebuilds IngameFriendList from
        /// that list through Parse, without touching the _friends_info detail cache.
        /// </summary>
        private IEnumerator _LoadIngameFriendListReq(JsonDic result)
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            yield return SendReq("load_ingame_friend_list_req", dic, dic_result);

            if ("ok" == dic_result.GetString("result"))
            {
                GarriNexSandBox.instance.GetGameUserInfo().Friend.IngameFriendList.Clear();
                GarriNexSandBox.instance.GetGameUserInfo().Friend.IngameFriendList.Parse(dic_result.GetArray("account_list"));
            }
            result.CopyFrom(dic_result);
        }

        private IEnumerator _GetIngameRecommendFriendListOnceReq(JsonDic result)
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            // The current character's level is sent for the server to use, so a current character
            // must exist before this request starts, because Level is read from it directly.
            dic.Add("level", GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter().Level);

            yield return SendReq("get_recommend_friend_list_once_req", dic, dic_result);

            if ("ok" == dic_result.GetString("result"))
            {
                List<object> friend_list = dic_result.GetArray("friend_list");

                if (friend_list == null)
                {
                    Debug.LogError("friend_list is null!!");
                }

                // The recommended list is cleared before refilling, so after a success it reflects
                // only this reply. Details go into the same _friends_info cache as real friends.
                GarriNexSandBox.instance.GetGameUserInfo().Friend.RecommendFriendList.Clear();

                foreach (JsonDic friend_info in friend_list)
                {
                    JsonDic account_info = friend_info.GetDic("account_info");
                    JsonDic additional_info = friend_info.GetDic("additional_info");
                    List<object> player_character = friend_info.GetArray("_pc");
                    List<object> guardian = friend_info.GetArray("_guardians");

                    string account_id = account_info.GetString("account_id");
                    string account_type = account_info.GetString("account_type");
                    int user_uid = account_info.GetInt("user_uid");

                    _friends_info.ParsePlayerCharacters(player_character, account_id, account_type);
                    _friends_info.ParseLeaderGuardian(account_id, account_type, user_uid, guardian);
                    _friends_info.ParseAdditionalInfo(account_id, account_type, additional_info);

                    GarriNexSandBox.instance.GetGameUserInfo().Friend.RecommendFriendList.Add(account_id, account_type);
                }
            }

            result.CopyFrom(dic_result);
        }
        private IEnumerator _GetIngameRecommendFriendListReq(JsonDic result)
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            // Same level parameter as the "once" variant, but this reply only rebuilds
            // RecommendFriendList from account_list.
            dic.Add("level", GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter().Level);
            yield return SendReq("get_recommend_friend_list_req", dic, dic_result);

            if ("ok" == dic_result.GetString("result"))
            {
                GarriNexSandBox.instance.GetGameUserInfo().Friend.RecommendFriendList.Clear();
                GarriNexSandBox.instance.GetGameUserInfo().Friend.RecommendFriendList.Parse(dic_result.GetArray("account_list"));
            }
            result.CopyFrom(dic_result);
        }

        /// <summary>
        /// Loads the accounts that invited this user, with full details. It resets
        /// InviterFriendList and sets NewInvitationCount to the number of records received.
        /// </summary>
        private IEnumerator _LoadIngameFriendInvitationListOnceReq(JsonDic result)
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            yield return SendReq("load_ingame_friend_invitation_list_once_req", dic, dic_result);

            if ("ok" == dic_result.GetString("result"))
            {
                List<object> friend_list = dic_result.GetArray("friend_list");

                if (friend_list == null)
                {
                    Debug.LogError("friend_list is null!!");
                }

                GarriNexSandBox.instance.GetGameUserInfo().Friend.InviterFriendList.Clear();
                // The count is taken from the length of the received list, before the loop. For
                // example, four invitation records give NewInvitationCount 4.
                GarriNexSandBox.instance.GetGameUserInfo().Friend.NewInvitationCount = friend_list.Count;

                foreach (JsonDic friend_info in friend_list)
                {
                    JsonDic account_info = friend_info.GetDic("account_info");
                    JsonDic additional_info = friend_info.GetDic("additional_info");
                    List<object> player_character = friend_info.GetArray("_pc");
                    List<object> guardian = friend_info.GetArray("_guardians");

                    string account_id = account_info.GetString("account_id");
                    string account_type = account_info.GetString("account_type");
                    int user_uid = account_info.GetInt("user_uid");

                    _friends_info.ParsePlayerCharacters(player_character, account_id, account_type);
                    _friends_info.ParseLeaderGuardian(account_id, account_type, user_uid, guardian);
                    _friends_info.ParseAdditionalInfo(account_id, account_type, additional_info);

                    GarriNexSandBox.instance.GetGameUserInfo().Friend.InviterFriendList.Add(account_id, account_type);
                }
            }
            result.CopyFrom(dic_result);
        }

        private IEnumerator _LoadIngameFriendInvitationListReq(JsonDic result)
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            yield return SendReq("load_ingame_friend_invitation_list_req", dic, dic_result);

            // On "ok" the inviter list is rebuilt from bare account ids. The new invitation count
            // is the number of entries in account_list, for example 3 ids give a count of 3.
            if ("ok" == dic_result.GetString("result"))
            {
                GarriNexSandBox.instance.GetGameUserInfo().Friend.InviterFriendList.Clear();
                GarriNexSandBox.instance.GetGameUserInfo().Friend.InviterFriendList.Parse(dic_result.GetArray("account_list"));
                GarriNexSandBox.instance.GetGameUserInfo().Friend.NewInvitationCount = (dic_result.GetArray("account_list")).Count;
            }
            result.CopyFrom(dic_result);
        }

        /// <summary>
        /// Sends an in-game friend invitation. On "ok" the target is added to InvitedFriendList
        /// using the ids the caller passed in, not values from the reply.
        /// </summary>
        private IEnumerator _InviteIngameFriendReq(string friend_account_id, string friend_account_type, JsonDic result)
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            dic.Add("friend_account_id", friend_account_id);
            dic.Add("friend_account_type", friend_account_type);

            yield return SendReq("invite_ingame_friend_req", dic, dic_result);

            if ("ok" == dic_result.GetString("result"))
            {
                // Only the invited list changes locally. The friend list itself is not touched
                // until the other side accepts and a friend list load runs.
                GarriNexSandBox.instance.GetGameUserInfo().Friend.InvitedFriendList.Add(friend_account_id, friend_account_type);
            }

            result.CopyFrom(dic_result);
        }
    }
}
