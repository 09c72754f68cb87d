/*
 * Holds the state of one field battle: the map and its monster sequences parsed from JSON,
 * before/after stats for the player and each selected guardian, looted items, and PvP opponent
 * data with its score breakdown. A battle is set up by a Parse overload or ParseForPvp, and each
 * of these calls Clear first. OnFieldBattleFinished or OnPvpBattleFinishedReq then records the
 * results. PostBuildTrophyValue can later split the trophy bonus out of the recorded gold and
 * experience. Monster HP and shield are read and written through GetSequence and GetMonsterInfo,
 * keyed by sequence index and slot id.
 */
using System.Collections.Generic;
using TelteLor;
using TelteLor.MiniJSON;
using DateTime = System.DateTime;
using StringComparer = System.StringComparer;

namespace GarriNex.SandBox {
	public class FieldBattleContext : BoxedObject {
		public StartBattleInfo start_battle_info = new StartBattleInfo();
		public FieldBattleMode battle_mode;

		// 1. user_index
		private sec_int owner_uid = 0; // 현재 유저의 고유 ID (StartBattle을 수행하려는 유저)

		// 2. dungeon_key
		private sec_long dungeon_key = 0; // 던전 ID (StartBattle에서 클라이언트가 보내준 상태)

		public int map_ref_id;
		public int finished_sequence_id;      // 클리어한 스테이지 ID

		/// <summary>
		/// Before/after experience and level of each selected guardian, keyed by guardian uid.
		/// OnFieldBattleFinished fills it, and the guardian experience and level-up queries read
		/// it.
		/// </summary>
		private Dictionary<long, BattleResult> guardian_battle_result = new Dictionary<long, BattleResult>();
		private sec_int challenge_mode_score = 0;

		/// <summary>
		/// Keyed by sequence_id from the monster JSON. A single BattleContext collects every
		/// monster that shares a sequence_id.
		/// </summary>
		public Dictionary<int, BattleContext> battle_context_list = new Dictionary<int, BattleContext>();  // 시퀀스 리스트		
		private List<GameItem> looted_item_list = new List<GameItem>();  //최종 얻은 아이템
		public RefMap.RefMap_Record ref_map_data;

		public PlayerCharacter friend_pc_data;
		public PlayerCharacter guardian_owner_pc_data;

		public int pvp_opponent_score = 0;
		public bool pvp_opponent_revenge = false;
		public int pvp_opponent_streak_win = 0;
		public PlayerCharacter pvp_opponent_pc_data;
		public Guardian[] pvp_opponent_guardians;
		public Guardian[] pvp_my_guardians;

		public bool pvp_battle_won;
		public int pvp_score_to_add = 0;
		public int pvp_score_to_add_basic = 0;
		public int pvp_revenge_bonus = 0;
		public int pvp_streak_bonus = 0;

		public bool friend_battle = false;

		long gain_gold;
		long gain_cash;
		long gain_gold_trohpy_added;
		long gain_exp_trohpy_added;
		int gain_friendship;
		long pc_exp_old;
		long pc_exp_new;
		short pc_level_old;
		short pc_level_new;
		int pc_cost_old;
		int pc_cost_new;
		int pc_attack_old;
		int pc_attack_new;
		int pc_hp_old;
		int pc_hp_new;
		int pc_energy_old;
		int pc_energy_new;
		bool new_ref_map;

		/// <summary>
		/// Resets lists, map data, PvP opponent data and the owner/dungeon ids. The gain and
		/// old/new stat fields, pvp_my_guardians, finished_sequence_id and the PvP result fields
		/// keep their values until something overwrites them.
		/// </summary>
		public void Clear() {
			battle_context_list.Clear();
			looted_item_list.Clear();
			guardian_battle_result.Clear();

			map_ref_id = 0;
			ref_map_data = null;
			friend_pc_data = null;
			pvp_opponent_score = 0;
			pvp_opponent_pc_data = null;
			pvp_opponent_guardians = null;
			pvp_opponent_revenge = false;
			pvp_opponent_streak_win = 0;
			owner_uid = 0;
			dungeon_key = 0; //동일 유저 구별
			++revision;
		}
		/// <summary>
		/// 원래 얻은 골드
		/// </summary>
		public long GainGold { get { return gain_gold; } set { gain_gold = value; ++revision; } }

