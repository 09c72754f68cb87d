/*
 * Drives one slot of a cash shop scroll board. One of three Setup overloads fills the icon, count,
 * description and price labels from a shop, premium or purchase record. The buy button or a
 * selection then leads to a platform purchase, a buy popup or a guardian summon screen. Setup
 * stores the chosen record and clears the other two, and OnBtnBuy tells the product kind apart by
 * which record is non-null. SetItemState recomputes the sale period, remaining purchases and
 * purchase cooldown, and the next_refresh deadlines it leaves nonzero make Update tick the
 * countdown labels about once a second until they expire.
 */
using System.Collections.Generic;

namespace GarriNex.MainUI
{
	using UnityEngine;
	using TelteLor.UI;
	using TelteLor.Audio;
	using TelteLor.Scene;

	using SandBox;

	using Popup;



	/// <summary>
	/// Overrides the base board item's Start, Update, OnSelected and OnDeselected. The public
	/// fields are used without null checks, except icon_type in the purchase-record Setup.
	/// </summary>
	public class UI_CashShopItemSlot : TelteLor.UI.ScrollBoardItemH
	{
		/// <summary>
		/// Both shaders are looked up by name with Shader.Find on every SetSoldOut call. The
		/// grayscale one marks a sold-out slot and the basic one restores it.
		/// </summary>
		private const string SHADER_GRAYSCALE_NAME = "DSCommon/UI/Grayscale";
		private const string SHADER_BASIC_NAME = "DSCommon/UI/Basic";

		/// <summary>
		/// Premium records' coin_type values. Each selects an index into
		/// UI_PremiumShop.instance.text_cash for the currency icon: gold coin 0, ruby 1, ruby value
		/// shop 2.
		/// </summary>
		private const int COIN_TYPE_GOLD_COIN = 30;
		private const int COIN_TYPE_RUBY = 10;
		private const int COIN_TYPE_RUBY_VALUE_SHOP = 70;

		/// <summary>
		/// Item type and property codes compared against RefItems records in Setup and OnBtnBuy to
		/// pick the count text or to send guardian summons elsewhere.
		/// </summary>
		private const int ITEM_TYPE_ENERGY = 11;
		private const int ITEM_PROPERTY_ENERGY_VALUE = 3;
		private const int ITEM_TYPE_GUARDIAN = 16;
		private const int ITEM_TYPE_GUARDIAN_STONE = 18;
		private const int ITEM_TYPE_GUARDIAN_SUMMON_TICKET = 20;
		private const int ITEM_TYPE_GUARDIAN_RELEASE_CONDITION = 21;
		private const int ITEM_TYPE_CASH_ITEM = 26;

		public FrameBoard board;
		public TelteLor.UI.MeshSprite icon;
		public TelteLor.UI.TextLabel item_count;
		public TelteLor.UI.TextLabel desc;
		public TelteLor.UI.TextLabel price;
		public TelteLor.UI.TextLabel msg_buy;
		public TelteLor.UI.TextLabel txt_remain_time;
		public TelteLor.UI.TextLabel txt_cool_time;
		public TelteLor.UI.TextLabel txt_remain_buy_count;
		public TelteLor.UI.TextLabel txt_sold_out;
		public TelteLor.UI.TextLabel slot_name;

		public ButtonControl btn_buy;

		public MeshSprite icon_ruby;
		public MeshSprite icon_event;
		public MeshSprite icon_type;

		/// <summary>
		/// Resting scale captured in Start. OnDown and OnUp scale relative to it, so Start must run
		/// before the first press or the slot shrinks to zero.
		/// </summary>
		protected Vector3 or_scale;

		/// <summary>
		/// After a Setup call completes, exactly one of these three records is non-null, and
		/// OnBtnBuy branches on which one is set.
		/// </summary>
		private RefShopInfo.RefShopInfo_Record shop_item_info;
		private RefShopPremium.RefShopPremium_Record premium_item_info;
		private RefShopPurchase.RefShopPurchase_Record cash_item_info;

		/// <summary>
		/// Time.time deadlines for the next label refresh. Zero means the countdown is stopped and
		/// Update skips it.
		/// </summary>
		private float next_refresh_cool_time = 0;
		private float next_refresh_remain_time = 0;

		/// <summary>
		/// Key for the period, purchase-limit and cooldown lookups. Zero makes SetSellRemainTime,
		/// RefreshBuyCoolTime and RefreshRemainTime do nothing.
		/// </summary>
		private int product_ref_id = 0;
		/// <summary>
		/// Earliest future sale end picked by SetSellRemainTime and counted down by
		/// RefreshRemainTime.
		/// </summary>
		private System.DateTime sell_end_time;

		public override void Start()
		{
			or_scale = transform.localScale;

			// The callback is bound by method name, so OnBtnBuy must keep this exact name for the
			// button to work.
			btn_buy.SetCallback(gameObject, "OnBtnBuy");
		}

