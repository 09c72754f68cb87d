/*
 * Simple fading tooltip that shows a skill's name with its level and its description blocks; Setup
 * activates it and fades in, Hide fades out, and OnFadeEnd deactivates it after a fade out.
 */
using UnityEngine;
using TelteLor.UI;

namespace GarriNex.MainUI
{
    public class UI_SelectSkill_TestTip : AlphaFader
    {
        public FrameBoard board;
        public TextLabel txt_name;
        public TextLabel txt_desc;

        public Texture[] tex_board;

        public void InitSingleton()
        {
            gameObject.SetActive(false);
        }

        public void Setup(GarriNex.SandBox.SkillActive skill_active)
        {
			txt_name.SetText(skill_active.GetName());

			// An empty name is shown as it is, without the level suffix.
			if (skill_active.GetName().Length > 0)
				txt_name.SetText(string.Format("{0} Lv.{1}", skill_active.GetName(), skill_active.GetLevel()));

			txt_desc.SetTextBlocks(skill_active.GetSkillSelectDesc());

            gameObject.SetActive(true);

            FadeIn();
        }

        public void Hide()
        {
            FadeOut();
        }

        void OnFadeEnd(bool is_fade_out)
        {
            if (is_fade_out == true)
            {
                gameObject.SetActive(false);
            }
        }
    }
}
