/*
 * A deck slot button that shows either a player character or a guardian, with a selection
 * highlight. Each Setup overload stores its data and clears the other field, so at most one of
 * pc_data and g_data is set. A null argument shows a placeholder frame and returns early, leaving
 * the highlight as it was.
 */
using UnityEngine;
using TelteLor.UI;
using TelteLor.Scene;
using GarriNex.SandBox;

namespace GarriNex.MainUI
{
	public class UI_Challenge_DeckButton : ButtonControl
	{
		public MeshSprite icon;
		public MeshSprite selected;
		public MeshSprite attr_type;

		public TextLabel op_value;

		public Texture[] 			char_icons;

		public int                  guardian_index;

		[HideInInspector]
		public PlayerCharacter 	    pc_data;
		[HideInInspector]
		public Guardian 	        g_data;

		public void SetSelect(bool b)
		{
			selected.gameObject.SetActive(b);
		}

		public void Setup(PlayerCharacter pc)
		{
			g_data = null;
			pc_data = pc;

			if (pc == null)
			{
				icon.SetTexture("frame_lock", AssetType.etc);
				return;
			}

			// char_icons is indexed by Class - 1, so class values start at 1: Class 3 uses
			// char_icons[2].
			icon.SetTexture(char_icons[pc.Class - 1]);

			SetSelect(false);
		}

		public void Setup(Guardian g)
		{
			g_data = g;
			pc_data = null;

			if (g == null)
			{
				icon.SetTexture("frame_guardian_empty", AssetType.etc);
				return;
			}
			
			icon.SetTexture(g.GetIconTexturePath(), AssetType.etc);
			attr_type.SetTexture(g.GetTypeTextureName(), AssetType.etc);

			if (op_value != null)
			{
				// op_value is optional; enchant level 2 reads "+2", and level 0 hides the label.
				if (g.EnchantedLevel > 0)
				{
					op_value.SetText(string.Format("+{0}", g.EnchantedLevel.ToString()));
					op_value.gameObject.SetActive(true);
				}
				else
				{
					op_value.gameObject.SetActive(false);
				}
			}

			SetSelect(false);
		}

		public void MakeEmpty()
		{
			g_data = null;
			pc_data = null;
		}
	}

}
