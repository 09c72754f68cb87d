/*
 * Client-side request coroutines for guardian runes, the goblin shop, decomposition, enchanting,
 * transfer and combination. Most methods check local state first (the current character,
 * guardians, items), put parameters into a JsonDic and yield on SendReq with a request name. Only
 * when the response's "result" equals "ok" do they apply it to local models such as the inventory,
 * the guardian slots, the goblin shop and the user's gold or cash. The public wrappers start the
 * private iterators through StartCoroutine and return the Coroutine, so callers can yield on it
 * and then read the result dictionary they passed in. When a local check fails, the method exits
 * before any request is sent, and result is left as the caller passed it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GarriNex;
using TelteLor.MiniJSON;

namespace GarriNex.SandBox
{
	public partial class GarriNexSandBox : MonoBehaviour
	{
		/// <summary>
		/// Moves an inventory item into a guardian's rune slot. The guardian, the current character
		/// and the item must all be found locally; if any lookup fails, an error is logged and the
		/// coroutine ends without sending anything.
		/// </summary>
		IEnumerator _EquipRuneItemReq(long guardian_uid, long item_uid, short slot_id, JsonDic result)
		{
			JsonDic dic = new JsonDic();
			JsonDic dic_result = new JsonDic ();

			Guardian guardian = _user.GetUserGuardianSlot().FindByUid(guardian_uid);
			if (guardian == null) {
				Debug.LogError("guardian is null!!");
				yield break;
			}

			PlayerCharacter _pc = _user.GetCurCharacter ();
			if (_pc == null) {
				Debug.LogError("_pc is null");
				yield break;
			}

			// The item is looked up only in the current character's inventory, not in its equips.
			GameItem gi = _user.GetCurCharacter ().GetInventory ().FindItemByUid (item_uid);
			if (gi == null) {
				Debug.LogError ("gi is null!!");
				yield break;
			}

			dic.Add ("pc_uid", _pc.PcUid);
			dic.Add ("guardian_uid", guardian_uid);
			dic.Add ("item_uid", item_uid);
			dic.Add ("slot_id", slot_id);
			// SendReq fills dic_result; this coroutine resumes only after that request coroutine
			// has finished.
			yield return SendReq ("equip_rune_item_req", dic, dic_result);

			// Putting the literal first means a missing or null "result" simply compares as not
			// equal, so no local change is made.
			if ("ok" == dic_result.GetString("result")) {
				// The whole GameItem is erased from the inventory rather than having its Count
				// decremented, and the same object is then placed in the guardian slot.
				_user.GetCurCharacter ().GetInventory ().EraseItem(gi);
				guardian.AddItem (slot_id, gi);

				// The analytics event is logged only after a successful equip, using the item that
				// was just moved.
				EventDesc event_desc = EventDescBuilder_Guardian.EquipRune(gi);
				UserDataAnalyzer.GetInstance().LogEvent(_user, event_desc);
			}

			// Reached on both success and failure, so callers must check result's "result" value
			// themselves.
			result.CopyFrom (dic_result);
		}

		/// <summary>
		/// Consumes one guardian to open a rune socket on another. Both guardians must exist
		/// locally before the request is sent.
		/// </summary>
		IEnumerator _ExtendRuneSocketReq(long guardian_uid_to_extend, long guardian_uid_to_be_melted, JsonDic result)
		{
			JsonDic dic = new JsonDic();
			JsonDic dic_result = new JsonDic ();

			Guardian guardian_to_extend = _user.GetUserGuardianSlot().FindByUid(guardian_uid_to_extend);
			if (guardian_to_extend == null) {
				Debug.LogError("guardian_to_extend is null!!");
				yield break;
			}

			Guardian guardian_to_be_melted = _user.GetUserGuardianSlot().FindByUid(guardian_uid_to_be_melted);
			if (guardian_to_be_melted == null) {
				Debug.LogError("guardian_to_be_melted is null!!");
				yield break;
			}

			dic.Add ("guardian_uid_to_extend", guardian_uid_to_extend);
			dic.Add ("guardian_uid_to_be_melted", guardian_uid_to_be_melted);
			yield return SendReq ("extend_rune_socket_req", dic, dic_result);

			if ("ok" == dic_result.GetString("result")) {
				// On success the melted guardian is erased, user data is reloaded from
				// "_user_game", and the server-chosen slot_id (cast from int to short) is added to
				// the extended guardian with a null item, which gives it an empty socket.
				_user.GetUserGuardianSlot().Erase(guardian_to_be_melted);
				_user.OnLoadUser(dic_result.GetDic("_user_game"));
				guardian_to_extend.AddItem((short)dic_result.GetInt("slot_id"), null);
			}
			result.CopyFrom (dic_result);
		}

		/// <summary>
		/// Takes a rune out of a guardian slot and consumes one unit of remove_item from the
		/// inventory as the cost. The character, the guardian, the equipped rune in slot_id and the
		/// cost item must all be found locally first.
		/// </summary>
		IEnumerator _UnequipRuneItemReq(long guardian_uid_to_unequip, short slot_id, long remove_item_uid, JsonDic result)
		{
			JsonDic dic = new JsonDic();
			JsonDic dic_result = new JsonDic ();

			PlayerCharacter _pc = _user.GetCurCharacter ();
			if (_pc == null) {
				Debug.LogError("_pc is null");
				yield break;
			}

			Guardian guardian_to_unequip = _user.GetUserGuardianSlot().FindByUid(guardian_uid_to_unequip);
			if (guardian_to_unequip == null) {
				Debug.LogError("guardian_to_extend is null!!");
				yield break;
			}

			GameItem rune_item = guardian_to_unequip.GetEquipedItem (slot_id);
			if (rune_item == null) {
				Debug.LogError("rune_item is null!!");
				yield break;
			}

			GameItem remove_item = _pc.GetInventory ().FindItemByUid (remove_item_uid);
			if (remove_item == null) {
				Debug.LogError("remove_item is null!!");
				yield break;
			}

			dic.Add ("pc_uid", _pc.PcUid);
			dic.Add ("guardian_uid", guardian_uid_to_unequip);
			dic.Add ("slot_id", slot_id);
			dic.Add ("item_uid", remove_item_uid);
			yield return SendReq ("unequip_rune_item_req", dic, dic_result);

			if ("ok" == dic_result.GetString("result")) {
				// Only one unit of the cost stack is used. A stack of 3 becomes 2, stays in the
				// inventory, and the inventory revision is incremented. A stack of 1 becomes 0 and
				// the item is erased.
				remove_item.Count--;
				if (remove_item.Count == 0) {
					_pc.GetInventory ().EraseItem (remove_item);
				} 
				else
				{
					_pc.GetInventory ().revision++;
				}

				// The rune returns to the inventory first, and then the slot is cleared by storing
				// null in it.
				_pc.GetInventory ().AddItem(rune_item);
				guardian_to_unequip.AddItem (slot_id, null);
			}

			result.CopyFrom (dic_result);
		}
// Goblin Shop
		public Coroutine LoadPcGoblinShopReq(JsonDic result)	{ return StartCoroutine(_LoadPcGoblinShopReq (result)); }
		/// <summary>
		/// Each wrapper returns the Coroutine from StartCoroutine. A caller that yields on it can
		/// read result only after the server reply has been copied in.
		/// </summary>
		public Coroutine BuyGoblinShopItemReq(byte _shop_type, int _group_id, short _slot_index, JsonDic result)	{ return StartCoroutine(_BuyGoblinShopItemReq (_shop_type, _group_id, _slot_index, result)); }
		public Coroutine OpenGoblinShopSlotReq(byte _shop_type, short _slot_index, JsonDic result)	{ return StartCoroutine(_OpenGoblinShopSlotReq (_shop_type, _slot_index, result)); }
		public Coroutine RefreshGoblinShopReq(byte _shop_type, JsonDic result)	{ return StartCoroutine(_RefreshGoblinShopReq (_shop_type, result)); }
		public Coroutine BuyNicheCoinReq(byte _coin_type, long _remain_coin, byte _coin_type_to_pay, JsonDic result)	{ return StartCoroutine(_BuyNicheCoinReq (_coin_type, _remain_coin, _coin_type_to_pay, result)); }

		/// <summary>
		/// Fetches the current character's goblin shop and rebuilds the local shop from the product
		/// groups and the bought info.
		/// </summary>
		IEnumerator _LoadPcGoblinShopReq(JsonDic result)
		{
			JsonDic dic = new JsonDic();
			JsonDic dic_result = new JsonDic ();

			PlayerCharacter _pc = _user.GetCurCharacter ();
			if (_pc == null) {
				Debug.LogError("_pc is null");
				yield break;
			}

			dic.Add ("pc_uid", _pc.PcUid);
			yield return SendReq ("load_pc_goblin_shop_req", dic, dic_result);

			if ("ok" == dic_result.GetString("result")) {

				// The open-slot and refresh requests feed the same two arrays into Parse, so all
				// three calls rebuild the shop the same way.
				List<object> shop_data = dic_result.GetArray("_pc_goblin_shop_product_group");
				List<object> bought_data = dic_result.GetArray("_pc_goblin_shop_bought_info");
				_pc.GetGoblinShop ().Parse(shop_data, bought_data);
			}

			result.CopyFrom (dic_result);
		}

		/// <summary>
		/// Buys one slot of a goblin shop identified by shop type, group and slot index.
		/// </summary>
		IEnumerator _BuyGoblinShopItemReq(byte _shop_type, int _group_id, short _slot_index, JsonDic result)
		{
			JsonDic dic = new JsonDic();
			JsonDic dic_result = new JsonDic ();

			PlayerCharacter _pc = _user.GetCurCharacter ();
			if (_pc == null) {
				Debug.LogError("_pc is null");
				yield break;
			}

			dic.Add ("pc_uid", _pc.PcUid);
			dic.Add ("shop_type", _shop_type);
			dic.Add ("group_id", _group_id);
			dic.Add ("slot_index", _slot_index);

			yield return SendReq ("buy_goblin_shop_item_req", dic, dic_result);

			if ("ok" == dic_result.GetString("result")) {

				// Each array element is cast to JsonDic by the foreach, so an element that is not
				// a dictionary throws InvalidCastException. Each parsed item is handed to
				// UpdateItemV1.
				List<object> array_item = dic_result.GetArray("_items");
				foreach(JsonDic element in array_item)
				{
					GameItem gi = new GameItem();
					gi.Parse(element);
					_pc.GetInventory().UpdateItemV1(gi);
				}

				// Unlike load, open and refresh, a purchase only adds the returned bought info
				// instead of reparsing the whole shop, and then it reloads user data.
				_pc.GetGoblinShop().AddBoughtInfo(dic_result.GetArray("_pc_goblin_shop_bought_info"));
				_user.OnLoadUser(dic_result.GetDic ("_user_game"));
			}

			result.CopyFrom (dic_result);
		}

		/// <summary>
		/// Unlocks a shop slot. The whole shop is then reparsed and user data reloaded from the
		/// response.
		/// </summary>
		IEnumerator _OpenGoblinShopSlotReq(byte _shop_type, short _slot_index, JsonDic result)
		{
			JsonDic dic = new JsonDic();
			JsonDic dic_result = new JsonDic ();

			PlayerCharacter _pc = _user.GetCurCharacter ();
			if (_pc == null) {
				Debug.LogError("_pc is null");
				yield break;
			}

			dic.Add ("pc_uid", _pc.PcUid);
			dic.Add ("shop_type", _shop_type);
			dic.Add ("slot_index", _slot_index);

			yield return SendReq ("open_goblin_shop_slot_req", dic, dic_result);

			if ("ok" == dic_result.GetString("result")) {

				List<object> shop_data = dic_result.GetArray("_pc_goblin_shop_product_group");
				List<object> bought_data = dic_result.GetArray("_pc_goblin_shop_bought_info");
				_pc.GetGoblinShop ().Parse(shop_data, bought_data);

				_user.OnLoadUser(dic_result.GetDic ("_user_game"));
			}

			result.CopyFrom (dic_result);
		}

		/// <summary>
		/// Rerolls the products of one shop type. The whole shop is reparsed and user data
		/// reloaded.
		/// </summary>
		IEnumerator _RefreshGoblinShopReq(byte _shop_type, JsonDic result)
		{
			JsonDic dic = new JsonDic();
			JsonDic dic_result = new JsonDic ();

			PlayerCharacter _pc = _user.GetCurCharacter ();
			if (_pc == null) {
				Debug.LogError("_pc is null");
				yield break;
			}

			dic.Add ("pc_uid", _pc.PcUid);
			dic.Add ("shop_type", _shop_type);

			yield return SendReq ("refresh_goblin_shop_req", dic, dic_result);

			if ("ok" == dic_result.GetString("result")) {

				List<object> shop_data = dic_result.GetArray("_pc_goblin_shop_product_group");
				List<object> bought_data = dic_result.GetArray("_pc_goblin_shop_bought_info");
				_pc.GetGoblinShop ().Parse(shop_data, bought_data);

				_user.OnLoadUser(dic_result.GetDic ("_user_game"));
			}

			result.CopyFrom (dic_result);
		}

		/// <summary>
		/// The current character must exist, but the request carries only the coin parameters and
		/// no pc_uid. On success only user data is reloaded.
		/// </summary>
		IEnumerator _BuyNicheCoinReq(byte _coin_type, long _remain_coin, byte _coin_type_to_pay, JsonDic result)
		{
			JsonDic dic = new JsonDic();
			JsonDic dic_result = new JsonDic ();

			PlayerCharacter _pc = _user.GetCurCharacter ();
			if (_pc == null) {
				Debug.LogError("_pc is null");
				yield break;
			}

			dic.Add ("coin_type", _coin_type);
			dic.Add ("remain_coin", _remain_coin);
			dic.Add ("coin_type_to_pay", _coin_type_to_pay);

			yield return SendReq ("buy_niche_coin_req", dic, dic_result);

			if ("ok" == dic_result.GetString("result")) {
				_user.OnLoadUser(dic_result.GetDic ("_user_game"));
			}

			result.CopyFrom (dic_result);
		}

// Decomposition
		public Coroutine LoadPcDecompositionReq(JsonDic result)	{ return StartCoroutine(_LoadPcDecompositionReq (result)); }
		/// <summary>
		/// The decomposition and enchant wrappers take result as the first argument, while the
		/// rune, goblin shop and combination wrappers take it last.
		/// </summary>
		public Coroutine StartDecomposingReq(JsonDic result, long item_uid_to_decompose, int gain_count)	{ return StartCoroutine(_StartDecomposingReq (result, item_uid_to_decompose, gain_count)); }
		public Coroutine CompleteDecomposingReq(JsonDic result, long item_uid_to_decompose)	{ return StartCoroutine(_CompleteDecomposingReq (result)); }
		public Coroutine FinishNowDecomposingReq(JsonDic result)	{ return StartCoroutine(_FinishNowDecomposingReq (result)); }
		public Coroutine IncreaseDecomposingMaxSlotCountReq(JsonDic result)	{ return StartCoroutine(_IncreaseDecomposingMaxSlotCountReq (result)); }

// Enchant
		public Coroutine EnchantItemReq(JsonDic result, long item_uid_to_enchant, long item_uid_to_be_melted1, long item_uid_to_be_melted2, long item_uid_to_be_melted3, byte storage_type)	{ return StartCoroutine(_EnchantItemReq (result, item_uid_to_enchant, item_uid_to_be_melted1, item_uid_to_be_melted2, item_uid_to_be_melted3, storage_type)); }
		public Coroutine EnchantItemV1Req(JsonDic result, long item_uid_to_enchant, long item_uid_to_be_melted, byte storage_type)	{ return StartCoroutine(_EnchantItemV1Req (result, item_uid_to_enchant, item_uid_to_be_melted, storage_type)); }
		public Coroutine TransferItemReq(JsonDic result, long item_uid_to_enchant, long item_uid_magic_stone, byte storage_type)	{ return StartCoroutine(_TransferItemReq (result, item_uid_to_enchant, item_uid_magic_stone, storage_type)); }

// Combination
		public Coroutine LoadPcCombinationReq(JsonDic result)	{ return StartCoroutine(_LoadPcCombinationReq (result)); }
		public Coroutine CancelItemToCombineReq(int slot_id, long item_uid, JsonDic result)	{ return StartCoroutine(_CancelItemToCombineReq (slot_id, item_uid, result)); }
		public Coroutine CancelWholeItemsToCombineReq(JsonDic result)	{ return StartCoroutine(_CancelWholeItemsToCombineReq (result)); }
		public Coroutine SelectItemToCombineReq(int slot_id, long item_uid, JsonDic result)	{ return StartCoroutine(_SelectItemToCombineReq (slot_id, item_uid, result)); }
		public Coroutine StartCombineReq(JsonDic result)	{ return StartCoroutine(_StartCombineReq (result)); }
		public Coroutine CompleteCombineReq(JsonDic result)	{ return StartCoroutine(_CompleteCombineReq (result)); }
		public Coroutine FinishNowCombineReq(JsonDic result)	{ return StartCoroutine(_FinishNowCombineReq (result)); }

// Reforging
		public Coroutine ReforgingItemReq(long item_uid_to_reforge, JsonDic result) { return StartCoroutine(_ReforgingItemReq (item_uid_to_reforge, result)); }






		/// <summary>
		/// Decomposition methods report a missing character with Debug.Log rather than LogError,
		/// then exit without a request.
		/// </summary>
		IEnumerator _LoadPcDecompositionReq(JsonDic result)
		{
			JsonDic dic = new JsonDic();
			JsonDic dic_result = new JsonDic ();

			PlayerCharacter _pc = _user.GetCurCharacter ();
			if (null == _pc) {
				Debug.Log ("load_pc_decomposition_req : cur character is null");
				yield break;
			}
			dic.Add ("pc_uid", _pc.PcUid);

			yield return SendReq ("load_pc_decomposition_req", dic, dic_result);

			if ("ok" == dic_result.GetString("result")) {
				List<object> items = dic_result.GetArray("_items");
				List<object> decomposition = dic_result.GetArray("_pc_decomposition");

				// Both the decomposition state array and the item array go to the character, which
				// applies them.
				_pc.OnLoadPcDecomposition (decomposition, items);
			}

			result.CopyFrom (dic_result);
		}

		/// <summary>
		/// Starts decomposing an item for gain_count output.
		/// </summary>
		IEnumerator _StartDecomposingReq(JsonDic result, long item_uid_to_decompose, int gain_count)
		{
			JsonDic dic = new JsonDic();
			JsonDic dic_result = new JsonDic ();

			PlayerCharacter _pc = _user.GetCurCharacter ();
			if (null == _pc) {
				Debug.Log ("start_decomposing_req : cur character is null");
				yield break;
			}
			dic.Add ("pc_uid", _pc.PcUid);
			dic.Add ("item_uid_to_decompose", item_uid_to_decompose);
			dic.Add ("gain_count", gain_count);

			yield return SendReq("start_decomposing_req", dic, dic_result);
			if ("ok" == dic_result.GetString("result")) {
				List<object> items = dic_result.GetArray("_items");
				List<object> decomposition = dic_result.GetArray("_pc_decomposition");
				JsonDic decomposition_result = dic_result.GetDic ("decomposition_result");

				// Gold is overwritten with the server's absolute value from
				// "decomposition_result", not adjusted by a difference.
				_user.Gold = decomposition_result.GetLong ("gold");

				// The decomposed item's uid is passed along with the arrays so the character can
				// update that item locally.
				_pc.OnStartDecomposingItem (decomposition, items, item_uid_to_decompose);
			}

			result.CopyFrom (dic_result);
		}

		/// <summary>
		/// Collects a finished decomposition and passes the returned state and items to the
		/// character.
		/// </summary>
		IEnumerator _CompleteDecomposingReq(JsonDic result)
		{
			JsonDic dic = new JsonDic();
			JsonDic dic_result = new JsonDic ();

			PlayerCharacter _pc = _user.GetCurCharacter ();
			if (null == _pc) {
				Debug.Log ("complete_decomposing_req : cur character is null");
				yield break;
			}
			dic.Add ("pc_uid", _pc.PcUid);

			yield return SendReq("complete_decomposing_req", dic, dic_result);

			if ("ok" == dic_result.GetString("result")) {
				List<object> items = dic_result.GetArray("_items");
				List<object> decomposition = dic_result.GetArray("_pc_decomposition");

				_pc.OnCompleteDecomposingReq (decomposition, items);
			}

			result.CopyFrom (dic_result);
		}

		/// <summary>
		/// Completes a decomposition immediately. Cash is replaced with the absolute value in
		/// "result_cash" before the character applies the returned state.
		/// </summary>
		IEnumerator _FinishNowDecomposingReq(JsonDic result)
		{
			JsonDic dic = new JsonDic();
			JsonDic dic_result = new JsonDic ();

			PlayerCharacter _pc = _user.GetCurCharacter ();
			if (null == _pc) {
				Debug.Log ("finish_now_decomposing_req : cur character is null");
				yield break;
			}
			dic.Add ("pc_uid", _pc.PcUid);

			yield return SendReq("finish_now_decomposing_req", dic, dic_result);

			if ("ok" == dic_result.GetString("result")) {
				List<object> items = dic_result.GetArray("_items");
				List<object> decomposition = dic_result.GetArray("_pc_decomposition");
				JsonDic result_cash = dic_result.GetDic("result_cash");

				_user.Cash = result_cash.GetLong ("cash");

				_pc.OnFinishNowDecomposingReq (decomposition, items);
			}

			result.CopyFrom (dic_result);
		}

		/// <summary>
		/// Needs no character and sends an empty parameter dictionary. Here "_user_game" is read as
		/// an array, while the other methods read it as a dictionary through GetDic.
		/// </summary>
		IEnumerator _IncreaseDecomposingMaxSlotCountReq(JsonDic result)
		{
			JsonDic dic = new JsonDic();
			JsonDic dic_result = new JsonDic ();
			yield return SendReq("increase_decomposing_max_slot_count_req", dic, dic_result);

			if ("ok" == dic_result.GetString("result")) {
				List<object> user_game = dic_result.GetArray ("_user_game");
				_user.OnIncreaseDecomposingMaxSlotCountReq (user_game);
			}

			result.CopyFrom (dic_result);
		}

		/// <summary>
		/// Enchants an item using three material uids. A storage_type of 2 means the target is
		/// searched in the character's equips; any other value searches the inventory.
		/// </summary>
		IEnumerator _EnchantItemReq(JsonDic result, long item_uid_to_enchant, long item_uid_to_be_melted1, long item_uid_to_be_melted2, long item_uid_to_be_melted3, byte storage_type)
		{
			JsonDic dic = new JsonDic();
			JsonDic dic_result = new JsonDic ();

			PlayerCharacter _pc = _user.GetCurCharacter ();
			if (null == _pc) {
				Debug.Log ("enchant_item_req : cur character is null");
				yield break;
			}

			// LogEvent 때문에 강화하기 전 값들을 미리 보관해 놓음
			GameItem gi = null;
			if (storage_type == 2) {
				gi = _pc.GetEquips().FindItemByUid(item_uid_to_enchant);
			}
			else
			{
				gi = _pc.GetInventory().FindItemByUid(item_uid_to_enchant);
			}

			if (gi == null) {
				Debug.Log ("gi is null");
				yield break;
			}

			// The gold and enchant level are captured before the request so the event can report
			// differences. For example, gold 1000 → 700 and level 4 → 5 log 300 spent and +1
			// level.
			long prev_gold = _user.Gold;
			int prev_level = gi.EnchantedLevel;

			dic.Add ("pc_uid", _pc.PcUid);
			dic.Add ("item_uid_to_enchant", item_uid_to_enchant);
			dic.Add ("item_uid_to_be_melted1", item_uid_to_be_melted1);
			dic.Add ("item_uid_to_be_melted2", item_uid_to_be_melted2);
			dic.Add ("item_uid_to_be_melted3", item_uid_to_be_melted3);
			dic.Add ("storage_type", storage_type);

			yield return SendReq("enchant_item_req", dic, dic_result);

			if ("ok" == dic_result.GetString("result")) {
				List<object> items = dic_result.GetArray("_items");
				JsonDic enchant_result = dic_result.GetDic ("enchant_result");

				_user.Gold = enchant_result.GetLong ("gold");

				// The three material uids are passed in their parameter order so OnEnchantItem can
				// consume them.
				List<long> item_uid_to_be_melted_list = new List<long>();
				item_uid_to_be_melted_list.Add(item_uid_to_be_melted1);
				item_uid_to_be_melted_list.Add(item_uid_to_be_melted2);
				item_uid_to_be_melted_list.Add(item_uid_to_be_melted3);

				_pc.OnEnchantItem (items, item_uid_to_be_melted_list, storage_type);



				// The target is looked up again after OnEnchantItem has applied the server items,
				// so the logged level is the value after enchanting.
				GameItem result_gi = null;
				if (storage_type == 2) {
					result_gi = _pc.GetEquips().FindItemByUid(item_uid_to_enchant);
				}
				else
				{
					result_gi = _pc.GetInventory().FindItemByUid(item_uid_to_enchant);
				}

				// LogEvent
				EventDesc event_desc = EventDescBuilder_Item.EnchantItem(result_gi, prev_gold - _user.Gold, result_gi.EnchantedLevel - prev_level);
				UserDataAnalyzer.GetInstance().LogEvent(_user, event_desc);

				// 업적 처리
				_user.OnUpdateUserAchievement(dic_result.GetArray("_user_achievement"));
			}

			result.CopyFrom (dic_result);
		}

		/// <summary>
		/// Single-material variant. It uses the same "enchant_item_req" request name but the key
		/// "item_uid_to_be_melted", and it applies the returned target and material itself instead
		/// of delegating to the character.
		/// </summary>
		IEnumerator _EnchantItemV1Req(JsonDic result, long item_uid_to_enchant, long item_uid_to_be_melted, byte storage_type)
		{
			JsonDic dic = new JsonDic();
			JsonDic dic_result = new JsonDic ();

			PlayerCharacter _pc = _user.GetCurCharacter ();
			if (_pc == null) {
				Debug.LogError("_pc is null");
				yield break;
			}

			PcInventory _inv = _pc.GetInventory ();
			if (_inv == null) {
				Debug.LogError("_inv is null");
				yield break;
			}

			GameItem equip_gi = null;
			if (storage_type == 2) {
				equip_gi = _pc.GetEquips().FindItemByUid(item_uid_to_enchant);
			}
			else
			{
				equip_gi = _inv.FindItemByUid (item_uid_to_enchant);
			}
			if (equip_gi == null) {
				Debug.LogError ("equip_gi is null!!");
				yield break;
			}

			// The material is looked up only in the inventory, whatever the storage_type.
			GameItem enchant_gi = _inv.FindItemByUid (item_uid_to_be_melted);
			if (enchant_gi == null) {
				Debug.LogError ("socket_gi is null!!");
				yield break;
			}

			dic.Add ("pc_uid", _pc.PcUid);
			dic.Add ("item_uid_to_enchant", item_uid_to_enchant);
			dic.Add ("item_uid_to_be_melted", item_uid_to_be_melted);
			dic.Add ("storage_type", storage_type);

			yield return SendReq("enchant_item_req", dic, dic_result);

			if ("ok" == dic_result.GetString("result")) {
				// The enchanted item is rebuilt from "_items_to_enchant". For equips, the slot
				// holding that uid is found and overwritten; otherwise the inventory entry is
				// updated.
				GameItem enchanted_gi = new GameItem ();
				enchanted_gi.Parse (dic_result.GetDic ("_items_to_enchant"));

				if (storage_type == 2) {
					short slot_id = _pc.GetEquips().FindItemSlotByUid (item_uid_to_enchant);
					_pc.GetEquips().SetItem(slot_id, enchanted_gi);
				}
				else
				{
					_inv.UpdateItem(enchanted_gi);
				}

				GameItem melted_gi = new GameItem ();
				melted_gi.Parse (dic_result.GetDic ("_items_to_be_melted"));

				// The server sends the material's remaining count. At 0 the parsed copy is passed
				// to EraseItem; otherwise the local enchant_gi takes the new count (for example 5
				// → 4) and the inventory revision is incremented.
				if (melted_gi.Count == 0)
				{
					_inv.EraseItem(melted_gi);
				}
				else
				{
					enchant_gi.Count = melted_gi.Count;
					_inv.revision++;
				}

				// User data is reloaded, and then achievements are updated from
				// "_user_achievement".
				_user.OnLoadUser (dic_result.GetDic ("_user_game"));
				// 업적 처리
				_user.OnUpdateUserAchievement(dic_result.GetArray("_user_achievement"));
			}

			result.CopyFrom (dic_result);
		}

		/// <summary>
		/// Transfers onto an item using a second item as the melted source. Unlike the enchant
		/// methods, neither uid is checked locally before the request.
		/// </summary>
		IEnumerator _TransferItemReq(JsonDic result, long item_uid_to_enchant, long item_uid_to_be_melted, byte storage_type)
		{
			JsonDic dic = new JsonDic();
			JsonDic dic_result = new JsonDic ();

			PlayerCharacter _pc = _user.GetCurCharacter ();
			if (null == _pc) {
				Debug.Log ("enchant_item_req : cur character is null");
				yield break;
			}

			dic.Add ("pc_uid", _pc.PcUid);
			dic.Add ("item_uid_to_enchant", item_uid_to_enchant);
			dic.Add ("item_uid_to_be_melted", item_uid_to_be_melted);
			dic.Add ("storage_type", storage_type);

			yield return SendReq("transfer_item_req", dic, dic_result);

			if ("ok" == dic_result.GetString("result")) {
				List<object> items = dic_result.GetArray("_items");
				JsonDic transfer_result = dic_result.GetDic ("transfer_result");

				// Gold comes as an absolute value from "transfer_result", and then the character
				// applies the returned items and removes the melted uid.
				_user.Gold = transfer_result.GetLong ("gold");

				_pc.OnTransferItem (items, item_uid_to_be_melted, storage_type);
			}

			result.CopyFrom (dic_result);
		}

		/// <summary>
		/// Loads the current character's combination state and its related items, then hands both
		/// arrays to OnLoadPcCombination.
		/// </summary>
		IEnumerator _LoadPcCombinationReq(JsonDic result)
		{
			JsonDic dic = new JsonDic();
			JsonDic dic_result = new JsonDic ();

			PlayerCharacter _pc = _user.GetCurCharacter ();
			if (null == _pc) {
				Debug.Log ("load_pc_combination_req : cur character is null");
				yield break;
			}

			dic.Add ("pc_uid", _pc.PcUid);
			yield return SendReq("load_pc_combination_req", dic, dic_result);

			if ("ok" == dic_result.GetString("result")) {
				List<object> items = dic_result.GetArray("_items");
				List<object> combination_array = dic_result.GetArray("_pc_combination");

				_pc.OnLoadPcCombination (combination_array, items);
			}

			result.CopyFrom (dic_result);
		}
	}
}
