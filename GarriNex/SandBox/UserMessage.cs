/*
 * Holds one mailbox message read from JSON into TelteLor sec_* fields through explicit casts.
 * Parse overwrites every field and bumps revision once per call.
 */
using TelteLor.MiniJSON;

namespace GarriNex.SandBox
{
    public class UserMessage : BoxedObject
    {
        /// <summary>
        /// Values follow declaration order from 0, so a stored message_type of 4 corresponds to
        /// FriendshipPoint.
        /// </summary>
        public enum MessageType { Notice, Update, Maintenance, Rp, FriendshipPoint, BasicCurrency, PremiumCurrency, RandomBox, RefreshLastNode, Item, Ticket, BountyRewardFailed, BountyPointRanking, SilverMedal, GoldMedal, PvpRanking, EquipItem, StaminaReward }

        public TelteLor.sec_long message_uid;
        public TelteLor.sec_int user_uid;
        public TelteLor.sec_byte message_type;
        public TelteLor.sec_string received_time;
        public TelteLor.sec_string confirmed_time;
        public TelteLor.sec_string expiration_time;
        public TelteLor.sec_string title;
        public TelteLor.sec_string param1;
        public TelteLor.sec_string param2;
        public TelteLor.sec_string param3;
        public TelteLor.sec_string message_text;

        // 이하 클라 에서만 사용하는 변수 추가 하지 말 것.

        public void Parse(JsonDic message)
        {
            message_uid = (TelteLor.sec_long)message.GetLong("message_uid");
            user_uid = (TelteLor.sec_int)message.GetInt("user_uid");
            // The int is cast to byte, which truncates in the default unchecked context: 257 would
            // become 1.
            message_type = (TelteLor.sec_byte)(byte)message.GetInt("message_type");
            received_time = (TelteLor.sec_string)message.GetString("received_time");
            confirmed_time = (TelteLor.sec_string)message.GetString("confirmed_time");
            expiration_time = (TelteLor.sec_string)message.GetString("expiration_time");
            title = (TelteLor.sec_string)message.GetString("title");
            param1 = (TelteLor.sec_string)message.GetString("param1");
            param2 = (TelteLor.sec_string)message.GetString("param2");
            param3 = (TelteLor.sec_string)message.GetString("param3");
            message_text = (TelteLor.sec_string)message.GetString("message_text");

            revision++;
        }
    }
}
