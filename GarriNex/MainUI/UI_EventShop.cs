/*
 * Runs the event shop popup. Show fills the title labels from the event's reference text, builds
 * one slot for each RefShopInfo record in the requested group, fades the panel in and raises the
 * input layer. Hide lowers the layer, brings chat back and, when no stage or guardian box panel is
 * open, restores the bottom HUD; deactivation is left to OnFadeEnd. The shop table is loaded on
 * first use and shared by the list builder and the price, count and name lookups, which scan it
 * for the first record with a matching product_ref_id. Update keeps a cached GameUser that
 * CheckEventShopState uses to close the shop once the shown event is no longer valid.
 */
#pragma warning disable 0219
#pragma warning disable 0618 // disable obsolete warning
#pragma warning disable 1591
#pragma warning disable 0168

using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using TelteLor;
using TelteLor.Scene;
using TelteLor.UI;

using GarriNex.SandBox;
using GarriNex.Field;
using GarriNex.Popup;

namespace GarriNex.MainUI
{

    public class UI_EventShop : ScrollBoardControlH
    {
        public PopupPanel popup_panel;

        public ButtonControl btn_close;

        public Font nanum_font;
        public Font avengeance_font;
        public TextLabel txt_title;
        public TextLabel txt_title_desc;

        public UI_CashShopItemSlot item_source_item;

        public Texture[] text_cash;

        /// <summary>
        /// Fetched in Update, and stays null until the sandbox returns user info.
        /// </summary>
        private GameUser user = null;
        /// <summary>
        /// Loaded the first time MakeEventShopData or any lookup method runs, then reused by all of
        /// them.
        /// </summary>
        private RefShopInfo ref_shop_info_table;

        /// <summary>
        /// Holds the last seen user.revision, reset to -1 right after the user is first fetched.
        /// </summary>
        private int revision_id = 0;
        /// <summary>
        /// Set by Show, and decides whether the close button asks for confirmation.
        /// </summary>
        bool from_battle_result = false;

        /// <summary>
        /// Holds the reference id of the event being shown; Hide sets it to 0, which
        /// CheckEventShopState treats as nothing to check.
        /// </summary>
        private int cur_event_ref_id = 0;

        public static UI_EventShop instance;

        public float[] item_scroll_page;
        //--------------------------------------------------------------
        public UI_EventShop() : base()
        {

        }
        //--------------------------------------------------------------
        private void InitSingleton()
        {
            instance = this;
            // The close button is bound to OnBtnClose by a name string, so that method's name must
            // stay the same.
            btn_close.SetCallback(gameObject, "OnBtnClose");

            item_source_item.gameObject.SetActive(false);
        }
        //--------------------------------------------------------------
        public override void Start()
        {
            base.Start();
            // The shop starts inactive until Show activates it.
            gameObject.SetActive(false);
        }
        //--------------------------------------------------------------
        public override void Update()
        {
            base.Update();

            if (user == null)
            {
                user = GarriNexSandBox.instance.GetGameUserInfo();
                revision_id = -1;
            }

            // Whenever the user's revision changes, the stored value is updated to match it.
            if (user != null && revision_id != user.revision)
            {
                revision_id = user.revision;
            }
        }

