/*
 * Holds the player's PvP standing for this week and last week, along with guardian points, a
 * first-attack flag, remaining rewards and the win streak, all in sec_ wrapper types. Parse and
 * Update both overwrite every field from a server JsonDic and then bump revision once.
 * OnChangeFirstAttack only changes the local flag.
 */
using TelteLor.MiniJSON;

namespace GarriNex.SandBox
{
    public class UserPvpInfo : BoxedObject
    {
        public TelteLor.sec_int guardian_point;
        public TelteLor.sec_byte first_attack;

        public TelteLor.sec_int join_count;
        public TelteLor.sec_int win;
        public TelteLor.sec_int lose;
        public TelteLor.sec_int score;
        public TelteLor.sec_int rank;
        public TelteLor.sec_double top_rate;

        public TelteLor.sec_int last_week_join_count;
        public TelteLor.sec_int last_week_win;
        public TelteLor.sec_int last_week_lose;
        public TelteLor.sec_int last_week_score;
        public TelteLor.sec_int last_week_rank;
        public TelteLor.sec_double last_week_top_rate;

        public TelteLor.sec_byte remain_reward;

        public TelteLor.sec_int straight_victories;

        public void Parse(JsonDic user_pvp_info)
        {
            // Read as a full int, so values above 255 are kept.
            guardian_point = (TelteLor.sec_int)user_pvp_info.GetInt("guardian_point");
            // The int is cast to byte first, so a value above 255 wraps; for example, 257 becomes
            // 1.
            first_attack = (TelteLor.sec_byte)(byte)user_pvp_info.GetInt("first_attack");

            join_count = (TelteLor.sec_int)user_pvp_info.GetInt("join_count");
            win = (TelteLor.sec_int)user_pvp_info.GetInt("win");
            lose = (TelteLor.sec_int)user_pvp_info.GetInt("lose");
            score = (TelteLor.sec_int)user_pvp_info.GetInt("score");
            rank = (TelteLor.sec_int)user_pvp_info.GetInt("rank");
            // Both top rates are read as doubles, so no rounding happens here.
            top_rate = (TelteLor.sec_double)user_pvp_info.GetDouble("top_rate");

            last_week_join_count = (TelteLor.sec_int)user_pvp_info.GetInt("last_week_join_count");
            last_week_win = (TelteLor.sec_int)user_pvp_info.GetInt("last_week_win");
            last_week_lose = (TelteLor.sec_int)user_pvp_info.GetInt("last_week_lose");
            last_week_score = (TelteLor.sec_int)user_pvp_info.GetInt("last_week_score");
            last_week_rank = (TelteLor.sec_int)user_pvp_info.GetInt("last_week_rank");
            last_week_top_rate = (TelteLor.sec_double)user_pvp_info.GetDouble("last_week_top_rate");

            // This wraps above 255.
            remain_reward = (TelteLor.sec_byte)(byte)user_pvp_info.GetInt("remain_reward");

            straight_victories = (TelteLor.sec_int)user_pvp_info.GetInt("straight_victories");

            // Revision goes up once per parse, after all the fields have been assigned.
            ++revision;
        }

        /// <summary>
        /// Update is a full Parse, so every field is overwritten.
        /// </summary>
        public void Update(JsonDic user_pvp_info)
        {
            Parse(user_pvp_info);
        }

        /// <summary>
        /// Only the local copy changes, to 1, and revision is bumped; the next Parse or Update
        /// replaces it with whatever the server sends.
        /// </summary>
        public void OnChangeFirstAttack()
        {
            first_attack = (TelteLor.sec_byte)(byte)1;
            ++revision;
        }

    }   // end class
}
