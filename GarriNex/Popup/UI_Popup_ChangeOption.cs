/*
 * Popup for changing one option on a socket stone. Spawn_ChangeOption stores the stone, the uid of
 * the item it is attached to, whether that item is equipped, and the gold price. It shows one
 * button per existing option. Pressing an option button runs OnResult_ChangeOption directly. That
 * coroutine sends the change request, finds the stone again in the character's data and hands it
 * to UI_Enchant for the effect.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TelteLor.UI;
using TelteLor.MiniJSON;
using GarriNex.SandBox;
using GarriNex.MainUI;

namespace GarriNex.Popup
{
	public class UI_Popup_ChangeOption : PopupPanel 
	{
		public enum MsgBoxType
		{
			None,
			Skill_Training,
			Craft,
			Combine,
			Reforge,
			Cash_Shop,
		}
		public TextLabel title;
		public TextLabel desc;
		public TextLabel btn_msg;
		/// <summary>
		/// txt_op_name[k] labels btn_option[k], which stands for option number k + 1.
		/// </summary>
		public TextLabel[] txt_op_name;
		public ButtonControl btn_close;
		public ButtonControl[] btn_option;		
		public UI_ItemSlot stone_slot;
		private MsgBoxType msgbox_type = MsgBoxType.None;
		private Dictionary<string, int> msgbox_data;
		private string callback_method;
		private bool is_equip;
		/// <summary>
		/// Zero means the stone is not attached, and it is looked up in the inventory by its own
		/// uid.
		/// </summary>
		private long attached_item_uid;
		private GameItem target_item;
		private int change_option_price;
		
		public static UI_Popup_ChangeOption instance = null;
		
		public override void Start()
		{
			base.Start();
			this.btn_close.SetCallback(this.gameObject, "OnBtnClose");
			
			foreach(ButtonControl btn in this.btn_option)
			{
				// Each option button calls the result coroutine directly, so this popup does not
				// go through callback_method.
				btn.SetCallback(this.gameObject, "OnResult_ChangeOption");
			}
		}
		
		public override void FadeIn()
		{
			base.FadeIn();
			
			TelteLor.InputModule.LayerUp();
			BaseControl.SetInputLayer(transform, TelteLor.InputModule.layer);
		}
		
		public override void FadeOut()
		{
			TelteLor.InputModule.LayerDown();
			base.FadeOut();
		}
		
		private void OnFadeEnd(bool is_fade_out)
		{
			if(is_fade_out)
			{
				this.gameObject.SetActive(false);
			}
		}
		
		private void OnBtnConfirm(TelteLor.UI.ButtonControl b)
		{
			BaseControl.EnableControl(this.transform, false);
			this.SendMessage(callback_method, true);
		}
		
		private void OnBtnClose(TelteLor.UI.ButtonControl b)
		{
			BaseControl.EnableControl(this.transform, false);
			this.FadeOut();
		}
		
		private void InitSingleton()
		{
			instance = this;
			this.gameObject.SetActive(false);
		}
		
		private void Show(string cm, string t, string m, string bm)
		{
			this.gameObject.SetActive(true);
			BaseControl.EnableControl(this.transform, true);
			this.title.SetText(t);
			this.callback_method = cm;
			this.FadeIn();
		}
		
		public static void Spawn_ChangeOption(GameItem stone_item, long parent_item_uid, bool equip, int price)
		{
			instance.target_item = stone_item; 
			instance.attached_item_uid = parent_item_uid;
			instance.is_equip = equip;
			instance.change_option_price = price;
				
		  	// Options are numbered 1 to 3. Slots without an option hide their button, so only
		  	// existing options can be chosen.
		  	for(byte i = 1; i <= 3; i++)
		  	{
		  		GameItemOption item_option = stone_item.GetItemOption(i);
		  		if(item_option != null)
		  		{
		  			instance.btn_option[i - 1].gameObject.SetActive(true);
		  			instance.txt_op_name[i - 1].SetTextBlocks(item_option.GetOptionDesc((short)stone_item.EnchantedLevel));
		  		}
		  		else
		  		{
		  			instance.btn_option[i - 1].gameObject.SetActive(false);
		  		}
		  	}
			
			instance.Show(null, // 콜백 함수
		                  MultiLangTable.GetString("SCCKET_CHANGE_OPTION_TITLE"), // 팝업창 타이틀
		                  string.Empty, // 본문
			              string.Empty); // 버튼 텍스트
		}
		
		byte option_index;
		private IEnumerator OnResult_ChangeOption(TelteLor.UI.ButtonControl b)
		{
			// Raises the input layer for the request and lowers it before any FadeOut, keeping
			// LayerUp and LayerDown paired.
			TelteLor.InputModule.LayerUp();
			
			// The option number is the 1-based position of the pressed button: btn_option[0] gives
			// 1, btn_option[2] gives 3.
			option_index = 1;
			foreach(ButtonControl btn in this.btn_option)
			{
				if(btn == b) break;
				option_index++;
			}
			
			JsonDic result = new JsonDic();
			yield return GarriNexSandBox.instance.ChangeSocketItemOptionReq(this.is_equip, this.attached_item_uid, this.target_item.ItemUid, option_index, result);

			TelteLor.InputModule.LayerDown();
			
			// Any non-ok result closes the popup and shows the server's result code.
			if(result.GetString("result") != "ok")
			{
				this.FadeOut();
				UI_Popup.Spawn_CommonSendReqError(result.GetString("result"));	
				
				yield break;
			}
			
			// The stone is fetched again from the character's data so the effect receives the
			// object held there. It comes from attachment slot 1 of the equipped or inventory
			// parent, or by its own uid when it has no parent.
			GameItem stone_item = null;
			if(this.is_equip == true)
			{
		  		GameItem parent_item = 
		  			GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter().GetEquips().FindItemByUid(
		  			this.attached_item_uid);
		  		
				stone_item = parent_item.GetAttachmentItem(1);
				
			}
			else if(this.attached_item_uid != 0)
			{
				GameItem parent_item = 
					GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter().GetInventory().FindItemByUid(this.attached_item_uid);
				stone_item = parent_item.GetAttachmentItem(1);
			}
			else
			{
				stone_item = 
					GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter().GetInventory().FindItemByUid(target_item.ItemUid);
			}
			
			// Logs the gold spent, using the price passed to Spawn_ChangeOption.
			GA_GarriNexEvent.WriteEvent_Economy_UseGold(
				ContentsType.ChangeOptionGem, instance.target_item.GetName_en(), instance.change_option_price);
			UI_Enchant.instance.StartChangeOptionEffect(this.option_index, stone_item);
			this.FadeOut();
		}
	}
}
