/*
 * Stores a page of PvP rankings. OnLoadPvpRankingReq clears both indexes and feeds each entry of
 * the "list" array to Parse, which builds a PvpRankerInfo and files it by rank and by
 * "account_id:account_type". PvpRankerInfo reads the "_pc" sub-object and hands "_user_pvp_info"
 * to UserPvpInfo, whose rank and score it exposes.
 */
using TelteLor;
using System.Collections.Generic;
using MiniJSON = TelteLor.MiniJSON;

namespace GarriNex.SandBox
{
	public class PvpRankerInfo : BoxedObject
	{
		public sec_string _account_id = "";
		public sec_string _account_type = "";
		// <pc>
		public sec_int _pc_uid = 0;
		public sec_string _name = "";
		public sec_byte _class_type = 0;
		public sec_short _level = 0;
		
		// <pvp_info>
		public UserPvpInfo _user_pvp_info = new UserPvpInfo();
		
		public PvpRankerInfo()
		{
		}

		public void Parse(MiniJSON.JsonDic ranker_info)
		{
			// <pc>
			MiniJSON.JsonDic pc = ranker_info.GetDic("_pc");
			_account_id = pc.GetString("account_id");
			_account_type = pc.GetString("account_type");
			_pc_uid = pc.GetInt("pc_uid");
			_name = pc.GetString("name");
			_class_type = (byte) pc.GetInt("class_type");
			_level = (short) pc.GetInt("level");
			// <pvp_info>
			MiniJSON.JsonDic user_pvp_info = ranker_info.GetDic("_user_pvp_info");
			_user_pvp_info.Parse(user_pvp_info);
			revision++;
		}
		
		public int Rank
		{
			get {
				return _user_pvp_info.rank;
			}
		}
		
		public int Score
		{
			get {
				return _user_pvp_info.score;
			}
		}
	}

	public class PvpRanking : BoxedObject
	{	
		public int current_page;	// 현재 페이지 정보.
		public int total_user_count; // 참가자 수.
		
		// key : rank, value : user_data
		public Dictionary<int, List<PvpRankerInfo> > _ranking_data = new Dictionary<int, List<PvpRankerInfo> >();
		
		// key : account_id:account_type, value : PvpRankerInfo
		public Dictionary<string, PvpRankerInfo> _ranking_data_account = new Dictionary<string, PvpRankerInfo>();

		public PvpRanking()
		{
		}

		// singleton
		public static PvpRanking instance = null;

		public int CurrentPage
		{
			get { 
				return current_page;
			}

			// The setters bump revision; assigning the fields directly does not.
			set {
				current_page = value;
				revision++;
			}
		}
	
		public int TotalUserCount
		{
			get { 
				return total_user_count;
			}
		
			set {
				total_user_count = value;
				revision++;
			}
		}
	
		/// <summary>
		/// Created on first call and shared afterwards.
		/// </summary>
		public static PvpRanking GetInstance() 
		{
			if(instance == null)
			{
				instance = new PvpRanking();
			}
			
			return instance;
		}
		
		public void Parse(MiniJSON.JsonDic ranker)
		{
			PvpRankerInfo ranker_info = new PvpRankerInfo();
			ranker_info.Parse(ranker);
			
			// RankDictionary
			if(_ranking_data.ContainsKey(ranker_info.Rank) == true)
			{
				_ranking_data[ranker_info.Rank].Add(ranker_info);
			}
			else
			{
				List<PvpRankerInfo> list = new List<PvpRankerInfo>();
				list.Add(ranker_info);
				
				_ranking_data.Add(ranker_info.Rank, list);
			}
			
			// AccountDictionary
			string account = string.Format("{0}:{1}", ranker_info._account_id, ranker_info._account_type);
			// Dictionary.Add throws if the same account appears twice before the indexes are
			// cleared.
			_ranking_data_account.Add(account, ranker_info);
			
			revision++;
		}
		
		public void OnLoadPvpRankingReq(MiniJSON.JsonDic rank_info)
		{
			_ranking_data.Clear();
			_ranking_data_account.Clear();
			
			List<object> list = rank_info.GetArray("list");
			
			foreach(MiniJSON.JsonDic ranker in list)
			{
				Parse(ranker);
			}
		}
		
		// access method
		public List<PvpRankerInfo> GetRankingData(int rank)
		{
			// Returns null for a rank with no entries.
			List<PvpRankerInfo> value = null;	
			
			if(_ranking_data.TryGetValue(rank, out value) == true)
			{
				return value;
			}
			
			return null;
		}
		
		public PvpRankerInfo GetPvPInfo(string account_key)
		{
			PvpRankerInfo value = null;	
			
			if(_ranking_data_account.TryGetValue(account_key, out value) == true)
			{
				return value;
			}
			
			return null;
		}
	}
}
