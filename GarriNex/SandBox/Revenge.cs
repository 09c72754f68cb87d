/*
 * Holds the list of PvP revenge opponents with their loss counts. OnLoadPvpRevengeReq clears the
 * list and appends one PvpRevengeOpponentInfo per entry of the "_user_pvp_revenge" array, each
 * parsed from its "lose_count", "_pc" and "_user_pvp_info" parts.
 */
using TelteLor;
using System.Collections.Generic;
using MiniJSON = TelteLor.MiniJSON;

namespace GarriNex.SandBox
{
	public class PvpRevenge : BoxedObject
	{
		/*
		 * current_page == 0은 이전 정보만 가지고 있음..
		 * 서버에서 유저 번호가 1번부터 오는지 알 수 없음..
		 * 배열로 데이터들이 올라가는데 이부분까지도 생각해 보면 
		 * current_page는 버리기로 함.
		 */
		public int current_page;	// 현재 페이지 정보.
		
		/// <summary>
		/// Entries keep the order of the server array.
		/// </summary>
		public List<PvpRevengeOpponentInfo> _revenge_data = new List<PvpRevengeOpponentInfo>();

		public PvpRevenge()
		{
		}
		
		
		// singleton
		public static PvpRevenge instance = null;
	
		/// <summary>
		/// Created on first call and shared afterwards.
		/// </summary>
		public static PvpRevenge GetInstance() 
		{
			if(instance == null)
			{
				instance = new PvpRevenge();
			}
			
			return instance;
		}
		
		/// <summary>
		/// Appends without checking for duplicates, so calling it outside OnLoadPvpRevengeReq grows
		/// the list.
		/// </summary>
		public void Parse(MiniJSON.JsonDic ranker)
		{
			PvpRevengeOpponentInfo revenge_info = new PvpRevengeOpponentInfo();
			revenge_info.Parse(ranker);
			_revenge_data.Add(revenge_info);
			revision++;
		}
		
		public void OnLoadPvpRevengeReq(MiniJSON.JsonDic revenge_info)
		{
			_revenge_data.Clear();
			List<object> list = revenge_info.GetArray("_user_pvp_revenge");
			
			foreach(MiniJSON.JsonDic ranker in list)
			{
				Parse(ranker);
			}
		}
		
		// access method
		public List<PvpRevengeOpponentInfo> GetRevengeData()
		{
			// Returns the stored list itself, so changes made by the caller affect this object.
			return _revenge_data;
		}
	}
	
	/// <summary>
	/// Same fields as PvpRankerInfo plus lose_count, read from a server JSON object.
	/// </summary>
	public class PvpRevengeOpponentInfo : BoxedObject
	{
		public sec_int lose_count = 0;
		
		// <pc>
		public sec_string _account_id = "";
		public sec_string _account_type = "";
		public sec_int _pc_uid = 0;
		public sec_string _name = "";
		public sec_byte _class_type = 0;
		public sec_short _level = 0;
		
		// <user_pvp_info>
		public UserPvpInfo _user_pvp_info = new UserPvpInfo();
		
		public PvpRevengeOpponentInfo()
		{
		}
		
		public void Parse(MiniJSON.JsonDic ranker_info)
		{
			// <lose_count>
			lose_count = ranker_info.GetInt("lose_count");
			
			// <pc>
			MiniJSON.JsonDic pc = ranker_info.GetDic("_pc");
			_account_id = pc.GetString("account_id");
			_account_type = pc.GetString("account_type");
			_pc_uid = pc.GetInt("pc_uid");
			_name = pc.GetString("name");
			_class_type = (byte) pc.GetInt("class_type");
			_level = (short) pc.GetInt("level");
			
			// <user_pvp_info>
			MiniJSON.JsonDic user_pvp_info = ranker_info.GetDic("_user_pvp_info");
			_user_pvp_info.Parse(user_pvp_info);
			revision++;
		}
	}
}
