/*
 * Shows one shared confirmation popup for spending or earning currency, such as expanding slots,
 * buying shop items, finishing timers early and selling guardians, equipment and runes. Each
 * static Spawn_ method stores its own fields on the singleton instance and calls a Show variant,
 * which sets the texts, the currency icon and the price, records a handler name in callback_method
 * and fades the panel in. When the buy or close button is pressed, the controls are disabled and
 * the recorded handler is invoked by name through SendMessage with true or false. The handlers
 * recheck the player's balance where they do, send a GarriNexSandBox request, read its "result"
 * string, refresh related screens on "ok" and end with FadeOut, which undoes the input layer that
 * FadeIn raised. A new Spawn_ call overwrites the callback name and fields of any pending one.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TelteLor.UI;

using GarriNex.SandBox;
using static GarriNex.SandBox.RefHeroes;

namespace GarriNex.Popup
{
	public class UI_Popup_Buy : TelteLor.UI.PopupPanel 
	{
		// Control
		public TelteLor.UI.TextLabel title;
		public TelteLor.UI.TextLabel desc;
		public TelteLor.UI.TextLabel btn_msg;
		
		public TelteLor.UI.MeshSprite money_icon;
		public TelteLor.UI.TextLabel money_value;
		public TelteLor.UI.TextLabel money_value_all; // 보유 길드원 대상 판매시 가격

		public TelteLor.UI.ButtonControl btn_close;
		public TelteLor.UI.ButtonControl btn_buy;
		public TelteLor.UI.ButtonControl btn_extra;  	// 길드원 대상 동시 판매

		/// <summary>
		/// Currency icons picked by the Show variants: index 0 for gold, 1 for ruby and 2 for
		/// friendship points, following the ItemCostType switch; the bool variants use 1 for cash
		/// and 0 otherwise.
		/// </summary>
		public Texture[] icon_texs;

		/// <summary>
		/// Parent of the normal button row; every Show puts it at ref_btn_pos[0], and
		/// Spawn_SellGuardian moves it to ref_btn_pos[1] when the sell-all row is shown.
		/// </summary>
		public Transform tr_default;
		/// <summary>
		/// Holds the sell-all button and its total price; each Show hides it, so only the low-grade
		/// branch of Spawn_SellGuardian makes it visible.
		/// </summary>
		public Transform tr_extra;
		/// <summary>
		/// Needs at least two entries and is read through instance, so it only works once
		/// InitSingleton has run.
		/// </summary>
		public Vector3[] ref_btn_pos;   // default, extra 위치 비교용
		
		// 패치후 사용하는팝업메시지타입들
		public enum MsgBoxType : int
		{
			/// <summary>
			/// None means no finish-now action is pending, and OnResult_BuyNowComplete resets to it
			/// after each answer. Its switch acts only on Skill_Training, Craft and Decompose;
			/// other values go straight to the reset.
			/// </summary>
			None = 0,
			Skill_Training,
			Craft,
			Reforge,
			Decompose,
			Cash_Shop,
		}
		
		#region Private Var

		// 패치후 사용하는 팝업메시지타입들
		private MsgBoxType msgbox_type = MsgBoxType.None;
		// 성공하면 다음창 열려야 하는 data
		private Dictionary<string,long> msgbox_data;
		
		/// <summary>
		/// Name of the IEnumerator handler that OnBtnBuy and OnBtnClose invoke through SendMessage.
		/// Each Show overwrites it, and it must match a method name on this GameObject exactly.
		/// </summary>
		private string callback_method = string.Empty;

		/// <summary>
		/// Saved by FadeIn before it sets the chat plus button to layer 0, so that FadeOut can
		/// restore the button's layer.
		/// </summary>
		private int chat_input_layer = 0;
		#endregion // Private Var


		#region Interface
		/// <summary>
		/// Set by InitSingleton. Every static Spawn_ method dereferences it, so none may run before
		/// InitSingleton.
		/// </summary>
		public static UI_Popup_Buy instance = null;

		/// <summary>
		/// Character type from Spawn_BuyCharacter, passed to the character creation popup after
		/// confirm.
		/// </summary>
		private int buy_character_char_type = 0;

		// Skill - Use Starter
		public byte learn_active_skill_slot_id = 0;
		/// <summary>
		/// Skill id and target level (current level plus one), saved by Spawn_LearnActiveSkill.
		/// </summary>
		public int learn_active_skill_id = 0;
		public int learn_skill_level = 0;
		/// <summary>
		/// Uid of the item passed to Spawn_LearnActiveSkill, kept with the skill fields.
		/// </summary>
		public long skill_stone_uid;
		
		// Craft - Use Starter
		public byte craft_item_slot_id = 0;
		/// <summary>
		/// Slot and recipe that OnResult_CraftItem sends in ProduceItemReq.
		/// </summary>
		public int  craft_id = 0;
		
		// Buy Hero
		public RefHeroes_Record buy_ref_hero;
        
		// Buy Cash Item
		public GarriNex.MainUI.UI_CashShopItemSlot parent_slot;
		/// <summary>
		/// Shop slots that opened a cash purchase. After a successful buy, OnResult_BuyCashItem
		/// updates their cool time and sets them to null. They stay set after a failed or cancelled
		/// purchase.
		/// </summary>
		public GarriNex.MainUI.UI_CashShopItemPackage parent_package_slot;

		// 친구 쿨타임 초기화..
		public string account_id;
		/// <summary>
		/// Friend account and list entry targeted by the cool time reset. ResetFriendCooltimeReq
		/// receives the id and the type, and refresh_slot is redrawn on success.
		/// </summary>
		public string account_type;
		public GarriNex.MainUI.UI_Select_Friend_Guardian_Item refresh_slot;
		/// <summary>
		/// Ruby price that is shown in the popup and then rechecked against Cash in
		/// OnResetFriendCooltime.
		/// </summary>
		public int reset_cost = 0;
		#endregion // Interface

		#region Popup_SellGuardian
		/// <summary>
		/// Set by Spawn_SellGuardian. A uid of 0 makes OnSellGuardian skip the request. The name
		/// also gates analytics, which are written only while it is non-empty, and the handlers
		/// reset it to empty.
		/// </summary>
		private long sell_guardian_uid = 0;
		private string sell_guardian_name = string.Empty;
		/// <summary>
		/// Per-guardian price from the ref data, used for the single price and for the sell-all
		/// total.
		/// </summary>
		private int	  sell_guardian_price = 0;
		private int   sell_guardian_type = 0;
		// 길드원 동시 판매 목록
		List<long> sell_guardian_list = null;
		#endregion // Popup_SellGuardian

		#region Popup_SellEquipItem
		/// <summary>
		/// Uid, English name and price of the equipment for sale; GetPrice is truncated to int for
		/// display and analytics.
		/// </summary>
		private long sell_item_uid = 0;
		private string sell_item_name = string.Empty;
		private int sell_item_price = 0;
		#endregion // Popup_SellEquipItem

		#region Popup_SellRuneItem
		/// <summary>
		/// The same three values for a rune. OnSellRuneItem empties the name when it reaches its
		/// end.
		/// </summary>
		private long sell_rune_uid = 0;
		private string sell_rune_name = string.Empty;
		private int sell_rune_price = 0;
		#endregion // Popup_SellRuneItem

		#region Popup_OpenGoblinShopSlot
		/// <summary>
		/// Slot index sent with OpenGoblinShopSlotReq.
		/// </summary>
		private short goblin_shop_slot_index = 0;
		/// <summary>
		/// Currency code and amount of the pending goblin shop action. They are set by the
		/// open-slot, refresh and other-cost spawns and compared with the matching balance in their
		/// handlers.
		/// </summary>
		public byte goblin_shop_cost_type = 0;
		public int goblin_shop_cost_value = 0;
		#endregion // Popup_OpenGoblinShopSlot

		#region Popup_BuyOtherCost
		/// <summary>
		/// Item the player tried to buy when Spawn_BuyOtherCost ran. Its ShopProductData supplies
		/// the group and slot for the follow-up purchase.
		/// </summary>
		public GameItem goblin_shop_buy_item = null;
		/// <summary>
		/// Shop type sent with every goblin shop request from this popup.
		/// </summary>
		public byte goblin_shop_type = 0;
		/// <summary>
		/// Shortfall in the original currency and that currency's code, both passed unchanged to
		/// BuyNicheCoinReq.
		/// </summary>
		private int remain_coin_value = 0;
		private byte pre_cost_type = 0;
		#endregion // Popup_BuyOtherCost
		
		#region Support methods
		/// <summary>
		/// Wires the three buttons to handlers by method name; the strings must stay in step with
		/// OnBtnClose, OnBtnBuy and OnBtnExtra.
		/// </summary>
		public override void Start()
		{
			base.Start();
			
			btn_close.SetCallback(this.gameObject, "OnBtnClose");
			btn_buy.SetCallback(this.gameObject, "OnBtnBuy");   
			btn_extra.SetCallback(this.gameObject, "OnBtnExtra");   
		}

		/// <summary>
		/// Raises the global input layer by one and moves this panel's controls onto the new layer.
		/// It also saves the chat plus button's layer before setting that button to 0. Each call
		/// has to be balanced by one FadeOut.
		/// </summary>
		public override void FadeIn()
		{
			base.FadeIn();
			if(GarriNex.MainUI.UI_Chat.instance != null)
			{
				chat_input_layer = GarriNex.MainUI.UI_Chat.instance.btn_plus.input_layer;
				GarriNex.MainUI.UI_Chat.instance.btn_plus.SetInputLayer(0);
			}
			TelteLor.InputModule.LayerUp();
			BaseControl.SetInputLayer(this.transform, TelteLor.InputModule.layer);
		}
		
		/// <summary>
		/// Undoes FadeIn in reverse order: it lowers the layer, then restores the saved chat button
		/// layer. An extra FadeOut for the same FadeIn would call LayerDown one more time.
		/// </summary>
		public override void FadeOut()
		{
			TelteLor.InputModule.LayerDown();
			
			if(GarriNex.MainUI.UI_Chat.instance != null)
			{
				GarriNex.MainUI.UI_Chat.instance.btn_plus.SetInputLayer(chat_input_layer);
			}
			
			base.FadeOut();
		}
		
		/// <summary>
		/// Deactivates the panel only at the end of a fade out and leaves it active after a fade
		/// in.
		/// </summary>
		private void OnFadeEnd(bool is_fade_out)
		{
			if(is_fade_out)
			{
				this.gameObject.SetActive(false);
			}
		}
		
		/// <summary>
		/// Disables all controls under the panel before sending confirm as true; only the next Show
		/// enables them again.
		/// </summary>
		private void OnBtnBuy(TelteLor.UI.ButtonControl b)
		{
			TelteLor.UI.BaseControl.EnableControl(this.transform, false);
			SendMessage(callback_method, true);
		}
		
		/// <summary>
		/// Same as OnBtnBuy but passes false, so the handler takes its cancel branch.
		/// </summary>
		private void OnBtnClose(TelteLor.UI.ButtonControl b)
		{
			TelteLor.UI.BaseControl.EnableControl(this.transform, false);
			SendMessage(callback_method, false);
		}
		
		/// <summary>
		/// Registers this component as the shared instance and hides the panel until a Spawn_
		/// method shows it.
		/// </summary>
		private void InitSingleton()
        {
            instance = this;
			this.gameObject.SetActive(false);
        }
		
		/// <summary>
		/// Common open path: it activates the panel, puts the buttons back in the default layout
		/// with the sell-all row hidden, re-enables controls, fills the texts and stores the
		/// handler name. cost_type is matched against ItemCostType codes. A GOLD code picks
		/// icon_texs[0], and a code outside the three leaves the previous popup's icon. The price
		/// uses N0, so 12345 is shown with a group separator and no decimals.
		/// </summary>
		private void Show(string cm, string t, string m, string bm, int cost_type, int price)
		{
			this.gameObject.SetActive(true);

			tr_default.transform.localPosition = instance.ref_btn_pos[0];
			tr_extra.gameObject.SetActive(false);

			TelteLor.UI.BaseControl.EnableControl(this.transform, true);
			
			this.title.SetText(t);
			this.desc.SetText(m);
			this.btn_msg.SetText(bm);
			this.callback_method = cm;

			switch(cost_type)
			{
			case (byte)ItemCostType.GOLD: 		money_icon.SetTexture(icon_texs[0]); break;
			case (byte)ItemCostType.RUBY: 		money_icon.SetTexture(icon_texs[1]); break;
			case (byte)ItemCostType.FRIEND_PT: 	money_icon.SetTexture(icon_texs[2]); break;
			}
			
			this.money_value.SetText(price.ToString("N0"));

			FadeIn();
		}
		
		/// <summary>
		/// Same as the cost-code Show, but the body goes through MakeTextBlocks and SetTextBlocks.
		/// It is used for longer messages such as the energy top-up and the other-cost offer.
		/// </summary>
		private void Show_TextBlock(string cm, string t, string m, string bm, int cost_type, int price)
		{
			this.gameObject.SetActive(true);

			tr_default.transform.localPosition = instance.ref_btn_pos[0];
			tr_extra.gameObject.SetActive(false);

			TelteLor.UI.BaseControl.EnableControl(this.transform, true);
			
			this.title.SetText(t);
			this.desc.SetTextBlocks(TelteLor.UI.TextLabel.MakeTextBlocks(m));
			this.btn_msg.SetText(bm);
			this.callback_method = cm;

			switch(cost_type)
			{
			case (byte)ItemCostType.GOLD: 		money_icon.SetTexture(icon_texs[0]); break;
			case (byte)ItemCostType.RUBY: 		money_icon.SetTexture(icon_texs[1]); break;
			case (byte)ItemCostType.FRIEND_PT: 	money_icon.SetTexture(icon_texs[2]); break;
			}
			
			this.money_value.SetText(price.ToString("N0"));

			FadeIn();
		}
		
		/// <summary>
		/// Variant for fixed prices: is_cash true shows icon_texs[1] and false shows icon_texs[0].
		/// Slot expansions pass true; skill training and selling pass false.
		/// </summary>
		private void Show(string cm, string t, string m, string bm, bool is_cash, int price)
		{
			this.gameObject.SetActive(true);

			tr_default.transform.localPosition = instance.ref_btn_pos[0];
			tr_extra.gameObject.SetActive(false);

			TelteLor.UI.BaseControl.EnableControl(this.transform, true);
			
			this.title.SetText(t);
			this.desc.SetText(m);
			this.btn_msg.SetText(bm);
			this.callback_method = cm;
			
			if(is_cash) money_icon.SetTexture(icon_texs[1]);
			else        money_icon.SetTexture(icon_texs[0]);
			
			this.money_value.SetText(price.ToString("N0"));

			FadeIn();
		}
		
		/// <summary>
		/// Text-block form of the bool variant, used by the sell popups.
		/// </summary>
		private void Show_TextBlock(string cm, string t, string m, string bm, bool is_cash, int price)
		{
			this.gameObject.SetActive(true);

			tr_default.transform.localPosition = instance.ref_btn_pos[0];
			tr_extra.gameObject.SetActive(false);

			TelteLor.UI.BaseControl.EnableControl(this.transform, true);
			
			this.title.SetText(t);
			this.desc.SetTextBlocks(TelteLor.UI.TextLabel.MakeTextBlocks(m));
			this.btn_msg.SetText(bm);
			this.callback_method = cm;
			
			if(is_cash) money_icon.SetTexture(icon_texs[1]);
			else        money_icon.SetTexture(icon_texs[0]);
			
			this.money_value.SetText(price.ToString("N0"));

			FadeIn();
		}
		#endregion // Support methods


		#region Msg Box - Expand Slot
		//*************************************************************
		// 인벤토리 확장
		//*************************************************************
		public static void Spawn_ExpandInventory()
		{
			// Puts the configured ruby cost in both the body text and the price label.
			// OnResult_ExpandInventory reads the same key again instead of keeping this value.
			int slot_cost = RefConfig.GetInstance().GetInt("cash_for_extending_slot_of_inventory");
			
			instance.Show( 
							"OnResult_ExpandInventory", 
							TelteLor.UI.MultiLangTable.GetString("POPUP_INVENTORY_ADD_TITLE"),
							TelteLor.UI.MultiLangTable.GetString("POPUP_INVENTORY_ADD_DESCRIPTION", slot_cost.ToString()),
							TelteLor.UI.MultiLangTable.GetString("POPUP_BUTTON_ADDSLOT"), 
							true,
							slot_cost
						 );
		}

		/// <summary>
		/// On confirm it compares the configured cost with Cash before sending anything; when Cash
		/// is short it closes and opens the ruby shop prompt. On an ok reply it logs the ruby
		/// spend, refreshes the inventory slot count and scrolls the inventory to the bottom. Any
		/// other result string is shown in an alert, and cancel only fades out.
		/// </summary>
		private IEnumerator OnResult_ExpandInventory(bool confirm)
		{
			if(confirm)
			{
				int slot_cost = RefConfig.GetInstance().GetInt("cash_for_extending_slot_of_inventory");
				if(slot_cost > GarriNexSandBox.instance.GetGameUserInfo().Cash)
				{
					FadeOut();
					UI_Popup.Spawn_NotEnoughMoney(TelteLor.UI.MultiLangTable.GetString("POPUP_RUBY_SHORT_SHOP_DESCRIPTION"), GarriNex.MainUI.UI_CashShop.Category_Type.Ruby);
					yield break;
				}
				
				TelteLor.MiniJSON.JsonDic result = new TelteLor.MiniJSON.JsonDic();
				yield return GarriNexSandBox.instance.ExtendSlotOfPcInventoryReq(result);
				if(result.GetString("result") == "ok")
				{
					GA_GarriNexEvent.WriteEvent_Economy_UseRuby(ContentsType.ExpandInven, string.Empty, slot_cost);
					
					GarriNex.MainUI.UI_Inventory.instance.RefreshSlotCount();
					GarriNex.MainUI.UI_Inventory.instance.SetForceScrollBottom();
					FadeOut();
				}
				else
				{
					FadeOut();
					UI_Popup.Spawn_CommonAlert(result.GetString("result"));
				}
			}
			else
			{
				FadeOut();
			}
		}
		#endregion // Msg Box - Expand Slot

		#region Msg Box - Expand Guardian Slot
		//*************************************************************
		// 길드원 슬롯 확장
		//*************************************************************
		public static void Spawn_ExpandGuardianSlot()
		{
			// Same flow as the inventory expansion, using the guardian slot cost key.
			int slot_cost = RefConfig.GetInstance().GetInt("cash_for_extending_slot_of_guardian");
			
			instance.Show( 
							"OnResult_ExpandGuardianSlot", 
							TelteLor.UI.MultiLangTable.GetString("POPUP_GUARDIAN_SLOT_ADD_TITLE"),
							TelteLor.UI.MultiLangTable.GetString("POPUP_GUARDIAN_SLOT_ADD_DESCRIPTION", slot_cost.ToString()),
							TelteLor.UI.MultiLangTable.GetString("POPUP_BUTTON_ADDSLOT"), 
							true,
							slot_cost
						 );
		}

		/// <summary>
		/// On ok it refreshes the guardian board's scroll and the inventory count. When the
		/// renewal_guardian_ui patch is applied it also refreshes the slot count of the V2 guardian
		/// box. Otherwise it matches OnResult_ExpandInventory.
		/// </summary>
		private IEnumerator OnResult_ExpandGuardianSlot(bool confirm)
		{
			if(confirm)
			{

				int slot_cost = RefConfig.GetInstance().GetInt("cash_for_extending_slot_of_guardian");
				if(slot_cost > GarriNexSandBox.instance.GetGameUserInfo().Cash)
				{
					FadeOut();
					UI_Popup.Spawn_NotEnoughMoney(TelteLor.UI.MultiLangTable.GetString("POPUP_RUBY_SHORT_SHOP_DESCRIPTION"), GarriNex.MainUI.UI_CashShop.Category_Type.Ruby);
					yield break;
				}
				
				TelteLor.MiniJSON.JsonDic result = new TelteLor.MiniJSON.JsonDic();
				yield return GarriNexSandBox.instance.ExtendSlotOfUserGuardianReq(result);
				if(result.GetString("result") == "ok")
				{
					GA_GarriNexEvent.WriteEvent_Economy_UseRuby(ContentsType.ExpandGuardianSlot, string.Empty, slot_cost);
					
					GarriNex.MainUI.UI_Inventory.instance.RefreshSlotCount();
					GarriNex.MainUI.UI_Inventory.instance.guardian_board.SetForceScrollBottom();
					
					if(VersionConfig.IsPatchApplied("renewal_guardian_ui")) 
					{
						GarriNex.MainUI.UI_GuardianBoxV2.instance.RefreshSlotCount();
					}
					FadeOut();
				}
				else 
				{
					FadeOut();
					UI_Popup.Spawn_CommonAlert(result.GetString("result"));
				}
			}
			else
			{
				FadeOut();
			}
		}
		#endregion // Popup_ExpandGuardianSlot
		
		#region Popup_ExpandStorage
		//*************************************************************
		// 저장창고 확장
		//*************************************************************
		public static void Spawn_ExpandStorage()
		{
			int slot_cost = RefConfig.GetInstance().GetInt("cash_for_extending_slot_of_storage");
			
			instance.Show( 
							"OnResult_ExpandStorage", 
							TelteLor.UI.MultiLangTable.GetString("POPUP_STORAGE_ADD_TITLE"),
							TelteLor.UI.MultiLangTable.GetString("POPUP_STORAGE_ADD_DESCRIPTION", "5", slot_cost.ToString()),
							TelteLor.UI.MultiLangTable.GetString("POPUP_BUTTON_ADDSLOT"), 
							true,
							slot_cost
						 );
		}

		/// <summary>
		/// Fades out before the request, so the popup is already closing while
		/// ExtendSlotOfUserStorageReq runs. There is no local balance check here, and only a non-ok
		/// result gives feedback, as an alert.
		/// </summary>
		private IEnumerator OnResult_ExpandStorage(bool confirm)
		{
			FadeOut();
			if(confirm)
			{
				TelteLor.MiniJSON.JsonDic result = new TelteLor.MiniJSON.JsonDic();
				yield return GarriNexSandBox.instance.ExtendSlotOfUserStorageReq(result);
				if(result.GetString("result") != "ok")
				{
					UI_Popup.Spawn_CommonAlert(result.GetString("result"));
				}
			}
		}
		#endregion // Popup_ExpandStorage
		
		#region Popup_BuyCharacter
		//*************************************************************
		// 캐릭터 구매
		//*************************************************************
		public static void Spawn_BuyCharacter(int char_type, string char_name)
		{
			// The type is stored before Show so the handler can pass it on. The price comes from
			// RefShopInfo and also appears in the body, formatted with N0.
			instance.buy_character_char_type = char_type;

			int cost = RefShopInfo.GetInstance().GetCharacterPrice(char_type);
			
			instance.Show( 
							"OnResult_BuyCharacter", 
							TelteLor.UI.MultiLangTable.GetString("POPUP_CHA_ADD_TITLE", char_name),
							TelteLor.UI.MultiLangTable.GetString("POPUP_CHA_ADD_DESCRIPTION", char_name, cost.ToString("N0")),
							TelteLor.UI.MultiLangTable.GetString("TOWN_CHA_CHANGE_BUY"), 
							true,
							cost
						 );
		}

		/// <summary>
		/// Closes first. On confirm it sends no request of its own and opens the character creation
		/// popup with the stored type.
		/// </summary>
		private IEnumerator OnResult_BuyCharacter(bool confirm)
		{
			FadeOut();
			if(confirm)
			{
				// 생성창으로 이동한다.
				UI_Popup_CreateChar.instance.Show(1, buy_character_char_type, string.Empty);
			}
			yield return 0;
		}
		#endregion // Popup_BuyCharacter


		#region Popup_LearnSkill
		//*************************************************************
		// 스킬 레벨업 예약
		//*************************************************************
		public static void Spawn_LearnActiveSkill(byte slot_id, SkillActive skill_active, long item_uid)
		{
			// Stores the slot, skill id, item uid and next level before showing. The price is
			// cost_to_learn from the next training record, truncated to int and shown with the
			// gold icon.
			instance.learn_active_skill_slot_id = slot_id;
			instance.learn_active_skill_id = skill_active.GetSkillID();
			instance.skill_stone_uid = item_uid;
			instance.learn_skill_level = skill_active.GetLevel() + 1;
			
			SandBox.RefSkillActiveTraining.RefSkillActiveTraining_Record ref_active_training = skill_active.GetNextTrainingInfo();
			
			int training_cost = (int)ref_active_training.cost_to_learn;
			
			instance.Show( 
							"OnResult_LearnActiveSkill", 
							TelteLor.UI.MultiLangTable.GetString("POPUP_TRAINING_ACTIVE_LEARN_TITLE"),
							TelteLor.UI.MultiLangTable.GetString("POPUP_TRAINING_ACTIVE_LEARN_DESCRIPTION", skill_active.GetName(), skill_active.GetNextLevelText()),
							TelteLor.UI.MultiLangTable.GetString("TRAINING_SKILL_GARRINEX_START"), 
							false,
							training_cost
						 );
		}

		private IEnumerator OnResult_LearnActiveSkill(bool confirm)
		{
			if(confirm)
			{
				TelteLor.MiniJSON.JsonDic result = new TelteLor.MiniJSON.JsonDic();
				if(result.GetString("result") != "ok")
				{
					FadeOut();
					yield break;
				}
				GarriNex.SandBox.UserQuest.Check_n_Complete(410);
				GarriNex.MainUI.UI_SkillBox.instance.RefreshTrainingDummy();
				GarriNex.MainUI.UI_SkillBox.instance.StartTraningAnimation(true);
			}
			FadeOut();
		}
		#endregion // Popup_LearnSkill

		#region Popup_ResetPassiveSkills
		/// <summary>
		/// The price is a fixed 1000, shown as rubies in both the body and the price label.
		/// </summary>
		public static void Spawn_ResetPassiveSkills()
		{
			int cost = 1000;
			instance.Show( 
				"OnResult_ResetPassiveSkills", 
				TelteLor.UI.MultiLangTable.GetString("POPUP_ABILITY_POINT_RESET_TITLE"),
				TelteLor.UI.MultiLangTable.GetString("POPUP_ABILITY_POINT_RESET_DESCRIPTION", cost.ToString()),
				TelteLor.UI.MultiLangTable.GetString("POPUP_ABILITY_POINT_RESET_TITLE"), 
				true,
				cost
			);
		}
		private IEnumerator OnResult_ResetPassiveSkills(bool confirm)
		{
			yield break;
		}
		#endregion // Popup_ResetPassiveSkills

		#region Popup_ExpandSkillTrainingSlot
		//*************************************************************
		// 스킬 훈련 슬롯 확장
		//*************************************************************
		public static void Spawn_ExpandSkillTrainingSlot()
		{
			// The config stores this cost as a double, and the cast to int truncates it: 49.9
			// becomes 49.
			int slot_cost = (int)RefConfig.GetInstance().GetDouble("cash_for_extending_slot_of_skill_training_dummy");
			
			instance.Show( 
							"OnResult_ExpandSkillTrainingSlot", 
							TelteLor.UI.MultiLangTable.GetString("POPUP_TRAINING_SCARECROW_BUY_TITLE"),
							TelteLor.UI.MultiLangTable.GetString("POPUP_TRAINING_SCARECROW_BUY_DESCRIPTION", slot_cost.ToString()),
							TelteLor.UI.MultiLangTable.GetString("POPUP_BUTTON_ADDSLOT"), 
							true,
							slot_cost
						 );
		}

		/// <summary>
		/// Offers the same expansion, with the same handler and price, as
		/// Spawn_ExpandSkillTrainingSlot; only the description text differs, and it leaves the
		/// price out.
		/// </summary>
		public static void Spawn_Training_NeedMoreSlot(AudioClip a_add_slot)
		{
			int slot_cost = (int)RefConfig.GetInstance().GetDouble("cash_for_extending_slot_of_skill_training_dummy");
			
			instance.Show( 
							"OnResult_ExpandSkillTrainingSlot", 
							TelteLor.UI.MultiLangTable.GetString("POPUP_TRAINING_SCARECROW_BUY_TITLE"),
							TelteLor.UI.MultiLangTable.GetString("POPUP_TRAINING_SCARECROW_SHORT_DESCRIPTION"),
							TelteLor.UI.MultiLangTable.GetString("POPUP_BUTTON_ADDSLOT"), 
							true,
							slot_cost
						 );
		}

		/// <summary>
		/// On confirm it reads the truncated cost again and sends the player to the ruby shop
		/// prompt when Cash is lower. Otherwise it ends by fading out.
		/// </summary>
		private IEnumerator OnResult_ExpandSkillTrainingSlot(bool confirm)
		{
			if(confirm)
			{
				int slot_cost = (int)RefConfig.GetInstance().GetDouble("cash_for_extending_slot_of_skill_training_dummy");
				if(slot_cost > GarriNexSandBox.instance.GetGameUserInfo().Cash)
				{
					FadeOut();
					UI_Popup.Spawn_NotEnoughMoney(TelteLor.UI.MultiLangTable.GetString("POPUP_RUBY_SHORT_SHOP_DESCRIPTION"), GarriNex.MainUI.UI_CashShop.Category_Type.Ruby);
					yield break;
				}
				
				TelteLor.MiniJSON.JsonDic result = new TelteLor.MiniJSON.JsonDic();
				if(result.GetString("result") == "ok")
				{
					TelteLor.Audio.SoundEffectModule.PlayFromResources("audio_common/effect_default_add_slot", 0f);
				}
			}
			
			FadeOut();
			yield break;
		}
		#endregion // Popup_ExpandSkillTrainingSlot
		
        #region Popup_BuyNowComplete
		/// <summary>
		/// data must hold a "ruby" key, or the indexer throws KeyNotFoundException; the Craft type
		/// also needs "slot_id". The type and the dictionary reference are stored after Show, which
		/// does not touch them, for OnResult_BuyNowComplete.
		/// </summary>
		public static void Spawn_BuyNowComplete(MsgBoxType sub_type, Dictionary<string,long> data)
		{
			int cost = (int)data["ruby"];
			instance.Show( 
							"OnResult_BuyNowComplete", 
							TelteLor.UI.MultiLangTable.GetString("TRAINING_SKILL_GARRINEX_FINISH_NOW"),
							TelteLor.UI.MultiLangTable.GetString("POPUP_BUY_NOW_COMPLETE", cost.ToString()),
							TelteLor.UI.MultiLangTable.GetString("TRAINING_SKILL_GARRINEX_FINISH_NOW"), 
							true,
							cost
						 );
			
			instance.msgbox_type = sub_type;
			instance.msgbox_data = data;
		}

		/// <summary>
		/// Rechecks the ruby price against Cash, then branches on the stored type. Craft sends
		/// ProduceItemCompleteReq for the stored slot. Decompose sends FinishNowDecomposingReq and,
		/// on ok, cancels the local notification and resets the decompose input state. Unless the
		/// balance prompt ended it early, the type returns to None and the data is cleared before
		/// fading out.
		/// </summary>
		private IEnumerator OnResult_BuyNowComplete(bool confirm)
		{
			if(confirm)
			{
				int cost = (int)msgbox_data["ruby"];
				if(cost > GarriNexSandBox.instance.GetGameUserInfo().Cash)
				{
					FadeOut();
					UI_Popup.Spawn_NotEnoughMoney(TelteLor.UI.MultiLangTable.GetString("POPUP_RUBY_SHORT_SHOP_DESCRIPTION"), GarriNex.MainUI.UI_CashShop.Category_Type.Ruby);
					yield break;
				}

				TelteLor.MiniJSON.JsonDic result = new TelteLor.MiniJSON.JsonDic();
				switch(instance.msgbox_type)
				{
				case MsgBoxType.Skill_Training:
					{
						if(result.GetString("result") == "ok")
						{
							GarriNex.MainUI.UI_Training.instance.result.gameObject.SetActive(true);
						}
					}break;
				case MsgBoxType.Craft:
					{
						yield return GarriNexSandBox.instance.ProduceItemCompleteReq((byte)instance.msgbox_data["slot_id"], 1, result);
					}break;
				case MsgBoxType.Decompose:
					{
						yield return GarriNexSandBox.instance.FinishNowDecomposingReq(result);
						if(result.GetString("result") == "ok")
						{
							GarriNex.MainUI.UI_Decompose.instance.CancelLocalNotify();
							GarriNex.MainUI.UI_Decompose.instance.SetInputState();
						}
					}break;
				}
			}
			
			instance.msgbox_type = MsgBoxType.None;
			// Only the reference was stored, so Clear empties the caller's own dictionary; a
			// caller that keeps it will find it empty afterwards.
			if(instance.msgbox_data != null)
			{
				instance.msgbox_data.Clear();
			}
			FadeOut();
		}
        #endregion // Popup_BuyNowComplete
		
        #region Popup_CraftItem
		//*************************************************************
		// 아이템 제작
		//*************************************************************
		public static void Spawn_CraftItem(byte slot_id, int craft_id)
		{
			// Skips the confirmation step. It stores the slot and recipe and fades the panel in
			// without calling Show, so no texts, price or callback are set, then starts
			// OnResult_CraftItem with confirm already true. The FadeOut at the end of that handler
			// balances this FadeIn.
			instance.craft_item_slot_id = slot_id;
			instance.craft_id = craft_id;
			instance.gameObject.SetActive(true);
			instance.FadeIn();
			instance.StartCoroutine(instance.OnResult_CraftItem(true));
		}

		/// <summary>
		/// A non-ok reply is only written to Debug.Log, with no alert. The panel fades out in every
		/// case.
		/// </summary>
		private IEnumerator OnResult_CraftItem(bool confirm)
		{
			if(confirm)
			{
				TelteLor.MiniJSON.JsonDic result = new TelteLor.MiniJSON.JsonDic();
				
				yield return  GarriNexSandBox.instance.ProduceItemReq(instance.craft_item_slot_id, instance.craft_id, 0, 0, result);
				if(result.GetString("result") != "ok")
				{
					Debug.Log("Craft Fail!!");
				}
			}
			
			FadeOut();
		}
        #endregion // Popup_CraftItem


		#region Popup_ExpandCraftSlot
		//*************************************************************
		// 제작 슬롯 확장
		//*************************************************************
		public static void Spawn_ExpandCraftSlot()
		{
			// The craft slot cost is read as a double and truncated to int.
			// Spawn_Craft_NeedMoreSlot shows the same offer with a message that leaves the price
			// out.
			int slot_cost = (int)RefConfig.GetInstance().GetDouble("cash_for_extending_slot_of_craft");
			
			instance.Show( 
							"OnResult_ExpandCraftSlot", 
							TelteLor.UI.MultiLangTable.GetString("POPUP_ALCHEMY_TABLE_BUY_TITLE"),
							TelteLor.UI.MultiLangTable.GetString("POPUP_ALCHEMY_TABLE_BUY_DESCRIPTION", slot_cost.ToString()),
							TelteLor.UI.MultiLangTable.GetString("POPUP_BUTTON_ADDSLOT"), 
							true,
							slot_cost
						 );
		}
		public static void Spawn_Craft_NeedMoreSlot()
		{
			int slot_cost = (int)RefConfig.GetInstance().GetDouble("cash_for_extending_slot_of_craft");
			
			instance.Show( 
							"OnResult_ExpandCraftSlot", 
							TelteLor.UI.MultiLangTable.GetString("POPUP_ALCHEMY_TABLE_BUY_TITLE"),
							TelteLor.UI.MultiLangTable.GetString("POPUP_ALCHEMY_TABLE_SHORT_DESCRIPTION"),
							TelteLor.UI.MultiLangTable.GetString("POPUP_BUTTON_ADDSLOT"), 
							true,
							slot_cost
						 );
		}

		/// <summary>
		/// Checks Cash, sends ProduceItemExtendSlotReq and plays the add-slot sound on ok. A failed
		/// request closes without an alert.
		/// </summary>
		private IEnumerator OnResult_ExpandCraftSlot(bool confirm)
		{
			if(confirm)
			{
				int slot_cost = (int)RefConfig.GetInstance().GetDouble("cash_for_extending_slot_of_craft");
				if(slot_cost > GarriNexSandBox.instance.GetGameUserInfo().Cash)
				{
					FadeOut();
					UI_Popup.Spawn_NotEnoughMoney(TelteLor.UI.MultiLangTable.GetString("POPUP_RUBY_SHORT_SHOP_DESCRIPTION"), GarriNex.MainUI.UI_CashShop.Category_Type.Ruby);
					yield break;
				}
				
				TelteLor.MiniJSON.JsonDic result = new TelteLor.MiniJSON.JsonDic();
				yield return GarriNexSandBox.instance.ProduceItemExtendSlotReq(result);
				if(result.GetString("result") == "ok")
				{
					TelteLor.Audio.SoundEffectModule.PlayFromResources("audio_common/effect_default_add_slot", 0f);
				}
			}
			
			FadeOut();
			yield break;
		}
		#endregion // // Popup_ExpandCraftSlot
		
        #region Popup_BuyHero
		//*************************************************************
		// 영웅 구매
		//*************************************************************
		public static void Spawn_BuyHero(RefHeroes_Record ref_hero)
		{
			// The price is the hero record's cost_cash, shown as rubies, and the hero name is
			// wrapped in single quotes in the body. The record is stored on instance after Show
			// for the handler named OnResult_BuyHero.
			int cost = ref_hero.cost_cash;
			instance.Show( 
							"OnResult_BuyHero", 
							TelteLor.UI.MultiLangTable.GetString("POPUP_BUY_HERO_TITLE"), 
							TelteLor.UI.MultiLangTable.GetString("POPUP_BUY_HERO_DESCRIPTION", "'"+RefGameText.GetName(ref_hero.hero_ref_id)+"'"),
							TelteLor.UI.MultiLangTable.GetString("POPUP_BUTTON_BUY"),
							true,
							cost
						 );
			
			instance.buy_ref_hero = ref_hero;
		}
        #endregion // Popup_BuyHero

        #region Popup_BuyCashItem
		//*************************************************************
		// 캐쉬 아이템 구매
		//*************************************************************
		public static void Spawn_BuyCashItem(MsgBoxType sub_type, Dictionary<string,long> dic)
		{
			// Stores the type and dictionary for OnResult_BuyCashItem. This method always reads
			// product_ref_id, item_count and product_type, reads coin_type only with the
			// goblin_shop patch, and reads cost when it is present.
			instance.msgbox_type = sub_type;
			instance.msgbox_data = dic;
			
			string item_name = "null";
			// The default cost type is RUBY, the code that maps to the cash label below. It changes
			// only when the goblin_shop patch supplies coin_type.
			long cost_type = (long)ItemCostType.RUBY;
			
			// With the goblin_shop patch the name comes from the premium shop and the currency
			// from coin_type. Without the patch the cash shop supplies the name.
			if(VersionConfig.IsPatchApplied("goblin_shop") )
			{
				item_name = GarriNex.MainUI.UI_PremiumShop.instance.GetCashItemName((int)instance.msgbox_data["product_ref_id"]);
				cost_type = dic["coin_type"];
			}
			else
			{
				item_name = GarriNex.MainUI.UI_CashShop.instance.GetCashItemName((int)instance.msgbox_data["product_ref_id"]);
			}
			
			// Currency word for the body text; a code outside the three cases keeps the "-"
			// placeholder.
			string coin_type_text = "-";
			switch(cost_type)
			{
			case (long)ItemCostType.GOLD: coin_type_text = TelteLor.UI.MultiLangTable.GetString("ACHIEVEMENT_REWARD_COIN"); 		break;
			case (long)ItemCostType.RUBY: coin_type_text = TelteLor.UI.MultiLangTable.GetString("ACHIEVEMENT_REWARD_CASH"); 		break;
			case (long)ItemCostType.FRIEND_PT: coin_type_text = TelteLor.UI.MultiLangTable.GetString("ACHIEVEMENT_REWARD_FRIEND"); 	break;
			}

			// A cost in the dictionary takes priority; otherwise the cash shop price for the
			// product is used. On a miss TryGetValue sets cost to 0, and the lookup then
			// overwrites it.
			long cost = 0;
			if(dic.TryGetValue("cost", out cost) == false) 
			{
				cost = GarriNex.MainUI.UI_CashShop.instance.GetCashItemPrice((int)instance.msgbox_data["product_ref_id"]);
			}
			// item_count and product_type are stored as long and narrowed to int.
			int count = (int)instance.msgbox_data["item_count"]; 
			int product_type = (int)instance.msgbox_data["product_type"];
			
			// Energy and resurrection offers pass the gap between the current character's maximum
			// and current value into the message. For example, max energy 100 with 30 left gives
			// 70 in the ENERGY_FULL text. Resurrection computes max RP minus Rp the same way. Both
			// use the text-block Show with the cost code.
			if(product_type == (int)ProductType.Energy || product_type == (int)ProductType.Resurrection)
			{
				PlayerCharacter player = GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter();
				string msg;
				if(product_type == (int)ProductType.Energy)
				{
					int max_add_count = player.GetMaxEnergy() - player.Energy;
					msg = TelteLor.UI.MultiLangTable.GetString("POPUP_SHOP_BUY_CASH_DESCRIPTION_ENERGY_FULL", max_add_count.ToString());
				}
				else
				{
					int max_add_count = player.GetMaxRP() - player.Rp;
					msg = TelteLor.UI.MultiLangTable.GetString("POPUP_SHOP_BUY_CASH_DESCRIPTION_RP_FULL", max_add_count.ToString());
				}

				instance.Show_TextBlock("OnResult_BuyCashItem", TelteLor.UI.MultiLangTable.GetString("POPUP_SHOP_BUY_TITLE"), msg, TelteLor.UI.MultiLangTable.GetString("POPUP_BUTTON_BUY"), (int)cost_type, (int)cost);
			}
			else if(product_type != (int)ProductType.Medicine && count>1)
			{
				// Products with a count above one, except medicine, use the message that includes
				// the count. item_count 3 of a non-medicine product takes this branch, while
				// medicine or item_count 1 takes the next one.
				instance.Show("OnResult_BuyCashItem", TelteLor.UI.MultiLangTable.GetString("POPUP_SHOP_BUY_TITLE"), 
					TelteLor.UI.MultiLangTable.GetString("POPUP_SHOP_BUY_CASH_DESCRIPTION_2", item_name,count.ToString(),cost.ToString(),coin_type_text), 
					TelteLor.UI.MultiLangTable.GetString("POPUP_BUTTON_BUY"), (int)cost_type, (int)cost);
			}
			else
			{
				instance.Show("OnResult_BuyCashItem", TelteLor.UI.MultiLangTable.GetString("POPUP_SHOP_BUY_TITLE"), 
					TelteLor.UI.MultiLangTable.GetString("POPUP_SHOP_BUY_CASH_DESCRIPTION", item_name,cost.ToString(),coin_type_text), 
					TelteLor.UI.MultiLangTable.GetString("POPUP_BUTTON_BUY"), (int)cost_type, (int)cost);
			}
		}

		/// <summary>
		/// The local balance check depends on which key the spawn stored. With "ruby", the value is
		/// compared with Cash. Otherwise "cost" is compared with Gold, Cash or FriendshipPoint
		/// according to coin_type. With neither key no local check is made. Gold and ruby
		/// shortfalls open the matching shop prompt; a friendship point shortfall shows a plain
		/// alert.
		/// </summary>
		private IEnumerator OnResult_BuyCashItem(bool confirm)
		{
			if(confirm)
			{
				long cost = 0;
				if(msgbox_data.TryGetValue("ruby", out cost))
				{
					if(cost > GarriNexSandBox.instance.GetGameUserInfo().Cash)
					{
						FadeOut();
						UI_Popup.Spawn_NotEnoughMoney(TelteLor.UI.MultiLangTable.GetString("POPUP_RUBY_SHORT_SHOP_DESCRIPTION"), GarriNex.MainUI.UI_CashShop.Category_Type.Ruby);
						yield break;
					}
				}
				else if(msgbox_data.TryGetValue("cost", out cost))
				{
					// Whenever "cost" is present, "coin_type" must be present too, because the
					// indexer throws on a missing key.
					long cointype = msgbox_data["coin_type"];
					switch((ItemCostType)cointype)
					{
					case ItemCostType.GOLD:
						if(cost > GarriNexSandBox.instance.GetGameUserInfo().Gold)
						{
							FadeOut();
							UI_Popup.Spawn_NotEnoughMoney(TelteLor.UI.MultiLangTable.GetString("POPUP_GOLD_SHORT_SHOP_DESCRIPTION"), GarriNex.MainUI.UI_CashShop.Category_Type.Gold);
							yield break;
						}
						break;
					case ItemCostType.RUBY:
						if(cost > GarriNexSandBox.instance.GetGameUserInfo().Cash)
						{
							FadeOut();
							UI_Popup.Spawn_NotEnoughMoney(TelteLor.UI.MultiLangTable.GetString("POPUP_RUBY_SHORT_SHOP_DESCRIPTION"), GarriNex.MainUI.UI_CashShop.Category_Type.Ruby);
							yield break;
						}
						break;
					case ItemCostType.FRIEND_PT:
						if(cost > GarriNexSandBox.instance.GetGameUserInfo().FriendshipPoint)
						{
							FadeOut();
							UI_Popup.Spawn_CommonAlert(TelteLor.UI.MultiLangTable.GetString("POPUP_NOT_ENOUGH_FRIEND_POINT"));
							yield break;
						}
						break;
					}
				}
												
				TelteLor.MiniJSON.JsonDic result = new TelteLor.MiniJSON.JsonDic();
				// The goblin_shop patch selects the V2 buy request, which takes the product id
				// before the result rather than after it.
				if(VersionConfig.IsPatchApplied("goblin_shop"))
				{
					yield return GarriNexSandBox.instance.BuyRefShopItemV2Req((int)msgbox_data["product_ref_id"], result);
				}
				else
				{
					yield return GarriNexSandBox.instance.BuyRefShopItemReq(result, (int)msgbox_data["product_ref_id"] );
				}
				// On ok it logs the purchase from the ref shop data and refreshes the guardian
				// views if any granted item is a guardian or a hero. It then updates the shop
				// slots the purchase came from, and refreshes the battle result energy labels if
				// that screen is open.
				if(result.GetString("result") == "ok")
				{
					int category = (int)msgbox_data["category"];
					int product_ref_id =  (int)msgbox_data["product_ref_id"];
					RefShopInfo.RefShopInfo_Record rsr = GarriNex.SandBox.RefShopInfo.GetInstance().GetShopRefData(product_ref_id);
					if(rsr!=null)
					{
						// The analytics label is the resource followed by its count, for example
						// "{resource}(Count 5)".
						string item_name = string.Format("{0}(Count {1})",rsr.resource, rsr.count);
						GA_GarriNexEvent.WriteEvent_Shop_BuyCashItem(category, item_name, rsr.cost_cash);
					}
					
					bool refresh_guardian = false;
					// "_items" lists the granted items. The loop stops at the first item whose ref
					// type is one of the four guardian types or HERO, because one match is enough
					// to trigger the refresh. A missing array skips the scan.
					List<object> items = result.GetArray("_items");
					if(items != null)
					{
						int item_ref_id = 0;
						foreach(TelteLor.MiniJSON.JsonDic dic in items)
						{
							item_ref_id = dic.GetInt("ref_id");
							if(RefItems.GetRefItem(item_ref_id).type == (int)ItemType.ATTACK_GUARDIAN ||
							   RefItems.GetRefItem(item_ref_id).type == (int)ItemType.ABILITY_GUARDIAN ||
							   RefItems.GetRefItem(item_ref_id).type == (int)ItemType.SUPPORT_GUARDIAN ||
							   RefItems.GetRefItem(item_ref_id).type == (int)ItemType.ANIMAL_GUARDIAN ||
							   RefItems.GetRefItem(item_ref_id).type == (int)ItemType.HERO)
							{
								refresh_guardian = true;
								break;
							}
						}
					}

					// The renewal_guardian_ui patch decides whether the V2 guardian box or the
					// older one is refreshed.
					if(refresh_guardian)
					{
						if(VersionConfig.IsPatchApplied("renewal_guardian_ui"))
						{
							GarriNex.MainUI.UI_GuardianBoxV2.instance.guardian.Refresh();
						}
						else
						{
							GarriNex.MainUI.UI_GuardianBox.instance.guardian.RefreshGuardian();
						}
					}
					
					// Clearing each slot reference after use keeps a later purchase from updating
					// a slot it did not start from.
					if(instance.parent_slot != null)
					{
						instance.parent_slot.CheckNextBuyCoolTime();
						parent_slot = null;
					}
					
					if(instance.parent_package_slot != null)
					{
						instance.parent_package_slot.CheckNextBuyCoolTime();
						instance.parent_package_slot.SetItemState();
						parent_package_slot = null;
					}
					
					// Runs only when a field session exists and the normal battle result panel is
					// active. The replay label gets the map's play_energy, and when raid info with
					// map data exists, the raid label gets the raid map's play_energy.
					if(GarriNex.Field.FieldControl.instance!=null 
					   && GarriNex.Field.UI_BattleResult_Normal.instance != null 
					   && GarriNex.Field.UI_BattleResult_Normal.instance.gameObject.activeSelf)
					{
						GarriNex.Field.UI_BattleResult_Normal.instance.txt_replay_energy.SetText((GarriNex.Field.FieldControl.instance.GetRefMap().play_energy).ToString());
						
						// 소탕에 에너지가 젤 적게 들어가는 지역으로 되어 있다. 레이드의 경우 지역의 play_energy 가 다를 수 있어서 레이드의 play_energy 를 다시 계산해준다.
						GarriNex.SandBox.UserRaidBattleInfo user_raid_info = GarriNexSandBox.instance.GetGameUserInfo().GetRaidBattleInfo();
						if(user_raid_info != null && user_raid_info.ref_map_data != null)
						{
							GarriNex.Field.UI_BattleResult_Normal.instance.txt_raid_energy.SetText(user_raid_info.ref_map_data.play_energy.ToString());
						}
					}
					
					FadeOut();
				}
				else
				{
					FadeOut();
					UI_Popup.Spawn_CommonSendReqError(result.GetString("result"));
				}
			}
			else
			{
				FadeOut();
			}
		}
        #endregion // Popup_BuyCashItem


		#region Popup_ExpandDecomposeBtn
		//*************************************************************
		// 분해 버튼 추가
		//*************************************************************
		public static void Spawn_ExpandDecomposeBtn()
		{
			// The price grows with the current maximum: the fee times (MaxDecomposingSlotCount +
			// 1). A fee of 50 with a current maximum of 2 costs 150.
			int cost = RefConfig.GetInstance().GetInt("increasing_fee_of_max_decomposing_slot_count") * (GarriNexSandBox.instance.GetGameUserInfo().MaxDecomposingSlotCount+1);

			instance.Show( 
							"OnResult_ExpandDecomposeBtn", 
							TelteLor.UI.MultiLangTable.GetString("POPUP_TITLE_CONFIRM"),
							TelteLor.UI.MultiLangTable.GetString("POPUP_DECOMPOSE_ACTIVATE_BUTTON", cost.ToString()),
							TelteLor.UI.MultiLangTable.GetString("POPUP_BUTTON_BUY"), 
							true,
							cost
						 );
		}

		/// <summary>
		/// Closes first, then sends IncreaseDecomposingMaxSlotCountReq with no local balance check.
		/// Only a non-ok result is reported, as an alert.
		/// </summary>
		private IEnumerator OnResult_ExpandDecomposeBtn(bool confirm)
		{
			FadeOut();
			if(confirm)
			{
				TelteLor.MiniJSON.JsonDic result = new TelteLor.MiniJSON.JsonDic();
				yield return GarriNexSandBox.instance.IncreaseDecomposingMaxSlotCountReq(result);
				if(result.GetString("result") != "ok")
				{
					UI_Popup.Spawn_CommonAlert(result.GetString("result"));
				}
			}
		}
        #endregion // Popup_ExpandDecomposeBtn

		
        #region Popup_ResetFriendCooltime

		/// <summary>
		/// Stores the target account, list entry and price on instance before showing the popup;
		/// the handler reads them from there.
		/// </summary>
		public static void Spawn_ResetFriendCooltime(int reset_cost, string a_id, string a_type, GarriNex.MainUI.UI_Select_Friend_Guardian_Item slot )
		{
			instance.account_id = a_id;
			instance.account_type = a_type;
			instance.refresh_slot = slot;

			instance.reset_cost = reset_cost;

			instance.Show(
				"OnResetFriendCooltime",
				TelteLor.UI.MultiLangTable.GetString("POPUP_RESET_FRIEND_COOL_TIME_TITLE"), 
				TelteLor.UI.MultiLangTable.GetString("POPUP_RESET_FRIEND_COOL_TIME_MSG", reset_cost.ToString()),
				TelteLor.UI.MultiLangTable.GetString("POPUP_RESET_FRIEND_COOL_TIME_BTN"), 
				true,
				reset_cost
			);
		}
		
		/// <summary>
		/// The comparison is Cash &lt; reset_cost, so a balance exactly equal to the price passes.
		/// On ok it logs the ruby spend and redraws the stored slot; a failed reply closes without
		/// an alert.
		/// </summary>
		private IEnumerator OnResetFriendCooltime(bool confirm)
		{
			if( confirm )
			{
				if( GarriNexSandBox.instance.GetGameUserInfo().Cash < instance.reset_cost )
				{
					FadeOut();
					UI_Popup.Spawn_NotEnoughMoney(TelteLor.UI.MultiLangTable.GetString("POPUP_RUBY_SHORT_SHOP_DESCRIPTION"), GarriNex.MainUI.UI_CashShop.Category_Type.Ruby);

					yield break;
				}

				TelteLor.MiniJSON.JsonDic result = new TelteLor.MiniJSON.JsonDic();
				yield return GarriNexSandBox.instance.ResetFriendCoolTimeReq(instance.account_id, instance.account_type, result);
				if( result.GetString("result") == "ok" )
				{
					GA_GarriNexEvent.WriteEvent_Economy_UseRuby(ContentsType.ReuseFriend, string.Empty, instance.reset_cost);
					
					instance.refresh_slot.RefreshCurrentInfo();
				}
				FadeOut();
			}
			else
			{
				FadeOut();
			}
		}
        #endregion // Popup_ResetFriendCooltime

		
        #region Popup_ExpandFriendSlot

		/// <summary>
		/// Both values come from the config as doubles truncated to int. The message shows how many
		/// slots are added, and the price label shows the cost.
		/// </summary>
		public static void Spawn_ExpandFriendSlot()
		{
			int expand_amount = (int)RefConfig.GetInstance().GetDouble("slot_count_for_expending_max_ingame_friend");
			int cost = (int)RefConfig.GetInstance().GetDouble("cash_for_expending_slot_of_friend");
			
			instance.Show(
							"OnExpandFriendSlot",
							TelteLor.UI.MultiLangTable.GetString("POPUP_EXPAND_FRIEND_SLOT_TITLE"), 
							TelteLor.UI.MultiLangTable.GetString("POPUP_EXPAND_FRIEND_SLOT_MSG", expand_amount.ToString()),
							TelteLor.UI.MultiLangTable.GetString("POPUP_EXPAND_FRIEND_SLOT_BTN"), 
							true,
		                    cost
						 );
		}
		
		/// <summary>
		/// Reads the cost again, compares it with Cash and sends ExtendSlotOfUserIngameFriendReq.
		/// On ok it calls SetTab(0, true) on the friend info screen; a failed reply closes without
		/// an alert.
		/// </summary>
		private IEnumerator OnExpandFriendSlot(bool confirm)
		{
			
			if(confirm)
			{
				int expand_cost = (int)RefConfig.GetInstance().GetDouble("cash_for_expending_slot_of_friend");
				if(GarriNexSandBox.instance.GetGameUserInfo().Cash < expand_cost)
				{
					FadeOut();
					UI_Popup.Spawn_NotEnoughMoney(TelteLor.UI.MultiLangTable.GetString("POPUP_RUBY_SHORT_SHOP_DESCRIPTION"), GarriNex.MainUI.UI_CashShop.Category_Type.Ruby);
					yield break;
				}
				
				TelteLor.MiniJSON.JsonDic result = new TelteLor.MiniJSON.JsonDic();
				yield return GarriNexSandBox.instance.ExtendSlotOfUserIngameFriendReq(result);
				if(result.GetString("result") == "ok" )
				{
					GarriNex.MainUI.UI_FriendInfo.instance.SetTab(0, true);
				}
				FadeOut();
			}
			else
			{
				FadeOut();
			}
		}
        #endregion // Popup_ExpandFriendSlot
		
		#region Popup_SellGuardian
		/// <summary>
		/// Resets sell_guardian_list to null on every call, so the extra button only gets a list
		/// when this guardian takes the low-grade branch below.
		/// </summary>
		public static void Spawn_SellGuardian(Guardian g)
		{
			instance.sell_guardian_uid = g.GuardianUid;
			instance.sell_guardian_name = g.GetName_en();
			instance.sell_guardian_price = (int)RefGuardian.GetGuardian(g.RefId).sell_price;
			instance.sell_guardian_type = g.GetGuardianType();
			instance.sell_guardian_list = null;
			
			instance.Show_TextBlock(
				"OnSellGuardian",
				TelteLor.UI.MultiLangTable.GetString("POPUP_TITLE_CONFIRM"), 
				TelteLor.UI.MultiLangTable.GetString("POPUP_GUARDIAN_SELL", g.GetName()),
				TelteLor.UI.MultiLangTable.GetString("SHOP_SELL_MENU_SELL"), 
				false,
				instance.sell_guardian_price
			);

			// Guardians of grade 3 or lower also get the sell-all row. The buttons move to
			// ref_btn_pos[1], the row becomes visible, and the uids for the same RefId are
			// fetched. The total is the unit price times the list length, so 200 with 4 uids shows
			// 800. This has to run after Show, because Show resets the layout.
			if(g.GetGrade() <= 3)
			{
				instance.tr_default.transform.localPosition = instance.ref_btn_pos[1];
				instance.tr_extra.gameObject.SetActive(true);
				instance.sell_guardian_list = GarriNexSandBox.instance.GetGameUserInfo().GetUserGuardianSlot().GetGuardianUidList(g.RefId);
				int price_all = instance.sell_guardian_price * instance.sell_guardian_list.Count;
				instance.money_value_all.SetText(price_all.ToString("N0"));
			}
		}
		
		/// <summary>
		/// Sends SellGuardianReq only when confirm is true and the uid is non-zero. On ok it writes
		/// the gold and discard events while the name is set, and with the renewal_guardian_ui
		/// patch it clears the V2 selection and hides its equip manager. On error it closes with
		/// the error popup and returns before the name is reset.
		/// </summary>
		private IEnumerator OnSellGuardian(bool confirm)
		{
			if(confirm && sell_guardian_uid != 0)
			{
				TelteLor.MiniJSON.JsonDic result = new TelteLor.MiniJSON.JsonDic();
				yield return GarriNexSandBox.instance.SellGuardianReq(instance.sell_guardian_uid, result);
				if(result.GetString("result") == "ok" )
				{
					if(sell_guardian_name.Length>0)
					{
						GA_GarriNexEvent.WriteEvent_Economy_GetGold_InContents(ContentsType.SoldGuardian, sell_guardian_name, sell_guardian_price);
						GA_GarriNexEvent.WriteEvent_DiscardedGuardian(sell_guardian_name , sell_guardian_type, DiscardWhy._Sold);
					}
					if(VersionConfig.IsPatchApplied("renewal_guardian_ui"))
					{
						GarriNex.MainUI.UI_GuardianBoxV2.instance.ClearSelectedGuardian();
						GarriNex.MainUI.UI_GuardianBoxV2.instance.equip_manager.Hide();
					}
				}
				else
				{
					FadeOut();
					UI_Popup.Spawn_CommonSendReqError(result.GetString("result"));
					yield break;
				}
			}
			sell_guardian_name = string.Empty;
			FadeOut();
		}
		
		// 보유중인 길드원 동시 판매
		private IEnumerator OnBtnExtra(TelteLor.UI.ButtonControl b)
		{
			// 판매중임을 알림
			desc.SetText(TelteLor.UI.MultiLangTable.GetString("POPUP_SELL_GUARDIAN_DESC"));
			// Sells the stored uids one request at a time, waiting for each reply. A failed reply
			// is skipped without notice and the loop goes on. Every success logs the same name and
			// unit price, because the name is cleared only after the loop.
			foreach(long uid in instance.sell_guardian_list)
			{
				TelteLor.MiniJSON.JsonDic result = new TelteLor.MiniJSON.JsonDic();
				yield return GarriNexSandBox.instance.SellGuardianReq(uid, result);
				if(result.GetString("result") == "ok" )
				{
					if(sell_guardian_name.Length>0)
					{
						GA_GarriNexEvent.WriteEvent_Economy_GetGold_InContents(ContentsType.SoldGuardian, sell_guardian_name, sell_guardian_price);
						GA_GarriNexEvent.WriteEvent_DiscardedGuardian(sell_guardian_name , sell_guardian_type, DiscardWhy._Sold);
					}
				}
			}
			// With the V2 patch the guardian list is refreshed before the equip manager is hidden
			// and the selection is cleared, and then the popup closes.
			sell_guardian_name = string.Empty;
			
			if(VersionConfig.IsPatchApplied("renewal_guardian_ui"))
			{
				GarriNex.MainUI.UI_GuardianBoxV2.instance.guardian.Refresh();
				GarriNex.MainUI.UI_GuardianBoxV2.instance.equip_manager.Hide();
				GarriNex.MainUI.UI_GuardianBoxV2.instance.ClearSelectedGuardian();
			}
			
			FadeOut();
		}
		#endregion // Popup_SellGuardian
		
		#region Popup_SellEquipItem
		/// <summary>
		/// Stores the uid, English name and int price, then asks with the gold icon and the sell
		/// confirmation text.
		/// </summary>
		public static void Spawn_SellEquipItem(GameItem game_item)
		{
			instance.sell_item_uid = game_item.ItemUid;
			instance.sell_item_name = game_item.GetName_en();
			instance.sell_item_price = (int)game_item.GetPrice();
			
			instance.Show_TextBlock(
				"OnSellEquipItem",
				TelteLor.UI.MultiLangTable.GetString("POPUP_SHOP_SELL_TITLE"), 
				TelteLor.UI.MultiLangTable.GetString("INVENTORY_ITEM_SELL_CONFIRM", game_item.GetName()),
				TelteLor.UI.MultiLangTable.GetString("SHOP_SELL_MENU_SELL"), 
				false,
				instance.sell_item_price
			);
		}
		
		/// <summary>
		/// On confirm with a non-zero uid it sends SellPrivateShopItemV1Req. On ok it plays the pay
		/// sound, closes and logs the gold gain if the name is set; on error it closes and shows
		/// the request error.
		/// </summary>
		private IEnumerator OnSellEquipItem(bool confirm)
		{
			if(confirm)
			{
				if(sell_item_uid != 0)
				{
					TelteLor.MiniJSON.JsonDic result = new TelteLor.MiniJSON.JsonDic();
					yield return GarriNexSandBox.instance.SellPrivateShopItemV1Req(result, instance.sell_item_uid, 1);
					if(result.GetString("result") == "ok" )
					{
						TelteLor.Audio.SoundEffectModule.PlayFromResources("audio_common/effect_default_pay_02", 0f);
						FadeOut();
						if(sell_item_name.Length>0)
						{
							GA_GarriNexEvent.WriteEvent_Economy_GetGold_InContents(ContentsType.SoldItem, sell_item_name, sell_item_price);
						}
					}
					else
					{
						FadeOut();
						UI_Popup.Spawn_CommonSendReqError(result.GetString("result"));
					}
				}
			}
			else
			{
				FadeOut();
			}
			sell_guardian_name = string.Empty;
		}
		#endregion // Popup_SellItem

		#region Popup_SellRuneItem
		/// <summary>
		/// Same as the equipment sale, but fills the rune fields.
		/// </summary>
		public static void Spawn_SellRuneItem(GameItem game_item)
		{
			instance.sell_rune_uid = game_item.ItemUid;
			instance.sell_rune_name = game_item.GetName_en();
			instance.sell_rune_price = (int)game_item.GetPrice();
			
			instance.Show_TextBlock(
				"OnSellRuneItem",
				TelteLor.UI.MultiLangTable.GetString("POPUP_SHOP_SELL_TITLE"), 
				TelteLor.UI.MultiLangTable.GetString("INVENTORY_ITEM_SELL_CONFIRM", game_item.GetName()),
				TelteLor.UI.MultiLangTable.GetString("SHOP_SELL_MENU_SELL"), 
				false,
				instance.sell_rune_price
			);
		}
		
		/// <summary>
		/// Works like OnSellEquipItem, but after an ok sale it also logs the rune discard and
		/// refreshes the guardian view. The renewal_guardian_ui patch decides between the V2 view
		/// and the older one.
		/// </summary>
		private IEnumerator OnSellRuneItem(bool confirm)
		{
			if(confirm)
			{
				if(sell_rune_uid != 0)
				{
					TelteLor.MiniJSON.JsonDic result = new TelteLor.MiniJSON.JsonDic();
					yield return GarriNexSandBox.instance.SellPrivateShopItemV1Req(result, instance.sell_rune_uid, 1);
					if(result.GetString("result") == "ok" )
					{
						TelteLor.Audio.SoundEffectModule.PlayFromResources("audio_common/effect_default_pay_02", 0f);
						FadeOut();
						if(sell_rune_name.Length>0)
						{
							GA_GarriNexEvent.WriteEvent_Economy_GetGold_InContents(ContentsType.SoldRune, sell_rune_name, sell_rune_price);
							GA_GarriNexEvent.WriteEvent_DiscardRune(sell_rune_name, DiscardWhy._Sold);
						}
						
						if(VersionConfig.IsPatchApplied("renewal_guardian_ui"))
						{
							GarriNex.MainUI.UI_GuardianBoxV2.instance.guardian.Refresh();
						}
						else
						{
							GarriNex.MainUI.UI_GuardianBox.instance.guardian.RefreshGuardian();
						}
					}
					else
					{
						FadeOut();
						UI_Popup.Spawn_CommonSendReqError(result.GetString("result"));
					}
				}
			}
			else
			{
				FadeOut();
			}
			sell_rune_name = string.Empty;
		}
		#endregion // Popup_SellRuneItem
		
		#region Popup_OpenGoblinShopSlot

		/// <summary>
		/// The cost type and amount come from the RefGoblinShopOpenSlot record for this shop type
		/// and slot index, looked up once for each field. The currency-code Show then picks the
		/// icon from that type.
		/// </summary>
		public static void Spawn_GoblinShopOpenSlot(byte shop_type, short slot_index)
		{
			instance.goblin_shop_type = shop_type;
			instance.goblin_shop_slot_index = slot_index;
			instance.goblin_shop_cost_type = RefGoblinShopOpenSlot.GetInstance().GetRefData(shop_type, slot_index).requirement_type;
			instance.goblin_shop_cost_value = (int)RefGoblinShopOpenSlot.GetInstance().GetRefData(shop_type, slot_index).requirement_value;
			
			
			instance.Show(
							"OnResult_GoblinShopOpenSlot",
							TelteLor.UI.MultiLangTable.GetString("GOBLIN_SHOP_OPEN_SLOT_TITLE"), 
							TelteLor.UI.MultiLangTable.GetString("GOBLIN_SHOP_OPEN_SLOT_DESC"),
							TelteLor.UI.MultiLangTable.GetString("POPUP_EXPAND_FRIEND_SLOT_BTN"), 
							instance.goblin_shop_cost_type,
		                    instance.goblin_shop_cost_value
						 );
		}
		
		private IEnumerator OnResult_GoblinShopOpenSlot(bool confirm)
		{
			if(confirm)
			{
				// Balance check against the stored currency. A code outside the three skips the
				// local check and goes straight to the request.
				switch(instance.goblin_shop_cost_type)
				{
				case (byte)ItemCostType.GOLD: 
					if(goblin_shop_cost_value > GarriNexSandBox.instance.GetGameUserInfo().Gold)
					{
						FadeOut();
						UI_Popup.Spawn_NotEnoughMoney(TelteLor.UI.MultiLangTable.GetString("POPUP_GOLD_SHORT_SHOP_DESCRIPTION"), GarriNex.MainUI.UI_CashShop.Category_Type.Gold);
						yield break;
					}
					break;
				case (byte)ItemCostType.RUBY:	
					if(goblin_shop_cost_value > GarriNexSandBox.instance.GetGameUserInfo().Cash)
					{
						FadeOut();
						UI_Popup.Spawn_NotEnoughMoney(TelteLor.UI.MultiLangTable.GetString("POPUP_RUBY_SHORT_SHOP_DESCRIPTION"), GarriNex.MainUI.UI_CashShop.Category_Type.Ruby);
						yield break;
					}
					break;
				case (byte)ItemCostType.FRIEND_PT: 	
					if(goblin_shop_cost_value > GarriNexSandBox.instance.GetGameUserInfo().FriendshipPoint)
					{
						FadeOut();
						UI_Popup.Spawn_CommonAlert(TelteLor.UI.MultiLangTable.GetString("POPUP_NOT_ENOUGH_FRIEND_POINT"));
						yield break;
					}
					break;
				}
				
				// A second input layer is raised while the request is in flight and lowered in
				// both outcomes before FadeOut. That way the count is back to what FadeIn left
				// when FadeOut lowers it once more.
				TelteLor.InputModule.LayerUp();
				TelteLor.MiniJSON.JsonDic result = new TelteLor.MiniJSON.JsonDic();
				yield return GarriNexSandBox.instance.OpenGoblinShopSlotReq(instance.goblin_shop_type, instance.goblin_shop_slot_index, result);
				if(result.GetString("result") == "ok" )
				{
					TelteLor.InputModule.LayerDown();
					GarriNex.MainUI.UI_Shop.instance.ResetRevision();
					FadeOut();
				}
				else
				{
					TelteLor.InputModule.LayerDown();
					FadeOut();
					UI_Popup.Spawn_CommonAlert(result.GetString("result"));
				}
			}
			else
			{
				FadeOut();
			}
		}
		
		#endregion // Popup_OpenGoblinShopSlot
		
		#region Popup_GoblinShopRefresh

		/// <summary>
		/// refresh_count + 1 is the number of the next refresh and selects the price record. If
		/// there is no record, the method returns without showing anything.
		/// </summary>
		public static void Spawn_GoblinShopRefresh(byte shop_type)
		{
			instance.goblin_shop_type = shop_type;
			int refresh_count = GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter().GetGoblinShop().GetNormalShop().refresh_count + 1;
			
			var refresh_data = RefGoblinShopRefresh.GetInstance().GetRefData(shop_type, refresh_count);
			if(refresh_data == null)
			{
				return;
			}
			
			instance.goblin_shop_cost_type = refresh_data.coin_type;
			instance.goblin_shop_cost_value = (int)refresh_data.coin_value;
			
			// Refreshes left are the shop's maximum minus those already used: a maximum of 5 with
			// 2 used shows 3.
			byte remain_refresh_count = (byte)(RefGoblinShopRefresh.GetInstance().GetRefreshMaxCount(shop_type) - GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter().GetGoblinShop().GetNormalShop().refresh_count);
			instance.Show(
							"OnResult_GoblinShopRefresh",
							TelteLor.UI.MultiLangTable.GetString("POPUP_GOBLIN_SHOP_REFRESH_TITLE"), 
							TelteLor.UI.MultiLangTable.GetString("POPUP_GOBLIN_SHOP_REFRESH_DESC", remain_refresh_count.ToString()),
							TelteLor.UI.MultiLangTable.GetString("POPUP_GOBLIN_SHOP_REFRESH_BTN"), 
							instance.goblin_shop_cost_type,
		                    instance.goblin_shop_cost_value
						 );
		}
		
		/// <summary>
		/// Follows the same check-then-request pattern as OnResult_GoblinShopOpenSlot, but sends
		/// RefreshGoblinShopReq, and its shortage prompts open the premium shop categories.
		/// </summary>
		private IEnumerator OnResult_GoblinShopRefresh(bool confirm)
		{
			if(confirm)
			{
				switch(instance.goblin_shop_cost_type)
				{
				case (byte)ItemCostType.GOLD: 
					if(goblin_shop_cost_value > GarriNexSandBox.instance.GetGameUserInfo().Gold)
					{
						FadeOut();
						UI_Popup.Spawn_NotEnoughMoney(TelteLor.UI.MultiLangTable.GetString("POPUP_GOLD_SHORT_SHOP_DESCRIPTION"), GarriNex.MainUI.UI_PremiumShop.Category_Type.Gold);
						yield break;
					}
					break;
				case (byte)ItemCostType.RUBY:	
					if(goblin_shop_cost_value > GarriNexSandBox.instance.GetGameUserInfo().Cash)
					{
						FadeOut();
						UI_Popup.Spawn_NotEnoughMoney(TelteLor.UI.MultiLangTable.GetString("POPUP_RUBY_SHORT_SHOP_DESCRIPTION"), GarriNex.MainUI.UI_PremiumShop.Category_Type.Ruby);
						yield break;
					}
					break;
				case (byte)ItemCostType.FRIEND_PT: 	
					if(goblin_shop_cost_value > GarriNexSandBox.instance.GetGameUserInfo().FriendshipPoint)
					{
						FadeOut();
						UI_Popup.Spawn_CommonAlert(TelteLor.UI.MultiLangTable.GetString("POPUP_NOT_ENOUGH_FRIEND_POINT"));
						yield break;
					}
					break;
				}
				
				// The same inner layer up and down pair surrounds the refresh request.
				TelteLor.InputModule.LayerUp();
				TelteLor.MiniJSON.JsonDic result = new TelteLor.MiniJSON.JsonDic();
				yield return GarriNexSandBox.instance.RefreshGoblinShopReq(instance.goblin_shop_type, result);
				
				if(result.GetString("result") == "ok" )
				{
					TelteLor.InputModule.LayerDown();
					GarriNex.MainUI.UI_Shop.instance.ResetRevision();
					FadeOut();
				}
				else
				{
					TelteLor.InputModule.LayerDown();
					FadeOut();
					UI_Popup.Spawn_CommonAlert(result.GetString("result"));
				}
			}
			else
			{
				FadeOut();
			}
		}
		
		#endregion // GoblinShopRefresh
		
		#region Popup_GoblinShopOtherCost
		
		/// <summary>
		/// Maps a currency code to its display word; an unknown code returns an empty string.
		/// </summary>
		private string GetCostTypeString(int cost_type)
		{
			switch(cost_type)
			{
			case (byte)ItemCostType.GOLD: 		return TelteLor.UI.MultiLangTable.GetString("ACHIEVEMENT_REWARD_COIN");
			case (byte)ItemCostType.RUBY: 		return TelteLor.UI.MultiLangTable.GetString("ACHIEVEMENT_REWARD_CASH");
			case (byte)ItemCostType.FRIEND_PT: 	return TelteLor.UI.MultiLangTable.GetString("ACHIEVEMENT_REWARD_FRIEND");
			}
			
			return string.Empty;
		}
		
		/// <summary>
		/// pre_cost_type is the currency the player lacked and remain_coin_value is the shortfall.
		/// RefShopNiche supplies the other currency and a conversion record for that shortfall.
		/// With no record, the matching not-enough prompt appears and nothing is stored.
		/// </summary>
		public static void Spawn_BuyOtherCost(byte shop_type, GameItem buy_item, byte pre_cost_type, int remain_coin_value)
		{
			instance.goblin_shop_type = shop_type;
			byte cost_type = RefShopNiche.GetInstance().GetOtherCoinType(pre_cost_type);
			var other_coin_data = RefShopNiche.GetInstance().GetRefData(pre_cost_type, remain_coin_value, cost_type);
			if(other_coin_data == null)
			{
				switch(pre_cost_type)
				{
				case (byte)ItemCostType.GOLD: 		UI_Popup.Spawn_NotEnoughMoney(TelteLor.UI.MultiLangTable.GetString("POPUP_GOLD_SHORT_SHOP_DESCRIPTION"), GarriNex.MainUI.UI_PremiumShop.Category_Type.Gold); break;
				case (byte)ItemCostType.RUBY: 		UI_Popup.Spawn_NotEnoughMoney(TelteLor.UI.MultiLangTable.GetString("POPUP_RUBY_SHORT_SHOP_DESCRIPTION"), GarriNex.MainUI.UI_PremiumShop.Category_Type.Ruby); break;
				case (byte)ItemCostType.FRIEND_PT: 	UI_Popup.Spawn_CommonAlert(TelteLor.UI.MultiLangTable.GetString("POPUP_NOT_ENOUGH_FRIEND_POINT")); break;
				default:
					Debug.LogError("Invalid RefShopNiche Data - "+pre_cost_type);
					break;
				}
				return;
			}
			
			// State is stored only after a record is found, so a failed lookup leaves the previous
			// values in place.
			instance.goblin_shop_buy_item = buy_item;
			instance.pre_cost_type = pre_cost_type;
			instance.remain_coin_value = remain_coin_value;
			
			// The price in the other currency is the shortfall times coin_value_per_one, rounded
			// up. A shortfall of 7 at 0.5 each gives 3.5, which is shown and checked as 4.
			float current_cost = Mathf.Ceil((float)(remain_coin_value * other_coin_data.coin_value_per_one));
			instance.goblin_shop_cost_type = cost_type;
			instance.goblin_shop_cost_value =  (int)current_cost;
			
			// The body names both the lacking currency and the currency offered in its place.
			string cost_msg = TelteLor.UI.MultiLangTable.GetString("POPUP_GOBLIN_SHOP_OTHER_COST_DESC", instance.GetCostTypeString(pre_cost_type), instance.GetCostTypeString(cost_type) );
			
			instance.Show_TextBlock(
				"OnResult_BuyOtherCost",
				TelteLor.UI.MultiLangTable.GetString("GOBLIN_SHOP_TITLE"), 
				cost_msg,
				TelteLor.UI.MultiLangTable.GetString("SHOP_BUY_MENU_BUY"), 
				cost_type,
				(int)current_cost
			);
		}
		
		/// <summary>
		/// Sends two requests in order after the balance check. BuyNicheCoinReq exchanges the
		/// shortfall using the stored codes, and then BuyGoblinShopItemReq buys the original item.
		/// If either fails, the popup closes with the request error and the method ends. Success
		/// plays the add-slot sound and falls through to FadeOut. This method does not reverse the
		/// exchange when the second request fails.
		/// </summary>
		private IEnumerator OnResult_BuyOtherCost(bool confirm)
		{
			if(confirm)
			{
				switch(instance.goblin_shop_cost_type)
				{
				case (byte)ItemCostType.GOLD: 		
					if(goblin_shop_cost_value > GarriNexSandBox.instance.GetGameUserInfo().Gold)
					{
						FadeOut();
						UI_Popup.Spawn_NotEnoughMoney(TelteLor.UI.MultiLangTable.GetString("POPUP_GOLD_SHORT_SHOP_DESCRIPTION"), GarriNex.MainUI.UI_CashShop.Category_Type.Gold);
						yield break;
					}
					break;
				case (byte)ItemCostType.RUBY:		
					if(goblin_shop_cost_value > GarriNexSandBox.instance.GetGameUserInfo().Cash)
					{
						FadeOut();
						UI_Popup.Spawn_NotEnoughMoney(TelteLor.UI.MultiLangTable.GetString("POPUP_RUBY_SHORT_SHOP_DESCRIPTION"), GarriNex.MainUI.UI_CashShop.Category_Type.Ruby);
						yield break;
					}
					break;
				case (byte)ItemCostType.FRIEND_PT: 	
					if(goblin_shop_cost_value > GarriNexSandBox.instance.GetGameUserInfo().FriendshipPoint)
					{
						FadeOut();
						UI_Popup.Spawn_CommonAlert(TelteLor.UI.MultiLangTable.GetString("POPUP_NOT_ENOUGH_FRIEND_POINT"));
						yield break;
					}
					break;
				}
				
				TelteLor.MiniJSON.JsonDic result = new TelteLor.MiniJSON.JsonDic();
				yield return GarriNexSandBox.instance.BuyNicheCoinReq(instance.pre_cost_type, instance.remain_coin_value, instance.goblin_shop_cost_type, result);
				
				if(result.GetString("result") == "ok" )
				{
					// Group id and slot index come from the item stored at spawn time.
					int group_id = instance.goblin_shop_buy_item.ShopProductData.group_id;
					short slot_index = instance.goblin_shop_buy_item.ShopProductData.slot_index;

					// Emptying result keeps the exchange reply's "result" value from being read as
					// the purchase reply.
					result.Clear();
					
					yield return GarriNexSandBox.instance.BuyGoblinShopItemReq(instance.goblin_shop_type, group_id, slot_index, result);
					
					if(result.GetString("result") == "ok" )
					{
						TelteLor.Audio.SoundEffectModule.PlayFromResources("audio_common/effect_default_add_slot", 0f);
					}
					else
					{
						FadeOut();
						UI_Popup.Spawn_CommonSendReqError(result.GetString("result"));
						yield break;
					}
				}
				else
				{
					FadeOut();
					UI_Popup.Spawn_CommonSendReqError(result.GetString("result"));
					yield break;
				}
			}
			
			// Reached on cancel and after a successful purchase.
			FadeOut();
		}
		
		#endregion // Popup_GoblinShopOtherCost		
	}
}
