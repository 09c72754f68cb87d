/*
 * Defines per-action attacker and victim reports and a BattleReporter that keeps them. Each Add
 * method stores the report and raises running counters at the moment it is added. The rate
 * properties are worked out from those counters on each read, as percentages. Clear resets the
 * lists and all counters together, so the counts match the stored reports.
 */
namespace GarriNex.SandBox
{
    using System.Collections.Generic;
    using UnityEngine;

    public class BattleReport
    {
        public int attacker_type;
        public int victim_type;
        public int attacker_series;
        public int victim_series;
        public long damage;
        public long hp_gain;
        public long shield_gain;
    }

    public class AttackerReport : BattleReport
    {
        public bool try_attack;            // 공격시도여부
        public bool attack;                // 공격여부
        public bool try_critical_attack;   // 강타시도여부
        public bool critical_attack;       // 강타여부
    }

    public class VictimReport : BattleReport
    {
        public bool try_get_blow;   // 피해시도여부
        public bool get_blow;       // 피해여부
        public bool try_dodge;      // 회피시도여부
        public bool dodge;          // 회피여부
    }

    public class BattleReporter
    {
        List<AttackerReport> attacker_reports = new List<AttackerReport>();
        List<VictimReport> victim_reports = new List<VictimReport>();
        int try_attack_count;
        int attack_count;
        int try_critical_attack_count;
        int critical_attack_count;
        int try_get_blow_count;
        int get_blow_count;
        int try_dodge_count;
        int dodge_count;
        public int TryAttackCount { get { return try_attack_count; } }
        public int AttackCount { get { return attack_count; } }
        public int TryCriticalAttackCount { get { return try_critical_attack_count; } }
        public int CriticalAttackCount { get { return critical_attack_count; } }
        public int TryGetBlowCount { get { return try_get_blow_count; } }
        public int GetBlowCount { get { return get_blow_count; } }
        public int TryDodgeCount { get { return try_dodge_count; } }
        public int DodgeCount { get { return dodge_count; } }
        /// <summary>
        /// Percentage of attack attempts that landed. For example, 3 attacks out of 4 tries gives
        /// 75. With no tries, the float division gives NaN, or Infinity if attacks were counted.
        /// </summary>
        public float AttackRate { get { return ((float)AttackCount / (float)TryAttackCount) * 100f; } }
        /// <summary>
        /// Uses the attack tries as the divisor, not the critical tries. For example, 1 critical
        /// out of 4 attack tries gives 25.
        /// </summary>
        public float CriticalAttackRate { get { return ((float)CriticalAttackCount / (float)TryAttackCount) * 100f; } }
        /// <summary>
        /// Uses the get-blow tries as the divisor, not the dodge tries. For example, 2 dodges out
        /// of 8 get-blow tries gives 25.
        /// </summary>
        public float DodgeRate { get { return ((float)DodgeCount / (float)TryGetBlowCount) * 100f; } }
        public float AttackRateBySeries(int series)
        {
            return 0f;
        }
        public float CriticalAttackRateBySeries(int series)
        {
            return 0f;
        }
        public float DodgeRateBySeries(int series)
        {
            return 0f;
        }

        /// <summary>
        /// Each flag is counted on its own, so a report with attack set but try_attack clear still
        /// raises AttackCount. The counts are read only once, so changing a report's flags after
        /// adding it does not change them.
        /// </summary>
        public void AddAttackerReport(AttackerReport report)
        {
            attacker_reports.Add(report);
            if (report.try_attack) try_attack_count++;
            if (report.attack) attack_count++;
            if (report.try_critical_attack) try_critical_attack_count++;
            if (report.critical_attack) critical_attack_count++;
        }

        public void AddVictimReport(VictimReport report)
        {
            victim_reports.Add(report);
            if (report.try_get_blow) try_get_blow_count++;
            if (report.get_blow) get_blow_count++;
            if (report.try_dodge) try_dodge_count++;
            if (report.dodge) dodge_count++;
        }

        /// <summary>
        /// The counters must be reset along with the lists, or the rates would still include
        /// reports that are gone.
        /// </summary>
        public void Clear()
        {
            attacker_reports.Clear();
            victim_reports.Clear();
            try_attack_count = 0;
            attack_count = 0;
            try_critical_attack_count = 0;
            critical_attack_count = 0;
            try_get_blow_count = 0;
            get_blow_count = 0;
            try_dodge_count = 0;
            dodge_count = 0;
        }
    }
}
