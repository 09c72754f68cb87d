/*
 * Shows the player's postbox as a scrollable popup list and lets them claim messages one at a time
 * or all at once. UI_Message rebuilds its list whenever its stored revision differs from the
 * postbox revision, checking on Update while the panel is active. Show resets the revision to -1,
 * so the next check rebuilds the list. Each Show/Hide pair raises and lowers the shared input
 * layer, so the two calls must balance. UI_Message_Detail displays a single message and sends the
 * confirm request for it.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using TelteLor;
using TelteLor.UI;
using TelteLor.Scene;
using TelteLor.MiniJSON;
using GarriNex.SandBox;
using GarriNex.Popup;


namespace GarriNex.MainUI
{
	[RequireComponent(typeof(PopupPanel))]
	public class UI_Message: ScrollBoardControl
	{
		/// <summary>
		/// Assigned in InitSingleton, so it is null until that method has run.
		/// </summary>
		public static UI_Message instance = null;
		public UI_Message_Item item_source;
		public ButtonControl btn_close, btn_getall;
		public Transform loading;
		public UI_ItemSlot[] slots;
		public UI_Message_Detail ui_detail;
		public GameObject alram_obj;
		public bool refresh_message = false;
		
		//texls
		public Texture[] msg_icon_texs;
		public Texture[] board_texs;
		public Texture[] reward_tex;
		
		/////////////////////////////////////////////////////////////////////////////
		private PopupPanel popup_panel;
		private GameUser user;
		private float next_refresh_time;
		
		/// <summary>
		/// -1 never matches a postbox revision, so setting it forces the next Check_n_Refresh to
		/// rebuild the list.
		/// </summary>
		private int revision = -1;
		
		private void InitSingleton()
		{
			instance = this;	// singleton
			popup_panel = GetComponent<PopupPanel>();
			
			// The panel starts hidden and is only made visible through Show.
			gameObject.SetActive(false);
			
			// Callbacks are bound by method name, so renaming OnBtnClose or OnBtnGetAll breaks the
			// buttons without a compile error.
			btn_close.SetCallback(gameObject, "OnBtnClose");
			btn_getall.SetCallback(gameObject, "OnBtnGetAll");
		}
		
		public void Show()
		{
			HideItem(item_source);
			loading.gameObject.SetActive(false);
			// Cleared on every open so that OnBtnClose reloads from the server only when something
			// set this flag during the current session.
			refresh_message = false;		// close 시 message refresh 체크
			revision = -1;
			
			InputModule.LayerUp();
			
			// The panel's controls take the layer just raised, so controls on lower layers stop
			// receiving input while the popup is open.
			BaseControl.SetInputLayer(transform, InputModule.layer);
			
			gameObject.SetActive(true);
			popup_panel.FadeIn();
			
			BgManager.HideMainHud_Bottom();
		}
		
		public void Hide()
		{
			InputModule.LayerDown();
			
			popup_panel.FadeOut();
		}
		
		/// <summary>
		/// Deactivation waits until the fade-out finishes, so the panel stays visible while it
		/// fades.
		/// </summary>
		private void OnFadeEnd(bool is_fade_out)
		{
			if (is_fade_out == true)
			{
				// The tutorial is queued only on close and only when the enchant event has been
				// raised.
				if (UserGameFunction.instance.IsRized(UserGameFunction.EventID.Guardian_CanEnchant))
				{
					//true일 경우 튜토리얼이 실행되도록 함.
					UI_Popup_NewSpecialFuncion.instance.CheckAndPushTutorial();
				}
				
				gameObject.SetActive(false);
			}
		}
		
		private void MakeMessageList()
		{
			List<UI_Message_Item> items_list = new List<UI_Message_Item>();
			
			UserMessage[] messages = GarriNexSandBox.instance.GetGameUserInfo().GetUserPostbox().GetDisplayList();
			foreach (UserMessage m in messages)
			{
				// Expiry is measured against UTC. A message that expires this exact second gives 0
				// seconds and is skipped, as does any earlier time.
				TimeSpan under_date = DateTime.Parse(m.expiration_time) - DateTime.UtcNow;
				if(under_date.TotalSeconds <= 0)
				{
					Debug.LogWarning("User Massage Expired !! , uid : " + m.message_uid);
					continue;
				}
				
				UI_Message_Item item = MakeNewItem();
				
				// Maintenance shares the Update display style, and all currency and item kinds
				// share the reward style. A type outside these cases still gets an item added to
				// the list but without a Setup call.
				switch((GarriNex.SandBox.UserMessage.MessageType)(byte)m.message_type)
				{
				case UserMessage.MessageType.Notice:
					item.Setup(UI_Message_Item.Message_Type.Msg_Notice, m);
					break;
				case UserMessage.MessageType.Update:
					item.Setup(UI_Message_Item.Message_Type.Msg_Update, m);
					break;
				case UserMessage.MessageType.Maintenance:
					item.Setup(UI_Message_Item.Message_Type.Msg_Update, m);
					break;
				case UserMessage.MessageType.Rp:
					item.Setup(UI_Message_Item.Message_Type.Msg_Rp, m);
					break;
				case UserMessage.MessageType.FriendshipPoint:
				case UserMessage.MessageType.BasicCurrency:
				case UserMessage.MessageType.PremiumCurrency:
				case UserMessage.MessageType.RandomBox:
				case UserMessage.MessageType.RefreshLastNode:
				case UserMessage.MessageType.Item:
				case UserMessage.MessageType.Ticket:
				case UserMessage.MessageType.BountyRewardFailed:
				case UserMessage.MessageType.BountyPointRanking:
				case UserMessage.MessageType.SilverMedal:
				case UserMessage.MessageType.GoldMedal:
				case UserMessage.MessageType.PvpRanking:
				case UserMessage.MessageType.EquipItem:
				case UserMessage.MessageType.StaminaReward:
					item.Setup(UI_Message_Item.Message_Type.Msg_Reward, m);
					break;
				}
				
				items_list.Add(item);
			}
			
			// The base class reads the rebuilt items array in PostBuildItemList.
			items = items_list.ToArray();
			PostBuildItemList();
			
			loading.gameObject.gameObject.SetActive(false);
		}
		
		private void InitData()
		{
			Check_n_Refresh();
		}
		
		private UI_Message_Item MakeNewItem()
		{
			GameObject game_object = Pool.Spawn(item_source.transform).gameObject;
			game_object.gameObject.SetActive(true);
			ChildAttachData.AttachToParent(scroll_root, game_object);
			UI_Message_Item item = game_object.GetComponent<UI_Message_Item>();
			item.owner = this;
			
			return item;
		}
		
		public override void Update()
		{
			base.Update();
			
			// Runs every frame but only rebuilds when the revision changed, so the cost is one
			// comparison per frame in the steady state.
			Check_n_Refresh();
		}
		
		
		private void Check_n_Refresh()
		{
			// Example: after Show the local revision is -1 and the postbox revision is 5. They
			// differ, so the list is rebuilt and the local revision becomes 5. Later frames
			// compare 5 with 5 and do nothing until the postbox revision changes.
			if(gameObject.activeSelf && revision != GarriNexSandBox.instance.GetGameUserInfo().GetUserPostbox().revision)
			{
				loading.gameObject.SetActive(true);
				revision = GarriNexSandBox.instance.GetGameUserInfo().GetUserPostbox().revision;
				
				//refresh
				RemoveAllItems();
				MakeMessageList();
			}
		}
		
		public void RemoveItem(UI_Message_Item m)
		{
			base.RemoveItem(m);
			// Adopting the current postbox revision stops the next Update from rebuilding the
			// whole list after a single item is removed.
			revision = GarriNexSandBox.instance.GetGameUserInfo().GetUserPostbox().revision;
		}
		
		protected override void OnSelChanged(ScrollBoardItem new_item)
		{
			//선택해제
			if (selected_item)
			{
				selected_item.OnDeselected();
			}
			
			new_item.OnSelected();
			
			selected_item = new_item;
			
			// Selecting an item scrolls the list so that item is at the top.
			force_scroll_to_item = new_item;
			force_scroll_to_top = true;
		}
		
		/// <summary>
		/// Clicking the already selected item toggles it off, leaving nothing selected.
		/// </summary>
		protected override void OnSameSelClicked()
		{
			if (selected_item)
			{
				selected_item.OnDeselected();
				selected_item = null;
			}
		}
		
		/////////////////////////////////////////////////////////////////////////////
		// 버튼 작동
		
		private void OnBtnClose(ButtonControl b)
		{
			Hide();
			BgManager.ShowMainHud_Bottom();
			
			if( refresh_message == true)
			{
				UI_MenuShortCut.instance.LoadMessageFromServer(false);
				refresh_message = false;
			}
		}
		
		/// <summary>
		/// Coroutine that claims each listed message in order and waits for each request to finish
		/// before sending the next one.
		/// </summary>
		private IEnumerator OnBtnGetAll(ButtonControl b)
		{
			// input block
			InputModule.LayerUp();
			
			loading.gameObject.SetActive(true);
			foreach (UI_Message_Item message in items)
			{
				//예외 처리
				if (message.GetUserMessageType() == (int)UserMessage.MessageType.FriendshipPoint ||
					message.GetUserMessageType() == (int)UserMessage.MessageType.BountyRewardFailed ||
					message.GetUserMessageType() == (int)UserMessage.MessageType.SilverMedal)
				{
					//우정포인트, 현상금완료보상실패(포인트), 실버메달(포인트) 이면서
					//현재 우정포인트량이 최대치보다 크다면
					if (GarriNexSandBox.instance.GetGameUserInfo().FriendshipPoint >= GarriNexSandBox.instance.GetGameUserInfo().MaxFriendshipPoint)
					{
						//조금 있다 해주세용
						InputModule.LayerDown();
						UI_Popup.Spawn_CommonAlert(MultiLangTable.GetString("POPUP_MESSAGE_CANNOT_GET_FPOINT"));
						yield break;
					}
				}
				
				yield return StartCoroutine(message.SendGetMessage());
				// The first failed claim stops the loop, and the remaining messages are left
				// unclaimed.
				if (message.send_result == false)
				{
					// 메시지 처리 실패
					InputModule.LayerDown();
					loading.gameObject.SetActive(false);
					yield break;
				}
			}
			
			// input unblock
			InputModule.LayerDown();
			
			// Forces a rebuild so claimed messages leave the list before the panel closes.
			RefreshList();
			loading.gameObject.SetActive(false);

			OnBtnClose(null);
		}
		
		public void RefreshList()
		{
			// Resetting the revision makes Check_n_Refresh rebuild at once, if the panel is
			// active.
			revision = -1;
			Check_n_Refresh();
		}
		
	}
	
	public class UI_Message_Detail: PopupPanel
	{
		public UI_ItemSlot reward_slot;
		public TextLabel title_text, message, item_name;
		public Clipper clipper;
		public Transform root_reward;
		public ButtonControl btn_get, btn_close, btn_ok;
		
		private UserMessage user_message;
		
		public override void Start()
		{
			base.Start();
			
			btn_get.SetCallback(gameObject, "OnBtnGet");
			btn_close.SetCallback(gameObject, "OnBtnClose");
			btn_ok.SetCallback(gameObject, "OnBtnOk");
			
			Clipper.Setup_R(clipper.gameObject, clipper);
		}
		
		public void SetUserMessage(UserMessage msg)
		{
			user_message = msg;
			title_text.SetText(msg.title);
			message.SetText(msg.message_text);
		}
		
		/// <summary>
		/// A null item hides the reward area and shows the OK button, while a real item shows the
		/// reward slot and hides OK, so exactly one of the two is visible.
		/// </summary>
		public void SetRewardItem(GameItem gi)
		{
			if (gi == null)
			{
				root_reward.gameObject.SetActive (false);
				btn_ok.gameObject.SetActive(true);
			}
			else
			{
				root_reward.gameObject.SetActive (true);
				reward_slot.Setup(gi);
				btn_ok.gameObject.SetActive(false);
			}
		}

		public void Show()
		{
			InputModule.LayerUp();
			BaseControl.SetInputLayer(transform, InputModule.layer);
			
			gameObject.SetActive(true);
			FadeIn();
		}
		
		public void Hide()
		{
			InputModule.LayerDown();
			FadeOut();
		}
		
		private void OnFadeEnd(bool is_fade_out)
		{
			if (is_fade_out == true)
			{
				gameObject.SetActive(false);
			}
		}
		
		private IEnumerator OnBtnGet()
		{

			JsonDic result = new JsonDic ();
			
			// The V1 request is used once the item_time patch is applied. Both variants fill the
			// same result dictionary.
			if (VersionConfig.IsPatchApplied("item_time"))
			{
				//시간 관련 아이템을 보는건 서버에서 처리하기로 함.
				yield return GarriNexSandBox.instance.ConfirmUserMessageV1Req(user_message.message_uid,
				                                                             result);
			}
			else
			{
				yield return GarriNexSandBox.instance.ConfirmUserMessageReq(user_message.message_uid,
				                                                           result);
			}
			
			// Any result other than "ok" is shown to the player as an alert, using the raw result
			// string.
			if(result.GetString("result") != "ok")
			{
				UI_Popup.Spawn_CommonAlert(result.GetString("result"));
			}
		}
		
		private void OnBtnClose()
		{
			Hide();
		}
		
		private void OnBtnOk()
		{
			Hide();
		}
	}
}
