/*
 * Shows one shop package entry in a horizontal scroll board and keeps its purchase state current.
 * One of the two Setup overloads fills the title, price and contents board from either a cash
 * purchase record or a premium record. SetItemState then works out the sale end time, the
 * remaining purchase count, the sold-out look and the buy cooldown. Update polls touch input every
 * frame and uses two Time.time stamps, where zero means idle, to redraw the cooldown and sale
 * countdowns about once per second. While this package is pressed, touch handling raises the
 * shared InputModule layer so a delayed tooltip can be shown for a slot inside it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using TelteLor;
using TelteLor.UI;
using GarriNex.SandBox;
using static GarriNex.SandBox.RefShopPurchase;
using static GarriNex.SandBox.RefShopPremium;
using static GarriNex.SandBox.RefShopPackageItem;
using GarriNex.Popup;

namespace GarriNex.MainUI
{
    public class UI_CashShopItemPackage : ScrollBoardItemH
    {
        /// <summary>
        /// Only one of these two records is set at a time; each Setup overload clears the other.
        /// OnBtnBuy acts only when the premium record is set.
        /// </summary>
        private RefShopPremium_Record premium_item_info = null;
        private RefShopPurchase_Record cash_package_info = null;

        /// <summary>
        /// Holds the touch that started on this package or one of its slots, and stays non-null
        /// until that touch is released.
        /// </summary>
        private TouchData touch_down = null;
        /// <summary>
        /// Time.time at which the pending slot tooltip should appear; 0 means no tooltip is
        /// pending.
        /// </summary>
        private float next_show_tooltip;

        public MeshSprite icon;
        public TextLabel title_package;
        
        public TextLabel txt_remain_time;
        public TextLabel txt_cool_time;
        public TextLabel txt_sold_out;
        public TextLabel txt_about_cash;
        public TextLabel price;

        public TextLabel msg_buy;
        public TextLabel slot_name;
        public ButtonControl btn_buy;

        public MeshSprite icon_ruby;
        public MeshSprite icon_event;

        public FrameBoard board;
        public FrameBoard board_btn;

        public UI_CashShopPackageBoard pacakge_board;
        public Collider package_col;

        /// <summary>
        /// Resting scale captured in Start; OnDown and OnUp scale relative to it.
        /// </summary>
        protected UnityEngine.Vector3 or_scale;

        /// <summary>
        /// Time.time stamps for the next countdown redraw in Update; 0 stops that refresh.
        /// </summary>
        private float next_refresh_cool_time;
        private float next_refresh_remain_time;

        /// <summary>
        /// 0 means no Setup has run yet, and the refresh methods then do nothing.
        /// </summary>
        private int product_ref_id;

        public override void Start()
        {
            or_scale = transform.localScale;
            // The buy button calls OnBtnBuy on this object by name, so renaming that method breaks
            // the button.
            btn_buy.SetCallback(gameObject, "OnBtnBuy");
        }

        public override void Update()
        {
            ProcessInput();
            if (next_refresh_cool_time != 0 && next_refresh_cool_time < Time.time)
            {
                RefreshBuyCoolTime();
            }
            if (next_refresh_remain_time != 0 && next_refresh_remain_time < Time.time)
            {
                RefreshRemainTime();
            }
        }

        private DateTime sell_end_time;
        /// <summary>
        /// Finds the earliest future sale end time for the product across all of its period records
        /// and starts the remaining-time countdown. It hides the countdown text when no end time
        /// lies in the future.
        /// </summary>
        public void SetSellRemainTime()
        {
            if (product_ref_id != 0)
            {
                List<DateTime> end_date_list = new List<DateTime>();
                List<RefShopPeriod.RefShopPeriod_Record> refPeriodInfoList = RefShopPeriod.GetInstance().GetConditionList(product_ref_id);
                foreach (RefShopPeriod.RefShopPeriod_Record refPeriodInfo in refPeriodInfoList)
                {
                    // A fixed end_time counts only if it is still ahead of the current UTC time.
                    if (DateTime.UtcNow < DateTime.Parse(refPeriodInfo.end_time))
                        end_date_list.Add(DateTime.Parse(refPeriodInfo.end_time));
                    // Each record also yields a recurring end date built from the current UTC date
                    // and hour, with minutes and seconds at zero. A value of -1 leaves that field
                    // as it is.
                    int end_year = DateTime.UtcNow.Year;
                    int end_month = DateTime.UtcNow.Month;
                    int end_day = DateTime.UtcNow.Day;
                    int end_hour = DateTime.UtcNow.Hour;
                    int end_minute = 0;
                    int end_second = 0;

                    #region year,month,day,hour 갱신
                    if (refPeriodInfo.every_year_end_month != -1)
                        end_month = refPeriodInfo.every_year_end_month;
                    // With a yearly month but no day, the end moves to the 1st of the following
                    // month, so month 12 wraps to 1. For example, every_year_end_month 3 gives
                    // 04-01.
                    if (refPeriodInfo.every_month_end_day_of_month != -1)
                        end_day = refPeriodInfo.every_month_end_day_of_month;
                    else if (refPeriodInfo.every_year_end_month != -1)
                    {
                        byte nextEndMonth = (byte)(refPeriodInfo.every_year_end_month + 1);
                        if (refPeriodInfo.every_year_end_month >= 12)
                            nextEndMonth = 1;
                        end_month = nextEndMonth;
                        end_day = 1;
                    }
                    // With no hour but a day of month, the end falls at 23:59:59 of that day. With
                    // neither, it falls at 00:00 of today, which is never ahead of now, so nothing
                    // is added.
                    if (refPeriodInfo.every_day_end_hour != -1)
                        end_hour = refPeriodInfo.every_day_end_hour;
                    else if (refPeriodInfo.every_month_end_day_of_month != -1)
                    {
                        end_hour = 23;
                        end_minute = 59;
                        end_second = 59;
                    }
                    else
                        end_hour = 0;
                    #endregion

                    // 윤달검사
                    int days = DateTime.DaysInMonth(end_year, end_month);
                    // Clamps the day into the month, so a day of 31 in April becomes 30 and
                    // DateTime.Parse does not fail.
                    if (end_day > days) end_day = days;

                    // Builds a "yyyy-MM-dd HH:mm:ss" string and parses it back. For example, month
                    // 2, day 31 and no hour in a 28-day February gives "…-02-28 23:59:59".
                    string end_time = String.Format("{0}-{1}-{2} {3}:{4}:{5}", end_year.ToString(), end_month.ToString("D2"), end_day.ToString("D2"),
                        end_hour.ToString("D2"), end_minute.ToString("D2"), end_second.ToString("D2"));
                    DateTime end_date = DateTime.Parse(end_time);
                    if (DateTime.UtcNow < end_date)
                        end_date_list.Add(end_date);
                }

                if (end_date_list.Count > 0)
                {
                    // Sorts in ascending order so that index 0 holds the soonest end time.
                    end_date_list.Sort(new CompairSellEndTime());
                    sell_end_time = end_date_list[0];
                    // Setting the stamp to the current time makes Update redraw the countdown on
                    // the next frame.
                    next_refresh_remain_time = Time.time;
                }
                else
                {
                    next_refresh_remain_time = 0;
                    txt_remain_time.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Grays out the buy button and coin icons and hides the price. It swaps the main icon for
        /// the sold-out label, and passing false restores all of these.
        /// </summary>
        public void SetSoldOut(bool b)
        {
            if (b)
            {
                board_btn.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
                icon_ruby.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
                icon_event.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
                icon.gameObject.SetActive(false);
                price.gameObject.SetActive(false);
                btn_buy.btn_enable = false;
                txt_sold_out.gameObject.SetActive(true);
            }
            else
            {
                board_btn.SetShader(Shader.Find("DSCommon/UI/Basic"));
                icon_ruby.SetShader(Shader.Find("DSCommon/UI/Basic"));
                icon_event.SetShader(Shader.Find("DSCommon/UI/Basic"));
                icon.gameObject.SetActive(true);
                price.gameObject.SetActive(true);
                btn_buy.btn_enable = true;
                txt_sold_out.gameObject.SetActive(false);
            }
        }

        public void CheckNextBuyCoolTime()
        {
            // Schedules a cooldown redraw one second from now, and Update then calls
            // RefreshBuyCoolTime.
            next_refresh_cool_time = Time.time + 1.0f;
        }

        /// <summary>
        /// The cooldown ends cool_time_min minutes after the user's last_bought_time. For example,
        /// a purchase at 10:00 with a 30-minute cooldown shows 10 minutes left at 10:20. Without
        /// both a purchase record and a condition record, polling stops.
        /// </summary>
        public void RefreshBuyCoolTime()
        {
            if (product_ref_id != 0)
            {
                UserShopBoughtData userShopData = GarriNexSandBox.instance.GetGameUserInfo().GetUserShopBoughtInfo().GetData(product_ref_id);
                RefShopBoughtCondition.RefShopBoughtCondition_Record refShopBoughtInfo = RefShopBoughtCondition.GetInstance().GetRefData(product_ref_id);

                if (userShopData != null && refShopBoughtInfo != null)
                {
                    DateTime end_time = DateTime.Parse(userShopData.last_bought_time).AddMinutes(refShopBoughtInfo.cool_time_min);
                    TimeSpan time_gap = end_time - DateTime.UtcNow;
                    // Once the cooldown has passed, polling stops, the button and colours come
                    // back, and the remaining count is recomputed. That count may still mark the
                    // item sold out.
                    if (time_gap.TotalSeconds < 0)
                    {
                        next_refresh_cool_time = 0;
                        txt_cool_time.gameObject.SetActive(false);
                        btn_buy.btn_enable = true;
                        icon.SetShader(Shader.Find("DSCommon/UI/Basic"));
                        price.SetColor(Color.white);

                        UserShopBoughtData userShopInfo = GarriNex.SandBox.GarriNexSandBox.instance.GetGameUserInfo().GetUserShopBoughtInfo().GetData(product_ref_id);
                        // Remaining purchases are available_count minus cur_bought_count. For
                        // example, 5 and 2 give "(3/5)", and 0 left gives the sold-out state.
                        int maxbuycount = refShopBoughtInfo.available_count;
                        if (userShopInfo != null)
                            maxbuycount -= (int)userShopInfo.cur_bought_count;
                        string text = string.Format("{0}({1}/{2})", MultiLangTable.GetString("PREMIUM_SHOP_BTN_BUY"), maxbuycount, refShopBoughtInfo.available_count);
                        msg_buy.SetText(text);

                        //판매기간 or 한정판매
                        if (maxbuycount == 0)
                            SetSoldOut(true);//품절표시.
                        else
                            SetSoldOut(false);//품절해제.
                    }
                    else
                    {
                        txt_cool_time.gameObject.SetActive(true);
                        txt_cool_time.SetText(EventInfo.MakeTimeSpanString(time_gap));
                        // Moves the next redraw one second past its previous stamp instead of past
                        // Time.time.
                        next_refresh_cool_time++;
                        btn_buy.btn_enable = false;
                        icon.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
                        price.SetColor(Color.gray);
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
        /// Redraws the countdown to sell_end_time once per second and hides it after the end time
        /// has passed.
        /// </summary>
        public void RefreshRemainTime()
        {
            if (product_ref_id != 0)
            {
                TimeSpan time_gap = sell_end_time - DateTime.UtcNow;
                if (time_gap.TotalSeconds < 0)
                {
                    next_refresh_remain_time = 0;
                    txt_remain_time.gameObject.SetActive(false);
                }
                else
                {
                    txt_remain_time.SetText(EventInfo.MakeTimeSpanString(time_gap));
                    next_refresh_remain_time++;
                }
            }
        }

        /// <summary>
        /// Refreshes the whole purchase state after Setup. RefreshBuyCoolTime runs last so that an
        /// active cooldown can disable the button again after SetSoldOut(false) has enabled it.
        /// </summary>
        public void SetItemState()
        {
            SetSellRemainTime();
            RefShopBoughtCondition.RefShopBoughtCondition_Record buyConditionInfo = RefShopBoughtCondition.GetInstance().GetRefData(product_ref_id);
            if (buyConditionInfo != null)
            {
                UserShopBoughtData userShopInfo = GarriNexSandBox.instance.GetGameUserInfo().GetUserShopBoughtInfo().GetData(product_ref_id);
                int maxbuycount = buyConditionInfo.available_count;
                if (userShopInfo != null)
                    maxbuycount -= (int)userShopInfo.cur_bought_count;
                string text = string.Format("{0}({1}/{2})", MultiLangTable.GetString("PREMIUM_SHOP_BTN_BUY"), maxbuycount, buyConditionInfo.available_count);
                msg_buy.SetText(text);

                //판매기간 or 한정판매
                if (maxbuycount == 0)
                    SetSoldOut(true);//품절표시.
                else
                    SetSoldOut(false);//품절해제.
            }
            else
            {
                // A product with no purchase limit shows the plain buy label without a count.
                msg_buy.SetText(MultiLangTable.GetString("PREMIUM_SHOP_BTN_BUY"));
                SetSoldOut(false);//품절해제.
            }
            RefreshBuyCoolTime();
        }

        /// <summary>
        /// Sets the entry up for a real-money package. The price text comes from RefPurchaseInfo
        /// and the coin icon is hidden. Because premium_item_info is cleared, OnBtnBuy does nothing
        /// for this entry.
        /// </summary>
        public virtual void Setup(RefShopPurchase_Record rpr)
        {
            cash_package_info = rpr;
            premium_item_info = null;
            product_ref_id = rpr.product_ref_id;

            title_package.SetText(RefGameText.GetName(product_ref_id));
            price.SetText(RefPurchaseInfo.GetInstance().GetPriceString(rpr.product_ref_id));

            icon.gameObject.SetActive(false);
            pacakge_board.gameObject.SetActive(true);
            pacakge_board.MakePackageData(rpr.product_ref_id); // 패키지 상품 정보.
            txt_about_cash.gameObject.SetActive(true);

            SetItemState();
        }

        /// <summary>
        /// Sets the entry up for a premium-currency item. The price is formatted with thousands
        /// separators, for example 12000 as "12,000". The coin icon comes from text_cash, indexed
        /// by coin type.
        /// </summary>
        public virtual void Setup(RefShopPremium_Record rpr)
        {
            premium_item_info = rpr;
            cash_package_info = null;
            product_ref_id = rpr.product_ref_id;

            title_package.SetText(RefGameText.GetName(product_ref_id));
            price.SetText(rpr.price.ToString("N0"));
            icon.gameObject.SetActive(true);
            // A coin type other than these three leaves the icon's previous texture in place.
            switch(rpr.coin_type)
	        {
                case RefShopPremium.BUY_COIN_TYPE.RUBY:
                    icon.SetTexture(UI_PremiumShop.instance.text_cash[0]);
                    break;

                case RefShopPremium.BUY_COIN_TYPE.GOLD:
                    icon.SetTexture(UI_PremiumShop.instance.text_cash[1]);
                    break;

                case RefShopPremium.BUY_COIN_TYPE.EVENT:
                    icon.SetTexture(UI_PremiumShop.instance.text_cash[2]);
                    break;
	        }

            pacakge_board.gameObject.SetActive(true);
            pacakge_board.MakePackageData(rpr.product_ref_id); // 패키지 상품 정보.
            txt_about_cash.gameObject.SetActive(false);

            SetItemState();
        }



        /// <summary>
        /// Orders DateTime values earliest first.
        /// </summary>
        private class CompairSellEndTime : IComparer<DateTime>
        {
            public CompairSellEndTime()
            {
            }

            public int Compare(DateTime time1, DateTime time2)
            {
                if (time1 < time2)
                    return -1;
                else if (time1 > time2)
                    return 1;
                else
                    return 0;
            }
        }

        private class CompairPackageItemByRefID : IComparer<RefShopPackageItem.RefShopPackageItem_Record>
        {
            public CompairPackageItemByRefID()
            {
            }

            /// <summary>
            /// Orders package items by package_item_ref_id in ascending order, using the sign of
            /// their difference.
            /// </summary>
            public int Compare(RefShopPackageItem.RefShopPackageItem_Record item1, RefShopPackageItem.RefShopPackageItem_Record item2)
            {
                return (item1.package_item_ref_id - item2.package_item_ref_id);
            }
        }

        public override void OnSelected()
        {
        }

        public override void OnDeselected()
        {
        }

        public virtual void OnDown()
        {
            // Shrinks the entry to 95% of the scale captured in Start as visual press feedback.
            transform.localScale = or_scale * 0.95f;
            TelteLor.Audio.SoundEffectModule.PlayFromResources("audio_common/battle@skill_button_touch");
        }

        public virtual void OnUp()
        {
            transform.localScale = or_scale;
        }

        public void OnBtnBuy()
        {
            if (premium_item_info != null)
            {
                Dictionary<string, long> pay_param = new Dictionary<string, long>();
                pay_param["product_ref_id"] = premium_item_info.product_ref_id;
                pay_param["cost"] = premium_item_info.price;
                pay_param["coin_type"] = (long)premium_item_info.coin_type;
                pay_param["item_count"] = premium_item_info.count;
                pay_param["product_type"] = (long)premium_item_info.product_type;
                pay_param["category"] = (long)premium_item_info.category;

                // Lets the buy popup refer back to this entry before it opens with the payment
                // parameters.
                UI_Popup_Buy.instance.parent_package_slot = this;
                UI_Popup_Buy.Spawn_BuyCashItem(UI_Popup_Buy.MsgBoxType.Cash_Shop, pay_param);
            }
        }

        /// <summary>
        /// Skips all input while a popup is open or while the board reports this entry as clipped
        /// out of view.
        /// </summary>
        private void ProcessInput()
        {
            if (UI_Popup.instance.gameObject.activeSelf || UI_Popup_Buy.instance.gameObject.activeSelf)
                return;

            if (board.last_clip_state == ClipState.ClipOut)
                return;

            TouchData touch_one = InputModule.SingleTouchDown();
            if (touch_one != null)
            {
                Collider col_down = InputModule.HitCollider(touch_one.pos);
                // A press on the package or any of its slots claims input by raising the
                // InputModule layer one above the shop's layer. The package board is told so that
                // its slots follow the same layer.
                if (package_col == col_down || IsTouchSlotCollider(col_down))
                {
                    touch_down = touch_one;
                    InputModule.layer = UI_PremiumShop.instance.input_layer + 1;
                    pacakge_board.SetInputLayer(InputModule.layer);
                }

                if (InputModule.layer == UI_PremiumShop.instance.input_layer + 1)
                {
                    // A press on a slot loads that item's name and description into the shop
                    // tooltip. The tooltip is shown only after the press has been held for 0.6
                    // seconds.
                    UI_CashShopPackageSlot icon_down = FindIcon(col_down);
                    if (icon_down != null)
                    {
                        UI_PremiumShop.instance.SetupProductTooltip(icon_down.GetInPackageItemName(), icon_down.GetInPackageItemDesc());
                        next_show_tooltip = Time.time + 0.6f;
                    }
                }
            }

            if (next_show_tooltip != 0 && next_show_tooltip < Time.time)
                UI_PremiumShop.instance.ShowProductTooltip();

            if (InputModule.layer == UI_PremiumShop.instance.input_layer + 1 && touch_down != null)
            {
                TouchData touch_move = InputModule.SingleTouchMove();
                if (touch_move != null)
                {
                    // Moving the touch more than 20 units from where it went down cancels the
                    // tooltip, which lets a scroll gesture pass without one.
                    if (Vector2.Distance(touch_move.pos, touch_down.pos) > 20)       // 손이 너무 많이 움직이면.
                    {
                        UI_PremiumShop.instance.ShowProductTooltip(false);
                        next_show_tooltip = 0;
                    }
                }
            }

            if (touch_down != null)
            {
                // On release, the layer drops back to the shop's layer, the press is forgotten and
                // any tooltip is hidden.
                TouchData touch_one_up = InputModule.SingleTouchUp();
                if (touch_one_up != null)
                {
                    InputModule.layer = UI_PremiumShop.instance.input_layer;
                    pacakge_board.SetInputLayer(InputModule.layer);
                    touch_down = null;
                    UI_PremiumShop.instance.ShowProductTooltip(false);
                    next_show_tooltip = 0;
                }
            }
        }

        /// <summary>
        /// Returns the first non-null slot on the package board whose collider matches, or null if
        /// none does.
        /// </summary>
        private UI_CashShopPackageSlot FindIcon(Collider col)
        {
            foreach (UI_CashShopPackageSlot item in pacakge_board.items)
            {
                if (item != null)
                {
                    if (item.col == col)
                    {
                        return item;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Reports whether the collider belongs to any non-null slot on the package board, using
        /// the same scan as FindIcon.
        /// </summary>
        private bool IsTouchSlotCollider(Collider col_down)
        {
            foreach (UI_CashShopPackageSlot item in pacakge_board.items)
            {
                if (item != null)
                {
                    if (item.col == col_down)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
