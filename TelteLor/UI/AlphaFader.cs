/*
 * Fades every RenderBase under this object between transparent and opaque white, and keeps a
 * shared stack of back buttons that decides which button the device back key triggers. FadeIn or
 * FadeOut sets a target colour and calls StartFade, which collects the renderers. Update then
 * steps the current colour each frame until it reaches the target. At that point EndFade runs,
 * then SyncBackButtonApply, then the OnFadeEnd message. While a fader with a synced button is
 * fading, a static lock makes ApplyBackButton swallow the back key. The lock is released once that
 * fade finishes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace TelteLor.UI
{
    public class AlphaFader : MonoBehaviour
    {
        protected RenderBase[] faders;
        protected Material[] fader_mats;
        protected  Color target_color = new Color(1,1,1,0);
        protected  Color cur_color    = new Color(1,1,1,0);
        protected bool fading;
        protected bool is_fade_out;
        public    float fade_duration = 0.1f;
        protected float fade_speed;

        protected GameObject callback_object;

        /// <summary>
        /// Set by FadeIn/FadeOut only when synced_back_button exists, and cleared in
        /// SyncBackButtonApply when the fade completes.
        /// </summary>
        static bool FaderFadingBackButtonLock = false;
        public static bool SceneChangeBackButtonLock = false;

        public ButtonControl synced_back_button = null;

        /// <summary>
        /// Open back buttons, with the most recent on top. The stack is shared by all faders.
        /// </summary>
        protected static Stack<ButtonControl> synced_backbuttons = new Stack<ButtonControl>();

        /// <summary>
        /// Returns true when the back key is consumed: while either lock is set, or when the stack
        /// holds any button. It returns false only for an empty stack.
        /// </summary>
        public static bool ApplyBackButton()
        {
            if (FaderFadingBackButtonLock || SceneChangeBackButtonLock)
            {
                return true;
            }
            if (synced_backbuttons.Count == 0)
            {
                return false;
            }
            ButtonControl btn_ctrl = null;
            // Buttons whose input layer is above the current one are clicked and removed from the
            // top down. The loop stops at the first button at or below the current layer. If the
            // stack empties, btn_ctrl is left as the last removed button.
            while (synced_backbuttons.Count != 0)
            {
                btn_ctrl = synced_backbuttons.Peek();
                if (btn_ctrl.input_layer > InputModule.layer)
                {
                    if (btn_ctrl != null)
                    {
                        btn_ctrl.ForceClick();
                    }
                    AlphaFader.PopLocalBackButtonDepth(btn_ctrl);
                }
                else
                {
                    break;
                }
            }
            // A layer of -1 makes a button respond regardless of the current input layer.
            if (btn_ctrl.input_layer == InputModule.layer || btn_ctrl.input_layer == -1)
            {
                if (btn_ctrl != null)
                {
                    btn_ctrl.ForceClick();
                }
                else
                {
                    synced_backbuttons.Pop();
                    return ApplyBackButton();
                }
                return true;
            }
            else
                return true;
        }
        /// <summary>
        /// Adds a button only once and enables it.
        /// </summary>
        public static void PushLocalBackButtonDepth(ButtonControl btn)
        {
            if (!synced_backbuttons.Contains(btn))
            {
                synced_backbuttons.Push(btn);
                btn.btn_enable = true;
            }
        }
        /// <summary>
        /// Removes btn together with everything pushed after it. A button that isn't on the stack
        /// leaves it unchanged.
        /// </summary>
        public static void PopLocalBackButtonDepth(ButtonControl btn)
        {
            if (synced_backbuttons.Count == 0)
            {
                return;
            }
            if (synced_backbuttons.Contains(btn))
            {
                while (btn != synced_backbuttons.Peek())
                {
                    synced_backbuttons.Pop();
                }
                synced_backbuttons.Pop();
            }
        }

        public virtual void Awake()
        {
        }

        /// <summary>
        /// The step per second is the inverse of the duration: 0.1 gives 10. A zero or negative
        /// duration falls back to 10.
        /// </summary>
        public virtual void Start()
        {
            if (fade_duration > 0)
                fade_speed = 1f / fade_duration;
            else
                fade_speed = 10f;
        }

        public virtual void Update()
        {
            // The fading flag keeps this running for a fade whose target already equals the
            // current colour, so EndFade and OnFadeEnd still fire.
            if (target_color != cur_color || fading)
            {
                // Renderers are collected lazily here when only the colours were changed, without
                // StartFade.
                if (faders == null)
                    this.StartFade();
                // With fade_speed 10 and a 0.02 s frame, the colour moves by 0.2 this frame.
                cur_color = Util.MoveTowards(cur_color, target_color, fade_speed * Time.deltaTime);
                foreach (var ele in faders)
                {
                    ele.SetAlphaFading(cur_color);
                }
                if (target_color == cur_color)
                {
                    this.EndFade();
                    // Runs after EndFade and before the messages, so OnFadeEnd handlers see the
                    // back-button stack and lock already updated.
                    this.SyncBackButtonApply();
                    this.SendMessage("OnFadeEnd", is_fade_out, SendMessageOptions.DontRequireReceiver);
                    if (callback_object != null)
                    {
                        callback_object.SendMessage("OnFadeEnd", is_fade_out, SendMessageOptions.DontRequireReceiver);
                    }
                }
            }
        }

        public virtual void FadeIn()
        {
            if (synced_back_button != null)
            {
                FaderFadingBackButtonLock = true;
            }
            target_color = Color.white;
            is_fade_out = false;
            this.StartFade();
        }

        public virtual void FadeOut()
        {
            if (synced_back_button != null)
            {
                FaderFadingBackButtonLock = true;
            }
            target_color = new Color(1, 1, 1, 0);
            is_fade_out = true;
            this.StartFade();
        }

        public virtual void StartFade()
        {
            fading = true;
            // The true argument includes inactive children.
            faders = GetComponentsInChildren<RenderBase>(true);
            foreach (var ele in faders)
            {
                ele.StartAlphaFading(cur_color);
            }
        }

        public void SyncBackButtonApply()
        {
            if (synced_back_button != null)
            {
                if (is_fade_out)
                {
                    PopLocalBackButtonDepth(synced_back_button);
                }
                else
                {
                    PushLocalBackButtonDepth(synced_back_button);
                }
                FaderFadingBackButtonLock = false;
            }
        }

        public virtual void EndFade()
        {
            fading = false;
            if (faders != null)
            {
                foreach (var ele in faders)
                {
                    ele.EndAlphaFading();
                }
            }
            faders = null;
        }

        /// <summary>
        /// Only the current colour changes, so with the default transparent target this makes the
        /// object transparent on the next Update without starting a fade.
        /// </summary>
        public virtual void SetFadeOut()
        {
            cur_color = new Color(1, 1, 1, 0);
        }

        /// <summary>
        /// Setting both colours equal snaps to opaque without triggering Update's fade.
        /// </summary>
        public virtual void SetFadeIn()
        {
            target_color = cur_color = Color.white;
        }

        /// <summary>
        /// Re-collects the renderers during a running fade, for children added after StartFade, and
        /// restarts them at the current colour.
        /// </summary>
        public virtual void ResetupFading()
        {
            if (fading)
            {
                faders = GetComponentsInChildren<RenderBase>(true);
                foreach (var ele in faders)
                {
                    ele.StartAlphaFading(cur_color);
                }
            }
        }

        public bool IsFadingIn()
        {
            return fading && !is_fade_out;
        }

        public bool IsFadingOut()
        {
            return fading && is_fade_out;
        }

        public void SetCallback(GameObject co)
        {
            this.callback_object = co;
        }
    }
}
