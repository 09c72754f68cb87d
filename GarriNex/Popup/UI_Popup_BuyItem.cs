/*
 * Confirmation popup for buying a goblin-shop item, opened through static Spawn methods on the
 * single instance that InitSingleton registers. Spawn_BuyGoblinShop prices the item and stores the
 * item, shop type and cost on the instance. It then opens the panel with the name of a result
 * method, and the buy and close buttons pass true or false to that method. When the balance is
 * short, OnResult_BuyGoblinShop hands the missing amount to UI_Popup_Buy. Spawn_BuyOtherCost and
 * OnResult_BuyOtherCost run a convert-then-buy flow on the same stored state. FadeIn and FadeOut
 * must pair, since they raise and restore shared input layers.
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
	public class UI_Popup_BuyItem : PopupPanel
	{
		public enum MsgBoxType
		{
			None,
			Skill_Training,
			Craft,
			Reforge,
			Decompose,
			Cash_Shop,
		}
		public TextLabel title;
		public TextLabel desc;
		public TextLabel btn_msg;
		public MeshSprite money_icon;
		public TextLabel money_value;
		public TextLabel money_value_all;
		public UI_ItemSlot item_slot;		
		public ButtonControl btn_close;
		public ButtonControl btn_buy;
		/// <summary>
		/// Currency icons, indexed 0 for gold, 1 for ruby and 2 for friendship points as the Show
		/// overloads pick them.
		/// </summary>
		public Texture[] icon_texs;
		public Transform tr_default;
		private MsgBoxType msgbox_type = MsgBoxType.None;
		private Dictionary<string, long> msgbox_data;
		/// <summary>
		/// Name of the method the buy and close buttons reach through SendMessage. It is only a
		/// string, so renaming an OnResult_ method without changing the Spawn call that passes its
		/// name breaks dispatch.
		/// </summary>
		private string callback_method;
		/// <summary>
		/// Input layer of the chat plus button, saved by FadeIn and written back by FadeOut.
		/// </summary>
		private int chat_input_layer;		
		
		/// <summary>
		/// Set only by InitSingleton. Every static Spawn method dereferences it, so InitSingleton
		/// must have run before any spawn.
		/// </summary>
		public static UI_Popup_BuyItem instance = null;
		
		public override void Start()
		{
			base.Start();
			// Callbacks are bound by method name, so OnBtnClose and OnBtnBuy must keep these exact
			// names.
			this.btn_close.SetCallback(this.gameObject, "OnBtnClose");
			this.btn_buy.SetCallback(this.gameObject, "OnBtnBuy");
		}
		
		public override void FadeIn()
		{
			base.FadeIn();
			
			// Puts the chat plus button on input layer 0 while the popup is up, remembering its
			// layer so FadeOut can restore it.
			if(UI_Chat.instance != null)
			{
				this.chat_input_layer = UI_Chat.instance.btn_plus.input_layer;
				UI_Chat.instance.btn_plus.SetInputLayer(0);
			}
			
			// Raises the global input layer and puts this popup's controls on it. FadeOut lowers
			// it again, so each FadeIn needs exactly one FadeOut or the layer stays raised.
			TelteLor.InputModule.LayerUp();
			BaseControl.SetInputLayer(transform, TelteLor.InputModule.layer);
		}
		
		public override void FadeOut()
		{
			TelteLor.InputModule.LayerDown();
			
			if(UI_Chat.instance != null)
			{
				UI_Chat.instance.btn_plus.SetInputLayer(this.chat_input_layer);
			}	
			
			base.FadeOut();
		}
		
		private void OnFadeEnd(bool is_fade_out)
		{
			// Hides the object once a fade-out completes, which is why every Show calls
			// SetActive(true) first.
			if(is_fade_out)
			{
				this.gameObject.SetActive(false);
			}
		}
		
		private void OnBtnBuy(TelteLor.UI.ButtonControl b)
		{
			// Disabling the controls stops a second tap from sending the result again; Show
			// enables them again.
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
			this.gameObject.SetActive(false);
		}
		
		/// <summary>
		/// Fills the texts, records the result method, then sets the icon from cost_type and the
		/// price. A cost_type outside the three cases keeps the icon from the previous showing. N0
		/// prints 12345 with group separators and no decimals, for example 12,345 in an English
		/// culture.
		/// </summary>
		private void Show(string cm, string t, string m, string bm, int cost_type, int price)
		{
			this.gameObject.SetActive(true);
			BaseControl.EnableControl(this.transform, true);
			this.title.SetText(t);
			this.desc.SetText(m);
			this.btn_msg.SetText(bm);
			this.callback_method = cm;
			switch(cost_type)
			{
				case (int)ItemCostType.GOLD: this.money_icon.SetTexture(this.icon_texs[0]); break;
				case (int)ItemCostType.RUBY: this.money_icon.SetTexture(this.icon_texs[1]); break;
				case (int)ItemCostType.FRIEND_PT: this.money_icon.SetTexture(this.icon_texs[2]); break;
			}
			this.money_value.SetText(price.ToString("N0"));
			this.FadeIn();
		}
		
		private void Show(string cm, string t, string m, string bm, bool is_cash, int price)
		{
			this.gameObject.SetActive(true);
			BaseControl.EnableControl(this.transform, true);
			this.title.SetText(t);
			this.desc.SetText(m);
			this.btn_msg.SetText(bm);
			this.callback_method = cm;
			// Cash prices use the ruby icon at index 1, and all others use the gold icon at index
			// 0.
			if(is_cash)
				this.money_icon.SetTexture(this.icon_texs[1]);
			else
				this.money_icon.SetTexture(this.icon_texs[0]);
			this.money_value.SetText(price.ToString("N0"));
			this.FadeIn();
		}
		
		private void Show_TextBlock(string cm, string t, string m, string bm, bool is_cash, int price)
		{
			this.gameObject.SetActive(true);
			BaseControl.EnableControl(this.transform, true);
			this.title.SetText(t);
			// Unlike the other overloads, the description is built with MakeTextBlocks.
			this.desc.SetTextBlocks(TextLabel.MakeTextBlocks(m));
			this.btn_msg.SetText(bm);
			this.callback_method = cm;
			if(is_cash)
				this.money_icon.SetTexture(this.icon_texs[1]);
			else
				this.money_icon.SetTexture(this.icon_texs[0]);
			this.money_value.SetText(price.ToString("N0"));
			this.FadeIn();
		}
		
		/// <summary>
		/// State of the pending purchase, written by the Spawn methods and read by the result
		/// coroutines. Spawn_BuyOtherCost overwrites the cost type and value with the converted
		/// currency.
		/// </summary>
		public byte goblin_shop_cost_type;
		public int goblin_shop_cost_value;
		public GameItem goblin_shop_buy_item;
		public byte goblin_shop_type;		
		/// <summary>
		/// Shortfall and its original currency, kept so OnResult_BuyOtherCost can request the
		/// conversion.
		/// </summary>
		private int remain_coin_value;
		private byte pre_cost_type;
		public static void Spawn_BuyGoblinShop(byte shop_type, GameItem buy_item, bool is_sale, UI_Shop.ShopType from_shop_type)
		{
			float price_per = 0f;
			
			instance.item_slot.Setup(buy_item);
			if(is_sale == true)
			{
				instance.goblin_shop_cost_type = buy_item.ShopProductData.sale_coin_type;
				// The percent field becomes a fraction, so 75 gives 0.75.
				price_per = (float)(buy_item.ShopProductData.sale_price_percent * 0.01f); 
			}
			else
			{
				instance.goblin_shop_cost_type = buy_item.ShopProductData.normal_coin_type;
				price_per = (float)(buy_item.ShopProductData.normal_price_percent * 0.01f);
			}
			
			switch(instance.goblin_shop_cost_type)
			{
				// Adding 0.5 before the int cast rounds half up for non-negative prices: buy_gold
				// 333 at 50 percent gives 166.5 + 0.5, so 167.
				case (byte)ItemCostType.GOLD: instance.goblin_shop_cost_value = (int)(buy_item.GetRefItem().buy_gold * price_per + 0.5f); break;
				case (byte)ItemCostType.RUBY: instance.goblin_shop_cost_value = (int)(buy_item.GetRefItem().buy_cash * price_per + 0.5f); break;
				case (byte)ItemCostType.FRIEND_PT: instance.goblin_shop_cost_value = (int)(buy_item.GetRefItem().buy_friendship_point * price_per + 0.5f); break;
			}
			
			// The unit price is rounded before it is multiplied, so 3 items at 167 cost 501. A
			// cost type outside the three cases leaves the value from the previous call.
			instance.goblin_shop_cost_value *= buy_item.Count;
			
			instance.goblin_shop_buy_item = buy_item;
			instance.goblin_shop_type = shop_type;
			
			string goblin_shop_Title = string.Empty;
			
			// Only the rare shop has its own title; every other shop type uses the common goblin
			// shop title.
			switch(from_shop_type)
			{
			case UI_Shop.ShopType.RareShop: goblin_shop_Title = MultiLangTable.GetString("GOBLIN_RARE_SHOP_TITLE"); break;
			
			default: goblin_shop_Title = MultiLangTable.GetString("GOBLIN_SHOP_TITLE"); break;
			}
			
			// Counts above 1 use a description that also shows the count.
			if(buy_item.Count > 1)
			{
				instance.Show("OnResult_BuyGoblinShop", // 콜백 함수
			      goblin_shop_Title, // 팝업창 타이틀
			      MultiLangTable.GetString("POPUP_SHOP_BUY_CASH_DESCRIPTION_2", new object[]{ buy_item.GetName(), buy_item.Count.ToString(), instance.goblin_shop_cost_value.ToString("N0"), instance.GetCostTypeString((int)instance.goblin_shop_cost_type) }), // 본문
				  MultiLangTable.GetString("SHOP_BUY_MENU_BUY"), // 버튼 텍스트
				   (int)instance.goblin_shop_cost_type,
				   instance.goblin_shop_cost_value); // 가격
			}
			else
			{
				instance.Show("OnResult_BuyGoblinShop", // 콜백 함수
			      goblin_shop_Title, // 팝업창 타이틀
			      MultiLangTable.GetString("POPUP_SHOP_BUY_CASH_DESCRIPTION", new object[]{ buy_item.GetName(), instance.goblin_shop_cost_value.ToString("N0"), instance.GetCostTypeString((int)instance.goblin_shop_cost_type) }), // 본문
				  MultiLangTable.GetString("SHOP_BUY_MENU_BUY"), // 버튼 텍스트
				  (int)instance.goblin_shop_cost_type,
				  instance.goblin_shop_cost_value); // 가격
			}
		}
		
		/// <summary>
		/// On confirm, compares the stored cost with the balance in that currency. It hands any
		/// shortfall to UI_Popup_Buy, and otherwise sends the purchase request and waits for it.
		/// </summary>
		private IEnumerator OnResult_BuyGoblinShop( bool confirm )
		{
			if(confirm)
			{
				switch(this.goblin_shop_cost_type)
				{
				case (byte)ItemCostType.GOLD:
					if(this.goblin_shop_cost_value > GarriNexSandBox.instance.GetGameUserInfo().Gold)
					{
						this.FadeOut();
						
						// Example: a cost of 500 with 320 gold gives remain_cost 180, the amount
						// UI_Popup_Buy is asked to cover.
						int remain_cost = this.goblin_shop_cost_value - (int)GarriNexSandBox.instance.GetGameUserInfo().Gold;
						
						UI_Popup_Buy.Spawn_BuyOtherCost(this.goblin_shop_type, this.goblin_shop_buy_item, this.goblin_shop_cost_type, remain_cost);
						
						yield break;					
					}
					break;
				case (byte)ItemCostType.RUBY:
					if(this.goblin_shop_cost_value > GarriNexSandBox.instance.GetGameUserInfo().Cash)
					{
						this.FadeOut();
						
						int remain_cost = this.goblin_shop_cost_value - (int)GarriNexSandBox.instance.GetGameUserInfo().Cash;
						
						UI_Popup_Buy.Spawn_BuyOtherCost(this.goblin_shop_type, this.goblin_shop_buy_item, this.goblin_shop_cost_type, remain_cost);
						
						yield break;
					}
					break;
				case (byte)ItemCostType.FRIEND_PT:
					if(this.goblin_shop_cost_value > GarriNexSandBox.instance.GetGameUserInfo().FriendshipPoint)
					{
						this.FadeOut();
						
						int remain_cost = this.goblin_shop_cost_value - GarriNexSandBox.instance.GetGameUserInfo().FriendshipPoint;
						
						UI_Popup_Buy.Spawn_BuyOtherCost(this.goblin_shop_type, this.goblin_shop_buy_item, this.goblin_shop_cost_type, remain_cost);
						
						yield break;
					}
					break;
				}
				
				JsonDic result = new JsonDic();

				int group_id = this.goblin_shop_buy_item.ShopProductData.group_id;
				short slot_index = this.goblin_shop_buy_item.ShopProductData.slot_index;
				
				// Group id and slot index identify the product in the request. The yield waits
				// until the request has filled result.
				yield return GarriNexSandBox.instance.BuyGoblinShopItemReq(this.goblin_shop_type, group_id, slot_index, result);					

				// Only success plays the sound. Any other result reaches the FadeOut below with no
				// message.
				if(result.GetString("result") == "ok")
				{
					TelteLor.Audio.SoundEffectModule.PlayFromResources("audio_common/effect_default_add_slot", 0.0f);
				}
			}
			// Reached on cancel and after the request, so each path through this coroutine fades
			// out once.
			this.FadeOut();

		}
		
		/// <summary>
		/// Unknown cost types give an empty name.
		/// </summary>
		string GetCostTypeString(int cost_type)
		{
			switch(cost_type)
			{
				case (int)ItemCostType.GOLD: return MultiLangTable.GetString("ACHIEVEMENT_REWARD_COIN");
				case (int)ItemCostType.RUBY: return MultiLangTable.GetString("ACHIEVEMENT_REWARD_CASH");
				case (int)ItemCostType.FRIEND_PT: return MultiLangTable.GetString("ACHIEVEMENT_REWARD_FRIEND");
				default: return string.Empty;
			}
		}
		
		/// <summary>
		/// Offers to pay a shortfall of remain_coin_value in pre_cost_type with the other currency
		/// that RefShopNiche pairs with it.
		/// </summary>
		public static void Spawn_BuyOtherCost(GameItem buy_item, byte pre_cost_type, int remain_coin_value)
		{
			byte my_coin_type = RefShopNiche.GetInstance().GetOtherCoinType(pre_cost_type);
			
			RefShopNiche.RefShopNiche_Record ref_shop_niche = RefShopNiche.GetInstance().GetRefData(pre_cost_type, remain_coin_value, my_coin_type);
			
			// With no conversion record, this shows an alert chosen by the cost type currently
			// stored on the instance and returns without opening the popup.
			if(ref_shop_niche == null)
			{
				switch(instance.goblin_shop_cost_type)
				{
					case (byte)ItemCostType.GOLD:
						UI_Popup.Spawn_NotEnoughMoney(
							MultiLangTable.GetString("POPUP_GOLD_SHORT_SHOP_DESCRIPTION"),
							GarriNex.MainUI.UI_PremiumShop.Category_Type.Gold);
					break;
					case (byte)ItemCostType.RUBY:
						UI_Popup.Spawn_NotEnoughMoney(
							MultiLangTable.GetString("POPUP_RUBY_SHORT_SHOP_DESCRIPTION"),
							GarriNex.MainUI.UI_PremiumShop.Category_Type.Ruby);
					break;
					case (byte)ItemCostType.FRIEND_PT:
						UI_Popup.Spawn_CommonAlert(
							MultiLangTable.GetString("POPUP_NOT_ENOUGH_FRIEND_POINT"));
					break;
					default:
						Debug.LogError("Invalid RefShopNiche Data - " + pre_cost_type.ToString());
					break;
				}
				return;
			}
			
			
			
			// goblin_shop_type is not set here, so the later item request uses the shop type left
			// by an earlier Spawn_BuyGoblinShop.
			instance.goblin_shop_buy_item = buy_item;
			instance.pre_cost_type = pre_cost_type;
			instance.remain_coin_value = remain_coin_value;
			
			// The shortfall is converted and any fraction is rounded up: 180 at 0.01 per unit
			// gives 1.8, which becomes 2.
			float count_dou = (float)(remain_coin_value * ref_shop_niche.coin_value_per_one);
			
			float count_dou_new = Mathf.Ceil(count_dou);
			
			// From here the stored cost type and value describe the converted payment, which
			// OnResult_BuyOtherCost checks against the balance.
			instance.goblin_shop_cost_type = my_coin_type;
			instance.goblin_shop_cost_value = (int)count_dou_new;
			
			string description = MultiLangTable.GetString("^7{0}^0aaa ^7{0}^0bbbb ^7{1}^0ccc", 
				new object[]{ instance.GetCostTypeString(pre_cost_type), instance.GetCostTypeString(my_coin_type) });
			
			instance.Show("OnResult_BuyOtherCost", // 콜백 함수
		      MultiLangTable.GetString("GOBLIN_SHOP_TITLE"), // 팝업창 타이틀
		      description, // 본문
			  MultiLangTable.GetString("SHOP_BUY_MENU_BUY"), // 버튼 텍스트
			  (int)my_coin_type,
			  (int)count_dou_new); // 가격
		}
		
		/// <summary>
		/// Checks the balance for the converted payment, buys the missing coins with
		/// BuyNicheCoinReq, then buys the item. A failure at either request closes the popup and
		/// shows the server's result code.
		/// </summary>
		private IEnumerator OnResult_BuyOtherCost( bool confirm )
		{
			if(confirm)
			{
				switch(this.goblin_shop_cost_type)
				{
				case (byte)ItemCostType.GOLD:
					if(this.goblin_shop_cost_value > GarriNexSandBox.instance.GetGameUserInfo().Gold)
					{
						this.FadeOut();
						UI_Popup.Spawn_NotEnoughMoney(
							MultiLangTable.GetString("POPUP_GOLD_SHORT_SHOP_DESCRIPTION"),
							GarriNex.MainUI.UI_PremiumShop.Category_Type.Gold);
						
						yield break;
					}
					break;
				case (byte)ItemCostType.RUBY:
					if(this.goblin_shop_cost_value > GarriNexSandBox.instance.GetGameUserInfo().Cash)
					{
						this.FadeOut();
						UI_Popup.Spawn_NotEnoughMoney(
							MultiLangTable.GetString("POPUP_RUBY_SHORT_SHOP_DESCRIPTION"),
							GarriNex.MainUI.UI_PremiumShop.Category_Type.Ruby);
						
						yield break;
					}
					break;
				case (byte)ItemCostType.FRIEND_PT:
					if(this.goblin_shop_cost_value > GarriNexSandBox.instance.GetGameUserInfo().FriendshipPoint)
					{
						this.FadeOut();
						UI_Popup.Spawn_CommonAlert(
							MultiLangTable.GetString("POPUP_NOT_ENOUGH_FRIEND_POINT"));
						
						yield break;
					}
					break;
				}
				
				JsonDic result = new JsonDic();

				yield return GarriNexSandBox.instance.BuyNicheCoinReq(this.pre_cost_type, this.remain_coin_value, this.goblin_shop_cost_type, result);
				if(result.GetString("result") == "ok")
				{
					int group_id = this.goblin_shop_buy_item.ShopProductData.group_id;
					short slot_index = this.goblin_shop_buy_item.ShopProductData.slot_index;
					
					// Clearing before reuse stops the coin request's ok from being read as the
					// item request's result.
					result.Clear();
					
					yield return GarriNexSandBox.instance.BuyGoblinShopItemReq(this.goblin_shop_type, group_id, slot_index, result);					
	
					if(result.GetString("result") == "ok")
					{
						TelteLor.Audio.SoundEffectModule.PlayFromResources("audio_common/effect_default_add_slot", 0.0f);
					}
					else
					{
						this.FadeOut();
						
						UI_Popup.Spawn_CommonSendReqError(result.GetString("result"));					
						yield break;
					}
					
				}
				else
				{
					this.FadeOut();
					UI_Popup.Spawn_CommonSendReqError(result.GetString("result"));					
					yield break;
				}
			}
			// Cancel and a successful purchase both end here.
			this.FadeOut();
		}
	}
}
