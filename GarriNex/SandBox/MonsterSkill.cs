/*
 * Pairs a reference skill id and its draw weight with a SkillActive built for the owning monster,
 * whose cooldown is reset at creation.
 */
using UnityEngine;
using GarriNex;
using TelteLor;

namespace GarriNex.SandBox
{
    public class MonsterSkill
    {
        public int slot_id;
        public int skill_id;
        public int weight;

        public SkillActive skill_active;

        public MonsterSkill(BattleObject owner, int _slot_id, int _skill_id, int w)
        {
            slot_id = _slot_id;
            skill_id = _skill_id;
            weight = w;

            // Only positive ids build a SkillActive; otherwise it stays null, which
            // GetIconTexturePath handles by returning null.
            if (_skill_id > 0)
            {
                skill_active = new SkillActive(owner);
                skill_active.MakeMobSkill(_skill_id);
                skill_active.ResetCoolTime(true);
            }
        }

        public string GetIconTexturePath()
        {
            if (skill_active == null)
            {
                return null;
            }

            return skill_active.GetIconTexturePath();
        }

        public bool IsPassive()
        {
            return skill_active.IsPassive();
        }

        public SkillActive GetSkillActive()
        {
            return skill_active;
        }
    }
}
