/*
 * Builds EventDesc analytics records. Each static builder fills the state, category, action and
 * label strings from format templates, and some also add custom dimensions, metrics and JSON
 * snapshots to Rest. The achievement and chat builders wrap their work in try/catch: after logging
 * any exception, they return the record as far as it was filled. The battle builders do not catch.
 * Battle states share one prefix built from BuildBattleType plus the map's season, floor and
 * stage, so the start, phase, kill and finish events of one stage line up under the same path.
 */
using System;
using System.Collections.Generic;
using TelteLor.MiniJSON;
using GarriNex.SandBox;

namespace GarriNex
{
    public class EventDescBuilder_Achievement
    {
        public const string state_achievement = "/town/achievement";
        public const string ec_achievement = "achievement";
        public const string ea_accoplish = "accomplish_achievement";
        public const string ea_reward = "reward_achievement";
        /// <summary>
        /// Both label templates pad the id to seven digits and the sequence to three: id 42,
        /// sequence 3 formats as /achievement_ref_id0000042/sequence003. Wider numbers are printed
        /// in full.
        /// </summary>
        public const string el_accomplish = "/achievement_ref_id{0:0000000}/sequence{1:000}";
        public const string el_reward = "/achievement_ref_id{0:0000000}/sequence{1:000}";

