/*
 * Makes the wizard run in from 10 units along x. Start_Appear keeps the current position as the
 * target, shifts the body +10 on x and enters Custom3. Each Custom3 frame plays run01 and moves
 * toward the target at 8 units per second, about 1.25 seconds in all. On arrival it stands and
 * notifies CI_Control.
 */
using GarriNex.Field;

using UnityEngine;

namespace GarriNex.CinemaIntro
{

public class CI_Wizard : FieldPC_Wizard
{
    public void Start_Appear()
    {
        step = Step.Custom3;

        target_pos = cur_pos;
        cur_pos.x += 10.0f;
        tr.localPosition = cur_pos;
    }

    public override void Process_Custom3()
    {
        ani.CrossFade("run01", 0.5f);

        if (target_pos != cur_pos)
        {
            cur_pos = Vector3.MoveTowards(cur_pos, target_pos, 8.0f * Time.deltaTime);
            tr.localPosition = cur_pos;

            if (target_pos == cur_pos)
            {
                Start_Stand();
                CI_Control.ci_instance.OnWizardAppearEnd();
            }
        }
    }


    
    
}


} // namespace GarriNex.CinemaIntro
