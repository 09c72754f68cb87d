using System.Collections.Generic;


namespace GarriNex.SandBox
{
	public class RefQuestReward : RefDataTable
	{
		/// <summary>
		/// Reward rows keyed by their raw string key; a duplicate key throws on Add.
		/// </summary>
		public Dictionary<string, RefQuestReward_Record>	_table_data			= new Dictionary<string, RefQuestReward_Record>();

		public RefQuestReward()
		{
		}

		public override void StartParse()
		{
			_table_data.Clear();
		}

		public override RefDataRecord MakeNewRecord( string key )
		{
			RefQuestReward_Record new_record = new RefQuestReward_Record();
			_table_data.Add( key, new_record );
			return new_record;
		}

		public static RefQuestReward GetInstance()
		{
			return (RefQuestReward)RefData.GetInstance().GetRefTableData( "ref_quest_reward" );
		}

		/// <summary>
		/// Linear scan over every reward row; returns an empty array when the quest has none, and
		/// rows come back in dictionary order, not by sequence.
		/// </summary>
		public static RefQuestReward_Record[] GetRewards( int quest_ref_id )
		{
			List<RefQuestReward_Record> rewards = new List<RefQuestReward_Record>();
			foreach ( var pair in GetInstance()._table_data )
			{
				if ( pair.Value.quest_ref_id == quest_ref_id )
					rewards.Add( pair.Value );
			}

			return rewards.ToArray();
		}

		//!--------------------------------------------------------------------------------
		//! class definition
		//!--------------------------------------------------------------------------------
		public class RefQuestReward_Record : RefDataRecord
		{
			public int		quest_ref_id; 		/* Quest ref info Table에 정의된 퀘스트 IDx*/
			public int		sequence; 		/* Reward item의 순서*/
			/// <summary>
			/// RefQuestMain links types 10, 20, 30 and 40 to single fields and puts every other
			/// type into the item list.
			/// </summary>
			public int		reward_type; 		/* Reward 형태 - 10: Coin, 20: EXP, 30: Cash, 40: Energy, 50: 선택 불가능한 아이템, 60:선택가능한 아이템*/
			public int		reward_ref_id; 		/* Reward type이 50 이상일 경우 아이템 ID - DesignX*/
			public int		reward_item_level_min; 		/* Reward item level 랜덤 min값 Reward type이 50일 경우DesignX*/
			public int		reward_item_level_max; 		/* Reward item level 랜덤 max값 Reward type이 60일 경우DesignX*/
			public int		reward_count; 		/* Reward의 수량*/

			public RefQuestReward_Record()
			{
			}
		}
	}
}
