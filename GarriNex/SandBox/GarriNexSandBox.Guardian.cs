/*
 * Wraps the game server's friend and guardian requests as Unity coroutines for this sandbox
 * component. Most private coroutines build a request JsonDic, yield on SendReq with a fresh
 * response dic, and apply the returned data to shared local state only when "result" is "ok". That
 * state is _user, _friends_info or the friend lists under instance.GetGameUserInfo(). Each
 * coroutine then copies the whole response into the caller's result dic, so a caller must wait on
 * the returned Coroutine before reading it. When an early precondition check fails, the coroutine
 * exits before sending anything and the caller's result is left exactly as it was passed in.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

using TelteLor;
using TelteLor.MiniJSON;

using GarriNex;

namespace GarriNex.SandBox
{
    public partial class GarriNexSandBox : MonoBehaviour
    {
        /// <summary>
        /// Accepts a pending in-game friend invitation. On "ok" the friend, identified by the id
        /// and type pair, moves from the inviter list to the in-game friend list.
        /// </summary>
        IEnumerator _AcceptIngameFriendInvitationReq(string friend_account_id, string friend_account_type, JsonDic result)
        {
            // dic is the outgoing payload and dic_result is filled by SendReq; dic_result is only
            // read after the yield below has finished.
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();
            dic.Add("friend_account_id", friend_account_id);
            dic.Add("friend_account_type", friend_account_type);

            // yield return suspends this coroutine until SendReq completes, so the checks below
            // always see a complete response.
            yield return this.SendReq("accept_ingame_friend_invitation_req", dic, dic_result);
            // Local lists change only on an exact "ok"; any other result string leaves them
            // untouched while the response is still handed back.
            if("ok" == dic_result.GetString("result"))
            {
                // Removing from the inviter list before adding keeps the same friend from showing
                // both as pending and accepted.
                instance.GetGameUserInfo().Friend.InviterFriendList.Remove(friend_account_id, friend_account_type);
                instance.GetGameUserInfo().Friend.IngameFriendList.Add(friend_account_id, friend_account_type);
            }
            // The copy happens after the local updates, so a caller reading result already sees
            // the lists changed.
            result.CopyFrom(dic_result);
        }

        /// <summary>
        /// Rejects a pending invitation. On "ok" the friend is only removed from the inviter list
        /// and is not added to any other list.
        /// </summary>
        IEnumerator _RejectIngameFriendInvitationReq(string friend_account_id, string friend_account_type, JsonDic result)
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();
            dic.Add("friend_account_id", friend_account_id);
            dic.Add("friend_account_type", friend_account_type);

            yield return this.SendReq("reject_ingame_friend_invitation_req", dic, dic_result);
            if("ok" == dic_result.GetString("result"))
            {
                instance.GetGameUserInfo().Friend.InviterFriendList.Remove(friend_account_id, friend_account_type);
            }
            result.CopyFrom(dic_result);
        }

        /// <summary>
        /// Deletes an existing in-game friend. On "ok" the id and type pair is removed from the
        /// in-game friend list.
        /// </summary>
        IEnumerator _DeleteIngameFriendReq(string friend_account_id, string friend_account_type, JsonDic result)
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();
            dic.Add("friend_account_id", friend_account_id);
            dic.Add("friend_account_type", friend_account_type);

            yield return this.SendReq("delete_ingame_friend_req", dic, dic_result);
            if("ok" == dic_result.GetString("result"))
            {
                instance.GetGameUserInfo().Friend.IngameFriendList.Remove(friend_account_id, friend_account_type);
            }
            result.CopyFrom(dic_result);
        }

        /// <summary>
        /// Sends energy to a friend in the name of the current character. The character's Name is
        /// part of the payload, so a current character is required.
        /// </summary>
        IEnumerator _SendEnergyToIngameFriend(string friend_account_id, string friend_account_type, JsonDic result)
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            PlayerCharacter _pc = _user.GetCurCharacter();
            if(_pc == null)
            {
                Debug.Log("send_energy_to_ingame_friend_req : cur character is null");
                // Exiting here sends no request and skips the CopyFrom below, so result keeps
                // whatever the caller put in it.
                yield break;
            }
            dic.Add("name", _pc.Name);
            dic.Add("friend_account_id", friend_account_id);
            dic.Add("friend_account_type", friend_account_type);
            yield return this.SendReq("send_energy_to_ingame_friend_req", dic, dic_result);
            if("ok" == dic_result.GetString("result"))
            {
                // change send-to-friend state
                string friend_pc_key = string.Format("{0}:{1}", friend_account_id, friend_account_type);
                PlayerCharacter friend_pc = _friends_info.GetPlayerCharacter(friend_pc_key);
                // Clears CanSendEnergy on the friend's cached character so local state matches the
                // send just accepted by the server.
                friend_pc.CanSendEnergy = false;
                // The server returns updated achievement rows with the send, and they are applied
                // here.
                _user.OnUpdateUserAchievement(dic_result.GetArray("_user_achievement"));
            }
            result.CopyFrom(dic_result);
        }

        /// <summary>
        /// Pays to reset the cool time on one friend. On "ok" it updates cash and passes a
        /// one-record list to _user.OnResetFriendCoolTimeReq.
        /// </summary>
        IEnumerator _ResetFriendCoolTimeReq(string friend_account_id, string friend_account_type, JsonDic result)
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();
            dic.Add("friend_account_id", friend_account_id);
            dic.Add("friend_account_type", friend_account_type);
            
            yield return this.SendReq("reset_ingame_friend_cool_time_req", dic, dic_result);
            if("ok" == dic_result.GetString("result"))
            {
                // cash
                _user.Cash = dic_result.GetLong("cash");
                
                // reset cool time
                object friend_user_uid;
                // If the key is absent, TryGetValue leaves friend_user_uid null, and that null is
                // forwarded as is. It is kept as object so its raw JSON type is preserved.
                dic_result.TryGetValue("friend_user_uid", out friend_user_uid);
                string cooltime_until = dic_result.GetString("cooltime_until");
                // The handler takes a list of records, so this single reset is wrapped in a list
                // with one dic holding the id, type, uid and cooltime_until.
                List<object> friend_data = new List<object>();
                JsonDic friend_data_dic = new JsonDic();
                friend_data_dic.Add("friend_account_id", friend_account_id);
                friend_data_dic.Add("friend_account_type", friend_account_type);
                friend_data_dic.Add("friend_user_uid", friend_user_uid);
                friend_data_dic.Add("cooltime_until", cooltime_until);
                friend_data.Add(friend_data_dic);
                _user.OnResetFriendCoolTimeReq(friend_data);
            }
            result.CopyFrom(dic_result);
        }
        /// <summary>
        /// Buys more friend slots. It sends no parameters, and on "ok" cash and MaxFriendCount are
        /// both replaced by server values.
        /// </summary>
        IEnumerator _ExtendSlotOfUserIngameFriendReq(JsonDic result)
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            yield return this.SendReq("extend_slot_of_user_ingame_friend_req", dic, dic_result);
            if("ok" == dic_result.GetString("result"))
            {
                _user.Cash = dic_result.GetLong("cash");
                _user.Friend.MaxFriendCount = dic_result.GetInt("max_friend_count");
            }
            result.CopyFrom(dic_result);
        }

        /// <summary>
        /// Fetches a friend's last played stages. On "ok" it writes the normal and train map ref
        /// ids into the friend's cached character under the "id:type" key.
        /// </summary>
        IEnumerator _GetLastStageInfoOfIngameFriendReq(string friend_account_id, string friend_account_type, JsonDic result)
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();
            dic.Add("friend_account_id", friend_account_id);
            dic.Add("friend_account_type", friend_account_type);

            yield return this.SendReq("get_last_stage_info_of_ingame_friend_req", dic, dic_result);
            if("ok" == dic_result.GetString("result"))
            {
                string friend_pc_key = string.Format("{0}:{1}", friend_account_id, friend_account_type);
                PlayerCharacter friend_pc = _friends_info.GetPlayerCharacter(friend_pc_key);
                friend_pc.LastMapRefIdNormal = dic_result.GetInt("last_map_ref_id_normal");
                friend_pc.LastMapRefIdTrain = dic_result.GetInt("last_map_ref_id_train");
            }
            result.CopyFrom(dic_result);
        }

        /// <summary>
        /// Accepts a friend invitation event. No local state changes here; the caller gets only the
        /// raw response.
        /// </summary>
        IEnumerator _AcceptFriendInvitationEventReq(string friend_account_id, string friend_account_type, JsonDic result)
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();
            dic.Add("friend_account_id", friend_account_id);
            dic.Add("friend_account_type", friend_account_type);

            yield return this.SendReq("accept_friend_invitation_event_req", dic, dic_result);
            result.CopyFrom(dic_result);
        }

        /// <summary>
        /// Loads the dormant-friend invitation list. On "ok" the "_user_dormancy_friend_invitation"
        /// array is handed to _user for parsing.
        /// </summary>
        IEnumerator _LoadDormancyFriendInvitationListReq(JsonDic result)
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            yield return this.SendReq("load_dormancy_friend_invitation_list_req", dic, dic_result);
            if(dic_result.GetString("result") == "ok")
            {
                List<object> array = dic_result.GetArray("_user_dormancy_friend_invitation");
                _user.OnLoadUserDormancyFriendInvitationReq(array);
            }
            result.CopyFrom(dic_result);
        }

        /// <summary>
        /// Invites a dormant friend. Local state does not change; the caller interprets the
        /// response.
        /// </summary>
        IEnumerator _InviteDormancyFriendReq(string friend_account_id, string friend_account_type, JsonDic result)
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();
            dic.Add("friend_account_id", friend_account_id);
            dic.Add("friend_account_type", friend_account_type);

            yield return this.SendReq("invite_dormancy_friend_req", dic, dic_result);
            result.CopyFrom(dic_result);
        }

        /// <summary>
        /// Claims the reward for a dormant-friend invitation. On "ok" cash is replaced with the
        /// server's value.
        /// </summary>
        IEnumerator _GetDormancyFriendInvitationEventSendRewardReq(string friend_account_id, string friend_account_type, JsonDic result)
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();
            dic.Add("friend_account_id", friend_account_id);
            dic.Add("friend_account_type", friend_account_type);

            yield return this.SendReq("get_dormancy_friend_invitation_event_send_reward_req", dic, dic_result);
            if(dic_result.GetString("result") == "ok")
            {
                _user.Cash = dic_result.GetLong("cash");
            }
            result.CopyFrom(dic_result);
        }

        /// <summary>
        /// Accepts the dormant-friend invitation event. It takes no parameters and changes no local
        /// state.
        /// </summary>
        IEnumerator _AcceptDormancyFriendInvitationEventReq(JsonDic result)
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            yield return this.SendReq("accept_dormancy_friend_invitation_event_req", dic, dic_result);
            result.CopyFrom(dic_result);
        }

        /// <summary>
        /// Turns "id:type" strings into account dics, sends them in one request, and then parses
        /// each returned friend's characters, leader guardian and extra info into _friends_info.
        /// </summary>
        IEnumerator _LoadExistingFriendInfoReq(List<string> list_account, JsonDic result)
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            // An empty list returns before any request, so result is not touched.
            if(list_account.Count == 0)
            {
                yield break;
            }

            List<object> array_account = new List<object>();
            char seperator = ':';
            
            foreach(string element in list_account)
            {
                // Splits on every colon. The last piece becomes the type and all earlier pieces
                // are rejoined with colons into the id, e.g. "a:b:7" gives id "a:b" and type "7".
                // A string with no colon, such as "abc", gives an empty id and type "abc".
                string[] account = element.Split(seperator);
                string account_id = string.Empty;
                string account_type = string.Empty;

                int idx = 0;
                while(account.Length > idx)
                {
                    if(account.Length == idx + 1)
                    {
                        account_type = account[idx];
                    }
                    else
                    {
                        // The separator goes only between pieces, never before the first, so the
                        // id is rebuilt without a leading colon.
                        if(account_id.Length > 0)
                        {
                            account_id += seperator;
                        }
                        account_id += account[idx];
                    }

                    ++idx;
                }

                JsonDic json_account = new JsonDic();
                // The request uses underscored keys "_account_id" and "_account_type", while the
                // response's account_info below uses "account_id" and "account_type".
                json_account.Add("_account_id", account_id);
                json_account.Add("_account_type", account_type);
                array_account.Add(json_account);
            }

            dic.Add("account_list", array_account);

            yield return this.SendReq("load_existing_friend_info_once_req", dic, dic_result);
            if("ok" == dic_result.GetString("result"))
            {
                List<object> array_friend_info = dic_result.GetArray("array_friend_info");

                // foreach casts each array element to JsonDic, so an element of another type
                // throws InvalidCastException.
                foreach(JsonDic friend_info in array_friend_info)
                {
                    JsonDic account_info = friend_info.GetDic("account_info");
                    JsonDic additional_info = friend_info.GetDic("additional_info");
                    List<object> player_character = friend_info.GetArray("_pc");
                    List<object> guardian = friend_info.GetArray("_guardians");

                    // The id and type are taken from the response rather than the request, and
                    // they key all three parse calls below.
                    string account_id = account_info.GetString("account_id");
                    string account_type = account_info.GetString("account_type");
                    int user_uid = account_info.GetInt("user_uid");

                    _friends_info.ParsePlayerCharacters(player_character, account_id, account_type);
                    _friends_info.ParseLeaderGuardian(account_id, account_type, user_uid, guardian);
                    _friends_info.ParseAdditionalInfo(account_id, account_type, additional_info);
                }
            }
            result.CopyFrom(dic_result);
        }

        // guardian quest
        //=======================================================================================
        public Coroutine LoadUserGuardianBookReq(JsonDic result)
        {
            // StartCoroutine runs the request on this MonoBehaviour. The returned Coroutine lets
            // the caller yield until result has been filled; Unity stops it if this component is
            // destroyed or its GameObject deactivated.
            return StartCoroutine(this._LoadUserGuardianBookReq(result));
        }

        public Coroutine LoadUserGuardianSlotReq(JsonDic result)
        {
            return StartCoroutine(this._LoadUserGuardianSlotReq(result));
        }

        public Coroutine LoadUserGuardianCombinationInfo(JsonDic result)
        {
            return StartCoroutine(this._LoadUserGuardianCombinationInfo(result));
        }

        public Coroutine AdvancedSummonGuardianReq(JsonDic result)
        {
            return StartCoroutine(this._AdvancedSummonGuardianReq(result));
        }

        public Coroutine SummonGuardianReq(int summon_type, long summon_param, JsonDic result)
        {
            // Passes ref_guardian_id 0, while SummonGuardianSelectedReq passes a chosen id; both
            // share one coroutine and request.
            return StartCoroutine(this._SummonGuardianReq(summon_type, summon_param, 0, result));
        }

        public Coroutine SummonGuardianSelectedReq(int summon_type, long summon_param, int ref_guardian_id, JsonDic result)
        {
            return StartCoroutine(this._SummonGuardianReq(summon_type, summon_param, ref_guardian_id, result));
        }

        public Coroutine SummonMultipleGuardianReq(int summon_type, long summon_param, JsonDic result)
        {
            return StartCoroutine(this._SummonMultipleGuardianReq(summon_type, summon_param, result));
        }

        // grow guardian
        public Coroutine GrowGuardianV1Req(long guardian_uid_to_grow, List<long> list_item_uid_to_be_melted, List<long> list_guardian_uid_to_be_melted, JsonDic result)
        {
            // The two uid lists are resolved locally before sending, and any unknown uid aborts
            // the request.
            return StartCoroutine(this._GrowGuardianV1Req(guardian_uid_to_grow, list_item_uid_to_be_melted, list_guardian_uid_to_be_melted, result));
        }
        
        public Coroutine GrowGuardianReq(int grow_type, long guardian_uid_to_grow, long guardian_uid_to_be_melted, JsonDic result)
        {
            return StartCoroutine(this._GrowGuardianReq(grow_type, guardian_uid_to_grow, guardian_uid_to_be_melted, result));
        }
        
        public Coroutine EnchantGuardianReq(long guardian_uid_to_enchant, long guardian_uid_to_be_melted, JsonDic result)
        {
            return StartCoroutine(this._EnchantGuardianReq(guardian_uid_to_enchant, guardian_uid_to_be_melted, result));
        }
        
        public Coroutine EnchantGuardianBeyondReq(long guardian_uid_to_enchant, long guardian_uid_to_be_melted, JsonDic result)
        {
            return StartCoroutine(this._EnchantGuardianBeyondReq(guardian_uid_to_enchant, guardian_uid_to_be_melted, result));
        }
        
        public Coroutine FuseGuardianReq(long guardian1_uid, long guardian2_uid, int guardian_current_grade, JsonDic result)
        {
            return StartCoroutine(this._FuseGuardianReq(guardian1_uid, guardian2_uid, guardian_current_grade, result));
        }

        public Coroutine FuseGuardianAgainReq(long guardian_uid_to_be_fused, int guardian_current_grade, JsonDic result)
        {
            return StartCoroutine(this._FuseGuardianAgainReq(guardian_uid_to_be_fused, guardian_current_grade, result));
        }

        public Coroutine ExceedGuardianReq(long guardian_uid_to_exceed, long guardian_uid_to_be_melted, JsonDic result)
        {
            return StartCoroutine(this._ExceedGuardianReq(guardian_uid_to_exceed, guardian_uid_to_be_melted, result));
        }

        public Coroutine SacrificeGuardianReq(long guardian_uid_to_sacrifice, JsonDic result)
        {
            return StartCoroutine(this._SacrificeGuardianReq(guardian_uid_to_sacrifice, result));
        }

        public Coroutine EvolveGuardianReq(long guardian_uid_to_evolve, List<long> list_guardian_uid_to_be_melted, JsonDic result)
        {
            return StartCoroutine(this._EvolveGuardianReq(guardian_uid_to_evolve, list_guardian_uid_to_be_melted, result));
        }
        
        public Coroutine SellGuardianReq(long guardian_uid, JsonDic result)
        {
            return StartCoroutine(this._SellGuardianReq(guardian_uid, result));
        }

        public Coroutine CombineGuardianReq(int ref_guardian_recipe_id, List<List<long>> material_guardian_uids, JsonDic result)
        {
            return StartCoroutine(this._CombineGuardianReq(ref_guardian_recipe_id, material_guardian_uids, result));
        }
        
        public Coroutine MakeSoulStoneReq(int item_uid, JsonDic result)
        {
            return StartCoroutine(this._MakeSoulStoneReq(item_uid, result));
        }
        
        public Coroutine MakeEvolvingMaterialGuardianReq(int item_uid, JsonDic result)
        {
            return StartCoroutine(this._MakeEvolvingMaterialGuardian(item_uid, result));
        }
        
        public Coroutine EnchantGuardianV1Req(long guardian_uid_to_reinforcement, List<long> material_guardian_uids, JsonDic result)
        {
            return StartCoroutine(this._EnchantGuardianV1Req(guardian_uid_to_reinforcement, material_guardian_uids, result));
        }

        /// <summary>
        /// Loads the guardian book for the current user. A null _user aborts before sending, and on
        /// "ok" the "_user_guardian_book" array is passed to OnLoadUserGuardianBook.
        /// </summary>
        IEnumerator _LoadUserGuardianBookReq(JsonDic result)
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();
            if(this._user == null)
            {
                Debug.Log("load_user_guardian_book_req : cur user is null");
                yield break;
            }
            dic.Add("user_uid", this._user.UserUid);

            yield return SendReq("load_user_guardian_book_req", dic, dic_result);

            if("ok" == dic_result.GetString("result"))
            {
                List<object> guardian_book = dic_result.GetArray("_user_guardian_book");
                this._user.OnLoadUserGuardianBook(guardian_book);
            }
            result.CopyFrom(dic_result);
        }

        /// <summary>
        /// Loads the guardian slot and the guardians in it for the current user. The request is
        /// keyed by user_uid.
        /// </summary>
        IEnumerator _LoadUserGuardianSlotReq(JsonDic result)
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();
            if(this._user == null)
            {
                Debug.Log("load_user_guardian_slot_req : cur user is null");
                yield break;
            }
            dic.Add("user_uid", this._user.UserUid);

            yield return SendReq("load_user_guardian_slot_req", dic, dic_result);
            // "created" also counts as success, so a newly created slot record is parsed the same
            // way as an existing one.
            if("ok" == dic_result.GetString("result") || "created" == dic_result.GetString("result"))
            {
                List<object> guardian_slot = dic_result.GetArray("_user_guardian_slot");
                List<object> guardians = dic_result.GetArray("_guardians");
                this._user.OnLoadUserGuardianSlot(guardian_slot, guardians);
            }
            result.CopyFrom(dic_result);
        }

        /// <summary>
        /// Loads guardian combination info and, on "ok", passes the "guardian_combination_info"
        /// array to _user.
        /// </summary>
        IEnumerator _LoadUserGuardianCombinationInfo(JsonDic result)
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();
            if(this._user == null)
            {
                Debug.Log("load_user_guardian_combination_req : current user is null");
                yield break;
            }
            dic.Add("user_uid", this._user.UserUid);

            yield return SendReq("load_user_guardian_combination_info_req", dic, dic_result);

            if(dic_result.GetString("result") == "ok")
            {
                List<object> guardian_combination_info = dic_result.GetArray("guardian_combination_info");
                this._user.OnLoadUserGuardianCombinationInfo(guardian_combination_info);
            }
            result.CopyFrom(dic_result);
        }

        /// <summary>
        /// Summons one guardian for the current character. Both a user and a current character are
        /// required, and the character's pc_uid goes into the request.
        /// </summary>
        IEnumerator _SummonGuardianReq(int summon_type, long summon_param, int ref_guardian_id, JsonDic result)
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            if(this._user == null) 
            {
                Debug.Log("summon_guardian_req : cur user is null");
                yield break;
            }

            PlayerCharacter _pc = this._user.GetCurCharacter();
            if(_pc == null)
            {
                Debug.Log("summon_guardian_req : cur character is null");
                yield break;
            }

            dic.Add("pc_uid", _pc.PcUid);
            dic.Add("summon_type", summon_type);
            dic.Add("summon_param", summon_param);
            // ref_guardian_id is always sent, including 0 from the plain summon wrapper.
            dic.Add("ref_guardian_id", ref_guardian_id);

            yield return SendReq("summon_guardian_req", dic, dic_result);
            if("ok" == dic_result.GetString("result"))
            {
                List<object> guardian_slot = dic_result.GetArray("_user_guardian_slot");
                List<object> guardians = dic_result.GetArray("_guardians");
                // Guardians are applied first, with the summon type and param passed along. Cash
                // and friendship point are then replaced by server values, and achievements are
                // updated last.
                this._user.OnSummonGuardian(guardian_slot, guardians, summon_type, summon_param);
                this._user.Cash = dic_result.GetLong("cash");
                this._user.FriendshipPoint = dic_result.GetInt("friendship_point");
                this._user.OnUpdateUserAchievement(dic_result.GetArray("_user_achievement"));
            }
            result.CopyFrom(dic_result);
        }

        /// <summary>
        /// Sends an empty payload. On "ok" it parses the returned guardians into the slot and
        /// reloads the whole user game record from "_user_game" instead of setting single currency
        /// fields.
        /// </summary>
        IEnumerator _AdvancedSummonGuardianReq(JsonDic result)
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            if(this._user == null) 
            {
                Debug.Log("summon_guardian_req : cur user is null");
                yield break;
            }

            yield return SendReq("advanced_summon_guardian_req", dic, dic_result);
            if("ok" == dic_result.GetString("result"))
            {
                this._user.GetUserGuardianSlot().Parse(dic_result.GetArray("_guardians"));
                this._user.OnLoadUser(dic_result.GetDic("_user_game"));
                this._user.OnUpdateUserAchievement(dic_result.GetArray("_user_achievement"));
            }
            result.CopyFrom(dic_result);
        }

        /// <summary>
        /// Same flow as the single summon but under a different request name and without
        /// ref_guardian_id; the response is applied the same way.
        /// </summary>
        IEnumerator _SummonMultipleGuardianReq(int summon_type, long summon_param, JsonDic result)
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            if(this._user == null) 
            {
                Debug.Log("summon_guardian_req : cur user is null");
                yield break;
            }

            PlayerCharacter _pc = this._user.GetCurCharacter();
            if(_pc == null)
            {
                Debug.Log("summon_guardian_req : cur character is null");
                yield break;
            }

            dic.Add("pc_uid", _pc.PcUid);
            dic.Add("summon_type", summon_type);
            dic.Add("summon_param", summon_param);

            yield return SendReq("summon_multiple_guardians_req", dic, dic_result);
            if("ok" == dic_result.GetString("result"))
            {
                List<object> guardian_slot = dic_result.GetArray("_user_guardian_slot");
                List<object> guardians = dic_result.GetArray("_guardians");
                this._user.OnSummonGuardian(guardian_slot, guardians, summon_type, summon_param);
                this._user.Cash = dic_result.GetLong("cash");
                this._user.FriendshipPoint = dic_result.GetInt("friendship_point");
                this._user.OnUpdateUserAchievement(dic_result.GetArray("_user_achievement"));
            }
            result.CopyFrom(dic_result);
        }
        
        /// <summary>
        /// Grows a guardian by consuming items and other guardians. Every uid is resolved locally
        /// first, and any that is not found ends the coroutine before the request, leaving result
        /// untouched.
        /// </summary>
        IEnumerator _GrowGuardianV1Req(long guardian_uid_to_grow, List<long> list_item_uid_to_be_melted, List<long> list_guardian_uid_to_be_melted, JsonDic result)
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            // The target must already exist in the user's guardian slot; the same object is
            // updated in place after a successful response.
            Guardian guardian_to_grow = this._user.GetUserGuardianSlot().FindByUid(guardian_uid_to_grow);
            if(guardian_to_grow == null)
            {
                Debug.Log("guardian_to_grow is null!!");
                yield break;
            }

            List<GameItem> list_item_to_be_melted = new List<GameItem>();
            List<Guardian> list_guardian_to_be_melted = new List<Guardian>();
            List<object> array_item_uid_to_be_melted = new List<object>();
            List<object> array_guardian_uid_to_be_melted = new List<object>();
         
            // Material items are looked up only in the current character's inventory.
            PcInventory pc_inventory = _user.GetCurCharacter().GetInventory();
            if(pc_inventory == null)
            {
                Debug.Log("guardian_to_grow is null!!");
                yield break;                
            }

            // Each listed item uid becomes a {"item_uid": uid} entry. Listing a uid twice yields
            // two entries and two references to the same GameItem.
            foreach(long item_uid_to_be_melted in list_item_uid_to_be_melted)
            {
                GameItem item_to_be_melted = pc_inventory.FindItemByUid(item_uid_to_be_melted);
                if(item_to_be_melted == null)
                {
                    Debug.Log("item_to_be_melted is null!!");
                    yield break;
                }
                
                list_item_to_be_melted.Add(item_to_be_melted);

                JsonDic json_uid = new JsonDic();
                json_uid.Add("item_uid", item_uid_to_be_melted);
                array_item_uid_to_be_melted.Add(json_uid);
            }

            // Each guardian uid becomes a {"guardian_uid": uid} entry, and the resolved Guardian
            // is kept alongside it.
            foreach(long guardian_uid_to_be_melted in list_guardian_uid_to_be_melted)
            {
                Guardian guardian_to_be_melted = this._user.GetUserGuardianSlot().FindByUid(guardian_uid_to_be_melted);
                if(guardian_to_be_melted == null)
                {
                    Debug.Log("guardian_to_be_melted is null!!");
                    yield break;
                }

                list_guardian_to_be_melted.Add(guardian_to_be_melted);

                JsonDic json_uid = new JsonDic();
                json_uid.Add("guardian_uid", guardian_uid_to_be_melted);
                array_guardian_uid_to_be_melted.Add(json_uid);
            }

            dic.Add("guardian_uid_to_grow", guardian_uid_to_grow);
            dic.Add("array_item_uid_to_be_melted", array_item_uid_to_be_melted);
            dic.Add("array_guardian_uid_to_be_melted", array_guardian_uid_to_be_melted);
            yield return SendReq("grow_guardian_req", dic, dic_result);
            
            if("ok" == dic_result.GetString("result"))
            {
                // The grown guardian is refreshed in place from "_guardian_to_grow", so other
                // holders of this Guardian object see the new values.
                guardian_to_grow.Parse(dic_result.GetDic("_guardian_to_grow"));

                foreach(GameItem element in list_item_to_be_melted)
                {
                    // Each listed item loses one unit and is erased at zero, e.g. a uid listed
                    // twice with Count 2 goes 2 to 1 to 0 and is then erased.
                    element.Count--;
                    if(element.Count == 0)
                    {
                        pc_inventory.EraseItem(element);
                    }
                }

                foreach(long guardian_uid in list_guardian_uid_to_be_melted)
                {
                    // Material guardians are erased by uid from the caller's list, not through the
                    // resolved Guardian objects.
                    this._user.GetUserGuardianSlot().Erase(guardian_uid);
                }
                // revision is bumped once after all item and guardian removals, so one increment
                // covers the whole operation.
                pc_inventory.revision++;

                this._user.OnUpdateUserAchievement(dic_result.GetArray("_user_achievement"));
                // Gold is replaced with the server's "_user_gold" value rather than adjusted
                // locally.
                this._user.Gold = dic_result.GetLong("_user_gold");

                // The analytics event is built after Parse, so it records the guardian in its
                // grown state.
                EventDesc event_desc = EventDescBuilder_Guardian.Enchance(guardian_to_grow);
                UserDataAnalyzer.GetInstance().LogEvent(_user, event_desc);
            }
            // Copied last, so the caller sees the response only after every local change above has
            // been applied.
            result.CopyFrom(dic_result);
        }

    }
}
