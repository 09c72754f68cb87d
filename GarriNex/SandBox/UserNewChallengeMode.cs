/*
 * Holds the current new challenge mode state and the scores for each mode from server JSON.
 * Setting RefId looks up the mode record and builds a separate map record for it, with map type
 * NEW_CHALLENGE_MODE, monster ref id 0 and the mode's images and map object. RefMap, RefMonster
 * and EventTurn read these cached records, so they depend on RefId having been set to an id that
 * was found. Parse sets RefId before the counters and merges scores by mode id.
 */
using System.Collections.Generic;
using TelteLor.MiniJSON;


namespace GarriNex.SandBox
{
    public class UserNewChallengeMode : BoxedObject
    {
        private int challenge_mode_ref_id = 0;
        private int prev_score = 0; // 이전 기록
        private int count = 0;
        private int recharge_count = 0;
        /// <summary>
        /// These stay null until RefId is set to an id that the lookup finds.
        /// </summary>
        private RefNewChallengeMode.RefNewChallengeMode_Record ref_new_challenge_mode_data = null;
        private RefMap.RefMap_Record ref_map_data = null;
        private Dictionary<int, UserNewChallengeModeScore> list = new Dictionary<int, UserNewChallengeModeScore>();

        #region Get Method
        public int RefId { 
            get { return challenge_mode_ref_id; } 
            set
            {
                challenge_mode_ref_id = value;
                ref_new_challenge_mode_data = RefNewChallengeMode.GetInstance().Get(challenge_mode_ref_id);

                // On a failed lookup the mode record becomes null, the map record keeps its
                // previous value and revision is not bumped.
                if (ref_new_challenge_mode_data == null)
                {
                    UnityEngine.Debug.LogError("RefNewChallengeMode is null - " + challenge_mode_ref_id);
                    return;
                }

                ref_map_data = new RefMap.RefMap_Record();
                ref_map_data.map_type = GarriNex.SandBox.RefMap.MapType.NEW_CHALLENGE_MODE;
                ref_map_data.monster_ref_id = 0;

                ref_map_data.res_image = ref_new_challenge_mode_data.res_image;
                ref_map_data.res_image_floor = ref_new_challenge_mode_data.res_image_floor;
                ref_map_data.res_obj = ref_new_challenge_mode_data.res_map_obj;
                revision++;
            } 
        }
        
        public int PrevScore { get { return prev_score; } }

        public int RemainCount { get { return count; } }

        public int RechargeCount { get { return recharge_count; } }

        public RefMap.RefMap_Record RefMap { get { return ref_map_data; } }

        /// <summary>
        /// Reading this or EventTurn before a successful RefId set throws a NullReferenceException.
        /// </summary>
        public RefMonster.RefMonster_Record RefMonster { get { return ref_map_data._GetRefMonster(); } }

        public int EventTurn { get { return ref_new_challenge_mode_data.event_turn; } }

        #endregion

        /// <summary>
        /// Clear resets every field but does not bump revision.
        /// </summary>
        public void Clear()
        {
            challenge_mode_ref_id = 0;
            prev_score = 0;
            count = 0;
            recharge_count = 0;
            list.Clear();
            this.ref_new_challenge_mode_data = null;
            this.ref_map_data = null;
        }

        /// <summary>
        /// Returns null when no score is stored for the id.
        /// </summary>
        public UserNewChallengeModeScore GetScore(int challenge_mode_ref_id)
        {
            UserNewChallengeModeScore score = null;
            this.list.TryGetValue(challenge_mode_ref_id, out score);
            return score;
        }

        /// <summary>
        /// Parse sets the id through the RefId setter, so the map data is rebuilt and revision
        /// is bumped. Scores are merged by ref id and never removed.
        /// </summary>
        public void Parse( JsonDic info_dic, List<object> score_array)
        {
            if (info_dic != null)
            {
                this.RefId = info_dic.GetInt("challenge_mode_ref_id");
                // These counters are stored even when the RefId lookup above failed.
                this.prev_score = info_dic.GetInt("prev_score");
                this.count = info_dic.GetInt("count");
                this.recharge_count = info_dic.GetInt("recharge_count");
            }

            if (score_array != null)
            {
                foreach( var i in score_array)
                {
                    // Each element must be a JsonDic, or the cast throws.
                    JsonDic msg = (JsonDic)i;
                    int ref_id = msg.GetInt("challenge_mode_ref_id");
                    UserNewChallengeModeScore score = GetScore(ref_id);
                    if(score == null)
                    {
                        score = new UserNewChallengeModeScore();
                        this.list.Add(ref_id, score);
                    }

                    score.Parse(msg);
                }
            }
        }

        public class UserNewChallengeModeScore
        {
            public int challenge_mode_ref_id;
            public int score;

            public void Parse( JsonDic dic)
            {
                this.challenge_mode_ref_id = dic.GetInt("challenge_mode_ref_id");
                this.score = dic.GetInt("score");
            }
        }
    }

}
