/*
 * Holds one raid dungeon's state as read from server JSON: map, monster level, times, clear flag,
 * reward, and up to three monsters with hp and shield. Parse stores the fields and looks up the
 * reference records for the map and for each non-zero monster. It then builds a one-map,
 * three-slot battle layout for FieldBattleContext and loads the saved hp and shield into that
 * context. Clear resets every field and the context. Both bump revision.
 */
using System.Collections.Generic;
using UnityEngine;
using TelteLor;
using TelteLor.MiniJSON;

namespace GarriNex.SandBox
{
    public class UserRaidBattleInfo : BoxedObject
    {
        // cleared: 0 not yet, 1 cleared.
        public enum CLEAR_STATE { UNCLEARED = 0, CLEARED = 1 }

        // user_uid 가 던전의 id임.
        public sec_int user_uid = 0;
        public sec_int map_ref_id = 0;

		//기존에 MapRefMap에서 얻어오던것을 User에 넣음. 
        public sec_int monster_level = 0;
        public sec_string start_time = string.Empty;
        public sec_string finish_time = string.Empty;
        /// <summary>
        /// Stores the server value cast to byte; CLEAR_STATE gives the meaning of 0 and 1.
        /// </summary>
        public sec_byte cleared = 0;
        public sec_int reward_item_ref_id = 0;

        public sec_int monster1_ref_id = 0;
        public sec_int monster1_hp = 0;
        public sec_int monster1_shield = 0;

        public sec_int monster2_ref_id = 0;
        public sec_int monster2_hp = 0;
        public sec_int monster2_shield = 0;

        public sec_int monster3_ref_id = 0;
        public sec_int monster3_hp = 0;
        public sec_int monster3_shield = 0;

        /// <summary>
        /// Filled by Parse only for a non-zero id whose lookup succeeds; Clear sets them back to
        /// null.
        /// </summary>
        public RefMap.RefMap_Record ref_map_data = null;
        public RefMonster.RefMonster_Record ref_monster1_data = null;
        public RefMonster.RefMonster_Record ref_monster2_data = null;
        public RefMonster.RefMonster_Record ref_monster3_data = null;

        /// <summary>
        /// Fed by every Parse and emptied by Clear; callers reach it through GetFieldBattleContext.
        /// </summary>
        FieldBattleContext field_battle_context = new FieldBattleContext();

        public UserRaidBattleInfo()
        { }

        /// <summary>
        /// The id is user_uid in decimal text; for example, 1234 gives "1234".
        /// </summary>
        public string GetDungeonId()
        {
            return user_uid.ToString();
        }

        public void Clear()
        {
            user_uid = 0;
            map_ref_id = 0;
            monster_level = 0;
            start_time = string.Empty;
            finish_time = string.Empty;
            cleared = 0;
            reward_item_ref_id = 0;

            monster1_ref_id = 0;
            monster1_hp = 0;
            monster1_shield = 0;

            monster2_ref_id = 0;
            monster2_hp = 0;
            monster2_shield = 0;

            monster3_ref_id = 0;
            monster3_hp = 0;
            monster3_shield = 0;

            ref_map_data = null;
            ref_monster1_data = null;
            ref_monster2_data = null;
            ref_monster3_data = null;

            field_battle_context.Clear();

            ++revision;
        }

