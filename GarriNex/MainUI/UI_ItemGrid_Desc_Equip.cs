/*
 * Builds the detail panel for an equipment item and handles touches on its socket slots.
 * Setup(GameItem) fills the labels from the item, sizes the board from the option text height and
 * resets the socket slots. It also stores the item in selected_game_item, which ProcessInput
 * reads, so Setup must run before the first Update. Each frame, a touch down on a socket slot is
 * kept in down_icon and may open a small tooltip. The matching touch up either toggles the larger
 * stone detail view through ShowSocketStoneInfo or just closes the tooltip. Closing the detail
 * view calls Setup again, which rebuilds the panel and its height.
 */
using UnityEngine;
using TelteLor;
using TelteLor.UI;
using GarriNex.SandBox;
using GarriNex.Field;

namespace GarriNex.MainUI
{
	public class UI_ItemGrid_Desc_Equip : UI_ItemGrid_Desc_Base
	{
		public TextLabel			craft_value;
		public TextLabel			item_name;
		public TextLabel			item_type;
		public TextLabel			item_quality;
		public TextLabel			item_season;
		public TextLabel			param_type;
		public TextLabel			param_value;
		public TextLabel			param_type2;
		public TextLabel			param_value2;
		public TextLabel			param_type3;
		public TextLabel			param_value3;

		public TextLabel			param_value_added;
		public TextLabel			param_value2_added;
		public TextLabel			param_value3_added;

		public TextLabel			item_level;
		public TextLabel			exp_value;
		public TextLabel			require_level;
		public TextLabel			option;
		public TextLabel			option_enchant;
		public TextLabel			class_name;
		public TextLabel			item_part;
		
		public Texture				tex_gem_slot;
		
		// for socket stone
		public Transform			socket_tooltip;
		public TextLabel			tooltip_name;
		public TextLabel			tooltip_season;
		public TextLabel			tooltip_grade;
		public TextLabel			tooltip_info;
		
		public UI_ItemSlot[]		socket_slots;
		/// <summary>
		/// Socket slot under the current touch. It is set on touch down and cleared on touch up, or
		/// cleared at once if the slot is open but empty.
		/// </summary>
		public UI_ItemSlot			down_icon;
		/// <summary>
		/// When assigned, tapping a filled socket toggles this detail view instead of showing the
		/// hover tooltip.
		/// </summary>
		public FrameBoard			detail_base;
		public TextLabel			detail_name;
		public TextLabel			detail_season;
		public TextLabel			detail_grade;
		public TextLabel			detail_level;
		public SpriteGauge			stone_exp_gauge;
		public TextLabel			detail_info;
		
		public Transform			root_frame_anchor;

		public GameObject			smith_btns;
		
		public SpriteGauge			exp_gauge;
		
		private GameItem					selected_game_item;
		/// <summary>
		/// size_min, size_max and opt_count map the option text height to the board height in
		/// Setup. size_show_socket is added on top while the stone detail view is open.
		/// </summary>
		public float						size_min = 3;
		public float						size_max = 6.51f;
		public float						opt_count = 10;
		public float						size_show_socket = 3;
		
		public override void Setup( UI_ItemSlot item )
		{
			if( item == null )
			{
				return;
			}
			
			base.Setup( item );
			
			GameItem game_item = item.game_item;
			if( game_item == null )
			{
				return;
			}
			Setup(game_item);
		}
		
