/*
 * Shows a boss skill's name and description as a fading tip: Show fills both labels, activates the
 * object and fades it in, and Hide deactivates it without fading.
 */
using UnityEngine;
using TelteLor.UI;
using GarriNex.SandBox;

namespace GarriNex
{
	namespace Field
	{
		public class UI_BossSkillTip : AlphaFader
		{
			public TextLabel tip_name, tip_desc;
			
			public void Show(SkillActive skill)
			{
				this.tip_name.SetText(skill.GetName());
				this.tip_desc.SetTextBlocks(skill.GetSkillSelectDesc());
				
				this.gameObject.SetActive(true);
				this.SetFadeOut();
				this.FadeIn();
			}
			public void Hide()
			{
				this.gameObject.SetActive(false);
			}
		}
	}
}
