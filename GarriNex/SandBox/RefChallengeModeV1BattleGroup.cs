/*
 * Maps each challenge id and sequence number to a battle group id. Rows are stored under their raw
 * string keys. Lookups build a "ref_id:seq" key, so they succeed only for rows whose key text
 * takes that form.
 */
using UnityEngine;
using System.Collections.Generic;
using TelteLor.MiniJSON;
using TelteLor;

namespace GarriNex.SandBox
{
	public class RefChallengeModeV1BattleGroup : RefDataTable
	{
		/// <summary>
		/// Only one group type constant is defined here, with the value 0.
		/// </summary>
		public static class BattleGroupType { public const int BATTLE_GROUP_TYPE_EVENT = 0; }

		public Dictionary<string, RefChallengeModeV1BattleGroup_Record> _table_data = new Dictionary<string, RefChallengeModeV1BattleGroup_Record>();

		public RefChallengeModeV1BattleGroup()
		{

		}

		public static RefChallengeModeV1BattleGroup GetInstance()
		{
			return (RefChallengeModeV1BattleGroup)RefData.GetInstance ().GetRefTableData ("ref_challenge_mode_v1_battle_group");
		}


		public override void StartParse ()
		{
			_table_data.Clear ();
		}
		

		public override RefDataRecord MakeNewRecord (string key)
		{
			RefChallengeModeV1BattleGroup_Record n = new RefChallengeModeV1BattleGroup_Record ();
			// The key is stored exactly as given, and a repeated key makes Add throw.
			_table_data.Add (key, n);
			return n;
		}


		public RefChallengeModeV1BattleGroup_Record GetChallengeModeBattleGroup(int ref_id,int seq)
		{
			RefChallengeModeV1BattleGroup_Record r = null;
			// For example, ref_id 10 and seq 1 give the key "10:1", and a missing key returns
			// null.
			if (!_table_data.TryGetValue (ref_id + ":" + seq, out r)) {
				return null;
			}
			return r;
		}


		
		
		
		public class RefChallengeModeV1BattleGroup_Record : RefDataRecord
		{
			public int ref_id;
			public int seq;
			public int battle_group_id;

			public RefChallengeModeV1BattleGroup_Record()
			{

			}

		}
		
		
	}
}
