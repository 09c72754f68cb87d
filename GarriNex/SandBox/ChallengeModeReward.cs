/*
 * Holds challenge-mode reward tiers parsed from a list of JSON dictionaries, kept in one lazily
 * created shared instance. OnChallengeModeRewardListReq empties the list and then builds one
 * record per entry, so each call replaces the earlier contents rather than adding to them. Records
 * keep their values in sec_int fields and expose them as int through read-only properties.
 */
using System.Collections.Generic;
using TelteLor;
using TelteLor.MiniJSON;

namespace GarriNex.SandBox {
	public class ChallengeModeReward : BoxedObject
	{
		public class ChallengeModeReward_Record
		{
			private sec_int _rank_type = 0;
			private sec_int _rank_min = 0;
			private sec_int _rank_max = 0;
			private sec_int _reward_type = 0;
			private sec_int _reward_value = 0;

			public ChallengeModeReward_Record() {
			}
			
			public int Rank_Type {
				get {return (int)_rank_type;}
			}
			
			public int Rank_Min {
				get {return (int)_rank_min;}
			}
			
			public int Rank_Max {
				get {return (int)_rank_max;}
			}
			
			public int Reward_Type {
				get {return (int)_reward_type;}
			}
			
			public int Reward_Value {
				get {return (int)_reward_value;}
			}
			
			/// <summary>
			/// Fills all five fields from their keys; this is the only way a record's values are
			/// set.
			/// </summary>
			public void Parse(JsonDic challenge_reward_dic)
			{

				_rank_type	= challenge_reward_dic.GetInt("rank_type");
				_rank_min	= challenge_reward_dic.GetInt("rank_min");
				_rank_max	= challenge_reward_dic.GetInt("rank_max");
				_reward_type = challenge_reward_dic.GetInt("reward_type");
				_reward_value = challenge_reward_dic.GetInt("reward_value");
			}
		}

		public List<ChallengeModeReward_Record> reward_list = new List<ChallengeModeReward_Record>();

		public ChallengeModeReward() {
		}

		public static ChallengeModeReward instance = null;
		/// <summary>
		/// Creates the instance on the first call and returns that same object on later calls.
		/// </summary>
		public static ChallengeModeReward GetInstance()
		{
			if (instance == null) {
				instance = new ChallengeModeReward();
			}
			return instance;
		}
	
		public void OnChallengeModeRewardListReq(List<object> reward_array)
		{
			reward_list.Clear();
			
			// The foreach casts each element to JsonDic, so an element of another type throws
			// InvalidCastException partway through, leaving the list holding only the records
			// added before it.
			foreach(JsonDic challenge_reward in reward_array)
			{
				ChallengeModeReward_Record cmr_record = new ChallengeModeReward_Record();
				cmr_record.Parse(challenge_reward);
				
				reward_list.Add(cmr_record);
			}
		}

		public void ClearRewardList()
		{
			reward_list.Clear();
		}

	}
}