		public override void Update()
		{
			// The comparison with Time.time is strict, so a deadline set to the current Time.time
			// fires on the next frame. Each refresh then pushes its deadline one second ahead.
			if (next_refresh_cool_time != 0 &&
				next_refresh_cool_time < Time.time)
			{
				RefreshBuyCoolTime();
			}

			if (next_refresh_remain_time != 0 &&
				next_refresh_remain_time < Time.time)
			{
				RefreshRemainTime();
			}
		}

		/// <summary>
		/// Collects candidate end times for product_ref_id from the RefShopPeriod records. Each
		/// record may add its absolute end_time and one end time rebuilt from its every_* fields,
		/// and only times after UtcNow are kept. The earliest candidate becomes sell_end_time and
		/// the countdown starts on the next frame. With no candidate the remaining-time label is
		/// hidden.
		/// </summary>
		public void SetSellRemainTime()
		{
			if (product_ref_id != 0)
			{
				List<System.DateTime> time_list = new List<System.DateTime>();

				List<RefShopPeriod.RefShopPeriod_Record> li = RefShopPeriod.GetInstance().GetConditionList(product_ref_id);

				foreach (var rps in li)
				{
					//절대시간
					if (System.DateTime.UtcNow < System.DateTime.Parse(rps.end_time))
					{
						time_list.Add(System.DateTime.Parse(rps.end_time));
					}

					//상대시간
					int year = System.DateTime.UtcNow.Year;
					int month = System.DateTime.UtcNow.Month;
					int day = System.DateTime.UtcNow.Day;
					int hour = System.DateTime.UtcNow.Hour;
					int mimute = 0;
					int second = 0;

					// A field equal to -1 leaves the current UTC value in place. Example:
					// every_year_end_month 5 with no day or hour gives month 6, day 1, hour 0,
					// which is June 1 at 00:00:00 of the current year.
					if (rps.every_year_end_month != -1)
					{
						month = rps.every_year_end_month;
					}

					if (rps.every_month_end_day_of_month != -1)
					{
						day = rps.every_month_end_day_of_month;
					}
					else if (rps.every_year_end_month != -1)
					{
						// An every_year_end_month of 12 or more becomes month 1.
						byte next_month = (byte)(rps.every_year_end_month + 1);

						if (rps.every_year_end_month >= 12)
						{
							next_month = 1;
						}

						month = next_month;
						day = 1; // 익월 1일
					}

					if (rps.every_day_end_hour != -1)
					{
						hour = rps.every_day_end_hour;
					}
					else if (rps.every_month_end_day_of_month != -1)
					{
						// With a day but no hour, the end is the last second of that day. For
						// example, day 15 gives 23:59:59 on the 15th.
						hour = 23;
						mimute = 59;
						second = 59;
					}
					else
					{
						// When all three every_* fields are -1, this yields today at 00:00:00.
						// That time is already past, so it is not added.
						hour = 0; // 익월 1일 0시
					}

					// Minute and second stay 0 unless the day-end branch set them to 59.
					string formatDate = string.Format(
						"{0}-{1}-{2} {3}:{4}:{5}",
						year.ToString(),
						month.ToString("D2"),
						day.ToString("D2"),
						hour.ToString("D2"),
						mimute.ToString("D2"),
						second.ToString("D2"));

					System.DateTime time = System.DateTime.Parse(formatDate);

					if (System.DateTime.UtcNow < time)
					{
						time_list.Add(time);
					}
				}

				if (time_list.Count > 0)
				{
					time_list.Sort(new CompairSellEndTime()); // 오름차순으로 정렬

					sell_end_time = time_list[0];
					// Setting the deadline to the current Time.time makes Update fill the label on
					// the next frame instead of a second later.
					next_refresh_remain_time = Time.time;
				}
				else
				{
					next_refresh_remain_time = 0;
					txt_remain_time.gameObject.SetActive(false);
					return;
				}
			}
		}

