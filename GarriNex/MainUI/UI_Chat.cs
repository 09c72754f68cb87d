/*
 * Runs the chat window. Messages from the sibling UI_Chat_Client are queued by a callback and
 * drained once per frame in Update. Each one becomes a line on chat_board and a short-lived mini
 * message strip. Touch input on the input collider opens the on-screen keyboard, or the editor
 * text control. When the keyboard finishes, number_pad decides whether the text is sent as chat or
 * used as a channel number. OnBtnPlus opens the expanded root window and HideChatWnd closes it;
 * they raise and lower the input layer as a pair. The collapsed line group shows the mini message,
 * which can be tapped for summoned guardians.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GarriNex.SandBox;

namespace GarriNex.MainUI
{
[RequireComponent(typeof(UI_Chat_Client))]
public class UI_Chat : TelteLor.UI.BaseControl
{
	static public UI_Chat instance;

	public int input_char_limit = 80;

	public Vector3 main_ui_pos = Vector3.zero;
	public Vector3 field_ui_pos = Vector3.zero;
	public Vector3 field_ui_challenge = Vector3.zero;

	public TelteLor.UI.ButtonControl	btn_send;
	public TelteLor.UI.ButtonControl	btn_plus;
	public TelteLor.UI.ButtonControl	btn_minus;
	public UI_Chat_Board				chat_board;
	public int							input_layer;
	public TelteLor.UI.TextLabel		input_text;
	public TelteLor.UI.TextLabel		title_channel;
	public Transform					root;
	public Transform					line_group;
	public Collider						col_input;
	public Texture[]					icon_char;
	public Texture[]					frame_chat_board;

	public TelteLor.UI.Clipper			input_clipper;
	public TelteLor.UI.FrameBoard		mini_msg_board;
	public TelteLor.UI.MeshSprite		mini_msg_icon;
	public TelteLor.UI.TextLabel		mini_msg_text;
	public TelteLor.Scene.CameraAlignAnchor camera_align;
	PlayerCharacter	pc_data = null;
	UI_Chat_Client	chat_client = null;
	bool			touch_down = false;

	TouchScreenKeyboard keyboard;
	TelteLor.UI.TextInputControl input_ctrl;
	bool number_pad = false;

	/// <summary>
	/// Sets up the singleton and starts hidden. Buttons are bound by method name, so renaming
	/// OnBtnChangeChannel, OnBtnPlus or OnBtnMinus breaks them silently. The send button is bound
	/// to OnBtnChangeChannel.
	/// </summary>
	void InitSingleton()
	{
		instance = this;
		gameObject.SetActive(false);

		btn_send.SetCallback(gameObject, "OnBtnChangeChannel");
		btn_plus.SetCallback(gameObject, "OnBtnPlus");
		btn_minus.SetCallback(gameObject, "OnBtnMinus");
		root.gameObject.SetActive(false);

		chat_board.Init();
		chat_client = GetComponent<UI_Chat_Client>();
		// Incoming messages are only queued here; ProcessMessages in Update turns them into UI, so
		// board changes happen inside the frame loop.
		chat_client.SetMessageHandle(EnqueueMessage);

	}

	/// <summary>
	/// In the editor, typing goes through TextInputControl because the on-device
	/// TouchScreenKeyboard path is skipped in every editor branch.
	/// </summary>
	void Start()
	{
		if(Application.isEditor)
		{
			input_ctrl = input_text.GetComponent<TelteLor.UI.TextInputControl>();
			input_ctrl.enabled = true;
		}

		mini_msg_board.gameObject.SetActive(false);
		mini_msg_icon.gameObject.SetActive(false);
		mini_msg_text.gameObject.SetActive(false);

		gameObject.tag = "MultiLanguage";
	}

	void RefreshMultiLanguage()
	{
		// connected_channel is -1 until an enter_game_channel message arrives, so a refresh before
		// that shows -1 in the title.
		title_channel.SetText(string.Format(TelteLor.UI.MultiLangTable.GetString("CHAT_MESSAGE_CHANNEL_TITLE"), connected_channel));
	}

	public void ShowLineGroup(bool b)
	{
		// The line group shows only when asked to and the expanded root is closed; for example, b
		// true with root open still hides it.
		if (b)
		{
			if (root.gameObject.activeSelf)
			{
				line_group.gameObject.SetActive(false);
			}
			else
			{
				line_group.gameObject.SetActive(true);
			}
		}
		else
		{
			line_group.gameObject.SetActive(false);
		}
	}

	public override void SetInputLayer(int layer)
	{
		input_layer = layer;
	}

	public override void EnableControl(bool b)
	{
	}

	public void Check_n_Connect()
	{
		chat_client.Check_n_Connect();
	}

	/// <summary>
	/// touch_down holds press state so that one press opens the keyboard once. A release must be
	/// seen before another press counts.
	/// </summary>
	void ProcessInput()
	{
		if (touch_down == false)
		{
			TelteLor.TouchData touch = TelteLor.InputModule.SingleTouchDown();
			if (touch != null)
			{
				Collider hit_col = TelteLor.InputModule.HitCollider(touch.pos);
				if (hit_col == col_input)
				{
					if (Application.isEditor)
					{
						input_ctrl.SetText(string.Empty);
					}
					else
					{
						input_text.SetText(string.Empty);
						// Clearing number_pad routes the finished text to InputChatString instead
						// of ChangeChannel.
						keyboard = TouchScreenKeyboard.Open(string.Empty, TouchScreenKeyboardType.Default);
						number_pad = false;
					}
				}
				touch_down = true;
			}
		}
		if (touch_down == true)
		{
			TelteLor.TouchData touch = TelteLor.InputModule.SingleTouchUp();
			if (touch != null)
			{
				touch_down = false;
			}
		}
		// The keyboard is polled every frame. Cancel clears the field, done dispatches and drops
		// the keyboard, and otherwise the typed text is mirrored into input_text.
		if (keyboard != null)
		{
			if (keyboard.wasCanceled == true)
			{
				input_text.SetText(string.Empty);
				keyboard = null;
			}
			else if (keyboard.done == true)
			{
				if(number_pad)
				{
					ChangeChannel(keyboard.text);
				}
				else
				{
					InputChatString();
				}
				keyboard = null;
			}
			else
			{
				input_text.SetText(keyboard.text);
			}
		}
	}

	void Update()
	{
		if (root.gameObject.activeSelf == true)
		{
			ProcessInput();
		}
		else
		{
			if (touch_down == false)
			{
				TelteLor.TouchData touch = TelteLor.InputModule.SingleTouchDown();
				if (touch != null)
				{
					touch_down = true;
				}
			}
			if (touch_down == true)
			{
				TelteLor.TouchData touch = TelteLor.InputModule.SingleTouchUp();
				if (touch != null)
				{
					touch_down = false;

					Collider hit_col = TelteLor.InputModule.HitCollider(touch.pos);
					if (hit_col != null && hit_col == line_collider)
					{
						// A nonzero id means the visible mini message is a guardian announcement,
						// so the tap opens that guardian's owner info.
						if(summoned_guardian_ref_id != 0)
						{
							UI_OtherUserInfo.instance.Show();
							UI_OtherUserInfo.instance.LoadUserGuardianSummoned(summoned_guardian_ref_id);
						}
					}
				}
			}
		}

		// next_hide_msg_time starts at 0, so the mini message parts are kept hidden every frame
		// until SetMiniMessage pushes the time 5 seconds ahead.
		if(Time.time > next_hide_msg_time)
		{
			mini_msg_board.gameObject.SetActive(false);
			mini_msg_icon.gameObject.SetActive(false);
			mini_msg_text.gameObject.SetActive(false);

			if(line_collider != null)
			{
				// Removes the collider added by SetMiniMessage, so an expired message can no
				// longer be tapped.
				Destroy(mini_msg_board.gameObject.GetComponent("BoxCollider"));
				line_collider = null;
			}
		}
		// pc_data is looked up lazily from whichever scene controller exists, town first.
		// InputChatString and the local_chat branch both depend on it being set.
		if (pc_data == null)
		{
			if (MainUI.MainControl.instance != null)
			{
				pc_data = MainUI.MainControl.instance.GetCharModel().char_data;
			}
			else if (Field.FieldControl.instance != null)
			{
				pc_data = Field.FieldControl.instance.GetPC().char_data;
			}
		}

		ProcessMessages();
	}

	/// <summary>
	/// On device this opens a number pad and flags number_pad so the result goes to ChangeChannel.
	/// In the editor it steps straight to the next channel.
	/// </summary>
	void OnBtnChangeChannel(TelteLor.UI.ButtonControl b)
	{
		if (Application.isEditor)
		{
			ChangeChannel(string.Empty);
		}
		else
		{
			keyboard = TouchScreenKeyboard.Open(string.Empty, TouchScreenKeyboardType.NumberPad);
			number_pad = true;
		}
	}

	void ChangeChannel(string key_text)
	{
		// The editor ignores key_text and requests the current channel plus one.
		if (Application.isEditor)
		{
			chat_client.TryToChangeChannel(chat_client.GetCurrentChannel() + 1);
			input_text.SetText(string.Empty);
			return;
		}

		int number = 0;
		if(int.TryParse(key_text, out number))
		{
			// Only channels 1 to 999 are requested. For example, "25" asks for channel 25, while
			// "0", "1000" or "abc" raise the alert.
			if(number <= 0 || number >= 1000)
			{
				Popup.UI_Popup.Spawn_CommonAlert(TelteLor.UI.MultiLangTable.GetString("CHAT_POPUP_INPUT_CHANNEL_NUMBER"));
			}
			else
			{
				chat_client.TryToChangeChannel(number);
			}
		}
		else
		{
			Popup.UI_Popup.Spawn_CommonAlert(TelteLor.UI.MultiLangTable.GetString("CHAT_POPUP_INPUT_CHANNEL_NUMBER"));
		}

		// The field is cleared whether or not the channel request was made.
		input_text.SetText(string.Empty);
	}

	/// <summary>
	/// Returns true as soon as any key of either slang table occurs as a substring of chat,
	/// checking the common table first. string.Contains is an ordinal, case-sensitive match.
	/// </summary>
	bool HaveSlangString(string chat)
	{
		var slang_common_dic	= RefSlangCommon.GetInstance()._table_data;
		var slang_global_dic	= RefSlangCommunity.GetInstance()._table_data;
		foreach (var pair in slang_common_dic)
		{
			if (chat.Contains(pair.Key))
			{
				return true;
			}
		}
		foreach (var pair in slang_global_dic)
		{
			if (chat.Contains(pair.Key))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The message is not added to the board here. It appears when the server's local_chat
	/// notification comes back with this player's name as sender.
	/// </summary>
	void InputChatString()
	{
		if (pc_data == null || input_text.text.Trim().Length == 0)
			return;

		string chat_string = input_text.text;

		// Text is cut to input_char_limit before the slang check. For example, 95 characters with
		// a limit of 80 sends the first 80, and only those are checked.
		if (chat_string.Length > input_char_limit)
		{
			chat_string = chat_string.Substring(0, input_char_limit);
		}

		if (HaveSlangString(chat_string))
		{
			Popup.UI_Popup.Spawn_CommonAlert(TelteLor.UI.MultiLangTable.GetString("POPUP_CHAT_HAVE_SLANG_MESSAGE"));
			// Returning before the clear leaves the rejected text in the input field.
			return;
		}

		chat_client.SendChatMessage(chat_string);

		// The analytics event records the sent text with the scene label from GetCurrentBattle.
		var event_desc = EventDescBuilder_Chat.Chat(chat_string, GetCurrentBattle());
		UserDataAnalyzer.GetInstance().LogEvent(GarriNexSandBox.instance.GetGameUserInfo(), event_desc);

		input_text.SetText(string.Empty);
	}

	/// <summary>
	/// The town takes precedence over the field. A field in an unlisted mode, or neither scene,
	/// yields the literal string "null".
	/// </summary>
	public string GetCurrentBattle()
	{
		if (MainControl.instance != null)
		{
			return "town";
		}
		else if (Field.FieldControl.instance != null)
		{
			switch (Field.FieldControl.instance.GetBattleMode())
			{
				case SandBox.FieldBattleMode.Normal:
					return "field";
				case SandBox.FieldBattleMode.Event:
					return "special";
				case SandBox.FieldBattleMode.Challenge:
					return "challenge";
				case SandBox.FieldBattleMode.PVP:
					return "pvp";
				default:
					break;
			}
		}

		return "null";
	}

	/// <summary>
	/// Filled by the chat client callback and emptied by ProcessMessages each frame.
	/// </summary>
	Queue<TelteLor.MiniJSON.JsonDic> message_queue = new Queue<TelteLor.MiniJSON.JsonDic>();
	int connected_channel = -1;

	void EnqueueMessage(TelteLor.MiniJSON.JsonDic dic_message)
	{
		message_queue.Enqueue(dic_message);
	}

	void ProcessMessages()
	{
		// The count is taken first, so messages enqueued while processing wait for the next frame
		// instead of extending this loop.
		int count = message_queue.Count;
		for (int i = 0; i < count; ++i)
		{
			var msg = message_queue.Dequeue();
			if (msg != null)
			{
				ProcessMessage(msg);
			}
		}
	}

	void ProcessMessage(TelteLor.MiniJSON.JsonDic dic_message)
	{
		// Messages missing either type or sub_type are dropped without a warning.
		if (dic_message.ContainsKey("type") == false || dic_message.ContainsKey("sub_type") == false)
			return;

		string msg_type = dic_message.GetString("type");
		string sub_msg_type = dic_message.GetString("sub_type");

		if (msg_type == "system_notify")
		{
			if (sub_msg_type == "enter_game_channel")
			{
				// The channel id from the server becomes the value shown by both the title and
				// RefreshMultiLanguage.
				connected_channel = dic_message.GetInt("game_channel_id");
				chat_board.AddItem(UI_Chat_Item.CHAT_SYSTEM, string.Empty, string.Format("^C{0}", string.Format(TelteLor.UI.MultiLangTable.GetString("CHAT_MESSAGE_ENTER_GAME_CHANNEL"), connected_channel)), 0, 0, null, null);
				title_channel.SetText(string.Format(TelteLor.UI.MultiLangTable.GetString("CHAT_MESSAGE_CHANNEL_TITLE"), connected_channel));
			}
			else if (sub_msg_type == "enter_game_channel_others")
			{
			}
			else if (sub_msg_type == "leave_game_channel_others")
			{
			}
			else if (sub_msg_type == "client_system")
			{
				
			}
			else
			{
				Debug.LogWarning("unknown sub_type :" + msg_type + " : " + sub_msg_type);
			}
		}
		else if (msg_type == "system_ack")
		{
			if (sub_msg_type == "change_game_channel")
			{
				if (dic_message.ContainsKey("result") == true)
				{
					string result = dic_message.GetString("result");
					if (result == "error")
					{
						// error_msg is tried as a localization key. When the lookup yields
						// different text, that text is shown; otherwise the raw error_msg is
						// shown.
						string error_msg = dic_message.GetString("error_msg");
						string str = TelteLor.UI.MultiLangTable.GetString(error_msg);
						if(str != error_msg)
						{
							chat_board.AddItem(UI_Chat_Item.CHAT_SYSTEM, string.Empty, str, 0, 0, null, null);
						}
						else
						{
							chat_board.AddItem(UI_Chat_Item.CHAT_SYSTEM, string.Empty, error_msg, 0, 0, null, null);
						}
					}
				}
			}
		}
		else if(msg_type == "chat_notify")
		{
			if (sub_msg_type == "local_chat")
			{
				string account_id	= dic_message.GetString("account_id");
				string account_type = dic_message.GetString("account_type");
				string sender_name	= dic_message.GetString("sender");
				string str_message	= dic_message.GetString("msg");
				byte class_type		= (byte) dic_message.GetInt("class_type");
				// The player's own echoed message is recognized by comparing sender names. The
				// board uses pc_data.Class, while the mini message uses class_type from the
				// message.
				if (sender_name == pc_data.Name)
				{
					chat_board.AddItem(UI_Chat_Item.CHAT_ME, string.Empty, str_message, pc_data.Class, 0, null, null);
					SetMiniMessage(class_type, string.Empty, str_message, UI_Chat_Item.CHAT_ME, 0);
				}
				else
				{
					// Other players' messages that contain slang are dropped entirely, with an
					// alert instead of a board line or mini message.
					if(HaveSlangString(str_message))
					{
						Popup.UI_Popup.Spawn_CommonAlert(TelteLor.UI.MultiLangTable.GetString("POPUP_CHAT_HAVE_SLANG_MESSAGE"));
						return;
					}
					
					chat_board.AddItem(UI_Chat_Item.CHAT_OTHERS, sender_name, str_message, class_type, 0, account_id, account_type);
					SetMiniMessage(class_type, sender_name, str_message, UI_Chat_Item.CHAT_OTHERS, 0);
				}
			}
			else if (sub_msg_type == "notice")
			{
				string str_message = dic_message.GetString("msg");
				chat_board.AddItem(UI_Chat_Item.CHAT_NOTICE, string.Empty, str_message, 0, 0, null, null);
				SetMiniMessage(0, string.Empty, str_message, UI_Chat_Item.CHAT_NOTICE, 0);
			}
			else if (sub_msg_type == "notice_for_inspection")
			{
				Debug.LogWarning("notice_for_inspection");
				
				string str_message = dic_message.GetString("msg");
				chat_board.AddItem(UI_Chat_Item.CHAT_NOTICE, string.Empty, str_message, 0, 0, null, null);
				SetMiniMessage(0, string.Empty, str_message, UI_Chat_Item.CHAT_NOTICE, 0);

				// Inspection notices are shown on the board and mini message and also pushed to
				// the notice popup.
				Popup.UI_Popup_Notice.instance.PushNotice(str_message);
			}
			else if (sub_msg_type == "notify_type_summon_guardian")
			{
				string account_id	= dic_message.GetString("account_id");
				string account_type = dic_message.GetString("account_type");
				string owner		= dic_message.GetString("owner");
				int ref_id			= dic_message.GetInt("ref_id");
				// The four guardian sub-types below share this flow and differ only in the format
				// key. The grade picks a localized key; for example, grade 5 gives
				// GUARDIAN_GRADE_INFO_STAR_5. Passing ref_id on lets the mini message become
				// tappable.
				RefGuardian.RefGuardian_Record rec = RefGuardian.GetInstance()._table_data[ref_id];
				
				string str_message = string.Format(TelteLor.UI.MultiLangTable.GetString("CHAT_MESSAGE_GET_GUARDIAN"),
				                                   owner,
				                                   TelteLor.UI.MultiLangTable.GetString(string.Format("GUARDIAN_GRADE_INFO_STAR_{0}", rec.grade)),
				                                   RefGameText.GetName(ref_id)
				                                   );
				chat_board.AddItem(UI_Chat_Item.CHAT_SUMMMONED_GUARDIAN, string.Empty, str_message, 0, ref_id, account_id, account_type);
				SetMiniMessage(0, string.Empty, str_message, UI_Chat_Item.CHAT_SUMMMONED_GUARDIAN, ref_id);
			}
			else if (sub_msg_type == "notify_type_summon_guardian_by_summon_stone")
			{
				string account_id	= dic_message.GetString("account_id");
				string account_type = dic_message.GetString("account_type");
				string owner		= dic_message.GetString("owner");
				int ref_id			= dic_message.GetInt("ref_id");
				RefGuardian.RefGuardian_Record rec = RefGuardian.GetInstance()._table_data[ref_id];
				
				string str_message = string.Format(TelteLor.UI.MultiLangTable.GetString("CHAT_MESSAGE_GET_GUARDIAN_BY_SUMMON_STONE"),
				                                   owner,
				                                   TelteLor.UI.MultiLangTable.GetString(string.Format("GUARDIAN_GRADE_INFO_STAR_{0}", rec.grade)),
				                                   RefGameText.GetName(ref_id)
				                                   );
				chat_board.AddItem(UI_Chat_Item.CHAT_SUMMMONED_GUARDIAN, string.Empty, str_message, 0, ref_id, account_id, account_type);
				SetMiniMessage(0, string.Empty, str_message, UI_Chat_Item.CHAT_SUMMMONED_GUARDIAN, ref_id);
			}
			else if (sub_msg_type == "notify_type_fuse_guardian")
			{
				string account_id	= dic_message.GetString("account_id");
				string account_type = dic_message.GetString("account_type");
				string owner		= dic_message.GetString("owner");
				int ref_id			= dic_message.GetInt("ref_id");
				RefGuardian.RefGuardian_Record rec = RefGuardian.GetInstance()._table_data[ref_id];
				
				string str_message = string.Format(TelteLor.UI.MultiLangTable.GetString("CHAT_MESSAGE_GET_GUARDIAN_TRADE"),
				                                   owner,
				                                   TelteLor.UI.MultiLangTable.GetString(string.Format("GUARDIAN_GRADE_INFO_STAR_{0}", rec.grade)),
				                                   RefGameText.GetName(ref_id)
				                                   );
				chat_board.AddItem(UI_Chat_Item.CHAT_SUMMMONED_GUARDIAN, string.Empty, str_message, 0, ref_id, account_id, account_type);
				SetMiniMessage(0, string.Empty, str_message, UI_Chat_Item.CHAT_SUMMMONED_GUARDIAN, ref_id);
			}
			else if (sub_msg_type == "notify_type_fuse_guardian_again")
			{
				string account_id	= dic_message.GetString("account_id");
				string account_type = dic_message.GetString("account_type");
				string owner		= dic_message.GetString("owner");
				int ref_id			= dic_message.GetInt("ref_id");
				RefGuardian.RefGuardian_Record rec = RefGuardian.GetInstance()._table_data[ref_id];
				
				string str_message = string.Format(TelteLor.UI.MultiLangTable.GetString("CHAT_MESSAGE_GET_GUARDIAN_BY_SUMMON_AGAIN"),
				                                   owner,
				                                   TelteLor.UI.MultiLangTable.GetString(string.Format("GUARDIAN_GRADE_INFO_STAR_{0}", rec.grade)),
				                                   RefGameText.GetName(ref_id)
				                                   );
				chat_board.AddItem(UI_Chat_Item.CHAT_SUMMMONED_GUARDIAN, string.Empty, str_message, 0, ref_id, account_id, account_type);
				SetMiniMessage(0, string.Empty, str_message, UI_Chat_Item.CHAT_SUMMMONED_GUARDIAN, ref_id);
			}
			else if (sub_msg_type == "notify_type_combine_guardian")
			{
				string account_id	= dic_message.GetString("account_id");
				string account_type = dic_message.GetString("account_type");
				string owner		= dic_message.GetString("owner");
				int ref_id			= dic_message.GetInt("ref_id");
				RefGuardian.RefGuardian_Record rec = RefGuardian.GetInstance()._table_data[ref_id];
				
				string str_message = string.Format(TelteLor.UI.MultiLangTable.GetString("CHAT_MESSAGE_GET_GUARDIAN_BY_COMBINE"),
				                                   owner,
				                                   TelteLor.UI.MultiLangTable.GetString(string.Format("GUARDIAN_GRADE_INFO_STAR_{0}", rec.grade)),
				                                   RefGameText.GetName(ref_id)
				                                   );
				chat_board.AddItem(UI_Chat_Item.CHAT_SUMMMONED_GUARDIAN, string.Empty, str_message, 0, ref_id, account_id, account_type);
				SetMiniMessage(0, string.Empty, str_message, UI_Chat_Item.CHAT_SUMMMONED_GUARDIAN, ref_id);
			}
			else
			{
				Debug.LogWarning("unknown sub_type :" + msg_type + " : " + sub_msg_type);
			}
		}
	}

	/// <summary>
	/// Set on every SetMiniMessage call; nonzero only while the current mini message refers to a
	/// guardian.
	/// </summary>
	int summoned_guardian_ref_id = 0;

	/// <summary>
	/// Shows one message in the collapsed strip for 5 seconds, replacing the previous one and its
	/// collider.
	/// </summary>
	public void SetMiniMessage(byte pc_class, string user_name, string str, byte chat_type, int ref_guardian_id = 0)
	{
		TelteLor.UI.TextLabel.TextBlock[] text_block = null;

		if(line_collider != null)
		{
			Destroy(mini_msg_board.gameObject.GetComponent("BoxCollider"));
			line_collider = null;
		}

		summoned_guardian_ref_id = ref_guardian_id;
		if (pc_class > 0)
		{
			// Class numbers are 1-based; for example, class 2 uses icon_char[1].
			mini_msg_icon.SetTexture(icon_char[pc_class-1]);
			if (user_name.Length > 0)
			{
				// Messages with a sender name use frame 1 with a colored name prefix; nameless
				// ones use frame 0.
				text_block = TelteLor.UI.TextLabel.MakeTextBlocks(string.Format("^8[{0}] ^1{1}", user_name, str));
				mini_msg_board.SetTexture(frame_chat_board[1]);
			}
			else
			{
				text_block = TelteLor.UI.TextLabel.MakeTextBlocks(string.Format("^0{0}", str));
				mini_msg_board.SetTexture(frame_chat_board[0]);
			}
			mini_msg_text.SetTextBlocks(text_block);
		}
		else
		{
			// Classless messages use icon 3, and chat_type doubles as a frame index. Out-of-range
			// types keep whatever frame was set before.
			mini_msg_icon.SetTexture(icon_char[3]);
			text_block = TelteLor.UI.TextLabel.MakeTextBlocks(string.Format("^0{0}", str));
			mini_msg_text.SetTextBlocks(text_block);

			if (chat_type < frame_chat_board.Length)
			{
				mini_msg_board.SetTexture(frame_chat_board[chat_type]);
			}
		}
		
		mini_msg_text.MakeLetters();		
		// Width grows with the longest line. For example, a max line size of 100 gives 1 + 100 ×
		// 0.014 = 2.4, while the height stays as it is.
		float size_x = 1f + mini_msg_text.GetMaxLineSize()*0.014f;

		float size_y = mini_msg_board.size.y;

		int line_counts = TelteLor.UI.TextLabel.CalcTextBlockLineCounts(text_block);
		// Text that would wrap is shortened with an ellipsis to keep the strip to one line.
		if (line_counts > 1)
		{
			mini_msg_text.SetTextEllipsis();
		}

		mini_msg_board.gameObject.SetActive(true);
		mini_msg_icon.gameObject.SetActive(true);
		mini_msg_text.gameObject.SetActive(true);
		next_hide_msg_time = Time.time + 5.0f;

		mini_msg_board.SetSize(new Vector2(size_x, size_y));

		// A tap target is added only for guardian messages and only in the town. Its center at
		// half its size makes the box span from the board's origin to its full size.
		if(summoned_guardian_ref_id != 0 && MainUI.MainControl.instance != null)
		{
			line_collider = mini_msg_board.gameObject.AddComponent<BoxCollider>();
			line_collider.size = mini_msg_board.size;
			line_collider.center = new Vector2(line_collider.size.x/2.0f, line_collider.size.y/2.0f);
		}
	}

	float next_hide_msg_time = 0f;
	/// <summary>
	/// Non-null only while a tappable guardian mini message is visible. Update and SetMiniMessage
	/// both remove it.
	/// </summary>
	public BoxCollider line_collider;

	void OnBtnPlus(TelteLor.UI.ButtonControl b)
	{
		// While the tutorial is active the window stays closed and a locked-chat popup is shown.
		if(UI_Tutorial.instance.gameObject.activeSelf)
		{
			Popup.UI_Popup.Spawn_ChatLocked_Tutorial();
			return;
		}
		
		line_group.gameObject.SetActive(false);
		root.gameObject.SetActive(true);
		TelteLor.UI.AlphaFader.PushLocalBackButtonDepth(btn_minus);

		// touch_down is reset so a press that began before opening does not block the first tap on
		// the input.
		touch_down = false;
		// The expanded window moves to a new top input layer. HideChatWnd's LayerDown undoes this.
		TelteLor.InputModule.LayerUp();
		TelteLor.UI.BaseControl.SetInputLayer(root, TelteLor.InputModule.layer);
		
		btn_minus.SetInputLayer(-1);
		
		TelteLor.UI.Clipper.Setup_R(input_text.gameObject, input_clipper);
	}

	public void OnBtnMinus(TelteLor.UI.ButtonControl b)
	{
		HideChatWnd();
	}

	/// <summary>
	/// Re-applies the raised layer to root; it only has an effect while the window is open.
	/// </summary>
	public void SetCurrentInputLayerUp()
	{
		if(root.gameObject.activeSelf)
		{
			TelteLor.InputModule.LayerUp();
			TelteLor.UI.BaseControl.SetInputLayer(root, TelteLor.InputModule.layer);
		}
	}

	public void SetCurrentInputLayerDown()
	{
		if(root.gameObject.activeSelf)
		{
			TelteLor.InputModule.LayerDown();
			TelteLor.UI.BaseControl.SetInputLayer(root, TelteLor.InputModule.layer);
		}
	}

	public void HideChatWnd()
	{
		// The open check keeps LayerDown and PopLocalBackButtonDepth paired with OnBtnPlus, so
		// repeated hides do not unbalance the layer stack.
		if (root.gameObject.activeSelf)
		{
			TelteLor.InputModule.LayerDown();
			// The collapsed line group stays hidden while the battle result screen is showing.
			if(Field.UI_BattleResult.instance != null && Field.UI_BattleResult.instance.gameObject.activeSelf)
			{
				line_group.gameObject.SetActive(false);
			}
			else
			{
				line_group.gameObject.SetActive(true);
			}
			root.gameObject.SetActive(false);
			TelteLor.UI.AlphaFader.PopLocalBackButtonDepth(btn_minus);
		}
	}

	public void SetScenePos()
	{
		// Works on the static singleton rather than this. It activates the object and places the
		// line group for the current scene.
		var instance = UI_Chat.instance;
		instance.gameObject.SetActive(true);

		if (Field.FieldControl.instance != null)
		{
			// The challenge position applies only when a battle context exists and the mode is
			// Challenge; other field states use field_ui_pos.
			if(Field.FieldControl.instance.GetBattleContext() != null && Field.FieldControl.instance.GetBattleMode() == FieldBattleMode.Challenge)
			{
				instance.line_group.transform.localPosition = field_ui_challenge;
			}
			else
			{
				instance.line_group.transform.localPosition = field_ui_pos;
			}
		}
		else
		{
			instance.line_group.transform.localPosition = main_ui_pos;
		}
	}
}
}
