/*
 * Holds the player's achievement progress on the client, one UserAchievementData per achievement
 * reference id. UserAchievement.Parse rebuilds the whole set from a JSON array and then adds a
 * default entry at sequence 1 for every achievement in the RefAchievement table that the server
 * did not send. Update then changes entries in place, showing the completion popup and logging
 * analytics events when a goal is crossed or the sequence moves on. Each entry looks up its
 * reference record through a cache keyed on its id and sequence, and derives its goal, progress
 * ratio and display level from that record.
 */
using TelteLor;
using TelteLor.MiniJSON;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GarriNex.SandBox
{

    /// <summary>
    /// User Achievement의 1개 엘리먼트 
    /// </summary>
    public class UserAchievementData : BoxedObject
    {
        /// <summary>
        /// RefData
        /// </summary>
        private RefAchievement.RefAchievement_Record ref_data = null;

        /// <summary>
        /// 업적 Reference ID
        /// </summary>
        public sec_int achievement_ref_id = 0;

        /// <summary>
        /// 업적 달성 ID (0 ~ maxSeq)
        /// </summary>
        public sec_int sequence = 0;

        /// <summary>
        /// 반복 횟수
        /// </summary>
        public sec_int repeated_count = 0;

        /// <summary>
        /// 현재 준비중인 Achievement가 완료 되었음을 나타냄(0:미완료, 1:완료)
        /// </summary>
        public sec_byte finished = 0;

        /// <summary>
        /// Data객체 파싱.
        /// </summary>
        /// <param name="achievement_element_data"></param>
        public void Parse(JsonDic achievement_element_data)
        {
            // Reads the four fields from one server element; the id and sequence together decide
            // which reference record GetRefData returns.
            achievement_ref_id = achievement_element_data.GetInt("achievement_ref_id");
            sequence = achievement_element_data.GetInt("sequence");
            repeated_count = achievement_element_data.GetInt("repeated_count");
            finished = (byte)achievement_element_data.GetInt("finished");

            // The inherited revision counter is incremented once per parse, after all four fields
            // are set.
            revision++;
        }

        /// <summary>
        /// 내 현재 상태에 맞는 ref_data를 반환한다.
        /// </summary>
        /// <returns></returns>
        public RefAchievement.RefAchievement_Record GetRefData()
        {
            // The cached record is reused only while its id and sequence still match this entry;
            // after Update moves sequence from 1 to 2, the next call fetches the sequence-2
            // record.
            if(null != ref_data && ref_data.achievement_ref_id == (int)achievement_ref_id && ref_data.sequence == (int)sequence)
            {
                return ref_data;
            }
            // A null result is cached as well, so every later call looks the record up again until
            // one is found.
            ref_data = RefAchievement.GetInstance().GetRefData((int)achievement_ref_id, (int)sequence);
            return ref_data;

        }

        /// <summary>
        /// Complete means repeated_count has reached the goal of the current sequence's record;
        /// with no record it is never complete.
        /// </summary>
        public bool IsCompleted()
        {
            RefAchievement.RefAchievement_Record refdata = this.GetRefData();
            if (null == refdata)
                return false;
            return ((int)repeated_count >= refdata.goal_count);
        }

        /// <summary>
        /// The name is looked up by achievement id alone, so it is the same for every sequence.
        /// </summary>
        public string GetName()
        {
           return RefGameText.GetName((int)achievement_ref_id);
        }

        /// <summary>
        /// With no reference record this returns an empty block array; otherwise the goal count is
        /// passed to the text lookup as a string argument.
        /// </summary>
        public TelteLor.UI.TextLabel.TextBlock[] GetDesc()
        {
            RefAchievement.RefAchievement_Record refdata = this.GetRefData();
            if (null == refdata)
                return new TelteLor.UI.TextLabel.TextBlock[0];

            return RefGameText.GetDesc_TextBlock((int)achievement_ref_id, null, refdata.goal_count.ToString());
        }

        /// <summary>
        /// Falls back to 1 when no record exists, which also keeps the division in GetCurrentRatio
        /// from being by zero in that case.
        /// </summary>
        public int GetGoalCount()
        {
            RefAchievement.RefAchievement_Record refdata = this.GetRefData();
            if (null == refdata)
                return 1;
            return refdata.goal_count;
        }

        /// <summary>
        /// Progress as a fraction of the goal, clamped to 0..1; for example 3 of 4 gives 0.75, and
        /// 6 of 4 gives 1.
        /// </summary>
        public float GetCurrentRatio()
        {
            float ratio = (float)repeated_count / (float)GetGoalCount();
            ratio = Mathf.Clamp(ratio, 0.0f , 1.0f);

            return ratio;
        }

        /// <summary>
        /// Maps the ratio to five bands, with 1 for finished and 5 for below a quarter; for example
        /// 0.75 gives 2, 0.5 gives 3 and 0.1 gives 5.
        /// </summary>
        public int GetCurrentRatioLevel()
        {
            float level = GetCurrentRatio();
            if (level >= 1.0f)
                return 1;
            if (level >= 0.75f)
                return 2;
            if (level >= 0.50f)
                return 3;
            if (level >= 0.25f)
                return 4;

            return 5;
        }

    }

    /// <summary>
    /// 내 업적 정보.
    /// </summary>
    public class UserAchievement : BoxedObject
    {
        /// <summary>
        /// UserAchievementData 오브젝트들을 가지고 있다.
        /// 
        ///   JSON Data Format
        ///     user_achievement" : [
        ///            {
        ///                "achievement_ref_id" : 3
        ///                , "repeated_count" : 3
        ///                ,"sequence" : 1
        ///                ,"finished" : 0
        ///            },
        ///     ]
        /// </summary>
        private Dictionary<int, UserAchievementData> achievement_data = new Dictionary<int, UserAchievementData>();

        /// <summary>
        /// The static instance is set by the constructor, so it points at whichever UserAchievement
        /// was created last, and it is null before any is created.
        /// </summary>
        private static UserAchievement instance = null;
        public UserAchievement()
            : base()
        {
            instance = this;
        }

        public static UserAchievement GetInstance()
        {
            return instance;
        }

        public void Clear()
        {
            achievement_data.Clear();
        }

        /// <summary>
        /// Copies every entry and sorts it with CompareAchievement, so the most advanced
        /// achievements come first.
        /// </summary>
        public UserAchievementData[] GetDisplayList()
        {
            List<UserAchievementData> list = new List<UserAchievementData>();
            foreach (UserAchievementData udata in achievement_data.Values)
                list.Add(udata);

            list.Sort(new CompareAchievement());
            return list.ToArray();
        }

        /// <summary>
        /// Counts entries whose current sequence has reached its goal, so finished earlier
        /// sequences are not counted separately.
        /// </summary>
        public int GetCompletedCount()
        {
            int count = 0;
            foreach (UserAchievementData udata in achievement_data.Values)
                if (udata.IsCompleted())
                    ++count;

            return count;
        }
        /// <summary>
        /// JSON 배열에서 파싱.
        /// </summary>
        /// <param name="user_achievement_array"></param>
        public void Parse(List<object> user_achievement_array)
        {
            // A full parse replaces everything, so entries from an earlier parse do not survive.
            achievement_data.Clear();

            // With a null array no server entries are added, but the default fill below still
            // runs.
            if (null != user_achievement_array)
            {
                foreach(object it in user_achievement_array)
                {
                    JsonDic json = (JsonDic)it;
                    UserAchievementData data = new UserAchievementData();
                    data.Parse(json);

                    // Dictionary.Add throws if the array holds the same achievement_ref_id twice.
                    achievement_data.Add(data.achievement_ref_id, data);
                    Debug.Log("Parse initial Achievement : " + json.ConvertToString());
                }
            }


            // 처리되지 않은 Achievement에 대해서 기본 형태로 추가.
            RefAchievement ref_achievement = RefAchievement.GetInstance();

            // Every reference achievement the server did not send gets an entry at sequence 1 with
            // zero progress, so the display list covers the whole table.
            foreach (RefAchievement.RefAchievement_Record ref_record in ref_achievement.table.Values)
            {
                UserAchievementData udata = null;
                if (false == achievement_data.TryGetValue( ref_record.achievement_ref_id, out udata))
                {
                    udata = new UserAchievementData();
                    udata.achievement_ref_id = ref_record.achievement_ref_id;
                    udata.sequence = 1;

                    achievement_data.Add(udata.achievement_ref_id, udata);
                }

            }


            // Revision is incremented once per full parse, whether or not the array was null.
            revision++;
        }

        /// <summary>
        /// Applies partial server changes to entries that already exist; it never adds entries, so
        /// Parse must have run first.
        /// </summary>
        public void Update(List<object> achievement_array)
        {
            if (null != achievement_array)
            {
                foreach (object it in achievement_array)
                {
                    JsonDic json = (JsonDic)it;
                    int achievement_ref_id = json.GetInt("achievement_ref_id");

                    UserAchievementData udata = null;
                    if (false == achievement_data.TryGetValue( achievement_ref_id, out udata))
                    {
                        // Unknown ids are logged and skipped, and the rest of the array is still
                        // applied.
                        Debug.LogError("Update Achievement - GetValue failed!! (" + achievement_ref_id + ")");
                        continue;
                    }

                    // The old count and sequence are kept so that the changes below can be
                    // detected after the fields are overwritten.
                    int pre_repeat_count = udata.repeated_count;
                    int new_repeat_count = json.GetInt("repeated_count");
                    int pre_seq = udata.sequence;

                    udata.sequence = json.GetInt("sequence");
                    udata.repeated_count = new_repeat_count;
                    udata.finished = (byte)json.GetInt("finished");

                    // GetGoalCount runs after the sequence has been updated, so the goal belongs
                    // to the new sequence; for example old count 4, new count 5 and goal 5 crosses
                    // the goal and fires the popup and accomplish event once.
                    if( pre_repeat_count < udata.GetGoalCount() && new_repeat_count >= udata.GetGoalCount())
                    {
                        MainUI.UI_Achievement_Completed.instance.Show(udata);

                        EventDesc achievement_event = EventDescBuilder_Achievement.Accomplish((int)(udata.achievement_ref_id), udata.sequence);
                        UserDataAnalyzer.GetInstance().LogEvent(GarriNexSandBox.instance.GetGameUserInfo(), achievement_event);
                    }

                    // A sequence change is logged as a reward for the sequence that was left,
                    // pre_seq, not the new one.
                    if (pre_seq != udata.sequence)
                    {
                        EventDesc reward_event = EventDescBuilder_Achievement.Reward((int)(udata.achievement_ref_id), pre_seq);
                        UserDataAnalyzer.GetInstance().LogEvent(GarriNexSandBox.instance.GetGameUserInfo(), reward_event);
                    }
                }

                // Revision is incremented only when an array was supplied.
                revision++;
            }

        }

        public bool IsComplete(int achievement_id, int seq)
        {
            UserAchievementData udata = null;
            if (false == achievement_data.TryGetValue(achievement_id, out udata))
            {
                return false;
            }

            // Counts as complete once the held sequence has moved past seq, or sits at seq with its
            // goal reached; an id that is not held returns false.
            return ((int)udata.sequence > seq) || ((int)udata.sequence == seq && udata.IsCompleted());
        }


        /// <summary>
        /// A sequence counts as rewarded once the held sequence is past it; for example a held
        /// sequence of 3 means sequences 1 and 2 are rewarded.
        /// </summary>
        public bool IsRewarded(int achievemtnt_id, int seq)
        {
            UserAchievementData udata = null;
            if (false == achievement_data.TryGetValue(achievemtnt_id, out udata))
            {
                return false;
            }

            return (udata.sequence > seq);
        }


        /// <summary>
        /// Gives progress text such as "3/5" against the current sequence's goal, or an empty
        /// string for an id that is not held.
        /// </summary>
        public string GetAchievementCountingStr(int achievemtnt_id, int seq)
        {
            UserAchievementData udata = null;
            if (false == achievement_data.TryGetValue(achievemtnt_id, out udata))
            {
                return string.Empty;
            }

            return string.Format("{0}/{1}", udata.repeated_count, udata.GetGoalCount());
        }


        /// <summary>
        /// Sorts by progress ratio, highest first, and breaks ties by ascending achievement_ref_id;
        /// for example ratios 0.5 and 1.0 sort the 1.0 entry first.
        /// </summary>
        public class CompareAchievement : IComparer<UserAchievementData>
        {
            public int Compare(UserAchievementData a, UserAchievementData b)
            {
                // Each comparison recomputes both ratios, and each ratio may look up a reference
                // record.
                if (a.GetCurrentRatio() > b.GetCurrentRatio()) return -1;
                else if (a.GetCurrentRatio() < b.GetCurrentRatio()) return 1;
                else if (a.achievement_ref_id < b.achievement_ref_id) return -1;
                else if (a.achievement_ref_id > b.achievement_ref_id) return 1;
                return 0;
            }
        }

    }

}
