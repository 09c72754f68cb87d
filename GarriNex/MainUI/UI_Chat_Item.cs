/*
 * Shows one chat line in a scrolling board. Setup and Setup_NormalType format the name and text
 * with ^-prefixed codes for TextLabel, size the background board from the longest line and the
 * line count, and grow the item's height for multi-line text. A nonzero guardian reference id adds
 * a box collider to the board, and ProcessInput treats a short tap on it as a request to show that
 * guardian. The pc info button opens the sender's character info instead.
 */
using UnityEngine;
using System;
using GarriNex.SandBox;
using TelteLor;
using TelteLor.UI;

namespace GarriNex.MainUI
{
	public class UI_Chat_Item : ScrollBoardItem
	{
		// Message kinds; each also indexes the chat board's source_item prefabs.
		public const byte CHAT_ME = 0;
		public const byte CHAT_OTHERS = 1;
		public const byte CHAT_NOTICE = 2;
		public const byte CHAT_SUMMMONED_GUARDIAN = 3;
		public const byte CHAT_SYSTEM = 4;
		public FrameBoard	board;
		public TextLabel	text_name;
		public TextLabel	text_chat;
		public TextLabel	text_next_line;
		public MeshSprite	icon_char;
		public Transform	pivot;

		public ButtonControl	btn_pc_info;

		/// <summary>
		/// Width limit used only by Setup_NormalType.
		/// </summary>
		public int chat_line_width;

		int		revision_id;
		
		/// <summary>
		/// A press and its release span several frames, so the press is remembered here until the
		/// release arrives.
		/// </summary>
		bool	touch_down = false;
		TouchData	first_touch;
		
		[NonSerialized]
		private int guardian_ref_id;

		[NonSerialized]
		private string account_id;

		[NonSerialized]
		private string account_type;

		void Awake()
		{

		}

		/// <summary>
		/// Puts name and text into one label, with a class icon when class_type is nonzero.
		/// </summary>
		public void Setup( string chat_text , string user_name , byte class_type , int g_ref_id , string a_id , string a_type ) 
		{
			if( btn_pc_info != null )
			{
				btn_pc_info.SetCallback( this.gameObject , "OnBtnPcInfo" );
			}

			account_id = a_id;
			account_type = a_type;

			TextLabel.TextBlock[] text_blocks = null;

			guardian_ref_id = g_ref_id;

			if( text_name != null )
			{
				text_next_line.SetText( string.Empty );
			}

			if( class_type > 0 )
			{
				// class_type counts from 1, so class 1 uses icon_char[0].
				icon_char.SetTexture( UI_Chat.instance.icon_char[ class_type - 1] );

				if( user_name.Length > 0 )
				{
					text_blocks = TextLabel.MakeTextBlocks( string.Format("^8[{0}] ^1{1}",user_name,chat_text) );
				}
				else
				{
					text_blocks = TextLabel.MakeTextBlocks( string.Format("^0{0}",chat_text) );
				}
		
				text_chat.SetTextBlocks(text_blocks);
			}
			else 
			{
				text_blocks = TextLabel.MakeTextBlocks( string.Format("^0{0}",chat_text) );
				text_chat.SetTextBlocks(text_blocks);
			}

			text_chat.MakeLetters();

			// 0.333 is the per-line height unless UI_SpeechList has a value for the current
			// language.
			float default_height = 0.333f;
			if( UI_SpeechList.instance.ref_text_width.Length > (int)MultiLangTable.instance.cur_language )
			{
				default_height = UI_SpeechList.instance.ref_text_width[ (int)MultiLangTable.instance.cur_language ];
			}
			
			// Example: a longest line of 100 gives a board width of 1 + 1.2 = 2.2.
			float size_x = 1f + text_chat.GetMaxLineSize() * 0.012f; 
			float size_y = board.size.y; 
			
			int line_count = TextLabel.CalcTextBlockLineCounts( text_blocks );
			// Example: 3 lines, default height 0.333 and additional_line_height 0 give a board
			// height of 1.999; the item grows by 0.24 and the pivot moves down by 0.24. A single
			// line keeps the board's existing height.
			if( line_count > 1 )
			{
				size_y = 1f + line_count * default_height;
				size_y += line_count * (text_chat.additional_line_height * 0.4f);

				float	adjust_height = text_chat.additional_line_height * 0.08f;
				
				height += line_count * (0.08f + adjust_height);
				target_height = height;
				pivot.transform.localPosition = new Vector3( pivot.transform.localPosition.x , -(line_count * (0.08f + adjust_height)),0 );
			}
			board.SetSize( new Vector2(size_x, size_y) );

			// Only guardian messages get a collider, and ProcessInput does nothing without one.
			if( guardian_ref_id != 0)
			{
				col = board.gameObject.AddComponent<BoxCollider>();
				((BoxCollider)col).size = (Vector3)board.size;
				Vector2 center = new Vector2( board.size.x / 2f , board.size.y / 2f );
				((BoxCollider)col).center = (Vector3)center;
			}
		}

