/*
 * Stages a monster's entrance and death on top of the FieldMonster step machine. Start_Appear
 * queues the appear clip, spawns its effect, shifts the field camera and hides the mesh. Each
 * Process_Appear call re-shows the mesh once its delay has passed and switches to standing when
 * the clip time is up. Start_Dying runs the base logic before resetting the camera.
 */
using UnityEngine;
using GarriNex.Effect;

namespace GarriNex.Field
{
    public class FieldMonster_Dragon : FieldMonster
    {
        public GameObject appear_effect;
        public GameObject die_effect;
        public GameObject mesh_object;

        /// <summary>
        /// Time.time after which Process_Appear turns mesh_object back on.
        /// </summary>
        private float mesh_appear_time;

        public override bool HasAppearEffect()
        {
            return true;
        }

        public override float Start_Appear()
        {
            float ani_length = ds_ani.CrossFadeQueued("appear", 0.05f);
            Effect_BasicParam.Spawn(appear_effect, transform, transform);

            step = Step.Appear;
            step_end_time = Time.time + ani_length;

            FieldCamera.instance.SetBaseOffset(new Vector3(8.51f, 0f, 0f), new Vector3(1.89f, -0.82f, -4.6f));

            // appear effect delay
            mesh_appear_time = Time.time + 0.055f;
            mesh_object.SetActive(false);

            return ani_length;
        }

        public override void Process_Appear()
        {
            if (Time.time >= mesh_appear_time && mesh_object.activeSelf == false)
            {
                mesh_object.SetActive(true);
            }

            if (Time.time >= step_end_time)
            {
                Start_Stand();
            }
        }

        public override void Start_Dying()
        {
            base.Start_Dying();

            FieldCamera.instance.SetBaseOffset(Vector3.zero, Vector3.zero);

            // The die effect spawns only if the base call left the step at Dying.
            if (step == Step.Dying)
            {
                Effect_BasicParam.Spawn(die_effect, transform, transform);
            }
        }
    }
}
