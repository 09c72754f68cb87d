using TelteLor;
using TelteLor.MiniJSON;
using System;
using System.Collections.Generic;

namespace GarriNex.SandBox
{

    /// <summary>
    /// 초대장 정보에 대한 정보
    /// </summary>
    public class UserDormancyFriendInvitationInfo
    {
        public const int INVITE_COMPLETED = 0;
        public const int INVITE_INVITATING = 1;
        public const int CHALLENGE_COMPLETED = 2;

        private string friend_account_id;
        private string friend_account_type;

        /// <summary>
        /// 초대 상태값
        /// 0 : 미초대 상태
        /// 1 : 초대 완료 상태 (초대장을 보낸 상태이나, 아직 응답을 받지 않은 상태)
        /// 2 : 상대방이 수락한 상태 (이 상태는 대체로 리스트에 보여지지 않는 상태)
        /// </summary>
        private int status;

        /// <summary>
        /// 초대장을 마지막으로 보낸 일시
        /// 한 번이라도 초대장을 보낸 사용자인 경우, status와 상관없이 이 필드를 채운다.
        /// </summary>
        private DateTime sent_time;

        public UserDormancyFriendInvitationInfo()
        { }

        public void Parse(JsonDic dic)
        {
            friend_account_id = dic.GetString("friend_account_id");
            friend_account_type = dic.GetString("friend_account_type");
            status = dic.GetInt("status");

            // DateTime.Parse throws if sent_time is missing or not parseable, and that aborts the
            // whole list parse.
            sent_time = DateTime.Parse(dic.GetString("sent_time"));
        }

        public string FriendAccountId { get { return friend_account_id; } }
        public string FriendAccountType { get { return friend_account_type; } }
        public int Status { get { return status; } }
        public System.DateTime SentTime { get { return sent_time; } }
    }



    /// <summary>
    /// 친구 초대 리스트
    /// 초대장 보냄 또는 초대 수락한 친구에 대한 리스트
    /// </summary>

    public class UserDormancyFriendInvitation
    {
        /// <summary>
        /// 나에게 초대장을 보낸 사용자, 내가 초대장을 보낸 사용자들의 리스트
        /// </summary>
        private Dictionary<string, UserDormancyFriendInvitationInfo> list = new Dictionary<string, UserDormancyFriendInvitationInfo>();
        
        public UserDormancyFriendInvitation()
        {
        }


        /// <summary>
        /// The key joins the id and the type with ':' so the same id under different account types
        /// stays separate.
        /// </summary>
        private string MakeKeyString(string account_id, string account_type)
        {
            return account_id + ":" + account_type;
        }


        public void Clear()
        {
            list.Clear();
        }

        public UserDormancyFriendInvitationInfo GetInvitationInfo(string friend_account_id, string friend_account_type)
        {
            UserDormancyFriendInvitationInfo invitation_info = null;
            list.TryGetValue(MakeKeyString(friend_account_id, friend_account_type), out invitation_info);
            
            return invitation_info;
        }
        
        
        public void Parse(List<object> array)
        {
            // A null array leaves the current list as it is.
            if (null == array)
                return;

            foreach (object it in array)
            {
                JsonDic dic = (JsonDic)it;

                string friend_account_id = dic.GetString("friend_account_id");
                string friend_account_type = dic.GetString("friend_account_type");

                // Existing entries are updated in place and new ones are added; entries missing
                // from the array are never removed.
                UserDormancyFriendInvitationInfo invitation_info = GetInvitationInfo(friend_account_id, friend_account_type);
                if (null == invitation_info)
                {
                    invitation_info = new UserDormancyFriendInvitationInfo();
                    list.Add(MakeKeyString(friend_account_id, friend_account_type), invitation_info);
                }

                invitation_info.Parse(dic);
            }
        }
    }
}