        public static EventDesc Accomplish(int achievement_ref_id, int seq)
        {
            EventDesc result = new EventDesc();
            try
            {
                result.State = state_achievement;
                result.EventCategory = ec_achievement;
                result.EventAction = ea_accoplish;
                result.EventLabel = string.Format(el_accomplish, achievement_ref_id, seq);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
            return result;
        }
        public static EventDesc Reward(int achievement_ref_id, int seq)
        {
            EventDesc result = new EventDesc();
            try
            {
                result.State = state_achievement;
                result.EventCategory = ec_achievement;
                result.EventAction = ea_reward;
                result.EventLabel = string.Format(el_reward, achievement_ref_id, seq);
                // Attaches the current inventory and guardian slot data from the other builders.
                // If either call throws, the exception is logged and the record is returned with
                // only the fields set before it.
                result.Rest.Add("items", EventDescBuilder_Inventory.GetInventoryData());
                result.Rest.Add("guardians", EventDescBuilder_Guardian.GetGuardianSlotData());
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
            return result;
        }
    }

    public class EventDescBuilder_Battle
    {
        public const string state_field = "field";
        public const string state_special = "special";
        public const string state_challenge = "challenge";
        public const string state_pvp = "pvp";
        public const string state_win = "win";
        public const string state_lose = "lose";
        public const string state_abandon = "abandon";
        public const string state_auto = "auto";
        public const string state_manual = "manual";

        public const string ec_combat = "combat";
        public const string el_monster = "/mob_type{0}/mob_id{1:000000}";
        public const string el_player = "player";

        public const string ea_monster_death = "/{0}/mob_death";        // {0} : manual | auto
        public const string ea_battle_finish = "/{0}/player_{1}";       // {0} : manual | auto, {1} : win | lose | abandon

        public const string state_battle_start = "/{0}_season{1:000000}/area{2:00}/stage{3:00}/entry";        // {0} : field | special | challenge, season[000000] / floor[00] / stage[00]
        public const string state_battle_phase_start = "/{0}_season{1:000000}/area{2:00}/stage{3:00}/phase{4:000}";     // {0} : field | special | challenge, season[000000] / floor[00] / stage[00] / phase[000]
        public const string state_battle_kill_monster = "/{0}_season{1:000000}/area{2:00}/stage{3:00}/phase{4:000}";    // {0} : field | special | challenge, season[000000] / floor[00] / stage[00] / phase[000]
        public const string state_battle_finished = "/{0}_season{1:000000}/area{2:00}/stage{3:00}/{4}";   // {0} : field | special | challenge, season[000000] / floor[00] / stage[00], {4} : win | lose | abandon

        public const string custom_dim_guardian = "/grade{0}/type{1}/guardian_ref_id{2:000000}/level{3:00}";    // grade[0] / type[0] / guardian_ref_id[000000] / level[00]
        public const string custom_dim_item = "/part{0}/grade{1}/level{2:00}/gem_grade{3}/gem_level{4:00}";   // part[0] / grade[0] / level[00] / gem_grade[0] / level[00]
        public const string custom_dim_skill = "/skill_ref_id{0:000000}/skill_level{1:00}";                    // skill_ref_id[000000] [{0}] / level[00]
        public const string custom_dim_monster = "/mob_type1/{0},/mob_type2/{1},/mob_type3/{2},/mob_type4/{3},/mob_type5/{4}";
        public const string custom_dim_turn = "/phase{0:000}/turn{1:000}";

        /// <summary>
        /// Maps a map type to the prefix used in every battle state path. Unknown types yield "0",
        /// which gives paths starting with /0_season.
        /// </summary>
        public static string BuildBattleType(int map_type)
        {
            string result;
            switch(map_type)
            {
                case Map.MapTypeEnum.FieldMap:
                case Map.MapTypeEnum.FieldMapEpic:
                    result = state_field;
                    break;
                case Map.MapTypeEnum.Special_Acid:
                case Map.MapTypeEnum.Special_Windy:
                case Map.MapTypeEnum.Special_Dark:
                case Map.MapTypeEnum.SpecialMap:
                    result = state_special;
                    break;
                case Map.MapTypeEnum.ChallengeMap:
                    result = state_challenge;
                    break;
                default:
                    result = "0";
                    break;
            }

            return result;
        }

        public static EventDesc CreateBattleStart(RefMap.RefMap_Record ref_map, Guardian[] guardians, GameItem[] items, SkillActive[] skills, List<RefMonster.RefMonster_Record> monsters)
        {
            string battle_type = BuildBattleType(ref_map.map_type);
            EventDesc result = new EventDesc();
            // For example, a field map in season 12, floor 3, stage 5 gives
            // /field_season000012/area03/stage05/entry.
            result.State = string.Format(state_battle_start, battle_type, ref_map.season_id, ref_map.floor, ref_map.stage);
            // Reads exactly the first three guardians, the first six items and the first two
            // skills, so the arrays must be at least that long. Empty positions are still recorded
            // with all-zero values, so every dimension from cd7 to cd17 is present.
            string[] guardian_custom_dims = new string[3] {"cd7", "cd8", "cd9"};
            for (int i = 0; i < guardian_custom_dims.Length; i++)
            {
                if (guardians[i] == null)
                {
                    result.CustomDim.Add(guardian_custom_dims[i], string.Format(custom_dim_guardian, 0, 0, 0, 0));
                    continue;
                }
                Guardian gd = guardians[i];
                result.CustomDim.Add(guardian_custom_dims[i], string.Format(custom_dim_guardian, gd.GetGrade(), gd.HpSeries, gd.RefId, gd.Level));
            }
            string[] item_custom_dims = new string[6] { "cd10", "cd11", "cd12", "cd13", "cd14", "cd15" };
            for (int i = 0; i < item_custom_dims.Length; i++)
            {
                if (items[i] == null)
                {
                    result.CustomDim.Add(item_custom_dims[i], string.Format(custom_dim_item, 0, 0, 0, 0, 0));
                    continue;
                }
                GameItem it = items[i];
                int gem_grade = 0;
                int gem_level = 0;

                // Only attachment 1 feeds the gem fields. When it is absent, both gem values stay
                // 0.
                GameItem gt = it.GetAttachmentItem(1);
                if (gt != null)
                {
                    gem_grade = gt.GetGrade();
                    gem_level = gt.EnchantedLevel;
                }
                result.CustomDim.Add(item_custom_dims[i], string.Format(custom_dim_item, 
                    it.GetDescType(),
                    it.GetGrade(),
                    it.EnchantedLevel,
                    gem_grade,
                    gem_level));
            }
            string[] skills_custom_dims = new string[2] {"cd16", "cd17"};
            for (int i = 0; i < skills_custom_dims.Length; i++)
            {
                if (skills[i] == null)
                {
                    result.CustomDim.Add(skills_custom_dims[i], string.Format(custom_dim_skill, 0, 0));
                    continue;
                }
                SkillActive sa = skills[i];
                result.CustomDim.Add(skills_custom_dims[i], string.Format(custom_dim_skill, sa.GetSkillID(), sa.GetLevel()));
            }

            // Counts monsters by attribute, used as a 1-based index, so attributes must lie in
            // 1..5. Monsters with attributes 1, 1 and 3 give
            // /mob_type1/2,/mob_type2/0,/mob_type3/1,/mob_type4/0,/mob_type5/0.
            int[] monster_count = new int[5];
            foreach(var i in monsters)
            {
                ++monster_count[i.attribute - 1];
            }
            result.CustomDim.Add("cd18", string.Format(custom_dim_monster, 
                monster_count[0],
                monster_count[1],
                monster_count[2],
                monster_count[3],
                monster_count[4]));

            // Full JSON snapshots of the non-null guardians and items go into Rest as strings,
            // each list wrapped under one key. The Rest entry is skipped when no entry is
            // non-null.
            List<object> list_guardians = new List<object>();
            foreach (var g in guardians)
            {
                if (g != null)
                    list_guardians.Add(g.ToJson());
            }
            if (0 < list_guardians.Count)
            {
                JsonDic guardian_data = new JsonDic();
                guardian_data.Add("guardians", list_guardians);
                result.Rest.Add("guardians", guardian_data.ConvertToString());
            }

            List<object> list_items = new List<object>();
            foreach (var it in items)
            {
                if (it != null)
                    list_items.Add(it.ToJson());
            }
            if (0 < list_items.Count)
            {
                JsonDic item_data = new JsonDic();
                item_data.Add("items", list_items);
                result.Rest.Add("items", item_data.ConvertToString());
            }

            return result;
        }

        public static EventDesc CreateBattlePhaseStart(RefMap.RefMap_Record ref_map, int phase)
        {
            string battle_type = BuildBattleType(ref_map.map_type);
            EventDesc result = new EventDesc();
            // Uses the same prefix as the start event, with a three-digit phase in place of
            // /entry; for example, phase 2 ends in /phase002.
            result.State = string.Format(state_battle_phase_start, battle_type, ref_map.season_id, ref_map.floor, ref_map.stage, phase);
            return result;
        }

        public static EventDesc CreateBattleKillMonster(RefMap.RefMap_Record ref_map, int phase, RefMonster.RefMonster_Record ref_monster, bool auto)
        {
            string battle_type = BuildBattleType(ref_map.map_type);
            EventDesc result = new EventDesc();
            // The state matches the phase-start format, so kills group under their phase. The
            // label carries the monster's attribute and six-digit ref id, and the action records
            // whether auto mode was on.
            result.State = string.Format(state_battle_kill_monster, battle_type, ref_map.season_id, ref_map.floor, ref_map.stage, phase);
            result.EventCategory = ec_combat;
            result.EventLabel = string.Format(el_monster, ref_monster.attribute, ref_monster.ref_id);
            result.EventAction = string.Format(ea_monster_death, auto ? state_auto : state_manual);
            return result;
        }

        public static EventDesc CreateBattleFinished(RefMap.RefMap_Record ref_map, bool auto, string result, int phase, int turn, int exp, int gold, int trophy, List<GameItem> items)
        {
            string battle_type = BuildBattleType(ref_map.map_type);
            EventDesc c_result = new EventDesc();
            // The result string goes verbatim into both the state path and the action: auto mode
            // with "win" gives the action /auto/player_win.
            c_result.State = string.Format(state_battle_finished, battle_type, ref_map.season_id, ref_map.floor, ref_map.stage, result);
            c_result.EventCategory = ec_combat;
            c_result.EventLabel = el_player;
            c_result.EventAction = string.Format(ea_battle_finish, auto ? state_auto : state_manual, result);
            // cd19 records where the battle ended; for example, phase 2, turn 15 gives
            // /phase002/turn015. Exp, gold and trophy are stored as strings under cm1 to cm3.
            c_result.CustomDim.Add("cd19", string.Format(custom_dim_turn, phase, turn));
            c_result.CustomMetric.Add("cm1", exp.ToString());
            c_result.CustomMetric.Add("cm2", gold.ToString());
            c_result.CustomMetric.Add("cm3", trophy.ToString());

            // A null or empty acquired-items list adds no item_acquired entry.
            if (items != null)
            {
                List<object> list_items = new List<object>();
                foreach (var i in items)
                {
                    list_items.Add(i.ToJson());
                }
                if (0 < list_items.Count)
                {
                    JsonDic item_acquired = new JsonDic();
                    item_acquired.Add("items", list_items);
                    c_result.Rest.Add("item_acquired", item_acquired.ConvertToString());
                }
            }
            return c_result;
        }        
    }

    public class EventDescBuilder_Chat
    {
        public const string ec_chat = "chat";
        public const string el_chat = "chat";

        public static EventDesc Chat(string message, string state)
        {
            EventDesc result = new EventDesc();
            try
            {
                // The caller's state gets a leading slash, so "lobby" becomes "/lobby".
                result.State = "/" + state;
                result.EventCategory = ec_chat;
                result.EventLabel = el_chat;
                // Only the message length is recorded, never its text. A null message throws here:
                // the exception is logged and EventValue stays unset, while state, category and
                // label are already filled.
                result.EventValue = Convert.ToString(message.Length);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
            return result;
        }
    }
}
