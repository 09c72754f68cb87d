/*
 * Sends energy to a list of friends one at a time, driven by Update. Show stores the list and
 * resets the position. Each frame, while the state is Ready, ProcessSendReq either starts a send
 * to the current friend and switches to Waiting, or skips a friend who cannot receive energy.
 * SetComplete, called when a send finishes or from the OK button, shows the friend's name,
 * advances the position and returns to Ready. SetStop halts the loop, and reaching the end of the
 * list hides the popup.
 */
using UnityEngine;
using TelteLor;
using TelteLor.MiniJSON;
using GarriNex.MainUI;
using TelteLor.UI;
using GarriNex.SNS;
using GarriNex.Popup;

namespace GarriNex.Popup
{
	public class UI_Popup_SendEnergyAll : PopupPanel
	{
		/// <summary>
		/// Ready lets Update start the next send, Waiting blocks it until SetComplete, and Stop
		/// ends the loop.
		/// </summary>
		public enum Send_State
		{
			Ready = 0,
			Waiting = 1,
			Complete = 2,
			Stop = 3,
		}
		public static UI_Popup_SendEnergyAll instance;
		public ButtonControl btn_ok;
		
		public TextLabel title;
		public TextLabel desc;
		
		/// <summary>
		/// Show sets this before it activates the object, and ProcessSendReq reads its Length every
		/// frame.
		/// </summary>
		ScrollBoardItem[] send_list = null;
		
		UI_FriendInfo_Item selected_item;
		int cur_pos;
		
		Send_State send_state;
		
		void InitSingleton()
		{
			instance = this;
			gameObject.SetActive(false);
			btn_ok.SetCallback(gameObject, "OnBtnOK");
		}
		
		public void Show(ScrollBoardItem[] friend_list)
		{
			send_list = friend_list;
			cur_pos = 0;
			send_state = Send_State.Ready;
			
			InputModule.LayerUp();
			BaseControl.SetInputLayer(transform, InputModule.layer);
			
			desc.SetText(string.Empty);
			
			gameObject.SetActive(true);
			btn_ok.gameObject.SetActive(false);
			FadeIn();
		}
		
		void Hide()
		{	
			InputModule.LayerDown();
			FadeOut();
		}
		
		void OnFadeEnd( bool is_fade_out)
		{
			if (is_fade_out)
			{
				gameObject.SetActive(false);
			}
		}
		
		void OnBtnOK(ButtonControl b)
		{
			SetComplete();
			btn_ok.gameObject.SetActive(false);
		}
		
		public override void Update()
		{
			base.Update();
			ProcessSendReq();
		}
		
		void ProcessSendReq()
		{
			// Example with three friends where the second cannot receive: one frame sends to
			// friend 0 and waits, and SetComplete moves to 1. A later frame skips 1 and moves to
			// 2. After that send completes, cur_pos reaches 3 and the popup hides.
			if( send_list.Length > 0 && cur_pos < send_list.Length && send_state == Send_State.Ready )
			{
				selected_item = (UI_FriendInfo_Item)send_list[cur_pos];
				
				if( selected_item.pc_data.CanSendEnergy )
				{
					send_state = Send_State.Waiting;
					selected_item.SetAutoSendMode();
					send_list[cur_pos].SendMessage("SendEnergy");
				}
				else
				{
					cur_pos++;
					if( send_list.Length <= cur_pos )
					{
						Hide();
					}
				}
			}
		}

		public void SetDesc(string str_desc, bool show_confirm_btn)
		{
			desc.SetText(str_desc);
			
			if(show_confirm_btn)
			{
				btn_ok.gameObject.SetActive(true);
			}
			else
			{
				btn_ok.gameObject.SetActive(false);
			}
		}


		public void SetComplete()
		{
			// The app friend's nickname is preferred; otherwise the name from the friend's game
			// data is shown.
			GarriNex.SNS.SNSFriend sns_friend = GarriNex.SNS.SNSFriends.GetAppFriend(selected_item.pc_data.AccountId);
			string _desc = null;

			if( sns_friend != null )
			{
				_desc = string.Format(MultiLangTable.GetString("POPUP_FRIENDS_SEND_ENERGY"), sns_friend.GetNickname());
			}
			else
			{
				_desc = string.Format(MultiLangTable.GetString("POPUP_FRIENDS_SEND_ENERGY"), selected_item.pc_data.Name);
			}
			desc.SetText(_desc);

			cur_pos++;
			
			send_state = Send_State.Ready;
			if( send_list.Length <= cur_pos )
			{
				Hide();
			}
		}
		
		public void SetStop()
		{
			send_state = Send_State.Stop;
			Hide();
		}
	}
}
