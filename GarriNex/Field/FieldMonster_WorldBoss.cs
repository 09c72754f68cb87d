/*
 * Adds appear, resurrect and rage sequences to a boss on the FieldMonster step machine. Each
 * Start_ method queues a clip, spawns an effect, sets step and step_end_time, and returns the clip
 * length. The matching Process_ method calls Start_Stand once that time passes. Rage also switches
 * state and the MoveToColor shader, which End_Rage undoes; Start_Resurrect calls End_Rage first,
 * so a resurrection starts with the rage state and shader cleared.
 */
using UnityEngine;
using System.Collections;
using GarriNex.SandBox;
using GarriNex.Effect;

namespace GarriNex.Field
{
    public class FieldMonster_WorldBoss : FieldMonster
    {
        public GameObject appear_effect;
        public GameObject resurrect_effect;

        public GameObject appear_effect_short;
        public GameObject rage_effect;
        public GameObject[] mesh_list;

        public override bool HasAppearEffect()
        {
            return true;
        }

        public override float Start_Appear()
        {
            float ani_length = 0f;
            // The flag lives in PlayerPrefs, so it persists between sessions: only the first
            // appearance uses the long clip and effect, and once the flag is 1, later appearances
            // use the short pair.
            int dataValue = PlayerPrefs.GetInt("worldboss_long_appear", 0);
            if (dataValue == 0)
            {
                ani_length = ds_ani.CrossFadeQueued("apear", 0.05f);
                Effect_BasicParam.Spawn(appear_effect, transform, transform);
                PlayerPrefs.SetInt("worldboss_long_appear", 1);
            }
            else
            {
                ani_length = ds_ani.CrossFadeQueued("apear_short", 0.05f);
                Effect_BasicParam.Spawn(appear_effect_short, transform, transform);
            }

            step = Step.Appear;
            step_end_time = Time.time + ani_length;

            return ani_length;
        }

        public override void Process_Appear()
        {
            if (Time.time >= step_end_time)
            {
                Start_Stand();
            }
        }

        public override float Start_Resurrect()
        {
            End_Rage();

            float ani_length = ds_ani.CrossFadeQueued("attack02", 0.05f);
            Effect_BasicParam.Spawn(resurrect_effect, transform, transform);

            step = Step.Resurrect;
            // The step lasts one second longer than the clip, while the returned value is the clip
            // length alone.
            step_end_time = Time.time + ani_length + 1f;

            return ani_length;
        }

        private IEnumerator _ReviveData()
        {
            // WaitForSeconds counts scaled time, so a slowed time scale stretches this delay.
            yield return new WaitForSeconds(0.8f);

            battle_monster.ReviveInChallengeMode();
        }

        // override
        public override void Process_Resurrect()
        {
            if (Time.time >= step_end_time)
            {
                Start_Stand();
            }
        }

        public override float Start_Rage()
        {
            float ani_length = 0f;

            // Falls back to attack02; with neither clip ani_length stays 0, so the step lasts only
            // the extra second.
            if (ds_ani.animation.GetClip("attack05") != null)
            {
                ani_length = ds_ani.CrossFadeQueued("attack05", 0.05f);
            }
            else if (ds_ani.animation.GetClip("attack02") != null)
            {
                ani_length = ds_ani.CrossFadeQueued("attack02", 0.05f);
            }

            if (rage_effect != null) Effect_BasicParam.Spawn(rage_effect, transform, transform);

            step = Step.Rage;
            step_end_time = Time.time + ani_length + 1f;
            state = State.Rage;

            MoveToColor mtc = gameObject.GetComponent<MoveToColor>();
            if (mtc != null)
            {
                mtc.SetExtraShader();
            }

            return ani_length;
        }

        // override
        public override void Process_Rage()
        {
            if (Time.time >= step_end_time)
            {
                Start_Stand();
            }
        }

        public override void End_Rage() // override
        {
            MoveToColor mtc = gameObject.GetComponent<MoveToColor>();
            if (mtc != null)
            {
                mtc.RestoreShader();
            }

            state = State.Normal;
        }

    }
}
