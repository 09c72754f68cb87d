/*
 * Models one training slot whose learning_skill_id encodes its state: -1 means locked, 0 means
 * free, and a value above 0 means a skill is being trained. Parse must run first. For an occupied
 * slot it looks up the skill and the training row for the next level, then sets complete_time to
 * the start time plus that row's time_to_learn minutes. The time queries compare complete_time
 * with the current UTC time to give progress, a remaining-time label and a cash cost, and they
 * rely on the reference records Parse stored.
 */
namespace GarriNex.SandBox
{
    using TelteLor;
    using System;
    using UnityEngine;

    public class SkillTrainingDummy : BoxedObject
    {
        public sec_byte slot_id;
        public sec_string last_start_training_time;
        public sec_int learning_skill_id;
        /// <summary>
        /// Holds the level being trained, which is one above the current level passed to Parse.
        /// </summary>
        public sec_short learning_level;
        public sec_DateTime complete_time;
        public RefSkillActive.RefSkillActive_Record _ref_skill_active_data;
        public RefSkillActiveTraining.RefSkillActiveTraining_Record _ref_skill_active_training_data;

        public float GetCompleteRatio()
        {
            // Positive while training is still running and negative once complete_time has passed.
            float minutes = (float) (this.complete_time.GetValue() - DateTime.UtcNow).TotalMinutes;
            float remainRatio = minutes / ((float) this._ref_skill_active_training_data.time_to_learn);
            remainRatio = Mathf.Clamp(remainRatio, 0f, 1f);
            // With time_to_learn 60 and 15 minutes left, remainRatio is 0.25 and the result is
            // 0.75. Once complete_time has passed, the clamp makes the result 1.
            return (1f - remainRatio);
        }

        public string GetIconTexture()
        {
            return this._ref_skill_active_data.icon;
        }

        public int GetNowCompleteCash()
        {
            TimeSpan span = this.complete_time.GetValue() - DateTime.UtcNow;
            float minPerCash = (float) RefConfig.GetInstance().GetDouble("min_per_cash");
            // Rounds up, so any partial block costs a whole unit. For example, 25 minutes left
            // with min_per_cash 10 gives ceil(2.5) = 3.
            return Mathf.CeilToInt(((float) span.TotalMinutes) / minPerCash);
        }

        public string GetRemainTimeText()
        {
            TimeSpan span = this.complete_time.GetValue() - DateTime.UtcNow;
            // Each threshold is a strict comparison. A span of 90 seconds falls to the minutes
            // branch and reads 1m 30s, while a span under a minute shows only whole seconds.
            if (span.TotalDays > 1.0)
            {
                return string.Format("{0}d {1}h", span.Days, span.Hours);
            }
            if (span.TotalHours > 1.0)
            {
                return string.Format("{0}h {1}m", span.Hours, span.Minutes);
            }
            if (span.TotalMinutes > 1.0)
            {
                return string.Format("{0}m {1}s", span.Minutes, span.Seconds);
            }
            return (((int) span.TotalSeconds) + "s");
        }

        public bool IsCompleted()
        {
            // Becomes true at the moment complete_time is reached and stays true afterward.
            return ((DateTime.UtcNow - this.complete_time.GetValue()).TotalMinutes >= 0.0);
        }

        public bool IsLearnable()
        {
            return ((int) this.learning_skill_id == 0);
        }

        public bool IsLocked()
        {
            return ((int) this.learning_skill_id == -1);
        }

        public bool IsOccupied()
        {
            return ((int) this.learning_skill_id > 0);
        }

        public void Parse(byte _slot_id, string _last_start_training_time, int _learning_skill_id, short _current_level)
        {
            // Incremented on every call, before any field changes.
            this.revision++;
            this.slot_id = _slot_id;
            this.last_start_training_time = _last_start_training_time;
            this.learning_skill_id = _learning_skill_id;
            this.learning_level = (short) (_current_level + 1);
            if ((int) this.learning_skill_id > 0)
            {
                // Reference records are looked up only for occupied slots. In the locked and free
                // states they keep their previous values.
                this._ref_skill_active_data = RefSkillActive.GetInstance().FindSkill(this.learning_skill_id);
                if (this._ref_skill_active_data == null)
                {
                    // When either lookup fails, only an error is logged, and complete_time keeps
                    // its previous value.
                    Debug.LogError("reference data is invalid! : skill_id - " + this.learning_skill_id);
                }
                else
                {
                    // The training row is keyed by the skill and the level being learned, not the
                    // current level.
                    this._ref_skill_active_training_data = RefSkillActiveTraining.GetInstance().FindSkillActiveTraining(this.learning_skill_id, (short) this.learning_level);
                    if (this._ref_skill_active_training_data == null)
                    {
                        Debug.LogError("reference data is invalid! : learning_skill_id - " + this.learning_skill_id);
                    }
                    else
                    {
                        // For example, a start of 10:00 with time_to_learn 90 gives a
                        // complete_time of 11:30.
                        this.complete_time = DateTime.Parse((string) this.last_start_training_time);
                        this.complete_time = this.complete_time.GetValue().AddMinutes((double) this._ref_skill_active_training_data.time_to_learn);
                        Debug.Log("last_start_training_time : " + (string) this.last_start_training_time + " / learning_skill_id : " + this.learning_skill_id);
                        Debug.Log("complete time : " + this.complete_time.ToString() + " now :" + DateTime.UtcNow.ToString());
                        Debug.Log("diff:" + (DateTime.UtcNow - this.complete_time.GetValue()).TotalMinutes.ToString());
                    }
                }
            }
        }
    }
}
