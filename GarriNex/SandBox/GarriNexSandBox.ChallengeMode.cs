/*
 * Client-side request coroutines for friend information, stage entrance limits and the old and new
 * challenge modes. Each private coroutine builds a request JsonDic, yields on SendReq, reads
 * dic_result afterwards and, when the result string is "ok", pushes parts of the reply into _user,
 * _friends_info, ChallengeRanking, ChallengeModeReward or the game user info. It then copies the
 * whole reply into the caller's result dictionary. Public wrappers start these coroutines with
 * StartCoroutine and return the Coroutine, so a caller yields on it and then reads result. Battle
 * flows use step1/step2 pairs, and the "challenge_mode_battle_record" patch gates both seed
 * handling and battle-record uploads.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using GarriNex;
using GarriNex.MainUI;
using GarriNex.Field;
using TelteLor.MiniJSON;

namespace GarriNex.SandBox
{
    public partial class GarriNexSandBox : MonoBehaviour
    {
        /// <summary>
        /// Sends the friend's account id, account type and character uid, and on "ok" hands the
        /// equip-slot array and the item array to _friends_info.ParseEquip. The data is keyed by
        /// the request's identity, not by anything echoed in the reply.
        /// </summary>
        private IEnumerator _LoadFriendInfoEquipReq(string friend_account_id, string friend_account_type, int friend_pc_uid, JsonDic result)
        {
            // dic is the outgoing payload and dic_result receives the reply, so the caller's
            // result is written only once, at the very end.
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            dic.Add("friend_account_id", friend_account_id);
            dic.Add("friend_account_type", friend_account_type);
            dic.Add("friend_pc_uid", friend_pc_uid);

            // The reply is read from dic_result right after this yield, so SendReq must have
            // filled it by the time its yieldable completes.
            yield return SendReq("load_friend_info_equip_req", dic, dic_result);

            // With the literal on the left, the comparison is a plain string equality that is
            // simply false when the key is missing. Any other result string leaves the cached
            // friend data as it was.
            if ("ok" == dic_result.GetString("result"))
            {
                List<object> friend_equip = dic_result.GetArray("_pc_equipslot");
                List<object> friend_items = dic_result.GetArray("_items");
                _friends_info.ParseEquip(friend_account_id, friend_account_type, friend_pc_uid, friend_equip, friend_items);
            }

            // Reached on both success and failure, so the caller always gets the server's result
            // code and any other reply fields to decide what to show.
            result.CopyFrom(dic_result);
        }

        /// <summary>
        /// Same request pattern as the equip load, but for skills. The reply keys are read as
        /// active then selected, and ParseSkillActive receives them in that same order after the
        /// identity triple.
        /// </summary>
        private IEnumerator _LoadFriendInfoSkillActiveReq(string friend_account_id, string friend_account_type, int friend_pc_uid, JsonDic result)
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            dic.Add("friend_account_id", friend_account_id);
            dic.Add("friend_account_type", friend_account_type);
            dic.Add("friend_pc_uid", friend_pc_uid);

            yield return SendReq("load_friend_info_skill_active_req", dic, dic_result);

            if ("ok" == dic_result.GetString("result"))
            {
                List<object> friend_skill_active = dic_result.GetArray("_pc_skill_active");
                List<object> friend_skill_selected = dic_result.GetArray("_pc_skill_selected");
                _friends_info.ParseSkillActive(friend_account_id, friend_account_type, friend_pc_uid, friend_skill_active, friend_skill_selected);
            }

            result.CopyFrom(dic_result);
        }

        /// <summary>
        /// Loads the friend's leader guardian and sends no character uid. The account id and user
        /// uid used for parsing come from the reply, not the arguments.
        /// </summary>
        private IEnumerator _LoadFriendInfoGuardianLeaderReq(string friend_account_id, string friend_account_type, JsonDic result)
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            dic.Add("friend_account_id", friend_account_id);
            dic.Add("friend_account_type", friend_account_type);

            yield return SendReq("load_friend_info_guardian_leader_req", dic, dic_result);

            if ("ok" == dic_result.GetString("result"))
            {
                List<object> guardians = dic_result.GetArray("_guardians");
                string _friend_account_id = dic_result.GetString("account_id");
                int _friend_user_uid = dic_result.GetInt("user_uid");
                // A mismatch between requested and returned account id is only logged. Parsing
                // still goes ahead under the reply's id, so the data can land under a key other
                // than the one the caller asked for.
                if (_friend_account_id != friend_account_id) { Debug.LogError("invalid friend account id ! - " + friend_account_id + ", " + _friend_account_id); }
                _friends_info.ParseLeaderGuardian(_friend_account_id, friend_account_type, _friend_user_uid, guardians);
            }

            result.CopyFrom(dic_result);
        }

        /// <summary>
        /// A single reply feeds two parsers: the guardian list and the selected-skill list, both
        /// keyed by the requested account id and type.
        /// </summary>
        private IEnumerator _LoadFriendInfoGuardiansReq(string friend_account_id, string friend_account_type, JsonDic result)
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            dic.Add("friend_account_id", friend_account_id);
            dic.Add("friend_account_type", friend_account_type);

            yield return SendReq("load_friend_info_guardians_req", dic, dic_result);

            if ("ok" == dic_result.GetString("result"))
            {
                List<object> guardians = dic_result.GetArray("_guardians");
                List<object> skill_selected = dic_result.GetArray("_pc_skill_selected");
                _friends_info.ParseGuardians(friend_account_id, friend_account_type, guardians);
                _friends_info.ParseSkillSelected(friend_account_id, friend_account_type, skill_selected);
            }

            result.CopyFrom(dic_result);
        }

        /// <summary>
        /// Takes no parameters, and the join-time array goes to _user rather than _friends_info, so
        /// it is the local user's record of friend battle joins.
        /// </summary>
        private IEnumerator _LoadFriendInfoJoinBattleTimeReq(JsonDic result)
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            yield return SendReq("load_friend_info_join_battle_time_req", dic, dic_result);

            if ("ok" == dic_result.GetString("result"))
            {
                List<object> user_join_battle_time_data = dic_result.GetArray("_user_join_battle_time");
                _user.OnLoadFriendInfoJoinBattleTimeReq(user_join_battle_time_data);
                
            }

            result.CopyFrom(dic_result);
        }

        /// <summary>
        /// Replaces the user's stage constraints with the "_user_stage_constraints" array from the
        /// reply.
        /// </summary>
        private IEnumerator _LoadUserStageConstraintsReq(JsonDic result)
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            yield return SendReq("load_user_stage_constraints_req", dic, dic_result);

            if ("ok" == dic_result.GetString("result"))
            {
                List<object> user_stage_constraints = dic_result.GetArray("_user_stage_constraints");

                _user.OnLoadUserStageConstraints(user_stage_constraints);
            }

            result.CopyFrom(dic_result);
        }

        /// <summary>
        /// Recharges entrance counts for one map type. On "ok", both the stage constraints and the
        /// whole "_user_game" block are reloaded, so any user-level values the server changed are
        /// refreshed in the same step.
        /// </summary>
        private IEnumerator _RechargeUserStageEntranceCountReq(int map_type, JsonDic result)
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            dic.Add("map_type", map_type);

			yield return SendReq("recharge_user_stage_entrance_count_req", dic, dic_result);

            if ("ok" == dic_result.GetString("result"))
			{
                List<object> user_stage_constraints = dic_result.GetArray("_user_stage_constraints");

                _user.OnLoadUserStageConstraints(user_stage_constraints);
                _user.OnLoadUser(dic_result.GetDic("_user_game"));
			}

            result.CopyFrom(dic_result);
		}

        /// <summary>
        /// Spends one inventory item to raise a stage entrance cap. The current character and the
        /// item are checked before the request is sent. If either is missing, the coroutine logs
        /// and exits, result is never written, and the caller sees an empty result.
        /// </summary>
        private IEnumerator _ExtendUserStageEntranceMaxCountReq(long item_uid, JsonDic result)
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();
            PlayerCharacter _pc = _user.GetCurCharacter();

            if (null == _pc)
            {
                Debug.LogError("_pc is null");
                yield break;
            }

            // The uid is added before the item lookup. A failed lookup still exits before anything
            // is sent.
            dic.Add("item_uid", item_uid);

            GameItem item = _pc.GetInventory().FindItemByUid(item_uid);
            if (null == item)
            {
                Debug.LogError("item is null!!");
                yield break;
            }

            yield return SendReq("extend_user_stage_entrance_max_count_req", dic, dic_result);

            if ("ok" == dic_result.GetString("result"))
            {
                List<object> user_stage_constraints = dic_result.GetArray("_user_stage_constraints");
                _user.OnLoadUserStageConstraints(user_stage_constraints);

                // The local count drops by exactly one no matter what the reply says. Example:
                // Count 3 becomes 2 and the inventory revision is bumped. Count 1 becomes 0 and
                // the item is erased instead, and the revision is not incremented on that branch.
                --item.Count;
                if (0 == item.Count) _pc.GetInventory().EraseItem(item);
                else _pc.GetInventory().revision++;
            }

            result.CopyFrom(dic_result);
        }

        /// <summary>
        /// Each public wrapper starts its private coroutine on this MonoBehaviour. Callers must
        /// yield on the returned Coroutine before reading result, because result is filled only
        /// when the coroutine reaches its CopyFrom.
        /// </summary>
        public Coroutine LoadChallengeModeInfoReq(JsonDic result)
        {
            return StartCoroutine(_LoadChallengeModeInfoReq(result));
        }

        /// <summary>
        /// Runs _LoadNewChallengeMode, which fills the new challenge mode record and its score
        /// list.
        /// </summary>
        public Coroutine LoadNewChallengeModeInfoReq(JsonDic result)
        {
            return StartCoroutine(_LoadNewChallengeMode(result));
        }

        public Coroutine StartChallengeModeBattleReq(JsonDic result)
        {
            return StartCoroutine(_StartChallengeModeBattleReq(result));
        }

        public Coroutine StartChallengeModeBattleV1Req(JsonDic result)
        {
            return StartCoroutine(_StartChallengeModeBattleV1Req(result));
        }

        public Coroutine StartChallengeModeBattleV2Step1Req(JsonDic result)
        {
            return StartCoroutine(_StartChallengeModeBattleV2Step1Req(result));
        }

        public Coroutine StartChallengeModeBattleV2Step2Req(JsonDic result)
        {
            return StartCoroutine(_StartChallengeModeBattleV2Step2Req(result));
        }

        public Coroutine ChallengeModeBattleFinishedReq(int battle_score, JsonDic result)
        {
            return StartCoroutine(_ChallengeModeBattleFinishedReq(battle_score, result));
        }

        public Coroutine LoadChallengeModeRankingReq(int rank_page, JsonDic result)
        {
            return StartCoroutine(_LoadChallengeModeRankingReq(rank_page, result));
        }

        /// <summary>
        /// Starts _GetChallengeModeRewardListReq, despite having no Req suffix itself.
        /// </summary>
        public Coroutine GetChallengeModeRewardList(JsonDic result)
        {
            return StartCoroutine(_GetChallengeModeRewardListReq(result));
        }

        public Coroutine GetChallengeModeRewardReq(JsonDic result)
        {
            return StartCoroutine(_GetChallengeModeRewardReq(result));
        }

        public Coroutine LoadChallengeModeBattleInfoReq(string target_account_id, string target_account_type, JsonDic result)
        {
            return StartCoroutine(_LoadChallengeModeBattleInfoReq(target_account_id, target_account_type, result));
        }

        /// <summary>
        /// Takes no result dictionary, so the reply is not reported back to the caller.
        /// </summary>
        public Coroutine SendChallengeModeBattleRecordReq()
        {
            return StartCoroutine( _SendChallengeModeBattleRecordReq() );
        }   
        
        /// <summary>
        /// Begins the new challenge mode battle for the given reference id. Step2 is a separate
        /// call that sends only the character uid.
        /// </summary>
        public Coroutine StartNewChallengeModeBattleStep1Req(int challenge_mode_ref_id, JsonDic result)
        {
            return StartCoroutine(_StartNewChallengeModeBattleStep1Req(challenge_mode_ref_id, result));
        }

        public Coroutine StartNewChallengeModeBattleStep2Req(JsonDic result)
        {
            return StartCoroutine(_StartNewChallengeModeBattleStep2Req(result));
        }

        public Coroutine NewChallengeModeBattleFinishedReq(int battle_score, JsonDic result)
        {
            return StartCoroutine(_NewChallengeModeBattleFinishedReq(battle_score, result));
        }

        public Coroutine RechargeNewChallengeModeCountReq(JsonDic result)
        {
            return StartCoroutine( _RechargeNewChallengeModeCountReq(result) );
        }
        /// <summary>
        /// Accepts "created" as well as "ok", so a reply that reports a newly created challenge
        /// record is loaded the same way as an existing one.
        /// </summary>
        private IEnumerator _LoadChallengeModeInfoReq(JsonDic result)
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            yield return SendReq("load_challenge_mode_req", dic, dic_result);

            if ("ok" == dic_result.GetString("result") ||
                "created" == dic_result.GetString("result"))
            {
                List<object> challenge_mode_info = dic_result.GetArray("_user_challenge_mode_info");
                _user.OnLoadChallengeModeInfoReq(challenge_mode_info);
            }

            result.CopyFrom(dic_result);
        }

        /// <summary>
        /// Starts an old-style challenge battle for the current character. On "ok", JoinCount and
        /// LastJoinTime are written straight into the challenge mode info before the same
        /// challenge_info dictionary is passed to the user handler.
        /// </summary>
        private IEnumerator _StartChallengeModeBattleReq(JsonDic result)
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            PlayerCharacter _pc = _user.GetCurCharacter();
            // Without a current character the coroutine exits before sending, and result stays
            // empty.
            if (null == _pc)
            {
                Debug.Log("start_challenge_mode_battle_req : cur character is null");
                yield break;
            }

            dic.Add("pc_uid", _pc.PcUid);
            yield return SendReq("start_challenge_mode_battle_req", dic, dic_result);

            if ("ok" == dic_result.GetString("result"))
            {
                JsonDic challenge_info = dic_result.GetDic("challenge_info");
                _user.GetChallengeModeInfo().JoinCount = challenge_info.GetInt("join_count");
                _user.GetChallengeModeInfo().LastJoinTime = challenge_info.GetString("last_join_time");

                // The seed is read and stored only when the patch is applied. Otherwise RandomSeed
                // keeps whatever value it had.
                if ( VersionConfig.IsPatchApplied("challenge_mode_battle_record"))
                {
                    int seed = dic_result.GetInt("seed");
                    instance.GetGameUserInfo().RandomSeed = seed;
                }

                _user.OnStartChallengeModeBattleReq(challenge_info);
            }

            result.CopyFrom(dic_result);
        }

        /// <summary>
        /// Identical in shape to _StartChallengeModeBattleReq, but it uses the v1 request name and
        /// the v1 user handler.
        /// </summary>
        private IEnumerator _StartChallengeModeBattleV1Req(JsonDic result)
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            PlayerCharacter _pc = _user.GetCurCharacter();
            if (null == _pc)
            {
                Debug.Log("start_challenge_mode_battle_v1_req : cur character is null");
                yield break;
            }

            dic.Add("pc_uid", _pc.PcUid);
            yield return SendReq("start_challenge_mode_battle_v1_req", dic, dic_result);

            if ("ok" == dic_result.GetString("result"))
            {
                JsonDic challenge_info = dic_result.GetDic("challenge_info");
                _user.GetChallengeModeInfo().JoinCount = challenge_info.GetInt("join_count");
                _user.GetChallengeModeInfo().LastJoinTime = challenge_info.GetString("last_join_time");

                if (VersionConfig.IsPatchApplied("challenge_mode_battle_record"))
                {
                    int seed = dic_result.GetInt("seed");
                    instance.GetGameUserInfo().RandomSeed = seed;
                }

                _user.OnStartChallengeModeBattleV1Req(challenge_info);
            }

            result.CopyFrom(dic_result);
        }

        /// <summary>
        /// First half of the v2 start. It stores the seed under the patch and passes challenge_info
        /// to the step1 handler, but it does not touch JoinCount or LastJoinTime; those are written
        /// only by step2.
        /// </summary>
        private IEnumerator _StartChallengeModeBattleV2Step1Req(JsonDic result)
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            PlayerCharacter _pc = _user.GetCurCharacter();
            if (null == _pc)
            {
                Debug.Log("start_challenge_mode_battle_v2_step1_req : cur character is null");
                yield break;
            }

            dic.Add("pc_uid", _pc.PcUid);
            yield return SendReq("start_challenge_mode_battle_v2_step1_req", dic, dic_result);

            if ("ok" == dic_result.GetString("result"))
            {
                // Here the seed is set before challenge_info is read, so the step1 handler already
                // sees the new RandomSeed.
                if (VersionConfig.IsPatchApplied("challenge_mode_battle_record"))
                { 
                    int seed = dic_result.GetInt("seed");
                    instance.GetGameUserInfo().RandomSeed = seed;
                }

                JsonDic challenge_info = dic_result.GetDic("challenge_info");
                _user.OnStartChallengeModeBattleV2Step1Req(challenge_info);
            }

            result.CopyFrom(dic_result);
        }

        /// <summary>
        /// Second half of the v2 start. On "ok" it only copies join_count and last_join_time into
        /// the challenge mode info, so the local join count changes only after both steps succeed
        /// in order.
        /// </summary>
        private IEnumerator _StartChallengeModeBattleV2Step2Req(JsonDic result)
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            PlayerCharacter _pc = _user.GetCurCharacter();
            if (null == _pc)
            {
                Debug.Log("start_challenge_mode_battle_v2_step2_req : cur character is null");
                yield break;
            }

            dic.Add("pc_uid", _pc.PcUid);
            yield return SendReq("start_challenge_mode_battle_v2_step2_req", dic, dic_result);

            if ("ok" == dic_result.GetString("result"))
            {
                JsonDic challenge_info = dic_result.GetDic("challenge_info");
                _user.GetChallengeModeInfo().JoinCount = challenge_info.GetInt("join_count");
                _user.GetChallengeModeInfo().LastJoinTime = challenge_info.GetString("last_join_time");
            }

            result.CopyFrom(dic_result);
        }

        /// <summary>
        /// Reports the end of an old-style challenge battle with its score. The character is taken
        /// from the MainControl model first, or from the FieldControl main PC when MainControl is
        /// absent.
        /// </summary>
        private IEnumerator _ChallengeModeBattleFinishedReq(int battle_score, JsonDic result)
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            // One of MainControl.instance or FieldControl.instance must exist, since pc_data.PcUid
            // is read without a null check.
            PlayerCharacter pc_data = null;
            if (null != MainControl.instance)
            {
                pc_data = MainControl.instance.GetCharModel().char_data;
            }
            else if (null != FieldControl.instance)
            {
                pc_data = FieldControl.instance.GetMainPC().char_data;
            }

            dic.Add("battle_score", battle_score);
            dic.Add("pc_uid", pc_data.PcUid);

            // The recorded battle is attached only under the patch, matching the start requests
            // that store the server seed under the same patch.
            if (VersionConfig.IsPatchApplied("challenge_mode_battle_record"))
            {
                dic.Add("battle_record", _user.BattleRecorder.BattleRecord);
            }

            yield return SendReq("challenge_mode_battle_finished_req", dic, dic_result);

            if( "ok" == dic_result.GetString("result") )
            {
                // The finished info arrives under "challenge_finished_info". AccumulatedScore is
                // overwritten with the server total, not added to.
                JsonDic challenge_info = dic_result.GetDic("challenge_finished_info");
                _user.GetChallengeModeInfo().AccumulatedScore = challenge_info.GetInt("accumulated_score");

                _user.OnChallengeModeBattleFinishedReq(challenge_info);
            }

            result.CopyFrom(dic_result);
        }

        /// <summary>
        /// Requests one ranking page. On "ok", the ranking singleton receives the rows, then
        /// total_count from the reply, and then current_page set to the requested page, since the
        /// reply does not echo the page.
        /// </summary>
        private IEnumerator _LoadChallengeModeRankingReq(int rank_page, JsonDic result)
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            dic.Add("rank_page", rank_page);
            yield return SendReq("load_challenge_ranking_req", dic, dic_result);

            if ("ok" == dic_result.GetString("result"))
            {
                List<object> challenge_mode_ranking = dic_result.GetArray("rank_data");
                ChallengeRanking.GetInstance().OnLoadChallengeModeRankingReq(challenge_mode_ranking);

                ChallengeRanking.GetInstance().total_count = dic_result.GetInt("total_count");
                ChallengeRanking.GetInstance().current_page = rank_page;
                Debug.Log("total_count : " + ChallengeRanking.GetInstance().total_count);
            }

            result.CopyFrom(dic_result);
        }

        /// <summary>
        /// Hands the "reward_list" array to the ChallengeModeReward singleton. Nothing is changed
        /// on failure.
        /// </summary>
        private IEnumerator _GetChallengeModeRewardListReq(JsonDic result)
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            yield return SendReq("challenge_mode_reward_list_req", dic, dic_result);

            if ("ok" == dic_result.GetString("result"))
            {
                List<object> challenge_mode_reward = dic_result.GetArray("reward_list");
                ChallengeModeReward.GetInstance().OnChallengeModeRewardListReq(challenge_mode_reward);
            }

            result.CopyFrom(dic_result);
        }

        /// <summary>
        /// Claims the pending challenge reward. Ruby and gold keys are optional, and a missing key
        /// counts as zero. Example: a reply with reward_gold 500 and no reward_ruby adds 500 to
        /// Gold and 0 to Cash.
        /// </summary>
        private IEnumerator _GetChallengeModeRewardReq(JsonDic result)
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            yield return SendReq("get_challenge_mode_reward_req", dic, dic_result);

            if ("ok" == dic_result.GetString("result"))
            {
                int reward_ruby = 0;
                if(dic_result.ContainsKey("reward_ruby"))
                {
                    reward_ruby = dic_result.GetInt("reward_ruby");
                }
                instance.GetGameUserInfo().Cash += reward_ruby;

                int reward_gold = 0;
                if (dic_result.ContainsKey("reward_gold"))
                {
                    reward_gold = dic_result.GetInt("reward_gold");
                }
                instance.GetGameUserInfo().Gold += reward_gold;

                // The local reward list is cleared only after the currencies are applied, and only
                // on "ok", so a failed claim keeps the list visible.
                ChallengeModeReward.GetInstance().ClearRewardList();
            }

            result.CopyFrom(dic_result);
        }

        /// <summary>
        /// Loads a target player's full battle setup in one reply and spreads it across the
        /// _friends_info parsers. The account id, type and uid come from the reply's "pc" block,
        /// not from the arguments.
        /// </summary>
        private IEnumerator _LoadChallengeModeBattleInfoReq(string target_account_id, string target_account_type, JsonDic result)
        {
            JsonDic dic = new JsonDic();
            dic.Add("target_account_id", target_account_id);
            dic.Add("target_account_type", target_account_type);

            JsonDic dic_result = new JsonDic();

            yield return SendReq("load_challenge_mode_battle_info_req", dic, dic_result);

            if (dic_result.GetString("result") == "ok")
            {
                JsonDic dic_battle_info = dic_result.GetDic("battle_info");

                // pc info
                JsonDic dic_pc = dic_battle_info.GetDic("pc");
                string account_id = dic_pc.GetString("account_id");
                string account_type = dic_pc.GetString("account_type");
                int pc_uid = dic_pc.GetInt("pc_uid");
                // The character is parsed before the equips, skills and guardians that are keyed
                // by the same account id and type.
                _friends_info.ParsePlayerCharacter(dic_pc, account_id, account_type);

                // equips
                List<object> array_equips = dic_battle_info.GetArray("equips");
                List<object> array_items = dic_battle_info.GetArray("items");
                _friends_info.ParseEquip(account_id, account_type, pc_uid, array_equips, array_items);

                // skill
                List<object> array_skill_selected = dic_battle_info.GetArray("skill_selected");
                List<object> array_skill_active = dic_battle_info.GetArray("skill_active");
                // Active skills are passed before selected skills, the reverse of the order in
                // which the arrays were read above.
                _friends_info.ParseSkillActive(account_id, account_type, pc_uid, array_skill_active, array_skill_selected);

                // guardians
                List<object> array_guardians = dic_battle_info.GetArray("guardians");
                _friends_info.ParseGuardians(account_id, account_type, array_guardians);
            }

            result.CopyFrom(dic_result);
        }

        /// <summary>
        /// Uploads the current battle record on its own. The reply is received into dic_result but
        /// never examined or returned.
        /// </summary>
        private IEnumerator _SendChallengeModeBattleRecordReq()
        {
            JsonDic dic = new JsonDic();
            dic.Add("battle_record", _user.BattleRecorder.BattleRecord);

            JsonDic dic_result = new JsonDic();

            yield return SendReq("challenge_mode_battle_record_req", dic, dic_result);

        }
        /// <summary>
        /// On "ok", passes both the "_user_new_challenge_mode" record and its score array to
        /// _user.OnLoadNewChallengeMode in one call.
        /// </summary>
        private IEnumerator _LoadNewChallengeMode(JsonDic result)
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            yield return SendReq("load_new_challenge_mode_req", dic, dic_result);

            if ("ok" == dic_result.GetString("result"))
            {
                JsonDic user_new_challenge_mode = dic_result.GetDic("_user_new_challenge_mode");
                List<object> user_new_challenge_mode_score = dic_result.GetArray("_user_new_challenge_mode_score");

                _user.OnLoadNewChallengeMode(user_new_challenge_mode, user_new_challenge_mode_score);
            }

            result.CopyFrom(dic_result);
        }

        /// <summary>
        /// Sends the character uid and the chosen challenge reference id. Under the patch it stores
        /// the server seed before passing challenge_info to the step1 handler.
        /// </summary>
        private IEnumerator _StartNewChallengeModeBattleStep1Req(int challenge_mode_ref_id, JsonDic result)
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            PlayerCharacter _pc = _user.GetCurCharacter();
            if (null == _pc)
            {
                Debug.Log("start_new_challenge_mode_battle_step1_req : cur character is null");
                yield break;
            }

            dic.Add("pc_uid", _pc.PcUid);
            dic.Add("challenge_mode_ref_id", challenge_mode_ref_id);
            yield return SendReq("start_new_challenge_mode_battle_step1_req", dic, dic_result);

            if ("ok" == dic_result.GetString("result"))
            {
                if (VersionConfig.IsPatchApplied("challenge_mode_battle_record"))
                {
                    int seed = dic_result.GetInt("seed");
                    instance.GetGameUserInfo().RandomSeed = seed;
                }

                JsonDic challenge_info = dic_result.GetDic("challenge_info");
                _user.OnStartNewChallengeModeBattleStep1Req(challenge_info);
            }

            result.CopyFrom(dic_result);
        }

        /// <summary>
        /// The "ok" branch is empty, so the only local effect is copying the reply into result. The
        /// caller must read any step2 data from result itself.
        /// </summary>
        private IEnumerator _StartNewChallengeModeBattleStep2Req(JsonDic result)
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            PlayerCharacter _pc = _user.GetCurCharacter();
            if (null == _pc)
            {
                Debug.Log("start_new_challenge_mode_battle_step2_req : cur character is null");
                yield break;
            }

            dic.Add("pc_uid", _pc.PcUid);
            yield return SendReq("start_new_challenge_mode_battle_step2_req", dic, dic_result);

            if ("ok" == dic_result.GetString("result"))
            {
            }

            result.CopyFrom(dic_result);
        }

        /// <summary>
        /// Reports a new challenge battle score. A current character is required, because reward
        /// items are granted to it. Unlike the old finished request, no pc_uid is sent.
        /// </summary>
        private IEnumerator _NewChallengeModeBattleFinishedReq(int battle_score, JsonDic result)
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            PlayerCharacter _pc = _user.GetCurCharacter();
            if (null == _pc)
            {
                Debug.Log("open_chest_req : cur character is null");
                yield break;
            }

            dic.Add("battle_score", battle_score);

            if (VersionConfig.IsPatchApplied("challenge_mode_battle_record"))
            {
                dic.Add("battle_record", _user.BattleRecorder.BattleRecord);
            }

            yield return SendReq("new_challenge_mode_battle_finished_req", dic, dic_result);

            // On "ok", rewards are applied in order: base gold, then score-based gold, cash,
            // friendship points and items, then the best-score extras when grade_updated is true.
            if ("ok" == dic_result.GetString("result"))
            {
                int prev_score = dic_result.GetInt("prev_score");
                int score = dic_result.GetInt("score");
                int best_score = dic_result.GetInt("best_score");

                // Gold is added twice from separate keys. Example: gold 100 and gold_to_score 50
                // raise _user.Gold by 150, and a best-score gold_to_best_score of 200 would make
                // it 350.
                int gold = dic_result.GetInt("gold");
                _user.Gold += gold;

                int gold_to_score = dic_result.GetInt("gold_to_score");
                int cash_to_score = dic_result.GetInt("cash_to_score");
                int friendship_point_to_score = dic_result.GetInt("friendship_point_to_score");
                _user.Gold += gold_to_score;
                _user.Cash += cash_to_score;
                _user.FriendshipPoint += friendship_point_to_score;

                List<object> reward_items_to_score = dic_result.GetArray("reward_items_to_score");
                _pc.OnRewardItems(reward_items_to_score);

                List<object> reward_item_count_to_score = dic_result.GetArray("reward_item_count_to_score");

                // 신기록일 경우
                bool grade_updated = dic_result.GetBool("grade_updated");
                // When grade_updated is false, the best-score keys are not read at all, so their
                // absence in such a reply is harmless.
                if ( grade_updated )
                {
                    int gold_to_best_score = dic_result.GetInt("gold_to_best_score");
                    int cash_to_best_score = dic_result.GetInt("cash_to_best_score");
                    int friendship_point_to_best_score = dic_result.GetInt("friendship_point_to_best_score");
                    _user.Gold += gold_to_best_score;
                    _user.Cash += cash_to_best_score;
                    _user.FriendshipPoint += friendship_point_to_best_score;

                    List<object> reward_items_to_best_score = dic_result.GetArray("reward_items_to_best_score");
                    _pc.OnRewardItems( reward_items_to_best_score );

                    List<object> reward_item_count_to_best_score = dic_result.GetArray("reward_item_count_to_best_score");
                }
            }

            result.CopyFrom(dic_result);
        }

        /// <summary>
        /// Buys back new challenge mode attempts. On "ok", the mode record and the "_user_game"
        /// block are both reloaded from the reply.
        /// </summary>
        private IEnumerator _RechargeNewChallengeModeCountReq(JsonDic result)
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            yield return SendReq("recharge_new_challenge_mode_count_req", dic, dic_result);

            if ("ok" == dic_result.GetString("result"))
            {
                JsonDic user_new_challenge_mode = dic_result.GetDic("_user_new_challenge_mode");
                // Passes null for the score list, since only the mode record is read from this
                // reply.
                _user.OnLoadNewChallengeMode(user_new_challenge_mode, null);
                _user.OnLoadUser(dic_result.GetDic("_user_game"));
            }

            result.CopyFrom( dic_result );
        }
    }
}
