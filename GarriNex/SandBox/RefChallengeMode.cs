/*
 * Stores challenge-mode rows under integer ids parsed from the row keys, each with a monster id,
 * image and object resource names and a daily play count. Parsing clears the table and registers a
 * record per key. GetChallengeModeInfo then looks records up by id.
 */
using UnityEngine;
using System.Collections.Generic;
using TelteLor.MiniJSON;
using TelteLor;

namespace GarriNex.SandBox
{
	public class RefChallengeMode : RefDataTable
	{
		public Dictionary<int, RefChallengeMode_Record> _table_data = new Dictionary<int, RefChallengeMode_Record>();

		public RefChallengeMode()
		{

		}

		public static RefChallengeMode GetInstance()
		{
			// Looks the table up again on every call, with no cached copy.
			return (RefChallengeMode)RefData.GetInstance ().GetRefTableData ("ref_challenge_mode");
		}


		public override void StartParse ()
		{
			_table_data.Clear ();
		}
		

		public override RefDataRecord MakeNewRecord (string key)
		{
			RefChallengeMode_Record n = new RefChallengeMode_Record ();
			// int.Parse throws on a key that is not an integer, and Add throws on a repeated id.
			_table_data.Add (int.Parse (key), n);
			return n;
		}


		public RefChallengeMode_Record GetChallengeModeInfo(int ref_id)
		{
			RefChallengeMode_Record r = null;
			// A missing id gives null, not an error.
			if (!_table_data.TryGetValue (ref_id, out r)) {
				return null;
			}

			return r;
		}


		
		
		
		public class RefChallengeMode_Record : RefDataRecord
		{
			public int ref_id;
			public int monster_ref_id;
			public string res_image;
			public string res_image_floor;
			public string res_obj;
			public int playable_count_a_day;

			public RefChallengeMode_Record()
			{

			}

		}
		
		
	}
}
