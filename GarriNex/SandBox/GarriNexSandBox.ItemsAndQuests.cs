/*
 * Client-side request coroutines covering item use, chests, achievements, quests, daily-login
 * events, the event shop, the postbox and slot expansion. Each follows the same sequence: fill a
 * request dictionary, yield on SendReq with an empty reply dictionary, then update the shared
 * _user and character state only when the reply's "result" string is "ok". Most methods first take
 * the current character from _user.GetCurCharacter(), so a character must be selected before they
 * run. If a needed character or item is missing, the coroutine logs, stops before sending, and
 * leaves the caller's result dictionary unchanged. Otherwise the whole reply is copied into the
 * caller's result at the end, including non-ok results, so callers read success or failure from it
 * after the coroutine finishes.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using TelteLor;
using GarriNex.SandBox;
using Ionic.Zip;
using TelteLor.MiniJSON;
using TelteLor.UI;


namespace GarriNex.SandBox
{
    public partial class GarriNexSandBox : MonoBehaviour
    {
        /// <summary>
        /// Uses one stackable item through the server and mirrors the consumption locally. The item
        /// is found by uid in the current character's inventory and both uids are sent. On "ok" the
        /// count drops by one and the character is re-parsed from the reply's "_pc" entry. Run it
        /// with StartCoroutine or yield on it; result holds the reply only when the request was
        /// actually sent.
        /// </summary>
        IEnumerator _UsePotionV1Req(
            long item_uid,
            JsonDic result
        )
        {
            // dic carries the request fields. dic_result starts empty and is read only after
            // SendReq finishes, so the reply is expected to be written into it.
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            PlayerCharacter _pc = _user.GetCurCharacter();
            if (null == _pc)
            {
                UnityEngine.Debug.Log("use_potion_req : cur character is null");

                yield break;
            }

            // Looking the item up first means an unknown uid never reaches the server. The same
            // GameItem reference is decremented later, so it has to be the instance the inventory
            // holds.
            GameItem item = _pc.GetInventory().FindItemByUid(item_uid);
            if (null == item)
            {
                UnityEngine.Debug.LogError("item is null!!");

                yield break;
            }

            dic.Add("pc_uid", _pc.PcUid);
            dic.Add("item_uid", item_uid);

            // Yielding suspends this coroutine until SendReq finishes, so nothing below runs
            // before the reply is in dic_result.
            yield return SendReq("use_potion_req",
                                 dic,
                                 dic_result);

            if ("ok" == dic_result.GetString("result"))
            {
                // Example: a count of 3 becomes 2 and only the revision counter moves, while a
                // count of 1 becomes 0 and the item is erased. A count already at 0 would become
                // -1 and the item would stay, because only exactly zero triggers the erase.
                item.Count--;

                if (0 == item.Count)
                {
                    _pc.GetInventory().EraseItem(item);
                }
                else
                {
                    // revision is raised only when the item stays in the inventory; the erase
                    // branch does not touch it here.
                    _pc.GetInventory().revision++;
                }

                _pc.Parse(dic_result.GetDic("_pc"));
            }

            // Runs for every reply that arrived, ok or not, so callers must check result's
            // "result" key themselves.
            result.CopyFrom(dic_result);
        }

        /// <summary>
        /// Same lookup, send and local decrement as potion use, under the "use_exp_item_req"
        /// request. On "ok" this one also refreshes the user's achievements and, when the reply
        /// carries it, the event shop.
        /// </summary>
        IEnumerator _UseExpItemReq(
            long item_uid,
            JsonDic result
        )
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            PlayerCharacter _pc = _user.GetCurCharacter();
            if (null == _pc)
            {
                UnityEngine.Debug.Log("use_potion_req : cur character is null");

                yield break;
            }

            GameItem exp_item = _pc.GetInventory().FindItemByUid(item_uid);
            if (null == exp_item)
            {
                UnityEngine.Debug.LogError("exp_item is null!!");

                yield break;
            }

            dic.Add("pc_uid", _pc.PcUid);
            dic.Add("item_uid", item_uid);

            yield return SendReq("use_exp_item_req",
                                 dic,
                                 dic_result);

            if ("ok" == dic_result.GetString("result"))
            {
                // Example: with 2 items left the count becomes 1 and the revision rises; with 1
                // left the item is erased from the inventory.
                exp_item.Count--;

                if (0 == exp_item.Count)
                {
                    _pc.GetInventory().EraseItem(exp_item);
                }
                else
                {
                    _pc.GetInventory().revision++;
                }

                // The order on success is: character re-parse from "_pc", then the achievement
                // list from "_user_achievement", then the optional event shop data.
                _pc.Parse(dic_result.GetDic("_pc"));
                _user.OnUpdateUserAchievement(dic_result.GetArray("_user_achievement"));

                //이벤트 상점
                List<object> user_event_shop_data = dic_result.GetArray("_user_event_shop");
                // The event shop entry is optional in this reply. When it is absent the existing
                // shop data is left as it was.
                if (null != user_event_shop_data)
                {
                    _user.GetUserEventShop().Parse(user_event_shop_data);
                }
            }

            result.CopyFrom(dic_result);
        }

        /// <summary>
        /// Consumes one skill-reset item. On "ok" it logs an analytics event, decrements or erases
        /// the item, re-parses the character, and replaces its active skills from the reply.
        /// </summary>
        IEnumerator _UseResettingSkillItemReq(
            long item_uid,
            JsonDic result
        )
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            PlayerCharacter _pc = _user.GetCurCharacter();
            if (null == _pc)
            {
                UnityEngine.Debug.Log("use_potion_req : cur character is null");

                yield break;
            }

            GameItem reset_item = _pc.GetInventory().FindItemByUid(item_uid);
            if (null == reset_item)
            {
                UnityEngine.Debug.LogError("reset_item is null!!");

                yield break;
            }

            dic.Add("pc_uid", _pc.PcUid);
            dic.Add("item_uid", item_uid);

            yield return SendReq("use_resetting_skill_item_req",
                                 dic,
                                 dic_result);

            if ("ok" == dic_result.GetString("result"))
            {
                // The analytics event is built and logged only after the server has confirmed, and
                // before any local state changes.
                EventDesc event_desc = EventDescBuilder_Skill.Reset();
                UserDataAnalyzer.GetInstance().LogEvent(_user, event_desc);

                //스킬 초기화 가능 아이템 갯수 갱신
                reset_item.Count--;

                // Same rule as the other item uses: the item is erased only when the count lands
                // exactly on zero, otherwise the inventory revision is raised.
                if (0 == reset_item.Count)
                {
                    _pc.GetInventory().EraseItem(reset_item);
                }
                else
                {
                    _pc.GetInventory().revision++;
                }

                _pc.Parse(dic_result.GetDic("_pc"));
                // Active skills are updated from "_pc_skill_active" after the character re-parse,
                // so the skill list reflects the reset the server applied.
                _pc.GetSkillActive().Update(dic_result.GetArray("_pc_skill_active"));
            }

            result.CopyFrom(dic_result);
        }

        /// <summary>
        /// Consumes one time-service item. Only the item uid is sent, under the "_item_uid" key,
        /// and no character uid. The current character is still required because the item is looked
        /// up and decremented in its inventory.
        /// </summary>
        IEnumerator _UseTimeServiceItemReq(
            long item_uid,
            JsonDic result
        )
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            PlayerCharacter _pc = _user.GetCurCharacter();
            if (null == _pc)
            {
                UnityEngine.Debug.Log("pc is null");
                yield break;
            }

            GameItem gi = _pc.GetInventory().FindItemByUid(item_uid);
            if (null == gi)
            {
                UnityEngine.Debug.Log("gi is null");
                yield break;
            }

            dic.Add("_item_uid", item_uid);

            yield return SendReq("use_time_service_item_req",
                                 dic,
                                 dic_result);

            if ("ok" == dic_result.GetString("result"))
            {
                gi.Count--;

                if (0 == gi.Count)
                {
                    _pc.GetInventory().EraseItem(gi);
                }
                else
                {
                    _pc.GetInventory().revision++;
                }

                // On success the user's time-service data is parsed from "_user_time_service". The
                // character itself is not re-parsed in this handler.
                _user.GetUserTimeService().Parse(dic_result.GetArray("_user_time_service"));
            }

            result.CopyFrom(dic_result);
        }

        /// <summary>
        /// Loads the user's achievements with an empty request. There are three outcomes: "ok"
        /// passes the "_user_achievement" list to the user, "no data" passes null, and any other
        /// result calls no handler before the reply is copied out.
        /// </summary>
        IEnumerator _LoadUserAchievementReq(
            JsonDic result
        )
        {
            JsonDic dic = new JsonDic();

            JsonDic dic_result = new JsonDic();

            yield return SendReq("load_user_achievement_req",
                                 dic,
                                 dic_result);

            // Logs the whole reply as text on every call, whatever its result.
            UnityEngine.Debug.Log("load achievement result : " + dic_result.ConvertToString());

            if ("ok" == dic_result.GetString("result"))
            {
                List<object> user_achievement = dic_result.GetArray("_user_achievement");

                _user.OnLoadUserAchievementReq(user_achievement);
            }
            else if ("no data" == dic_result.GetString("result"))
            {
                // Passing null separates the "no data" case from a failed call, which leaves the
                // user object untouched.
                _user.OnLoadUserAchievementReq(null);
            }

            result.CopyFrom(dic_result);
        }

        /// <summary>
        /// Claims one achievement reward for the current character by sending the achievement id
        /// and the character uid. On "ok" it applies the achievement list and items, optionally
        /// applies guardian data, then overwrites exp, energy, gold, cash and friendship points
        /// from "achievement_result".
        /// </summary>
        IEnumerator _RewardUserAchievementReq(
            int achievement_ref_id,
            JsonDic result
        )
        {
            JsonDic dic = new JsonDic();

            JsonDic dic_result = new JsonDic();


            PlayerCharacter _pc = _user.GetCurCharacter();
            if (null == _pc)
            {
                UnityEngine.Debug.Log("reward_user_achievement_req : cur character is null");
                yield break;
            }

            dic.Add("achievement_ref_id", achievement_ref_id);
            dic.Add("pc_uid", _pc.PcUid);

            yield return SendReq("reward_user_achievement_req",
                                 dic,
                                 dic_result);

            UnityEngine.Debug.Log("reward achievement result : " + dic_result.ConvertToString());

            if ("ok" == dic_result.GetString("result"))
            {
                List<object> user_achievement = dic_result.GetArray("_user_achievement");
                List<object> items = dic_result.GetArray("_items");

                // Guardian slots and guardians are read and applied only when
                // VersionConfig.IsPatchApplied reports "renewal_achievement_reward"; otherwise
                // those reply keys are ignored. When they are applied, it happens before the
                // achievement and item update.
                if (VersionConfig.IsPatchApplied("renewal_achievement_reward"))
                {
                    List<object> user_guardian_slot = dic_result.GetArray("_user_guardian_slot");
                    List<object> guardians = dic_result.GetArray("_guardians");
                    _user.OnLoadUserGuardianSlot(user_guardian_slot, guardians);
                }

                _user.OnRewardUserAchievementReq(user_achievement, items);

                // These five values replace the local ones rather than adding to them. For
                // example, a reply gold of 5200 sets Gold to 5200 whatever it was before.
                JsonDic _rewarded_pc_achievement_result = dic_result.GetDic("achievement_result");
                _pc.Exp = _rewarded_pc_achievement_result.GetLong("pc_exp");
                _pc.Energy = _rewarded_pc_achievement_result.GetInt("energy");
                _user.Gold = _rewarded_pc_achievement_result.GetLong("gold");
                _user.Cash = _rewarded_pc_achievement_result.GetLong("cash");
                _user.FriendshipPoint = _rewarded_pc_achievement_result.GetInt("friendship_point");
            }
            else if ("no data" == dic_result.GetString("result"))
            {
                // "no data" calls the same handler with null for both lists and leaves every
                // currency untouched.
                _user.OnRewardUserAchievementReq(null, null);
            }

            result.CopyFrom(dic_result);
        }

        // 유저 퀘스트 정보
        IEnumerator _LoadUserQuestReq(
            JsonDic result
        )
        {
            // Sends no request fields. "ok" passes "_user_quest" to the user, "no data" passes
            // null, and any other result changes nothing before the reply is copied out.
            JsonDic dic = new JsonDic();

            JsonDic dic_result = new JsonDic();

            yield return SendReq("load_user_quest_req",
                                 dic,
                                 dic_result);

            if ("ok" == dic_result.GetString("result"))
            {
                List<object> user_quest = dic_result.GetArray("_user_quest");

                _user.OnLoadUserQuestReq(user_quest);
            }
            else if ("no data" == dic_result.GetString("result"))
            {
                _user.OnLoadUserQuestReq(null);
            }

            result.CopyFrom(dic_result);
        }

        // 유저의 퀘스트 진행 요청
        IEnumerator _UserQuestReadyReq(
            int quest_ref_id,
            JsonDic result
        )
        {
            // Needs no current character; it sends only the quest id and, on "ok", hands the
            // returned "_user_quest" list to the user's ready handler.
            JsonDic dic = new JsonDic();

            JsonDic dic_result = new JsonDic();

            dic.Add("quest_ref_id", quest_ref_id);

            yield return SendReq("user_quest_ready_req",
                                 dic,
                                 dic_result);

            if ("ok" == dic_result.GetString("result"))
            {
                List<object> user_quest = dic_result.GetArray("_user_quest");

                _user.OnUserQuestReadyReq(user_quest);
            }

            result.CopyFrom(dic_result);
        }

        // 유저의 퀘스트 수행 요청
        IEnumerator _UserQuestStartReq(
            int quest_ref_id,
            JsonDic result
        )
        {
            JsonDic dic = new JsonDic();

            JsonDic dic_result = new JsonDic();

            // The current character must exist for the request to go out, even though only
            // quest_ref_id is sent. On "ok" the quest list goes to the start handler.
            PlayerCharacter _pc = _user.GetCurCharacter();
            if (null == _pc)
            {
                UnityEngine.Debug.Log("user_quest_start_req : cur character is null");
                yield break;
            }

            dic.Add("quest_ref_id", quest_ref_id);

            yield return SendReq("user_quest_start_req",
                                 dic,
                                 dic_result);

            if ("ok" == dic_result.GetString("result"))
            {
                List<object> user_quest = dic_result.GetArray("_user_quest");

                _user.OnUserQuestStartReq(user_quest);
            }

            result.CopyFrom(dic_result);
        }

        // 서브 퀘스트 완료 요청
        IEnumerator _UserQuestCompleteSubReq(
            int quest_ref_id,
            int sequence,
            JsonDic result
        )
        {
            JsonDic dic = new JsonDic();

            JsonDic dic_result = new JsonDic();

            // Same character precondition as quest start. Without a character the request is never
            // sent and result stays untouched.
            PlayerCharacter _pc = _user.GetCurCharacter();
            if (null == _pc)
            {
                UnityEngine.Debug.Log("user_quest_complete_sub_req : cur character is null");
                yield break;
            }

            // Both the quest id and the sub-step sequence number are sent. The reply's quest list
            // is passed on only on "ok".
            dic.Add("quest_ref_id", quest_ref_id);
            dic.Add("sequence", sequence);

            yield return SendReq("user_quest_complete_sub_req",
                                 dic,
                                 dic_result);

            if ("ok" == dic_result.GetString("result"))
            {
                List<object> user_quest = dic_result.GetArray("_user_quest");

                _user.OnUserQuestCompleteSubReq(user_quest);
            }

            result.CopyFrom(dic_result);
        }

        // 메인 퀘스트 완료 요청
        IEnumerator _UserQuestCompleteMainReq(
            int quest_ref_id,
            int reward_slot_id,
            JsonDic result
        )
        {
            JsonDic dic = new JsonDic();

            JsonDic dic_result = new JsonDic();

            PlayerCharacter _pc = _user.GetCurCharacter();
            if (null == _pc)
            {
                UnityEngine.Debug.Log("user_quest_complete_main_req : cur character is null");
                yield break;
            }

            dic.Add("quest_ref_id", quest_ref_id);
            dic.Add("reward_slot_id", reward_slot_id);
            // Main completion also sends the chosen reward slot and the character uid; exp and
            // energy from the reward are written to this character.
            dic.Add("pc_uid", _pc.PcUid);

            yield return SendReq("user_quest_complete_main_req",
                                 dic,
                                 dic_result);

            if ("ok" == dic_result.GetString("result"))
            {
                List<object> user_quest = dic_result.GetArray("_user_quest");

                // Each reward part is optional, and only the parts present in reward_info are
                // applied. A reply carrying only gold_info and exp_info changes Gold and Exp and
                // leaves Cash and Energy as they were. The values are totals assigned directly,
                // not increments.
                JsonDic reward_info = dic_result.GetDic("reward_info");
                JsonDic gold_info = reward_info.GetDic("gold_info");
                JsonDic exp_info = reward_info.GetDic("exp_info");
                JsonDic cash_info = reward_info.GetDic("cash_info");
                JsonDic energy_info = reward_info.GetDic("energy_info");
                List<object> updated_item_list = reward_info.GetArray("updated_item_list");

                if (null != gold_info)
                {
                    _user.Gold = gold_info.GetLong("gold");
                }
                if (null != exp_info)
                {
                    _pc.Exp = exp_info.GetLong("exp");
                }
                if (null != cash_info)
                {
                    _user.Cash = cash_info.GetLong("cash");
                }
                if (null != energy_info)
                {
                    _pc.Energy = energy_info.GetInt("energy");
                }

                // Updated items go to the character first, and only afterwards is the quest list
                // handed to the user.
                if (null != updated_item_list)
                {
                    _pc.OnUserQuestReward(updated_item_list);
                }

                _user.OnUserQuestCompleteMainReq(user_quest);
            }

            result.CopyFrom(dic_result);
        }

        /// <summary>
        /// Opens a chest with a key item by sending both uids and the character uid. On "ok" the
        /// "_items" list and both uids go to the character's OnOpenChest, and the achievements are
        /// refreshed; no currency is applied in this handler.
        /// </summary>
        IEnumerator _OpenChestReq(
            long item_uid_chest,
            long item_uid_key,
            JsonDic result
        )
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            PlayerCharacter _pc = _user.GetCurCharacter();
            if (null == _pc)
            {
                UnityEngine.Debug.Log("open_chest_req : cur character is null");

                yield break;
            }

            dic.Add("pc_uid", _pc.PcUid);
            dic.Add("item_uid_chest", item_uid_chest);
            dic.Add("item_uid_key", item_uid_key);

            yield return SendReq("open_chest_req",
                                 dic,
                                 dic_result);

            if ("ok" == dic_result.GetString("result"))
            {
                List<object> items = dic_result.GetArray("_items");

                _pc.OnOpenChest(items,
                                item_uid_chest,
                                item_uid_key);

                _user.OnUpdateUserAchievement(dic_result.GetArray("_user_achievement"));
            }

            result.CopyFrom(dic_result);
        }

        /// <summary>
        /// Chest opening over "open_chest_v1_req". It differs from the unversioned call in reading
        /// dropped items from "dropped_item_list" and in adding gold, cash and friendship points
        /// from the reply.
        /// </summary>
        IEnumerator _OpenChestV1Req(
            long item_uid_chest,
            long item_uid_key,
            JsonDic result
        )
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            PlayerCharacter _pc = _user.GetCurCharacter();
            if (null == _pc)
            {
                UnityEngine.Debug.Log("open_chest_req : cur character is null");

                yield break;
            }

            dic.Add("pc_uid", _pc.PcUid);
            dic.Add("item_uid_chest", item_uid_chest);
            dic.Add("item_uid_key", item_uid_key);

            yield return SendReq("open_chest_v1_req",
                                 dic,
                                 dic_result);

            if ("ok" == dic_result.GetString("result"))
            {
                List<object> items = dic_result.GetArray("dropped_item_list");
                int gold = dic_result.GetInt("gold");
                int cash = dic_result.GetInt("cash");
                int friendship_point = dic_result.GetInt("friendship_point");

                // These amounts are added to the current totals, unlike the direct assignments in
                // the achievement and quest handlers. For example, Gold of 1000 with a reply gold
                // of 250 becomes 1250.
                _user.Gold += gold;
                _user.Cash += cash;
                _user.FriendshipPoint += friendship_point;

                // The drop list goes to the character together with both uids, so it can act on
                // the chest and key items by uid.
                _pc.OnOpenChestV1(items,
                                item_uid_chest,
                                item_uid_key);

                _user.OnUpdateUserAchievement(dic_result.GetArray("_user_achievement"));
            }

            result.CopyFrom(dic_result);
        }

        /// <summary>
        /// Opens a chest without a key. Only the chest uid is sent and passed on, with the same
        /// additive gold, cash and friendship handling as the V1 call.
        /// </summary>
        IEnumerator _OpenChestV2Req(
            long item_uid_chest,
            JsonDic result
        )
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            PlayerCharacter _pc = _user.GetCurCharacter();
            if (null == _pc)
            {
                UnityEngine.Debug.Log("open_chest_req : cur character is null");

                yield break;
            }

            dic.Add("pc_uid", _pc.PcUid);
            dic.Add("item_uid_chest", item_uid_chest);

            yield return SendReq("open_chest_v2_req",
                                 dic,
                                 dic_result);

            if ("ok" == dic_result.GetString("result"))
            {
                List<object> items = dic_result.GetArray("dropped_item_list");
                int gold = dic_result.GetInt("gold");
                int cash = dic_result.GetInt("cash");
                int friendship_point = dic_result.GetInt("friendship_point");

                _user.Gold += gold;
                _user.Cash += cash;
                _user.FriendshipPoint += friendship_point;

                // The character receives only the chest uid, since no key item takes part in this
                // request.
                _pc.OnOpenChestV2(items,
                                  item_uid_chest);

                _user.OnUpdateUserAchievement(dic_result.GetArray("_user_achievement"));
            }

            result.CopyFrom(dic_result);
        }

        /// <summary>
        /// Loads the daily-login event with an empty request. On "ok" the "_user_event_daily_login"
        /// list and the "rewarded" flag go to the user's daily-login handler.
        /// </summary>
        IEnumerator _LoadEventDailyLoginReq(
            JsonDic result
        )
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            yield return SendReq("load_event_daily_login_req",
                                 dic,
                                 dic_result);

            if ("ok" == dic_result.GetString("result"))
            {
                List<object> event_daily_login_context = dic_result.GetArray("_user_event_daily_login");
                bool rewarded = dic_result.GetBool("rewarded");

                _user.OnLoadEventDailyLoginReq(event_daily_login_context,
                                               rewarded);
            }

            result.CopyFrom(dic_result);
        }

        /// <summary>
        /// Reads the same reply keys and calls the same user handler as the unversioned call; the
        /// request is sent as "load_event_daily_login_v1_req".
        /// </summary>
        IEnumerator _LoadEventDailyLoginV1Req(
            JsonDic result
        )
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            yield return SendReq("load_event_daily_login_v1_req",
                                 dic,
                                 dic_result);

            if ("ok" == dic_result.GetString("result"))
            {
                List<object> event_daily_login_context = dic_result.GetArray("_user_event_daily_login");
                bool rewarded = dic_result.GetBool("rewarded");

                _user.OnLoadEventDailyLoginReq(event_daily_login_context,
                                               rewarded);
            }

            result.CopyFrom(dic_result);
        }

        /// <summary>
        /// This version's reply carries scalar fields instead of a list: the event id, the login
        /// count and the rewarded flag, passed to a separate V2 handler.
        /// </summary>
        IEnumerator _LoadEventDailyLoginV2Req(
            JsonDic result
        )
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            yield return SendReq("load_event_daily_login_v2_req",
                                 dic,
                                 dic_result);

            if ("ok" == dic_result.GetString("result"))
            {
                int event_ref_id = dic_result.GetInt("event_ref_id");
                int login_count = dic_result.GetInt("login_count");
                bool rewarded = dic_result.GetBool("rewarded");

                _user.OnLoadEventDailyLoginV2Req(event_ref_id,
                                                 login_count,
                                                 rewarded);
            }

            result.CopyFrom(dic_result);
        }

        /// <summary>
        /// Loads the user's event shop with an empty request. On "ok" the "_user_event_shop" array
        /// is parsed into the user's event shop object.
        /// </summary>
        IEnumerator _LoadUserEventShopReq(
            JsonDic result
        )
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            yield return SendReq("load_user_event_shop_req",
                                 dic,
                                 dic_result);

            if ("ok" == dic_result.GetString("result"))
            {
                List<object> array_user_event_shop = dic_result.GetArray("_user_event_shop");

                _user.GetUserEventShop().Parse(array_user_event_shop);
            }

            result.CopyFrom(dic_result);
        }

        /// <summary>
        /// Loads the postbox in the current language. A forced load sends -1 in place of the cached
        /// revision; otherwise the revision saved from the last successful load is sent.
        /// </summary>
        IEnumerator _LoadUserPostboxReq(
            bool force_load,
            JsonDic result
        )
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            dic.Add("revision_postbox_of_client",
                    force_load ? -1 : _user.RevisionPostbox);
            // The language is sent as the name of the enum value returned by
            // MultiLangTable.GetCurLanguage.
            dic.Add("language",
                    MultiLangTable.GetCurLanguage().ToString());

            yield return SendReq("load_user_postbox_req",
                                 dic,
                                 dic_result);

            if ("ok" == dic_result.GetString("result"))
            {
                List<object> _user_postbox = dic_result.GetArray("_user_postbox");

                // The reply's revision is stored before the messages are handed on, so the next
                // unforced call reports this revision.
                _user.RevisionPostbox = dic_result.GetInt("revision_postbox");
                _user.OnLoadUserPostbox(_user_postbox);
            }

            result.CopyFrom(dic_result);
        }

        /// <summary>
        /// Confirms one postbox message for the current character and applies its attachments.
        /// Currency, exp, energy and rp values replace the local totals, and items and guardians go
        /// to their handlers. The message is then removed from the local postbox.
        /// </summary>
        IEnumerator _ConfirmUserMessageReq(
            long message_uid,
            JsonDic result
        )
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            PlayerCharacter _pc = _user.GetCurCharacter();
            if (null == _pc)
            {
                UnityEngine.Debug.Log("confirm_user_message_req : cur character is null");
                yield break;
            }

            dic.Add("pc_uid", _pc.PcUid);
            dic.Add("message_uid", message_uid);

            yield return SendReq("confirm_user_message_req",
                                 dic,
                                 dic_result);

            if ("ok" == dic_result.GetString("result"))
            {
                JsonDic attachment_info = dic_result.GetDic("attachment_info");


                // The 0 initializer is always overwritten, because TryGetValue assigns its out
                // argument either way; the block runs only when the key is present.
                object gold = 0;
                if (attachment_info.TryGetValue("gold", out gold))
                {
                    _user.Gold = (long)Convert.ToDouble(gold);
                }

                object exp = 0;
                if (attachment_info.TryGetValue("exp", out exp))
                {
                    _pc.Exp = (long)Convert.ToDouble(exp);
                }

                object cash = 0;
                if (attachment_info.TryGetValue("cash", out cash))
                {
                    _user.Cash = (long)Convert.ToDouble(cash);
                }

                object energy = 0;
                if (attachment_info.TryGetValue("energy", out energy))
                {
                    _pc.Energy = (int)Convert.ToDouble(energy);
                }

                object rp = 0;
                if (attachment_info.TryGetValue("rp", out rp))
                {
                    // rp is the one attachment value written to the character's Rp field, again as
                    // a truncated total.
                    _pc.Rp = (int)Convert.ToDouble(rp);
                }

                object friendship_point = 0;
                if (attachment_info.TryGetValue("friendship_point", out friendship_point))
                {
                    _user.FriendshipPoint = (int)Convert.ToDouble(friendship_point);
                }

                object max_friendship_point = 0;
                if (attachment_info.TryGetValue("max_friendship_point", out max_friendship_point))
                {
                    _user.MaxFriendshipPoint = (int)Convert.ToDouble(max_friendship_point);
                }

                // The attachment items must be a List<object>; any other type makes this cast
                // throw InvalidCastException.
                object items = 0;
                if (attachment_info.TryGetValue("_items", out items))
                {
                    _pc.OnConfirmUserMessage((List<object>)items);
                }

                object guardians = 0;
                if (attachment_info.TryGetValue("_guardians", out guardians))
                {
                    _user.OnConfirmUserMessage((List<object>)guardians);
                }

                // The message is removed locally only after all attachments are applied, and only
                // on "ok".
                _user.OnUpdateUserAchievement(dic_result.GetArray("_user_achievement"));
                _user.GetUserPostbox().RemoveMessage(message_uid);
            }

            result.CopyFrom(dic_result);
        }

        /// <summary>
        /// Same request and currency handling as the unversioned confirm. The difference is that
        /// attached items are applied one by one through the inventory's UpdateItemV1 instead of
        /// being handed to the character as a list.
        /// </summary>
        IEnumerator _ConfirmUserMessageV1Req(
            long message_uid,
            JsonDic result
        )
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            PlayerCharacter _pc = _user.GetCurCharacter();
            if (null == _pc)
            {
                UnityEngine.Debug.Log("confirm_user_message_req : cur character is null");
                yield break;
            }

            dic.Add("pc_uid", _pc.PcUid);
            dic.Add("message_uid", message_uid);

            // Sends the same request name and fields as the unversioned method, so the server
            // reply is read the same way; only the item handling below differs.
            yield return SendReq("confirm_user_message_req",
                                 dic,
                                 dic_result);

            if ("ok" == dic_result.GetString("result"))
            {
                JsonDic attachment_info = dic_result.GetDic("attachment_info");

                object gold = 0;
                if (attachment_info.TryGetValue("gold", out gold))
                {
                    _user.Gold = (long)Convert.ToDouble(gold);
                }

                object exp = 0;
                if (attachment_info.TryGetValue("exp", out exp))
                {
                    _pc.Exp = (long)Convert.ToDouble(exp);
                }

                object cash = 0;
                if (attachment_info.TryGetValue("cash", out cash))
                {
                    _user.Cash = (long)Convert.ToDouble(cash);
                }

                object energy = 0;
                if (attachment_info.TryGetValue("energy", out energy))
                {
                    _pc.Energy = (int)Convert.ToDouble(energy);
                }

                object rp = 0;
                if (attachment_info.TryGetValue("rp", out rp))
                {
                    _pc.Rp = (int)Convert.ToDouble(rp);
                }

                object friendship_point = 0;
                if (attachment_info.TryGetValue("friendship_point", out friendship_point))
                {
                    _user.FriendshipPoint = (int)Convert.ToDouble(friendship_point);
                }

                object max_friendship_point = 0;
                if (attachment_info.TryGetValue("max_friendship_point", out max_friendship_point))
                {
                    _user.MaxFriendshipPoint = (int)Convert.ToDouble(max_friendship_point);
                }

                // GetArray is checked for null here, so a reply without "_items" simply skips the
                // item step.
                List<object> array_item = attachment_info.GetArray("_items");
                if (null != array_item)
                {
                    // The foreach casts each element to JsonDic, and an element of another type
                    // throws InvalidCastException. Each element is parsed into a fresh GameItem
                    // and passed to UpdateItemV1 separately.
                    foreach (JsonDic element in array_item)
                    {
                        GameItem gi = new GameItem();
                        gi.Parse(element);
                        _pc.GetInventory().UpdateItemV1(gi);
                    }
                }

                object guardians = 0;
                if (attachment_info.TryGetValue("_guardians", out guardians))
                {
                    _user.OnConfirmUserMessage((List<object>)guardians);
                }

                _user.OnUpdateUserAchievement(dic_result.GetArray("_user_achievement"));
                _user.GetUserPostbox().RemoveMessage(message_uid);
            }

            result.CopyFrom(dic_result);
        }

        /// <summary>
        /// Extends the user's storage with an empty request. On "ok" only the storage size is
        /// updated from the reply.
        /// </summary>
        IEnumerator _ExtendSlotOfUserStorageReq(
            JsonDic result
        )
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            yield return SendReq("extend_slot_of_user_storage_req",
                                 dic,
                                 dic_result);

            if ("ok" == dic_result.GetString("result"))
            {
                // The size arrives as an int and is narrowed to short. In an unchecked context a
                // value above 32767 wraps, so 40000 would become -25536.
                _user.StorageSize = (short)dic_result.GetInt("storage_size");
            }

            result.CopyFrom(dic_result);
        }

        /// <summary>
        /// Extends the current character's inventory by sending its uid. On "ok" the cash total is
        /// replaced from the reply and the inventory size is narrowed to short.
        /// </summary>
        IEnumerator _ExtendSlotOfPcInventoryReq(
            JsonDic result
        )
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();
            
            PlayerCharacter _pc = _user.GetCurCharacter();
            if (null == _pc)
            {
                UnityEngine.Debug.Log("extend_slot_of_pc_inventory_req : cur character is null");
                yield break;
            }

            dic.Add("pc_uid", _pc.PcUid);

            yield return SendReq("extend_slot_of_pc_inventory_req",
                                 dic,
                                 dic_result);

            if ("ok" == dic_result.GetString("result"))
            {
                _user.Cash = dic_result.GetLong("cash");
                _pc.InventorySize = (short)dic_result.GetInt("inventory_size");
            }

            result.CopyFrom(dic_result);
        }

        /// <summary>
        /// Extends the user's guardian slots with an empty request. On "ok" the cash total and the
        /// guardian slot count are replaced from the reply.
        /// </summary>
        IEnumerator _ExtendSlotOfUserGuardianReq(
            JsonDic result
        )
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();

            yield return SendReq("extend_slot_of_user_guardian_req",
                                 dic,
                                 dic_result);

            if ("ok" == dic_result.GetString("result"))
            {
                _user.Cash = dic_result.GetLong("cash");
                // The slot count is narrowed from int to short, with the same wrap above 32767 as
                // the other size fields.
                _user.GuardianSlotCount = (short)dic_result.GetInt("guardian_slot_count");
            }
            else if ("not enough money" == dic_result.GetString("result"))
            {
            }

            result.CopyFrom(dic_result);
        }
    }
}
