/*
 * Runs one monster AI record: a condition record tests the owner's hp ratio against a percentage,
 * and an action record walks a list of 1-based skill positions, returning the next ready skill on
 * each call until the list is used up.
 */
using UnityEngine;
using GarriNex;
using TelteLor;
using TelteLor.MiniJSON;

namespace GarriNex.SandBox
{
    public class MonsterAI
    {
        public BattleMonsterInfo owner;
        public RefMonsterAi.RefMonsterAi_Record ref_data;
        public sec_int cur_action_index;

        public MonsterAI(BattleMonsterInfo o, RefMonsterAi.RefMonsterAi_Record r)
        {
            owner = o;
            ref_data = r;
        }

        public float GetConditionRatio()
        {
            return ref_data.param1 / 100f;
        }

        public bool CheckCondition()
        {
            bool ret = false;
            // Only the HP target is handled and any other returns false; param1 50 holds while the
            // hp ratio is at least 0.5.
            switch(ref_data.target_param)
            {
                case "HP":
                    ret = owner.GetHpRatio() >= GetConditionRatio();
                    break;
            }

            return ret;
        }

        public void InitAction()
        {
            cur_action_index = 0;
        }

        public MonsterSkill GetNextSkill()
        {
            MonsterSkill ms = null;

            // Passive and not-ready entries are skipped; the increment before break makes the next
            // call start after the returned entry. If none is ready, the last skill examined is
            // returned and the index reaches the end.
            for ( ; (int)cur_action_index < ref_data._params.Length; ++cur_action_index)
            {
                ms = owner.GetMonsterSkillAt(ref_data._params[(int)cur_action_index] - 1);
                if (ms.IsPassive())
                    continue;
                if (ms.skill_active.IsCoolTimeOver())
                {
                    cur_action_index++;
                    break;
                }
            }

            return ms;
        }

        public bool IsActionCompleted()
        {
            return (int)cur_action_index >= ref_data._params.Length;
        }
    }
}
