/*
 * Holds hero reference rows keyed by integer id, lists the heroes of a map in id order, and turns
 * one row into a ready PlayerCharacter. The table is filled from outside: StartParse empties the
 * dictionary, then MakeNewRecord is called once per row key and returns the empty record for the
 * caller to fill. CreateHero builds a dictionary of default character fields and parses it into a
 * PlayerCharacter. It then equips seven items, loads the active skills of the hero's class,
 * attaches the row and sets HP to the maximum.
 */
using UnityEngine;
using TelteLor;
using System.Collections;
using System.Collections.Generic;
using TelteLor.MiniJSON;

namespace GarriNex.SandBox
{
    public class RefHeroes : RefDataTable
    {
        /// <summary>
        /// Cached table, filled lazily by GetInstance and null until a lookup there succeeds.
        /// </summary>
        public static RefHeroes instance = null;

        /// <summary>
        /// One hero row; it has no Parse override, so filling its fields is left to RefDataRecord.
        /// </summary>
        public class RefHeroes_Record : RefDataRecord
        {
            public int hero_ref_id;
            public string description;
            public int class_type;
            public int level;
            public int map_ref_id;
            public int attack;
            public int attr_poison_gain;
            public int attr_ice_gain;
            public int attr_lightening_gain;
            public int attr_rock_gain;
            public double critical_rate;
            public double critical_damage_rate;
            public int item_ref_id1;
            public int item_ref_id2;
            public int item_ref_id3;
            public int item_ref_id4;
            public int item_ref_id5;
            public int item_ref_id6;
            public int item_ref_id7;
            public int skill_level;
            public int cost_cash;
            public string resource;

            /// <summary>
            /// Resources.Load returns null for a missing path, and the as-cast also yields null
            /// when the asset is not a Texture.
            /// </summary>
            public Texture _GetImageTexture()
            {
                return Resources.Load(resource, typeof(Texture)) as Texture;
            }

        } // RefHeroes_Record

        /// <summary>
        /// Keyed by the parsed row key, which is separate from the hero_ref_id field.
        /// </summary>
        public Dictionary<int, RefHeroes_Record> _table_data = new Dictionary<int, RefHeroes_Record>();

        public RefHeroes()
        {
        }

        public override void StartParse()
        {
            _table_data.Clear();
        }

        public override RefDataRecord MakeNewRecord(string key)
        {
            RefHeroes_Record record = new RefHeroes_Record();
            // int.Parse throws on a non-numeric key and Add throws on a repeated one, so one bad
            // or duplicate row aborts the load.
            _table_data.Add(int.Parse(key), record);
            return record;
        }

        public static RefHeroes GetInstance()
        {
            // A null result is not cached, so a call made before the table is registered is
            // retried on the next call.
            if(instance == null)
            {
                instance = RefData.GetInstance().GetRefTableData("ref_heroes") as RefHeroes;
            }

            return instance;
        }

        /// <summary>
        /// Scans every hero; a map with no heroes gives an empty array, not null.
        /// </summary>
        public RefHeroes.RefHeroes_Record[] GetHeroList(int map_ref_id)
        {
            List<RefHeroes.RefHeroes_Record> hero_list = new List<RefHeroes.RefHeroes_Record>();
            foreach(RefHeroes_Record record in _table_data.Values)
            {
                if(record.map_ref_id == map_ref_id)
                {
                    hero_list.Add(record);
                }
            }


            // Dictionary enumeration order is not defined, so sorting gives callers a fixed
            // ascending hero_ref_id order.
            hero_list.Sort(new Compare_Hero());

            return hero_list.ToArray();
        }

