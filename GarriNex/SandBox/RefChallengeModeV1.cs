/*
 * Stores version-one challenge-mode rows under integer ids parsed from the row keys, with image,
 * floor, object and map resource names and a daily play count. After StartParse empties the table,
 * MakeNewRecord adds each row, and GetChallengeModeInfo returns a record by id.
 */
using UnityEngine;
using System.Collections.Generic;
using TelteLor.MiniJSON;
using TelteLor;

namespace GarriNex.SandBox
{
	public class RefChallengeModeV1 : RefDataTable
	{
		public Dictionary<int, RefChallengeModeV1_Record> _table_data = new Dictionary<int, RefChallengeModeV1_Record>();

		public RefChallengeModeV1()
		{

		}

		public static RefChallengeModeV1 GetInstance()
		{
			// Fetches the table from RefData on every call; nothing is cached here.
			return (RefChallengeModeV1)RefData.GetInstance ().GetRefTableData ("ref_challenge_mode_v1");
		}


		public override void StartParse ()
		{
			_table_data.Clear ();
		}
		

		public override RefDataRecord MakeNewRecord (string key)
		{
			RefChallengeModeV1_Record n = new RefChallengeModeV1_Record ();
			// A non-numeric key makes int.Parse throw, and a repeated id makes Add throw.
			_table_data.Add (int.Parse (key), n);
			return n;
		}


		public RefChallengeModeV1_Record GetChallengeModeInfo(int ref_id)
		{
			RefChallengeModeV1_Record r = null;
			// Returns null when no row carries this id.
			if (!_table_data.TryGetValue (ref_id, out r)) {
				return null;
			}

			return r;
		}

		public class RefChallengeModeV1_Record : RefDataRecord
		{
			public int ref_id;
			public string res_image;
			public string res_image_floor;
			public string res_obj;
			public string res_map_obj;
			public int playable_count_a_day;

			public RefChallengeModeV1_Record()
			{

			}

		}
		
		
	}
}
