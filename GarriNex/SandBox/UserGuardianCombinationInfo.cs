/*
 * Keeps a table of remaining combination counts keyed by event ref id, filled from server JSON
 * entries. Parse merges entries into the table, so a later entry for the same id overwrites an
 * earlier one and ids missing from the payload keep their old counts. GetRemainCount reports 0 for
 * an unknown id, and DecreaseRemainCount lowers a known count by one. The constructor stores the
 * newest instance in the static field.
 */
using UnityEngine;
using System.Collections.Generic;
using TelteLor.MiniJSON;

namespace GarriNex.SandBox
{
	/// <summary>
	/// 복합야수 합성 타겟의 잔여 횟수
	/// </summary>
	public class UserGuardianCombinationInfo : BoxedObject
	{
		public static UserGuardianCombinationInfo instance = null;

		private Dictionary<int, int> combination_info_dic = new Dictionary<int, int>();

		public UserGuardianCombinationInfo(){ instance = this; }

		public void Clear()
		{
			combination_info_dic.Clear();
		}

		public void Parse(List<object> guardian_combination_infos)
		{
			if(null == guardian_combination_infos)				return;

			foreach(var item in guardian_combination_infos)
			{
				JsonDic info_dic		= (JsonDic)item;
				int event_ref_id		= info_dic.GetInt("event_ref_id");
				int remain_count		= info_dic.GetInt("remain_count");

				if (combination_info_dic.ContainsKey(event_ref_id))
					combination_info_dic[event_ref_id] = remain_count;
				else
					combination_info_dic.Add(event_ref_id, remain_count);

			}
		}

		public int GetRemainCount(int event_ref_id)
		{
			int ret_val = 0;

			if (!combination_info_dic.TryGetValue(event_ref_id, out ret_val))
			{
				return 0;
			}

			return ret_val;
		}

		public void DecreaseRemainCount(int event_ref_id)
        {
			int cur_remain_count = 0;
			if (!combination_info_dic.TryGetValue(event_ref_id, out cur_remain_count))
				return;

			// Unknown ids are ignored and the count never goes below zero: a count of 1 becomes 0,
			// and a further call leaves it at 0.
			if (cur_remain_count > 0)
			{
				combination_info_dic[event_ref_id] = cur_remain_count - 1;
			}
		}
	}
}
