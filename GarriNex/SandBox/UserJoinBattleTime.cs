/*
 * Stores join-battle-time records in one dictionary under the string key that JoinBattleTime
 * builds, so a friend's character, a friend guardian or an account pair all look up the same
 * table. Parse rebuilds the table from a server array, and Update merges a single record into it.
 * The static instance always points at the most recently constructed object.
 */
using System.Collections.Generic;
using static GarriNex.SandBox.Friends;
using TelteLor.MiniJSON;

namespace GarriNex.SandBox
{
    public class UserJoinBattleTime : BoxedObject
    {
        /// <summary>
        /// Each key holds at most one record; the key comes from time.GetKey() on insert and from
        /// MakeKey or the format string on lookup.
        /// </summary>
        private Dictionary<string, JoinBattleTime> join_battle_time_list = new Dictionary<string, JoinBattleTime>();

        public static UserJoinBattleTime instance = null;
        /// <summary>
        /// Every construction overwrites instance, so the last object built is the one other code
        /// reaches through it.
        /// </summary>
        public UserJoinBattleTime() { instance = this; }

        public void Clear()
        {
            join_battle_time_list.Clear();
        }

        public JoinBattleTime Find(PlayerCharacter friend_char_data)
        {
            // A null argument returns null before any key is built.
            if (friend_char_data == null)
                return null;

            string key = JoinBattleTime.MakeKey(friend_char_data);

            JoinBattleTime join_battle_time;
            if (join_battle_time_list.TryGetValue(key, out join_battle_time))
                return join_battle_time;

            return null;
        }

        public JoinBattleTime Find(FriendGuardian friend_graudian )
        {
            if (friend_graudian == null)
                return null;

            string key = JoinBattleTime.MakeKey(friend_graudian);

            JoinBattleTime join_battle_time;
            if (join_battle_time_list.TryGetValue(key, out join_battle_time))
                return join_battle_time;

            return null;
        }

        public JoinBattleTime Find(string account_type, string account_id)
        {
            // The key is account_id then account_type, and it has to match the format
            // JoinBattleTime.GetKey produces or the lookups miss.
            string key = string.Format("{0}:{1}", account_id, account_type);

            JoinBattleTime join_battle_time;
            if (join_battle_time_list.TryGetValue(key, out join_battle_time))
                return join_battle_time;

            return null;
        }

        /// <summary>
        /// Parse does not bump revision, unlike Update, so watchers of revision won't see a rebuilt
        /// table.
        /// </summary>
        public void Parse(List<object> join_battle_time_array)
        {
            // This replaces the whole table; two entries with the same key make Add throw.
            join_battle_time_list.Clear();

            foreach (var item in join_battle_time_array)
            {
                JsonDic join_time = (JsonDic)item;

                JoinBattleTime time = new JoinBattleTime();
                time.Parse(join_time);

                join_battle_time_list.Add(time.GetKey(), time);
            }
        }

        /// <summary>
        /// Only the first element is merged, because both branches break after one item. An empty
        /// list changes nothing.
        /// </summary>
        public void Update(List<object> join_battle_time_array)
        {
            foreach (var item in join_battle_time_array)
            {
                JsonDic join_time = (JsonDic)item;

                JoinBattleTime time = new JoinBattleTime();
                time.Parse(join_time);

                JoinBattleTime cur_join_battle_time;
                // A new key stores the freshly parsed object and counts as a change.
                if (join_battle_time_list.TryGetValue(time.GetKey(), out cur_join_battle_time) == false)
                {
                    join_battle_time_list.Add(time.GetKey(), time);
                    ++revision;
                    break;
                }

                // For a known key the stored object is parsed again in place, so references
                // already held stay valid, and the temporary time object is thrown away.
                cur_join_battle_time.Parse(join_time);
                ++revision;
                break;
            }
        }
    }
}