        public PlayerCharacter CreateHero(int _hero_ref_id)
        {
            RefHeroes_Record hero_ref_data = null;
            // An unknown id returns null before anything is built.
            if(_table_data.TryGetValue(_hero_ref_id, out hero_ref_data) == false)
            {
                return null;
            }

            // The character gets fixed identity text, zero uids and zeroed counters, with numbers
            // stored as doubles; only class, level and name come from the row.
            JsonDic char_json = new JsonDic();
            char_json.Add("account_id", "hero");
            char_json.Add("account_type", "hero");
            char_json.Add("user_uid", 0d);
            char_json.Add("pc_uid", 0d);
            char_json.Add("class_type", (double)hero_ref_data.class_type);
            char_json.Add("level", (double)hero_ref_data.level);
            char_json.Add("name", RefGameText.GetName(hero_ref_data.hero_ref_id));
            char_json.Add("exp", 0d);
            char_json.Add("passive_skill_point", 0d);
            // This key is computed by EncryptUtil.FromXor at runtime; its value is zero like the
            // other counters.
            char_json.Add(EncryptUtil.FromXor("TFU="), 0d);
            char_json.Add("energy", 0d);
            char_json.Add("last_energy_charged_time", "2013-06-17 00:00:00");
            char_json.Add("rp", 0d);
            char_json.Add("last_rp_charged_time", "2013-06-17 00:00:00");
            char_json.Add("inventory_size", 0d);

            PlayerCharacter player_char = new PlayerCharacter();
            // Parse has to run first, because the equips and skills below are reached through the
            // parsed character.
            player_char.Parse(char_json);

            {
                // Only this first item carries the hero's attack and critical stats; the other six
                // set RefId alone, and each is placed in the slot returned by its GetItemType.
                GameItem item = new GameItem();
                item.RefId = hero_ref_data.item_ref_id1;
                item.MaxAttack= hero_ref_data.attack;
                item.CriticalRate = hero_ref_data.critical_rate;
                item.CriticalDamageRate = hero_ref_data.critical_damage_rate;


                player_char.GetEquips().SetItem(item.GetItemType(), item);
            }

            {
                GameItem item = new GameItem();
                item.RefId = hero_ref_data.item_ref_id2;
                player_char.GetEquips().SetItem(item.GetItemType(), item);
            }

            {
                GameItem item = new GameItem();


                item.RefId = hero_ref_data.item_ref_id3;
                player_char.GetEquips().SetItem(item.GetItemType(), item);
            }

            {
                GameItem item = new GameItem();

                item.RefId = hero_ref_data.item_ref_id4;
                player_char.GetEquips().SetItem(item.GetItemType(), item);
            }

            {
                GameItem item = new GameItem();

                item.RefId= hero_ref_data.item_ref_id5;
                player_char.GetEquips().SetItem(item.GetItemType(), item);
            }

            {
                GameItem item = new GameItem();

                item.RefId = hero_ref_data.item_ref_id6;
                player_char.GetEquips().SetItem(item.GetItemType(), item);
            }

            {
                GameItem item = new GameItem();

                item.RefId = hero_ref_data.item_ref_id7;
                player_char.GetEquips().SetItem(item.GetItemType(), item);
            }

            List<object> active_skill_list = new List<object>();
            // class_type is narrowed to byte for the skill lookup; every active skill of that
            // class is added at the hero's skill_level and marked as selected.
            foreach(RefSkillActiveSelect.RefSkillActiveSelect_Record record in RefSkillActiveSelect.GetInstance().GetList((byte)hero_ref_data.class_type))
            {
                JsonDic skill_json = new JsonDic();
                skill_json.Add("skill_id", (double)record.original_ref_id);
                skill_json.Add("level", (double)hero_ref_data.skill_level);
                skill_json.Add("selected", 1d);

                active_skill_list.Add(skill_json);
            }
            player_char.GetSkillActive().Parse(active_skill_list);
            player_char.SetRefHero(hero_ref_data);

            // Runs after the items, skills and hero row are set, so GetMaxHp reads the finished
            // character.
            player_char.Hp = player_char.GetMaxHp();

            return player_char;
        }

        /// <summary>
        /// Orders records by ascending hero_ref_id; equal ids compare as 0, and List.Sort keeps no
        /// fixed order between them.
        /// </summary>
        public class Compare_Hero : IComparer<RefHeroes_Record>
        {
            public int Compare(RefHeroes_Record a, RefHeroes_Record b)
            {
                if (a.hero_ref_id < b.hero_ref_id)
                    return -1;

                else if (a.hero_ref_id > b.hero_ref_id)
                    return 1;

                return 0;
            } // compare
        }
    }
} // namespace GarriNex.SandBox
