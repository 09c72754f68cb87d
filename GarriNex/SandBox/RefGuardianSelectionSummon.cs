/*
 * Loads guardian selection-summon rows, groups them by group_id, and works out for each group the
 * list of guardian records that group offers. Within a group, every include row (operation 1) is
 * applied before any exclude row (operation 2), whatever the row order. Each row names a parameter
 * type such as grade, series, usage type, a single guardian, or the guardian recipe events.
 * Building the lists reads RefGuardian, RefGuardianRecipe and EventManager, so those must already
 * be loaded when PostLinkDatas runs. The results stay fixed until the next rebuild.
 */
using System.Collections.Generic;
using UnityEngine;
using TelteLor.MiniJSON;
using TelteLor;

namespace GarriNex.SandBox
{
    /// <summary>
    /// "ref_guardian_selection_summon" data table based script
    /// </summary>
    public class RefGuardianSelectionSummon : RefDataTable
    {
        /// <summary>
        /// Raw rows are keyed by the loader's string key, and a repeated key throws in Add.
        /// </summary>
        public Dictionary<string, RefGuardianSelectionSummon_Record> _table_data = new Dictionary<string, RefGuardianSelectionSummon_Record>();
        /// <summary>
        /// Maps group_id to that group's rows; PostLinkDatas rebuilds it from _table_data.
        /// </summary>
        public Dictionary<int, List<RefGuardianSelectionSummon_Record>> _table_data_by_group = new Dictionary<int, List<RefGuardianSelectionSummon_Record>>();
        /// <summary>
        /// Maps group_id to the computed guardian list that GetSummonableGuardians returns.
        /// </summary>
        public Dictionary<int, List<RefGuardian.RefGuardian_Record>> summonable_guardians = new Dictionary<int, List<RefGuardian.RefGuardian_Record>>();

        public RefGuardianSelectionSummon()
        {
        }

        public static RefGuardianSelectionSummon GetInstance()
        {
            return (RefGuardianSelectionSummon)RefData.GetInstance().GetRefTableData("ref_guardian_selection_summon");
        }

        /// <summary>
        /// Clears all three dictionaries, so any data computed from an earlier load is dropped
        /// before the new rows arrive.
        /// </summary>
        public override void StartParse()
        {
            _table_data.Clear();
            _table_data_by_group.Clear();
            summonable_guardians.Clear();
        }

        public override RefDataRecord MakeNewRecord(string key)
        {
            RefGuardianSelectionSummon_Record record = new RefGuardianSelectionSummon_Record();
            _table_data.Add(key, record);
            return record;
        }

        /// <summary>
        /// Runs in two passes: the first groups rows by group_id, and the second evaluates each
        /// group's include and exclude rows into a guardian list.
        /// </summary>
        public override void PostLinkDatas()
        {
            // Clearing again here keeps a repeated link pass from adding each row twice.
            _table_data_by_group.Clear();

            foreach (RefGuardianSelectionSummon_Record r in _table_data.Values)
            {
                List<RefGuardianSelectionSummon_Record> list = null;
                if (_table_data_by_group.TryGetValue(r.group_id, out list) == false)
                {
                    list = new List<RefGuardianSelectionSummon_Record>();
                    _table_data_by_group.Add(r.group_id, list);
                }

                list.Add(r);
            }

            summonable_guardians.Clear();

            foreach (KeyValuePair<int, List<RefGuardianSelectionSummon_Record>> pair in _table_data_by_group)
            {
                // Each group starts from an empty list, so a group whose rows are all exclusions
                // ends up with nothing.
                List<RefGuardian.RefGuardian_Record> guardians = new List<RefGuardian.RefGuardian_Record>();

                // Include rows run first so that exclusions can remove guardians that a later
                // include row would otherwise add back. For example, a group with "include grade
                // 3" and "exclude series 7" yields every grade-3 guardian outside series 7.
                foreach (RefGuardianSelectionSummon_Record r in pair.Value)
                {
                    if (r.operation == 1)
                    {
                        BuildSummonableGuardians(r.operation, r.param_type, r.param, guardians);
                    }
                }

                // Rows whose operation is neither 1 nor 2 are applied in neither loop and are
                // ignored.
                foreach (RefGuardianSelectionSummon_Record r in pair.Value)
                {
                    if (r.operation == 2)
                    {
                        BuildSummonableGuardians(r.operation, r.param_type, r.param, guardians);
                    }
                }

                // Because summonable_guardians was just cleared and the group keys are unique,
                // this branch creates a new list for every group in a pass.
                List<RefGuardian.RefGuardian_Record> summonable_list = null;
                if (summonable_guardians.TryGetValue(pair.Key, out summonable_list) == false)
                {
                    summonable_list = new List<RefGuardian.RefGuardian_Record>();
                    summonable_guardians.Add(pair.Key, summonable_list);
                }

                summonable_list.AddRange(guardians);
            }
        }

