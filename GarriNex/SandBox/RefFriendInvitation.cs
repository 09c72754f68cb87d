/*
 * Holds friend invitation reward rows keyed by integer id. GetRefData looks up a row by that key.
 * GetSortedReawrd copies every row into a new list ordered by ascending invitation_count, using
 * the nested Sort_By_InviteCount comparer.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace GarriNex.SandBox
{
	public class RefFriendInvitation : RefDataTable
	{
		public Dictionary<int, RefFriendInvitation_Record> _table_data = new Dictionary<int, RefFriendInvitation_Record>();
		public RefFriendInvitation(){ }
	    public override void StartParse()
	    {
	        _table_data.Clear();
	    }
	    public override RefDataRecord MakeNewRecord(string key)
	    {
	        RefFriendInvitation_Record row = new RefFriendInvitation_Record();
	        _table_data.Add(int.Parse(key), row);
	        return row;
	    }
        /// <summary>
        /// The argument is matched against the dictionary key, not the record's invitation_count
        /// field. The two agree only where the data keys its rows that way.
        /// </summary>
        public RefFriendInvitation_Record GetRefData(int invitation_count)
        {
            RefFriendInvitation_Record data;
            if (_table_data.TryGetValue(invitation_count, out data) == false)
            {
                Debug.LogError("can't find ref data: " + invitation_count);
                return null;
            }
            return data;
        }
        public static RefFriendInvitation GetInstance()
        {
            return RefData.GetInstance().GetRefTableData("ref_friend_invitation") as RefFriendInvitation;
        }

        public List<RefFriendInvitation_Record> GetSortedReawrd()
        {
            List<RefFriendInvitation_Record> list = new List<RefFriendInvitation_Record>();
            foreach (KeyValuePair<int, RefFriendInvitation_Record> pair in _table_data)
            {
                list.Add(pair.Value);
            }
            // List.Sort is unstable, so rows with equal invitation_count may come back in any
            // order; counts 5, 1 and 3 come back as 1, 3, 5.
            list.Sort(new Sort_By_InviteCount());

            return list;
        }

        public class RefFriendInvitation_Record : RefDataRecord
        {
            public int invitation_count;
	        public int reward_type;
	        public int reward_param1;
	        public int reward_param2;
	        public int reward_param3;
        }

        public class Sort_By_InviteCount : IComparer<RefFriendInvitation_Record>
        {
            /// <summary>
            /// Returns -1, 1 or 0 from invitation_count alone, so other fields never break ties.
            /// </summary>
            public int Compare(RefFriendInvitation_Record a, RefFriendInvitation_Record b)
            {
                if (a.invitation_count < b.invitation_count)
                {
                    return -1;
                }
                else if (a.invitation_count > b.invitation_count)
                {
                    return 1;
                }
                return 0;
            }
        }
    }
}
