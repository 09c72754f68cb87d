/*
 * Client-side request coroutines for purchase delivery, user settings, coupons, app review, field
 * battles, PvP opponent loading and friend info. Each one fills a JsonDic request and yields on
 * SendReq. On an "ok" result string, it writes the response's values into the shared _user, the
 * current PlayerCharacter or _friends_info, then copies the whole response into the caller's
 * result dictionary. Public wrappers start the private coroutines with StartCoroutine and return
 * the Coroutine, so callers can yield on it and then read result. Field battle entry is either one
 * request or a two-step pair; finishing a battle snapshots values first so before-and-after
 * changes can be reported.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using TelteLor.MiniJSON;
using TelteLor;

namespace GarriNex.SandBox
{
    public partial class GarriNexSandBox : MonoBehaviour
    {
        // game purchase
        
        IEnumerator _PurchaseCash(JsonDic result
                            , string delivery_tx_id, string delivery_sequences, string delivery_receipt)
        {
            // Sends the store delivery identifiers for the current character. On "ok" it reloads
            // user game data, then the package items, then the time services. The response is
            // copied into result whether or not the server accepted the delivery.
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();
            
            PlayerCharacter _pc = _user.GetCurCharacter();
            // With no current character the coroutine ends before any request is sent, so result
            // stays exactly as the caller passed it.
            if (_pc == null) {
                Debug.Log("deliver_item_req : cur character is null");
                yield break;
            }
            
            dic.Add("pc_uid", _pc.PcUid);
            dic.Add("delivery_tx_id", delivery_tx_id);
            dic.Add("delivery_sequences", delivery_sequences);
            dic.Add("delivery_receipt", delivery_receipt);
            
            // SendReq fills dic_result in place; it is only read after this yield returns.
            yield return SendReq("deliver_item_req", dic, dic_result);
            
            if( "ok" == dic_result.GetString("result") ) {
                _user.OnLoadUser( dic_result.GetArray("_user_game") );
                _pc.OnLoadAdditioanlItem( dic_result.GetArray("package_item") );
                
                List<object> time_service = dic_result.GetArray("_user_time_service");
                // The time service array may be absent from the response, and Update is skipped in
                // that case.
                if (time_service != null) {
                    _user.GetUserTimeService().Update(time_service);
                }
            }
            
            result.CopyFrom(dic_result);
        }
        

        IEnumerator _PurchaseCashV2(JsonDic result
                            , string delivery_tx_id, string delivery_sequences, string delivery_receipt)
        {
            // Same delivery request as _PurchaseCash, with three differences: package items are
            // applied before user game data, event shop state is parsed, and the time service
            // array goes to Update without a null check.
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            PlayerCharacter _pc = _user.GetCurCharacter();
            if (_pc == null) {
                Debug.Log("deliver_item_req : cur character is null");
                yield break;
            }

            dic.Add("pc_uid", _pc.PcUid);
            dic.Add("delivery_tx_id", delivery_tx_id);
            dic.Add("delivery_sequences", delivery_sequences);
            dic.Add("delivery_receipt", delivery_receipt);

            yield return SendReq("deliver_item_req", dic, dic_result);

            // Only an exact "ok" string applies local changes; any other result value still
            // reaches the caller through result.
            if( "ok" == dic_result.GetString("result") ) {
                _pc.OnLoadAdditioanlItem( dic_result.GetArray("package_item") );
                _user.OnLoadUser( dic_result.GetArray("_user_game") );
                _user.GetUserEventShop().Parse(dic_result.GetArray("_user_event_shop"));
                    
                List<object> time_service = dic_result.GetArray("_user_time_service");
                _user.GetUserTimeService().Update(time_service);
            }

            result.CopyFrom(dic_result);
        }


        // etc

        IEnumerator _SaveUserConfigReq(string config, JsonDic result)
        {
            // Sends the config string and stores it on _user only after the server accepts it, so
            // a failed save leaves the local copy at its previous value.
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            dic.Add("config", config);

            yield return SendReq("save_user_config_req", dic, dic_result);

            if( "ok" == dic_result.GetString("result") ) {
                _user.Config = config;
            }

            result.CopyFrom(dic_result);
        }

        IEnumerator _SaveUserTutorialReq(string tutorial_data, JsonDic result)
        {
            // Works like the config save: the local TutorialData changes only on an "ok" response,
            // and the response is always copied to result.
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            dic.Add("tutorial_data", tutorial_data);

            yield return SendReq("save_user_tutorial_req", dic, dic_result);

            if( "ok" == dic_result.GetString("result") ) {
                _user.TutorialData = tutorial_data;
            }

            result.CopyFrom(dic_result);
        }
        
        IEnumerator _UseCouponReq( int coupon_type, string coupon_id, JsonDic result)
        {
            // Redeems a coupon of the given type and id. On success it waits for a post box reload
            // before finishing, so the caller sees the refreshed post box once it resumes.
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();
            dic.Add("coupon_type", coupon_type);
            dic.Add("coupon_id", coupon_id);

            yield return SendReq("use_coupon_req", dic, dic_result);

            if( "ok" == dic_result.GetString("result") ) {

                // The reload's own response stays in this local dictionary and is discarded; only
                // the coupon response is copied into result.
                JsonDic result_load_user_post_box = new JsonDic();
                yield return LoadUserPostboxReq(true, result_load_user_post_box);

            }

            result.CopyFrom(dic_result);
        }
        
        
        IEnumerator _ReviewAppReq( JsonDic result)
        {
            // Reports an app review with an empty request body. On success it marks the user as
            // reviewed and replaces the local cash with the server's balance instead of adding a
            // reward to it.
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();
            yield return SendReq("review_app_req", dic, dic_result);

            if( "ok" == dic_result.GetString("result") ) {
                _user.UserAppReviewed = true;
                _user.Cash = dic_result.GetLong("cash");
            }

            result.CopyFrom(dic_result);            
        }

        // in field

        public Coroutine LoadFieldBattleInfoReq(JsonDic result)
        {
            // The wrapper only starts the coroutine. result is filled when the returned Coroutine
            // finishes, so callers must yield on it before reading result.
            return StartCoroutine( _LoadFieldBattleInfoReq(result) );
        }

        public Coroutine LoadFieldBattleClearedReq(JsonDic result)
        {
            return StartCoroutine( _LoadFieldBattleClearedReq(result) );
        }

        public Coroutine StartFieldBattleReq(
                            int map_ref_id
                            , int team_type
                            , string team_member_account_id
                            , string team_member_account_type
                            , int team_member_uid
                            , JsonDic result)
        {
            // Arguments are forwarded unchanged to the single-request entry, which sends them
            // along with the current character's uid.
            return StartCoroutine( 
                _StartFieldBattleReq(
                    map_ref_id
                    , team_type
                    , team_member_account_id
                    , team_member_account_type
                    , team_member_uid
                    , result) );
        }

        public Coroutine StartFieldBattleV2Step1Req(
                            int map_ref_id
                            , int team_type
                            , string team_member_account_id
                            , string team_member_account_type
                            , int team_member_uid
                            , JsonDic result)
        {
            // First half of the two-step entry; it applies only battle and monster info, leaving
            // energy, RP and team to step 2.
            return StartCoroutine( 
                _StartFieldBattleV2Step1Req(
                    map_ref_id
                    , team_type
                    , team_member_account_id
                    , team_member_account_type
                    , team_member_uid
                    , result) );
        }

        public Coroutine StartFieldBattleV2Step2Req(
                            int map_ref_id
                            , int team_type
                            , string team_member_account_id
                            , string team_member_account_type
                            , int team_member_uid
                            , JsonDic result)
        {
            // Takes the same arguments as step 1 and applies energy, RP, friendship and team info
            // from its own response.
            return StartCoroutine( 
                _StartFieldBattleV2Step2Req(
                    map_ref_id
                    , team_type
                    , team_member_account_id
                    , team_member_account_type
                    , team_member_uid
                    , result) );
        }
        
        public Coroutine FieldBattleFinishedReq(int cleared_turn, JsonDic result)
        {
            // cleared_turn is sent as is with the current character's uid; the finish coroutine
            // does all result handling.
            return StartCoroutine( _FieldBattleFinishedReq(cleared_turn, result) );
        }
        
        public Coroutine FieldBattleAbandonedReq(JsonDic result)
        {
            // Abandoning sends only the current character's uid.
            return StartCoroutine( _FieldBattleAbandonedReq(result) );
        }

        public Coroutine LoadFriendInfoPlayerCharactersReq(
                                    string friend_account_id
                                    , string friend_account_type
                                    , JsonDic result)
        {
            // Loads a friend's characters into _friends_info and sets that friend's energy and
            // messaging flags.
            return StartCoroutine( _LoadFriendInfoPlayerCharactersReq(
                                        friend_account_id
                                        , friend_account_type
                                        , result) );
        }

        public Coroutine LoadFriendInfoEquipReq(string friend_account_id
                                                , string friend_account_type
                                                , int friend_pc_uid
                                                , JsonDic result)
        {
            return StartCoroutine( _LoadFriendInfoEquipReq(friend_account_id
                                                            , friend_account_type
                                                            , friend_pc_uid
                                                            , result) );
        }

        public Coroutine LoadFriendInfoSkillActiveReq(string friend_account_id
                                                        , string friend_account_type
                                                        , int friend_pc_uid
                                                        , JsonDic result)
        {
            return StartCoroutine( _LoadFriendInfoSkillActiveReq(friend_account_id
                                                                , friend_account_type
                                                                , friend_pc_uid
                                                                , result) );
        }
        public Coroutine LoadFriendInfoGuardianLeaderReq(
                                    string friend_account_id
                                    , string friend_account_type
                                    , JsonDic result)
        {
            return StartCoroutine( _LoadFriendInfoGuardianLeaderReq(
                                        friend_account_id
                                        , friend_account_type
                                        , result) );
        }

        public Coroutine LoadFriendInfoGuardiansReq(
                                string friend_account_id
                                , string friend_account_type
                                , JsonDic result)
        {
            return StartCoroutine( _LoadFriendInfoGuardiansReq(
                                        friend_account_id
                                        , friend_account_type
                                        , result) );
        }

        public Coroutine LoadFriendInfoJoinBattleTimeReq(JsonDic result)
        {
            return StartCoroutine( _LoadFriendInfoJoinBattleTimeReq(result) );
        }

        public Coroutine LoadUserBattleInfo(long battle_id, JsonDic result)
        {
            // Loads one PvP battle by id; when pvp_simulation is on, it also seeds the battle
            // randomness from the response.
            return StartCoroutine( _LoadUserBattleInfo(battle_id, result) );
        }

        public Coroutine LoadUserBattleInfoByAccount(
                            string opponent_account_id
                            , string opponent_account_type
                            , JsonDic result)
        {
            // Looks up an opponent by account instead of by battle id; unlike LoadUserBattleInfo,
            // it never touches the random seed.
            return StartCoroutine( _LoadUserBattleInfoByAccount(opponent_account_id, opponent_account_type, result) );
        }

        public Coroutine LoadUserStageConstraintsReq(JsonDic result)
        {
            return StartCoroutine( _LoadUserStageConstraintsReq(result) );
        }

        public Coroutine RechargeUserStageEntranceCountReq(int map_type, JsonDic result)
        {
            return StartCoroutine( _RechargeUserStageEntranceCountReq(map_type, result) );
        }

        public Coroutine ExtendUserStageEntranceMaxCountReq(long item_uid, JsonDic result)
        {
            return StartCoroutine( _ExtendUserStageEntranceMaxCountReq(item_uid, result) );
        }

        IEnumerator _LoadFieldBattleInfoReq(JsonDic result)
        {
            // Sends an empty request; the server decides what to return from the session alone.
            var dic = new JsonDic();
            var dic_result = new JsonDic();

            yield return SendReq("load_field_battle_info_req", dic, dic_result);

            if("ok" == dic_result.GetString("result")) {
                // The array under _user_field_battle_info is handed to _user as is, with no null
                // check here.
                List<object> field_battle_info = dic_result.GetArray("_user_field_battle_info");
                _user.OnLoadFieldBattleInfoReq( field_battle_info );
            }

            result.CopyFrom(dic_result);
        }

        IEnumerator _LoadFieldBattleClearedReq(JsonDic result)
        {
            var dic = new JsonDic();
            var dic_result = new JsonDic();

            yield return SendReq("load_field_battle_cleared_req", dic, dic_result);

            if("ok" == dic_result.GetString("result")) {
                // The cleared-state array is handed to _user without inspection, as in the info
                // load above.
                List<object> field_battle_cleared = dic_result.GetArray("_user_field_battle_cleared");
                _user.OnLoadFieldBattleClearedReq( field_battle_cleared );
            }

            result.CopyFrom(dic_result);
        }

        IEnumerator _StartFieldBattleReq(
            int _map_ref_id
            , int _team_type
            , string _team_member_account_id
            , string _team_member_account_type
            , int _team_member_uid
            , JsonDic result)
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            // Without a current character no request is sent and result is left untouched, so the
            // caller cannot tell this case apart from a request still in progress.
            PlayerCharacter _pc = _user.GetCurCharacter();
            if (_pc == null) {
                Debug.Log("start_field_battle_req : cur character is null");
                yield break;
            }

            dic.Add("pc_uid", _pc.PcUid);
            dic.Add("map_ref_id", _map_ref_id);
            dic.Add("team_type", _team_type);
            dic.Add("team_member_account_id", _team_member_account_id);
            dic.Add("team_member_account_type", _team_member_account_type);
            dic.Add("team_member_uid", _team_member_uid);

            yield return SendReq("start_field_battle_req", dic, dic_result);

            if( "ok" == dic_result.GetString("result") ) {
                // An "ok" response must hold energy_info, rp_info and team_info dictionaries;
                // their getters are used below without null checks.
                List<object> field_battle_info = dic_result.GetArray("_user_field_battle_info");
                List<object> field_monster_info = dic_result.GetArray("_field_monster_info");
                JsonDic energy_info = dic_result.GetDic("energy_info");
                JsonDic rp_info = dic_result.GetDic("rp_info");
                JsonDic team_info = dic_result.GetDic("team_info");

                // Friendship points are replaced with the server's total, not incremented.
                instance.GetGameUserInfo().FriendshipPoint = dic_result.GetInt("friendship_point");
                _pc.Energy = energy_info.GetInt("energy");
                // An unparsable timestamp makes DateTime.Parse throw, which ends the coroutine
                // after Energy is already written and before team info or result are applied.
                _pc.LastEnergyChargedTime = DateTime.Parse( energy_info.GetString("last_energy_charged_time") );
                _pc.Rp = rp_info.GetInt("rp");
                _pc.LastRpChargedTime = DateTime.Parse( rp_info.GetString("last_rp_charged_time") );

                // The character counters are set before this call, so _user sees the post-entry
                // energy and RP when it sets up the battle.
                _user.OnStartFieldBattleReq(field_battle_info, field_monster_info, team_info);
                _user.OnUpdateUserAchievement(dic_result.GetArray("_user_achievement"));
            }
            else if( "not enough energy" == dic_result.GetString("result")) {
                Debug.Log("cannot enter dungeon, not enough energy");
            }

            result.CopyFrom(dic_result);
        }

        IEnumerator _StartFieldBattleV2Step1Req(
            int _map_ref_id
            , int _team_type
            , string _team_member_account_id
            , string _team_member_account_type
            , int _team_member_uid
            , JsonDic result)
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            // Step 1 still requires a current character, because its uid is part of the request.
            PlayerCharacter _pc = _user.GetCurCharacter();
            if (_pc == null) {
                Debug.Log("start_field_battle_v2_step1_req : cur character is null");
                yield break;
            }

            dic.Add("pc_uid", _pc.PcUid);
            dic.Add("map_ref_id", _map_ref_id);
            dic.Add("team_type", _team_type);
            dic.Add("team_member_account_id", _team_member_account_id);
            dic.Add("team_member_account_type", _team_member_account_type);
            dic.Add("team_member_uid", _team_member_uid);

            yield return SendReq("start_field_battle_v2_step1_req", dic, dic_result);

            // Step 1 applies only battle and monster info; energy and RP are left unchanged until
            // step 2 succeeds.
            if( "ok" == dic_result.GetString("result") ) {
                List<object> field_battle_info = dic_result.GetArray("_user_field_battle_info");
                List<object> field_monster_info = dic_result.GetArray("_field_monster_info");
                
                _user.OnStartFieldBattleV2Step1Req(field_battle_info, field_monster_info);
            }
            else if( "not enough energy" == dic_result.GetString("result")) {
                Debug.Log("cannot enter dungeon, not enough energy");
            }

            result.CopyFrom(dic_result);
        }

        IEnumerator _StartFieldBattleV2Step2Req(
            int _map_ref_id
            , int _team_type
            , string _team_member_account_id
            , string _team_member_account_type
            , int _team_member_uid
            , JsonDic result)
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            PlayerCharacter _pc = _user.GetCurCharacter();
            if (_pc == null) {
                Debug.Log("start_field_battle_v2_step2_req : cur character is null");
                yield break;
            }

            dic.Add("pc_uid", _pc.PcUid);
            dic.Add("map_ref_id", _map_ref_id);
            dic.Add("team_type", _team_type);
            dic.Add("team_member_account_id", _team_member_account_id);
            dic.Add("team_member_account_type", _team_member_account_type);
            dic.Add("team_member_uid", _team_member_uid);

            yield return SendReq("start_field_battle_v2_step2_req", dic, dic_result);

            // Step 2 applies the entry costs: energy, RP, their charge timestamps, the friendship
            // total and team info.
            if( "ok" == dic_result.GetString("result") ) {
                JsonDic energy_info = dic_result.GetDic("energy_info");
                JsonDic rp_info = dic_result.GetDic("rp_info");
                JsonDic team_info = dic_result.GetDic("team_info");

                // Friendship here is written to _user directly, whereas the single-request entry
                // writes it through instance.GetGameUserInfo().
                _user.FriendshipPoint = dic_result.GetInt("friendship_point");
                _pc.Energy = energy_info.GetInt("energy");
                _pc.LastEnergyChargedTime = DateTime.Parse( energy_info.GetString("last_energy_charged_time") );
                _pc.Rp = rp_info.GetInt("rp");
                _pc.LastRpChargedTime = DateTime.Parse( rp_info.GetString("last_rp_charged_time") );

                // Team info goes to _user only after the character's counters are updated,
                // matching the order used by the single-request entry.
                _user.OnStartFieldBattleV2Step2Req(team_info);
                _user.OnUpdateUserAchievement(dic_result.GetArray("_user_achievement"));
            }
            else if( "not enough energy" == dic_result.GetString("result")) {
                Debug.Log("cannot enter dungeon, not enough energy");
            }

            result.CopyFrom(dic_result);
        }

        IEnumerator _FieldBattleFinishedReq(int cleared_turn, JsonDic result)
        {
            // Reports a finished battle with the turn it was cleared on. On success it overwrites
            // the user and character totals, then passes old/new pairs and differences to
            // OnFieldBattleFinishedReq, along with drops and guardian data.
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            PlayerCharacter _pc = _user.GetCurCharacter();
            if (_pc == null) {
                Debug.Log("field_battle_finished_req : cur character is null");
                yield break;
            }

            dic.Add("pc_uid", _pc.PcUid);
            dic.Add("cleared_turn", cleared_turn);

            yield return SendReq("field_battle_finished_req", dic, dic_result);

            if( "ok" == dic_result.GetString("result") ) {
                List<object> user_field_battle_cleared = dic_result.GetArray("_user_field_battle_cleared");
                List<object> dropped_item_list = dic_result.GetArray("dropped_item_list");
                List<object> updated_item_list = dic_result.GetArray("updated_item_list");
                List<object> item_count = null;
                // item_count is read only when the "improve_enchant" patch is applied; otherwise
                // null is passed on to _user.
                if (VersionConfig.IsPatchApplied("improve_enchant")) {
                    item_count = dic_result.GetArray("item_count");
                }
                List<object> guardian_slot = dic_result.GetArray("_user_guardian_slot");
                List<object> guardians = dic_result.GetArray("_guardians");
                
                //경험치/레벨업전후비교
                long gold_old = _user.Gold;
                // Every value read here must be taken before the assignments below, because those
                // replace each field with the server's absolute total.
                long exp_old = _pc.Exp;
                short level_old = _pc.Level;
                // The level data figures are read again after the level is updated, so a garrinex
                // shows as a change in cost, attack, HP and maximum energy.
                int cost_old = _pc.GetLevelData().guardian_cost;
                // The old attack, HP and energy maxima come from the level data for the pre-update
                // level.
                int attack_old = _pc.GetLevelData().max_attack;
                int hp_old = _pc.GetLevelData().hp;
                int energy_old = _pc.GetLevelData().max_energy;
                long cash_old = _user.Cash;
                int friendship_old = _user.FriendshipPoint;
                
                // These are totals, not increments. For example, if gold is 1000 locally and
                // user_gold is 1250, Gold becomes 1250 and a gain of 250 is passed on below.
                _user.Gold = dic_result.GetLong("user_gold");
                _user.Cash = dic_result.GetLong("cash");
                _user.FriendshipPoint = dic_result.GetInt("friendship_point");
                _pc.Exp = dic_result.GetLong("pc_exp");
                // pc_level is read as an int and narrowed to short, which is the type of Level.
                _pc.Level = (short)dic_result.GetInt("pc_level");
                _pc.Hp = dic_result.GetInt("pc_hp");
                _pc.Energy = dic_result.GetInt("pc_energy");
                _pc.Rp = dic_result.GetInt("rp");
                _pc.PassiveSkillPoint = dic_result.GetInt("pc_passive_skill_point");
                
                List<object> user_event_shop_data = dic_result.GetArray("_user_event_shop");
                // Event shop data is optional in this response and is parsed only when present.
                if (user_event_shop_data != null) {
                	_user.GetUserEventShop().Parse(user_event_shop_data);
                }
                
                UserTimeServiceData user_exp_time_service = _user.GetUserTimeService().GetTimeService_Exp();
                // A ratio is updated only when a matching time service already exists locally;
                // otherwise exp_ratio and gold_ratio are ignored.
                if (user_exp_time_service != null) {
                    user_exp_time_service.ratio = dic_result.GetDouble("exp_ratio");
                }
                UserTimeServiceData user_gold_time_service = _user.GetUserTimeService().GetTimeService_Gold();
                if (user_gold_time_service != null) {
                    user_gold_time_service.ratio = dic_result.GetDouble("gold_ratio");
                }
                
                // Updated items go to the character before the user handler runs, so that handler
                // sees the character's current items.
                _pc.OnFieldBattleFinishedReq(updated_item_list);
                // Level-dependent values are read again after Level is set, so an unchanged level
                // gives equal old and new pairs. Gold, cash and friendship are passed as
                // differences; for example, cash 50 before and 80 after gives 30.
                _user.OnFieldBattleFinishedReq(
                    user_field_battle_cleared
                    , dropped_item_list
                    , item_count
                    , _user.Gold-gold_old
                    , exp_old, _pc.Exp
                    , level_old, _pc.Level
                    , cost_old, _pc.GetLevelData().guardian_cost
                    , attack_old, _pc.GetLevelData().max_attack
                    , hp_old, _pc.GetLevelData().hp
                    , energy_old, _pc.GetLevelData().max_energy
                    , _user.Cash - cash_old
                    , _user.FriendshipPoint - friendship_old
                    , guardian_slot
                    , guardians);
                // Achievement updates are applied after the battle result has been recorded on
                // _user.
                _user.OnUpdateUserAchievement(dic_result.GetArray("_user_achievement"));

                if (VersionConfig.IsPatchApplied("goblin_shop")) {
                    // The goblin shop product groups and the bought info are parsed together only
                    // when that patch is applied.
                    List<object> shop_data = dic_result.GetArray("_pc_goblin_shop_product_group");
                    List<object> bought_data = dic_result.GetArray("_pc_goblin_shop_bought_info");
                    _pc.GetGoblinShop().Parse(shop_data, bought_data);
                }

                // Raid battle info is reloaded only when the response's intruded value equals 1.
                if (dic_result.GetInt("intruded") == 1) {
                    _user.OnLoadRaidBattleInfoReq(dic_result.GetArray("_user_raid_battle_info"));
                }

                if (VersionConfig.IsPatchApplied("stage_constraints")) {
                    // Stage constraints are refreshed from this response only when the
                    // "stage_constraints" patch is applied; the abandon path does the same.
                    List<object> user_stage_constraints = dic_result.GetArray("user_stage_constraints");
                    _user.OnLoadUserStageConstraints(user_stage_constraints);
                }
            }
            
            result.CopyFrom(dic_result);
        }

        IEnumerator _FieldBattleAbandonedReq(JsonDic result)
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            // As with the finish request, nothing is sent without a current character.
            PlayerCharacter _pc = _user.GetCurCharacter();
            if (_pc == null) {
                Debug.Log("field_battle_finished_req : cur character is null");
                yield break;
            }

            dic.Add("pc_uid", _pc.PcUid);

            yield return SendReq("field_battle_abandoned_req", dic, dic_result);

            if( "ok" == dic_result.GetString("result") ) {
                // The local abandon handler runs only after the server confirms, so a failed
                // request keeps the local battle state.
                _user.OnFieldBattleAbandonedReq();

                if (VersionConfig.IsPatchApplied("stage_constraints")) {
                    List<object> user_stage_constraints = dic_result.GetArray("user_stage_constraints");
                    _user.OnLoadUserStageConstraints(user_stage_constraints);
                }
            }
            
            result.CopyFrom(dic_result);
        }

        IEnumerator _LoadUserBattleInfo(long battle_id, JsonDic result)
        {
            // Requests a stored PvP battle by id and loads the opponent's character, equipment,
            // skills and guardians into _friends_info.
            JsonDic dic = new JsonDic();
            dic.Add("battle_id", battle_id);

            JsonDic dic_result = new JsonDic();
            yield return SendReq("load_pvp_battle_info_req", dic, dic_result);

            if( dic_result.GetString("result") == "ok") {
                // With pvp_simulation on, the server seed is stored, the battle recorder sequence
                // is reset to 1, and BattleManager.InitSeed is called, in that order.
                if (ContentConfig.pvp_simulation) {
                    int seed = dic_result.GetInt("seed");
                    instance.GetGameUserInfo().RandomSeed = seed;
                    instance.GetGameUserInfo().BattleRecorder.Sequence = 1;
                    BattleManager.InitSeed();
                }
                
                // The opponent_battle_info and pc dictionaries are used without null checks, so an
                // "ok" response must contain both.
                JsonDic dic_opponent_battle_info = dic_result.GetDic("opponent_battle_info");

                JsonDic dic_pc = dic_opponent_battle_info.GetDic("pc");
                // The opponent is keyed by the account id and type in the response, not by
                // anything in the request.
                string account_id = dic_pc.GetString("account_id");
                string account_type = dic_pc.GetString("account_type");
                int pc_uid = dic_pc.GetInt("pc_uid");
                _friends_info.ParsePlayerCharacter( dic_pc, account_id, account_type);

                List<object> array_equips = dic_opponent_battle_info.GetArray("equips");
                List<object> array_items = dic_opponent_battle_info.GetArray("items");
                _friends_info.ParseEquip(account_id, account_type, pc_uid, array_equips, array_items);

                List<object> array_skill_selected = dic_opponent_battle_info.GetArray("skill_selected");
                List<object> array_skill_active = dic_opponent_battle_info.GetArray("skill_active");
                // ParseSkillActive takes the active skills before the selected ones, the reverse
                // of the order they are read here.
                _friends_info.ParseSkillActive( account_id, account_type, pc_uid, array_skill_active, array_skill_selected );
                
                List<object> array_guardians = dic_opponent_battle_info.GetArray("guardians");
                _friends_info.ParseGuardians( account_id, account_type, array_guardians);
            }

            result.CopyFrom(dic_result);
        }

        IEnumerator _LoadUserBattleInfoByAccount(
                                    string opponent_account_id
                                    , string opponent_account_type
                                    , JsonDic result)
        {
            // Sends the opponent's account pair; on success the response is parsed exactly as in
            // _LoadUserBattleInfo, minus the seed handling.
            JsonDic dic = new JsonDic();
            dic.Add("opponent_account_id", opponent_account_id);
            dic.Add("opponent_account_type", opponent_account_type);

            JsonDic dic_result = new JsonDic();
            yield return SendReq("load_pvp_battle_info_by_account_req", dic, dic_result);

            if( dic_result.GetString("result") == "ok") {
                JsonDic dic_opponent_battle_info = dic_result.GetDic("opponent_battle_info");

                JsonDic dic_pc = dic_opponent_battle_info.GetDic("pc");
                string account_id = dic_pc.GetString("account_id");
                string account_type = dic_pc.GetString("account_type");
                int pc_uid = dic_pc.GetInt("pc_uid");
                _friends_info.ParsePlayerCharacter( dic_pc, account_id, account_type);

                List<object> array_equips = dic_opponent_battle_info.GetArray("equips");
                List<object> array_items = dic_opponent_battle_info.GetArray("items");
                _friends_info.ParseEquip(account_id, account_type, pc_uid, array_equips, array_items);

                List<object> array_skill_selected = dic_opponent_battle_info.GetArray("skill_selected");
                List<object> array_skill_active = dic_opponent_battle_info.GetArray("skill_active");
                _friends_info.ParseSkillActive( account_id, account_type, pc_uid, array_skill_active, array_skill_selected );
                
                List<object> array_guardians = dic_opponent_battle_info.GetArray("guardians");
                _friends_info.ParseGuardians( account_id, account_type, array_guardians);
            }

            result.CopyFrom(dic_result);
        }

        IEnumerator _LoadFriendInfoPlayerCharactersReq(
                                    string friend_account_id
                                    , string friend_account_type
                                    , JsonDic result)
        {
            // Loads a friend's characters, then sets on the stored character whether energy can be
            // sent and whether messages can be sent.
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            dic.Add("friend_account_id", friend_account_id);
            dic.Add("friend_account_type", friend_account_type);

            yield return SendReq("load_friend_info_player_characters_req", dic, dic_result);

            if( "ok" == dic_result.GetString("result") ) {
                List<object> friend_player_characters = dic_result.GetArray("_pc");
                _friends_info.ParsePlayerCharacters(friend_player_characters, friend_account_id, friend_account_type);

                // The lookup key joins account id and type with a colon; for example, id "a1" and
                // type "g" give "a1:g".
                string friend_pc_key = string.Format("{0}:{1}", friend_account_id, friend_account_type);
                int can_send_energy = dic_result.GetInt("can_send_energy");
                PlayerCharacter friend_pc = _friends_info.GetPlayerCharacter(friend_pc_key);
                // friend_pc is used without a null check, so the lookup must find a character
                // stored under this key. can_send_energy counts as true only when it equals
                // exactly 1.
                friend_pc.CanSendEnergy = (can_send_energy == 1) ? (true) : (false);

                string friend_config = dic_result.GetString("config");

                
                // An empty friend config leaves messaging allowed. A non-empty config is
                // deserialized, and only a "kakao" value of 0 turns messaging off.
                if(friend_config.Length > 0)
                {
                    // The config string must deserialize to a JSON object; the as-cast is followed
                    // by GetInt without a null check.
                    JsonDic dic_config = Json.Deserialize(friend_config) as JsonDic;                                        
                    int kakao = dic_config.GetInt("kakao");
                    
                    if(kakao == 0)
                    {
                        friend_pc.CanSendKakaoMessage = false;
                    }
                    else
                    {
                        friend_pc.CanSendKakaoMessage = true;
                    }                    
                }
                else
                {
                    friend_pc.CanSendKakaoMessage = true;
                }
            }

            // The full response is copied to result, so callers can read keys such as
            // can_send_energy and config themselves.
            result.CopyFrom(dic_result);
        }
    }
}
