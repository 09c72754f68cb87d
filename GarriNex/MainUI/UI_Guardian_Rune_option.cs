/*
 * Renders one rune option line into txt_option. A null option shows a placeholder: the localised
 * unknown-option text while the shop window is active, otherwise "?" plus an error log. A complete
 * option hides the icon and board, and any other activation status shows them.
 */
using UnityEngine;
using TelteLor.UI;
using TelteLor.Scene;
using GarriNex.SandBox;

namespace GarriNex.MainUI
{
	public class UI_Guardian_Rune_option : MonoBehaviour 
	{
		public TextLabel txt_option;
		public FrameBoard board;
		public MeshSprite icon;
		
		public GameItemOption option;

		/// <summary>
		/// Defaults use_tooltip to false.
		/// </summary>
		public void Setup(GameItemOption iop, int level)
		{
			Setup(iop, level, false);
		}
		
		public void Setup(GameItemOption iop, int level, bool use_tooltip)
		{
			option = iop;
			if(option == null)
			{
				if (UI_Shop.instance.gameObject.activeSelf)
				{
					txt_option.SetTextBlocks( TextLabel.MakeTextBlocks("^1" + MultiLangTable.GetString("RUNE_OPTION_UNKNOWN")) );
				}
				else
				{
					txt_option.SetTextBlocks( TextLabel.MakeTextBlocks("^1" + "?") );
					Debug.LogError("Item Option is null");
				}
				return;
			}
			if (iop.activation_status == GameItemOption.ActivationStatus.Complete)
			{
				if(icon != null)
					icon.gameObject.SetActive(false);
				if(board != null)
					board.gameObject.SetActive(false);
			}
			else
			{
				if(icon != null) icon.gameObject.SetActive(true);
				if(board != null) board.gameObject.SetActive(true);
			}
			txt_option.SetTextBlocks( option.GetOptionRuneDesc((short)level, use_tooltip) );
		}
	}
}
