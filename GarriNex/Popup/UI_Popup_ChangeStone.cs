/*
 * Confirmation popup for putting a new stone into a socket. Spawn_ChangeSocketStone shows the
 * stone in its slot with its option descriptions. It opens the panel naming
 * OnResult_ChangeSocketStone as the result method. The confirm and close buttons send true or
 * false to it, and on true the slotted stone is handed to UI_SocketWork.
 */
using UnityEngine;
using System.Collections.Generic;
using TelteLor.UI;
using TelteLor.MiniJSON;
using GarriNex.SandBox;
using GarriNex.Field;
using GarriNex.MainUI;

namespace GarriNex.Popup
{
	public class UI_Popup_ChangeStone : PopupPanel 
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
		public TextLabel option_info;		
		public ButtonControl btn_close;
		public ButtonControl btn_confirm;		
		public UI_ItemSlot stone_slot;
		private MsgBoxType msgbox_type = MsgBoxType.None;
		private Dictionary<string, int> msgbox_data;
		private string callback_method;
		
		public static UI_Popup_ChangeStone instance = null;
		
		public override void Start()
		{
			base.Start();
			// Both buttons are bound by method name, so OnBtnClose and OnBtnConfirm must keep
			// these names.
			this.btn_close.SetCallback(this.gameObject, "OnBtnClose");
			
			this.btn_confirm.SetCallback(this.gameObject, "OnBtnConfirm");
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
			// Disabling the controls until the next Show stops a second tap from sending the
			// result again.
			BaseControl.EnableControl(this.transform, false);
			this.SendMessage(callback_method, true);
		}
		
		private void OnBtnClose(TelteLor.UI.ButtonControl b)
		{
			BaseControl.EnableControl(this.transform, false);
			this.SendMessage(callback_method, false);
		}
		
		private void InitSingleton()
		{
			instance = this;
			// Spawn_ChangeSocketStone dereferences instance, so this must have run first.
			this.gameObject.SetActive(false);
		}
		
		private void Show(string cm, string t, string m, string bm)
		{
			this.gameObject.SetActive(true);
			BaseControl.EnableControl(this.transform, true);
			this.title.SetText(t);
			this.desc.SetText(m);
			this.btn_msg.SetText(bm);
			this.callback_method = cm;
			this.FadeIn();
		}
		
		public static void Spawn_ChangeSocketStone(GameItem stone_item)
		{
			instance.stone_slot.Setup(stone_item);
		  	// Collects the descriptions of options 1 to 3, each followed by a newline block so
		  	// each option starts on its own line. Missing options add nothing.
		  	System.Collections.Generic.List<TextLabel.TextBlock> texts = 
				new System.Collections.Generic.List<TextLabel.TextBlock>();
			
		  	for(int i = 1; i <= 3; i++)
		  	{
                GameItemOption item_option = stone_item.GetItemOption(i);
		  		if(item_option != null)
		  		{
                    TextLabel.TextBlock[] res = item_option.GetOptionDesc((short)stone_item.EnchantedLevel);
                    
                    for(int j = 0; j < res.Length; j++)
                        texts.Add(res[j]);

                    TextLabel.TextBlock ln = new TextLabel.TextBlock();
                    ln.text = "\n";
                    texts.Add(ln);
		  		}
		  	}
		  	instance.option_info.SetTextBlocks(texts.ToArray());
		  			
			instance.Show("OnResult_ChangeSocketStone", // 콜백 함수
		                  MultiLangTable.GetString("POPUP_TITLE_CHANGE_SOCKET_STONE"), // 팝업창 타이틀
		                  MultiLangTable.GetString("POPUP_DESC_CHANGE_SOCKET_STONE", new object[]{ stone_item.GetName() }), // 본문
			              MultiLangTable.GetString("POPUP_BTN_CHANGE")); // 버튼 텍스트
		}
		
		/// <summary>
		/// Fades out on both answers. On confirm, the stone comes from stone_slot, which holds the
		/// item set up by the last Spawn call.
		/// </summary>
		private void OnResult_ChangeSocketStone( bool confirm )
		{
			this.FadeOut();
			
			if(confirm)
			{
				UI_SocketWork.instance.SetSocketStone(instance.stone_slot.game_item);	
			}
		}
	}
}