        public void Show(int event_shop_group_id, int event_ref_id, bool result = true)
        {

            // Returns at once when the current user info has this flag set, so those users never
            // see the shop.
            if (GarriNexSandBox.instance.GetGameUserInfo().ReviewUser)
            {
                return;
            }

            // Ignoring Show while the panel is active stops the input layer from being raised
            // twice for one open panel.
            if (gameObject.activeSelf == true)
            {
                return;
            }

            // result defaults to true, so callers that omit it get the confirmation popup when
            // closing.
            from_battle_result = result;
            cur_event_ref_id = event_ref_id;

            txt_title.SetText(RefGameText.GetName(event_ref_id));
            txt_title_desc.SetText(RefGameText.GetDesc(event_ref_id));

            // The list is rebuilt before the panel becomes visible.
            MakeEventShopData(event_shop_group_id);

            gameObject.SetActive(true);
            popup_panel.FadeIn();

            // Raises the input layer and moves this panel's controls onto it, and Hide's single
            // LayerDown must balance this call.
            InputModule.LayerUp();
            BaseControl.SetInputLayer(transform, InputModule.layer);

            if (MainControl.instance != null)
            {
                // Hides the bottom HUD when in the main scene, and hides chat when in the field.
                BgManager.HideMainHud_Bottom();
            }

            if (FieldControl.instance != null)
            {
                if (UI_Chat.instance != null)
                {
                    UI_Chat.instance.gameObject.SetActive(false);
                }
            }

        }
        //--------------------------------------------------------------
        public void Hide()
        {
            // This guard also stops a second LayerDown from running while the panel is fading out,
            // which keeps the layer count in balance with Show.
            if (gameObject.activeSelf == false || popup_panel.IsFadingOut())
            {
                return;
            }

            // Clearing the event id stops CheckEventShopState from acting on a shop that is
            // closing.
            cur_event_ref_id = 0;
            popup_panel.FadeOut();

            InputModule.LayerDown();

            if (MainControl.instance != null)
            {
                // The bottom HUD comes back only when the normal stage, guardian box and guardian
                // box V2 panels are all hidden.
                if (UI_Stage_Normal.IsVisible() == false
                    && UI_GuardianBox.IsVisible() == false
                    && UI_GuardianBoxV2.IsVisible() == false
                    )
                {
                    BgManager.ShowMainHud_Bottom();
                }
            }
            
            if (FieldControl.instance != null)
            {
                if (UI_Chat.instance != null)
                {
                    UI_Chat.instance.gameObject.SetActive(true);
                }
            }
        }

        public void OnFadeEnd(bool is_fade_out)
        {
            if (is_fade_out == true)
            {
                // The panel is deactivated only at the end of a fade-out, so the fade can finish
                // first, and the end of a fade-in changes nothing.
                gameObject.SetActive(false);
            }
        }

        private void OnBtnClose(ButtonControl b)
        {
            // When the shop was opened with result set, closing it shows a popup with a localized
            // title and warning message instead of hiding the shop directly.
            if (from_battle_result)
            {
                string msg_title = MultiLangTable.GetString("SHOP_EVENT_ICON_TEXT_2");
                string msg = MultiLangTable.GetString("POPUP_EVENT_CLOSE_WARNING_MSG");

                UI_Popup.Spawn_EventShopClose(msg_title, msg);
            }
            else
            {
                Hide();
            }
        }

        public void MakeEventShopData(int group_id)
        {

            RemoveAllItems();

            List<RefShopInfo.RefShopInfo_Record> refDataList = new List<RefShopInfo.RefShopInfo_Record>();

            if (ref_shop_info_table == null)
            {
                ref_shop_info_table = (RefShopInfo)RefData.GetInstance().GetRefTableData("ref_shop_info");
            }

            // Collects the group's records by scanning the whole table.
            foreach (KeyValuePair<int, RefShopInfo.RefShopInfo_Record> pair in ref_shop_info_table._table_data)
            {
                if (pair.Value.group_id == group_id)
                {
                    refDataList.Add(pair.Value);
                }
            }

            // Sorts by ascending display_order, and records with the same order may come out in
            // any order.
            refDataList.Sort(new Sort_By_Display());

            List<UI_CashShopItemSlot> slot_list = new List<UI_CashShopItemSlot>();
            foreach (RefShopInfo.RefShopInfo_Record data in refDataList)
            {
                // Here each slot is a fresh Instantiate copy of the template, which InitSingleton
                // hid, so the copy has to be activated.
                GameObject go = (GameObject)Instantiate(item_source_item.gameObject);
                go.SetActive(true);
                UI_CashShopItemSlot slot = go.GetComponent<UI_CashShopItemSlot>();
                slot.owner = this;
                slot.transform.parent = scroll_root;

                slot.Setup(data);

                // Every slot in this shop shows its event marker icon.
                slot.icon_event.gameObject.SetActive(true);
                ChildAttachData.AttachToParent(scroll_root, go);
                slot_list.Add(slot);
            }

            items = slot_list.ToArray();

            // scroll_to_end is cleared before PostBuildItemList lays out the new items.
            scroll_to_end = false;

            base.PostBuildItemList();
        }

        public int GetCashItemPrice(int product_id)
        {
            // Returns the cost_cash of the first record with this product id in enumeration order,
            // and 0 when there is no match, so 0 also means "not found".
            if (ref_shop_info_table == null)
            {
                ref_shop_info_table = (RefShopInfo)RefData.GetInstance().GetRefTableData("ref_shop_info");
            }

            foreach (KeyValuePair<int, RefShopInfo.RefShopInfo_Record> pair in ref_shop_info_table._table_data)
            {
                if (pair.Value.product_ref_id == product_id)
                {
                    return pair.Value.cost_cash;
                }
            }

            return 0;
        }

