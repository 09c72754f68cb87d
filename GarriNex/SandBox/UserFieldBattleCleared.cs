/*
 * Tracks clear records for field battle maps, keyed by map reference id. Parse merges server
 * records into the dictionary without removing any; when called from a battle result it also
 * raises the stage-clear tutorial event for maps cleared for the first time. Queries pick the most
 * recently cleared map, the highest cleared map per map category, and total clear counts.
 */
using System;
using System.Collections.Generic;
using TelteLor.MiniJSON;
using TelteLor;
using UnityEngine;


namespace GarriNex.SandBox
{
    public class UserFieldBattleCleared : BoxedObject
    {
        /// <summary>
        /// Set by the constructor, so it refers to the most recently created instance.
        /// </summary>
        public static UserFieldBattleCleared instance = null;
        private Dictionary<int, ClearedInfo> battle_cleared_info = new Dictionary<int, ClearedInfo>();

        public UserFieldBattleCleared()
            : base()
        {
            instance = this;
        }

        public void Clear()
        {
            battle_cleared_info.Clear();
        }

        /// <summary>
        /// 가장 최근에 클리어한 스테이지 정보를 반환한다. (클리어하지 않은 경우 null을 반환함)
        /// </summary>
        /// <returns></returns>
        public ClearedInfo GetLastClearedInfo()
        {
            // min starts at 0, which marks that no candidate has been chosen yet, so the first
            // entry is always taken.
            double min = 0;
            ClearedInfo _last_cleared_info = null;
            

            foreach (ClearedInfo _info in battle_cleared_info.Values)
            {
                // Elapsed minutes since the last clear; the smallest value is the most recent
                // clear, for example 5 minutes beats 120.
                TimeSpan ts = DateTime.UtcNow - DateTime.Parse(_info.last_clear_time);
                if (ts.TotalMinutes < min || min == 0)
                {
                    min = ts.TotalMinutes;
                    _last_cleared_info = _info;
                }
            }

            return _last_cleared_info;
        }

        /// <summary>
        /// Both outputs start as null and stay null when no map of that kind is held.
        /// </summary>
        public void GetMyMaxClearedInfo(out ClearedInfo info_normal, out ClearedInfo info_train)
        {
            info_normal = null;
            info_train = null;

            foreach (ClearedInfo _info in battle_cleared_info.Values)
            {
                RefMap.RefMap_Record _map_data = RefMap.GetInstance().GetMap(_info.map_ref_id);
                // Maps missing from RefMap are ignored.
                if (null == _map_data)
                {
                    continue;
                }

                // Dungeon and 3v3 arena maps share one output, which ends up holding the highest
                // map_ref_id of those maps.
                if (_map_data.map_type == (int)RefMap.Type.Dungeon || _map_data.map_type == (int)RefMap.Type.Arena3Vs3)
                {
                    if (null == info_normal)
                    {
                        info_normal = _info;
                    }
                    else if(_info.map_ref_id > info_normal.map_ref_id)
                    {
                        info_normal = _info;
                    }
                }
                else if (_map_data.map_type == 21)
                {
                    if (null == info_train)
                    {
                        info_train = _info;
                    }
                    else if (_info.map_ref_id > info_train.map_ref_id)
                    {
                        info_train = _info;
                    }
                }
            }
        }

        /// <summary>
        /// Returns null for a map with no record.
        /// </summary>
        public ClearedInfo GetClearedInfo(int map_ref_id)
        {
            ClearedInfo _cleared_info = null;
            battle_cleared_info.TryGetValue(map_ref_id, out _cleared_info);
            return _cleared_info;
        }

        /// <summary>
        /// A record with a clear_count of 0 does not count as cleared.
        /// </summary>
        public bool IsCleared(int map_ref_id)
        {
            ClearedInfo _cleared_info = null;
            if (battle_cleared_info.TryGetValue(map_ref_id, out _cleared_info))
            {
                return _cleared_info.clear_count >= 1;
            }
            return false;
        }

        /// <summary>
        /// Merges records rather than replacing them; battle_clear marks calls made with a battle
        /// result, the only case in which tutorial events are raised.
        /// </summary>
        public void Parse(List<object> field_battle_cleared, bool battle_clear = false)
        {
            foreach (object it in field_battle_cleared)
            {
                JsonDic json = (JsonDic)it;
                ClearedInfo _new_info = new ClearedInfo();
                _new_info.Parse(json);

                ClearedInfo _cleared_info = null;
                bool is_new = false;
                // A map not yet held is stored as the new object itself and counts as a new clear.
                if (false == battle_cleared_info.TryGetValue(_new_info.map_ref_id, out _cleared_info))
                {
                    battle_cleared_info.Add(_new_info.map_ref_id, _new_info);
                    is_new = true;
                }
                else
                {
                    // 이미 갖고 있는 경우 (BattleResult 에서 업데이트 하는 경우)
                    // (갖고 있었으나 최초 클리어가 아니었을 경우) 또는 (갖고 있지 않아서 추가하였을 경우)
                    if (battle_clear && _cleared_info.clear_count == 0) 
                    {
                        // This check runs before the existing record is re-parsed, so it sees the
                        // old count of 0.
                        is_new = true;
                    }
                    // Existing records are updated in place, so references held elsewhere see the
                    // new values.
                    _cleared_info.Parse(json);
                }

                if (battle_clear && is_new)
                {
                    // For example, a battle result for a held map whose old clear_count was 0
                    // raises the stage-clear tutorial event for that map.
                    UserGameFunction.instance.RizeEventClearMap(_new_info.map_ref_id);
                }

            }
            // Revision is incremented once per call.
            ++revision;
        }


        /// <summary>
        /// Sums clear_count over every map, so repeated clears of one map all count.
        /// </summary>
        public int CalcTotalClearedCount()
        {
            int count = 0;
            foreach (var info in battle_cleared_info.Values)
            {
                count += info.clear_count;
            }

            return count;
        }


        public class ClearedInfo
        {

            /// <summary>
            /// 맵 레퍼런스 아이디
            /// </summary>
            public sec_int map_ref_id;

            /// <summary>
            /// 최초 클리어 일시
            /// </summary>
            public sec_string first_clear_time;

            /// <summary>
            /// 최근 클리어 일시
            /// </summary>
            public sec_string last_clear_time;

            /// <summary>
            /// 총 몇 번을 클리어했는지의 횟수
            /// </summary>
            public sec_int clear_count;

            /// <summary>
            /// 제조 노력치 아이템 ID
            /// </summary>
            public sec_int intended_item_ref_id ;

            /// <summary>
            /// 최근 제조 노력치 아이템 ID
            /// </summary>
            public sec_string last_intended_item_updated;

            /// <summary>
            /// 최고 기록 Trophy 정보
            /// </summary>
            public sec_int best_cleared_trophy;

            public ClearedInfo()
            {
            }

            public void Parse(JsonDic _data)
            {
                map_ref_id = _data.GetInt("map_ref_id");
                first_clear_time = _data.GetString("first_clear_time");
                last_clear_time = _data.GetString("last_clear_time");
                clear_count = _data.GetInt("clear_count");
                intended_item_ref_id = _data.GetInt("intended_item_ref_id");
                last_intended_item_updated = _data.GetString("last_intended_item_updated");
                // best_cleared_trophy is read only when the stage_trophy patch is applied;
                // otherwise it keeps its previous value.
                if (VersionConfig.IsPatchApplied("stage_trophy"))
                {
                    best_cleared_trophy = _data.GetInt("best_cleared_trophy");
                }
            }
        }
    }
}
