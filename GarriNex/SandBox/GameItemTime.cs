/*
 * Holds an item's usage deadline parsed from JSON and reports the remaining time and expiry
 * against the current UTC clock.
 */
using TelteLor.MiniJSON;
using System;

namespace GarriNex.SandBox
{
    public class GameItemTime : BoxedObject
    {
        public long item_uid;
        public DateTime use_limit_time;

        public GameItemTime() { }

        public void Parse(JsonDic _data)
        {
            item_uid = _data.GetLong("item_uid");
            use_limit_time = DateTime.Parse(_data.GetString("use_limit_time"));

            revision++; 
        }

        public TimeSpan GetRemainTime()
        {
            // Goes negative once the deadline has passed; IsExpired tests the same condition
            // directly.
            TimeSpan time_span = use_limit_time - DateTime.UtcNow;
            return time_span;
        }

        public bool IsExpired()
        {
            return use_limit_time < DateTime.UtcNow;
        }
    }
}
