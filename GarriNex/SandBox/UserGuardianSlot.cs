/*
 * Holds the user's guardians keyed by guardian uid, plus one separate friend guardian, and builds
 * lists from them for display, filtering and deck setup. The Parse overloads create or update
 * Guardian objects from server JSON and skip uid 0, while Add and Erase change the dictionary
 * directly; each of these changes bumps the inherited revision counter. Display lists copy the
 * dictionary values, sort them with one of the two comparers, and can put chosen preview guardians
 * at the top. The constructor stores the newest instance in the static field.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TelteLor.MiniJSON;

namespace GarriNex.SandBox
{
	public class UserGuardianSlot : BoxedObject
	{		
		/// <summary>
		/// Keyed by GuardianUid; the friend guardian is held outside this dictionary, so uid
		/// lookups and display lists never include it.
		/// </summary>
		private Dictionary<long, Guardian> guardian_dic = new Dictionary<long, Guardian>();
		private Guardian friend_guardian = null;

		public static UserGuardianSlot instance = null;
		public UserGuardianSlot(){ instance = this; }

		public void Clear()
		{
			guardian_dic.Clear();
			friend_guardian = null;
		}

		public Guardian FindByUid(long guardian_uid)
		{
			// A uid of 0 is treated as an empty slot and gives null without a lookup.
			if(0 == guardian_uid)				return null;

			Guardian ret_val = null;
			if(false == guardian_dic.TryGetValue(guardian_uid, out ret_val))				return null;

			return ret_val;
		}

		/// <summary>
		/// Returns whichever matching guardian the dictionary enumeration reaches first, or null
		/// when none matches.
		/// </summary>
		public Guardian FindByRefId(int ref_id)
		{
			foreach(var item in guardian_dic.Values)
			{
				if(item.RefId == ref_id)		return item;
			}

			return null;
		}

		/// <summary>
		/// Collects every uid with this ref id; the result is empty rather than null when none
		/// match.
		/// </summary>
		public List<long> GetGuardianUidList(int ref_id)
		{
			List<long> list = new List<long>();
			foreach(var item in guardian_dic.Values)
			{
				if(item.RefId == ref_id)		list.Add(item.GuardianUid);
			}

			return list;
		}

		public void SetFriendGuardian(Guardian g)
		{
			this.friend_guardian = g;
		}

		public Guardian GetFriendGuardian()
		{
			return this.friend_guardian;
		}

		public void Add(Guardian g)
		{
			if(null == g)
			{
				Debug.LogError("Add - guardian is null");
				return;
			}

			++revision;

			// Removing first makes Add replace a guardian that has the same uid instead of
			// throwing on a duplicate key.
			guardian_dic.Remove(g.GuardianUid);
			guardian_dic.Add(g.GuardianUid, g);
		}

		public void Erase(long guardian_uid)
		{
			// A zero or unknown uid gives null here, which the other overload then ignores.
			Guardian g = this.FindByUid(guardian_uid);
			this.Erase(g);
		}

		public void Erase(Guardian g)
		{
			if(null == g)
				return;

			guardian_dic.Remove(g.GuardianUid);

			++revision;
		}

		public int GetGuardianCount()
		{
			return guardian_dic.Count;
		}
		#region Sort Class

		/// <summary>
		/// Sorts by usage type ascending, then grade descending, guardian type ascending and level
		/// descending; for the same usage type, a grade 5 guardian comes before a grade 3 one.
		/// </summary>
		public class Compare_ForDisplay : IComparer<Guardian>
        {
            // 우선순위 : 사용타입 -> 등급 -> 속성 -> 레벨(강화 포함)
            public int Compare(Guardian a, Guardian b)
            {
                if (a.UsageType < b.UsageType)
                    return -1;
                else if (a.UsageType > b.UsageType)
                    return 1;


                // 등급
                if (a.GetGrade() > b.GetGrade())
                    return -1;
                else if (a.GetGrade() < b.GetGrade())
                    return 1;


                // 속성
                if (a.GetGuardianType() < b.GetGuardianType())
                    return -1;
                else if (a.GetGuardianType() > b.GetGuardianType())
                    return 1;


                // 레벨
                if (a.Level > b.Level)
                    return -1;
                else if (a.Level < b.Level)
                    return 1;


                return 0;
            }

        } // end internal class

		/// <summary>
		/// Sorts by usage type descending, then grade ascending, guardian type ascending and level
		/// ascending, so within a usage type a grade 3 guardian comes before a grade 5 one.
		/// </summary>
		public class Compare_ForMatDisplay : IComparer<Guardian>
        {
            // 우선순위 : 사용타입 -> 등급 -> 속성 -> 레벨(강화 포함)
            public int Compare(Guardian a, Guardian b)
            {
                if (a.UsageType < b.UsageType)
                    return 1;
                else if (a.UsageType > b.UsageType)
                    return -1;

                // 등급
                if (a.GetGrade() > b.GetGrade())
                    return 1;
                else if (a.GetGrade() < b.GetGrade())
                    return -1;


                // 속성
                if (a.GetGuardianType() < b.GetGuardianType())
                    return -1;
                else if (a.GetGuardianType() > b.GetGuardianType())
                    return 1;

                // 레벨
                if (a.Level > b.Level)
                    return 1;
                else if (a.Level < b.Level)
                    return -1;

                return 0;
            }

        } // end internal class

		#endregion

        #region Get Functions

        /// <summary>
        /// The result is not sorted and follows dictionary enumeration order.
        /// </summary>
        public List<Guardian> GetDisplayListByGroupId(int group_id)
        {
            List<Guardian> list = new List<Guardian>();
            foreach (var item in guardian_dic.Values)
            {
                if( item.GetEvolutionGroupID() == group_id)
                {
                    list.Add(item);
                }
            }
            return list;
        }

		public List<Guardian> GetDisplayList(long preve_uid)
		{
			var list = new List<Guardian>();
            foreach(var item in guardian_dic.Values)
            {
				// The preview guardian is left out of the sort so that it can be inserted at index
				// 0 afterwards.
				if(item.GuardianUid == preve_uid)				continue;

                list.Add(item);
            }

            //sort
            list.Sort(new Compare_ForDisplay());

			// 프리뷰데이터 최상단 세팅
			Guardian preveGuardian;
            // The preview is inserted only if its uid is held, so an unknown uid, or 0, gives just
            // the sorted list.
            if (guardian_dic.TryGetValue(preve_uid, out preveGuardian))
				list.Insert(0, preveGuardian);

			return list;
		}

		public List<Guardian> GetDisplayList(List<long> preve_uids)
		{
			List<Guardian> list = new List<Guardian>();
            foreach(var item in guardian_dic.Values)
            {
				// Contains scans the whole preview list for each guardian.
				if(preve_uids.Contains(item.GuardianUid))				continue;

                list.Add(item);
            }

            //sort
            list.Sort(new Compare_ForDisplay());

            // 프리뷰데이터 최상단 세팅
            if(0 < preve_uids.Count)
            {
                // Previews keep the order of preve_uids and unknown uids are skipped; a uid listed
                // twice is inserted twice.
                var preve_list = new List<Guardian>();
				foreach(var uid in preve_uids)
                {
					Guardian guardian;
					if(guardian_dic.TryGetValue(uid, out guardian))
					{
						if(null != guardian)
						{
							preve_list.Add(guardian);
						}
					}
				}

				list.InsertRange(0, preve_list.ToArray());
            }

			return list;
		}

		public List<Guardian> GetDisplayList()
        {
            List<Guardian> list = new List<Guardian>();
            foreach (var item in guardian_dic.Values)
            {
                list.Add(item);
            }

            //sort
            list.Sort(new Compare_ForDisplay());

            return list;
        }

        public List<Guardian> GetMatDisplayList()
        {
            List<Guardian> list = new List<Guardian>();
            foreach (var item in guardian_dic.Values)
            {
                list.Add(item);
            }

            //sort
            list.Sort(new Compare_ForMatDisplay());

            return list;
        }

        /// <summary>
        /// The filters are chosen by priority: a nonzero ref_id alone; otherwise type and grade
        /// together; otherwise type alone; otherwise grade alone. When all three are 0, the result
        /// is empty. For example, (0, 2, 0) returns every guardian of type 2, whatever its grade.
        /// </summary>
        public Dictionary<long, Guardian> GetListByCondition(int ref_id, int guardian_type, int grade)
        {
            Dictionary<long, Guardian> list = new Dictionary<long, Guardian>();

            foreach (var item in guardian_dic.Values)
            {
                if (ref_id != 0)
                {
                    if (ref_id == item.RefId)
                        list.Add(item.GuardianUid, item);
                }
                else if (guardian_type != 0 && grade != 0)
                {
                    if (guardian_type == item.GetGuardianType() && grade == item.GetGrade())
                    {
                        list.Add(item.GuardianUid, item);
                    }
                }
                else if (guardian_type != 0)
                {
                    if (guardian_type == item.GetGuardianType())
                        list.Add(item.GuardianUid, item);
                }
                else if(grade != 0)
                {
                    if (grade == item.GetGrade())
                        list.Add(item.GuardianUid, item);
                }
            }

            return list;
        }

		/// <summary>
		/// The first up to three entries are resolved through FindByUid, so a 0 or unknown uid
		/// gives null. One friend entry is then always appended: the friend guardian if
		/// deck_array[3] matches its uid, and null otherwise. A deck of length 2 gives 3 elements,
		/// the last null.
		/// </summary>
		public Guardian[] GetListFromDeck(long[] deck_array)
		{
			List<Guardian> list		= new List<Guardian>();

			for(int i = 0; i < 3; ++i)				// 팀 멤버 3명 추출
			{
				if(i >= deck_array.Length)				break;

				Guardian g		= this.FindByUid(deck_array[i]);
				list.Add(g);
			}

			// 프렌드
			if(deck_array.Length > 3)
			{
				if(null != this.friend_guardian)
				{
					if(this.friend_guardian.GuardianUid == deck_array[3])
					{
						list.Add(this.friend_guardian);
					}
					else
					{
						list.Add(null);
					}
				}
				else
				{
					list.Add(null);
				}
			}
			else
			{
				list.Add(null);
			}

			return list.ToArray();
		}
		#endregion

		/// <summary>
		/// Only guardians whose uid appears in the slot list are created or updated; every slot is
		/// checked against every guardian entry.
		/// </summary>
		public void Parse(List<object> guardian_slot, List<object> guardians)
		{
			if(null == guardian_slot || null == guardians)				return;

			foreach(var guardian_slot_item in guardian_slot)
			{
				JsonDic guardian_slot_dic	= (JsonDic)guardian_slot_item;
				int slot_uid				= guardian_slot_dic.GetInt("guardian_uid");

				foreach(var guardian_item in guardians)
				{
					JsonDic guardian_dic	= (JsonDic)guardian_item;
					int guardian_uid		= guardian_dic.GetInt("guardian_uid");

					if(0 == guardian_uid)
					{
						// uid가 0인경우 유저에게 보낸 서버 데이터에 0으로 채움. 
						// 유저 보유 야수에 없는 데이타는 추가할 필요가 없음...
					}
					else if (guardian_uid == slot_uid)
					{
						Guardian guardian = null;
						// Existing Guardian objects are updated in place, so references already
						// handed out see the new data.
						if(false == this.guardian_dic.TryGetValue(guardian_uid, out guardian))
						{
							guardian = new Guardian();
							this.guardian_dic.Add(guardian_uid, guardian);
						}

						guardian.Parse(guardian_dic);
						++revision;
					}
				}
			}
		}

		/// <summary>
		/// Nothing is removed here; guardians that are absent from the payload stay in the
		/// dictionary.
		/// </summary>
		public void Parse(List<object> guardians)
		{
			if(null == guardians)				return;

			foreach(var guardian_item in guardians)
			{
				JsonDic guardian_dic	= (JsonDic)guardian_item;
				int guardian_uid		= guardian_dic.GetInt("guardian_uid");

				if(0 == guardian_uid)
				{
					// uid가 0인경우 유저에게 보낸 서버 데이터에 0으로 채움. 
					// 유저 보유 야수에 없는 데이타는 추가할 필요가 없음...
				}
				else
				{
					Guardian guardian = null;
					if(false == this.guardian_dic.TryGetValue(guardian_uid, out guardian))
					{
						guardian = new Guardian();
						this.guardian_dic.Add(guardian_uid, guardian);
					}

					guardian.Parse(guardian_dic);
					++revision;
				}
			}
		}

        /// <summary>
        /// Serializes every non-null guardian in dictionary enumeration order.
        /// </summary>
        public List<object> ToJsonArray()
        {
            List<object> guardians = new List<object>();
            foreach (var item in guardian_dic.Values)
            {
                if (item == null)
                    continue;

                guardians.Add(item.ToJson());
            }
            return guardians;
        }

    }
}