		/// <summary>
		/// Puts the name in its own label. An empty user_name means the local player's own message,
		/// so the name comes from the current character in MainControl or, failing that,
		/// FieldControl.
		/// </summary>
		public void Setup_NormalType( string chat_text , string user_name , int g_ref_id , string a_id , string a_type ) 
		{
			if( btn_pc_info != null )
			{
				btn_pc_info.SetCallback( this.gameObject , "OnBtnPcInfo" );
			}

			account_id = a_id;
			account_type = a_type;

			TextLabel.TextBlock[] text_blocks = null;

			guardian_ref_id = g_ref_id;
			
			if( user_name.Length > 0 )
			{
				text_name.SetText( string.Format( "[{0}]" , user_name ) );
				text_blocks = TextLabel.MakeTextBlocks( string.Format("^0{0}", chat_text ) );
			}
			else
			{
				GarriNex.SandBox.PlayerCharacter pc = null;
				if( MainControl.instance != null )
				{
					pc = MainControl.instance.GetCharModel().char_data;
				}
				else if( GarriNex.Field.FieldControl.instance != null )
				{
					pc = GarriNex.Field.FieldControl.instance.GetMainPC().char_data;
				}
				text_name.SetTextBlocks( TextLabel.MakeTextBlocks( string.Format( "^6[{0}]" , pc.Name ) ) );
				text_blocks = TextLabel.MakeTextBlocks( string.Format("^6{0}", chat_text ) );
			}

			text_chat.SetTextBlocks(text_blocks);
			text_chat.MakeLetters();
			
			int l_name = 0;

			if( l_name > chat_line_width )
			{
				text_chat.max_line_width = chat_line_width - text_name.GetCurLineWidth();
				text_chat.MakeLetters();	
			}

			float default_height = 0.333f;
			if( UI_SpeechList.instance.ref_text_width.Length > (int)MultiLangTable.instance.cur_language )
			{
				default_height = UI_SpeechList.instance.ref_text_width[ (int)MultiLangTable.instance.cur_language ];
			}
			
			float size_x = 1f + text_chat.GetMaxLineSize() * 0.012f; 
			float size_y = board.size.y; 
			
			int line_count = TextLabel.CalcTextBlockLineCounts( text_blocks );
			if( line_count > 1 )
			{
				size_y = 1f + line_count * default_height;
				size_y += line_count * (text_chat.additional_line_height * 0.4f);

				float	adjust_height = text_chat.additional_line_height * 0.08f;

				height += line_count * (0.08f + adjust_height);
				target_height = height;
				pivot.transform.localPosition = new Vector3( pivot.transform.localPosition.x , -(line_count * (0.08f + adjust_height)),0 );
			}
			board.SetSize( new Vector2(size_x, size_y) );
			
			if( guardian_ref_id != 0)
			{
				col = board.gameObject.AddComponent<BoxCollider>();
				((BoxCollider)col).size = (Vector3)board.size;
				Vector2 center = new Vector2( board.size.x / 2f , board.size.y / 2f );
				((BoxCollider)col).center = (Vector3)center;
			}
		}
		
		public void Init()
		{
		}		
		
		/// <summary>
		/// Runs the base board update first, then checks for a tap every frame.
		/// </summary>
		public override void Update()
		{
			base.Update();

			ProcessInput();
		}
		
		private void ProcessInput()
		{
			if( col == null )
				return;

			if( touch_down == false )
			{
				// Remembers where the press began, for the distance test on release.
				TouchData data = InputModule.SingleTouchDown();
				first_touch = data;
				if( data != null )
				{
					touch_down = true;
				}
			}

			if( touch_down == true )
			{
				TouchData data = InputModule.SingleTouchUp();
				if( data != null )
				{
					touch_down = false;

					// A release less than 5 units from the press counts as a tap; a longer move,
					// such as a scroll drag, does not.
					if( Vector2.Distance( data.pos , first_touch.pos ) < 5f )
					{
						Collider collider = InputModule.HitCollider( data.pos );
						if( collider != null &&
							collider == col &&
							guardian_ref_id != 0 )
						{
							// Guardian info opens only while MainControl exists.
							if( MainControl.instance == null )
								return;

							// guardian_ref_id 로 가디언 정보를 불러와 지도록 합니다.
							UI_Chat.instance.HideChatWnd();

							UI_OtherUserInfo.instance.Show();
							UI_OtherUserInfo.instance.LoadUserGuardianSummoned( guardian_ref_id );
						}
					}
				}
			}
		}	

		/// <summary>
		/// Registered by name through SetCallback in both Setup methods.
		/// </summary>
		void OnBtnPcInfo( ButtonControl b  )
		{
			if( MainControl.instance == null )
				return;
			
			if( account_id != null && account_id != null )
			{
				UI_Chat.instance.HideChatWnd();
				
				UI_OtherUserInfo.instance.Show();
				UI_OtherUserInfo.instance.LoadUserCharacter(account_id, account_type, UI_Challenge_DeckInfo.ShowType.Normal ); 
			}
			
		}
	}
}
