/*
 * Keeps the battle participants in two indexes: BattleObjectManager holds every field object under
 * a string name, and BattleObjectSet holds one battle's participants under their ObjId.
 * GetCurBattleObjects builds a set from all players, all guardians and the monsters of the given
 * sequence, and that set then answers enemy, ally, guardian and player-character queries using the
 * single-letter type codes "p", "g" and "m" together with ObjGroup.
 */
using System.Collections.Generic;

namespace GarriNex.SandBox
{
    public class BattleObjectSet
    {
        /// <summary>
        /// Keyed by ObjId, so objects of different types must still have distinct ids within one
        /// set.
        /// </summary>
        private Dictionary<int, BattleObject> _list = new Dictionary<int, BattleObject>();
        public BattleObjectSet()
        {
        }
        public void Add(BattleObject obj)
        {
            // Dictionary.Add throws ArgumentException when an object with the same ObjId is
            // already present.
            _list.Add(obj.ObjId, obj);
        }
        public BattleObject[] Get()
        {
            BattleObject[] result = new BattleObject[_list.Count];            
            // Returns a new array, so callers may change it without affecting the set.
            _list.Values.CopyTo(result, 0);

            return result;
        }
        public BattleObject Get(int obj_id)
        {
            BattleObject result = null;
            
            _list.TryGetValue(obj_id, out result);
            
            return result;
        }
        public Guardian FindGuardianByUid(long uid)
        {
            foreach (BattleObject bo in _list.Values)
            {
                // The type code decides the cast, so any object with ObjType "g" must be a
                // Guardian.
                if(bo.ObjType == "g")
                {
                    Guardian found_guardian = (Guardian)bo;
                    if (found_guardian.GuardianUid == uid)
                        return found_guardian;
                }
            }
            return null;
        }
        public BattleObject[] GetEnemy(string attacker_group)
        {
            List<BattleObject> result = new List<BattleObject>();            

            foreach (BattleObject u in _list.Values)
            {
                // Every object outside the attacker's group counts, guardians and dead objects
                // included.
                if (u.ObjGroup != attacker_group)
                {
                    result.Add(u);
                }
            }

            return result.ToArray();
        }
        public int GetAliveEnemyCount(string attacker_group)
        {
            int alive_count = 0;
            foreach (BattleObject u in _list.Values)
            {
                // Guardians are left out here because IsDead never reports them dead, so they
                // would always count as alive.
                if (u.ObjGroup != attacker_group &&
                    u.ObjType != "g" &&
                    !u.IsDead())
                {
                    ++alive_count;
                }
            }
            return alive_count;
        }
        public int GetAliveAllyCount(string attacker_group)
        {
            int alive_count = 0;
            foreach (BattleObject u in _list.Values)
            {
                // No guardian filter here, so allied guardians always count as alive.
                if (u.ObjGroup == attacker_group &&
                    !u.IsDead())
                {
                    ++alive_count;
                }
            }
            return alive_count;
        }

        public BattleObject GetMyPC(BattleObject battle_object)
        {
            // Exact type comparison: a subclass of PlayerCharacter neither returns itself nor
            // matches in the loop.
            if(battle_object.GetType() == typeof(PlayerCharacter))
            {
                return battle_object;
            }

            foreach (BattleObject u in _list.Values)
            {
                if (u.ObjGroup == battle_object.ObjGroup && u.GetType() == typeof(PlayerCharacter))
                {
                   return u;
                }
            }
            return null;
        }
    }
    public class BattleObjectManager
    {
        private Dictionary<string, BattleObject> field_battle_object_dic = new Dictionary<string, BattleObject>();
        public BattleObjectManager()
        {
        }
        public void Clear()
        {
            foreach (BattleObject u in field_battle_object_dic.Values)
            {
                u.UnlinkFieldObject();
            }
            field_battle_object_dic.Clear();
        }
        public void Remove(string name)
        {
            if (field_battle_object_dic.ContainsKey(name))
            {
                field_battle_object_dic.Remove(name);
            }
        }
        public void Add(string name, BattleObject obj)
        {
            // Removing first lets Add replace an existing entry instead of throwing on a duplicate
            // name.
            Remove(name);

            field_battle_object_dic.Add(name, obj);
        }
        public BattleObject Get(string name)
        {
            // Logs a warning on every lookup, whether or not the name is found.
            UnityEngine.Debug.LogWarning("BattleObjectManager - Get - name : " + name);
            BattleObject result = null;

            field_battle_object_dic.TryGetValue(name, out result);

            return result;
        }

        public BattleObjectSet GetCurBattleObjects(int cur_seq_id)
        {
            // Players are added first, then guardians, then the sequence's monsters; a shared
            // ObjId across any of them makes the Add call throw.
            BattleObjectSet set = new BattleObjectSet();
            foreach (PlayerCharacter u in GetPlayerCharacters())
            {
                set.Add(u);
            }
            foreach (Guardian u in GetGuardians())
            {
                set.Add(u);
            }            
            foreach (BattleMonsterInfo u in GetMonsters(cur_seq_id))
            {
                set.Add(u);
            }            
            
            return set;
        }

        public PlayerCharacter[] GetPlayerCharacters()
        {
            List<PlayerCharacter> result = new List<PlayerCharacter>();            

            foreach (BattleObject u in field_battle_object_dic.Values)
            {
                // The type code decides the cast, so objects with ObjType "p" must be
                // PlayerCharacter instances.
                if ("p" == u.ObjType)
                {
                    result.Add((PlayerCharacter)u);
                }
            }            

            return result.ToArray();
        }
        public Guardian[] GetGuardians()
        {
            List<Guardian> result = new List<Guardian>();            

            foreach (BattleObject u in field_battle_object_dic.Values)
            {
                if ("g" == u.ObjType)
                {
                    result.Add((Guardian)u);
                }
            }            

            return result.ToArray();
        }
        // 디테일 정보에 시퀀스 정보가 필요하여 시퀀스에 속한 몬스터 정보는 몬스터 뿐만 아니라 시퀀스 sequnce id 별로 검색한다.
        public BattleMonsterInfo[] GetMonsters(int cur_seq)
        {
            List<BattleMonsterInfo> result = new List<BattleMonsterInfo>();            

            foreach (BattleObject u in field_battle_object_dic.Values)
            {
                // Monsters whose AssocSeq differs from cur_seq are skipped even if they are still
                // registered.
                if ("m" == u.ObjType && cur_seq == u.AssocSeq)
                {
                    result.Add((BattleMonsterInfo)u);
                }
            }            

            return result.ToArray();
        }   
        public Guardian[] GetGuardians(string group)
        {
            List<Guardian> result = new List<Guardian>();            

            foreach (BattleObject u in field_battle_object_dic.Values)
            {
                if ("g" == u.ObjType && u.ObjGroup == group)
                {
                result.Add((Guardian)u);                    
                }
            }            

            return result.ToArray();
        }
        public PlayerCharacter[] GetPlayerCharacters(string group)
        {
            List<PlayerCharacter> result = new List<PlayerCharacter>();            

            foreach (BattleObject u in field_battle_object_dic.Values)
            {
                if ("p" == u.ObjType && u.ObjGroup == group)
                {
                    result.Add((PlayerCharacter)u);                    
                }
            }            

            return result.ToArray();
        }    
    }
}
