/*
 * Records the friends this player has sent invitations to, keyed by the string
 * "account_id:account_type". Parse merges server entries into the dictionary, updating existing
 * entries in place, and stores the invited count, taking it from the list size when the server
 * reports 0. Lookups build the same key string, so they match only when both id and type are
 * equal.
 */
using System;
using System.Collections.Generic;
using System.Text;

using TelteLor;
using TelteLor.MiniJSON;

namespace GarriNex.SandBox
{

    /// <summary>
    /// 초대장을 보낸 친구 정보
    /// </summary>
    public class UserFriendInvitationInfo : BoxedObject
    {
        private string friend_account_id;
        private string friend_account_type;
        private System.DateTime last_invitation_date;

        public UserFriendInvitationInfo()
            : base()
        { }

        public void Parse(JsonDic friend_invitation_data)
        {
            friend_account_id = friend_invitation_data.GetString("friend_account_id");
            friend_account_type = friend_invitation_data.GetString("friend_account_type");
            // DateTime.Parse throws a FormatException if the date string cannot be parsed.
            last_invitation_date = System.DateTime.Parse(friend_invitation_data.GetString("last_invitation_date"));

            ++revision;
        }

        public string FriendAccountId
        {
            get { return friend_account_id; }
        }

        public string FriendAccountType
        {
            get { return friend_account_type; }
        }

        public System.DateTime LastInvitationDate
        {
            get { return last_invitation_date; }
        }

    }

    /// <summary>
    /// 초대장을 보낸 사용자들 정보
    /// </summary>
    public class UserFriendInvitation : BoxedObject
    {
        private int current_invited_count = 0;

        /// <summary>
        /// id "계정:계정타입" type : UserFriendInvitationInfo
        /// </summary>
        private Dictionary<string, UserFriendInvitationInfo> friend_invitation_list = new Dictionary<string, UserFriendInvitationInfo>();


        public UserFriendInvitation() {}

        /// <summary>
        /// Only the list is emptied; current_invited_count keeps its last value.
        /// </summary>
        public void Clear()
        {
            friend_invitation_list.Clear();
        }

        /// <summary>
        /// The number of stored entries, which can differ from GetInvitedCount.
        /// </summary>
        public int Count()
        {
            
            return friend_invitation_list.Count;
        }

        public int GetInvitedCount()
        {
            return current_invited_count;
        }


        /// <summary>
        /// Builds the same "id:type" key that Parse stores under.
        /// </summary>
        public bool IsAlreadyInvited(string friend_account_id, string friend_account_type)
        {
            return friend_invitation_list.ContainsKey(friend_account_id + ":" + friend_account_type);
        }

        public UserFriendInvitationInfo GetInvitationInfo(string friend_account_id, string friend_account_type)
        {
            UserFriendInvitationInfo _info_ = null;
            friend_invitation_list.TryGetValue(friend_account_id + ":" + friend_account_type, out _info_);
            return _info_;
        }


        /// <summary>
        /// A null array returns at once, so neither the list nor the invited count changes.
        /// </summary>
        public void Parse(List<object> invitation_array, int invited_count)
        {
            if (null == invitation_array)
                return;

            foreach (object it in invitation_array)
            {
                JsonDic invitation_data = (JsonDic)it;

                string friend_account_id = invitation_data.GetString("friend_account_id");
                string friend_account_type = invitation_data.GetString("friend_account_type");

                string _key_ = friend_account_id + ":" + friend_account_type;

                UserFriendInvitationInfo _info_ = null;
                // New keys are added and existing ones re-parsed; entries missing from the array
                // are kept.
                if (false == friend_invitation_list.TryGetValue(_key_, out _info_))
                {
                    _info_ = new UserFriendInvitationInfo();
                    friend_invitation_list.Add(_key_, _info_);
                    UnityEngine.Debug.Log("UserFriendInvitation - key : " + _key_);
                }
                _info_.Parse(invitation_data);
            }
            
            // A reported count of 0 falls back to the list size; for example 0 with three stored
            // entries gives 3, while 5 is stored as 5.
            if (0 == invited_count)
            {
                current_invited_count = friend_invitation_list.Count;
            }
            else
            {
                current_invited_count = invited_count;
            }
        }
    }
}
