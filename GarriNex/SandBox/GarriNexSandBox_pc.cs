/*
 * Coroutines that send the current player character's skill, shop, crafting and potion actions to
 * the server and apply the replies to the local user and character models. Each one builds a
 * JsonDic of parameters keyed by the character's pc_uid and yields on SendReq, which fills a
 * second dictionary with the reply. When the reply's "result" is "ok" (load requests also accept
 * "created"), the returned arrays and totals are handed to PlayerCharacter or to the shared _user
 * model. The whole reply is then copied into the caller's result dictionary whatever its status,
 * so callers check "result" themselves. All but the shop-bought-info reload first read _user's
 * current character; if there is none they log and stop before anything is sent.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;

using UnityEngine;
using TelteLor.MiniJSON;
using Ionic.Zip;

namespace GarriNex.SandBox
{
    public partial class GarriNexSandBox : MonoBehaviour
    {
        //  스킬

        private IEnumerator _LoadPcSkillTrainingDummyReq(JsonDic result)
        {
            JsonDic dic = new JsonDic();
            // The character is read once into a local, so the reply is applied to this same object
            // even if the user's current character changes while the request is pending.
            PlayerCharacter _pc = _user.GetCurCharacter();
            if (_pc == null)
            {
                Debug.Log("load_pc_skill_training_dummy_req : cur character is null");
                // Stopping here skips both SendReq and the final CopyFrom, so result keeps
                // whatever contents it had when the caller passed it in.
                yield break;
            }
            dic.Add("pc_uid", _pc.PcUid);
            JsonDic dic_result = new JsonDic();
            // Yielding the nested enumerator runs the request inside this coroutine; the next line
            // reads dic_result at once, so it relies on SendReq having filled it by the time that
            // enumerator finishes.
            yield return SendReq("load_pc_skill_training_dummy_req", dic, dic_result);
            // Load requests treat "created" the same as "ok", so a record the server has just made
            // is applied exactly like an existing one.
            if ("ok" == dic_result.GetString("result") || "created" == dic_result.GetString("result"))
            {
                List<object> training_dummy_array = dic_result.GetArray("_pc_skill_training_dummy");
                List<object> pc_skill_active = dic_result.GetArray("_pc_skill_active");
                // The active-skill list comes back with the training dummy data and is passed in
                // the same call, so one load refreshes both on the character.
                _pc.OnLoadPcSkillTrainingDummyReq(training_dummy_array, pc_skill_active);
            }

            // Copied after any model update and for every reply, success or not, so the caller
            // always sees the server's result code.
            result.CopyFrom(dic_result);
        }

        private IEnumerator _LoadPcSkillSelectedReq(JsonDic result)
        {
            JsonDic dic = new JsonDic();
            PlayerCharacter _pc = _user.GetCurCharacter();
            if (_pc == null)
            {
                Debug.Log("load_pc_skill_selected_req : cur character is null");
                yield break;
            }
            dic.Add("pc_uid", _pc.PcUid);
            JsonDic dic_result = new JsonDic();
            yield return SendReq("load_pc_skill_selected_req", dic, dic_result);
            if ("ok" == dic_result.GetString("result") || "created" == dic_result.GetString("result"))
            {
                // Only the selected-skill array is read from this reply; nothing else on the
                // character or user changes.
                List<object> pc_skill_selected = dic_result.GetArray("_pc_skill_selected");
                _pc.OnLoadPcSkillSelectedReq(pc_skill_selected);
            }

            result.CopyFrom(dic_result);
        }

        private IEnumerator _SavePcSkillSelectedReq(int slot_set_id, List<long> skill_id_list, JsonDic result)
        {
            JsonDic dic = new JsonDic();
            PlayerCharacter _pc = _user.GetCurCharacter();
            if (_pc == null)
            {
                Debug.Log("save_pc_skill_selected_req : cur character is null");
                yield break;
            }
            dic.Add("pc_uid", _pc.PcUid);
            dic.Add("slot_set_id", slot_set_id);
            // Keys skill_id1 to skill_id6 take skill_id_list[1] through skill_id_list[6]; index 0
            // is never read, so the list must hold at least seven entries or the indexer throws
            // ArgumentOutOfRangeException. Example: a seven-element list sends elements 1 to 6 and
            // leaves out the first.
            for (int i = 1; i <= 6; ++i)
            {
                dic.Add("skill_id" + i, skill_id_list[i]);
            }
            JsonDic dic_result = new JsonDic();
            yield return SendReq("save_pc_skill_selected_req", dic, dic_result);
            // No local model is changed on success; the caller gets the server's reply only
            // through result.
            if ("ok" == dic_result.GetString("result"))
            {
            }

            result.CopyFrom(dic_result);
        }

        private IEnumerator _LoadPcSkillActiveReq(JsonDic result)
        {
            JsonDic dic = new JsonDic();
            PlayerCharacter _pc = _user.GetCurCharacter();
            if (_pc == null)
            {
                Debug.Log("load_pc_skill_active_req : cur character is null");
                yield break;
            }
            dic.Add("pc_uid", _pc.PcUid);
            JsonDic dic_result = new JsonDic();
            yield return SendReq("load_pc_skill_active_req", dic, dic_result);
            if ("ok" == dic_result.GetString("result") || "created" == dic_result.GetString("result"))
            {
                // The character's active-skill data is replaced from the server's _pc_skill_active
                // array.
                List<object> pc_skill_active = dic_result.GetArray("_pc_skill_active");
                _pc.OnLoadPcSkillActiveReq(pc_skill_active);
            }

            result.CopyFrom(dic_result);
        }

        private IEnumerator _PcSkillActiveSelectReq(int skill_id_to_select, byte selected, JsonDic result)
        {
            JsonDic dic = new JsonDic();
            PlayerCharacter _pc = _user.GetCurCharacter();
            if (_pc == null)
            {
                Debug.Log("pc_skill_active_select_req : cur character is null");
                yield break;
            }
            dic.Add("pc_uid", _pc.PcUid);
            dic.Add("skill_id_to_select", skill_id_to_select);
            // selected goes to the server as given; the character is updated from the returned
            // _pc_skill_active list, not from this flag.
            dic.Add("selected", selected);
            JsonDic dic_result = new JsonDic();
            yield return SendReq("pc_skill_active_select_req", dic, dic_result);
            // Only "ok" is treated as success here; unlike the load requests, "created" leaves the
            // character unchanged.
            if ("ok" == dic_result.GetString("result"))
            {
                List<object> pc_skill_active = dic_result.GetArray("_pc_skill_active");
                _pc.OnPcSkillActiveSelectReq(pc_skill_active);
            }

            result.CopyFrom(dic_result);
        }

        private IEnumerator _PcSkillActiveLearnReq(int skill_id_to_learn, JsonDic result)
        {
            JsonDic dic = new JsonDic();
            PlayerCharacter _pc = _user.GetCurCharacter();
            if (_pc == null)
            {
                Debug.Log("pc_skill_active_learn_req : cur character is null");
                yield break;
            }
            dic.Add("pc_uid", _pc.PcUid);
            dic.Add("skill_id_to_learn", skill_id_to_learn);
            JsonDic dic_result = new JsonDic();
            yield return SendReq("pc_skill_active_learn_req", dic, dic_result);
            if ("ok" == dic_result.GetString("result"))
            {
                List<object> pc_skill_active = dic_result.GetArray("_pc_skill_active");
                // The remaining passive skill points come back with the active list and are passed
                // in together, so the point total follows the server after learning.
                int passive_skill_point = dic_result.GetInt("passive_skill_point");
                _pc.OnPcSkillActiveLearnReq(pc_skill_active, passive_skill_point);
            }

            result.CopyFrom(dic_result);
        }

        private IEnumerator _PcSkillActiveLearnV1Req(int skill_id_to_learn, int level_to_learn, JsonDic result)
        {
            JsonDic dic = new JsonDic();
            PlayerCharacter _pc = _user.GetCurCharacter();
            if (_pc == null)
            {
                Debug.Log("pc_skill_active_learn_v1_req : cur character is null");
                yield break;
            }
            dic.Add("pc_uid", _pc.PcUid);
            dic.Add("skill_id_to_learn", skill_id_to_learn);
            // level_to_learn is sent along with the skill id; the rest of the flow matches
            // _PcSkillActiveLearnReq and uses the same character callback.
            dic.Add("level_to_learn", level_to_learn);
            JsonDic dic_result = new JsonDic();
            yield return SendReq("pc_skill_active_learn_v1_req", dic, dic_result);
            if ("ok" == dic_result.GetString("result"))
            {
                List<object> pc_skill_active = dic_result.GetArray("_pc_skill_active");
                int passive_skill_point = dic_result.GetInt("passive_skill_point");
                _pc.OnPcSkillActiveLearnReq(pc_skill_active, passive_skill_point);

                // The level logged is read from the character after OnPcSkillActiveLearnReq has
                // applied the server list, not taken from level_to_learn, so this lookup has to
                // come after that call.
                SkillActive skill_active = _pc.GetSkillActive().FindSkill(skill_id_to_learn);
                EventDesc event_desc = EventDescBuilder_Skill.Learn(skill_id_to_learn, skill_active.GetLevel());
                // The learn event goes to the analytics singleton only after the character state
                // is updated.
                UserDataAnalyzer.GetInstance().LogEvent(_user, event_desc); 
            }

            result.CopyFrom(dic_result);
        }

        private IEnumerator _PcSkillActiveResetReq(JsonDic result)
        {
            JsonDic dic = new JsonDic();
            PlayerCharacter _pc = _user.GetCurCharacter();
            if (_pc == null)
            {
                Debug.Log("pc_skill_active_reset_req : cur character is null");
                yield break;
            }
            dic.Add("pc_uid", _pc.PcUid);
            JsonDic dic_result = new JsonDic();
            yield return SendReq("pc_skill_active_reset_req", dic, dic_result);
            if ("ok" == dic_result.GetString("result"))
            {
                List<object> pc_skill_active = dic_result.GetArray("_pc_skill_active");
                int passive_skill_point = dic_result.GetInt("passive_skill_point");
                // Cash is overwritten with the server's total, read here with GetInt, so the cost
                // of the reset reaches the user without being worked out locally.
                _user.Cash = dic_result.GetInt("cash");
                _pc.OnPcSkillActiveResetReq(pc_skill_active, passive_skill_point);

                // The reset event carries no skill data and is logged only on "ok".
                EventDesc event_desc = EventDescBuilder_Skill.Reset();
                UserDataAnalyzer.GetInstance().LogEvent(_user, event_desc);
            }

            result.CopyFrom(dic_result);
        }



        //  상점

        private IEnumerator _LoadPcPrivateShopReq(JsonDic result)
        {
            JsonDic dic = new JsonDic();
            PlayerCharacter _pc = _user.GetCurCharacter();
            if (_pc == null)
            {
                Debug.Log("load_pc_private_shop_req : cur character is null");
                yield break;
            }
            dic.Add("pc_uid", _pc.PcUid);
            JsonDic dic_result = new JsonDic();
            yield return SendReq("load_pc_private_shop_req", dic, dic_result);
            if ("ok" == dic_result.GetString("result") || "created" == dic_result.GetString("result"))
            {
                // Shop entries and their item records come as two arrays and are applied together,
                // so the character can match entries to items.
                List<object> private_shop = dic_result.GetArray("_pc_private_shop");
                List<object> items = dic_result.GetArray("_items");
                _pc.OnLoadPrivateShop(private_shop, items);
            }

            result.CopyFrom(dic_result);
        }

        private IEnumerator _LoadPcPrivateShopBuybackReq(JsonDic result)
        {
            JsonDic dic = new JsonDic();
            PlayerCharacter _pc = _user.GetCurCharacter();
            if (_pc == null)
            {
                Debug.Log("load_pc_private_shop_buyback_req : cur character is null");
                yield break;
            }
            dic.Add("pc_uid", _pc.PcUid);
            JsonDic dic_result = new JsonDic();
            yield return SendReq("load_pc_private_shop_buyback_req", dic, dic_result);
            if ("ok" == dic_result.GetString("result") || "created" == dic_result.GetString("result"))
            {
                // Same shape as the private shop load, but reading the buyback arrays and going to
                // the buyback callback.
                List<object> private_shop_buyback = dic_result.GetArray("_pc_private_shop_buyback");
                List<object> items = dic_result.GetArray("_items");
                _pc.OnLoadPrivateShopBuyback(private_shop_buyback, items);
            }

            result.CopyFrom(dic_result);
        }

        private IEnumerator _RenewPrivateShopItemReq(JsonDic result)
        {
            JsonDic dic = new JsonDic();
            PlayerCharacter _pc = _user.GetCurCharacter();
            if (_pc == null)
            {
                Debug.Log("renew_private_shop_item_req : cur character is null");
                yield break;
            }
            dic.Add("pc_uid", _pc.PcUid);
            JsonDic dic_result = new JsonDic();
            yield return SendReq("renew_private_shop_item_req", dic, dic_result);
            // Success changes no local state here; the caller reads the reply from result.
            if ("ok" == dic_result.GetString("result"))
            {
            }

            result.CopyFrom(dic_result);
        }

        private IEnumerator _BuyRefShopItemReq(JsonDic result, int product_ref_id)
        {
            JsonDic dic = new JsonDic();
            PlayerCharacter _pc = _user.GetCurCharacter();
            if (_pc == null)
            {
                Debug.Log("buy_ref_shop_item_req : cur character is null");
                yield break;
            }
            dic.Add("pc_uid", _pc.PcUid);
            dic.Add("product_ref_id", product_ref_id);
            JsonDic dic_result = new JsonDic();
            yield return SendReq("buy_ref_shop_item_req", dic, dic_result);
            if ("ok" == dic_result.GetString("result"))
            {
                JsonDic bought_result = dic_result.GetDic("bought_result");
                // Cash and gold are replaced with the totals in bought_result instead of having a
                // price subtracted; the code expects bought_result on every "ok" reply.
                _user.Cash = bought_result.GetLong("cash");
                _user.Gold = bought_result.GetLong("gold");

                List<object> items = dic_result.GetArray("_items");
                // _items and _user_time_service are applied only when present in the reply; a
                // purchase that returns neither still updates cash and gold.
                if (items != null)
                {
                    _pc.OnBuyRefShopItem(items, product_ref_id);
                }

                List<object> time_service = dic_result.GetArray("_user_time_service");
                if (time_service != null)
                {
                    _user.GetUserTimeService().Update(time_service);
                }

                // Package contents arrive in a separate package_item array and go to the character
                // apart from the bought product itself.
                _pc.OnLoadAdditioanlItem(dic_result.GetArray("package_item"));

                JsonDic charge_result = dic_result.GetDic("charge_result");
                // When charge_result is present, energy, rp and both charge timestamps are
                // replaced with the server's values; DateTime.Parse throws FormatException if a
                // timestamp string isn't a recognizable date.
                if(charge_result != null) {
                    _pc.Energy = charge_result.GetInt("energy");
                    _pc.Rp = charge_result.GetInt("rp");
                    _pc.LastEnergyChargedTime = DateTime.Parse(charge_result.GetString("last_energy_charged_time"));
                    _pc.LastRpChargedTime = DateTime.Parse(charge_result.GetString("last_rp_charged_time"));
                }

                // The event shop state is refreshed from every successful purchase reply.
                _user.GetUserEventShop().Parse(dic_result.GetArray("_user_event_shop"));
            }

            result.CopyFrom(dic_result);
        }

        /// <summary>
        /// Sends the same buy_ref_shop_item_req command as _BuyRefShopItemReq but applies a wider
        /// reply: full user game data, item-by-item inventory updates, guardians, the character
        /// record and shop bought counts, instead of cash and gold taken from bought_result.
        /// </summary>
        private IEnumerator _BuyRefShopItemV2Req(int product_ref_id, JsonDic result)
        {
            JsonDic dic = new JsonDic();
            PlayerCharacter _pc = _user.GetCurCharacter();
            if (_pc == null)
            {
                Debug.Log("buy_ref_shop_item_req : cur character is null");
                yield break;
            }
            dic.Add("pc_uid", _pc.PcUid);
            dic.Add("product_ref_id", product_ref_id);
            JsonDic dic_result = new JsonDic();
            yield return SendReq("buy_ref_shop_item_req", dic, dic_result);
            if ("ok" == dic_result.GetString("result"))
            {
                // User-level values such as currency come from the _user_game block instead of
                // separate cash and gold fields.
                _user.OnLoadUser(dic_result.GetDic("_user_game"));

                List<object> items = dic_result.GetArray("_items");
                if (items != null)
                {
                    // The foreach casts each element to JsonDic, so an element of any other type
                    // throws InvalidCastException; every entry becomes a new GameItem that
                    // UpdateItem applies to the inventory.
                    foreach (JsonDic item_data in items)
                    {
                        GameItem gi = new GameItem();
                        gi.Parse(item_data);
                        _pc.GetInventory().UpdateItem(gi);
                    }
                }

                List<object> guardians = dic_result.GetArray("_guardians");
                if (guardians != null)
                {
                    // Guardian slots are re-parsed only when the reply includes _guardians.
                    _user.GetUserGuardianSlot().Parse(guardians);
                }

                List<object> time_service = dic_result.GetArray("_user_time_service");
                if (time_service != null)
                {
                    _user.GetUserTimeService().Update(time_service);
                }

                JsonDic pc_data = dic_result.GetDic("_pc");
                if (pc_data != null)
                {
                    // The character record is re-parsed after the inventory updates, on the same
                    // character object read at the start.
                    _pc.Parse(pc_data);
                }

                // Per-product purchase records are refreshed after each successful purchase so
                // local counts stay in step with the server.
                _user.GetUserShopBoughtInfo().Update(dic_result.GetArray("_user_shop_bought_info"));

                _user.GetUserEventShop().Parse(dic_result.GetArray("_user_event_shop"));
            }

            result.CopyFrom(dic_result);
        }

        /// <summary>
        /// Needs no character: the request carries an empty dictionary, and on "ok" only the user's
        /// shop bought info is refreshed.
        /// </summary>
        private IEnumerator _ReloadUserShopBoughtInfoReq(JsonDic result)
        {
            JsonDic dic = new JsonDic();
            JsonDic dic_result = new JsonDic();
            yield return SendReq("reload_user_shop_bought_info_req", dic, dic_result);
            if ("ok" == dic_result.GetString("result"))
            {
                _user.GetUserShopBoughtInfo().Update(dic_result.GetArray("_user_shop_bought_info"));
            }

            result.CopyFrom(dic_result);
        }

        private IEnumerator _BuyContentsShopItemReq(JsonDic result, int product_ref_id)
        {
            JsonDic dic = new JsonDic();
            PlayerCharacter _pc = _user.GetCurCharacter();
            if (_pc == null)
            {
                Debug.Log("buy_ref_shop_item_req : cur character is null");
                yield break;
            }
            dic.Add("pc_uid", _pc.PcUid);
            dic.Add("product_ref_id", product_ref_id);
            JsonDic dic_result = new JsonDic();
            yield return SendReq("buy_contents_shop_item_req", dic, dic_result);
            if ("ok" == dic_result.GetString("result"))
            {
                JsonDic bought_result = dic_result.GetDic("bought_result");
                // As with reference-shop purchases, cash and gold are set to the totals the server
                // reports.
                _user.Cash = bought_result.GetLong("cash");
                _user.Gold = bought_result.GetLong("gold");

                // Time services are refreshed on every successful purchase from this shop.
                _user.GetUserTimeService().Update(dic_result.GetArray("_user_time_service"));
            }

            result.CopyFrom(dic_result);
        }

        private IEnumerator _BuyPrivateShopItemReq(JsonDic result, long item_uid, int buy_mode)
        {
            JsonDic dic = new JsonDic();
            PlayerCharacter _pc = _user.GetCurCharacter();
            if (_pc == null)
            {
                Debug.Log("buy_private_shop_item_req : cur character is null");
                yield break;
            }
            dic.Add("pc_uid", _pc.PcUid);
            dic.Add("item_uid", item_uid);
            dic.Add("buy_mode", buy_mode);
            JsonDic dic_result = new JsonDic();
            yield return SendReq("buy_private_shop_item_req", dic, dic_result);
            if ("ok" == dic_result.GetString("result"))
            {
                JsonDic bought_result = dic_result.GetDic("bought_result");
                // Unlike reference-shop purchases, coin and cash here are amounts spent and are
                // subtracted from the local totals. Example: Gold 1000 with coin 150 leaves Gold
                // at 850.
                long coin = bought_result.GetLong("coin");
                long cash = bought_result.GetLong("cash");

                // buy_mode 1 goes through OnBuyPrivateShopItem and 2 through OnBuybackItem; any
                // other value is still sent to the server, and on "ok" it only logs an error and
                // changes nothing locally.
                if(buy_mode == 1)
                {
                    _pc.OnBuyPrivateShopItem(item_uid);
                    _user.Gold -= coin;
                    _user.Cash -= cash;
                }
                else if (buy_mode == 2)
                {
                    _pc.OnBuybackItem(item_uid);
                    _user.Gold -= coin;
                    _user.Cash -= cash;
                }
                else
                {
                    Debug.LogError("invalid buy_mode!");
                }

            }

            result.CopyFrom(dic_result);
        }

        private IEnumerator _SellPrivateShopItemReq(JsonDic result, long item_uid, int count)
        {
            JsonDic dic = new JsonDic();
            PlayerCharacter _pc = _user.GetCurCharacter();
            if (_pc == null)
            {
                Debug.Log("sell_private_shop_item_req : cur character is null");
                yield break;
            }
            dic.Add("pc_uid", _pc.PcUid);
            dic.Add("item_uid", item_uid);
            dic.Add("count", count);
            JsonDic dic_result = new JsonDic();
            yield return SendReq("sell_private_shop_item_req", dic, dic_result);
            if ("ok" == dic_result.GetString("result"))
            {
                JsonDic sold_result = dic_result.GetDic("sold_result");
                long coin = sold_result.GetLong("coin");
                long cash = sold_result.GetLong("cash");
                List<object> items = dic_result.GetArray("_items");

                // Sale proceeds are added as amounts. Example: Gold 850 with coin 40 becomes 890.
                _user.Gold += coin;
                _user.Cash += cash;

                // count is sent to the server but not passed to the character; the local update
                // uses the returned _items list and item_uid.
                _pc.OnSellPrivateShopItem(items, item_uid);
            }

            result.CopyFrom(dic_result);
        }

        private IEnumerator _SellPrivateShopItemV1Req(JsonDic result, long item_uid, int count)
        {
            JsonDic dic = new JsonDic();
            PlayerCharacter _pc = _user.GetCurCharacter();
            if (_pc == null)
            {
                Debug.Log("sell_private_shop_item_v1_req : cur character is null");
                yield break;
            }

            // The item is looked up before the request, so the GameItem is still in hand for the
            // Sell event after OnSellPrivateShopItemV1 has updated the inventory.
            GameItem gi = _user.GetCurCharacter().GetInventory().FindItemByUid(item_uid);
            if(gi == null)
            {
                Debug.LogError("gi is null!!");
                // An item_uid not in the inventory ends the coroutine before anything is sent,
                // leaving result unchanged.
                yield break;
            }
            dic.Add("pc_uid", _pc.PcUid);
            dic.Add("item_uid", item_uid);
            dic.Add("count", count);
            JsonDic dic_result = new JsonDic();
            yield return SendReq("sell_private_shop_item_v1_req", dic, dic_result);
            if ("ok" == dic_result.GetString("result"))
            {
                JsonDic sold_result = dic_result.GetDic("sold_result");
                long coin = sold_result.GetLong("coin");
                long cash = sold_result.GetLong("cash");
                List<object> items = dic_result.GetArray("_items");
                _user.Gold += coin;
                _user.Cash += cash;

                _pc.OnSellPrivateShopItemV1(items, item_uid);

                // The event is built from the item as it was before the sale, since gi was
                // captured ahead of the inventory update.
                EventDesc event_desc = EventDescBuilder_Inventory.Sell(gi);
                UserDataAnalyzer.GetInstance().LogEvent(_user, event_desc);

            }

            result.CopyFrom(dic_result);
        }


        //  제조
        private IEnumerator _LoadPcCraftReq(JsonDic result)
        {
            JsonDic dic = new JsonDic();
            PlayerCharacter _pc = _user.GetCurCharacter();
            if (_pc == null)
            {
                Debug.Log("load_pc_craft_req : cur character is null");
                yield break;
            }
            dic.Add("pc_uid", _pc.PcUid);
            JsonDic dic_result = new JsonDic();
            yield return SendReq("load_pc_craft_req", dic, dic_result);
            if ("ok" == dic_result.GetString("result") || "created" == dic_result.GetString("result"))
            {
                // Craft slot data is replaced from the _pc_craft array on "ok" or "created".
                List<object> pc_craft_array = dic_result.GetArray("_pc_craft");
                _pc.OnLoadPcCraftReq(pc_craft_array);
            }

            result.CopyFrom(dic_result);
        }

        private IEnumerator _ProduceItemReq(byte slot_id, int craft_ref_id,
                long requirement_item_uid, int requirement_item_count, JsonDic result)
        {
            JsonDic dic = new JsonDic();
            PlayerCharacter _pc = _user.GetCurCharacter();
            if (_pc == null)
            {
                Debug.Log("produce_item_req : cur character is null");
                yield break;
            }
            dic.Add("pc_uid", _pc.PcUid);
            dic.Add("slot_id", slot_id);
            dic.Add("craft_ref_id", craft_ref_id);
            dic.Add("requirement_item_uid", requirement_item_uid);
            // The ingredient's uid and count are sent and also kept for the local update below.
            dic.Add("requirement_item_count", requirement_item_count);

            JsonDic dic_result = new JsonDic();
            yield return SendReq("produce_item_req", dic, dic_result);

            if ("ok" == dic_result.GetString("result"))
            {
                List<object> craft_array = dic_result.GetArray("_pc_craft");
                JsonDic produce_result = dic_result.GetDic("produce_result");
                // Cash and gold are replaced with the server's totals after the production cost
                // has been taken.
                _user.Cash = produce_result.GetLong("cash");
                _user.Gold = produce_result.GetLong("gold");
                // requirement_item_uid and requirement_item_count are passed on so the character
                // can apply the ingredient use to its inventory along with the new craft slot
                // state.
                _pc.OnProduceItemReq(craft_array, requirement_item_uid, requirement_item_count);
            }

            result.CopyFrom(dic_result);
        }

        private IEnumerator _ProduceItemCompleteReq(byte slot_id, byte finish_now, JsonDic result)
        {
            JsonDic dic = new JsonDic();
            PlayerCharacter _pc = _user.GetCurCharacter();
            if (_pc == null)
            {
                Debug.Log("produce_item_complete_req : cur character is null");
                yield break;
            }
            dic.Add("pc_uid", _pc.PcUid);
            dic.Add("slot_id", slot_id);
            // finish_now goes to the server as a byte flag, unchanged.
            dic.Add("finish_now", finish_now);

            JsonDic dic_result = new JsonDic();
            yield return SendReq("produce_item_complete_req", dic, dic_result);

            if ("ok" == dic_result.GetString("result"))
            {
                List<object> craft_array = dic_result.GetArray("_pc_craft");
                List<object> items = dic_result.GetArray("_items");
                JsonDic result_cash = dic_result.GetDic("result_cash");
                // Only cash is refreshed from result_cash; gold is left as it is.
                _user.Cash = result_cash.GetLong("cash");
                // slot_id is passed along with the updated slots and the produced items, so the
                // character knows which slot finished.
                _pc.OnProduceItemCompleteReq(craft_array, items, slot_id);
            }

            result.CopyFrom(dic_result);
        }

        private IEnumerator _ProduceItemExtendSlotReq(JsonDic result)
        {
            JsonDic dic = new JsonDic();
            PlayerCharacter _pc = _user.GetCurCharacter();
            if (_pc == null)
            {
                Debug.Log("produce_item_extend_slot_req : cur character is null");
                yield break;
            }
            dic.Add("pc_uid", _pc.PcUid);

            JsonDic dic_result = new JsonDic();
            yield return SendReq("produce_item_extend_slot_req", dic, dic_result);

            if ("ok" == dic_result.GetString("result"))
            {
                List<object> craft_array = dic_result.GetArray("_pc_craft");
                JsonDic result_cash = dic_result.GetDic("result_cash");
                // The extension's cost is applied by replacing cash with the server's total before
                // the slot list is updated.
                _user.Cash = result_cash.GetLong("cash");
                _pc.OnProduceItemExtendSlotReq(craft_array);
            }

            result.CopyFrom(dic_result);
        }

        private IEnumerator _UsePotionReq(long item_uid, JsonDic result)
        {
            JsonDic dic = new JsonDic();
            PlayerCharacter _pc = _user.GetCurCharacter();
            if (_pc == null)
            {
                Debug.Log("use_potion_req : cur character is null");
                yield break;
            }
            dic.Add("pc_uid", _pc.PcUid);
            dic.Add("item_uid", item_uid);

            JsonDic dic_result = new JsonDic();
            yield return SendReq("use_potion_req", dic, dic_result);

            if ("ok" == dic_result.GetString("result"))
            {
                List<object> items = dic_result.GetArray("_items");
                JsonDic result_energy = dic_result.GetDic("result_energy");

                // Energy and rp are overwritten with the server's values rather than raised
                // locally by the potion's effect.
                _pc.Energy = result_energy.GetInt("energy");
                _pc.Rp = result_energy.GetInt("rp");

                // The returned _items list carries the inventory state after the potion is used.
                _pc.OnUsePotionReq(items);
            }

            result.CopyFrom(dic_result);
        }
    }
}
