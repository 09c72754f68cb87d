/*
 * A popup panel that opens a locked socket on an equipment item and fits a socket stone into an
 * open one. The lazily created singleton loads the prefab, attaches it to the camera and reaches
 * InitSingleton by message to wire the buttons. Show resets the panel, then SetEquipmentItem fills
 * the equipment slot and switches between the unlock-cost view and the stone view, with
 * SetSocketStone and RefreshStoneInfo filling in the stone details. The two button coroutines send
 * a sandbox request with input blocked, and on an "ok" result they re-read the item by UID and
 * redisplay it. The item UIDs this panel holds are kept registered in UI_ForgeItemBox so the
 * shared item box marks them as selected.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using GarriNex.Effect;
using GarriNex.Field;
using GarriNex.Popup;
using GarriNex.SandBox;
using TelteLor;
using TelteLor.MiniJSON;
using TelteLor.UI;

namespace GarriNex.MainUI
{	
	public class UI_SocketWork : PopupPanel
	{
		public enum Enchant_State
		{
			InputState = 0,
			ResultState = 1
		}
		
		public enum Enchant_Type
		{
			None = 0,
			Equip = 1,
			Socket = 2,
			ChangeOption = 3,
			EnchantStone = 4
		}


    static private UI_SocketWork _instance = null;
		static public UI_SocketWork instance
		{
			get
			{
        if( _instance == null )
        {
          // The prefab is loaded and instantiated only on first access; if it lacks this
          // component, _instance stays null and null is returned.
          GameObject prefab = (GameObject)Instantiate(Resources.Load( "ui/UI_SocketWork", typeof(GameObject) ));
          _instance = prefab.GetComponent< UI_SocketWork >();

          if( _instance != null )
          {
            MainUI_AttachData.AttachToCamera( _instance );

            prefab.SetActive(true);
            // InitSingleton is private, so it is reached by name through SendMessage; it
            // deactivates the object again, so the panel stays hidden until Show.
            _instance.SendMessage( "InitSingleton");
          }
        }
        return _instance;
			}
		}
		
		public Transform cost_part;
		public UI_ItemSlot equip_slot;

		public Transform add_stone_part;
		public UI_ItemSlot mat_socket_slot;
		
		public ButtonControl btn_back;
		public ButtonControl btn_unlock_socket;
		public ButtonControl btn_add_socket_stone;
		public ButtonControl btn_help;

		public TextLabel stone_item_name;
		public TextLabel stone_item_seaseon;
		public TextLabel stone_item_level;

		public SpriteGauge	stone_exp_gauge;
		public TextLabel   	stone_option_info;
		public Transform   	root_stone_info;

		public TextLabel   open_slot_cost;
		
		public TextLabel   txt_add_stone;
		public FrameBoard  frame_add_stone;
		public TextLabel   select_stone_desc;

		public TextLabel  socket_stone_desc;
		public Transform  effect_root;
		
		public Transform  result_effect_root;

		public MeshSprite  ms_lock_slot;

		public Texture     smithy_button_off;
		public Texture     smithy_button_blue;
		public Texture     smithy_button_yellow;
		
		public Texture     tex_emtpy_sockt_slot;

		public Effect_BasicParam      effect_add_stone;

		private float next_effect_time = 0.0f;
		private int success_result = 0;
		/// <summary>
		/// Set only by OnBtnBack and cleared by Show; Hide reads it to decide whether the forge box
		/// goes back to the equip type.
		/// </summary>
		private bool from_back_btn = false;
		/// <summary>
		/// True while a request coroutine is waiting for its reply; exposed through IsProcessig.
		/// </summary>
		private bool processing = false;
		
		/// <summary>
		/// Only read in SetEquipmentItem, where ChangeOption hides the lock sprite on an item whose
		/// socket is still closed.
		/// </summary>
		private Enchant_Type enchant_type = Enchant_Type.None;
		private PlayerCharacter cur_character = null;
		private int revision_id = 0;
		/// <summary>
		/// Set from the cost table in SetEquipmentItem and compared against gold when unlocking; if
		/// no cost record is found, it keeps its previous value.
		/// </summary>
		private int open_slot_price = 0;
		
		public bool IsProcessig
		{
			get
			{
				return processing;
			}
		}

		void InitSingleton()
		{
			gameObject.SetActive(false);
			
			// Callbacks are bound by method-name strings, so renaming a handler silently breaks
			// its button.
			btn_back.SetCallback( gameObject, "OnBtnBack" );
			btn_unlock_socket.SetCallback( gameObject, "OnBtnUnlockSocket" );
			btn_add_socket_stone.SetCallback( gameObject, "OnBtnAddSocketStone" );
			btn_help.SetCallback( gameObject, "OnBtnHelp" );
		}
		
		public void Show()
		{
			gameObject.SetActive(true);
			effect_add_stone.gameObject.SetActive(false);
			equip_slot.MakeEmpty();
			btn_unlock_socket.gameObject.SetActive(true);
			from_back_btn = false;
			open_slot_cost.SetText("0");
			cur_character = GetPCData();
			// The current inventory revision is stored so that Check_n_Refresh only reacts to
			// inventory changes made after the panel opened.
			revision_id = UI_Inventory.instance.Get_UI_InventoryRevisionID();
			
			UI_ForgeItemBox.instance.SetItemForgeBoxType( (int)GAME_DEFINE.SMITH_TYPE.SOCKET );
			FadeIn();
		}

		public void Hide()
		{
			// Returning when the panel is already inactive or fading out means repeated Hide calls
			// do not restart the fade or clear the slots twice.
			if( !gameObject.activeSelf ||
				IsFadingOut() )
				return;
			
			equip_slot.MakeEmpty();
			UI_ForgeItemBox.instance.ClearSelectedItem();
			
			// Only leaving through the back button switches the forge box back to the equip type;
			// other callers of Hide leave it on the socket type.
			if( from_back_btn )
			{
				UI_ForgeItemBox.instance.SetItemForgeBoxType( (int)GAME_DEFINE.SMITH_TYPE.EQUIP );
			}
			FadeOut();
		}
		
		/// <summary>
		/// Runs when a fade finishes: a fade-out deactivates the panel, and a fade-in gives this
		/// panel's transform the current input layer.
		/// </summary>
		void OnFadeEnd( bool is_fade_out )
		{
			if( is_fade_out )
			{
				gameObject.SetActive(false);
			}
			else
				BaseControl.SetInputLayer(transform, InputModule.layer);
		}
		
		/// <summary>
		/// The main-scene character is preferred over the field character; the result is null when
		/// neither controller exists.
		/// </summary>
		private PlayerCharacter GetPCData()
		{
			if( MainControl.instance != null )
			{
				return MainControl.instance.GetCharModel().char_data;
			}
			else if( FieldControl.instance != null )
			{
				return FieldControl.instance.GetPC().char_data;
			}
			return null;
		}
		
		public override void Update()
		{
			base.Update();
			
			Check_n_Refresh();

		}

		/// <summary>
		/// Stores the latest inventory revision when it differs from the stored one, and does
		/// nothing while no character is available.
		/// </summary>
		public void Check_n_Refresh()
		{
			PlayerCharacter cur_character = GetPCData();
			if( cur_character == null )
				return;
			
			if( UI_Inventory.instance.Get_UI_InventoryRevisionID() == revision_id )
			{
				return;
			}
			
			revision_id = UI_Inventory.instance.Get_UI_InventoryRevisionID();
		}

		public void OnBtnBack()
		{
			from_back_btn = true;
			Hide();
		}
		
		public IEnumerator OnBtnUnlockSocket()
		{
			// Gold is checked before the item, so the not-enough-gold popup can appear even when
			// no equipment is selected.
			if( open_slot_price > GarriNexSandBox.instance.GetGameUserInfo().Gold )
			{
				// 골드가 부족합니다. 소지하고 있는 골드에 대한 팝업
				UI_Popup.Spawn_NotEnoughMoney(MultiLangTable.GetString("POPUP_GOLD_SHORT_SHOP_DESCRIPTION"), UI_CashShop.Category_Type.Gold);
				yield break;
			}
			
			if( equip_slot.game_item == null )
			{
				yield break;
			}
			
			// The processing flag and the raised input layer are reset at the end of the method;
			// no early exit follows this point.
			processing = true;
			InputModule.LayerUp();
			Debug.Log( ">>>> UnlockSocket Item UID : " + equip_slot.game_item.ItemUid) ;
			// Whether the item is worn decides both what the request reports and which container
			// the updated item is read back from.
			bool equip_item = cur_character.GetEquips().GetEquips().ContainsValue(equip_slot.game_item);
			
			JsonDic result = new JsonDic();
			yield return GarriNexSandBox.instance.OpenSocketSlotReq( equip_item, equip_slot.game_item.ItemUid, result);

			if( result.GetString("result") == "ok")
			{
				GameItem gi = null;
				// The item is fetched again by UID from the current character so the slot shows
				// the updated copy; a non-ok result leaves the display as it was, with no message.
				if( equip_item )
				{
					gi = GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter().GetEquips().FindItemByUid(equip_slot.game_item.ItemUid);
					
				}
				else
				{
					gi = GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter().GetInventory().FindItemByUid(equip_slot.game_item.ItemUid);
					
				}

				SetEquipmentItem( gi );
			}

			processing = false;
			InputModule.LayerDown();
		}

		
		public IEnumerator OnBtnAddSocketStone()
		{
			// Both an equipment item and a stone must be in place, or nothing is sent.
			if( equip_slot.game_item == null ||
				mat_socket_slot.game_item == null )
			{
				yield break;
			}

			bool equip_item = cur_character.GetEquips().GetEquips().ContainsValue(equip_slot.game_item);
			
			processing = true;
			InputModule.LayerUp();
			
			JsonDic result = new JsonDic();
			yield return GarriNexSandBox.instance.EquipSocketItemReq( equip_item, equip_slot.game_item.ItemUid, mat_socket_slot.game_item.ItemUid, result);

			if( result.GetString("result") == "ok")
			{
				GameItem new_item = null;
				
				if( equip_item )
				{
					new_item = cur_character.GetEquips().FindItemByUid( equip_slot.game_item.ItemUid );
				}
				else
				{
					new_item = cur_character.GetInventory().FindItemByUid( equip_slot.game_item.ItemUid );
				}
				
				GA_GarriNexEvent.WriteEvent_EquipGem( new_item.GetName_en(), mat_socket_slot.game_item.GetName_en());
					
				// The effect plays for its animation length while processing stays true, so input
				// remains blocked until it is hidden again.
				effect_add_stone.gameObject.SetActive(true);

				SetEquipmentItem(new_item);
				yield return new WaitForSeconds(effect_add_stone.animation_length);

				effect_add_stone.gameObject.SetActive(false);
			}
			else
			{
				// A failed request shows an error popup built from the result string.
				UI_Popup.Spawn_CommonSendReqError(result.GetString("result"));
			}
			
			processing = false;
			
			InputModule.LayerDown();
		}
		
		public void OnBtnHelp( ButtonControl b )
		{
			// The guide entry shown depends on whether the named patch is applied.
			if (VersionConfig.IsPatchApplied("guardian_evolve"))
			{
				UI_ContentsGuide.instance.ShowDirectGuide(14, 1);
			}
			else
			{
				UI_ContentsGuide.instance.ShowDirectGuide(13, 3);
			}
		}

		public void SetEquipmentItem( GameItem game_item )
		{
			equip_slot.Setup( game_item );
			
			if( game_item.IsOpenSocketSlot() )
			{			
				ms_lock_slot.gameObject.SetActive(false);

				// Attachment index 1 holds the socket stone; the button label reads change when a
				// stone is fitted and add when the socket is empty.
				GameItem attach_item = game_item.GetAttachmentItem(1);
				if( attach_item != null )
				{
					SetSocketStone( attach_item );
					
					txt_add_stone.SetText( MultiLangTable.GetString("SOCKET_BTN_CHANGE_STONE") );
					frame_add_stone.SetTexture( smithy_button_yellow );
				}
				else
				{
					SetSocketStone( null );

					txt_add_stone.SetText( MultiLangTable.GetString("SOCKET_BTN_ADD_STONE") );
					frame_add_stone.SetTexture( smithy_button_blue );
					mat_socket_slot.board.SetTexture(tex_emtpy_sockt_slot);

				}
								
				// This runs after SetSocketStone, so the add button ends disabled and grey even
				// when a stone is attached; only a later SetSocketStone call with a stone enables
				// it.
				btn_add_socket_stone.btn_enable = false;
				frame_add_stone.SetShader(Shader.Find("DSCommon/UI/Grayscale") );

				cost_part.gameObject.SetActive(false);
				add_stone_part.gameObject.SetActive(true);
			}
			else
			{
				// With the socket still closed, the lock sprite is shown unless the type is
				// ChangeOption, and the unlock cost replaces the stone area.
				if( enchant_type == Enchant_Type.ChangeOption )
				{	
					ms_lock_slot.gameObject.SetActive(false);
				}
				else
				{
					ms_lock_slot.gameObject.SetActive(true);
				}
				
				SetSocketStone( null );

				cost_part.gameObject.SetActive(true);
				add_stone_part.gameObject.SetActive(false);
			}
			
			// The cost is looked up by season and grade; for example, a cost of 12000 is shown as
			// "12,000" through the N0 format.
			RefSocketSlotOpenCost.RefSocketSlotOpenCost_Record open_cost = RefSocketSlotOpenCost.GetInstance().Get( game_item.GetSeasonId(), (byte)game_item.GetGrade() );
			
			mat_socket_slot.stock_count.gameObject.SetActive(false);
			if( open_cost != null )
			{
				open_slot_price = (int)open_cost.cost;
				
				open_slot_cost.SetText( open_slot_price.ToString("N0") );
			}
			else
			{
				open_slot_cost.SetText( open_slot_price.ToString("-") );
			}
			
			// The stone details are shown when a stone is in the material slot; otherwise the
			// select-a-stone prompt is shown instead.
			if( mat_socket_slot.game_item != null )
			{
				root_stone_info.gameObject.SetActive( true );
				select_stone_desc.gameObject.SetActive( false );
				
				socket_stone_desc.SetText(MultiLangTable.GetString("SOCKET_DESC_ADD_SOCKET_STONE_3"));
			}
			else
			{
				root_stone_info.gameObject.SetActive( false );
				select_stone_desc.gameObject.SetActive( true );
				socket_stone_desc.SetText(MultiLangTable.GetString("SOCKET_DESC_ADD_SOCKET_STONE_2"));
				
				string[] option_desc = new string[3];
				string[] option_range_prefix = new string[3];
				string[] socket_slot_locked_desc = new string[3];
				game_item.GetDefaultParamDetail( option_desc, option_range_prefix, socket_slot_locked_desc );
		
			}

			UI_ForgeItemBox.instance.AddSelectedItem( game_item.ItemUid );

		}
		
		/// <summary>
		/// With a stone, the previous stone's UID is removed from the forge box before the new one
		/// is added, so only one stone stays marked; with null, the slot is only emptied.
		/// </summary>
		public		void SetSocketStone( GameItem 	game_item )
		{
			if( game_item != null )
			{
				if( mat_socket_slot.game_item != null )
				{
					UI_ForgeItemBox.instance.DelSelectedItem( mat_socket_slot.game_item.ItemUid );
				}
				
				mat_socket_slot.Setup( game_item );
				btn_add_socket_stone.btn_enable = true;
				frame_add_stone.SetShader(Shader.Find("DSCommon/UI/Basic") );
				
				UI_ForgeItemBox.instance.AddSelectedItem( game_item.ItemUid );

				// Set Enchant Stone Info
				
				stone_item_name.SetText( game_item.GetName() );
				
				stone_item_level.SetText( MultiLangTable.GetString ("GUARDIAN_DESC_LEVEL", new object[]{game_item.EnchantedLevel, game_item.MaxEnchantableLevel}) );
				
				if( game_item.EnchantedLevel < game_item.MaxEnchantableLevel )
				{
					// The gauge shows progress within the current level, and level 0 starts from 0
					// exp. Example: start exp 100, next-level exp 250 and item exp 175 give a span
					// of 150 and progress of 75, so the gauge reads 0.5.
					long start_level_exp = 0;          
					if(game_item.EnchantedLevel > 0)
						start_level_exp = RefEnchantLevelExp.GetInstance()._table_data[game_item.GetItemGarrinexDataKey(0)].exp;
					
					long next_level_exp = RefEnchantLevelExp.GetInstance()._table_data[game_item.GetItemGarrinexDataKey(1)].exp;
					
					next_level_exp -= start_level_exp;
					start_level_exp = game_item.Exp - start_level_exp;
					if(start_level_exp == 0)
					{
						stone_exp_gauge.SetGaugeNow(0.0f);
					}
					else
					{
						float level_gauge = (float)start_level_exp / (float)next_level_exp;
						stone_exp_gauge.SetGaugeNow(level_gauge);
					}
				}
				else
				{
					// At or above the maximum level the gauge is shown full.
					stone_exp_gauge.SetGaugeNow(1.0f);
				}
				
				RefreshStoneInfo();
				
				UI_ForgeItemBox.instance.RefreshItemBox();
			}
			else
			{
				mat_socket_slot.MakeEmpty();
			}
		}
		/// <summary>
		/// Option indices 1 to 3 are read, and missing options are skipped. Each option's text is
		/// built at the stone's enchant level and followed by a newline block. With no stone set,
		/// the label is left unchanged.
		/// </summary>
		public void RefreshStoneInfo()
		{
			if( mat_socket_slot.game_item != null )
			{
				List<TextLabel.TextBlock> text_block_list = new List<TextLabel.TextBlock>();
				
				for( int i = 1 ; i <= 3 ; ++ i )
				{
					GameItemOption option = mat_socket_slot.game_item.GetItemOption(i);
					if( option == null )
						continue;
					
					TextLabel.TextBlock[] desc = option.GetOptionDesc( (short)mat_socket_slot.game_item.EnchantedLevel, false );
					
					foreach( TextLabel.TextBlock sel in desc )
					{
						text_block_list.Add(sel);
					}
					
					TextLabel.TextBlock tb = new TextLabel.TextBlock();
					
					tb.text = "\n";
					
					text_block_list.Add(tb);
				}
				
				stone_option_info.SetTextBlocks( text_block_list.ToArray() );
			}
		}

		public bool IsSetEquipmentItem()
		{
			if( equip_slot.game_item != null )
				return true;

			return false;
		}
		
		public bool IsSetSocketStoneItem()
		{
			if( mat_socket_slot.game_item != null )
				return true;

			return false;
		}

		/// <summary>
		/// True only when the equipment's socket is open and attachment index 1 holds an item.
		/// </summary>
		public bool IsAttachSocketStone()
		{
			if( equip_slot.game_item != null && 
				equip_slot.game_item.IsOpenSocketSlot() )
			{
				GameItem	attach = equip_slot.game_item.GetAttachmentItem(1);
				if( attach != null )
					return true;
			}
			
			return false;	
		}
		
	}
}
