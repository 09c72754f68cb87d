/*
 * Records which guardians the player has seen, by guardian reference id and by evolution group id.
 * Record and Parse add to both sets together, looking up the group in RefGuardian. Because the
 * sets only grow, repeated ids have no effect until Clear.
 */
using System.Collections.Generic;
using TelteLor.MiniJSON;

namespace GarriNex.SandBox
{
    public class UserGuardianBook : BoxedObject
    {

        public static UserGuardianBook instance = null;
        private HashSet<int> guardian_ref_id_set = new HashSet<int>();
        private HashSet<int> guardian_group_id_set = new HashSet<int>();

        public UserGuardianBook()
            : base()
        {
            instance = this;
        }

        public void Clear()
        {
            guardian_ref_id_set.Clear();
            guardian_group_id_set.Clear();
        }

        /// <summary>
        /// 2016년 10월 18일 : 해당 가디언 먼저봤지만, 그룹 ID를 사용하는 걸로 변경
        /// </summary>
        /// <param name="ref_id"></param>
        /// <returns></returns>
        public bool Check(int ref_id)
        {
            // Matches a single guardian reference id, not its group.
            return guardian_ref_id_set.Contains(ref_id);
        }

        public bool CheckGroup(int group_id)
        {
            return guardian_group_id_set.Contains(group_id);
        }

        /// <summary>
        /// 그룹 Id에 대한 최종 진화 상태를 보여줍니다..
        /// </summary>
        /// <param name="group_id"></param>
        /// <returns></returns>
        public bool CheckMaster(int group_id)
        {
            Dictionary<int, RefGuardian.RefGuardian_Record> _group_table;

            // Groups missing from RefGuardian count as not mastered.
            if (RefGuardian.GetInstance()._table_data_by_evolution_group.TryGetValue(group_id, out _group_table))
            {
                return Check(_group_table[6].ref_id);   // 그룹에서 6은 최진화 표시임.
            }
            return false;
        }

        /// <summary>
        /// Counts distinct evolution groups seen, not individual guardians.
        /// </summary>
        public int GetUnlockGroupCount()
        {
            return guardian_group_id_set.Count;
        }

        public void Record(int ref_id)
        {
            // Already recorded ids skip the RefGuardian lookup.
            if (!guardian_ref_id_set.Contains(ref_id))
            {
                RefGuardian.RefGuardian_Record ref_data = RefGuardian.GetGuardian(ref_id);

                // 2016년 10월 18일 : 그룹 ID 추가.
                guardian_group_id_set.Add(ref_data.evolution_group_id);
                guardian_ref_id_set.Add(ref_id);
            }
        }

        /// <summary>
        /// Adds entries without clearing first, so earlier records remain.
        /// </summary>
        public void Parse(List<object> guardian_book)
        {
            foreach (object it in guardian_book)
            {
                JsonDic json = (JsonDic)it;
                int guardian_ref_id = json.GetInt("guardian_ref_id");

                // Each guardian's group comes from the reference table, not from the JSON.
                RefGuardian.RefGuardian_Record ref_data = RefGuardian.GetGuardian(guardian_ref_id);
                guardian_group_id_set.Add(ref_data.evolution_group_id);
                guardian_ref_id_set.Add(guardian_ref_id);
            }

        }
    }
}