		public void Setup(GameItem game_item)
		{
			if( game_item == null )
			{
				return;
			}

			selected_game_item = game_item;
			item_name.SetText( game_item.GetName() );

			Color item_name_color;
			// Popup tooltips use one fixed dark tone for the name. Otherwise the colour follows
			// grade, and grades other than 2 to 4 are shown white.
			if(popup_tooltip)
				item_name_color = new Color(0.3372549f, 0.24705882f, 0.23137255f);
			else
			switch( game_item.GetGrade() )
			{
				case 2: item_name_color = new Color(0.03f, 0.47f, 1f); break;
				case 3: item_name_color = new Color(0.96f, 0.86f, 0.03f); break; // f5dc09
				case 4: item_name_color = new Color(0.99f, 0.27f, 0.02f); break; // fd4605
				default: item_name_color = Color.white; break; // ffffff
			}
			item_name.SetColor( item_name_color );

			item_type.SetText( game_item.GetItemGradeName() );
			item_quality.SetText( game_item.GetItemQualityName() );
			if( item_season!=null )
			{
				// Cleared first, so grades outside 1 to 4 on item types 8 and 9 leave no season
				// text from a previous item.
				item_season.SetText("");
			
			
				if( game_item.GetItemType()==8 || game_item.GetItemType()==9 )
				{
					switch( game_item.GetGrade() )
					{
						case 1:
						case 2:	item_season.SetText(RefGameText.GetName(100100)); break;
							
						case 3:	item_season.SetText(RefGameText.GetName(100200)); break;
							
						case 4:	item_season.SetText(RefGameText.GetName(100300)); break;
					}
				}
				else
				{
					item_season.SetText( RefGameText.GetName( game_item.GetSeasonId() ) );
				}
			}
			
			if( class_name!=null )
			{
				class_name.SetText( GameItem.GetEquipClassName(game_item.GetRefItem().available_class) );
				
				// The player is read from the main screen if present, else from the field scene.
				// The class label turns red when CanEquip fails for that player's class.
				PlayerCharacter player = null;
				if(MainControl.instance != null)
				{
					player = MainControl.instance.GetCharModel().char_data;
				}
				else if(FieldControl.instance != null)
				{
					player = FieldControl.instance.GetMainPC().char_data;
				}
				
				if(game_item.CanEquip(player.Class))
				{
					class_name.SetColor(new Color(0.7411f, 0.6980f, 0.6980f, 1.0f));
				}
				else
				{
					class_name.SetColor(Color.red);
				}			
				
				
			}
			
			if( item_part!=null )
			{
				item_part.SetText( GameItem.GetEquipCategoryName(game_item.GetRefItem().type) );
			}

			string[] param_types = new string[3];
			string[] param_types_val = new string[3];
			string[] param_types_ad_val = new string[3];
			// The three arrays are filled in place, one row each: a type name, its base value and
			// an added value. An empty type string means the row does not exist.
			game_item.GetDefaultParamDetail( param_types, param_types_val, param_types_ad_val );
			param_type.SetText( param_types[0] );
			param_value.SetText( string.Format(" +{0}",param_types_val[0]) );
			if( param_value_added!=null )
			{
				if( param_types_ad_val[0].Length>0 )
				{
					param_value_added.SetText( string.Format(" +{0}",param_types_ad_val[0]) );
				}
				else
				{
					param_value_added.SetText("");
				}
			}
			// The added-value labels for rows two and three are cleared up front and refilled only
			// when a value exists, so bonuses from a previous item do not remain.
			if( param_value2_added!=null )
			{
				param_value2_added.SetText("");
			}
			// Rows two and three are blanked rather than hidden when the item has no such
			// parameter. Row one is always written.
			if( param_types[1].Length>0 )
			{
				param_type2.SetText( param_types[1] );
				param_value2.SetText(  string.Format(" +{0}",param_types_val[1]) );
				if( param_value2_added!=null && param_types_ad_val[1].Length>0 )
				{
					param_value2_added.SetText( string.Format(" +{0}",param_types_ad_val[1]) );
				}
			}
			else
			{
				param_type2.SetText( "" );
				param_value2.SetText(  "" );
			}
			if( param_value3_added!=null )
			{
				param_value3_added.SetText("");
			}
			if( param_types[2].Length>0 )
			{
				param_type3.SetText( param_types[2] );
				param_value3.SetText(  string.Format(" +{0}",param_types_val[2]) );
				if( param_value3_added!=null && param_types_ad_val[2].Length>0 )
				{
					param_value3_added.SetText( string.Format(" +{0}",param_types_ad_val[2]) );
				}
			}
			else
			{
				param_type3.SetText( "" );
				param_value3.SetText(  "" );
			}
			
			string require_level_text;
			game_item.GetRequireLevel( out require_level_text );
			require_level.SetText( require_level_text );

			if( craft_value!=null )
			{
				craft_value.SetText( game_item.EnchantedLevel.ToString() +"/"+ game_item.MaxEnchantableLevel.ToString() );
			}
			item_level.SetText( MultiLangTable.GetString("GUARDIAN_DESC_LEVEL", game_item.EnchantedLevel, game_item.MaxEnchantableLevel) );
			// Below max level, the gauge shows progress within the current level. curr_exp is the
			// table threshold found with key 0 (zero at level 0), and next_exp is the one found
			// with key 1. NEXT shows the total still needed. Both values are then rebased to the
			// current threshold. For example, thresholds 100 and 300 with Exp 150 give NEXT : 150
			// and a gauge of 50 / 200 = 0.25.
			if( game_item.EnchantedLevel < game_item.MaxEnchantableLevel )
			{
				long curr_exp;
				long next_exp;
				
				if(game_item.EnchantedLevel > 0)
				{
					curr_exp = RefEnchantLevelExp.GetInstance()._table_data[ game_item.GetItemGarrinexDataKey(0) ].exp;
				}
				else
				{
					curr_exp = 0;
				}
				
				next_exp = RefEnchantLevelExp.GetInstance()._table_data[ game_item.GetItemGarrinexDataKey(1) ].exp;
				
				exp_value.SetText( string.Format("NEXT : {0}",next_exp - game_item.Exp) );
				
				next_exp = next_exp - curr_exp;
				curr_exp = game_item.Exp - curr_exp;

				// A zero numerator or a zero span yields 0 instead of a division. Negative
				// progress is clamped to 0.
				float gauge_gain = ((curr_exp != 0 && next_exp != 0) 
								? ((float)(curr_exp) / (float)(next_exp)) 
								: 0);
				
				if(gauge_gain<0)
					gauge_gain = 0;

				exp_gauge.SetGaugeNow( gauge_gain );
			}
			else
			{
				// At max level the gauge is full and no table lookup happens.
				exp_gauge.SetGaugeNow( 1.0f );
				exp_value.SetText( "MAX" );
			}

			// resize_h is the option text height in lines. It is 0 when there is no option label,
			// the line count plus 0.5 when options exist, or a fixed 3 when they do not.
			float resize_h = 0;
			if( option!=null )
			{
				TelteLor.UI.TextLabel.TextBlock[] text_blocks = game_item.GetAddtionalParam();
				if(text_blocks != null)
				{
					resize_h = TelteLor.UI.TextLabel.CalcTextBlockLineCounts(text_blocks);
					option.SetTextBlocks(text_blocks);
					option.gameObject.SetActive(true);
					resize_h += 0.5f;
				}
				else
				{
					resize_h = 3;
					option.gameObject.SetActive(false);
				}
			}
			// Linear height. With the field initializers and 4 option lines, resize_h is 4.5 and
			// size_h = 3 + 3.51 * 4.5 / 10 ≈ 4.58. A resize_h of 0 gives size_min.
			float size_h = size_min + ((size_max-size_min)*resize_h/opt_count);
			if( board!=null )
			{
				Vector2 board_size = board.size;
				board.SetSize( new Vector2(board_size.x,size_h) );
			}
			
			if( socket_tooltip!=null )
			{
				// Setup always leaves the hover tooltip closed.
				socket_tooltip.gameObject.SetActive( false );
			}
			
			//populate socket icons
			foreach( UI_ItemSlot slot in socket_slots )
			{
				// The first pass resets every slot: emptied, locked and clickable. Each slot gets
				// the gem-slot texture when the item's sockets are open; otherwise it keeps the
				// texture read before MakeEmpty, which is set back after it.
				slot.gameObject.SetActive( true );
				Texture slot_texture = slot.board.texture;
				slot.MakeEmpty();
				if( game_item.IsOpenSocketSlot() )
				{
					slot.board.SetTexture( tex_gem_slot );
				}
				else
				{
					slot.board.SetTexture( slot_texture );
				}
				slot.lock_icon.gameObject.SetActive( true );
				slot.col.enabled = true;
			}
			
			if( game_item.IsOpenSocketSlot() )
			{
				// Attachment indices start at 1 and follow the slot array order. Open but empty
				// slots lose their collider, so FindIcon never matches them. Locked slots keep
				// theirs, so a touch can show the lock message.
				byte i=1;
				foreach( UI_ItemSlot ii in socket_slots )
				{
					ii.lock_icon.gameObject.SetActive( false );
					GameItem socket_item = game_item.GetAttachmentItem( i );
					if( socket_item!=null )
					{
						ii.gameObject.SetActive( true );						
						ii.Setup( socket_item );
					}
					else
					{
						ii.col.enabled = false;								
					}
					i++;
				}
			}

			if( detail_base!=null )
			{
				// After Setup the detail view is always closed and the operation buttons are
				// shown.
				detail_base.gameObject.SetActive( false );	
			}
			
			if( root_op_btns!=null )
			{
				root_op_btns.gameObject.SetActive( true );
			}
		}
		
