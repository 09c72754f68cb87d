/*
 * Runs the premium shop popup, a horizontal scroll board that lists purchasable products by tab.
 * Show, ShowCategory or ShowAndSelectTab activate the object and start a coroutine that reloads
 * the user's bought-product info from the server. On success the coroutine picks a tab, fades the
 * panel in and takes a new input layer. SetTab maps the tab to a numeric category, and
 * MakeSubShopData clones template slots from the premium and purchase reference tables, filtered
 * per product by IsShowProduct's user and time rules. Hide fades out and releases the input layer,
 * and OnFadeEnd deactivates the object once the fade-out ends.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using TelteLor;
using TelteLor.UI;
using GarriNex.SandBox;
using MiniJSON = TelteLor.MiniJSON;


namespace GarriNex.MainUI
{
	// 상점 메인메뉴 : 프리미엄 상점
	public class UI_PremiumShop : TelteLor.UI.ScrollBoardControlH
	{
		/// <summary>
		/// Shop sections a caller can open directly; ShowCategory turns each into a tab index, and
		/// None falls back to tab 0.
		/// </summary>
		public enum Category_Type
		{
			None = 0,
			Ruby,
			Gold,
			Package,
			Energy
		}
		/// <summary>
		/// Read by OnFadeEnd after a fade-out; HIDE_GUARDIAN_SOUMMON makes closing the shop
		/// continue into the guardian screen, and the value is reset to ETC afterwards so it
		/// applies to one close only.
		/// </summary>
		public enum Hide_Reason
		{
			HIDE_GUARDIAN_SOUMMON = 0,
			ETC
		}
		public TelteLor.UI.PopupPanel popup_panel;
		public Transform root_ui;
		public Transform root_temp;
		public TelteLor.UI.ButtonControl btn_close;
		public TelteLor.UI.ButtonControl btn_close2;
		public Transform sc_base;
		public Transform root_effects;
		public Transform product_tooltip;
		public TelteLor.UI.TextLabel product_name;
		public TelteLor.UI.TextLabel product_desc;
		public Font nanum_font;
		public Font avengeance_font;
		public TelteLor.UI.TextLabel txt_title;
		public TelteLor.UI.TextLabel txt_title_desc;
		public TelteLor.UI.TextLabel txt_about_cash;
		public UI_Stage_Tab[] tabs;
		/// <summary>
		/// Hidden template objects; every category or product slot is an Instantiate copy of one of
		/// these three.
		/// </summary>
		public UI_CashShopCategorySlot category_source;
		public UI_CashShopItemSlot item_source_item;
		public UI_CashShopItemPackage item_source_package;
		public TelteLor.UI.NumberTextLabel text_coin;
		public TelteLor.UI.NumberTextLabel text_ruby;
		public Texture[] text_cash;
		public Texture[] category_texture;
		public GameObject[] category_effect;
		/// <summary>
		/// Indexed by the text_index that MakeSubShopData derives from the category, so entry 0
		/// (empty) is what an unmapped category gets.
		/// </summary>
		public string[] category_text = new string[]{string.Empty, "SHOP_CATEGORY_NAME_RUBY", "SHOP_CATEGORY_NAME_COIN", "SHOP_CATEGORY_NAME_GUARDIAN", "SHOP_CATEGORY_NAME_ETC", "SHOP_CATEGORY_NAME_EVENT"};
		public string[] category_desc = new string[]{string.Empty, "SHOP_CATEGORY_DESC_RUBY", "SHOP_CATEGORY_DESC_COIN", "SHOP_CATEGORY_DESC_GUARDIAN", "SHOP_CATEGORY_DESC_ETC", "SHOP_CATEGORY_DESC_EVENT"};
		private GameUser user;
		private UserStorage cur_storage;
		/// <summary>
		/// -1 means no tab is selected, which makes the next SetTab rebuild the list whatever index
		/// it is given.
		/// </summary>
		private int selected_tab_index = -1;
		/// <summary>
		/// Last user.revision shown in the coin and ruby labels; compared in Update so the labels
		/// are only rewritten when the user data changes.
		/// </summary>
		private int revision_id;
		public static UI_PremiumShop instance;
		public UI_PremiumShop.Hide_Reason hide_reason = UI_PremiumShop.Hide_Reason.ETC;
		public float[] item_scroll_page;
		private List<UI_CashShopCategorySlot> category_list = new List<UI_CashShopCategorySlot>();
		
		/// <summary>
		/// Publishes this component as the static instance and routes both close buttons and every
		/// tab to this object. It also hides the three templates so only their instantiated copies
		/// appear in the list.
		/// </summary>
		private void InitSingleton()
		{
			instance = this;
			btn_close.SetCallback(gameObject, "OnBtnClose");
			btn_close2.SetCallback(gameObject, "OnBtnClose");
			category_source.gameObject.SetActive(false);
			item_source_item.gameObject.SetActive(false);
			item_source_package.gameObject.SetActive(false);
			foreach (UI_Stage_Tab tab in tabs)
			{
				tab.SetCallback(gameObject, "OnTab");
			}
		}

		public override void Start()
		{
			base.Start();
			// The shop starts hidden; root_effects is hidden too, so any category effect parked
			// under it by ResetCategoryEffect stays invisible.
			gameObject.SetActive(false);
			root_effects.gameObject.SetActive(false);
			root_ui.gameObject.SetActive(false);
		}

		public override void Update()
		{
			base.Update();
			// The user may not exist yet on early frames, so it is fetched lazily; resetting
			// revision_id to -1 forces the labels to refresh once it appears.
			if (user == null)
			{
				user = GarriNexSandBox.instance.GetGameUserInfo();
				revision_id = -1;
			}
			if (user != null && revision_id != user.revision)
			{
				revision_id = user.revision;
				text_coin.SetValue(user.Gold);
				text_ruby.SetValue(user.Cash);
			}
		}

		private void OnTab(UI_Stage_Tab t)
		{
			SetTab(t.tab_index);
		}

		public void SetTab(int index)
		{
			// Reselecting the current tab is a no-op, so the list is not rebuilt;
			// RefreshProductList clears selected_tab_index to get past this.
			if (selected_tab_index == index)
				return;

			selected_tab_index = index;
			for (int i = 0; i < tabs.Length; i++)
			{
				bool selected = (i == index);
				tabs[i].SetSelect(selected);
				// The selected tab gets a higher render queue offset than the others, 73 against
				// 71.
				tabs[i].frame_board.render_queue_offset = selected ? 73 : 71;
			}

			// Tab to category: 0 is 10 (packages), 1 is 20 (ruby), 2 is 30, 3 is 100. Any other
			// index updates the tab highlight but leaves the current list in place.
			switch (index)
			{
			case 0:
				MakeSubShopData(10);
				break;
			case 1:
				MakeSubShopData(20);
				break;
			case 2:
				MakeSubShopData(30);
				break;
			case 3:
				MakeSubShopData(100);
				break;
			}
		}

		private IEnumerator _Show(int tab_index)
		{
			MiniJSON.JsonDic result = new MiniJSON.JsonDic();
			// Waits for the server reload before showing anything; if the result is not "ok", an
			// error popup is spawned and the coroutine ends before the fade-in or the input layer
			// change.
			yield return GarriNexSandBox.instance.ReloadUserShopBoughtInfoReq(result);

			if (result.GetString("result") != "ok")
			{
				Popup.UI_Popup.Spawn_CommonSendReqError(result.GetString("result"));
				yield break;
			}

			root_temp.gameObject.SetActive(true);
			// sc_base is shown only when the friend-guardian selection or the raid battle UI is
			// open underneath.
			bool show_base = UI_Select_Friend_Guardian.instance.gameObject.activeSelf || UI_RaidBattle.instance.gameObject.activeSelf;
			sc_base.gameObject.SetActive(show_base);

			if (UI_Inventory.instance.gameObject.activeSelf)
				UI_Inventory.instance.OnBtnClose(null);

			SetTab(tab_index);
			txt_title_desc.gameObject.SetActive(false);
			popup_panel.FadeIn();
			// Raises the input layer and moves this panel onto it, so lower UI stops taking input;
			// Hide's LayerDown undoes this.
			InputModule.LayerUp();
			BaseControl.SetInputLayer(transform, InputModule.layer);

			if (MainControl.instance != null)
				BgManager.HideMainHud_Bottom();

			if (Field.FieldControl.instance != null && UI_Chat.instance != null)
				UI_Chat.instance.gameObject.SetActive(false);
		}

		public void Show()
		{
			// Already open or opening: a second call would start another coroutine and raise the
			// input layer again.
			if (gameObject.activeSelf)
				return;

			gameObject.SetActive(true);
			root_ui.gameObject.SetActive(false);
			root_temp.gameObject.SetActive(false);
			StartCoroutine(_Show(0));
		}

		public void ShowCategory(UI_PremiumShop.Category_Type category_type)
		{
			int tab_index = 0;
			switch (category_type)
			{
			case UI_PremiumShop.Category_Type.Package:
				tab_index = 0;
				break;
			case UI_PremiumShop.Category_Type.Ruby:
				tab_index = 1;
				break;
			case UI_PremiumShop.Category_Type.Gold:
				tab_index = 2;
				break;
			case UI_PremiumShop.Category_Type.Energy:
				tab_index = 3;
				break;
			}
			ShowAndSelectTab(tab_index);
		}

		public void ShowAndSelectTab(int index)
		{
			// When the shop is already fully on screen, only the tab changes; otherwise it opens
			// through the same coroutine as Show, starting on the requested tab.
			if (gameObject.activeSelf && root_ui.gameObject.activeSelf)
			{
				SetTab(index);
				return;
			}

			gameObject.SetActive(true);
			root_ui.gameObject.SetActive(false);
			root_temp.gameObject.SetActive(false);
			StartCoroutine(_Show(index));
		}

		public void RefreshProductList()
		{
			if (gameObject.activeSelf && root_ui.gameObject.activeSelf)
			{
				// Clears the selection before calling SetTab so its same-index guard doesn't skip
				// the rebuild; nothing happens while the shop is closed.
				int current_tab = selected_tab_index;
				selected_tab_index = -1;
				SetTab(current_tab);
			}
		}

		public void Hide()
		{
			// Ignored while already hidden or fading out, so LayerDown is not run twice for one
			// open.
			if (!gameObject.activeSelf || popup_panel.IsFadingOut())
				return;

			popup_panel.FadeOut();
			InputModule.LayerDown();

			if (MainControl.instance != null)
			{
				// The bottom main HUD is restored only if none of these other full-screen panels
				// is still visible.
				bool other_ui_visible = UI_Stage_Normal.IsVisible()
					|| UI_GuardianBox.IsVisible()
					|| UI_GuardianBoxV2.IsVisible()
					|| UI_Inventory.IsVisible()
					|| UI_PvP.IsVisible()
					|| UI_GuardianMix.IsVisible()
					|| UI_ForgeItemBox.IsVisible()
					|| UI_Shop.IsVisible();
				if (!other_ui_visible)
					BgManager.ShowMainHud_Bottom();

				if (UI_GuardianMix.instance.gameObject.activeSelf)
					UI_GuardianMix.instance.ShowGuardianMaterial(true);
			}

			if (Field.FieldControl.instance != null && UI_Chat.instance != null)
				UI_Chat.instance.gameObject.SetActive(true);
		}

		/// <summary>
		/// Acts only at the end of a fade-out; this is where the object is deactivated, which the
		/// activeSelf checks in Show and Hide rely on.
		/// </summary>
		public void OnFadeEnd(bool is_fade_out)
		{
			if (!is_fade_out)
				return;

			if (hide_reason == UI_PremiumShop.Hide_Reason.HIDE_GUARDIAN_SOUMMON)
			{
				// Locks the scene-change back button, then moves to the guardian screen.
				AlphaFader.SceneChangeBackButtonLock = true;
				BgManager.instance.MoveToGuardianDelay(-1L, 0);
			}
			hide_reason = UI_PremiumShop.Hide_Reason.ETC;
			gameObject.SetActive(false);
		}

		private void OnBtnClose(TelteLor.UI.ButtonControl b)
		{
			Hide();
		}

		/// <summary>
		/// Appends a new category slot to the persistent category_list and republishes the whole
		/// list as the board's items.
		/// </summary>
		public void AddCategory()
		{
			GameObject obj = (GameObject)UnityEngine.Object.Instantiate(category_source.gameObject);
			obj.SetActive(true);
			UI_CashShopCategorySlot slot = obj.GetComponent<UI_CashShopCategorySlot>();
			slot.owner = this;
			slot.transform.parent = scroll_root;
			category_list.Add(slot);
			items = category_list.ToArray();
			PostBuildItemList();
		}

		/// <summary>
		/// Same steps as AddCategory: one more template copy is appended to category_list and the
		/// board items are rebuilt from it.
		/// </summary>
		public void CheckEventCategory()
		{
			GameObject obj = (GameObject)UnityEngine.Object.Instantiate(category_source.gameObject);
			obj.SetActive(true);
			UI_CashShopCategorySlot slot = obj.GetComponent<UI_CashShopCategorySlot>();
			slot.owner = this;
			slot.transform.parent = scroll_root;
			category_list.Add(slot);
			items = category_list.ToArray();
			PostBuildItemList();
		}

		/// <summary>
		/// Builds the cash category slot and adds it to the caller's list rather than
		/// category_list; the caller is expected to assign items itself.
		/// </summary>
		public void AddCashCategory(List<UI_CashShopCategorySlot> list_slot)
		{
			GameObject obj = (GameObject)UnityEngine.Object.Instantiate(category_source.gameObject);
			obj.SetActive(true);
			UI_CashShopCategorySlot slot = obj.GetComponent<UI_CashShopCategorySlot>();
			slot.owner = this;
			slot.transform.parent = scroll_root;
			slot.SetupCashData();
			TelteLor.Scene.ChildAttachData.AttachToParent(scroll_root, obj);
			list_slot.Add(slot);
		}

		/// <summary>
		/// Builds the slot for one category id into the caller's list, as AddCashCategory does.
		/// </summary>
		public void AddCategory(int category, List<UI_CashShopCategorySlot> list_slot)
		{
			GameObject obj = (GameObject)UnityEngine.Object.Instantiate(category_source.gameObject);
			obj.SetActive(true);
			UI_CashShopCategorySlot slot = obj.GetComponent<UI_CashShopCategorySlot>();
			slot.owner = this;
			slot.transform.parent = scroll_root;
			slot.Setup(category);
			TelteLor.Scene.ChildAttachData.AttachToParent(scroll_root, obj);
			list_slot.Add(slot);
		}

		/// <summary>
		/// Builds the category overview: the cash slot first, then one slot per distinct category
		/// in the premium table, excluding category 5, in ascending category order. Example:
		/// records with categories 20, 10, 20, 5 keep the first 20 and 10 records, which sort to
		/// 10, 20, giving slots cash, 10, 20.
		/// </summary>
		public void MakeCategoryData()
		{
			txt_title.SetText(MultiLangTable.GetString("SHOP_TITLE"));
			RemoveAllItems();

			List<UI_CashShopCategorySlot> slots = new List<UI_CashShopCategorySlot>();
			List<int> categories = new List<int>();
			List<RefShopPremium.RefShopPremium_Record> records = new List<RefShopPremium.RefShopPremium_Record>();
			Dictionary<int, RefShopPremium.RefShopPremium_Record> table = RefShopPremium.GetInstance()._table_data;
			foreach (KeyValuePair<int, RefShopPremium.RefShopPremium_Record> pair in table)
			{
				if (pair.Value.category != 5 && !categories.Contains(pair.Value.category))
				{
					categories.Add(pair.Value.category);
					records.Add(pair.Value);
				}
			}

			AddCashCategory(slots);
			// Every record in the list has a different category, so sorting by category alone
			// fixes their order completely.
			records.Sort(new UI_PremiumShop.Sort_By_Category());
			foreach (RefShopPremium.RefShopPremium_Record record in records)
			{
				AddCategory(record.category, slots);
			}
			items = slots.ToArray();
			PostBuildItemList();
		}

		public void MakeSubShopData(int category_index)
		{
			// Parks any category effects back under the hidden root before the old slots are
			// removed.
			ResetCategoryEffect();
			RemoveAllItems();

			List<RefShopPremium.RefShopPremium_Record> products = new List<RefShopPremium.RefShopPremium_Record>();
			Dictionary<int, RefShopPremium.RefShopPremium_Record> table = RefShopPremium.GetInstance()._table_data;

			// Review users skip the event title logic and the display-order sort: they get every
			// non-type-10 product from any category plus the type-10 products of this category, in
			// table order, and the title is left unchanged.
			if (GarriNexSandBox.instance.GetGameUserInfo().ReviewUser)
			{
				foreach (KeyValuePair<int, RefShopPremium.RefShopPremium_Record> pair in table)
				{
					if (pair.Value.product_type != 10 || pair.Value.category == category_index)
						products.Add(pair.Value);
				}
			}
			else
			{
				if (user == null)
					user = GarriNexSandBox.instance.GetGameUserInfo();

				// Event ids are sorted ascending, and the first whose start_time has passed
				// supplies shop_group_id; with none started it stays 1.
				List<int> event_list = user.GetUserEventShop().GetCurrentEventList();
				event_list.Sort();
				int shop_group_id = 1;
				foreach (int event_id in event_list)
				{
					RefEventShop.RefEventShop_Record event_record = RefEventShop.GetInstance().GetRefData(event_id);
					if (DateTime.Parse(event_record.start_time) <= DateTime.UtcNow)
					{
						shop_group_id = event_record.shop_group_id;
						break;
					}
				}

				// Converts the category id to a category_text index: 10 to 1, 20 to 2, 30 to 3,
				// 100 to 4, anything else to 0.
				int text_index = 0;
				switch (category_index)
				{
				case 10:
					text_index = 1;
					break;
				case 20:
					text_index = 2;
					break;
				case 30:
					text_index = 3;
					break;
				case 100:
					text_index = 4;
					break;
				}

				// The event title branch needs an active event group other than 1 and
				// category_index 1; the ids SetTab passes (10, 20, 30, 100) always take the
				// standard sub-title.
				if (shop_group_id == 1 || category_index != 1)
				{
					txt_title.SetText(MultiLangTable.GetString("SHOP_SUB_TITLE", new object[]{MultiLangTable.GetString(category_text[text_index])}));
					txt_title_desc.gameObject.SetActive(false);
				}
				else
				{
					// The event title and description come from the lowest event id in the sorted
					// list, event_list[0].
					txt_title.SetText(RefGameText.GetName(event_list[0]));
					txt_title_desc.gameObject.SetActive(true);
					RefEventShop.RefEventShop_Record event_record = RefEventShop.GetInstance().GetRefData(event_list[0]);
					string desc;
					// A missing event record falls back to the game text description;
					// available_count 0 shows the unlimited-purchase text, and any other count is
					// shown as the purchase limit.
					if (event_record == null)
						desc = RefGameText.GetDesc(event_list[0]);
					else if (event_record.available_count == 0)
						desc = MultiLangTable.GetString("SHOP_EVENT_UNLIMIT_COUNT_TO_BUY_DESC");
					else
						desc = MultiLangTable.GetString("SHOP_EVENT_AVAILABLE_COUNT_TO_BUY_DESC", new object[]{event_record.available_count});
					txt_title_desc.SetTextBlocks(TextLabel.MakeTextBlocks(desc));
					txt_title_desc.MakeLetters();
				}

				foreach (KeyValuePair<int, RefShopPremium.RefShopPremium_Record> pair in table)
				{
					if (pair.Value.category == category_index)
						products.Add(pair.Value);
				}
				// Orders by display_order ascending; List.Sort is not stable, so products with
				// equal display_order may appear in any order.
				products.Sort(new UI_PremiumShop.Sort_By_Display());
			}

			List<ScrollBoardItemH> slots = new List<ScrollBoardItemH>();
			// The ruby tab lists RefShopPurchase records (real-money purchases) instead of the
			// premium products gathered above, skipping category 5; these records are not passed
			// through IsShowProduct.
			if (category_index == 20)
			{
				txt_about_cash.gameObject.SetActive(true);
				List<RefShopPurchase.RefShopPurchase_Record> purchases = new List<RefShopPurchase.RefShopPurchase_Record>(RefShopPurchase.GetInstance()._table_data.Values);
				purchases.Sort(new UI_PremiumShop.Sort_By_Display_Ruby());
				foreach (RefShopPurchase.RefShopPurchase_Record purchase in purchases)
				{
					if (purchase.category == 5)
						continue;

					GameObject obj = (GameObject)UnityEngine.Object.Instantiate(item_source_item.gameObject);
					obj.SetActive(true);
					UI_CashShopItemSlot slot = obj.GetComponent<UI_CashShopItemSlot>();
					slot.owner = this;
					slot.transform.parent = scroll_root;
					slot.Setup(purchase);
					TelteLor.Scene.ChildAttachData.AttachToParent(scroll_root, obj);
					slots.Add(slot);
				}
			}
			else
			{
				txt_about_cash.gameObject.SetActive(false);
				// The package tab shows the cash packages first, each filtered by IsShowProduct,
				// then the premium products of the category as package slots.
				if (category_index == 10)
				{
					List<RefShopPurchase.RefShopPurchase_Record> packages = RefShopPurchase.GetInstance().GetCashPackageList();
					foreach (RefShopPurchase.RefShopPurchase_Record package in packages)
					{
						if (!IsShowProduct(package.product_ref_id))
							continue;

						GameObject obj = (GameObject)UnityEngine.Object.Instantiate(item_source_package.gameObject);
						obj.SetActive(true);
						UI_CashShopItemPackage slot = obj.GetComponent<UI_CashShopItemPackage>();
						slot.owner = this;
						slot.transform.parent = scroll_root;
						slot.Setup(package);
						TelteLor.Scene.ChildAttachData.AttachToParent(scroll_root, obj);
						slots.Add(slot);
					}
				}

				foreach (RefShopPremium.RefShopPremium_Record product in products)
				{
					if (!IsShowProduct(product.product_ref_id))
						continue;

					if (category_index == 10)
					{
						GameObject obj = (GameObject)UnityEngine.Object.Instantiate(item_source_package.gameObject);
						obj.SetActive(true);
						UI_CashShopItemPackage slot = obj.GetComponent<UI_CashShopItemPackage>();
						slot.owner = this;
						slot.transform.parent = scroll_root;
						slot.Setup(product);
						TelteLor.Scene.ChildAttachData.AttachToParent(scroll_root, obj);
						slots.Add(slot);
					}
					else if (product.product_type != 40)
					{
						GameObject obj = (GameObject)UnityEngine.Object.Instantiate(item_source_item.gameObject);
						obj.SetActive(true);
						UI_CashShopItemSlot slot = obj.GetComponent<UI_CashShopItemSlot>();
						slot.owner = this;
						slot.transform.parent = scroll_root;
						slot.Setup(product);
						TelteLor.Scene.ChildAttachData.AttachToParent(scroll_root, obj);
						slots.Add(slot);
					}
				}
			}

			items = slots.ToArray();
			// A new list always opens scrolled back to its start.
			scroll_to_end = false;
			ResetScrollPos();
			// The back button depth is pushed only while the panel is fading in, on the first
			// build of an open, so switching tabs on an open shop doesn't push it again.
			if (popup_panel.IsFadingIn())
				AlphaFader.PushLocalBackButtonDepth(btn_close);
		}

		/// <summary>
		/// Linear scan returning the price of the first premium record with this product_ref_id; 0
		/// when none matches, which can't be told apart from a real price of 0.
		/// </summary>
		public int GetCashItemPrice(int product_id)
		{
			foreach (KeyValuePair<int, RefShopPremium.RefShopPremium_Record> pair in RefShopPremium.GetInstance()._table_data)
			{
				if (pair.Value.product_ref_id == product_id)
					return pair.Value.price;
			}
			return 0;
		}

		/// <summary>
		/// Same scan as GetCashItemPrice, returning the record's count, or 0 when no record
		/// matches.
		/// </summary>
		public int GetCashItemCount(int product_id)
		{
			foreach (KeyValuePair<int, RefShopPremium.RefShopPremium_Record> pair in RefShopPremium.GetInstance()._table_data)
			{
				if (pair.Value.product_ref_id == product_id)
					return pair.Value.count;
			}
			return 0;
		}

		/// <summary>
		/// Builds a display name from the first matching record: type 20 formats the gold amount
		/// with N0 (for example 15000 becomes "15,000" under an English culture), types 30, 40 and
		/// 50 use the game text name, and other types parse the target item. No match returns the
		/// literal string "null".
		/// </summary>
		public string GetCashItemName(int product_id)
		{
			foreach (KeyValuePair<int, RefShopPremium.RefShopPremium_Record> pair in RefShopPremium.GetInstance()._table_data)
			{
				RefShopPremium.RefShopPremium_Record record = pair.Value;
				if (record.product_ref_id != product_id)
					continue;

				if (record.product_type == 20)
					return string.Format(MultiLangTable.GetString("SHOP_BUY_GOLD"), record.count.ToString("N0"));
				if (record.product_type == 30 || record.product_type == 40 || record.product_type == 50)
					return RefGameText.GetName(record.product_ref_id);

				GameItem item = new GameItem();
				item.Parse(record.product_target_ref_id, 1);
				// Energy potion names are format strings filled with the item's property value.
				if (item.IsEnergyPotion())
					return string.Format(item.GetName(), item.GetPropertyValue());
				// English only: "s" is appended to the revive potion name when more than one is
				// sold.
				if (item.IsRevivePotion() && MultiLangTable.GetCurLanguage() == MultiLangType.ENGLISH && record.count > 1)
					return item.GetName() + "s";
				return item.GetName();
			}
			return "null";
		}

		/// <summary>
		/// A product is shown only if every user condition and every period window for its id
		/// passes; with no records of either kind it is shown.
		/// </summary>
		public bool IsShowProduct(int product_id)
		{
			List<RefShopUserCondition.RefShopUserCondition_Record> conditions = RefShopUserCondition.GetInstance().GetConditionList(product_id);
			foreach (RefShopUserCondition.RefShopUserCondition_Record condition in conditions)
			{
				// Type 10 requires the field battle in condition_data to be cleared, type 11
				// requires it not to be; any other condition type is ignored.
				if (condition.condition_type == 10)
				{
					if (GarriNexSandBox.instance.GetGameUserInfo().GetFieldBattleClearedInfo().GetClearedInfo(condition.condition_data) == null)
						return false;
				}
				else if (condition.condition_type == 11)
				{
					if (GarriNexSandBox.instance.GetGameUserInfo().GetFieldBattleClearedInfo().GetClearedInfo(condition.condition_data) != null)
						return false;
				}
			}

			List<RefShopPeriod.RefShopPeriod_Record> periods = RefShopPeriod.GetInstance().GetConditionList(product_id);
			foreach (RefShopPeriod.RefShopPeriod_Record period in periods)
			{
				DateTime now = DateTime.UtcNow;
				if (DateTime.Parse(period.start_time) > now)
					return false;
				if (DateTime.Parse(period.end_time) < now)
					return false;

				// Each bound is inclusive, and -1 turns it off. Hours compare only the UTC hour,
				// so begin 10 and end 18 show the product from 10:00 through 18:59, and a window
				// can't wrap past midnight: begin 22 and end 2 fails at every hour.
				if (period.every_day_begin_hour != -1 && period.every_day_begin_hour > now.Hour)
					return false;
				if (period.every_day_end_hour != -1 && period.every_day_end_hour < now.Hour)
					return false;

				// DayOfWeek runs from Sunday 0 to Saturday 6; adding 1 gives Sunday 1 through
				// Saturday 7, so a Wednesday (4) passes a begin 2 and end 6 window.
				int day_of_week = (int)now.DayOfWeek + 1;
				if (period.every_week_begin_day_of_week != -1 && period.every_week_begin_day_of_week > day_of_week)
					return false;
				if (period.every_week_end_day_of_week != -1 && period.every_week_end_day_of_week < day_of_week)
					return false;

				// Day-of-month and month bounds use the same inclusive, non-wrapping comparison
				// against the UTC date.
				if (period.every_month_begin_day_of_month != -1 && period.every_month_begin_day_of_month > now.Day)
					return false;
				if (period.every_month_end_day_of_month != -1 && period.every_month_end_day_of_month < now.Day)
					return false;

				if (period.every_year_begin_month != -1 && period.every_year_begin_month > now.Month)
					return false;
				if (period.every_year_end_month != -1 && period.every_year_end_month < now.Month)
					return false;
			}
			return true;
		}

		protected override void OnSelChanged(TelteLor.UI.ScrollBoardItemH new_item)
		{
			base.OnSelChanged(new_item);
			// Clears selected_item after the base handling, so no slot stays marked as selected in
			// this board.
			selected_item = null;
		}

		public void ResetCategoryEffect()
		{
			foreach (GameObject effect in category_effect)
			{
				// Null entries are skipped; reparenting under root_effects hides the effects along
				// with that root.
				if (effect != null)
					effect.transform.parent = root_effects.transform;
			}
		}

		public void SetupProductTooltip(string name, string desc)
		{
			product_name.SetText(name);
			product_desc.SetText(desc);
		}

		public void ShowProductTooltip(bool b = true)
		{
			// false always hides the tooltip; true only activates it when it is inactive.
			if (!b)
				product_tooltip.gameObject.SetActive(false);
			else if (!product_tooltip.gameObject.activeSelf)
				product_tooltip.gameObject.SetActive(true);
		}
		
		/// <summary>
		/// Ascending by category; equal categories compare as 0.
		/// </summary>
		public class Sort_By_Category : IComparer<RefShopPremium.RefShopPremium_Record>
		{
			public int Compare(RefShopPremium.RefShopPremium_Record a, RefShopPremium.RefShopPremium_Record b)
			{
				if (a.category < b.category)
					return -1;
				if (a.category > b.category)
					return 1;
				return 0;
			}
		}
		/// <summary>
		/// Ascending by display_order; equal values compare as 0.
		/// </summary>
		public class Sort_By_Display : IComparer<RefShopPremium.RefShopPremium_Record>
		{
			public int Compare(RefShopPremium.RefShopPremium_Record a, RefShopPremium.RefShopPremium_Record b)
			{
				if (a.display_order < b.display_order)
					return -1;
				if (a.display_order > b.display_order)
					return 1;
				return 0;
			}
		}
		/// <summary>
		/// Same ascending display_order order, for RefShopPurchase records on the ruby tab.
		/// </summary>
		public class Sort_By_Display_Ruby : IComparer<RefShopPurchase.RefShopPurchase_Record>
		{
			public int Compare(RefShopPurchase.RefShopPurchase_Record a, RefShopPurchase.RefShopPurchase_Record b)
			{
				if (a.display_order < b.display_order)
					return -1;
				if (a.display_order > b.display_order)
					return 1;
				return 0;
			}
		}
	}
}
