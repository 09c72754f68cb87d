/*
 * Maps a button type name to a localized caption. SetType parses the name into ButtonType and uses
 * the enum's integer value as the index into btn_names, so the array order must match the enum
 * order.
 */
using System;
using UnityEngine;
using TelteLor.UI;
using GarriNex.SandBox;
using GarriNex.Field;

namespace GarriNex.MainUI
{
	public class UI_ItemGrid_Desc_Button : ButtonControl
	{		
		public enum ButtonType
		{
			None,
			Break,
			Equip,
			Use,
			Open,
			Unequip,
			Inventory,

			Buy,
			Sell,
			Storage,
			Buyback,
			
			Select,			
			Summon,

			Enchant,
			SocketStone,
			Decompose,
			ChangeOption,
			EnchantStone,
			CombinePiece,
		}
		
		/// <summary>
		/// Caption keys indexed by ButtonType value. Buyback reuses the Buy caption key, and None
		/// has no key.
		/// </summary>
		private static string[] btn_names = 
		{
			null,
			"INVENTORY_ITEM_INFO_REMOVE",
			"INVENTORY_ITEM_INFO_EQUIP",
			"INVENTORY_ITEM_INFO_USE",
			"INVENTORY_ITEM_INFO_OPEN",
			"INVENTORY_ITEM_INFO_UNEQUIP",			
			"STORAGE_BUTTON_MOVE_INVENTORY",
			
			"SHOP_BUY_MENU_BUY",
			"SHOP_SELL_MENU_SELL",
			"STORAGE_BUTTON_MOVE_STORAGE",
			"SHOP_BUY_MENU_BUY",
			
			"SMITH_ITEM_SELECT",	
			
			"GUARDIAN_SUMMON_BTN",

			"SMITH_ENHANCE_BUTTON",
			"MAKE_SOCKET_STONE",
			"INVENTORY_ITEM_INFO_DECOMPOSE",
			"SMITH_CHANGE_OPTION",
			"SMITH_ENHANCE_STONE",
			"BTN_COMBINE_PIECE"
		};
		
		public ButtonType btn_type;
		
		public FrameBoard	button_image;
		public TextLabel	button_text;

		public void SetType( string st )
		{
			try
			{
				ButtonType bt = (ButtonType)Enum.Parse( typeof( ButtonType ), st );
				// The caption is rewritten only when the type changes, so repeated calls with the
				// same name do nothing.
				if( btn_type != bt )
				{
					btn_type = bt;	
					button_text.SetText( MultiLangTable.GetString(btn_names[(int)bt]) );
				}
			}
			catch(Exception)
			{
				// An unknown name makes Enum.Parse throw before any assignment, so btn_type and
				// the caption keep their old values.
				Debug.LogError( "unknown button type : "+st );
			}
		}
	}
}
