/*
 * Defines four stage reference tables, each a RefDataTable subclass that owns a table_data
 * dictionary filled during parsing. For every table, StartParse empties the dictionary, then
 * MakeNewRecord is called once per key and returns an empty record registered under that key for
 * the caller to fill. The entrance-constraint table also builds a per-map index in PostLinkDatas,
 * after all records exist. GetInstance fetches each table from RefData by its name and casts it.
 * Each Get builds a key from its arguments and returns null when nothing matches.
 */
using System.Collections.Generic;
using TelteLor.MiniJSON;
using UnityEngine;
using TelteLor;

namespace GarriNex.SandBox
{
//RefStageEntranceConstraints-----------------------------------------------------------
    public class RefStageEntranceConstraints : RefDataTable
    {
        /// <summary>
        /// Integer codes 0 to 6 for the kinds of entry rule, kept as plain ints so they can be
        /// compared directly with a record's constraints field.
        /// </summary>
        public static class Const { public const int pc_level = 0, guardian_type = 1, guardian_class = 2, each_guardian_cost_above = 3, each_guardian_cost_below = 4, guardian_total_cost_above = 5, guardian_total_cost_below = 6; }

        public class RefStageEntranceConstraints_Record : RefDataRecord
        {
            public	int map_ref_id;
            public	int constraints;
            public	int param;
        }

        /// <summary>
        /// Keyed by the record key from the data. Several records can share one map_ref_id, so
        /// table_data_by_map groups them for lookup by map.
        /// </summary>
        public Dictionary<string, RefStageEntranceConstraints_Record> table_data = new Dictionary<string, RefStageEntranceConstraints_Record>();
        public Dictionary<int, List<RefStageEntranceConstraints_Record>> table_data_by_map = new Dictionary<int, List<RefStageEntranceConstraints_Record>>();
        /// <summary>
        /// This table has no cached instance. Every GetInstance call goes through the RefData
        /// lookup.
        /// </summary>
        public RefStageEntranceConstraints() : base()
        {
        }

        public static RefStageEntranceConstraints GetInstance()
        {
            // If the lookup yields null, the cast passes null through. A table of another type
            // registered under this name throws InvalidCastException.
            return (RefStageEntranceConstraints)RefData.GetInstance().GetRefTableData("ref_stage_entrance_constraints");
        }

        public override void StartParse()
        {
            // Both dictionaries are emptied so a reparse does not mix old and new rows. The
            // per-map index stays empty until PostLinkDatas runs.
            table_data.Clear();
            table_data_by_map.Clear();
        }

        public override RefDataRecord MakeNewRecord(string key)
        {
            RefStageEntranceConstraints_Record record = new RefStageEntranceConstraints_Record();
            // Dictionary.Add throws ArgumentException on a repeated key, so the data must not list
            // the same key twice in one parse.
            table_data.Add(key, record);

            return record;
        }

        /// <summary>
        /// Runs after the records are filled in, and rebuilds the per-map lists from table_data.
        /// Reading table_data_by_map before this step gives nothing.
        /// </summary>
        public override void PostLinkDatas()
        {
            // Clearing first keeps a second link pass from adding the same records twice.
            table_data_by_map.Clear();

            foreach (RefStageEntranceConstraints_Record record in table_data.Values)
            {
                List<RefStageEntranceConstraints_Record> records = null;
                // The first record for a map creates its list. For example, records with
                // map_ref_id 5, 5 and 7 give a list of two under 5 and a list of one under 7.
                // Order within a list follows table_data enumeration, which Dictionary does not
                // guarantee.
                if (!table_data_by_map.TryGetValue(record.map_ref_id, out records))
                {
                    records = new List<RefStageEntranceConstraints_Record>();
                    table_data_by_map.Add(record.map_ref_id, records);
                }

                records.Add(record);
            }
        }

        /// <summary>
        /// Returns the live list, so callers must not change it. Returns null, not an empty list,
        /// for a map with no rows.
        /// </summary>
        public List<RefStageEntranceConstraints_Record> Get(int map_ref_id)
        {
            List<RefStageEntranceConstraints_Record> records = null;
            table_data_by_map.TryGetValue(map_ref_id, out records);

            return records;
        }
    }

//RefStageEntranceRechargeCost-------------------------------------
    public class RefStageEntranceRechargeCost : RefDataTable
    {
        public class RefStageEntranceRechargeCost_Record : RefDataRecord
        {
            public int map_type;
            public int recharge_count;
            public int cost_type;
            public int cost;
        }