        public void Parse(JsonDic raid_battle_info)
        {
            user_uid = raid_battle_info.GetInt("user_uid");
            map_ref_id = raid_battle_info.GetInt("map_ref_id");
            monster_level  = raid_battle_info.GetInt("monster_level");
            start_time = raid_battle_info.GetString("start_time");
            finish_time = raid_battle_info.GetString("finish_time");
            cleared = (byte)raid_battle_info.GetInt("cleared");
            reward_item_ref_id = raid_battle_info.GetInt("reward_item_ref_id");


            // Each monster's ref id, hp and shield are read under keys that EncryptUtil.FromXor
            // produces at run time.
            monster1_ref_id = raid_battle_info.GetInt(EncryptUtil.FromXor("SUpNV1FGVhR8VkBFe0xH"));
            monster1_hp = raid_battle_info.GetInt(EncryptUtil.FromXor("SUpNV1FGVhR8TFU="));
            monster1_shield = raid_battle_info.GetInt(EncryptUtil.FromXor("SUpNV1FGVhR8V01KQUlH"));

            monster2_ref_id = raid_battle_info.GetInt(EncryptUtil.FromXor("SUpNV1FGVhd8VkBFe0xH"));
            monster2_hp = raid_battle_info.GetInt(EncryptUtil.FromXor("SUpNV1FGVhd8TFU="));
            monster2_shield = raid_battle_info.GetInt(EncryptUtil.FromXor("SUpNV1FGVhd8V01KQUlH"));

            monster3_ref_id = raid_battle_info.GetInt(EncryptUtil.FromXor("SUpNV1FGVhZ8VkBFe0xH"));
            monster3_hp = raid_battle_info.GetInt(EncryptUtil.FromXor("SUpNV1FGVhZ8TFU="));
            monster3_shield = raid_battle_info.GetInt(EncryptUtil.FromXor("SUpNV1FGVhZ8V01KQUlH"));

            // A failed map lookup is only logged: ref_map_data stays null and parsing continues.
            if (this.map_ref_id != 0)
            {
                this.ref_map_data = RefMap.GetInstance().GetMap(map_ref_id);
                if (this.ref_map_data == null)
                {
                    Debug.LogError("there is no map data, map_ref_id : " + this.map_ref_id);
                }
            }

            // Monster lookups follow the same pattern: they are skipped for id 0, and a miss is
            // logged without stopping.
            if (this.monster1_ref_id != 0)
            {
                this.ref_monster1_data = RefMonster.GetMonster(monster1_ref_id);
                if (this.ref_monster1_data == null)
                {
                    Debug.LogError("there is no monster data, monster_ref_id : " + this.monster1_ref_id);
                }
            }

            if (this.monster2_ref_id != 0)
            {
                this.ref_monster2_data = RefMonster.GetMonster(monster2_ref_id);
                if (this.ref_monster2_data == null)
                {
                    Debug.LogError("there is no monster data, monster_ref_id : " + this.monster2_ref_id);
                }
            }

            if (this.monster3_ref_id != 0)
            {
                this.ref_monster3_data = RefMonster.GetMonster(monster3_ref_id);
                if (this.ref_monster3_data == null)
                {
                    Debug.LogError("there is no monster data, monster_ref_id : " + this.monster3_ref_id);
                }
            }


            // Builds the one-entry map array for the battle context, with finished_sequence_id 0.
            // Numbers are added as double.
            List<object> battle_map_info_array = new List<object>();
            JsonDic battle_map_info = new JsonDic();
            {
                battle_map_info.Add("map_ref_id", (double)this.map_ref_id);
                battle_map_info.Add("finished_sequence_id", (double)0);
            }
            battle_map_info_array.Add(battle_map_info);

            // All three monsters go into sequence 1, slots 1 to 3, even when an id is 0, so the
            // context always receives three entries.
            List<object> battle_map_monster_array = new List<object>();
            {
                JsonDic battle_map_monster1_info = new JsonDic();
                {
                    battle_map_monster1_info.Add("monster_ref_id", (double)this.monster1_ref_id);
                    battle_map_monster1_info.Add("sequence_id", (double)1);
                    battle_map_monster1_info.Add("slot_id", (double)1);
                }
                battle_map_monster_array.Add(battle_map_monster1_info);

                JsonDic battle_map_monster2_info = new JsonDic();
                {
                    battle_map_monster2_info.Add("monster_ref_id", (double)this.monster2_ref_id);
                    battle_map_monster2_info.Add("sequence_id", (double)1);
                    battle_map_monster2_info.Add("slot_id", (double)2);
                }
                battle_map_monster_array.Add(battle_map_monster2_info);

                JsonDic battle_map_monster3_info = new JsonDic();
                {
                    battle_map_monster3_info.Add("monster_ref_id", (double)this.monster3_ref_id);
                    battle_map_monster3_info.Add("sequence_id", (double)1);
                    battle_map_monster3_info.Add("slot_id", (double)3);
                }
                battle_map_monster_array.Add(battle_map_monster3_info);
            }
            // The context must be parsed first, because the hp and shield calls below address the
            // sequence 1 slots this layout creates.
            field_battle_context.Parse(battle_map_info_array, battle_map_monster_array, this.monster_level);

            // The saved hp and shield go only into slots with a non-zero monster id; an empty slot
            // keeps whatever the context set for it.
            if (this.monster1_ref_id != 0)
            {
                field_battle_context.SetMonsterHp(1, 1, this.monster1_hp);
                field_battle_context.SetMonsterShield(1, 1, this.monster1_shield);
            }

            if (this.monster2_ref_id != 0)
            {
                field_battle_context.SetMonsterHp(1, 2, this.monster2_hp);
                field_battle_context.SetMonsterShield(1, 2, this.monster2_shield);
            }

            if (this.monster3_ref_id != 0)
            {
                field_battle_context.SetMonsterHp(1, 3, this.monster3_hp);
                field_battle_context.SetMonsterShield(1, 3, this.monster3_shield);
            }

            ++revision;
        }

        /// <summary>
        /// Reflects the latest Parse or Clear.
        /// </summary>
        public FieldBattleContext GetFieldBattleContext()
        {
            return field_battle_context;
        }
    }
}
