/*
 * Keeps challenge-mode ranking entries keyed by rank in one lazily created shared instance.
 * OnLoadChallengeModeRankingReq hands each JSON dictionary to Parse, which builds a
 * ChallengeModeInfo and stores it under its Rank. Entries from earlier loads are kept, so
 * successive loads accumulate. GetRankingData returns null for a rank not loaded.
 */
using System.Collections.Generic;
using TelteLor;
using TelteLor.MiniJSON;

namespace GarriNex.SandBox {
	public class ChallengeRanking : BoxedObject
	{
		public int total_count;
		
		public int current_page;

		public Dictionary<int, ChallengeModeInfo> _ranking_data = new Dictionary<int, ChallengeModeInfo>();

		public ChallengeRanking() {
		}

		public static ChallengeRanking instance = null;
		public static ChallengeRanking GetInstance()
		{
			if (instance == null) {
				instance = new ChallengeRanking();
			}
			return instance;
		}
	
		public void Parse(JsonDic challenge_mode_info_dic)
		{
			ChallengeModeInfo challenge_mode_info = new ChallengeModeInfo();
			challenge_mode_info.Parse(challenge_mode_info_dic);
			
			// A rank already present is overwritten, so the latest entry for that rank wins.
			if (_ranking_data.ContainsKey(challenge_mode_info.Rank))
				_ranking_data[challenge_mode_info.Rank] = challenge_mode_info;
			else
			    _ranking_data.Add(challenge_mode_info.Rank, challenge_mode_info);

			// Raised once per entry, so loading ten entries increases revision by ten.
			revision++;
		}

		public void OnLoadChallengeModeRankingReq(List<object> challenge_ranking)
		{
			foreach(JsonDic challenge_mode_info_dic in challenge_ranking)
			{
				Parse(challenge_mode_info_dic);
			}
		}

		public ChallengeModeInfo GetRankingData(int rank)
		{
			ChallengeModeInfo challenge_mode_info = null;
			
			if (_ranking_data.TryGetValue(rank, out challenge_mode_info))
				return challenge_mode_info;
			
			return null;
		}

	}
}
