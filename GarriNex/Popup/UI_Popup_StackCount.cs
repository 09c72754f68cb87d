/*
 * Lets the player choose how many units of a stacked item to sell and shows the total price. Show
 * resets the count to 1. The minus and plus buttons keep the count between 1 and the item's stack
 * count, and each change rewrites the count label and calls RefreshPrice. OnBtnSell sends the sell
 * request with the chosen count and closes the popup only when the server answers "ok".
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using TelteLor;
using TelteLor.MiniJSON;
using GarriNex.MainUI;
using TelteLor.UI;
using GarriNex.SNS;
using GarriNex.Popup;

namespace GarriNex.Popup
{
	public class UI_Popup_StackCount : PopupPanel
	{
		public TextLabel count;
		public TextLabel price;
		public TextLabel title;
		public TextLabel msg;
		
		public ButtonControl btn_minus;
		public ButtonControl btn_plus;
		public ButtonControl btn_close;
		public ButtonControl btn_sell;
		
		public static UI_Popup_StackCount instance;
		
		GarriNex.SandBox.GameItem sell_item;
		int item_count;
		
		void InitSingleton()
		{
			instance = this;
			gameObject.SetActive(false);
			btn_minus.SetCallback(gameObject, "OnBtnMinus");
			btn_plus.SetCallback(gameObject, "OnBtnPlus");
			btn_close.SetCallback(gameObject, "OnBtnClose");
			btn_sell.SetCallback(gameObject, "OnBtnSell");
		}
		
		public void Show(GarriNex.SandBox.GameItem si)
		{
			sell_item = si;
			title.SetText(sell_item.GetName());
			
			item_count = 1;
			count.SetText(item_count.ToString());
			
			RefreshPrice();
			
			InputModule.LayerUp();
			BaseControl.SetInputLayer(transform, InputModule.layer);
						
			gameObject.SetActive(true);
			FadeIn();
		}
		
		public void RefreshPrice()
		{
			// The total is count times unit price; for example, 3 units at 150 show 450.
			long _price = item_count * sell_item.GetPrice();
			price.SetText(_price.ToString());
		}
		
		public void Hide()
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
		
		void OnBtnMinus(ButtonControl b)
		{
			item_count--;
			
			// The count stays at least 1: pressing minus at 1 drops it to 0, which is reset to 1.
			if( item_count <= 1 )
			{
				item_count = 1;
			}
			
			count.SetText(item_count.ToString());
			
			RefreshPrice();
		}
		
		void OnBtnPlus(ButtonControl b)
		{
			item_count++;
			
			// The count never goes past the stack size, so pressing plus at the maximum leaves it
			// unchanged.
			if( item_count > sell_item.Count )
			{
				item_count = sell_item.Count;
			}
			
			count.SetText(item_count.ToString());
			
			RefreshPrice();
		}
		
		void OnBtnClose(ButtonControl b)
		{
			Hide();
		}
		
		IEnumerator OnBtnSell(ButtonControl b)
		{
			JsonDic result = new JsonDic();
			
			yield return GarriNex.SandBox.GarriNexSandBox.instance.SellPrivateShopItemV1Req(result, sell_item.ItemUid, item_count);
			
			// Any other result leaves the popup open with the same count.
			if( result.GetString("result") == "ok" )
			{
				Hide();
			}
			yield return 0;
		}
	}
}
