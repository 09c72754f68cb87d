/*
 * Shows the goblin shop as a grid of product slots, three to a row, built from the shop's product
 * records, with each slot marked empty, locked, sold out or for sale. A single instance is created
 * from a resource prefab on first access and drives the normal shop. It holds a second UI_Shop in
 * root_rare_shop for the rare shop, and Show gives that one its character and shop references.
 * Show asks the sandbox to load the shop, then calls Check_n_Refresh, which rebuilds the grid
 * whenever the shop revision changes and updates a refresh countdown. When the countdown runs out,
 * the rare panel closes and the normal panel reloads itself. Buying, refreshing and opening slots
 * are all handed to popups.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TelteLor;
using TelteLor.UI;
using GarriNex.SandBox;
using GarriNex.Popup;

namespace GarriNex.MainUI
{
    public class UI_Shop : UI_ItemGrid
    {
        /// <summary>
        /// Cast to byte, these values identify the shop to GetShop, the refresh and product
        /// lookups, and the buy popups; RareShop is 2.
        /// </summary>
        public enum ShopType
        {
            NormalShop = 1,
            RareShop
        }

        /// <summary>
        /// Links a GameItem built from a product record to that record's group_id and slot_index,
        /// which later go into the slot's slot_params and so reach SetupPrice.
        /// </summary>
        private class ShopItemInfo
        {
            public GameItem item;
            public int group_id;    // 일반상점일 경우 group_id
            public short slot_index; // 일반상점일 경우 product_id
        }

        public TelteLor.UI.PopupPanel popup_panel;
        public TelteLor.UI.ButtonControl btn_close;
        public TelteLor.UI.ButtonControl btn_refresh;
        public TelteLor.UI.MeshSprite icon_refresh;

        public UI_ItemGrid_Desc_Chest desc_chest;
        public UI_Inventory_Desc_Equip desc_equip;
        public UI_ItemGrid_Desc_Potion desc_potion;
        public UI_ItemGrid_Desc_Etc desc_etc;
        public UI_ItemGrid_Desc_Summon_Stone desc_summon_stone;
        public UI_ItemGrid_Desc_Rune desc_rune;
        public UI_ItemGrid_Desc_Socket desc_socket;
        public UI_ItemGrid_Desc_Guardian_Piece desc_guardian_piece;

        public TelteLor.UI.MeshSprite[] title_icon;

        public Texture[] cost_icons;

        public TelteLor.UI.TextLabel next_refresh_time;
        public TelteLor.UI.FrameBoard frame_in_desc_enchant;

        public Transform root_normal_shop;
        /// <summary>
        /// A second UI_Shop component for the rare panel; this instance's Show sets its
        /// cur_character and cur_goblin_shop before activating it.
        /// </summary>
        public UI_Shop root_rare_shop;

        public ShopType shop_type;

        int prev_layer;

        PlayerCharacter cur_character;
        PcGoblinShop cur_goblin_shop;

        /// <summary>
        /// The cur_goblin_shop.revision the grid was last built from; ResetRevision sets -1 so that
        /// the next Check_n_Refresh sees a difference and rebuilds.
        /// </summary>
        int revision_id;

        /// <summary>
        /// Set by Show until the load succeeds, so Check_n_Refresh does not rebuild from a shop
        /// that is not loaded yet; it stays set if the load fails.
        /// </summary>
        bool update_lock;

        /// <summary>
        /// Time.time after which the countdown label is next updated; 0 stops the countdown.
        /// </summary>
        float next_remain_time;

        private static UI_Shop _instance = null;
        public static UI_Shop instance
        {
            get
            {
                if (null != _instance)
                    return _instance;
                else
                {
                    // The panel comes from the Resources path "ui/UI_Shop"; if the prefab has no
                    // UI_Shop component, null is returned.
                    GameObject res_obj = Instantiate(Resources.Load("ui/UI_Shop", typeof(GameObject))) as GameObject;
                    res_obj.name = "UI_Shop";
                    _instance = res_obj.GetComponent<UI_Shop>();
                    if (null != _instance)
                    {
                        MainUI_AttachData.AttachToCamera(_instance);
                        res_obj.SetActive(true);

                        // InitSingleton deactivates the object again right after it was activated,
                        // so the panel stays hidden until Show.
                        _instance.SendMessage("InitSingleton");
                    }

                    return _instance;
                }
            }
        }

        public static bool IsVisible()
        {
            if (null == _instance)
                return false;

            return _instance.gameObject.activeSelf;
        }

        void InitSingleton()
        {
            gameObject.SetActive(false);

            root_rare_shop.gameObject.SetActive(false);

            if (null != btn_close)
                btn_close.SetCallback(gameObject, "OnBtnClose");

            if (null != btn_refresh)
                btn_refresh.SetCallback(gameObject, "OnBtnRefresh");
        }

        void HideSourceItem()
        {
            HideItem(row_source, desc_chest, desc_equip, desc_potion, desc_etc, desc_summon_stone, desc_rune, desc_socket, desc_guardian_piece);
        }

        /// <summary>
        /// The early return means a second call while the panel is open does not start another
        /// load; both roots stay hidden until the request answers.
        /// </summary>
        public void Show()
        {
            if (gameObject.activeSelf)
                return;

            gameObject.SetActive(true);
            root_normal_shop.gameObject.SetActive(false);
            root_rare_shop.gameObject.SetActive(false);

            HideSourceItem();

            update_lock = true;
            StartCoroutine(_Show());
        }

        /// <summary>
        /// The request fills result; only the string "ok" counts as success, and the analytics
        /// event is logged whatever the outcome.
        /// </summary>
        IEnumerator _Show()
        {
            TelteLor.MiniJSON.JsonDic result = new TelteLor.MiniJSON.JsonDic();
            yield return GarriNexSandBox.instance.LoadPcGoblinShopReq(result);

            if (result.GetString("result") == "ok")
            {
                cur_character = GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter();
                cur_goblin_shop = cur_character.GetGoblinShop();

                // The rare panel is activated only while the rare shop reports itself open.
                if (true == cur_goblin_shop.GetRareShop().isOpend())
                {
                    root_rare_shop.cur_goblin_shop = cur_goblin_shop;
                    root_rare_shop.cur_character = cur_character;
                    root_rare_shop.gameObject.SetActive(true);

                    root_rare_shop.HideSourceItem();
                }

                root_normal_shop.gameObject.SetActive(true);

                update_lock = false;

                popup_panel.FadeIn();
                // LayerUp raises the input layer and SetInputLayer binds this panel's controls to
                // it; Hide's LayerDown undoes it.
                InputModule.LayerUp();

                TelteLor.UI.BaseControl.SetInputLayer(transform, InputModule.layer);

                OnShow();

                // With update_lock cleared, this builds the grid if the revision differs and
                // starts the countdown.
                Check_n_Refresh();
                BgManager.HideMainHud_Bottom();
                // Stores the normal shop's reserved refresh time as text under the
                // "prev_goblin_shop" key.
                PlayerPrefs.SetString("prev_goblin_shop", cur_goblin_shop.GetNormalShop().reserved_refresh_time.ToString() );
            }
            else
            {
                // On failure the panel is hidden and an error popup shows the result code.
                gameObject.SetActive(false);
                UI_Popup.Spawn_CommonSendReqError(result.GetString("result"));
            }

            UserDataAnalyzer.GetInstance().LogEvent( GarriNexSandBox.instance.GetGameUserInfo(), EventDescBuilder_Common.TownShop( ));
        }

        /// <summary>
        /// Lowers the input layer, drops any open slot selection, then starts the fade; the object
        /// is deactivated in OnFadeEnd once the fade-out finishes.
        /// </summary>
        public void Hide()
        {
            InputModule.LayerDown();

            if (null != selected_item_slot)
            {
                OnSameSlotSelClicked();
            }

            popup_panel.FadeOut();
        }

        public void OnFadeEnd(bool is_fade_out)
        {
            if (true == is_fade_out)
                gameObject.SetActive(false);
        }

        public void OnBtnClose(TelteLor.UI.ButtonControl b)
        {
            Hide();

            BgManager.ShowMainHud_Bottom();
        }

        /// <summary>
        /// For the normal shop this looks up the refresh record for the next refresh count; with
        /// refresh_count 2 it looks up record 3. If that record is missing, a confirm popup shows
        /// the time left until the automatic refresh. Otherwise, and always for the rare shop, the
        /// refresh buy popup opens.
        /// </summary>
        public void OnBtnRefresh(TelteLor.UI.ButtonControl b)
        {
            bool use_ruby = false;
            if (shop_type == ShopType.NormalShop)
            {

                int next_refresh_count = GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter().GetGoblinShop().GetNormalShop().refresh_count + 1;
                RefGoblinShopRefresh.RefGoblinShopRefresh_Record ref_data = RefGoblinShopRefresh.GetInstance().GetRefData((byte)shop_type, next_refresh_count);
                if (null == ref_data)
                    use_ruby = true;
            }

            if (use_ruby)
            {
                System.TimeSpan tse = cur_goblin_shop.GetNormalShop().reserved_refresh_time - System.DateTime.UtcNow;
                string comment = string.Format(MultiLangTable.GetString("POPUP_GOBLIN_SHOP_COMPLETE_REFRESH"), EventInfo.MakeTimeSpanString(tse));
                UI_Popup.Spawn_CommonConfirm(comment);
            }
            else
                UI_Popup_Buy.Spawn_GoblinShopRefresh((byte)shop_type);
        }

        /// <summary>
        /// Picks the description panel matching the item's description type, gives it a single Buy
        /// button, and sets the price.
        /// </summary>
        public override UI_ItemGrid_Desc_Base GetDesc(UI_ItemSlot item)
        {
            int desc_type = item.game_item.GetDescType();
            UI_ItemGrid_Desc_Base desc = null;

            switch (desc_type)
            {
                case E_INVEN_ITEMDESC.I_CHEST_TYPE: desc = desc_chest; break;
                case E_INVEN_ITEMDESC.I_EQUIPMENT_TYPE: desc = desc_equip; break;
                case E_INVEN_ITEMDESC.I_CONSUM_TYPE: desc = desc_potion; break;
                case E_INVEN_ITEMDESC.I_ITEM_TYPE: desc = desc_etc; break;
                case E_INVEN_ITEMDESC.I_GUARDIAN_SUMMON_STONE: desc = desc_summon_stone; break;
                case E_INVEN_ITEMDESC.I_RUNE: desc = desc_rune; break;
                case E_INVEN_ITEMDESC.I_EVOLUTION_INGREDIENT: desc = desc_socket; break;
                case E_INVEN_ITEMDESC.I_GUARDIAN_EVOLVE: desc = desc_guardian_piece; break;
            }

            desc.SetButtons(new string[] { "Buy" }, false);

            // Slots filled by MakeShopList carry {group_id, slot_index}, so they get shop-specific
            // pricing; any other slot gets the plain price setup.
            if (item.slot_params.Length == 2)
                desc.SetupPrice(item.game_item, false, shop_type, item.slot_params[0], item.slot_params[1]);
            else
                desc.SetupPrice(item.game_item, false);

            return desc;
        }

        /// <summary>
        /// Handles only the Buy button of the selected slot and opens the goblin shop purchase
        /// popup, passing the shop type both as a byte and as the enum.
        /// </summary>
        public override IEnumerator OnBtnDescOperation(UI_ItemGrid_Desc_Button b)
        {
            if (null != selected_item_slot)
            {

                GameItem target_item = selected_item_slot.game_item;
                if (target_item == null)
                    yield break;
                
                bool isSale = false;

                switch (b.btn_type)
                {
                    case UI_ItemGrid_Desc_Button.ButtonType.Buy:
                        if (isSale)
                            Debug.Log("Goblin Shop >> Buy Sale Item !!");
                        else
                        {
                            UI_Popup_BuyItem.Spawn_BuyGoblinShop((byte)shop_type, target_item, isSale, this.shop_type);
                        }
                        break;
                }
            }

            yield break;
        }

        public void ResetRevision()
        {
            revision_id = -1;
        }

        /// <summary>
        /// Writes the time left to the normal shop's refresh, or to the rare shop's end, into the
        /// label. It returns false once that time has passed and true otherwise. For example, 30
        /// seconds left gives true, while 5 seconds past gives negative TotalSeconds and false. Any
        /// other shop type also returns true.
        /// </summary>
        public bool RefreshRemainOpenTime()
        {
            if (shop_type == ShopType.NormalShop)
            {
                System.TimeSpan tse = cur_goblin_shop.GetNormalShop().reserved_refresh_time - System.DateTime.UtcNow;
                next_refresh_time.SetText(MultiLangTable.GetString("GOBLIN_SHOP_NEXT_REFRESH",
                                                                EventInfo.MakeTimeSpanString(tse)));

                if (tse.TotalSeconds < 0.0)
                    return false;
            }
            else if (shop_type == ShopType.RareShop)
            {
                System.TimeSpan tse = cur_goblin_shop.GetRareShop().reserved_refresh_time - System.DateTime.UtcNow;
                next_refresh_time.SetText(MultiLangTable.GetString("GOBLIN_SHOP_END_TIME",
                                                                EventInfo.MakeTimeSpanString(tse)));

                if (tse.TotalSeconds < 0.0)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Two stages: rebuild the grid when the shop revision changed, then run the countdown,
        /// which rechecks the time about once a second.
        /// </summary>
        public override void Check_n_Refresh()
        {
            if (!update_lock)
            {
                if (cur_goblin_shop.revision != revision_id)
                {
                    revision_id = cur_goblin_shop.revision;

                    MakeShopList();
                    // Setting the deadline to now makes the countdown recheck on a later call,
                    // because the strict comparison fails while Time.time is unchanged.
                    next_remain_time = Time.time;
                    RefreshRemainOpenTime();
                }
            }

            // Zero means the countdown is stopped, either because it was never started or because
            // it already expired.
            if (next_remain_time != 0.0f)
            {
                if (next_remain_time < Time.time)
                {
                    if (RefreshRemainOpenTime())
                    {
                        next_remain_time = Time.time + 1.0f;
                    }
                    else
                    {
                            // Expired: the countdown stops so that the expiry is handled only
                            // once.
                            next_remain_time = 0.0f;

                            if (shop_type == ShopType.RareShop)
                            {
                                gameObject.SetActive(false);

                                // The expiry notice appears only if neither the common popup nor
                                // the premium shop is already showing.
                                if (false == UI_Popup.instance.gameObject.activeSelf &&
                                    false == UI_PremiumShop.instance.gameObject.activeSelf)
                                UI_Popup.Spawn_CommonConfirm(
                                    MultiLangTable.GetString("POPUP_GOBLIN_SHOP_EXPIRE_SELL_ITEM"));
                            }
                            else if (shop_type == ShopType.NormalShop)
                            {

                            	// Mirrors Hide's input-layer and selection cleanup, but
                            	// deactivates at once without fading, so that Show passes its
                            	// already-active check and reloads the shop.
                            	InputModule.LayerDown();

	                            if( null != selected_item_slot )
	                            {
	                                OnSameSlotSelClicked();
	                            }
	                        
                                gameObject.SetActive(false);
                                Show();
                            }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the grid from scratch: it clears the old slots, makes one ShopItemInfo per
        /// display record whose product_type is 0, creates enough rows, and then decides each
        /// slot's state by its position.
        /// </summary>
        public void MakeShopList()
        {
            HideItem(row_source, desc_chest, desc_equip, desc_potion, desc_etc, desc_summon_stone, desc_rune, desc_socket, desc_guardian_piece);

            RemoveAllItems();

            List<UI_ItemGrid_Row> new_row_list = new List<UI_ItemGrid_Row>();
            List<UI_ItemSlot> new_item_list = new List<UI_ItemSlot>();

            int group_id = cur_goblin_shop.GetShop((byte)shop_type).shop_group_id;
            List<RefGoblinShopProduct.RefGoblinShopProduct_Record> list = RefGoblinShopProduct.GetInstance().GetDisplayList(group_id);

            // 동적 진짜 아이템 + 장비 부가옵션 만들기
            List<ShopItemInfo> item_list = new List<ShopItemInfo>();

            foreach (var elem in list)
            {
                if (elem.product_type == 0)
                {
                    ShopItemInfo info = new ShopItemInfo();
                    info.item = new GameItem();
                    info.item.Parse(elem.product_id, elem.count);
                    info.item.ConfirmedItem = true;
                    info.item.ShopProductData = elem;
                    info.group_id = elem.group_id;
                    info.slot_index = elem.slot_index;

                    // Equipment items get an attachment added before display.
                    if (info.item.GetDescType() == E_INVEN_ITEMDESC.I_EQUIPMENT_TYPE) // IsEquip()
                        info.item.AddAttachmentItem(1, null);

                    item_list.Add(info);
                }

            }

            ShopItemInfo[] shop_item_list = item_list.ToArray();

            // Rows are the product count divided by three and rounded up; for example, 7 products
            // give 3 rows.
            int need_row_cnt = Mathf.CeilToInt(shop_item_list.Length / 3.0f);

            for (int i = 0; i < need_row_cnt; ++i)
            {
                UI_ItemGrid_Row new_row = MakeNewRow();

                new_item_list.AddRange(new_row.items);
                new_row_list.Add(new_row);
            }

            int opend_cnt = 0;
            if (shop_type == ShopType.RareShop)
                opend_cnt = cur_goblin_shop.GetRareShop().opened_slot_index;
            else
                opend_cnt = cur_goblin_shop.GetNormalShop().opened_slot_index;


            UI_ItemSlot[] slot_list = new_item_list.ToArray();

            // Each slot is judged by its position. A position past the product count is empty, a
            // position at or past opened_slot_index is locked, and any other slot is sold out or
            // for sale. For example, with 7 products, 9 slots and 4 opened, slots 0 to 3 are
            // shown, 4 to 6 are locked and 7 to 8 are empty.
            for (int i = 0; i < slot_list.Length; ++i)
            {
                if (i >= shop_item_list.Length)
                {
                    slot_list[i].MakeEmpty();
                }
                else if (i >= opend_cnt)
                {
                	slot_list[i].MakeLock();
                    slot_list[i].lock_icon.gameObject.SetActive(true);
                    slot_list[i].col.enabled = true;
                    slot_list[i].sold_out.gameObject.SetActive(false);
                }
                else
                {
                    bool is_bought_Item = false;
                    // Bought state is looked up by 1-based slot number, so grid position i is
                    // checked as i + 1.
                    if (shop_type == ShopType.NormalShop)
                        is_bought_Item = cur_goblin_shop.GetNormalShop().IsBoughtItem((short)(i + 1));
                    else if (shop_type == ShopType.RareShop)
                        is_bought_Item = cur_goblin_shop.GetRareShop().IsBoughtItem((short)(i + 1));


                    if (is_bought_Item)
                    {
                        slot_list[i].MakeEmpty();
                        slot_list[i].sold_out.gameObject.SetActive(true);
                    }
                    else
                    {
                        shop_item_list[i].item.CheckGoblinShopOptionInfo(shop_item_list[i].group_id, shop_item_list[i].slot_index);
                        slot_list[i].Setup(shop_item_list[i].item);
                        slot_list[i].lock_icon.gameObject.SetActive(false);
                        slot_list[i].sold_out.gameObject.SetActive(false);
                        // GetDesc reads these two values to choose shop pricing.
                        slot_list[i].slot_params = new int[2] { shop_item_list[i].group_id, shop_item_list[i].slot_index };

                        // The class check comes before the level check, so an item the character
                        // cannot equip is marked Class even if its level would also fail.
                        if (true == cur_character.CanEquip(shop_item_list[i].item))
                        {
                            if (true == shop_item_list[i].item.CanEquip_ItemLevel(cur_character.Level))
                                slot_list[i].SetNotMyItem(false, 0);
                            else
                                slot_list[i].SetNotMyItem(true, UI_ItemSlot.NotMyItemDeactiveType.LvLimit);
                        }
                        else
                            slot_list[i].SetNotMyItem(true, UI_ItemSlot.NotMyItemDeactiveType.Class);
                    }
                }
            }

            items = new_row_list.ToArray();
            PostBuildItemList();

            popup_panel.ResetupFading();
        }

        /// <summary>
        /// The bottom-scroll flag applies to this one RearrangeNow pass only and is then cleared,
        /// while smooth_scroll stays set.
        /// </summary>
        public void SetForceScrollBottom()
        {
            force_scroll_to_bottom = true;
            smooth_scroll = true;

            RearrangeNow();

            force_scroll_to_bottom = false;
        }

        /// <summary>
        /// A click on a locked slot offers to open a slot instead of selecting it; any other click
        /// uses the base selection.
        /// </summary>
        public override void OnSlotSelChanged(UI_ItemSlot selected_slot)
        {
            if (true == selected_slot.IsLocked())
            {
                short prev_slot_idx = 0;
                bool is_break = false;

                // Counts slots row by row up to the clicked one, which gives its 1-based position.
                foreach (UI_ItemGrid_Row row in items)
                {
                    foreach (var slot in row.items)
                    {
                        ++prev_slot_idx;
                        if (slot == selected_slot)
                        {
                            is_break = true;
                            break;
                        }
                    }

                    if (true == is_break)
                        break;
                }

                short want_slot_idx = 0;

                if (shop_type == ShopType.RareShop)
                    want_slot_idx = GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter().GetGoblinShop().GetRareShop().opened_slot_index;
                else if (shop_type == ShopType.NormalShop)
                    want_slot_idx = GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter().GetGoblinShop().GetNormalShop().opened_slot_index;

                // Only the slot right after the opened ones can be bought. For example, with 4
                // opened, a click on slot 6 is refused because 5 < 6, while a click on slot 5
                // opens the slot purchase popup.
                ++want_slot_idx;

                if (want_slot_idx < prev_slot_idx)
                {
                    UI_Popup.Spawn_CommonConfirm(MultiLangTable.GetString("POPUP_GOBLIN_SHOP_MUST_PRE_OPEN_SLOT"));
                    return;
                }
                else
                {
                    UI_Popup_Buy.Spawn_GoblinShopOpenSlot((byte)shop_type, want_slot_idx);
                }
            }
            else
            {
                base.OnSlotSelChanged(selected_slot);
                return;
            }
        }
    }
}
