/*
 * Drives a shop popup on a horizontal scroll board. It first lists one slot per category found in
 * the ref_shop_info table, and once a category is picked it replaces them with one item slot per
 * matching record. Show fades the panel in, raises the input layer and hides the bottom HUD or
 * chat; Hide undoes these, and OnFadeEnd deactivates the object only after the fade-out has
 * finished. The table is loaded into ref_shop_info_table by whichever method needs it first.
 * Category and item slots are cloned from inactive template slots, and Update refreshes the gold
 * and cash counters whenever the user's revision changes.
 */
using TelteLor.UI;
using GarriNex.Field;
using GarriNex.SandBox;
using System;
using System.Collections.Generic;
using UnityEngine;
using TelteLor;


namespace GarriNex.MainUI
{
    /// <summary>
    /// Category slots reach this class through the static instance field for textures, effects and
    /// text keys, and call MakeSubShopData on it when selected.
    /// </summary>
    public class UI_CashShop : ScrollBoardControlH
    {
        public PopupPanel popup_panel;
        public ButtonControl btn_close;
        public ButtonControl btn_back;
        public Transform sc_base;
        public Transform root_effects;
        public Font nanum_font;
        public Font avengeance_font;
        public TextLabel txt_title;
        public TextLabel txt_title_desc;
        public UI_CashShopCategorySlot category_source;
        public UI_CashShopItemSlot item_source_item;
        public NumberTextLabel text_coin;
        public NumberTextLabel text_ruby;
        public Texture[] text_cash;
        /// <summary>
        /// Indexed directly by the category number in UI_CashShopCategorySlot.Setup when the
        /// goblin_shop patch is not applied, so it needs an entry for every category number the
        /// table holds.
        /// </summary>
        public Texture[] category_texture;
        /// <summary>
        /// One effect object per category index. A category slot moves its effect under its own
        /// icon, and ResetCategoryEffect moves every non-null entry back under root_effects.
        /// </summary>
        public GameObject[] category_effect;

        /// <summary>
        /// Read by OnFadeEnd: HIDE_GUARDIAN_SOUMMON makes the finished fade-out move to the
        /// guardian screen, and the value is reset to ETC after every fade-out.
        /// </summary>
        public enum Hide_Reason
        {
            HIDE_GUARDIAN_SOUMMON,
            ETC,
        }

        /// <summary>
        /// Fetched from the sandbox in Update or MakeSubShopData; stays null until the sandbox
        /// returns a user.
        /// </summary>
        private GameUser user = null;
        /// <summary>
        /// Cached ref_shop_info table, loaded on first use by any of the builder or lookup methods
        /// below.
        /// </summary>
        private RefShopInfo ref_shop_info_table = null;
        private UserStorage cur_storage = null;
        /// <summary>
        /// Last user revision written to the counters; Update sets it to -1 right after fetching
        /// the user so the first comparison always refreshes.
        /// </summary>
        private int revision_id = 0;
        public enum Category_Type
        {
            Event = 0,
            Ruby = 1,
            Gold = 2,
            Guardian = 3,
            ETC = 4,
            None = 5,
        }

        public enum Sub_Category_Type
        {
            DEFAULT = 0,
        }

        /// <summary>
        /// Localization keys indexed by category number, with an empty key at index 0;
        /// MakeSubShopData uses it for the sub-title and category slots use it for their name.
        /// </summary>
        public string[] category_text = { "", "SHOP_CATEGORY_NAME_RUBY", "SHOP_CATEGORY_NAME_COIN", "SHOP_CATEGORY_NAME_GUARDIAN", "SHOP_CATEGORY_NAME_ETC", "SHOP_CATEGORY_NAME_EVENT" };
        public string[] category_desc = { "", "SHOP_CATEGORY_DESC_RUBY", "SHOP_CATEGORY_DESC_COIN", "SHOP_CATEGORY_DESC_GUARDIAN", "SHOP_CATEGORY_DESC_ETC", "SHOP_CATEGORY_DESC_EVENT" };
        public Hide_Reason hide_reason = Hide_Reason.ETC;