		/// <summary>
		/// 트로피로 얻은 추가 골드
		/// </summary>
		public long AddedGainGold { get { return gain_gold_trohpy_added; } }

		/// <summary>
		/// 트로피로 얻은 추가 경험치
		/// </summary>
		public long AddedGainExp { get { return gain_exp_trohpy_added; } }

		/// <summary>
		/// 얻은 캐시
		/// </summary>
		public long GainCash { get { return gain_cash; } set { gain_cash = value; ++revision; } }

		/// <summary>
		/// 획득한 친밀도
		/// </summary>
		public int GainFriendShip { get { return gain_friendship; } set { gain_friendship = value; ++revision; } }

		/// <summary>
		/// 이전 경험치
		/// </summary>
		public long PcExpOld { get { return pc_exp_old; } set { pc_exp_old = value; ++revision; } }

		/// <summary>
		/// 다음 경험치
		/// </summary>
		public long PcExpNew { get { return pc_exp_new; } set { pc_exp_new = value; ++revision; } }

		/// <summary>
		/// 이전 레벨
		/// </summary>
		public short PcLevelOld { get { return pc_level_old; } set { pc_level_old = value; ++revision; } }

		/// <summary>
		/// 다음 레벨
		/// </summary>
		public short PcLevelNew { get { return pc_level_new; } set { pc_level_new = value; ++revision; } }

		/// <summary>
		/// 이전 코스트
		/// </summary>
		public int PcCostOld { get { return pc_cost_old; } set { pc_cost_old = value; ++revision; } }

		/// <summary>
		/// 다음 코스트
		/// </summary>
		public int PcCostNew { get { return pc_cost_new; } set { pc_cost_new = value; ++revision; } }

		/// <summary>
		/// 이전 공격력
		/// </summary>
		public int PcAttackOld { get { return pc_attack_old; } set { pc_attack_old = value; ++revision; } }

		/// <summary>
		/// 다음 공격력
		/// </summary>
		public int PcAttackNew { get { return pc_attack_new; } set { pc_attack_new = value; ++revision; } }
		/// <summary>
		/// 이전 HP
		/// </summary>
		public int PcHpOld { get { return pc_hp_old; } set { pc_hp_old = value; ++revision; } }
		/// <summary>
		/// 다음 HP
		/// </summary>
		public int PcHpNew { get { return pc_hp_new; } set { pc_hp_new = value; ++revision; } }

		/// <summary>
		/// 이전 에너지
		/// </summary>
		public int PcEnergyOld { get { return pc_energy_old; } set { pc_energy_old = value; ++revision; } }
		/// <summary>
		/// 다음 에너지
		/// </summary>
		public int PcEnergyNew { get { return pc_energy_new; } set { pc_energy_new = value; ++revision; } }

		public int ChallengeModeScore { get { return challenge_mode_score; } set { challenge_mode_score = value; ++revision;  } }

		/// <summary>
		/// The player's gain is never negative: with old 500 and new 500 (or lower), the result is
		/// 0.
		/// </summary>
		public long GetGainExp()
		{
			if (pc_exp_new > pc_exp_old)
				return pc_exp_new - pc_exp_old;
			else
				return 0;
		}

		public bool IsClearNewMap() { return new_ref_map; }


		public bool IsGarriNex()
		{
			return pc_level_new > pc_level_old;
		}

		/// <summary>
		/// Adds the player's clamped gain to each guardian's exp_new - exp_old. The guardian
		/// differences are not clamped at zero.
		/// </summary>
		public long GetTotalGainExp()
		{
			long total_gain_exp = GetGainExp();
			
			foreach(var result in guardian_battle_result.Values)
			{
				total_gain_exp += result.exp_new - result.exp_old;
			}

			return total_gain_exp;
		}

		/// <summary>
		/// Returns the player's gain when it is positive, otherwise the largest guardian gain
		/// floored at 0. For example, player 0 with guardians at 30 and 50 gives 50, while player
		/// 40 gives 40 whatever the guardians gained.
		/// </summary>
		public long GetMaxGainExp()
		{
			long gain_exp = GetGainExp();
			if( gain_exp <= 0 )
			{
				gain_exp = 0;
				foreach( var result in guardian_battle_result.Values )
				{
					var exp =  result.exp_new - result.exp_old;
					if( gain_exp < exp )
					{
						gain_exp = exp;
					}
				}
			}

			return gain_exp;
		}