		public void ShowEnchantOption( UI_ItemSlot item, string option_enchant_txt )
		{
			// Makes option_enchant visible with the given text.
			option_enchant.gameObject.SetActive( true );
			option_enchant.SetText( option_enchant_txt );
			option_enchant.gameObject.SetActive( true );			
			option_enchant.SetText( option_enchant_txt );
			option_enchant.gameObject.SetActive( true );
		}
		
		public void ShowSmithMenu( bool b )
		{
			// ShowSocketStoneInfo hides these buttons while the detail view is open and restores
			// them on close.
			if( smith_btns!=null )
			{
				smith_btns.SetActive( b );
			}
		}

		public override void Update()
		{
			// Runs the base update, then polls touches every frame.
			base.Update();
				
			ProcessInput();
		}
		
		private UI_ItemSlot FindIcon( Collider col )
		{
			// Linear search that maps a hit collider to its socket slot. Colliders that belong to
			// no slot return null.
			foreach( UI_ItemSlot ii in socket_slots )
			{
				if( ii.col == col )
				{
					return ii;
				}
			}
			
			return null;
		}
		
		private void ProcessInput()
		{
			// TouchDown
			TouchData touch = InputModule.SingleTouchDown();
			if( touch!=null )
			{
				// Touch down only reacts to socket slot colliders. down_icon is overwritten by
				// every touch down that hits a collider.
				Collider hit_col = InputModule.HitCollider( touch.pos );
				if( hit_col!=null )
				{
					down_icon = FindIcon( hit_col );
					if( down_icon!=null )
					{
						// An open socket with a stone shows the hover tooltip only when there is
						// no detail view. An empty open slot clears down_icon, so its touch up is
						// ignored.
						if( selected_game_item.IsOpenSocketSlot() )
						{
							if( down_icon.game_item!=null )
							{			
								if( detail_base==null && !socket_tooltip.gameObject.activeSelf )
								{
									socket_tooltip.gameObject.SetActive( true );						
									SetSocketStoneTooltip( true );
								}
							}
							else
							{
								down_icon = null;
							}
						}
						else
						{
							// A locked socket always shows the lock message, whether or not a
							// detail view exists.
							if( !socket_tooltip.gameObject.activeSelf )
							{
								socket_tooltip.gameObject.SetActive( true );						
								SetSocketStoneTooltip( false );
							}
						}
					}					
				}
			}
			
			// TouchUp
			touch = InputModule.SingleTouchUp();
			if( touch!=null )
			{
				// On touch up, a filled open socket toggles the detail view when one exists. The
				// hover tooltip is closed and down_icon released in either case.
				if( down_icon!=null )
				{
					if( selected_game_item.IsOpenSocketSlot() && down_icon.game_item!=null 
					&& detail_base!=null )
					{
						ShowSocketStoneInfo();
					}
					
					if( socket_tooltip.gameObject.activeSelf )
					{
						socket_tooltip.gameObject.SetActive( false );
					}
					
					down_icon = null;
				}
			}
		}
		