		/// <summary>
		/// Toggles the sold-out look: grayscale shaders on the board and icons, gray count and
		/// price text, the sold-out label shown and the remaining-count label hidden. Passing false
		/// restores all of them. OnBtnBuy reads txt_sold_out's active state, so this call also
		/// blocks or allows buying.
		/// </summary>
		public void SetSoldOut(bool b)
		{
			if (b)
			{
				board.SetShader(Shader.Find(SHADER_GRAYSCALE_NAME));
				icon.SetShader(Shader.Find(SHADER_GRAYSCALE_NAME));
				icon_ruby.SetShader(Shader.Find(SHADER_GRAYSCALE_NAME));
				icon_event.SetShader(Shader.Find(SHADER_GRAYSCALE_NAME));

				txt_remain_buy_count.gameObject.SetActive(false);

				item_count.SetColor(Color.gray);
				price.SetColor(Color.gray);

				txt_sold_out.gameObject.SetActive(true);
			}
			else
			{
				board.SetShader(Shader.Find(SHADER_BASIC_NAME));
				icon.SetShader(Shader.Find(SHADER_BASIC_NAME));
				icon_ruby.SetShader(Shader.Find(SHADER_BASIC_NAME));
				icon_event.SetShader(Shader.Find(SHADER_BASIC_NAME));

				txt_remain_buy_count.gameObject.SetActive(true);

				item_count.SetColor(Color.white);
				price.SetColor(Color.white);

				txt_sold_out.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Recomputes the slot state and schedules the cooldown countdown to tick one second from
		/// now.
		/// </summary>
		public void CheckNextBuyCoolTime()
		{
			SetItemState();

			next_refresh_cool_time = Time.time + 1;
		}

		/// <summary>
		/// The cooldown ends cool_time_min minutes after last_bought_time. Example: bought at 10:00
		/// with 30 minutes, at 10:20 the label shows 10 minutes left and the next tick comes a
		/// second later. Once the end passes, or when either record is missing, the label is hidden
		/// and ticking stops.
		/// </summary>
		public void RefreshBuyCoolTime()
		{
			if (product_ref_id != 0)
			{
				UserShopBoughtData item = GarriNexSandBox.instance.GetGameUserInfo().GetUserShopBoughtInfo().GetData(product_ref_id);
				RefShopBoughtCondition.RefShopBoughtCondition_Record limit_count_record = RefShopBoughtCondition.GetInstance().SeekRefData(product_ref_id);

				if (item != null &&
					limit_count_record != null)
				{
					System.DateTime cool_time = System.DateTime.Parse(item.last_bought_time).AddMinutes(limit_count_record.cool_time_min);

					System.TimeSpan diff_span = cool_time - System.DateTime.UtcNow;

					if (diff_span.TotalSeconds < 0)
					{
						next_refresh_cool_time = 0;
						txt_cool_time.gameObject.SetActive(false);
					}
					else
					{
						txt_cool_time.SetText(EventInfo.MakeTimeSpanString(diff_span));
						// Adding to the previous deadline rather than to Time.time keeps the ticks
						// on one-second steps.
						next_refresh_cool_time += 1;
					}
				}
				else
				{
					txt_cool_time.gameObject.SetActive(false);
					next_refresh_cool_time = 0;
				}
			}
		}

		/// <summary>
		/// Counts down to sell_end_time. After it passes, the label is hidden and the deadline
		/// cleared, and nothing restarts the countdown until SetSellRemainTime runs again.
		/// </summary>
		public void RefreshRemainTime()
		{
			if (product_ref_id != 0)
			{
				System.TimeSpan diff_time = sell_end_time - System.DateTime.UtcNow;

				if (diff_time.TotalSeconds < 0)
				{
					next_refresh_remain_time = 0;
					txt_remain_time.gameObject.SetActive(false);
				}
				else
				{
					txt_remain_time.SetText(EventInfo.MakeTimeSpanString(diff_time));
					next_refresh_remain_time += 1;
				}
			}
		}

		/// <summary>
		/// Called from the purchase and premium Setup overloads and from CheckNextBuyCoolTime.
		/// SetSoldOut(false) runs first to reset any sold-out look left from an earlier product,
		/// and the limit check below may set it again.
		/// </summary>
		public void SetItemState()
		{
			// 판매 기간 체크
			SetSellRemainTime();

			// 품절 체크
			SetSoldOut(false);

			// Remaining purchases equal available_count minus cur_bought_count. Example: available
			// 3 with 1 bought shows 2, and 3 bought gives 0, which marks the slot sold out.
			// Without a limit record the slot is not marked sold out here.
			int bought_count = 0;

			if (RefShopBoughtCondition.GetInstance().SeekRefData(product_ref_id) != null)
			{
				// 구매 가능 횟수
				bought_count = RefShopBoughtCondition.GetInstance().GetRefData(product_ref_id).available_count;

				// 구매 횟수
				if (GarriNexSandBox.instance.GetGameUserInfo().GetUserShopBoughtInfo().GetData(product_ref_id) != null)
				{
					bought_count -= (int)GarriNexSandBox.instance.GetGameUserInfo().GetUserShopBoughtInfo().GetData(product_ref_id).cur_bought_count;
				}


				if (bought_count > 0)
				{
					// 남은 갯수
					txt_remain_buy_count.SetText(MultiLangTable.GetString("PREMIUM_SHOP_ABLE_BUY_COUNT", bought_count.ToString()));
				}
				else
				{
					// 품절 표시 ON
					SetSoldOut(true);

					// 남은 횟수 OFF
					txt_remain_buy_count.gameObject.SetActive(false);
				}
			}
			else
			{
				// 남은 횟수 OFF
				txt_remain_buy_count.gameObject.SetActive(false);
			}

			// 구매 쿨타임
			RefreshBuyCoolTime();
		}

		/// <summary>
		/// Fills the slot from a purchase record. The price text comes from RefPurchaseInfo, the
		/// type icon and name label are hidden, and the event icon shows only when event_data is 1.
		/// </summary>
		public virtual void Setup(RefShopPurchase.RefShopPurchase_Record rpr)
		{
			cash_item_info = rpr;
			premium_item_info = null;
			shop_item_info = null;
			product_ref_id = rpr.product_ref_id;

			icon.SetTexture(cash_item_info.resource, AssetType.etc);
			item_count.SetText(rpr.count.ToString("N0"));
			desc.SetText(RefGameText.GetDesc(rpr.product_ref_id));
			price.SetText(RefPurchaseInfo.GetInstance().GetPriceString(rpr.product_ref_id));

			icon_event.gameObject.SetActive(false);
			slot_name.gameObject.SetActive(false);

			if (icon_type != null)
			{
				icon_type.gameObject.SetActive(false);
			}

			if (rpr.event_data == 1)
			{
				icon_event.gameObject.SetActive(true);
			}

			SetItemState();
		}

		/// <summary>
		/// Fills the slot from a premium record. The count font depends on the current language.
		/// Category 100 with product_type 0 wraps the count in the SHOP_ITEM_COUNT string;
		/// otherwise the bare number with group separators is shown.
		/// </summary>
		public virtual void Setup(RefShopPremium.RefShopPremium_Record rpr)
		{
			premium_item_info = rpr;
			cash_item_info = null;
			shop_item_info = null;
			product_ref_id = rpr.product_ref_id;

			icon.SetTexture(premium_item_info.resource, AssetType.etc);

			if (MultiLangTable.instance.cur_language == MultiLangType.KOREAN)
			{
				item_count.font = MultiLangTable.RenewFont(UI_PremiumShop.instance.avengeance_font);
			}
			else
			{
				item_count.font = MultiLangTable.RenewFont(UI_PremiumShop.instance.nanum_font);
			}

			if (rpr.category == 100 && rpr.product_type == 0)
			{
				item_count.SetText(MultiLangTable.GetString("SHOP_ITEM_COUNT", rpr.count.ToString("N0")));
			}
			else
			{
				item_count.SetText(rpr.count.ToString("N0"));
			}

			desc.SetText(RefGameText.GetDesc(rpr.product_ref_id));

			// Coin types other than the three constants leave icon_ruby's texture as it was.
			switch ((int)rpr.coin_type)
			{
			case COIN_TYPE_GOLD_COIN:
				icon_ruby.SetTexture(UI_PremiumShop.instance.text_cash[0]);
				break;
			case COIN_TYPE_RUBY:
				icon_ruby.SetTexture(UI_PremiumShop.instance.text_cash[1]);
				break;
			case COIN_TYPE_RUBY_VALUE_SHOP:
				icon_ruby.SetTexture(UI_PremiumShop.instance.text_cash[2]);
				break;
			}

			price.SetText(rpr.price.ToString("N0"));

			icon_event.gameObject.SetActive(false);
			icon_type.gameObject.SetActive(false);
			slot_name.gameObject.SetActive(false);

			// A target item of the guardian type shows icon_type with the frame for its
			// available_class. Category 100 also shows the target item's name.
			if (rpr.product_target_ref_id != 0)
			{
				RefItems.RefItems_Record item = RefItems.GetRefItem(rpr.product_target_ref_id);

				if (item.type == ITEM_TYPE_GUARDIAN)
				{
					icon_type.gameObject.SetActive(true);
					icon_type.SetTexture(Guardian.GetGuardianTypeFrame(RefItems.GetRefItem(rpr.product_target_ref_id).available_class), AssetType.etc);
				}

				if (rpr.category == 100)
				{
					slot_name.gameObject.SetActive(true);
					slot_name.SetText(RefGameText.GetName(item.ref_id));
				}
			}

			if (rpr.event_data == 1)
			{
				icon_event.gameObject.SetActive(true);
			}

			SetItemState();
		}

		/// <summary>
		/// Fills the slot from a shop record. This overload does not call SetItemState. It sets the
		/// price and count by product_type, then builds the description from the product's add-item
		/// list.
		/// </summary>
		public virtual void Setup(RefShopInfo.RefShopInfo_Record rsr)
		{
			shop_item_info = rsr;
			premium_item_info = null;
			cash_item_info = null;
			icon.SetTexture(shop_item_info.resource, AssetType.etc);

			// Set when a current event package adds items to this product. It later switches the
			// description to the package item list.
			var free_purchase = false;

			//라벨 수량, 설명 표시 변경 (리뷰용)
			if (rsr.product_type == (ushort)ShopProductType.RUBY)
			{
				price.SetText(RefPurchaseInfo.GetInstance().GetPriceString(rsr.product_ref_id));

				// For a ReviewUser and a group_id other than 1, the count is the base count plus
				// every event package item with the same product_ref_id and product_type. With no
				// match, count_for_review is shown instead.
				if (GarriNexSandBox.instance.GetGameUserInfo().ReviewUser &&
					rsr.group_id != 1)
				{

					UserEventShop user_event_shop = GarriNexSandBox.instance.GetGameUserInfo().GetUserEventShop();
					List<int> id_list = user_event_shop.GetCurrentEventList();

					int ruby = rsr.count;

					foreach (int shop_id in id_list)
					{
						List<RefShopPackageItem.RefShopPackageItem_Record> list = RefShopPackageItem.GetInstance().GetCurrentEventItem(shop_id);

						foreach (RefShopPackageItem.RefShopPackageItem_Record rspi in list)
						{
							if (rsr.product_ref_id == rspi.product_ref_id &&
								rsr.product_type == rspi.product_type)
							{
								free_purchase = true;
								ruby += rspi.count;
							}
						}
					}

					if (free_purchase)
					{
						item_count.SetText(ruby.ToString("N0"));
					}
					else
					{
						ruby = shop_item_info.count_for_review;
						item_count.SetText(ruby.ToString("N0"));
					}
				}
				else
				{
					// Otherwise only RUBY-typed add items are summed. Example: count 100 with add
					// items of 20 ruby and 5 gold coin shows 120.
					int ruby = shop_item_info.count;

					List<RefShopPackageItem.RefShopPackageItem_Record> add_list = RefShopPackageItem.GetInstance().GetAddItemList(shop_item_info.product_ref_id);

					foreach (RefShopPackageItem.RefShopPackageItem_Record rspi in add_list)
					{
						if (rspi.product_type == (ushort)ShopProductType.RUBY)
						{
							ruby += rspi.count;
						}
					}

					item_count.SetText(ruby.ToString("N0"));
				}

				// Ruby products show a price string from RefPurchaseInfo rather than cost_cash, so
				// the currency icon is hidden.
				icon_ruby.gameObject.SetActive(false);
			}
			else if (rsr.product_type == (ushort)ShopProductType.GOLD_COIN)
			{
				price.SetText(rsr.cost_cash.ToString());
				icon_ruby.gameObject.SetActive(true);

				item_count.SetText(shop_item_info.count.ToString("N0"));
			}
			else if (rsr.product_type == (ushort)ShopProductType.TIME_SERVICE)
			{
				price.SetText(rsr.cost_cash.ToString());
				icon_ruby.gameObject.SetActive(true);

				if (MultiLangTable.instance.cur_language == MultiLangType.KOREAN)
				{
					item_count.font = MultiLangTable.RenewFont(UI_PremiumShop.instance.avengeance_font);
				}
				else
				{
					item_count.font = MultiLangTable.RenewFont(UI_PremiumShop.instance.nanum_font);
				}

				// The first nonzero unit wins, checked in the order month, day, hour. If all three
				// are zero, the count label is hidden.
				RefTimeService.RefTimeService_Record time_service = RefTimeService.GetInstance().GetRefData(rsr.time_service_ref_id);

				if (time_service.month > 0)
				{
					item_count.SetText(MultiLangTable.GetString("SHOP_TIME_SERVICE_MONTH", time_service.month.ToString()));
				}
				else if (time_service.day > 0)
				{
					item_count.SetText(MultiLangTable.GetString("SHOP_TIME_SERVICE_DAY", time_service.day.ToString()));
				}
				else if (time_service.hour > 0)
				{
					item_count.SetText(MultiLangTable.GetString("SHOP_TIME_SERVICE_HOUR", time_service.hour.ToString()));
				}
				else
				{
					item_count.gameObject.SetActive(false);
				}
			}
			else if (rsr.product_type == (ushort)ShopProductType.ENERGY ||
					 rsr.product_type == (ushort)ShopProductType.ENERGY_VALUE)
			{
				price.SetText(rsr.cost_cash.ToString());
				icon_ruby.gameObject.SetActive(true);

				item_count.SetText(MultiLangTable.GetString("SHOP_ENERGY_MAX_COUNT"));
			}
			else if (rsr.product_type == (ushort)ShopProductType.GUARDIAN_SUMMON)
			{
				price.SetText(rsr.cost_cash.ToString());
				icon_ruby.gameObject.SetActive(true);

				if (MultiLangTable.instance.cur_language == MultiLangType.KOREAN)
				{
					item_count.font = MultiLangTable.RenewFont(UI_PremiumShop.instance.avengeance_font);
				}
				else
				{
					item_count.font = MultiLangTable.RenewFont(UI_PremiumShop.instance.nanum_font);
				}

				item_count.SetText(MultiLangTable.GetString("GUARDIAN_SUMMON_10_BTN"));
			}
			else
			{
				price.SetText(rsr.cost_cash.ToString());
				icon_ruby.gameObject.SetActive(true);

				if (MultiLangTable.instance.cur_language == MultiLangType.KOREAN)
				{
					item_count.font = MultiLangTable.RenewFont(UI_PremiumShop.instance.avengeance_font);
				}
				else
				{
					item_count.font = MultiLangTable.RenewFont(UI_PremiumShop.instance.nanum_font);
				}

				// This SHOP_ITEM_COUNT text is a default. It is overwritten when item_ref_id
				// points at an energy-value item or a guardian-related item type.
				item_count.SetText(MultiLangTable.GetString("SHOP_ITEM_COUNT", shop_item_info.count.ToString()));

				if (rsr.item_ref_id > 0)
				{
					RefItems.RefItems_Record temp_item = RefItems.GetRefItem(rsr.item_ref_id);

					if (temp_item.type == ITEM_TYPE_ENERGY &&
						temp_item.property == ITEM_PROPERTY_ENERGY_VALUE)
					{
						item_count.SetText(MultiLangTable.GetString("SHOP_ITEM_ENERGY_VALUE", temp_item.property_value.ToString()));
					}
					else if (temp_item.type == ITEM_TYPE_GUARDIAN_STONE ||
							 temp_item.type == ITEM_TYPE_GUARDIAN_SUMMON_TICKET ||
							 temp_item.type == ITEM_TYPE_GUARDIAN_RELEASE_CONDITION ||
							 temp_item.type == ITEM_TYPE_CASH_ITEM)
					{
						item_count.SetText(MultiLangTable.GetString("GUARDIAN_SUMMON_BTN"));
					}
				}
			}

			//설명 표시 변경 (리뷰용)
			if (GarriNexSandBox.instance.GetGameUserInfo().ReviewUser &&
				rsr.group_id != 1)
			{
				// Description lines are built from the add-item list sorted by
				// package_item_ref_id, and each line starts with a ^7 or ^6 marker handed to
				// MakeTextBlocks. If no line is built, the game text description is used.
				if (free_purchase)
				{
					string format_string = string.Empty;

					List<RefShopPackageItem.RefShopPackageItem_Record> list = RefShopPackageItem.GetInstance().GetAddItemList(shop_item_info.product_ref_id);

					list.Sort(new CompairPackageItemByRefID());

					foreach (RefShopPackageItem.RefShopPackageItem_Record data in list)
					{
						switch ((ShopProductType)data.product_type)
						{
						case ShopProductType.RUBY:
							format_string = string.Format("{0}^7+{1} {2}\n", format_string, data.count.ToString("N0"), MultiLangTable.GetString("SHOP_CATEGORY_NAME_RUBY"));
							break;
						case ShopProductType.GOLD_COIN:
							format_string = string.Format("{0}^6+{1} {2}\n", format_string, data.count.ToString("N0"), MultiLangTable.GetString("SHOP_CATEGORY_NAME_COIN"));
							break;
						case ShopProductType.TIME_SERVICE:
							format_string = string.Format("{0}^6{1}\n", format_string, RefGameText.GetName(data.item_ref_id));
							break;
						default:
							// Rare or hero single-grade stones get the ^7 marker instead of ^6.
							if (GameItem.IsSingleGradeMatchedStone(data.item_ref_id, (sbyte)GAME_DEFINE.ITEM_GRADE.RARE) ||
								GameItem.IsSingleGradeMatchedStone(data.item_ref_id, (sbyte)GAME_DEFINE.ITEM_GRADE.HERO))
							{
								format_string = string.Format("{0}^7{1} {2}\n", format_string, RefGameText.GetName(data.item_ref_id), string.Format(MultiLangTable.GetString("SHOP_ADDITIONAL_ITEM_COUNTING"), data.count.ToString("N0")));
							}
							else
							{
								format_string = string.Format("{0}^6{1} {2}\n", format_string, RefGameText.GetName(data.item_ref_id), string.Format(MultiLangTable.GetString("SHOP_ADDITIONAL_ITEM_COUNTING"), data.count.ToString("N0")));
							}
							break;
						}
					}

					if (format_string.Length > 0)
					{
						TextLabel.TextBlock[] tb = TextLabel.MakeTextBlocks(format_string);
						desc.SetTextBlocks(tb);
					}
					else
					{
						format_string = RefGameText.GetDesc(shop_item_info.product_ref_id);
						TextLabel.TextBlock[] tb = TextLabel.MakeTextBlocks(format_string);
						desc.SetTextBlocks(tb);
					}
				}
				else if (MultiLangTable.GetString(rsr.desc_for_review).Length > 0)
				{
					// Without a matching event package, the desc_for_review string is used when it
					// has text; otherwise the description is cleared.
					TextLabel.TextBlock[] tb = TextLabel.MakeTextBlocks(MultiLangTable.GetString(rsr.desc_for_review));
					desc.SetTextBlocks(tb);
				}
				else
				{
					desc.SetText(string.Empty);
				}
			}
			else
			{
				// Same line builder as above, used for any user that is not a ReviewUser and for
				// group_id 1.
				string format_str = string.Empty;

				List<RefShopPackageItem.RefShopPackageItem_Record> list = RefShopPackageItem.GetInstance().GetAddItemList(shop_item_info.product_ref_id);

				list.Sort(new CompairPackageItemByRefID());

				foreach (RefShopPackageItem.RefShopPackageItem_Record data in list)
				{
					switch ((ShopProductType)data.product_type)
					{
					case ShopProductType.RUBY:
						format_str = string.Format("{0}^7+{1} {2}\n", format_str, data.count.ToString("N0"), MultiLangTable.GetString("SHOP_CATEGORY_NAME_RUBY"));
						break;
					case ShopProductType.GOLD_COIN:
						format_str = string.Format("{0}^6+{1} {2}\n", format_str, data.count.ToString("N0"), MultiLangTable.GetString("SHOP_CATEGORY_NAME_COIN"));
						break;
					case ShopProductType.TIME_SERVICE:
						format_str = string.Format("{0}^6{1}\n", format_str, RefGameText.GetName(data.item_ref_id));
						break;
					default:
						if (GameItem.IsSingleGradeMatchedStone(data.item_ref_id, (sbyte)GAME_DEFINE.ITEM_GRADE.RARE) ||
							GameItem.IsSingleGradeMatchedStone(data.item_ref_id, (sbyte)GAME_DEFINE.ITEM_GRADE.HERO))
						{
							format_str = string.Format("{0}^7{1} {2}\n", format_str, RefGameText.GetName(data.item_ref_id), string.Format(MultiLangTable.GetString("SHOP_ADDITIONAL_ITEM_COUNTING"), data.count.ToString("N0")));
						}
						else
						{
							format_str = string.Format("{0}^6{1} {2}\n", format_str, RefGameText.GetName(data.item_ref_id), string.Format(MultiLangTable.GetString("SHOP_ADDITIONAL_ITEM_COUNTING"), data.count.ToString("N0")));
						}
						break;
					}
				}

				if (format_str.Length > 0)
				{
					TextLabel.TextBlock[] tb = TextLabel.MakeTextBlocks(format_str);
					desc.SetTextBlocks(tb);
				}
				else
				{
					format_str = RefGameText.GetDesc(shop_item_info.product_ref_id);
					TextLabel.TextBlock[] tb = TextLabel.MakeTextBlocks(format_str);
					desc.SetTextBlocks(tb);
				}
			}

			col.enabled = true;

			if (rsr.group_id == 1)
			{
				icon_event.gameObject.SetActive(false);
			}
			else
			{
				icon_event.gameObject.SetActive(true);
			}
		}

		/// <summary>
		/// Selecting the slot in the scroll board buys the same way the button does.
		/// </summary>
		public override void OnSelected()
		{
			OnBtnBuy();
		}

		public override void OnDeselected()
		{

		}

		/// <summary>
		/// 버튼 누름
		/// </summary>
		public virtual void OnDown()
		{
			// Shrinks to 95% of the resting scale while pressed; OnUp restores it.
			transform.localScale = or_scale * 0.95f;

			SoundEffectModule.PlayFromResources("audio_common/battle@skill_button_touch");
		}

		/// <summary>
		/// 누름 풀
		/// </summary>
		public virtual void OnUp()
		{
			transform.localScale = or_scale;
		}

		/// <summary>
		/// 구매 버튼 눌림
		/// </summary>
		public void OnBtnBuy()
		{
			// The sold-out label's visibility serves as the sold-out flag, as set by SetSoldOut.
			if (txt_sold_out.gameObject.activeSelf)
				return;

			// ruby 이면 결제 처리
			if (shop_item_info != null && shop_item_info.product_type == (byte)ShopProductType.RUBY ||
				premium_item_info != null && premium_item_info.product_type == (byte)ShopProductType.RUBY ||
				cash_item_info != null)
			{
				// Outside the editor, the purchase goes to HSPControl with the item code from
				// RefPurchaseInfo, and a code of "none" stops it. In the editor only the product
				// id and code are logged.
				if (!UnityEngine.Application.isEditor)
				{
					string item_code = "none";
					int search_ref_id = 0;

					if (shop_item_info != null)
					{
						item_code = RefPurchaseInfo.GetInstance().GetItemCode(shop_item_info.product_ref_id);
						search_ref_id = shop_item_info.product_ref_id;
					}
					else if (premium_item_info != null)
					{
						item_code = RefPurchaseInfo.GetInstance().GetItemCode(premium_item_info.product_ref_id);
						search_ref_id = premium_item_info.product_ref_id;
					}
					else if (cash_item_info != null)
					{
						item_code = RefPurchaseInfo.GetInstance().GetItemCode(cash_item_info.product_ref_id);
						search_ref_id = cash_item_info.product_ref_id;
					}

					if (item_code == "none")
					{
						return;
					}

					HSPControl.instance.PurchaseItem(item_code, search_ref_id);
				}
				else
				{
					string item_code = string.Empty;

					if (shop_item_info != null)
					{
						item_code = RefPurchaseInfo.GetInstance().GetItemCode(shop_item_info.product_ref_id);
						Debug.LogWarning("Selected Product ID = " + shop_item_info.product_ref_id);
					}
					else if (cash_item_info != null)
					{
						item_code = RefPurchaseInfo.GetInstance().GetItemCode(cash_item_info.product_ref_id);
						Debug.LogWarning("Selected Product ID = " + cash_item_info.product_ref_id);
					}

					Debug.LogWarning("Selected Item Code = " + item_code);
				}
			}
			else if (shop_item_info != null)
			{
				// Guardian summon products, summon-ticket items and item_ref_id 899 are not bought
				// here. With BgManager present, the stage UI is hidden, the background swipes to
				// the dock and the shop hides with HIDE_GUARDIAN_SOUMMON as the reason; otherwise
				// an alert popup is shown.
				RefItems.RefItems_Record target_item = RefItems.GetRefItem(shop_item_info.item_ref_id);

				if (shop_item_info.product_type == (ushort)ShopProductType.GUARDIAN_SUMMON ||
					(target_item != null &&
					 target_item.type == ITEM_TYPE_GUARDIAN_SUMMON_TICKET ||
					 shop_item_info.item_ref_id == 899))
				{
					if (BgManager.instance != null)
					{
						UI_Stage_Normal.instance.Hide();
						BgManager.instance.ForceSwipe(SectionPos.Dock);

						UI_CashShop.instance.hide_reason = UI_CashShop.Hide_Reason.HIDE_GUARDIAN_SOUMMON;
						UI_CashShop.instance.Hide();
					}
					else
					{
						UI_Popup.Spawn_CommonAlert("POPUP_DONT_BUY_GARDIANSTON_IN_FIELD");
					}

					return;
				}

				// The popup receives the purchase terms as string keys with long values. The shop
				// path sends ruby, while the premium path sends cost and coin_type.
				Dictionary<string, long> buy_condition = new Dictionary<string, long>();

				buy_condition.Add("product_ref_id", shop_item_info.product_ref_id);
				buy_condition.Add("ruby", shop_item_info.cost_cash);
				buy_condition.Add("item_count", shop_item_info.count);
				buy_condition.Add("product_type", shop_item_info.product_type);
				buy_condition.Add("category", shop_item_info.category);

				UI_Popup_Buy.Spawn_BuyCashItem(UI_Popup_Buy.MsgBoxType.Cash_Shop, buy_condition);
			}
			else if (premium_item_info != null)
			{
				Dictionary<string, long> buy_condition = new Dictionary<string, long>();

				buy_condition.Add("product_ref_id", premium_item_info.product_ref_id);
				buy_condition.Add("cost", premium_item_info.price);
				buy_condition.Add("coin_type", premium_item_info.coin_type);
				buy_condition.Add("item_count", premium_item_info.count);
				buy_condition.Add("product_type", premium_item_info.product_type);
				buy_condition.Add("category", premium_item_info.category);

				// parent_slot is set on the existing popup instance before spawning, and only on
				// the premium path.
				UI_Popup_Buy.instance.parent_slot = this;

				UI_Popup_Buy.Spawn_BuyCashItem(UI_Popup_Buy.MsgBoxType.Cash_Shop, buy_condition);
			}
		}

		/// <summary>
		/// Orders times ascending so the soonest end sorts first.
		/// </summary>
		private class CompairSellEndTime : IComparer<System.DateTime>
		{
			public int Compare(System.DateTime time1, System.DateTime time2)
			{
				if (time1 < time2)
				{
					return -1;
				}
				else if (time1 > time2)
				{
					return 1;
				}
				else
				{
					return 0;
				}
			}
		}

		/// <summary>
		/// Orders records by package_item_ref_id ascending, using the difference of the two ids.
		/// </summary>
		private class CompairPackageItemByRefID : IComparer<RefShopPackageItem.RefShopPackageItem_Record>
		{
			public int Compare(RefShopPackageItem.RefShopPackageItem_Record item1, RefShopPackageItem.RefShopPackageItem_Record item2)
			{
				return item1.package_item_ref_id - item2.package_item_ref_id;
			}
		}
	}

}
