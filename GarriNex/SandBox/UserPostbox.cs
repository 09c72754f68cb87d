/*
 * Holds the mailbox as UserMessage objects keyed by message uid. Parse replaces the whole contents
 * with each payload, RemoveMessage drops one message, and each of these bumps revision once.
 * GetDisplayList sorts messages by expiration time, earliest first. GetUnreadCount returns the
 * number of messages held.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using TelteLor.MiniJSON;

namespace GarriNex.SandBox
{
    public class UserPostbox : BoxedObject
    {
        public class Compare_ForDisplay : IComparer<UserMessage>
        {
            public int Compare(UserMessage a, UserMessage b)
            {
                // DateTime.Parse uses the current culture and throws a FormatException on a string
                // it cannot read, so every expiration_time must parse for sorting to work.
                DateTime dtime1 = DateTime.Parse((string)a.expiration_time);
                DateTime dtime2 = DateTime.Parse((string)b.expiration_time);

                if(dtime1 < dtime2)
                    return -1;
                else if(dtime1 > dtime2)
                    return 1;

                return 0;
            }
        }

        private Dictionary<long, UserMessage> message_dic = new Dictionary<long, UserMessage>();

        public static UserPostbox instance = null;

        public UserPostbox(){ instance = this; }

        public void Clear()
        {
            message_dic.Clear();
        }

        public void Parse(List<object> messages)
        {
            if(null == messages)
            {
                Debug.LogError("messages is null");
                return;
            }

            // Because the dictionary is cleared first, the lookup below only finds a uid repeated
            // within the same payload, and the last repeat wins.
            message_dic.Clear();
            foreach(JsonDic message in messages)
            {
                long message_uid    = message.GetLong("message_uid");

                UserMessage msg = null;
                if(false == message_dic.TryGetValue(message_uid, out msg))
                {
                    msg     = new UserMessage();
                    message_dic.Add(message_uid, msg);
                }

                msg.Parse(message);
            }

            ++revision;
        }

        public void RemoveMessage(long msg_uid)
        {
            message_dic.Remove(msg_uid);
            // Revision is bumped even when the uid was not present.
            ++revision;
        }

        public UserMessage[] GetDisplayList()
        {
            List<UserMessage> list   = new List<UserMessage>();

            foreach(UserMessage msg in message_dic.Values)
            {
                list.Add(msg);
            }
            

            list.Sort(new Compare_ForDisplay());

            return list.ToArray();
        }

        /// <summary>
        /// Counts every held message, read or not.
        /// </summary>
        public int GetUnreadCount()
        {
            return message_dic.Count;
        }
    }
}