		/// <summary>
		/// Toggles the stone detail view for down_icon. Opening fills the view, grows the board and
		/// hides the smith and operation buttons. It also sets the enchant and change-option
		/// buttons on whichever of UI_Inventory or UI_ForgeItemBox is active, checking the
		/// inventory first. Closing rebuilds the equipment view through Setup.
		/// </summary>
		private void ShowSocketStoneInfo()
		{
			bool show_detail = !detail_base.gameObject.activeSelf;
			detail_base.gameObject.SetActive( show_detail );
			
			if( show_detail )
			{
				detail_name.SetText( down_icon.game_item.GetName() );
				detail_season.SetText( RefGameText.GetName(down_icon.game_item.GetSeasonId()) );
				if( detail_grade!=null )
				{
					detail_grade.SetText( down_icon.game_item.GetItemGradeName() );
				}
				detail_level.SetText( down_icon.game_item.EnchantedLevel
					+"/"+ down_icon.game_item.MaxEnchantableLevel );
				
				if( down_icon.game_item.EnchantedLevel < down_icon.game_item.MaxEnchantableLevel )
				{
					long curr_exp;
					if(down_icon.game_item.EnchantedLevel > 0)
					{
						curr_exp = RefEnchantLevelExp.GetInstance()._table_data[ down_icon.game_item.GetItemGarrinexDataKey(0) ].exp;
					}
					else
					{
						curr_exp = 0;
					}
					long next_exp =  RefEnchantLevelExp.GetInstance()._table_data[ down_icon.game_item.GetItemGarrinexDataKey(1) ].exp;
					
					next_exp = next_exp - curr_exp;
					curr_exp = down_icon.game_item.Exp - curr_exp;

					// Same progress formula as Setup: the stone's Exp, rebased to its current
					// level threshold, over the span to the next threshold.
					float gauge_gain = ((curr_exp != 0 && next_exp != 0) 
									? ((float)(curr_exp) / (float)(next_exp)) 
									: 0);
					
					if(gauge_gain<0)
						gauge_gain = 0;
					
					stone_exp_gauge.SetGaugeNow( gauge_gain );
				}
				else
				{
					stone_exp_gauge.SetGaugeNow( 1.0f );
				}
				
				
				// option
				System.Collections.Generic.List<TextLabel.TextBlock> option_text_list 
					= new System.Collections.Generic.List<TextLabel.TextBlock>();
				// Options 1 to 3 are read and missing ones are skipped. Each option present is
				// followed by a newline block. The false argument differs from the hover tooltip,
				// which passes true.
				for( int i=1; i<=3; i++ )
				{
					GameItemOption opt = down_icon.game_item.GetItemOption(i);
					if( opt==null )
					{
						continue;
					}
					
					TextLabel.TextBlock[] tb = opt.GetOptionDesc( 
					(short)down_icon.game_item.EnchantedLevel, false);
					foreach( TextLabel.TextBlock tt in tb )
					{
						option_text_list.Add(tt);
					}
					TextLabel.TextBlock line = new TextLabel.TextBlock();
					line.text = "\n";
					option_text_list.Add(line);
				}
					
				detail_info.SetTextBlocks( option_text_list.ToArray() );
				
				// change the frame size
				if( board!=null )
				{
					Vector2 board_size = board.size;
					// Adds size_show_socket to the height Setup computed. The close branch calls
					// Setup, which recomputes the height and drops this addition.
					board.SetSize( new Vector2(board_size.x,board_size.y+size_show_socket) );
				}
				
				cur_item.owner.AttachDesc(this);
				ShowSmithMenu( false );
				if( root_op_btns!=null )
				{
					root_op_btns.gameObject.SetActive( false );
				}
				
				// A stone at max level gets the enchant button disabled and set to grayscale. Any
				// other stone re-enables it with the basic shader, since these buttons are shared
				// between stones.
				if( down_icon.game_item.EnchantedLevel == down_icon.game_item.MaxEnchantableLevel )
				{
					if( UI_Inventory.instance.gameObject.activeSelf )
					{
						UI_Inventory.instance.btn_in_desc_enchant.btn_enable = false;
						UI_Inventory.instance.frame_in_desc_enchant.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
					}
					else
					if( UI_ForgeItemBox.instance.gameObject.activeSelf )
					{
						UI_ForgeItemBox.instance.btn_in_equip_enchant_socket.btn_enable = false;
						UI_ForgeItemBox.instance.frame_in_equip_enchant_socket.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
					}
				}
				else if( UI_Inventory.instance.gameObject.activeSelf )
				{
					UI_Inventory.instance.btn_in_desc_enchant.btn_enable = true;
					UI_Inventory.instance.frame_in_desc_enchant.SetShader(Shader.Find("DSCommon/UI/Basic"));
				}
				else if( UI_ForgeItemBox.instance.gameObject.activeSelf )
				{
					UI_ForgeItemBox.instance.btn_in_equip_enchant_socket.btn_enable = true;
					UI_ForgeItemBox.instance.frame_in_equip_enchant_socket.SetShader(Shader.Find("DSCommon/UI/Basic"));
				}
				
				// change option
				if( down_icon.game_item.GetSeasonId() == 100100  )
				{
					// The change-option button is disabled for stones whose season id is 100100
					// and re-enabled for every other season.
					if( UI_Inventory.instance.gameObject.activeSelf )
					{
						UI_Inventory.instance.frame_btn_in_change.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
						UI_Inventory.instance.btn_in_desc_change_op.btn_enable = false;
					}
					else
					if( UI_ForgeItemBox.instance.gameObject.activeSelf )
					{
						UI_ForgeItemBox.instance.frame_btn_in_change_op.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
						UI_ForgeItemBox.instance.btn_in_equip_change_op.btn_enable = false;
					}
				}
				else
				if( UI_Inventory.instance.gameObject.activeSelf )
				{
					UI_Inventory.instance.frame_btn_in_change.SetShader(Shader.Find("DSCommon/UI/Basic"));
					UI_Inventory.instance.btn_in_desc_change_op.btn_enable = true;
				}
				else
				if( UI_ForgeItemBox.instance.gameObject.activeSelf )
				{
					UI_ForgeItemBox.instance.frame_btn_in_change_op.SetShader(Shader.Find("DSCommon/UI/Basic"));
					UI_ForgeItemBox.instance.btn_in_equip_change_op.btn_enable = true;
				}
				
				
				// While UI_Enchant holds an equipment item, the forge's change-option and
				// enchant-socket buttons are hidden entirely.
				if( UI_Enchant.instance != null && UI_Enchant.instance.IsSetEquipmentItem() == true )
				{
					UI_ForgeItemBox.instance.btn_in_equip_change_op.gameObject.SetActive(false);
					UI_ForgeItemBox.instance.btn_in_equip_enchant_socket.gameObject.SetActive(false);
				}
				else
				{
					UI_ForgeItemBox.instance.btn_in_equip_change_op.gameObject.SetActive(true);
					UI_ForgeItemBox.instance.btn_in_equip_enchant_socket.gameObject.SetActive(true);
				}
				
				// The detail view keeps the current scroll position. Closing it forces scroll to
				// top again.
				cur_item.owner.owner.SetForceScrollToTop(false);
			}
			else
			{
				Setup( cur_item.game_item );

				cur_item.owner.AttachDesc(this);
				// The smith menu comes back unless UI_Enchant holds an equipment item.
				if( UI_Enchant.instance != null && UI_Enchant.instance.IsSetEquipmentItem() == true )
				{
					ShowSmithMenu( false );
				}
				else
				{
					ShowSmithMenu( true );
				}
				if( root_op_btns!=null )
				{
					root_op_btns.gameObject.SetActive( true );
				}
				
				cur_item.owner.owner.SetForceScrollToTop(true);
			}
		}
		
		
		private void SetSocketStoneTooltip( bool equip_stone )
		{
			// For a stone in an open socket, the tooltip shows its name, season, grade and up to
			// three option descriptions. For a locked socket, the name and season labels are
			// hidden and only the localized lock message is shown.
			if( equip_stone )
			{
				tooltip_name.gameObject.SetActive(true);
				tooltip_season.gameObject.SetActive(true);
				tooltip_name.SetText( down_icon.game_item.GetName() );
				tooltip_season.SetText( RefGameText.GetName(down_icon.game_item.GetSeasonId()) );
				if( tooltip_grade!=null )
				{
					tooltip_grade.SetText( down_icon.game_item.GetItemGradeName() );
				}
				
				// option
				System.Collections.Generic.List<TextLabel.TextBlock> option_text_list 
					= new System.Collections.Generic.List<TextLabel.TextBlock>();
				for( int i=1; i<=3; i++ )
				{
					GameItemOption opt = down_icon.game_item.GetItemOption(i);
					if( opt==null )
					{
						continue;
					}
					
					TextLabel.TextBlock[] tb = opt.GetOptionDesc( 
					(short)down_icon.game_item.EnchantedLevel, true );
					foreach( TextLabel.TextBlock t in tb )
					{
						option_text_list.Add(t);
					}
					
					TextLabel.TextBlock line = new TextLabel.TextBlock();
					line.text = "\n";
					option_text_list.Add(line);
				}
					
				tooltip_info.SetTextBlocks( option_text_list.ToArray() );
			}
			else
			{
				tooltip_name.gameObject.SetActive(false);
				tooltip_season.gameObject.SetActive(false);
				tooltip_info.SetText( MultiLangTable.GetString("SOCKET_ITEM_LOCK_SLOT_TOOLTIP") );
			}
		}
	}
}
