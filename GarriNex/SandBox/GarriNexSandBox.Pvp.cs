/*
 * Wraps guardian-management and PvP server calls as Unity coroutines on this MonoBehaviour. Each
 * private coroutine builds a request dictionary and yields on SendReq with an endpoint name. When
 * the reply's "result" is "ok", it applies the returned arrays to the cached _user or its current
 * character. It then copies the whole reply into the caller's result dictionary. The public
 * wrappers start these coroutines, so a caller yields on the returned Coroutine and reads result
 * afterwards. A failed local precondition (a null user, character, guardian or item) logs and
 * exits before sending, and CopyFrom is then never reached, so result stays as the caller passed
 * it.
 */
using TelteLor.MiniJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace GarriNex.SandBox
{
	public partial class GarriNexSandBox : MonoBehaviour
	{
		/// <summary>
		/// Sends the current character's pc_uid, the grow type and both guardian uids. On success
		/// it passes the slot and guardian arrays, along with grow_type and the melted uid, to
		/// OnGrowGuardian and then refreshes achievements. Unlike the enchant handlers, it does not
		/// touch gold.
		/// </summary>
		private IEnumerator _GrowGuardianReq(int grow_type, long guardian_uid_to_grow, long guardian_uid_to_be_melted, JsonDic result)
		{
			// data is the outgoing payload; json is handed to SendReq and read after it finishes,
			// so it holds the server reply.
			JsonDic data = new JsonDic();
			JsonDic json = new JsonDic();
			// Returning here skips the CopyFrom at the end, so the caller cannot tell this exit
			// from an empty reply except by the missing "result" key.
			if (_user == null)
			{
				Debug.Log("grow_guardian_req : cur user is null");
				yield break;
			}
			PlayerCharacter _pc = _user.GetCurCharacter();
			if (_pc == null)
			{
				Debug.Log("grow_guardian_req : cur character is null");
				yield break;
			}
			data.Add("pc_uid", _pc.PcUid);
			data.Add("grow_type", grow_type);
			data.Add("guardian_uid_to_grow", guardian_uid_to_grow);
			data.Add("guardian_uid_to_be_melted", guardian_uid_to_be_melted);
			// The coroutine pauses here until the request completes; json must not be read before
			// this point.
			yield return SendReq("grow_guardian_req", data, json);
			// The literal sits on the left, and C# string == handles a null from GetString by
			// returning false, so a reply without "result" is treated as a failure without
			// throwing.
			if ("ok" == json.GetString("result"))
			{
				List<object> guardian_slot = json.GetArray("_user_guardian_slot");
				List<object> guardians = json.GetArray("_guardians");
				_user.OnGrowGuardian(guardian_slot, guardians, grow_type, guardian_uid_to_be_melted);
				_user.OnUpdateUserAchievement(json.GetArray("_user_achievement"));
			}
			// Runs for both ok and error replies, so callers must check result's own "result"
			// value.
			result.CopyFrom(json);
		}

		/// <summary>
		/// Same flow as the grow request, but gold is set from "user_gold" before OnEnchantGuardian
		/// applies the slot and guardian arrays.
		/// </summary>
		private IEnumerator _EnchantGuardianReq(long guardian_uid_to_enchant, long guardian_uid_to_be_melted, JsonDic result)
		{
			JsonDic data = new JsonDic();
			JsonDic json = new JsonDic();
			if (_user == null)
			{
				Debug.Log("enchant_guardian_req : cur user is null");
				yield break;
			}
			PlayerCharacter _pc = _user.GetCurCharacter();
			if (_pc == null)
			{
				Debug.Log("enchant_guardian_req : cur character is null");
				yield break;
			}
			data.Add("pc_uid", _pc.PcUid);
			data.Add("guardian_uid_to_enchant", guardian_uid_to_enchant);
			data.Add("guardian_uid_to_be_melted", guardian_uid_to_be_melted);
			yield return SendReq("enchant_guardian_req", data, json);
			if ("ok" == json.GetString("result"))
			{
				List<object> guardian_slot = json.GetArray("_user_guardian_slot");
				List<object> guardians = json.GetArray("_guardians");
				_user.Gold = json.GetLong("user_gold");
				_user.OnEnchantGuardian(guardian_slot, guardians, guardian_uid_to_be_melted);
				_user.OnUpdateUserAchievement(json.GetArray("_user_achievement"));
			}
			result.CopyFrom(json);
		}

		/// <summary>
		/// Client-side handling is identical to _EnchantGuardianReq, including the shared
		/// OnEnchantGuardian call; only the endpoint name differs.
		/// </summary>
		private IEnumerator _EnchantGuardianBeyondReq(long guardian_uid_to_enchant, long guardian_uid_to_be_melted, JsonDic result)
		{
			JsonDic data = new JsonDic();
			JsonDic json = new JsonDic();
			if (_user == null)
			{
				Debug.Log("enchant_guardian_beyond_req : cur user is null");
				yield break;
			}
			PlayerCharacter _pc = _user.GetCurCharacter();
			if (_pc == null)
			{
				Debug.Log("enchant_guardian_beyond_req : cur character is null");
				yield break;
			}
			data.Add("pc_uid", _pc.PcUid);
			data.Add("guardian_uid_to_enchant", guardian_uid_to_enchant);
			data.Add("guardian_uid_to_be_melted", guardian_uid_to_be_melted);
			yield return SendReq("enchant_guardian_beyond_req", data, json);
			if ("ok" == json.GetString("result"))
			{
				List<object> guardian_slot = json.GetArray("_user_guardian_slot");
				List<object> guardians = json.GetArray("_guardians");
				_user.Gold = json.GetLong("user_gold");
				_user.OnEnchantGuardian(guardian_slot, guardians, guardian_uid_to_be_melted);
				_user.OnUpdateUserAchievement(json.GetArray("_user_achievement"));
			}
			result.CopyFrom(json);
		}

		/// <summary>
		/// Sends both guardian uids and the current grade. On success OnFuseGuardian receives both
		/// uids, and no gold field is read from this reply.
		/// </summary>
		private IEnumerator _FuseGuardianReq(long guardian1_uid, long guardian2_uid, int guardian_current_grade, JsonDic result)
		{
			JsonDic data = new JsonDic();
			JsonDic json = new JsonDic();
			if (_user == null)
			{
				Debug.Log("fuse_guardian_req : cur user is null");
				yield break;
			}
			PlayerCharacter _pc = _user.GetCurCharacter();
			if (_pc == null)
			{
				Debug.Log("fuse_guardian_req : cur character is null");
				yield break;
			}
			data.Add("pc_uid", _pc.PcUid);
			data.Add("guardian1_uid", guardian1_uid);
			data.Add("guardian2_uid", guardian2_uid);
			data.Add("guardian_current_grade", guardian_current_grade);
			yield return SendReq("fuse_guardian_req", data, json);
			if ("ok" == json.GetString("result"))
			{
				List<object> guardian_slot = json.GetArray("_user_guardian_slot");
				List<object> guardians = json.GetArray("_guardians");
				_user.OnFuseGuardian(guardian_slot, guardians, guardian1_uid, guardian2_uid);
				_user.OnUpdateUserAchievement(json.GetArray("_user_achievement"));
			}
			result.CopyFrom(json);
		}

		/// <summary>
		/// Takes one guardian uid and reads "user_gold" on success, unlike the two-guardian fuse.
		/// </summary>
		private IEnumerator _FuseGuardianAgainReq(long guardian_uid_to_be_fused, int guardian_current_grade, JsonDic result)
		{
			JsonDic data = new JsonDic();
			JsonDic json = new JsonDic();
			if (_user == null)
			{
				Debug.Log("fuse_guardian_req : cur user is null");
				yield break;
			}
			PlayerCharacter _pc = _user.GetCurCharacter();
			if (_pc == null)
			{
				Debug.Log("fuse_guardian_req : cur character is null");
				yield break;
			}
			data.Add("pc_uid", _pc.PcUid);
			data.Add("guardian_uid_to_be_fused", guardian_uid_to_be_fused);
			data.Add("guardian_current_grade", guardian_current_grade);
			yield return SendReq("fuse_guardian_again_req", data, json);
			if ("ok" == json.GetString("result"))
			{
				List<object> guardian_slot = json.GetArray("_user_guardian_slot");
				List<object> guardians = json.GetArray("_guardians");
				_user.Gold = json.GetLong("user_gold");
				_user.OnFuseGuardianAgain(guardian_slot, guardians, guardian_uid_to_be_fused);
				_user.OnUpdateUserAchievement(json.GetArray("_user_achievement"));
			}
			result.CopyFrom(json);
		}

		/// <summary>
		/// The reply carries no slot array. Guardians go to OnExceedGuardian, and inventory plus
		/// item data reload the current character's inventory.
		/// </summary>
		private IEnumerator _ExceedGuardianReq(long guardian_uid_to_exceed, long guardian_uid_to_be_melted, JsonDic result)
		{
			JsonDic data = new JsonDic();
			JsonDic json = new JsonDic();
			if (_user == null)
			{
				Debug.Log("exceed_guardian_req : cur user is null");
				yield break;
			}
			PlayerCharacter _pc = _user.GetCurCharacter();
			if (_pc == null)
			{
				Debug.Log("exceed_guardian_req : cur character is null");
				yield break;
			}
			data.Add("pc_uid", _pc.PcUid);
			data.Add("guardian_uid_to_exceed", guardian_uid_to_exceed);
			data.Add("guardian_uid_to_be_melted", guardian_uid_to_be_melted);
			yield return SendReq("exceed_guardian_req", data, json);
			if ("ok" == json.GetString("result"))
			{
				List<object> guardians = json.GetArray("_guardians");
				List<object> inventory = json.GetArray("_pc_inventory");
				List<object> items = json.GetArray("_items");
				// This reply's gold key is "gold", not the "user_gold" the other handlers read; it
				// must match what this endpoint returns.
				_user.Gold = json.GetLong("gold");
				_user.OnExceedGuardian(guardians, guardian_uid_to_be_melted);
				// Uses the _pc captured before the request, so the inventory reload targets the
				// character that sent it.
				_pc.OnLoadInventory(inventory, items);
				_user.OnUpdateUserAchievement(json.GetArray("_user_achievement"));
			}
			result.CopyFrom(json);
		}

		/// <summary>
		/// Sacrifice returns inventory, item data and gold rather than guardian arrays;
		/// OnSacrificeGuardian receives the inventory data and the sacrificed uid.
		/// </summary>
		private IEnumerator _SacrificeGuardianReq(long guardian_uid_to_sacrifice, JsonDic result)
		{
			JsonDic data = new JsonDic();
			JsonDic json = new JsonDic();
			if (_user == null)
			{
				Debug.Log("sacrifice_guardian_req : cur user is null");
				yield break;
			}
			PlayerCharacter _pc = _user.GetCurCharacter();
			if (_pc == null)
			{
				Debug.Log("sacrifice_guardian_req : cur character is null");
				yield break;
			}
			data.Add("pc_uid", _pc.PcUid);
			data.Add("guardian_uid_to_sacrifice", guardian_uid_to_sacrifice);
			yield return SendReq("sacrifice_guardian_req", data, json);
			if ("ok" == json.GetString("result"))
			{
				List<object> pc_inventory = json.GetArray("_pc_inventory");
				List<object> items = json.GetArray("_items");
				_user.Gold = json.GetLong("user_gold");
				_user.OnSacrificeGuardian(pc_inventory, items, guardian_uid_to_sacrifice);
				_user.OnUpdateUserAchievement(json.GetArray("_user_achievement"));
			}
			result.CopyFrom(json);
		}

		/// <summary>
		/// No pc_uid is sent. The target and every material uid must already be in the local
		/// guardian slot, or nothing is sent. The payload always has exactly five melted fields,
		/// padded with 0.
		/// </summary>
		private IEnumerator _EvolveGuardianReq(long guardian_uid_to_evolve, List<long> list_guardian_uid_to_be_melted, JsonDic result)
		{
			JsonDic data = new JsonDic();
			JsonDic json = new JsonDic();
			if (_user == null)
			{
				Debug.Log("evolve_guardian_req : cur user is null");
				yield break;
			}
			// This reference is kept and later reparsed in place on success, so the same object
			// reflects the evolved state.
			Guardian guardian_to_grow = _user.GetUserGuardianSlot().FindByUid(guardian_uid_to_evolve);
			if (guardian_to_grow == null)
			{
				Debug.Log("guardian_to_grow is null!!");
				yield break;
			}
			// One unknown material uid aborts the whole request, even if the others are valid.
			foreach (long guardian_uid_to_be_melted in list_guardian_uid_to_be_melted)
			{
				Guardian guardian_to_be_melted = _user.GetUserGuardianSlot().FindByUid(guardian_uid_to_be_melted);
				if (guardian_to_be_melted == null)
				{
					Debug.Log("guardian_to_be_melted is null!!");
					yield break;
				}
			}
			data.Add("guardian_uid_to_evolve", guardian_uid_to_evolve);
			// Example: materials [11, 22] give melted1=11 and melted2=22, while melted3 through
			// melted5 are sent as 0. A sixth or later uid is never placed in the payload.
			if (list_guardian_uid_to_be_melted.Count >= 1)
			{
				data.Add("guardian_uid_to_be_melted1", list_guardian_uid_to_be_melted[0]);
			}
			else
			{
				data.Add("guardian_uid_to_be_melted1", 0);
			}
			if (list_guardian_uid_to_be_melted.Count >= 2)
			{
				data.Add("guardian_uid_to_be_melted2", list_guardian_uid_to_be_melted[1]);
			}
			else
			{
				data.Add("guardian_uid_to_be_melted2", 0);
			}
			if (list_guardian_uid_to_be_melted.Count >= 3)
			{
				data.Add("guardian_uid_to_be_melted3", list_guardian_uid_to_be_melted[2]);
			}
			else
			{
				data.Add("guardian_uid_to_be_melted3", 0);
			}
			if (list_guardian_uid_to_be_melted.Count >= 4)
			{
				data.Add("guardian_uid_to_be_melted4", list_guardian_uid_to_be_melted[3]);
			}
			else
			{
				data.Add("guardian_uid_to_be_melted4", 0);
			}
			if (list_guardian_uid_to_be_melted.Count >= 5)
			{
				data.Add("guardian_uid_to_be_melted5", list_guardian_uid_to_be_melted[4]);
			}
			else
			{
				data.Add("guardian_uid_to_be_melted5", 0);
			}
			yield return SendReq("evolve_guardian_req", data, json);
			if ("ok" == json.GetString("result"))
			{
				// Here "_guardians" is read as a single dictionary, whereas the other handlers
				// read it as an array.
				guardian_to_grow.Parse(json.GetDic("_guardians"));
				foreach (long guardian_uid in list_guardian_uid_to_be_melted)
				{
					// Each material uid in the list is erased from the local slot after a
					// successful reply.
					_user.GetUserGuardianSlot().Erase(guardian_uid);
				}
				// User game data is reloaded from "_user_game" instead of reading gold directly.
				_user.OnLoadUser(json.GetDic("_user_game"));
				// The event is built after the reparse, so it describes the guardian's
				// post-evolution data.
				EventDesc event_desc = EventDescBuilder_Guardian.Evolve(guardian_to_grow);
				UserDataAnalyzer.GetInstance().LogEvent(_user, event_desc);
			}
			result.CopyFrom(json);
		}

		/// <summary>
		/// The guardian is looked up before sending so it is still available to build the sell
		/// event after OnSellGuardian and the gold update have run.
		/// </summary>
		private IEnumerator _SellGuardianReq(long guardian_uid, JsonDic result)
		{
			JsonDic data = new JsonDic();
			JsonDic json = new JsonDic();
			Guardian guardian_to_sell = _user.GetUserGuardianSlot().FindByUid(guardian_uid);
			if (guardian_to_sell == null)
			{
				Debug.Log("guardian_to_sell is null!!");
				yield break;
			}
			data.Add("guardian_uid", guardian_uid);
			yield return SendReq("sell_guardian_req", data, json);
			if ("ok" == json.GetString("result"))
			{
				_user.OnSellGuardian(guardian_uid);
				_user.Gold = json.GetLong("user_gold");
				EventDesc event_desc = EventDescBuilder_Guardian.Sell(guardian_to_sell);
				UserDataAnalyzer.GetInstance().LogEvent(_user, event_desc);
			}
			result.CopyFrom(json);
		}

		/// <summary>
		/// Turns each inner uid list into an entry with a 1-based "sequence" and its "guardians"
		/// array. For example, [[5,6],[7]] becomes [{sequence:1, guardians:[5,6]}, {sequence:2,
		/// guardians:[7]}]. No local existence checks are made before sending.
		/// </summary>
		private IEnumerator _CombineGuardianReq(int ref_guardian_recipe_id, List<List<long>> material_guardian_uids, JsonDic result)
		{
			JsonDic data = new JsonDic();
			JsonDic json = new JsonDic();
			List<object> array_material_guardians = new List<object>();
			int sequence = 0;
			foreach (List<long> uids in material_guardian_uids)
			{
				JsonDic material_guardian = new JsonDic();
				// Pre-increment makes the first sequence 1, not 0.
				material_guardian.Add("sequence", ++sequence);
				List<object> array_guardians = new List<object>();
				foreach (long uid in uids)
				{
					array_guardians.Add(uid);
				}
				material_guardian.Add("guardians", array_guardians);
				array_material_guardians.Add(material_guardian);
			}
			data.Add("ref_guardian_recipe_id", ref_guardian_recipe_id);
			data.Add("material_guardians", array_material_guardians);
			yield return SendReq("combine_guardian_req", data, json);
			if (json.GetString("result") == "ok")
			{
				List<object> guardian_slot = json.GetArray("_user_guardian_slot");
				List<object> guardians = json.GetArray("_guardians");
				_user.OnCombineGuardian(guardian_slot, guardians, material_guardian_uids);
				// The recipe's remaining count is lowered locally only on success.
				_user.GetUserGuardianCombinationInfo().DecreaseRemainCount(ref_guardian_recipe_id);
				_user.OnUpdateUserAchievement(json.GetArray("_user_achievement"));
				_user.Gold = json.GetLong("user_gold");
			}
			result.CopyFrom(json);
		}

		/// <summary>
		/// On success the returned result item is merged into the current character's inventory,
		/// then each consumed item is reconciled against the inventory.
		/// </summary>
		private IEnumerator _MakeSoulStoneReq(long item_uid, JsonDic result)
		{
			JsonDic data = new JsonDic();
			JsonDic json = new JsonDic();
			PlayerCharacter _pc = _user.GetCurCharacter();
			if (_pc == null)
			{
				Debug.Log("make_soul_stone_req : cur character is null");
				yield break;
			}
			data.Add("pc_uid", _pc.PcUid);
			data.Add("item_uid_to_make", item_uid);
			yield return SendReq("make_soul_stone_req", data, json);
			if (json.GetString("result") == "ok")
			{
				GameItem result_item = new GameItem();
				// A new GameItem is parsed from "result_item" and given to UpdateItem rather than
				// edited in place.
				result_item.Parse(json.GetDic("result_item"));
				_pc.GetInventory().UpdateItem(result_item);
				List<object> consumed_items = json.GetArray("consumed_items");
				foreach (object consumed_item_data in consumed_items)
				{
					GameItem consumed_item = new GameItem();
					consumed_item.Parse((JsonDic)consumed_item_data);
					// A consumed entry whose reported count is zero or less is erased from the
					// inventory, and the loop moves on without touching revision.
					if (consumed_item.Count <= 0)
					{
						_pc.GetInventory().EraseItem(consumed_item);
						continue;
					}
					GameItem prev_item = _pc.GetInventory().FindItemByUid(consumed_item.ItemUid);
					// For a surviving item, only the count is overwritten on the existing
					// inventory object, and revision is bumped for each such change.
					prev_item.Count = consumed_item.Count;
					_pc.GetInventory().revision++;
				}
			}
			result.CopyFrom(json);
		}

		/// <summary>
		/// Requires the item uid to exist in the current character's inventory. On success the
		/// returned guardians go through OnSummonGuardian, consumed items are reconciled as in the
		/// soul-stone request, and a fuse event is logged.
		/// </summary>
		private IEnumerator _MakeEvolvingMaterialGuardian(long item_uid, JsonDic result)
		{
			JsonDic data = new JsonDic();
			JsonDic json = new JsonDic();
			PlayerCharacter _pc = _user.GetCurCharacter();
			if (_pc == null)
			{
				Debug.Log("make_evolving_material_guardian_req : cur character is null");
				yield break;
			}
			GameItem gi = _user.GetCurCharacter().GetInventory().FindItemByUid(item_uid);
			if (gi == null)
			{
				Debug.LogError("gi is null!!");
				yield break;
			}
			data.Add("pc_uid", _pc.PcUid);
			data.Add("item_uid_to_make", item_uid);
			yield return SendReq("make_evolving_material_guardian_req", data, json);
			if (json.GetString("result") == "ok")
			{
				List<object> guardian_slot = json.GetArray("_user_guardian_slot");
				List<object> guardians = json.GetArray("_guardians");
				// The literal 7 and 0L are passed through unchanged to OnSummonGuardian.
				_user.OnSummonGuardian(guardian_slot, guardians, 7, 0L);
				_user.OnUpdateUserAchievement(json.GetArray("_user_achievement"));
				// Same consumed-item rule as the soul-stone request: a count of zero or less
				// erases the item, otherwise the stored count is replaced and revision increments.
				List<object> consumed_items = json.GetArray("consumed_items");
				foreach (object consumed_item_data in consumed_items)
				{
					GameItem consumed_item = new GameItem();
					consumed_item.Parse((JsonDic)consumed_item_data);
					if (consumed_item.Count <= 0)
					{
						_pc.GetInventory().EraseItem(consumed_item);
						continue;
					}
					GameItem prev_item = _pc.GetInventory().FindItemByUid(consumed_item.ItemUid);
					prev_item.Count = consumed_item.Count;
					_pc.GetInventory().revision++;
				}
				// Takes the first entry of the returned slot array to find the guardian used in
				// the analytics event, so the reply is expected to hold at least one slot entry.
				JsonDic guardian_slot_item_data = (JsonDic)guardian_slot[0];
				long guardian_slot_guardian_uid = guardian_slot_item_data.GetLong("guardian_uid");
				Guardian result_guardian = _user.GetUserGuardianSlot().FindByUid(guardian_slot_guardian_uid);
				EventDesc event_desc = EventDescBuilder_Inventory.Fuse(result_guardian);
				UserDataAnalyzer.GetInstance().LogEvent(_user, event_desc);
			}
			result.CopyFrom(json);
		}

		/// <summary>
		/// Requires the guardian to exist in the local slot. It sends the full material uid list as
		/// a JSON array, and on success logs an upgrade event for the re-fetched guardian.
		/// </summary>
		private IEnumerator _EnchantGuardianV1Req(long guardian_uid_to_enchant, List<long> material_guardian_uids, JsonDic result)
		{
			JsonDic data = new JsonDic();
			JsonDic json = new JsonDic();
			PlayerCharacter _pc = _user.GetCurCharacter();
			if (_pc == null)
			{
				Debug.Log("enchant_guardian_v1_req : cur character is null");
				yield break;
			}
			Guardian guardian_to_enchant = _user.GetUserGuardianSlot().FindByUid(guardian_uid_to_enchant);
			if (guardian_to_enchant == null)
			{
				Debug.Log("guardian_to_enchant is null!!");
				yield break;
			}
			data.Add("pc_uid", _pc.PcUid);
			data.Add("guardian_uid_to_enchant", guardian_uid_to_enchant);
			List<object> array_guardians = new List<object>();
			foreach (long uid in material_guardian_uids)
			{
				array_guardians.Add(uid);
			}
			data.Add("material_guardian_uids", array_guardians);
			yield return SendReq("enchant_guardian_v1_req", data, json);
			if ("ok" == json.GetString("result"))
			{
				// This endpoint's reply keys have no leading underscore, unlike the
				// "_user_guardian_slot" and "_guardians" read elsewhere.
				List<object> guardian_slot = json.GetArray("user_guardian_slot");
				List<object> guardians = json.GetArray("guardians");
				_user.Gold = json.GetLong("user_gold");
				_user.OnEnchantGuardianV1(guardian_slot, guardians, material_guardian_uids);
				_user.OnUpdateUserAchievement(json.GetArray("_user_achievement"));
				// The guardian is looked up again after OnEnchantGuardianV1 so the event uses the
				// slot's current entry for that uid.
				Guardian result_guardian = _user.GetUserGuardianSlot().FindByUid(guardian_uid_to_enchant);
				EventDesc event_desc = EventDescBuilder_Guardian.Upgrade(result_guardian);
				UserDataAnalyzer.GetInstance().LogEvent(_user, event_desc);
			}
			result.CopyFrom(json);
		}

		/// <summary>
		/// Each public method starts its coroutine on this MonoBehaviour and returns the Coroutine.
		/// A caller can yield on it and then read result, which is filled only when the coroutine
		/// reaches its CopyFrom.
		/// </summary>
		public Coroutine LoadUserPvpInfoReq(JsonDic result)
		{
			return StartCoroutine(_LoadUserPvpInfoReq(result));
		}

		public Coroutine ChangeFirstAttackReq(JsonDic result)
		{
			return StartCoroutine(_ChangeFirstAttackReq(result));
		}

		public Coroutine GetPvpRankingReq(int page_index, JsonDic result)
		{
			return StartCoroutine(_GetPvpRankingReq(page_index, result));
		}

		public Coroutine GetPvpRewardReq(JsonDic result)
		{
			return StartCoroutine(_GetPvpRewardReq(result));
		}

		public Coroutine StartPvpBattleReq(string revenge_account_id, string revenge_account_type, JsonDic result)
		{
			return StartCoroutine(_StartPvpBattleReq(revenge_account_id, revenge_account_type, result));
		}

		public Coroutine StartPvpBattleV2Step1Req(string revenge_account_id, string revenge_account_type, JsonDic result)
		{
			return StartCoroutine(_StartPvpBattleV2Step1Req(revenge_account_id, revenge_account_type, result));
		}

		public Coroutine StartPvpBattleV2Step2Req(string revenge_account_id, string revenge_account_type, JsonDic result)
		{
			return StartCoroutine(_StartPvpBattleV2Step2Req(revenge_account_id, revenge_account_type, result));
		}

		public Coroutine PvpBattleAbandonedReq(JsonDic result)
		{
			return StartCoroutine(_PvpBattleAbandonedReq(result));
		}

		public Coroutine PvpBattleFinishedReq(bool won, JsonDic result)
		{
			return StartCoroutine(_PvpBattleFinishedReq(won, result));
		}

		public Coroutine LoadUserPvpRevengeReq(JsonDic result)
		{
			return StartCoroutine(_LoadUserPvpRevengeReq(result));
		}

		public Coroutine TryToStartPvPBattle(string target_account_id, string target_account_type, JsonDic result)
		{
			return StartCoroutine(_TryToStartPvPBattle(target_account_id, target_account_type, result));
		}

		public Coroutine TryToStartFriendBattle(string target_account_id, string target_account_type, JsonDic result)
		{
			return StartCoroutine(_TryToStartFriendBattle(target_account_id, target_account_type, result));
		}

		/// <summary>
		/// Sends an empty payload and, on success, parses "_user_pvp_info" into the user's PvP info
		/// object.
		/// </summary>
		private IEnumerator _LoadUserPvpInfoReq(JsonDic result)
		{
			JsonDic data = new JsonDic();
			JsonDic json = new JsonDic();
			yield return SendReq("load_user_pvp_info_req", data, json);
			if ("ok" == json.GetString("result"))
			{
				JsonDic user_pvp_info = json.GetDic("_user_pvp_info");
				_user.GetUserPvpInfo().Parse(user_pvp_info);
			}
			result.CopyFrom(json);
		}

		private IEnumerator _ChangeFirstAttackReq(JsonDic result)
		{
			JsonDic data = new JsonDic();
			JsonDic json = new JsonDic();
			// The endpoint name is "change_attack_first_req", in a different word order from the
			// method name.
			yield return SendReq("change_attack_first_req", data, json);
			if ("ok" == json.GetString("result"))
			{
				// User game data is reloaded before OnChangeFirstAttack is called on the PvP info.
				_user.OnLoadUser(json.GetDic("_user_game"));
				_user.GetUserPvpInfo().OnChangeFirstAttack();
			}
			result.CopyFrom(json);
		}

		/// <summary>
		/// Sends the requested page as "rank_page". On success it updates the PvpRanking
		/// singleton's data, current page and total user count; on failure the singleton keeps its
		/// previous page.
		/// </summary>
		private IEnumerator _GetPvpRankingReq(int page_index, JsonDic result)
		{
			JsonDic data = new JsonDic();
			JsonDic json = new JsonDic();
			data.Add("rank_page", page_index);
			yield return SendReq("get_pvp_ranking_req", data, json);
			if ("ok" == json.GetString("result"))
			{
				JsonDic rank_info = json.GetDic("rank_info");
				PvpRanking.GetInstance().OnLoadPvpRankingReq(rank_info);
				// CurrentPage is set from the argument, not from the reply, and only after the
				// rank data has loaded.
				PvpRanking.GetInstance().CurrentPage = page_index;
				PvpRanking.GetInstance().TotalUserCount = json.GetInt("total_user_count");
			}
			result.CopyFrom(json);
		}
	}
}
