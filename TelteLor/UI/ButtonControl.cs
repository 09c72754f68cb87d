/*
 * Turns a collider into a touch button that is polled each frame: a single-touch press on the
 * collider, and inside the clipping region when check_clipper is set, marks it down, shrinks the
 * scale pivot and fires the down callback. Releasing the touch fires the up callback. The click
 * callback set by SetCallback is sent by SendMessage with this control as its argument, either at
 * press time (down_click) or at release over the collider. When the input layer does not match or
 * the button is disabled, a held press is released without a click.
 */
using UnityEngine;

namespace TelteLor.UI
{
    public class ButtonControl : BaseControl
    {
        public bool btn_enable = true;
        public Collider col;
        public Transform scale_pivot;

        public bool check_clipper = true;


        /// <summary>
        /// A mismatch with InputModule.layer also ends any held press by calling OnUp.
        /// </summary>
        public int input_layer; //Only receives input in this layer. (disabled if -1)
        public bool down_click;//클릭되는 순간 콜백을 호출한다.(default : up click)

        public AudioClip button_sound;

        #region private

        bool down;


        /// <summary>
        /// Shared scratch buffers for every button; only down_touch is per button, because it must
        /// last until release.
        /// </summary>
        static RaycastHit hit = new RaycastHit();
        static TouchData touch = new TouchData();

        TouchData down_touch = new TouchData();
        /// <summary>
        /// If the button is still at this position on release, the click counts whatever distance
        /// the finger travelled.
        /// </summary>
        Vector3 down_tr_pos;

        GameObject callback_object;
        string callback_method;

        GameObject down_callback_object;
        string down_callback_method;

        GameObject up_callback_object;
        string up_callback_method;

        /// <summary>
        /// Captured in Awake; OnDown scales the pivot from it and OnUp restores it.
        /// </summary>
        Vector3 pivot_scale_or;
        #endregion

        public virtual void Start()
        {

        }


        public virtual void Awake()
        {
            down = false;

            if (scale_pivot != null)
            {
                pivot_scale_or = scale_pivot.localScale;
            }
        }

        public virtual void Show(bool show)
        {
            gameObject.SetActive(show);
        }

        public void SetCallback(GameObject co, string cm)
        {
            callback_object = co;
            callback_method = cm;
        }

        public void SetDownCallback(GameObject co, string cm)
        {
            down_callback_object = co;
            down_callback_method = cm;
        }

        public void SetUpCallback(GameObject co, string cm)
        {
            up_callback_object = co;
            up_callback_method = cm;
        }


        public virtual void Update()
        {

            if (input_layer != -1 && InputModule.layer != input_layer)
            {
                if (down)
                {
                    down = false;
                    OnUp();
                }
                return;
            }


            if (!btn_enable)
            {
                if (down)
                {
                    down = false;
                    OnUp();
                }
                return;
            }

            if (InputModule.SingleTouchDown(ref touch))
            {
                if (InputModule.HitCollider(col, touch.pos, ref hit))
                {
                    if (!check_clipper || (check_clipper && Clipper.IsTouchInside(this.transform, touch)))
                    {
                        down = true;
                        down_touch.Set(touch);
                        down_tr_pos = this.transform.position;
                        OnDown();
                        if (down_click)
                        {
                            if (callback_object != null)
                            {
                                // In down_click mode the click fires on press, with no sound and
                                // no OnClicked.
                                callback_object.SendMessage(callback_method, this);
                            }
                        }
                    }
                }
            }

            // Release is checked in the same frame as press, so a press and release within one
            // frame can still count as a click.
            if (InputModule.SingleTouchUp(ref touch))
            {
                if (!down_click)
                {
                    if (down)
                    {
                        if (InputModule.HitCollider(col, touch.pos, ref hit))
                        {
                            if (!check_clipper || (check_clipper && Clipper.IsTouchInside(this.transform, touch)))
                            {

                                Vector2 diff = touch.pos - down_touch.pos;

                                // A click needs the button to be unmoved, or the finger drift to
                                // be under a sixth of screen height; for example, on a
                                // 1080-pixel-high screen a button that scrolled away still clicks
                                // if the finger moved under 180 pixels.
                                if ((this.transform.position == down_tr_pos) || diff.magnitude < Screen.height / 6f)
                                {
                                    if (button_sound != null)
                                    {
                                        Audio.SoundEffectModule.Play(button_sound, 0f);
                                    }
                                    else
                                    {
                                        Audio.SoundEffectModule.PlayDefaultButtonTouch();
                                    }

                                    if (callback_object != null)
                                    {
                                        callback_object.SendMessage(callback_method, this);
                                    }

                                    OnClicked();
                                }
                            }
                        }
                    }
                }


                // Runs on any release while down, even off the collider, so the pivot scale is
                // always restored.
                if (down)
                {
                    down = false;
                    OnUp();
                }
            }
        }

        public virtual void OnDown()
        {
            if (scale_pivot != null)
            {
                // A 5% shrink serves as press feedback.
                scale_pivot.localScale = pivot_scale_or * 0.95f;
            }

            if (down_callback_object != null)
            {
                down_callback_object.SendMessage(down_callback_method, this);
            }
        }

        public virtual void OnUp()
        {
            if (scale_pivot != null)
            {
                scale_pivot.localScale = pivot_scale_or;
            }

            if (up_callback_object != null)
            {
                up_callback_object.SendMessage(up_callback_method, this);
            }
        }

        public virtual void OnClicked()
        {

        }

        /////////////OVERRIDE///////////////////
        public virtual void ForceClick()
        {
            // Bypasses the input layer, sound and OnClicked; it only needs the button enabled and
            // a callback set.
            if (callback_object != null && !string.IsNullOrEmpty(callback_method) && btn_enable)
            {
                callback_object.SendMessage(callback_method, this);
            }
        }

        public override void SetInputLayer(int layer)
        {
            input_layer = layer;
        }

        public override void EnableControl(bool b)
        {
            // Disabling the button during a press releases it through OnUp on the next Update.
            btn_enable = b;
        }




    }

}
