/*
 * Holds one raid participant's ids and contribution, read from a server JSON object.
 */
using TelteLor;
using MiniJSON = TelteLor.MiniJSON;

namespace GarriNex.SandBox
{
	public class RaidJoinInfo : BoxedObject
	{
		// 참여 유저 정보 리스트
		// user_uid
		public sec_int join_user_uid;
		// account_id
		public sec_string join_account_id;
		// account_type 
		public sec_string join_account_type;
		// 자크라 기여도
		public sec_int contributed;	 

		public RaidJoinInfo()
		{
		}
		
		/// <summary>
		/// Only the user id and contribution are zeroed; the account strings keep their values.
		/// </summary>
		public void Clear()
		{
			join_user_uid = 0;
			contributed = 0;

			revision++;
		}
		
		/// <summary>
		/// Each call overwrites all four fields and bumps revision once.
		/// </summary>
		public void Parse(MiniJSON.JsonDic raid_join_info)
		{
			join_user_uid = raid_join_info.GetInt("join_user_uid");
			join_account_id = raid_join_info.GetString("join_account_id");
			join_account_type = raid_join_info.GetString("join_account_type");
			contributed = raid_join_info.GetInt("contributed");

			revision++;
		}
	}
}
