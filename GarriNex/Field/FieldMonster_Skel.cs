/*
 * Replaces the base dying logic for a monster whose visuals are its child objects. Start_Dying
 * spawns a scaled die effect and hides every direct child. For the last squad with no monsters
 * left alive, it also starts the win music and slow time. Process_Dead waits out the effect, sinks
 * the body at one unit per second and deactivates it two seconds later.
 */
using UnityEngine;
using GarriNex.Effect;

namespace GarriNex.Field
{
    public class FieldMonster_Skel : FieldMonster
    {
        public GameObject die_effect;

        private Effect_BasicParam die_effect_instance;

        public override void Start_Dying()
        {
            // Repeated calls while already dying return at once, so the effect spawns only once.
            if (step == Step.Dying) return;

            step = Step.Dying;

            die_effect_instance = Effect_BasicParam.SpawnScale(die_effect, transform, transform);
            step_end_time = Time.time + die_effect_instance.animation_length;

            foreach (Transform child in transform)
            {
                child.gameObject.SetActive(false);
            }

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
                // Moving Time.deltaTime units per frame gives a fall of one unit per second, about
                // two units before the object is hidden.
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