        public static UI_CashShop instance = null;
        /// <summary>
        /// Slots added by AddCategory() and CheckEventCategory; MakeCategoryData builds its own
        /// local list and leaves this one alone.
        /// </summary>
        private List<UI_CashShopCategorySlot> category_list = new List<UI_CashShopCategorySlot>();

        /// <summary>
        /// Publishes this object as instance, wires the close and back buttons by method name, and
        /// hides both template slots so only their clones appear. The names are passed as strings,
        /// so renaming OnBtnClose or OnBtnBack breaks the wiring.
        /// </summary>
        private void InitSingleton()
        {
            instance = this;

            btn_close.SetCallback(gameObject, "OnBtnClose");
            btn_back.SetCallback(gameObject, "OnBtnBack");

            category_source.gameObject.SetActive(false);
            item_source_item.gameObject.SetActive(false);
        }

        /// <summary>
        /// The popup and the effect root start inactive; Show reactivates the popup later.
        /// </summary>
        public override void Start()
        {
            base.Start();

            gameObject.SetActive(false);
            root_effects.gameObject.SetActive(false);
        }

        /// <summary>
        /// Polls the user instead of subscribing. Example: revision 7 sets both labels and stores
        /// 7, later frames skip until the revision becomes 8.
        /// </summary>
        public override void Update()
        {
            base.Update();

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

        /// <summary>
        /// Only acts while the popup is visible. It rebuilds the category list, immediately
        /// replaces it with the items of type (the enum value is used as the table category
        /// number), then starts a smooth scroll to item_scroll_page[page], so page must be a valid
        /// index of that array.
        /// </summary>
        public void ShowCategoryItem(Category_Type type, int page = 0)
        {
            if (gameObject.activeSelf == true)
            {
                MakeCategoryData();

                MakeSubShopData((int)type);
                smooth_scroll_target = item_scroll_page[page];
                smooth_scroll = true;
            }
        }

        /// <summary>
        /// Scroll targets by page index, read by ShowCategoryItem.
        /// </summary>
        public float[] item_scroll_page;

        /// <summary>
        /// Ignored when already visible, so the input layer is raised once per opening.
        /// </summary>
        public void Show()
        {
            if (gameObject.activeSelf == true)                
                return;

            // sc_base is shown only while the friend-guardian selection or raid battle screen is
            // active.
            if (UI_Select_Friend_Guardian.instance.gameObject.activeSelf || UI_RaidBattle.instance.gameObject.activeSelf)
            {
                sc_base.gameObject.SetActive(true);
            }
            else
            {
                sc_base.gameObject.SetActive(false);
            }
        
            // An open inventory is closed before the shop appears.
            if (UI_Inventory.instance.gameObject.activeSelf)
                UI_Inventory.instance.OnBtnClose(null);

            MakeCategoryData();

            txt_title_desc.gameObject.SetActive(false);

            gameObject.SetActive (true);
            popup_panel.FadeIn ();

            // Hide calls LayerDown to undo this raise.
            InputModule.LayerUp();
            BaseControl.SetInputLayer(transform, InputModule.layer);

            // The bottom HUD is hidden only when the main screen exists; chat is hidden only in
            // the field.
            if (MainControl.instance != null)
            {
                BgManager.HideMainHud_Bottom();
            }

            if (FieldControl.instance != null && UI_Chat.instance != null)
            {
                UI_Chat.instance.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Returns early when already hidden or already fading out, so LayerDown and the HUD
        /// changes run once per close. The object stays active until OnFadeEnd sees the end of the
        /// fade-out.
        /// </summary>
        public void Hide()
        {
            if (gameObject.activeSelf == false || popup_panel.IsFadingOut ())
                return;

            popup_panel.FadeOut ();

            InputModule.LayerDown();

            if (MainControl.instance != null)
            {
                // The bottom HUD comes back only when none of these screens is visible; if
                // guardian mix is open, its material view is shown again as well.
                if (UI_Stage_Normal.IsVisible() == false &&
                        UI_GuardianBox.IsVisible() == false && UI_GuardianBoxV2.IsVisible() == false && UI_Inventory.IsVisible() == false && UI_PvP.IsVisible() == false &&
                        UI_GuardianMix.IsVisible() == false && UI_ForgeItemBox.IsVisible() == false)
                {
                        BgManager.ShowMainHud_Bottom ();
                }
                if (UI_GuardianMix.instance.gameObject.activeSelf)
                    UI_GuardianMix.instance.ShowGuardianMaterial(true);
            }

            if (FieldControl.instance != null && UI_Chat.instance != null)
            {
                UI_Chat.instance.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Fade-in ends are ignored. At the end of a fade-out with HIDE_GUARDIAN_SOUMMON set,
        /// back-button scene changes are locked and a delayed move to the guardian screen starts,
        /// before the reason is reset and the object deactivated.
        /// </summary>
        public void OnFadeEnd (bool is_fade_out)
        {
            if (is_fade_out)
            {
                if (hide_reason == Hide_Reason.HIDE_GUARDIAN_SOUMMON)
                {
                    AlphaFader.SceneChangeBackButtonLock = true;
                    BgManager.instance.MoveToGuardianDelay (-1L, 0);
                }

                hide_reason = Hide_Reason.ETC;
                gameObject.SetActive (false);
            }
        }

        void OnBtnClose (ButtonControl b)
        {
            Hide ();
        }

        /// <summary>
        /// Returns from an item list to the category list: rebuilds the categories, hides the back
        /// button, pops the back-button depth that MakeSubShopData pushed, and restores the plain
        /// shop title.
        /// </summary>
        void OnBtnBack (ButtonControl b)
        {
            RemoveAllItems ();
            MakeCategoryData ();

            btn_back.gameObject.SetActive (false);
            AlphaFader.PopLocalBackButtonDepth (btn_back);

			txt_title.SetText(MultiLangTable.GetString("SHOP_TITLE"));
            txt_title_desc.gameObject.SetActive(false);
        }

        /// <summary>
        /// Appends a clone of the category template without calling Setup, then rebuilds the board
        /// from all of category_list, replacing whatever items were set before.
        /// </summary>
        public void AddCategory()
        {
            GameObject obj = Instantiate(category_source.gameObject) as GameObject;
            obj.SetActive(true);

            UI_CashShopCategorySlot item = obj.GetComponent<UI_CashShopCategorySlot>();
            item.owner = this;
            item.transform.parent = scroll_root;

            category_list.Add(item);
            items = category_list.ToArray();

            PostBuildItemList();
        }

        /// <summary>
        /// Loads the shop table if needed, then adds one category slot without calling Setup, in
        /// the same way as AddCategory().
        /// </summary>
        public void CheckEventCategory()
        {
            if (ref_shop_info_table == null)
                ref_shop_info_table = RefData.GetInstance().GetRefTableData("ref_shop_info") as RefShopInfo;

            foreach (var data in ref_shop_info_table._table_data)
            {
                if (data.Value.category == 5)
                {
                }
            }

            GameObject obj = Instantiate(category_source.gameObject) as GameObject;
            obj.SetActive(true);

            UI_CashShopCategorySlot item = obj.GetComponent<UI_CashShopCategorySlot>();
            item.owner = this;
            item.transform.parent = scroll_root;

            category_list.Add(item);
            items = category_list.ToArray();

            PostBuildItemList();
        }

        /// <summary>
        /// Clones the template, sets it up for category and attaches it under scroll_root; the
        /// caller owns list_slot and assigns items itself.
        /// </summary>
        public void AddCategory(int category, List<UI_CashShopCategorySlot> list_slot)
        {
            GameObject obj = Instantiate(category_source.gameObject) as GameObject;
            obj.SetActive(true);

            UI_CashShopCategorySlot item = obj.GetComponent<UI_CashShopCategorySlot>();
            item.owner = this;
            item.transform.parent = scroll_root;
            item.Setup(category);

            TelteLor.Scene.ChildAttachData.AttachToParent(scroll_root, obj);
            list_slot.Add(item);
        }

        /// <summary>
        /// Ascending by category number; MakeCategoryData uses it.
        /// </summary>
        public class Sort_By_Category : System.Collections.Generic.IComparer<RefShopInfo.RefShopInfo_Record>
        {
            public int Compare(RefShopInfo.RefShopInfo_Record a, RefShopInfo.RefShopInfo_Record b)
            {
                if (a.category < b.category)
                    return -1;
                else if (a.category > b.category)
                    return 1;
                else
                    return 0;
            }
        }

        /// <summary>
        /// Ascending by display_order; used for the normal item list.
        /// </summary>
        public class Sort_By_Display : System.Collections.Generic.IComparer<RefShopInfo.RefShopInfo_Record>
        {
            public int Compare(RefShopInfo.RefShopInfo_Record a, RefShopInfo.RefShopInfo_Record b)
            {
                if (a.display_order < b.display_order)
                    return -1;
                else if (a.display_order > b.display_order)
                    return 1;
                else
                    return 0;
            }
        }

        /// <summary>
        /// Ascending by group_id, then by display_order within a group; used for the ReviewUser
        /// item list. Example: (group 2, order 1) sorts after (group 1, order 9).
        /// </summary>
        public class Sort_By_Group : System.Collections.Generic.IComparer<RefShopInfo.RefShopInfo_Record>
        {
            public int Compare(RefShopInfo.RefShopInfo_Record a, RefShopInfo.RefShopInfo_Record b)
            {
                if (a.group_id < b.group_id)
                    return -1;
                else if (a.group_id > b.group_id)
                    return 1;

                if (a.display_order < b.display_order)
                    return -1;
                else if (a.display_order > b.display_order)
                    return 1;
                else
                    return 0;
            }
        }


        /// <summary>
        /// Clears the board and builds one category slot per distinct category number in the table,
        /// skipping category 5. Only the first record seen for each category is kept, and after
        /// sorting only its category field is used. Example: records with categories 2, 1, 2, 5, 3
        /// give slots for 1, 2 and 3.
        /// </summary>
        public void MakeCategoryData ()
		{
			txt_title.SetText(MultiLangTable.GetString("SHOP_TITLE"));

			RemoveAllItems();

            List<UI_CashShopCategorySlot> list_slot = new List<UI_CashShopCategorySlot>();
            List<int> category_list = new List<int>();
            List<RefShopInfo.RefShopInfo_Record> list_data = new List<RefShopInfo.RefShopInfo_Record>();

            if (ref_shop_info_table == null)
                ref_shop_info_table = RefData.GetInstance().GetRefTableData("ref_shop_info") as RefShopInfo;

            foreach (var data in ref_shop_info_table._table_data)
            {
                if (data.Value.category == 5)
                {
                    continue;
                }
                else
                {
                    // This category_list is a local int list that hides the field of the same
                    // name.
                    if (category_list.Contains(data.Value.category) == false)
                    {
                        category_list.Add(data.Value.category);
                        list_data.Add(data.Value);
                    }
                }
            }

            list_data.Sort(new Sort_By_Category());

            foreach (var data in list_data)
            {
                AddCategory(data.category, list_slot);
            }

            items = list_slot.ToArray();

			PostBuildItemList ();
		}

        /// <summary>
        /// Replaces the board contents with one item slot per table record in category_index.
        /// Records with product_type 10 are grouped offers and are filtered by group; every other
        /// product type is shown only when its group_id is 1.
        /// </summary>
        public void MakeSubShopData(int category_index)
        {
            ResetCategoryEffect();
            RemoveAllItems();

            List<RefShopInfo.RefShopInfo_Record> list_data = new List<RefShopInfo.RefShopInfo_Record>();
            if (ref_shop_info_table == null)
                ref_shop_info_table = RefData.GetInstance().GetRefTableData("ref_shop_info") as RefShopInfo;

            //2017.05.30. apple심사 대응 리뷰 유저와 일반유저 판단해서
            if (GarriNexSandBox.instance.GetGameUserInfo().ReviewUser == true)
            {
                //리뷰 유저일경우 목테스트 이벤트가 진행 되고 있어도 Default 상품만 보이게.
                foreach (var data in ref_shop_info_table._table_data)
                {
                    // Here product_type 10 records of the category are kept whatever their group,
                    // and other types only from group 1.
                    if (data.Value.product_type == 10)
                    {
                        if (data.Value.category == category_index)
                        {
                            list_data.Add(data.Value);
                        }
                    }
                    else if (data.Value.group_id == 1)
                    {
                        if (data.Value.category == category_index)
                        {
                            list_data.Add(data.Value);
                        }
                    }
                }

                list_data.Sort(new Sort_By_Group());
            }
            else
            {
                // Loaded here as well, because this can run before Update has fetched the user.
                if (user == null)
                    user = GarriNexSandBox.instance.GetGameUserInfo();

                // Event ids are sorted ascending. The first one whose start_time, parsed with
                // DateTime.Parse, is not later than UtcNow supplies open_group_id; with no started
                // event it stays 1. Example: for events [12, 30], where 12 starts tomorrow and 30
                // started yesterday, 30's shop_group_id is used.
                List<int> current_event_list = user.GetUserEventShop().GetCurrentEventList();
                current_event_list.Sort();

                int open_group_id = 1;
                if (current_event_list.Count > 0)
                {

                    foreach (var data in current_event_list)
                    {
                        var event_ref_data = RefEventShop.GetInstance().GetRefData(data);
                        DateTime start_time = DateTime.Parse(event_ref_data.start_time);
                        if (start_time > DateTime.UtcNow)
                            continue;
                        open_group_id = RefEventShop.GetInstance().GetRefData(data).shop_group_id;
                        break;
                    }
                }
                // The plain sub-title is used unless an event group is open and the Ruby category
                // is shown. In that case the title and description come from
                // current_event_list[0], the lowest event id.
                if (open_group_id == 1 || category_index != (int)Category_Type.Ruby)
                {
                    txt_title.SetText(MultiLangTable.GetString("SHOP_SUB_TITLE", MultiLangTable.GetString(category_text[category_index])));
                    txt_title_desc.gameObject.SetActive(false);
                }
                else
                {
                    txt_title.SetText(RefGameText.GetName(current_event_list[0]));
                    txt_title_desc.gameObject.SetActive(true);

                    var e_data = RefEventShop.GetInstance().GetRefData(current_event_list[0]);
                    if (e_data != null)
                    {
                        // An available_count of 0 shows the unlimited-purchase text; any other
                        // count is formatted into the description.
                        if (e_data.available_count == 0)
                        {
                            txt_title_desc.SetTextBlocks(TextLabel.MakeTextBlocks(MultiLangTable.GetString("SHOP_EVENT_UNLIMIT_COUNT_TO_BUY_DESC")));
                        }
                        else
                        {
                            txt_title_desc.SetTextBlocks(TextLabel.MakeTextBlocks(MultiLangTable.GetString("SHOP_EVENT_AVAILABLE_COUNT_TO_BUY_DESC",
                                            e_data.available_count)));
                        }
                    }
                    else
                    {
                        // Without event shop data, the event's game-text description is shown.
                        txt_title_desc.SetTextBlocks(TextLabel.MakeTextBlocks(RefGameText.GetDesc(current_event_list[0])));
                    }
                    txt_title_desc.MakeLetters();
                }



                // product_type 10 records are kept only for the open group; with no event open
                // that is group 1, the same rule as other types.
                foreach (var data in ref_shop_info_table._table_data)
                {
                    if (data.Value.product_type == 10)
                    {
                        if (data.Value.group_id == open_group_id) 
                        {
                            if (data.Value.category == category_index)
                            {
                                list_data.Add(data.Value);
                            }
                        }
                    }
                    else if (data.Value.group_id == 1)
                    {
                        if (data.Value.category == category_index)
                        {
                            list_data.Add(data.Value);
                        }
                    }
                }

                list_data.Sort(new Sort_By_Display());
            }

            // Each record gets a clone of the item template, set up from that record and attached
            // under scroll_root.
            List<UI_CashShopItemSlot> list_slot = new List<UI_CashShopItemSlot>();

            foreach (var data in list_data)
            {
                GameObject obj = null;
                obj = Instantiate(item_source_item.gameObject) as GameObject;
                obj.SetActive(true);
                UI_CashShopItemSlot item = obj.GetComponent<UI_CashShopItemSlot>();
                item.owner = this;

                item.transform.parent = scroll_root;

                item.Setup(data);

                TelteLor.Scene.ChildAttachData.AttachToParent(scroll_root, obj);
                list_slot.Add(item);
            }

            items = list_slot.ToArray();

            scroll_to_end = false;
            PostBuildItemList ();

            // The back button depth is pushed for every item list, and the close button's too
            // while the panel is still fading in; OnBtnBack pops only the back button's.
            btn_back.gameObject.SetActive (true);
            if (popup_panel.IsFadingIn ())
                AlphaFader.PushLocalBackButtonDepth (btn_close);

	        AlphaFader.PushLocalBackButtonDepth (btn_back);

        }

        /// <summary>
        /// Linear scan for the first record whose product_ref_id matches. Returns its cost_cash, or
        /// 0 when nothing matches, so an unknown id and a zero price look alike.
        /// </summary>
        public int GetCashItemPrice(int product_id)
        {
            if (ref_shop_info_table == null)
                ref_shop_info_table = RefData.GetInstance().GetRefTableData("ref_shop_info") as RefShopInfo;

            foreach (var data in ref_shop_info_table._table_data)
            {
                if (data.Value.product_ref_id == product_id)
                    return data.Value.cost_cash;
            }
            return 0;
        }

        /// <summary>
        /// Same scan as GetCashItemPrice, returning the record's count or 0 when nothing matches.
        /// </summary>
        public int GetCashItemCount(int product_id)
        {
            if (ref_shop_info_table == null)
                ref_shop_info_table = RefData.GetInstance().GetRefTableData("ref_shop_info") as RefShopInfo;

            foreach (var data in ref_shop_info_table._table_data)
            {
                if (data.Value.product_ref_id == product_id)
                    return data.Value.count;
            }

            return 0;
        }

        /// <summary>
        /// Product_type 20 puts the count, formatted with the current culture's grouping (for
        /// example 10,000), into the SHOP_BUY_GOLD text. Type 30 uses the game-text name of the
        /// product id, and other types parse item_ref_id as one GameItem. Returns the literal
        /// string "null" when no record matches.
        /// </summary>
        public string GetCashItemName(int product_id)
        {
            if (ref_shop_info_table == null)
                ref_shop_info_table = RefData.GetInstance().GetRefTableData("ref_shop_info") as RefShopInfo;

            foreach (var data in ref_shop_info_table._table_data)
            {
                if (data.Value.product_ref_id == product_id)
                {
                    if (data.Value.product_type == 20)
                    {
                        return string.Format(MultiLangTable.GetString("SHOP_BUY_GOLD"), data.Value.count.ToString("N0"));
                    }
                    else if (data.Value.product_type == 30)
                    {
                        return RefGameText.GetName(data.Value.product_ref_id);
                    }

                    GameItem item = new GameItem();
                    item.Parse(data.Value.item_ref_id, 1);

                    // Energy potion names are format strings filled with the item's property
                    // value; revive potion names get an "s" in English when the record count is
                    // above 1.
                    if (item.IsEnergyPotion())
                        return string.Format(item.GetName(), item.GetPropertyValue());
                    else if(item.IsRevivePotion())
                    {
                        if (MultiLangTable.GetCurLanguage() == MultiLangType.ENGLISH && data.Value.count > 1)
                        {
                            return item.GetName() + "s";
                        }
                        else
                        {
                            return item.GetName();
                        }
                    }
                    else
                        return item.GetName();
                }
            }

            return "null";
        }

        /// <summary>
        /// Runs the base handler, then clears selected_item so the board keeps no selection.
        /// </summary>
        protected override void OnSelChanged(ScrollBoardItemH new_item)
        {
            base.OnSelChanged (new_item);
            selected_item = null;
        }

        /// <summary>
        /// Moves every category effect back under root_effects, which Start deactivated, so the
        /// parked effects are inactive in the hierarchy.
        /// </summary>
        public void ResetCategoryEffect()
        {
            foreach (var data in category_effect)
            {
                if(data != null)
                    data.transform.parent = root_effects.transform;
            }
        }
    }
}
