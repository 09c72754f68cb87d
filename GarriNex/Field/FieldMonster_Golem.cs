/*
 * Gives a monster its own attack and death visuals. The mesh is hidden during a skill03 stand
 * attack and shown again once the attack step time passes. Dying replaces the base logic with a
 * scaled die effect, and the effect's length sets how long the body stays before sinking.
 * Process_Dead then lowers the body and, two seconds later, deactivates it and destroys the
 * effect.
 */
using UnityEngine;
using GarriNex.Effect;

namespace GarriNex.Field
{
    public class FieldMonster_Golem : FieldMonster
    {
        public GameObject mesh_object;
        public GameObject die_effect;

        private Effect_BasicParam die_effect_instance;

        public override void Start_StandAttack()
        {
            base.Start_StandAttack();

            if (ae_data.ani_name == "skill03")
            {
                mesh_object.SetActive(false);
            }
        }

        public override void Process_StandAttack()
        {
            base.Process_StandAttack();

            // This runs on every call after the attack step time, so the mesh is re-enabled
            // whichever clip was played.
            if (Time.time >= attack_step_end_time)
            {
                mesh_object.SetActive(true);
            }
        }

        public override void Start_Dying()
        {
            if (step == Step.Dying) return;

            step = Step.Dying;

            die_effect_instance = Effect_BasicParam.SpawnScale(die_effect, transform, transform);
            // Example: an effect of 1.5 s spawned at t=10 sets the end to 11.5, so Process_Dead
            // sinks the body from then and hides it after 13.5.
            step_end_time = Time.time + die_effect_instance.animation_length;

            mesh_object.SetActive(false);

            Squad squad = FieldControl.instance.GetSquad();
            if (squad.is_last == true)
            {
                if (squad.GetAliveMonsterCount() == 0)
                {
                    FieldControl.instance.PlayBattleWinBGM();
                    FieldControl.instance.PlaySlowTime();
                }
            }

            if (battle_monster.ShowSkillDescMob == true)
            {
                FieldControl.instance.Check_n_Start_MonsterSpeech(1);
            }
       }

        public override void Process_Dead()
        {
            if (Time.time >= step_end_time)
            {
                tr.Translate(0f, -Time.deltaTime, 0f);
                if (Time.time - step_end_time > 2f)
                {
                    gameObject.SetActive(false);
                    if (die_effect_instance != null)
                    {
                        GameObject.Destroy(die_effect_instance.gameObject);
                        die_effect_instance = null;
                    }
                }
            }
        }
    }
}