        /// <summary>
        /// Get builds keys as "map_type:recharge_count", so only rows stored under keys of that
        /// exact form can be found through it.
        /// </summary>
        public Dictionary<string, RefStageEntranceRechargeCost_Record> table_data = new Dictionary<string, RefStageEntranceRechargeCost_Record>();
        public RefStageEntranceRechargeCost() : base()
        {
        }

        public static RefStageEntranceRechargeCost GetInstance()
        {
            return (RefStageEntranceRechargeCost)RefData.GetInstance().GetRefTableData("ref_stage_entrance_recharge_cost");
        }

        public override void StartParse()
        {
            // Without this clear, a second parse would throw on Add for every key already present.
            table_data.Clear();
        }

        public override RefDataRecord MakeNewRecord(string key)
        {
            RefStageEntranceRechargeCost_Record record = new RefStageEntranceRechargeCost_Record();
            table_data.Add(key, record);

            return record;
        }

        /// <summary>
        /// (1, 3) gives "1:3". Returns null past the last count in the table.
        /// </summary>
        public RefStageEntranceRechargeCost_Record Get(int map_type, int recharge_count)
        {
            // Uses the default int-to-string conversion, so a negative count gives a key such as
            // "1:-1" and leading zeros in the data's keys would never match.
            string key = map_type + ":" + recharge_count;

            RefStageEntranceRechargeCost_Record record = null;
            table_data.TryGetValue(key, out record);

            return record;
        }

    }

//RefStageTrophy-------------------------------------
    public class RefStageTrophy : RefDataTable
    {
        public enum Level { None }

        public class RefStageTrophy_Record : RefDataRecord
        {
            public int trophy;
            public int condition_turn;
            public int gold_bonus_rate;
            public int exp_bonus_rate;
        }

        /// <summary>
        /// Keyed by the integer value of the record key, so a key like "03" and one like "3"
        /// collide on Add.
        /// </summary>
        public Dictionary<int, RefStageTrophy_Record> table_data = new Dictionary<int, RefStageTrophy_Record>();
        public RefStageTrophy() : base()
        {
        }

        public static RefStageTrophy GetInstance()
        {
            return (RefStageTrophy)RefData.GetInstance().GetRefTableData("ref_stage_trophy");
        }

        public override void StartParse()
        {
            table_data.Clear();
        }

        /// <summary>
        /// The key must be a plain integer string. int.Parse throws on anything else, and a
        /// repeated key throws on Add.
        /// </summary>
        public override RefDataRecord MakeNewRecord(string key)
        {
            RefStageTrophy_Record record = new RefStageTrophy_Record();
            table_data.Add(int.Parse(key), record);

            return record;
        }

        /// <summary>
        /// Returns null for a trophy value that has no row.
        /// </summary>
        public RefStageTrophy_Record Get(int trophy)
        {
            RefStageTrophy_Record record = null;
            table_data.TryGetValue(trophy, out record);

            return record;
        }

    }

//RefStageTrophyAchievement-------------------------------------
    public class RefStageTrophyAchievement : RefDataTable
    {
        public class RefStageTrophyAchievement_Record : RefDataRecord
        {
            public int season;
            public int floor;
            public int guardian_ref_id;
            public int achievement_id;
        }

        /// <summary>
        /// Get builds keys as "season:floor", so only rows stored under keys of that form can be
        /// reached through it.
        /// </summary>
        public Dictionary<string, RefStageTrophyAchievement_Record> table_data = new Dictionary<string, RefStageTrophyAchievement_Record>();
        public RefStageTrophyAchievement() : base()
        {
        }

        public static RefStageTrophyAchievement GetInstance()
        {
            return (RefStageTrophyAchievement)RefData.GetInstance().GetRefTableData("ref_stage_trophy_achievement");
        }

        public override void StartParse()
        {
            table_data.Clear();
        }

        public override RefDataRecord MakeNewRecord(string key)
        {
            RefStageTrophyAchievement_Record record = new RefStageTrophyAchievement_Record();
            // A repeated key throws ArgumentException on Add, as in the other tables.
            table_data.Add(key, record);

            return record;
        }

        /// <summary>
        /// (2, 10) gives "2:10". Returns null when there is no row.
        /// </summary>
        public RefStageTrophyAchievement_Record Get(int season, int floor)
        {
            string key = season + ":" + floor;
            RefStageTrophyAchievement_Record record = null;
            table_data.TryGetValue(key, out record);

            return record;
        }

    }
}