        public int GetCashItemCount(int product_id)
        {
            // Uses the same scan as GetCashItemPrice but returns the record's count, with 0 when
            // there is no match.
            if (ref_shop_info_table == null)
            {
                ref_shop_info_table = (RefShopInfo)RefData.GetInstance().GetRefTableData("ref_shop_info");
            }

            foreach (KeyValuePair<int, RefShopInfo.RefShopInfo_Record> pair in ref_shop_info_table._table_data)
            {
                if (pair.Value.product_ref_id == product_id)
                {
                    return pair.Value.count;
                }
            }

            return 0;
        }

        public string GetCashItemName(int product_id)
        {
            if (ref_shop_info_table == null)
            {
                ref_shop_info_table = (RefShopInfo)RefData.GetInstance().GetRefTableData("ref_shop_info");
            }

            foreach (KeyValuePair<int, RefShopInfo.RefShopInfo_Record> pair in ref_shop_info_table._table_data)
            {
                if (pair.Value.product_ref_id == product_id)
                {
                    // Gold products fill SHOP_BUY_GOLD with the count, for example 50000 becomes
                    // "50,000". Packages use the RefGameText name of product_ref_id, and anything
                    // else is named through a GameItem parsed from item_ref_id with a count of 1.
                    if (pair.Value.product_type == (int)ShopProductType.PRODUCT_TYPE_COST_GOLD)
                    {
                        return string.Format(MultiLangTable.GetString("SHOP_BUY_GOLD"), pair.Value.count.ToString("N0"));
                    }
                    else if (pair.Value.product_type == (int)ShopProductType.PRODUCT_TYPE_PACKAGE)
                    {
                        return RefGameText.GetName(pair.Value.product_ref_id);
                    }
                    else
                    {
                        GameItem item = new GameItem();
                        item.Parse(pair.Value.item_ref_id, 1);
                        
                        if(item.IsEnergyPotion())
                        {
                            // For energy potions the item name is used as a format string and
                            // receives the property value.
                            return string.Format(item.GetName(), item.GetPropertyValue());
                        }
                        return item.GetName();
                    }
                }
            }

            // A product that is not found gives the literal text "null", not a null reference.
            return "null";
        }

        //---------------------------------------------------------------
        public class Sort_By_Display : System.Collections.Generic.IComparer<RefShopInfo.RefShopInfo_Record>
        {
            //--------------------------------------------------------------
            public Sort_By_Display()
                : base()
            {
            }
            //--------------------------------------------------------------
            public int Compare(RefShopInfo.RefShopInfo_Record a, RefShopInfo.RefShopInfo_Record b)
            {
                // Sorts by ascending display_order, and equal orders compare as 0.
                if (a.display_order < b.display_order)
                {
                    return -1;
                }
                if (a.display_order > b.display_order)
                {
                    return 1;
                }

                return 0;
            }
        }


        protected override void OnSelChanged(ScrollBoardItemH new_item)
        {
            base.OnSelChanged(new_item);

            // Clearing selected_item after the base handler stops any slot from staying selected.
            selected_item = null;
        }

        public void CheckEventShopState()
        {
            // Acts only while the shop is visible and showing an event that has a RefEventShop
            // entry.
            if(this.gameObject.activeSelf == true)
            {
                if(cur_event_ref_id != 0)
                {
                    if(RefEventShop.GetInstance().GetRefData(cur_event_ref_id) != null)
                    {
                        // Relies on the user that Update cached. If the user's event shop no
                        // longer accepts this event, the shop hides, and in the main scene
                        // UI_MoveToCashEvent re-checks its event info.
                        if(!user.GetUserEventShop().IsValidEventShop(cur_event_ref_id))
                        {
                            Hide();

                            if(MainControl.instance != null)
                            {
                                UI_MoveToCashEvent.instance.CheckEventShopInfo();
                            }
                        }
                    }
                }

                
            }
        }

    }

} //--- end namespace GarriNex

#pragma warning restore 0414,0168
#pragma warning restore 0219,0618
#pragma warning restore 0219
#pragma warning restore 0162
#pragma warning restore 0219
#pragma warning restore 0067
#pragma warning restore 0162
