/*
 * Controls one decomposition option button. SetVisible shows or hides the row, taking frames from
 * UI_Decompose.instance, and SetExpand switches between the usable and locked looks.
 * UI_Decompose.Init calls SetVisible(true) before SetExpand, so SetExpand decides whether the
 * expand button stays shown. The expand button opens the purchase popup for another slot.
 */
using UnityEngine;

namespace GarriNex.MainUI
{
    public class UI_DecomposeExpandBtn : MonoBehaviour
    {
        public TelteLor.UI.FrameBoard base_board;
        public TelteLor.UI.ButtonControl btn_obj;
        public TelteLor.UI.ButtonControl btn_expand;
        public TelteLor.UI.TextLabel text_btn;
        public TelteLor.UI.TextLabel ruby_count;
        public TelteLor.UI.MeshSprite ms_clock;
        public TelteLor.UI.TextLabel text_time;

        // Use this for initialization
        void Start()
        {
            // Bound by method name, so renaming OnBtnExpand breaks the binding.
            btn_expand.SetCallback(this.gameObject, "OnBtnExpand");
        }

        // Update is called once per frame
        void Update()
        {
        }

        void OnBtnExpand(TelteLor.UI.ButtonControl b)
        {
            GarriNex.Popup.UI_Popup_Buy.Spawn_ExpandDecomposeBtn();
        }

        /// <summary>
        /// True gives the usable look: expand button hidden, basic shader, main button enabled;
        /// false grays the frame and offers the expand button.
        /// </summary>
        public void SetExpand(bool expand)
        {
            if (expand)
            {
                btn_expand.gameObject.SetActive(false);
                base_board.SetShader(Shader.Find("DSCommon/UI/Basic"));
                this.btn_obj.enabled = true;
            }
            else
            {
                btn_expand.gameObject.SetActive(true);
                base_board.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
                this.btn_obj.enabled = false;
            }
        }

        /// <summary>
        /// Reads tex_frame through UI_Decompose.instance, so that panel must already be registered;
        /// showing also activates the expand button until SetExpand hides it.
        /// </summary>
        public void SetVisible(bool visible)
        {
            if (visible)
            {
                btn_expand.gameObject.SetActive(true);
                base_board.SetTexture(UI_Decompose.instance.tex_frame[1]);
                this.btn_obj.col.enabled = true;

                ms_clock.gameObject.SetActive(true);
                text_time.gameObject.SetActive(true);
            }
            else
            {
                btn_expand.gameObject.SetActive(false);
                base_board.SetTexture(UI_Decompose.instance.tex_frame[0]);
                this.btn_obj.col.enabled = false;

                ms_clock.gameObject.SetActive(false);
                text_time.gameObject.SetActive(false);
            }
            
        }

        public void SetDecomposeTime(string str_time)
        {
            text_time.SetText(str_time);
        }
    }
}
