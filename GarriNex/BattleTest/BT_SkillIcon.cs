/*
 * Button that shows a skill, a character face or a guardian face, and keeps the matching object
 * for the handlers in BT_Control and the pickers. While a skill is set, pressing the button shows
 * BT_Control's skill tip for that skill, and releasing it hides the tip.
 */
using UnityEngine;
using TelteLor;
using TelteLor.UI;
using TelteLor.Scene;

using GarriNex.SandBox;

namespace GarriNex.BattleTest
{
	public class BT_SkillIcon : ButtonControl
	{
		public MeshSprite icon;
		/// <summary>
		/// BT_Select_Character reads this as the class type of a character button.
		/// </summary>
		public int param;

		public Texture[] char_texs;

		[HideInInspector]
		public SkillActive skill;
		[HideInInspector]
		public PlayerCharacter pc;
		[HideInInspector]
		public Guardian guardian;

		public void Setup( SkillActive s )
		{
			skill = s;

			// The skill is stored before this check, so an icon without a sprite still carries its
			// skill for clicks and tips.
			if (icon == null)
				return;

			icon.SetTexture( s.GetIconTexturePath(), AssetType.etc );
		}

		public void Setup(SkillActive s, Guardian g)
		{
			guardian = g;

			Setup(s);
		}

		public void Setup( PlayerCharacter p )
		{
			pc = p;
			// Class is 1-based, so class 1 uses char_texs[0].
			icon.SetTexture( char_texs[p.Class-1] );
		}

		public void Setup(Guardian g)
		{
			guardian = g;
			icon.SetTexture(g.GetIconTexturePath(), AssetType.etc);
		}

		override public void OnDown()
		{
			base.OnDown();

			// Show Skill Info
			if ( skill != null )
			{
				BT_Control.instance.skill_tip.Show( skill );
			}
		}

		override public void OnUp()
		{
			base.OnUp();
			// Hides the tip on every release, even when no tip was shown.
			BT_Control.instance.skill_tip.Hide();
		}
	}
}