        /// <summary>
        /// Changes guardians in place. Operation 1 adds guardians while skipping ones already
        /// present, and any other operation removes them. param is read according to param_type: it
        /// is a grade, a series, a usage type or a guardian ref id, and in the recipe case it is
        /// used only in a log message.
        /// </summary>
        private void BuildSummonableGuardians(int operation, int param_type, int param, List<RefGuardian.RefGuardian_Record> guardians)
        {
            switch ((eGuardianSummonParamType)param_type)
            {
                case eGuardianSummonParamType.Grade:
                    {
                        // These guardians come from the RefGuardian instance at the moment of the
                        // call.
                        List<RefGuardian.RefGuardian_Record> list = RefGuardian.GetInstance().GetGuardiansByGrade(param);

                        if (operation == 1)
                        {
                            // When the working list is empty, the whole source list is copied in
                            // without any duplicate check.
                            if (guardians.Count <= 0)
                            {
                                guardians.AddRange(list);
                            }
                            else
                            {
                                // Otherwise each guardian is added only if Contains does not find
                                // it. This check is linear, so cost grows with both list sizes.
                                foreach (RefGuardian.RefGuardian_Record r in list)
                                {
                                    if (guardians.Contains(r) == false)
                                    {
                                        guardians.Add(r);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // List.Remove drops only the first matching entry and does nothing if
                            // the guardian is absent.
                            foreach (RefGuardian.RefGuardian_Record r in list)
                            {
                                guardians.Remove(r);
                            }
                        }
                    }
                    break;

                // Applies the same include and exclude steps as the grade case, but selects
                // guardians by series.
                case eGuardianSummonParamType.Series:
                    {
                        List<RefGuardian.RefGuardian_Record> list = RefGuardian.GetInstance().GetGuardiansBySeries(param);

                        if (operation == 1)
                        {
                            if (guardians.Count <= 0)
                            {
                                guardians.AddRange(list);
                            }
                            else
                            {
                                foreach (RefGuardian.RefGuardian_Record r in list)
                                {
                                    if (guardians.Contains(r) == false)
                                    {
                                        guardians.Add(r);
                                    }
                                }
                            }
                        }
                        else
                        {
                            foreach (RefGuardian.RefGuardian_Record r in list)
                            {
                                guardians.Remove(r);
                            }
                        }
                    }
                    break;

                // Rows of this type are accepted but leave the list unchanged.
                case eGuardianSummonParamType.GuardianGod:
                    break;

                // Uses every event of the guardian-recipe type that EventManager returns when this
                // runs, and treats each event's ref id as a recipe key.
                case eGuardianSummonParamType.GuardianRecipe:
                    {
                        List<EventInfo> events = EventManager.GetInstance().GetEventsByType(eEventType.GuardianRecipe);

                        foreach (EventInfo e in events)
                        {
                            RefGuardianRecipe.RefGuardianRecipe_Record recipe = RefGuardianRecipe.GetGuardianRecipe(e.event_ref_id);
                            if (recipe == null)
                            {
                                Debug.LogError("summon selection guardian recipe not found. event id : " + e.event_ref_id);
                                // The return abandons all remaining events for this row. Changes
                                // already made for earlier events stay in the list.
                                return;
                            }

                            RefGuardian.RefGuardian_Record target_guardian = RefGuardian.GetGuardian(recipe.target_guardian_ref_id);
                            if (target_guardian == null)
                            {
                                Debug.LogError("summon selection guardian recipe target guardian not found. guardian id : " + recipe.target_guardian_ref_id);
                                return;
                            }

                            // Unlike the grade case, a guardian that is already present causes an
                            // error to be logged instead of being skipped silently.
                            if (operation == 1)
                            {
                                if (guardians.Contains(target_guardian) == true)
                                {
                                    Debug.LogError("duplicate selection guardian include operation. id : " + param);
                                }
                                else
                                {
                                    guardians.Add(target_guardian);
                                }
                            }
                            else
                            {
                                guardians.Remove(target_guardian);
                            }
                        }
                    }
                    break;

                // Applies the same include and exclude steps as the grade case, but selects
                // guardians by usage type.
                case eGuardianSummonParamType.UsageType:
                    {
                        List<RefGuardian.RefGuardian_Record> list = RefGuardian.GetInstance().GetGuardiansByUsageType(param);
                        if (operation == 1)
                        {
                            if (guardians.Count <= 0)
                            {
                                guardians.AddRange(list);
                            }
                            else
                            {
                                foreach (RefGuardian.RefGuardian_Record g in list)
                                {
                                    if (guardians.Contains(g) == false)
                                    {
                                        guardians.Add(g);
                                    }
                                }
                            }
                        }
                        else
                        {
                            foreach (RefGuardian.RefGuardian_Record g in list)
                            {
                                guardians.Remove(g);
                            }
                        }
                    }
                    break;

                case eGuardianSummonParamType.SelectionNumber:
                    {
                        // Here param is a single guardian ref id.
                        RefGuardian.RefGuardian_Record target_guardian = RefGuardian.GetGuardian(param);
                        if (target_guardian == null)
                        {
                            Debug.LogError("summon selection guardian not found. id : " + param);
                            // An unknown guardian id is logged, and the row makes no change.
                            return;
                        }

                        if (operation == 1)
                        {
                            if (guardians.Contains(target_guardian) == true)
                            {
                                Debug.LogError("duplicate selection guardian include operation. id : " + param);
                            }
                            else
                            {
                                guardians.Add(target_guardian);
                            }
                        }
                        else
                        {
                            // Removing a guardian that is not in the list does nothing.
                            guardians.Remove(target_guardian);
                        }
                    }
                    break;
                // Any unknown param_type is logged, and the list is left as it was.
                default:
                    {
                        Debug.LogError("invalid guardian selection summon param type : " + param_type);
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns null for a group that had no rows. For a known group it returns the stored list
        /// itself, so a caller that changes it alters the cached result.
        /// </summary>
        public List<RefGuardian.RefGuardian_Record> GetSummonableGuardians(int group_id)
        {
            List<RefGuardian.RefGuardian_Record> r = null;
            if (summonable_guardians.TryGetValue(group_id, out r) == false) return null;
            return r;
        }

        /// <summary>
        /// single row record based script
        /// </summary>
        public class RefGuardianSelectionSummon_Record : RefDataRecord
        {
            public TelteLor.sec_int group_id;
            public TelteLor.sec_int operation;
            public TelteLor.sec_int param_type;
            public TelteLor.sec_int param;

            /// <summary>
            /// Reads the four columns by name; group_id, operation and param_type decide how
            /// PostLinkDatas applies this row.
            /// </summary>
            public override void Parse(JsonDic ref_data_row)
            {
                group_id = ref_data_row.GetInt("group_id");
                operation = ref_data_row.GetInt("operation");
                param_type = ref_data_row.GetInt("param_type");
                param = ref_data_row.GetInt("param");
            }
        }
    }
}