		public BattleResult GetGuardianBattleResult(long guardian_uid)
		{
			BattleResult result = null;
			if (guardian_battle_result.TryGetValue(guardian_uid, out result))
			{
				return result;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// The int uid is widened to match the long key. A uid of 0 returns 0 without logging, so
		/// empty guardian slots can be passed in.
		/// </summary>
		public long GetGainExp(int guardian_uid)
		{
			BattleResult result = null;
			if (guardian_battle_result.TryGetValue(guardian_uid, out result) == false)
			{
				if (guardian_uid != 0)
					UnityEngine.Debug.LogError("invalid guardian uid - " + guardian_uid);

				return 0;
			}
			return result.exp_new - result.exp_old;
		}


		public bool IsGarriNex(int guardian_uid)
		{
			BattleResult result = null;
			if (guardian_battle_result.TryGetValue(guardian_uid, out result) == false)
			{
				if (guardian_uid != 0)
					UnityEngine.Debug.LogError("invalid guardian uid - " + guardian_uid);

				return false;
			}

			return result.level_new > result.level_old;
		}
		/// <summary>
		/// Counts as finished once the recorded id reaches the sequence count. For example, 3
		/// sequences with finished_sequence_id 3 gives true. With no sequences, any id of 0 or more
		/// counts as finished.
		/// </summary>
		public bool IsFinished()
		{
			return finished_sequence_id >= battle_context_list.Count;
		}

		public int GetSequenceCount()
		{
			return battle_context_list.Count;
		}
		public int GetOwnerUserID() { return owner_uid; }
		public long GetDungeonKey()
		{
			return dungeon_key;
		}

		public void SetOwnerUserID(int uid)
		{
			owner_uid = uid;
		}

		public void SetDungeonKey(long key)
		{
			dungeon_key = key;
		}

		/// <summary>
		/// Returns null when the sequence or the slot is missing. The HP and shield getters turn
		/// that null into 0, and the setters into a no-op.
		/// </summary>
		public BattleMonsterInfo GetMonsterInfo(int sequence_idx, int slot_id)
		{
			var sequence_info = GetSequence(sequence_idx);
			if(sequence_info == null)
				return null;

			BattleMonsterInfo monster_info = null;
			if (sequence_info.battle_monster_info_dic.TryGetValue(slot_id, out monster_info) == false)
			{
				UnityEngine.Debug.LogError("there is no monster info!");
				return null;
			}

			return monster_info;
		}

		public int GetMonsterHp(int sequence_idx, int slot_id)
		{
			var monster_info = GetMonsterInfo(sequence_idx, slot_id);
			if (monster_info == null)
				return 0;

			return monster_info.Hp;
		}

		public int GetMonsterShield(int sequence_idx, int slot_id)
		{
			var monster_info = GetMonsterInfo(sequence_idx, slot_id);
			if (monster_info == null)
				return 0;

			return monster_info.Shield;
		}

		/// <summary>
		/// 몬스터 HP정보 State에 적용
		/// </summary>
		public void SetMonsterHp(int sequence_idx, int slot_id, int monster_hp)
		{
			var monster_info = GetMonsterInfo(sequence_idx, slot_id);
			if (monster_info == null)
				return;

			// Writes straight into the BattleMonsterInfo held in battle_context_list, without
			// incrementing revision.
			monster_info.Hp = monster_hp;
		}
		public void SetMonsterShield(int sequence_idx, int slot_id, int monster_shield)
		{
			var monster_info = GetMonsterInfo(sequence_idx, slot_id);
			if (monster_info == null)
				return;

			monster_info.Shield = monster_shield;
		}

		public BattleContext GetSequence(int index)
		{
			BattleContext sequence = null;
			if (battle_context_list.TryGetValue(index, out sequence))
			{
				return sequence;
			}

			UnityEngine.Debug.LogError("there is no sequence info!");
			return null;
		}

		/// <summary>
		/// Records the last cleared sequence id, which IsFinished compares against the sequence
		/// count.
		/// </summary>
		public void ClearSequence(int sequence_id)
		{
			finished_sequence_id = sequence_id;
			++revision;
		}

		/// <summary>
		/// Stores the player's stats through the property setters, each of which increments
		/// revision. It then snapshots each selected guardian's Exp and Level, reloads the guardian
		/// slot from guardian_slot and guardians, and reads the new values back from the reloaded
		/// slot. Loot is appended to looted_item_list last.
		/// </summary>
		public void OnFieldBattleFinished(List<object> dropped_item_list, List<object> item_count, long gain_gold, long exp_old, long exp_new, short level_old, short level_new, int cost_old, int cost_new, int attack_old, int attack_new, int hp_old, int hp_new, int energy_old, int energy_new, long gain_cash, int friendship, bool new_m, List<object> guardian_slot, List<object> guardians)
		{
			this.GainGold = gain_gold;
			this.GainCash = gain_cash;
			gain_gold_trohpy_added = 0;
			gain_exp_trohpy_added = 0;
			GainFriendShip = friendship;
			PcExpOld = exp_old;
			PcExpNew = exp_new;
			PcLevelOld = level_old;
			PcLevelNew = level_new;
			PcCostOld = cost_old;
			PcCostNew = cost_new;
			PcAttackOld = attack_old;
			PcAttackNew = attack_new;
			PcHpOld = hp_old;
			PcHpNew = hp_new;
			PcEnergyOld = energy_old;
			PcEnergyNew = energy_new;
			new_ref_map = new_m;

			var my_pc = GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter();
			// Guardian uid 0 is an empty selection and is skipped. Add throws on a uid that is
			// already stored, so Clear has to run between two finished battles.
			foreach( var guardian_uid in my_pc.GetSkillSelected().GetGuardians() )
			{
				if( guardian_uid == 0 )
					continue;

				var guardian = GarriNexSandBox.instance.GetGameUserInfo().GetUserGuardianSlot().FindByUid(guardian_uid);
				if (guardian == null)
				{
					UnityEngine.Debug.LogError("invalid guardian uid - " + guardian_uid);
					continue;
				}

				var result = new BattleResult();
				result.exp_old = guardian.Exp;
				result.level_old = guardian.Level;
				guardian_battle_result.Add(guardian_uid, result);
			}

			// The snapshot above must come before this reload; otherwise old and new values would
			// be read from the same data.
			GarriNexSandBox.instance.GetGameUserInfo().OnLoadUserGuardianSlot(guardian_slot, guardians);

			foreach (var guardian_uid in my_pc.GetSkillSelected().GetGuardians())
			{
				if (guardian_uid == 0)
					continue;

				var guardian = GarriNexSandBox.instance.GetGameUserInfo().GetUserGuardianSlot().FindByUid(guardian_uid);
				if (guardian == null)
				{
					UnityEngine.Debug.LogError("invalid guardian uid (guardian slot) - " + guardian_uid);
					continue;
				}

				BattleResult result = null;
				if( guardian_battle_result.TryGetValue(guardian_uid, out result) == false )
				{
					UnityEngine.Debug.LogError("invalid guardian uid (guardian battle result) - " + guardian_uid);
					continue;
				}

				result.exp_new = guardian.Exp;
				result.level_new = guardian.Level;

				UnityEngine.Debug.LogWarning("Guardian Battle Result - uid : " + guardian_uid + " Exp : " + result.exp_old + " -> " + result.exp_new + ", Level : " + result.level_old + " -> " + result.level_new);
			}

			// A null dropped_item_list ends the method before either loot branch, including the
			// one that reads item_count.
			if (dropped_item_list == null)
				return;

			// With the improve_enchant patch applied, each item_count entry names an inventory
			// item uid and a count, and the GameItem is parsed from that inventory item plus the
			// count. Without it, each dropped item's JSON is parsed directly and uid 0 entries are
			// skipped.
			if (VersionConfig.IsPatchApplied("improve_enchant"))
			{
				PcInventory inven = my_pc.GetInventory();
				if (inven == null)
					return;

				foreach (JsonDic drop_item in item_count)
				{
					int item_uid = drop_item.GetInt("item_uid");
					GameItem received_item = inven.FindItemByUid(item_uid);
					if (received_item == null)
					{
						UnityEngine.Debug.LogError("item not found.");
						continue;
					}
					int count = drop_item.GetInt("count");
					GameItem item = new GameItem();

					item.Parse(received_item, count);
					looted_item_list.Add(item);
				}
			}
			else
			{
				foreach (JsonDic drop_item in dropped_item_list)
				{
					long uid = drop_item.GetLong("item_uid");
					if (uid == 0)
						continue;

					GameItem item = new GameItem();
					item.Parse(drop_item);
					looted_item_list.Add(item);
				}
			}
		}

		/// <summary>
		/// Only Dungeon and Arena3Vs3 maps are split, and ref_map_data must already be set. The
		/// bonus rate works as a percentage of the base, so the base is gained * 100 / rate. For
		/// example, GainGold 150 at gold_bonus_rate 150 gives base 100, so AddedGainGold is 50.
		/// Experience from GetMaxGainExp is split the same way, for instance 120 at rate 120 leaves
		/// 20 added. Integer division truncates.
		/// </summary>
		public void PostBuildTrophyValue( int trophy_count )
		{
			if( ref_map_data.map_type == (int)RefMap.Type.Dungeon || ref_map_data.map_type == (int)RefMap.Type.Arena3Vs3 )
			{
				//gold
				var ref_stage_trophy = RefStageTrophy.GetInstance().Get( trophy_count );

				if( ref_stage_trophy != null )
				{
					long original_gain_gold = GainGold * 100 / ref_stage_trophy.gold_bonus_rate;
					gain_gold_trohpy_added = GainGold - original_gain_gold;

					// exp
					long gain_exp = GetMaxGainExp();
					long original_gain_exp = (int)(gain_exp * 100 / ref_stage_trophy.exp_bonus_rate);
					gain_exp_trohpy_added = gain_exp - original_gain_exp;
				}
			}
		}

		public GameItem[] GetCurrentBooties()
		{
			UnityEngine.Debug.Log("try get current booties");
			return looted_item_list.ToArray();
		}

		/// <summary>
		/// Returns the live list, not a copy as GetCurrentBooties does.
		/// </summary>
		public List<GameItem> GetLootedItems() { return looted_item_list; }

		/// <summary>
		/// 전투 루트 정보 수신 파싱
		/// </summary>
		/// <param name="_field_battle_info"></param>
		public void UpdateStageInfo(List<object> _field_battle_info)
		{
			JsonDic field_battle_info = (JsonDic)_field_battle_info[0];

			map_ref_id = field_battle_info.GetInt("map_ref_id");
			finished_sequence_id = field_battle_info.GetInt("finished_sequence_id");
			++revision;
		}

		/// <summary>
		/// is_revenge defaults to false when absent. When opponent_straight_victories is absent,
		/// the streak keeps the 0 that Clear set.
		/// </summary>
		public void ParseForPvp(JsonDic dic_result)
		{
			Clear();

			battle_mode = FieldBattleMode.PVP;
			pvp_opponent_score = dic_result.GetInt("opponent_score");
			if (dic_result.ContainsKey("is_revenge"))
				pvp_opponent_revenge = dic_result.GetBool("is_revenge");
			else
				pvp_opponent_revenge = false;
			if (dic_result.ContainsKey("opponent_straight_victories"))
				pvp_opponent_streak_win = dic_result.GetInt("opponent_straight_victories");
		}

		/// <summary>
		/// The basic score is the total minus both bonuses: score_to_add 30 with revenge 5 and
		/// streak 10 gives 15. Friendship is written to the field directly, bypassing
		/// GainFriendShip, so revision is not incremented.
		/// </summary>
		public void OnPvpBattleFinishedReq(JsonDic dic_result)
		{
			pvp_battle_won = dic_result.GetBool("won");
			pvp_score_to_add = dic_result.GetInt("score_to_add");
			pvp_revenge_bonus = dic_result.GetInt("revenge_additional_point");
			pvp_streak_bonus = dic_result.GetInt("straight_victories_additional_point");
			gain_friendship = dic_result.GetInt("friendship_point");
			pvp_score_to_add_basic = pvp_score_to_add - pvp_revenge_bonus - pvp_streak_bonus;
		}

		/// <summary>
		/// Forces PVP mode only for friend PvP. Otherwise it keeps the mode set earlier, for
		/// example by ParseForPvp.
		/// </summary>
		public void SetupForPvp(PlayerCharacter op, Guardian[] op_gs, Guardian[] my_gs, bool friend_pvp)
		{
			pvp_opponent_pc_data = op;
			pvp_opponent_guardians = op_gs;
			pvp_my_guardians = my_gs;
			friend_battle = friend_pvp;
			if (friend_battle)
				battle_mode = FieldBattleMode.PVP;
		}

		/// <summary>
		/// When map_ref_id is 0, the map lookup is skipped and ref_map_data stays null from Clear.
		/// An unknown map id logs and returns before any monster is added and before revision is
		/// incremented.
		/// </summary>
		public void Parse(List<object> _field_battle_info, List<object> field_monster_info, int level_to_override)
		{
			Clear();

			JsonDic field_battle_info = (JsonDic)_field_battle_info[0];
			
			map_ref_id = field_battle_info.GetInt("map_ref_id");
			finished_sequence_id = field_battle_info.GetInt("finished_sequence_id");

			var ref_map_table = (RefMap)RefData.GetInstance().GetRefTableData("ref_map");
			if (map_ref_id != 0 && ref_map_table._table_data.TryGetValue(map_ref_id, out ref_map_data) == false)
			{
				UnityEngine.Debug.LogError("there is no map data, map_ref_id : " + map_ref_id);
				return;
			}

			if (field_monster_info != null)
			{
				// Monsters with monster_ref_id 0 are skipped, and the rest are grouped into one
				// BattleContext per sequence_id. A non-zero level_to_override replaces the map
				// record's per-sequence level for every monster.
				foreach (JsonDic monster_data_dic in field_monster_info)
				{
					int monster_ref_id = monster_data_dic.GetInt("monster_ref_id");
					if (monster_ref_id == 0)
						continue;

					int sequence_id = monster_data_dic.GetInt("sequence_id");
					BattleContext seqence_info = null;
					if (battle_context_list.TryGetValue(sequence_id, out seqence_info) == false)
					{
						seqence_info = new BattleContext();
						battle_context_list.Add(sequence_id, seqence_info);
					}

					int level = level_to_override != 0 ? level_to_override : ref_map_data.GetMonsterLevelPerfInSequence( sequence_id );

					seqence_info.Parse(monster_data_dic, level);
				}
			}

			++revision;
		}

		/// <summary>
		/// Uses the same grouping as the overload above, but the map record is passed in directly.
		/// map_ref_id stays 0 after Clear, and finished_sequence_id is left as it was.
		/// </summary>
		public void Parse(RefMap.RefMap_Record ref_map, List<object> field_monster_info, int level_to_override)
		{
			Clear();

			ref_map_data = ref_map;

			if (field_monster_info != null)
			{
				foreach (JsonDic monster_data_dic in field_monster_info)
				{
					int monster_ref_id = monster_data_dic.GetInt("monster_ref_id");
					if (monster_ref_id == 0)
						continue;

					int sequence_id = monster_data_dic.GetInt("sequence_id");

					UnityEngine.Debug.LogWarning("monster_ref_id : " + monster_ref_id + ", sequence_id : " + sequence_id);
					
					BattleContext seqence_info = null;
					if (battle_context_list.TryGetValue(sequence_id, out seqence_info) == false)
					{
						seqence_info = new BattleContext();
						battle_context_list.Add(sequence_id, seqence_info);
					}

					int level = level_to_override != 0 ? level_to_override : ref_map_data.GetMonsterLevelPerfInSequence( sequence_id );

					seqence_info.Parse(monster_data_dic, level);
				}
			}

			++revision;
		}

		/// <summary>
		/// Index 0 is treated as the leader and indexes 1 and 2 as the sub guardians. Each getter
		/// returns null when the array is too short.
		/// </summary>
		public Guardian GetOpponentLeaderGuardian()
		{
			if (pvp_opponent_guardians.Length > 0)
				return pvp_opponent_guardians[0];

			return null;
		}

		public Guardian GetOpponentSubGuardian1()
		{
			if (pvp_opponent_guardians.Length > 1)
				return pvp_opponent_guardians[1];

			return null;
		}

		public Guardian GetOpponentSubGuardian2()
		{
			if (pvp_opponent_guardians.Length > 2)
				return pvp_opponent_guardians[2];

			return null;
		}
	}
}
