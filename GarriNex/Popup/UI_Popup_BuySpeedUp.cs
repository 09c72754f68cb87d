/*
 * Popup that lists speed-up products from the contents shop, one button per product, and buys the
 * chosen one with rubies. Show loads the product list and labels the buttons. OnBtnSelect matches
 * the pressed button to the product at the same index and checks the ruby balance before sending
 * the purchase. On success it logs the spend and restarts the skill screen's time service.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TelteLor.UI;
using TelteLor.MiniJSON;
using GarriNex.SandBox;
using GarriNex.Field;
using GarriNex.MainUI;

namespace GarriNex.Popup
{
	public class UI_Popup_BuySpeedUp : PopupPanel
	{
		public TextLabel title;
		public TextLabel desc;
		
		public ButtonControl btn_close;
		/// <summary>
		/// Button i buys arr_speed_up_item[i], so the buttons must be in the same order as the
		/// product list.
		/// </summary>
		public ButtonControl[] btn_select;
		
		public TextLabel[] txt_btn_name;
		public TextLabel[] txt_cash;
		
		/// <summary>
		/// Reloaded on every Show by InitSpeedUpItem.
		/// </summary>
		private RefContentsShop.RefContentsShop_Record[] arr_speed_up_item;
		
		public static UI_Popup_BuySpeedUp instance = null;
		
		public override void Start()
		{
			base.Start();
			this.btn_close.SetCallback(this.gameObject, "OnBtnClose");
			foreach(ButtonControl btn in this.btn_select)
			{
				btn.SetCallback(this.gameObject, "OnBtnSelect");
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
		
		private IEnumerator OnBtnSelect(TelteLor.UI.ButtonControl b)
		{
			// A button that matches no index skips the purchase and only fades out.
			for(int i = 0; i < this.btn_select.Length; i++)
			{
				if(this.btn_select[i] == b)
				{
					// Short on rubies: the popup closes and points to the ruby shop instead of
					// sending a request.
					if(GarriNexSandBox.instance.GetGameUserInfo().Cash < arr_speed_up_item[i].cost_cash)
					{
						this.FadeOut();
						UI_Popup.Spawn_NotEnoughMoney(
							MultiLangTable.GetString("POPUP_RUBY_SHORT_SHOP_DESCRIPTION"),
							GarriNex.MainUI.UI_CashShop.Category_Type.Ruby, 0);
						
						yield break;
					}
					
					JsonDic result = new JsonDic();
						
					yield return GarriNexSandBox.instance.BuyContentsShopItemReq(
						result, arr_speed_up_item[i].product_ref_id);
					
					if(result.GetString("result") == "ok")
					{
						GA_GarriNexEvent.WriteEvent_Economy_UseRuby(ContentsType.Speed2x, string.Empty, this.arr_speed_up_item[i].cost_cash);
						
						if(UI_SelectSkill.instance != null)
						{
							UI_SelectSkill.instance.StartUpdateTimeService();
						}
					}
					// Leaves the loop after any purchase outcome, so the FadeOut below runs once.
					break;
				}
			}
			this.FadeOut();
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
			this.desc.SetTextBlocks(TextLabel.MakeTextBlocks(m));
			InitSpeedUpItem();
			this.FadeIn();
		}
		
		void InitSpeedUpItem()
		{
			// txt_btn_name and txt_cash use the same index i, so each needs at least as many
			// entries as there are speed-up items.
			this.arr_speed_up_item = RefContentsShop.GetInstance().GetSpeedUpItems().ToArray();
			
			for(int i = 0; i < arr_speed_up_item.Length; i++)
			{	
				RefTimeService.RefTimeService_Record refData = RefTimeService.GetInstance().GetRefData(arr_speed_up_item[i].time_service_ref_id);
				// A product with no matching time service record keeps its old labels and only
				// logs an error.
				if(refData != null)
				{
					this.txt_btn_name[i].SetText(MultiLangTable.GetString("POPUP_BUY_BTN_DAY", new object[]{refData.day.ToString()}));
					this.txt_cash[i].SetText(arr_speed_up_item[i].cost_cash.ToString());
				}
				else
					Debug.LogError("TimeServer Not Match !! => " + arr_speed_up_item[i].time_service_ref_id);
			}
		}
		
		public static void Spawn_BuySpeedUpItem()
		{
			// No result method or button text is passed, since each product button starts its own
			// purchase.
			instance.Show(null, // 콜백 함수
		      MultiLangTable.GetString("POPUP_BUY_SPEED_UP_TITLE"), // 팝업창 타이틀
		      MultiLangTable.GetString("POPUP_BUY_SPEED_UP_MSG"), // 본문
			  ""); // 버튼 텍스트
		}
	}
}
