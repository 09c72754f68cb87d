/*
 * Description panel for one talent slot, faded in and out by its AlphaFader base and attached
 * under the selected row by the talent board. Awake wires its two buttons. Its height goes to the
 * row, which adds it to its own height.
 */
using UnityEngine;

using GarriNex.SandBox;
using GarriNex.Field;
using GarriNex.Effect;
using GarriNex.Popup;

using TelteLor;
using TelteLor.UI;

namespace GarriNex.MainUI
{
    public class UI_Training_Talent_Desc : AlphaFader
    {
        public FrameBoard board;
        public TextLabel talent_name;
        public TextLabel level;
        public TextLabel desc;

        public ButtonControl btn_learn;
        public ButtonControl btn_garrinex;

        public MeshSprite btn_learn_img;
        public MeshSprite btn_garrinex_img;

        public float base_height;
        public float line_height;
        public float board_base_y;

        /// <summary>
        /// Returned by GetHeight; a row's height becomes its item height plus this value.
        /// </summary>
        float total_height;

        public override void Awake()
        {
            base.Awake();

            btn_learn.SetCallback(gameObject, "OnBtnLearn");
            btn_garrinex.SetCallback(gameObject, "OnBtnGarriNex");
        }

        public void Setup(UI_Training_Talent_Item slot)
        {
        }

        public void SetButtonState()
        {
            // Returns without changes when no character model exists.
            if (MainControl.instance.GetCharModel() == null)
                return;

            PlayerCharacter char_data = MainControl.instance.GetCharModel().char_data;

            // Zero or negative passive points grey out both buttons and disable their colliders so
            // they cannot be pressed; any positive count restores them.
            if (char_data.PassiveSkillPoint <= 0)
            {
                btn_learn_img.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
                btn_garrinex_img.SetShader(Shader.Find("DSCommon/UI/Grayscale"));

                btn_learn.col.enabled = false;
                btn_garrinex.col.enabled = false;
            }
            else
            {
                btn_learn_img.SetShader(Shader.Find("DsCommon/UI/Basic"));
                btn_garrinex_img.SetShader(Shader.Find("DsCommon/UI/Basic"));

                btn_learn.col.enabled = true;
                btn_garrinex.col.enabled = true;
            }
        }

        void OnBtnLearn(ButtonControl b)
        {
        }

        void OnBtnGarriNex(ButtonControl b)
        {
        }

        public float GetHeight()
        {
            return total_height;
        }
    }
}
