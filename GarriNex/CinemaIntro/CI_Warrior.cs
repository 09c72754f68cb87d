/*
 * Replaces the warrior's hit reaction with a one-time fall. The first hit enters Custom2, queues
 * fall01 and notifies CI_Control; later hits are ignored. Process_Custom2 calls OnWarriorFallEnd
 * on every frame once the fall time is reached.
 */
using GarriNex.Field;

using UnityEngine;

namespace GarriNex.CinemaIntro
{

public class CI_Warrior : FieldPC_Warrior
{
    public override void Start_Hit()
    {
        if (step == Step.Custom2)
            return;

        step = Step.Custom2;
        step_end_time = Time.time + ds_ani.CrossFadeQueued("fall01", 0.05f);

        CI_Control.ci_instance.OnWarriorFallStart();
    }

    public override void Process_Custom2()
    {
        if (Time.time >= step_end_time)
        {
            CI_Control.ci_instance.OnWarriorFallEnd();
        }
    }

}


} // namespace GarriNex.CinemaIntro
