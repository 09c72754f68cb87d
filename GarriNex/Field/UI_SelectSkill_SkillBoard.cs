/*
 * Overrides the base fader to blend its renderers' color between white and a gray at 0.8 alpha,
 * instead of fading toward transparent. Update steps cur_color toward target_color, passes it to
 * every fader, and when the target is reached it calls EndFade after a fade out and sends
 * OnFadeEnd to itself and to any callback object.
 */
using UnityEngine;
using TelteLor.UI;
using TelteLor;

namespace GarriNex.Field
{
    public class UI_SelectSkill_SkillBoard : AlphaFader
    {
        public override void Start()
        {
            base.Start();

            target_color = cur_color = Color.white;
        }

        public override void Update()
        {
            if (target_color != cur_color)
            {
                // The step size fade_speed times deltaTime makes the speed independent of frame
                // rate.
                cur_color = Util.MoveTowards(cur_color, target_color, fade_speed * Time.deltaTime);

                foreach (RenderBase rb in faders)
                {
                    rb.SetAlphaFading(cur_color);
                }

                if (target_color == cur_color)
                {
                    if (is_fade_out == true)
                    {
                        EndFade();
                    }

                    SendMessage("OnFadeEnd", is_fade_out, SendMessageOptions.DontRequireReceiver);
                    if (callback_object != null)
                    {
                        callback_object.SendMessage("OnFadeEnd", is_fade_out, SendMessageOptions.DontRequireReceiver);
                    }
                }
            }
        }

        public override void FadeIn()
        {


            target_color = new Color(0.5f, 0.5f, 0.5f, 0.8f);
            is_fade_out = false;
            StartFade();

        }

        public override void FadeOut()
        {
            // Fading out does nothing unless the base fading flag is true.
            if (fading == false)
            {
                return;
            }

            target_color = Color.white;
            is_fade_out = true;
            StartFade();
        }
    }
}
