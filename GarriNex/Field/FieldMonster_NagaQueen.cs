/*
 * Plays a monster's appear clip with its effect and holds the Appear step until the clip's length
 * has elapsed, then switches to standing; HasAppearEffect still reports false for this monster.
 */
using UnityEngine;
using GarriNex.Effect;

namespace GarriNex.Field
{
    public class FieldMonster_NagaQueen : FieldMonster
    {
        public GameObject appear_effect;

        private float mesh_appear_time;

        public override bool HasAppearEffect()
        {
            return false;
        }

        public override float Start_Appear()
        {
            float ani_length = ds_ani.CrossFadeQueued("appear", 0.05f);
            Effect_BasicParam.Spawn(appear_effect, transform, transform);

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
    }
}
