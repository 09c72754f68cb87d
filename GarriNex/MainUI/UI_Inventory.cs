/*
 * Drives the town inventory window, which has three tabs: an item grid, a guardian board and a
 * skill board. Show opens the panel and selects tab 0. Check_n_Refresh compares the inventory
 * revision and size against cached values, and rebuilds the grid through RefreshInventory only
 * when they differ. Description buttons run the coroutine OnBtnDescOperation, which sends server
 * requests and keeps the input layer raised while it waits. Actions that lead to another town
 * section store the item uid in a field, close the window, and run the section move in OnFadeEnd
 * once the fade-out has finished.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using TelteLor;
using TelteLor.UI;
using TelteLor.Scene;
using TelteLor.MiniJSON;
using Effect = GarriNex.Effect;
using GarriNex.Field;
using GarriNex.SandBox;
using Popup = GarriNex.Popup;

namespace GarriNex.MainUI
{
	/// <summary>
	/// A single-instance window built on the shared item grid. It overrides GetDesc,
	/// Check_n_Refresh, OnClickAddSlot and OnBtnDescOperation, and fills the inherited items array
	/// with row objects.
	/// </summary>
	public class UI_Inventory : UI_ItemGrid
    {
        public enum PresentType
        {
            Skill = 0,
            Stage = 1,
            MainUI = 2,
            BattlePrompt = 3,
        }

        public PopupPanel popup_panel;
        public ButtonControl btn_close;
        public Transform root_tab;

        /// <summary>
        /// Description panels for each item kind. GetDesc returns one of them per item, and
        /// RefreshInventory hides all of them before it rebuilds the rows.
        /// </summary>
        public UI_ItemGrid_Desc_Chest desc_chest;
        public UI_Inventory_Desc_Equip desc_equip;
		public UI_Inventory_Desc_Equip desc_equip_new;
		public UI_ItemGrid_Desc_Potion desc_potion;
        public UI_ItemGrid_Desc_Etc desc_etc;
        public UI_ItemGrid_Desc_Summon_Stone desc_summon_stone;
        public UI_ItemGrid_Desc_Rune desc_rune;
        public UI_ItemGrid_Desc_Socket desc_socket;
		public UI_ItemGrid_Desc_Guardian_Piece desc_guardian_piece;

		/// <summary>
		/// Each tab reports back through OnTab, and its position in this array is the index SetTab
		/// uses.
		/// </summary>
		public UI_Stage_Tab[] tabs;
        public Transform item_board;
        public UI_Guardian_Board guardian_board;
        public UI_Skill_Board skill_board;

        /// <summary>
        /// Indexed by tab index in SetTab, so it needs at least as many entries as there are tabs
        /// while the renewal_guardian_ui patch is off.
        /// </summary>
        public MeshSprite[] title_icon;
        public MultiLangTextLabel title_mtext;
        /// <summary>
        /// Shows "used/capacity" for the active tab. RefreshSlotCount and RefreshInventory both
        /// write to it.
        /// </summary>
        public TextLabel slot_count;

        /// <summary>
        /// Socket stone buttons shown outside the description. GetDesc greys out and disables
        /// btn_stone_change_op for some enchant stones.
        /// </summary>
        public ButtonControl btn_stone_change_op;
        public ButtonControl btn_stone_enchant;
        public ButtonControl btn_stone_sell;

        public ButtonControl btn_in_desc_change_op;
        public ButtonControl btn_in_desc_enchant;
        public FrameBoard frame_in_desc_enchant;

        public ThreeDivFrame frame_op_change;

        public FrameBoard frame_btn_in_change;

        int prev_layer;

        /// <summary>
        /// The character whose inventory is displayed. Check_n_Refresh replaces it, and resets the
        /// cached revision, whenever GetPCData returns a different object.
        /// </summary>
        PlayerCharacter cur_character;
        PcInventory cur_inventory;
        /// <summary>
        /// The last inventory revision the grid was built from. A value of -1 forces the next
        /// Check_n_Refresh to rebuild.
        /// </summary>
        int revision_id;
        /// <summary>
        /// Cached InventorySize. A change in capacity triggers a rebuild even when the revision is
        /// unchanged.
        /// </summary>
        int inventory_size;
        /// <summary>
        /// The guardian slot count last shown. When it differs from the user info, the guardian
        /// board revision is reset.
        /// </summary>
        int guardian_slot_size;
        /// <summary>
        /// While true, Check_n_Refresh still tracks a change of character but does not rebuild the
        /// grid. This keeps slot effects from being wiped in the middle of an animation.
        /// </summary>
        bool update_lock;
        /// <summary>
        /// A value of 0 means nothing is pending. A nonzero uid makes OnFadeEnd call
        /// MoveToGuardianDelay after the window fades out. The type is stored alongside it.
        /// </summary>
        long selected_guardian_stone_uid;
        int selected_guardian_stone_type;
        /// <summary>
        /// A value of 0 means nothing is pending. A nonzero uid makes OnFadeEnd call
        /// MoveToEnchantDelay after the fade-out.
        /// </summary>
        long selected_socket_stone_uid;

        /// <summary>
        /// Starts at -1 so that the first SetTab(0) is not skipped by SetTab's same-index early
        /// return.
        /// </summary>
        int selected_tab_index = -1;

        /// <summary>
        /// Uids gathered by AddConfirmItem. Confirm_In_List consumes them and then clears the list.
        /// </summary>
        public List<long> confirm_item_list = new List<long>();

        PresentType present_type;

        static UI_Inventory _instance;

        /// <summary>
        /// Creates the window lazily on first access. It loads the prefab from Resources, attaches
        /// it to the camera, activates it and sends InitSingleton, and InitSingleton deactivates it
        /// again. Later accesses return the cached component.
        /// </summary>
        public static UI_Inventory instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = (GameObject)UI_Inventory.Instantiate(Resources.Load("ui/UI_Inventory", typeof(GameObject)));
                    go.name = "UI_Inventory";
                    _instance = go.GetComponent<UI_Inventory>();

                    if (_instance != null)
                    {
                        MainUI_AttachData.AttachToCamera(_instance);
                        go.SetActive(true);
                        // InitSingleton wires the callbacks, so the buttons respond only after
                        // this message has run.
                        _instance.SendMessage("InitSingleton");
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Returns false when the window has never been created, so calling this does not
        /// instantiate the prefab.
        /// </summary>
        public static bool IsVisible()
        {
            if (_instance == null)
                return false;
            return _instance.gameObject.activeSelf;
        }

        /// <summary>
        /// The change-option and enchant buttons, both outside and inside the description, all
        /// share OnBtnSocketStone, so they take the same path to the blacksmith.
        /// </summary>
        void InitSingleton()
        {
            gameObject.SetActive(false);
            btn_close.SetCallback(gameObject, "OnBtnClose");
            btn_stone_change_op.SetCallback(gameObject, "OnBtnSocketStone");
            btn_stone_enchant.SetCallback(gameObject, "OnBtnSocketStone");
            btn_stone_sell.SetCallback(gameObject, "OnBtnSellSocketStone");

            btn_in_desc_change_op.SetCallback(gameObject, "OnBtnSocketStone");
            btn_in_desc_enchant.SetCallback(gameObject, "OnBtnSocketStone");

            // Every tab calls OnTab with itself, and OnTab maps it to SetTab by tab_index.
            foreach (var tab in tabs)
                tab.SetCallback(gameObject, "OnTab");
        }

        /// <summary>
        /// Hides the base Show. Calling it again while the window is already active does nothing,
        /// so the input layer is raised only once per open.
        /// </summary>
        public new void Show()
        {
            if (gameObject.activeSelf == true)
            {
                return;
            }

            // With the renewal_guardian_ui patch applied, the tab strip is hidden and only the tab
            // chosen by SetTab is reachable.
            if (GarriNex.SandBox.VersionConfig.IsPatchApplied("renewal_guardian_ui"))
            {
                root_tab.gameObject.SetActive(false);
            }

            gameObject.SetActive(true);

            popup_panel.FadeIn();

            // Raises the input layer and assigns this window's controls to the new layer. Hide
            // lowers it again.
            InputModule.LayerUp();

            BaseControl.SetInputLayer(transform, InputModule.layer);

            // Has no effect when tab 0 is already selected from a previous open, because SetTab
            // returns early on the same index. The Check_n_Refresh below still refreshes the grid.
            SetTab(0, true);

            guardian_board.desc.SetDescType(UI_Guardian_Desc.GuardianDescType.Inventory);
            skill_board.desc.SetDescType(UI_Training_Skill_Desc.SkillDescType.Inventory);

            OnShow();
            Check_n_Refresh();

            // Scrolls smoothly back to the first row on each open. It reads items[0], so the grid
            // must already have been built by the refresh above.
            if (items[0] != null)
            {
                force_scroll_to_item = items[0];
                force_scroll_to_top = true;
                smooth_scroll = true;
                RearrangeNow();
            }

            BgManager.HideMainHud_Bottom();

            UserDataAnalyzer.GetInstance().LogEvent(GarriNexSandBox.instance.GetGameUserInfo(), EventDescBuilder_Common.TownInventory());
        }

        /// <summary>
        /// Lowers the input layer and then clears the selection on all three boards, so no
        /// description stays open. The window is deactivated later, in OnFadeEnd.
        /// </summary>
        public void Hide()
        {
			InputModule.LayerDown();

            if ( selected_item_slot != null )
                OnSameSlotSelClicked();
            if (guardian_board.GetSelectedItem() != null)
                guardian_board.OnSameSlotSelClicked();
            if (skill_board.GetSelectedItem() != null)
                skill_board.OnSameSlotSelClicked();

            popup_panel.FadeOut();
        }

        /// <summary>
        /// Runs the section move only after a fade-out and then clears the pending uid, so a
        /// pending action runs once. Fade-ins are ignored.
        /// </summary>
        public void OnFadeEnd(bool is_fade_out)
        {
            if ( is_fade_out == true )
            {
                // Set by the Summon or Enchant description buttons, together with the Dock swipe
                // they perform.
                if (selected_guardian_stone_uid != 0)
                {
                    BgManager.instance.MoveToGuardianDelay(selected_guardian_stone_uid, selected_guardian_stone_type);
                    selected_guardian_stone_uid = 0;
                    selected_guardian_stone_type = 0;
                }
                // Set by the socket stone buttons, together with the Blacksmith swipe.
                if (selected_socket_stone_uid != 0)
                {
                    BgManager.instance.MoveToEnchantDelay();
                    selected_socket_stone_uid = 0;
                    selected_guardian_stone_type = 0;
                }

                gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Takes a null argument when called from code. Besides hiding, it closes the equip window
        /// if it is open, restores the bottom HUD and ends an active enchant step.
        /// </summary>
        public void OnBtnClose(ButtonControl b)
        {
            Hide();

            if (UI_Equip.instance != null && UI_Equip.instance.gameObject.activeSelf == true)
            {
                UI_Equip.instance.Hide();
                MainControl.instance.PrepareLeaderGuardianModel();
            }

            BgManager.ShowMainHud_Bottom();

            if (BgManager.instance != null && BgManager.instance.GetStep() == BgManager.Step.Enchant)
                BgManager.instance.EndEnchant();
        }

        /// <summary>
        /// Requires a selected slot. It stores the stone's uid and type, swipes to the blacksmith,
        /// and closes; OnFadeEnd then starts the enchant move.
        /// </summary>
        public void OnBtnSocketStone(ButtonControl b)
        {
            AlphaFader.SceneChangeBackButtonLock = true;

            BgManager.instance.ForceSwipe(SectionPos.Blacksmith);

            selected_socket_stone_uid = selected_item_slot.game_item.ItemUid;
            selected_guardian_stone_type = selected_item_slot.game_item.GetItemType();

            OnBtnClose(null);
        }

        /// <summary>
        /// Items that cannot stack get the single-item sell popup, and stackable items get the
        /// count picker.
        /// </summary>
        public void OnBtnSellSocketStone(ButtonControl b)
        {
            if (!selected_item_slot.game_item.IsStackable())
            {
                Popup.UI_Popup_Buy.Spawn_SellEquipItem(selected_item_slot.game_item);
            }
            else
            {
                Popup.UI_Popup_StackCount.instance.Show(selected_item_slot.game_item);
            }
        }

        /// <summary>
        /// Updates the title and the counter for the active tab. The counter turns red when usage
        /// is above capacity; for example, 33 items against a capacity of 30 shows "33/30" in red.
        /// </summary>
        public void RefreshSlotCount()
        {
            if ( selected_tab_index == 0 )
            {
                title_mtext.text_id = "INVENTORY_TAB_INVENTORY";
                Check_n_Refresh();

                slot_count.gameObject.SetActive(true);
                // Tab 0 goes through Check_n_Refresh first, so the count reflects a grid that has
                // just been rebuilt.
                if (cur_inventory.GetDisplayList().Length > inventory_size)
                    slot_count.SetColor(Color.red);
                else
                    slot_count.SetColor(new Color(0.83f, 0.78f, 0.78f));

                slot_count.SetText(string.Format("{0}/{1}", cur_inventory.GetDisplayList().Length, inventory_size));
            }
            else if (selected_tab_index == 1)
            {
                title_mtext.text_id = "INVENTORY_TAB_GUARDIAN";

				// When the slot count has grown or shrunk, the guardian board revision is reset so
				// that its OnShow rebuilds it with the new size.
				if( guardian_slot_size != GarriNexSandBox.instance.GetGameUserInfo().GuardianSlotCount )
				{
					guardian_slot_size = GarriNexSandBox.instance.GetGameUserInfo().GuardianSlotCount;
					guardian_board.ResetRevision();
				}

                guardian_board.OnShow();

                slot_count.gameObject.SetActive(true);
                int cur_guardian_size = GarriNexSandBox.instance.GetGameUserInfo().GetUserGuardianSlot().GetGuardianCount();
                if (cur_guardian_size > guardian_slot_size)
                    slot_count.SetColor(Color.red);
                else
                    slot_count.SetColor(new Color(0.83f, 0.78f, 0.78f));
                slot_count.SetText(string.Format("{0}/{1}", cur_guardian_size, guardian_slot_size));
            }
            else if (selected_tab_index == 2)
            {
                title_mtext.text_id = "INVENTORY_TAB_SKILL";

                skill_board.OnShow();

                slot_count.gameObject.SetActive(true);

                // The skill counter shows available skills against all skills and is never
                // colored.
                slot_count.SetText(string.Format("{0}/{1}", cur_character.GetSkillActive().GetAvailableSkills(false).Length,
                    cur_character.GetSkillActive().GetSkills().Length));
            }
        }

        void OnTab(UI_Stage_Tab t)
        {
            SetTab(t.tab_index, true);
        }

        public int GetSelectedTabIndex()
        {
            return selected_tab_index;
        }

        /// <summary>
        /// Does nothing for the tab that is already selected. Otherwise it closes the equip
        /// descriptions, highlights the chosen tab, shows one board and refreshes its counter.
        /// is_inven_tab controls whether the equip window marks its guardian or skill slots as
        /// empty.
        /// </summary>
        public void SetTab(int index, bool is_inven_tab = true)
        {
            if (selected_tab_index == index)
                return;

            selected_tab_index = index;

			// Closes open descriptions on the equip window on every real tab change.
			UI_Equip.instance.CloseAllDesc();

            for (int i = 0; i < tabs.Length; i++)
            {
                if (i == index)
                {
                    tabs[i].SetSelect(true);
                    // The selected tab gets render_queue_offset 1 and the others get 0, so it
                    // draws above its neighbours.
                    tabs[i].frame_board.render_queue_offset = 1;
                }
                else
                {
                    tabs[i].SetSelect(false);
                    tabs[i].frame_board.render_queue_offset = 0;
                }
            }

            foreach (var icon in title_icon)
                icon.gameObject.SetActive(false);

            // Every title icon is hidden first, and only without the renewal_guardian_ui patch is
            // the icon for the chosen index turned back on.
            if (!GarriNex.SandBox.VersionConfig.IsPatchApplied("renewal_guardian_ui"))
            {
                title_icon[index].gameObject.SetActive(true);
            }

            switch (index)
            {
                case 0:
                    guardian_board.gameObject.SetActive(false);
                    skill_board.gameObject.SetActive(false);
                    item_board.gameObject.SetActive(true);
                    RefreshSlotCount();
                    break;
                case 1:
                    item_board.gameObject.SetActive(false);
                    skill_board.gameObject.SetActive(false);
                    guardian_board.desc.SetDescType(UI_Guardian_Desc.GuardianDescType.Inventory);
                    guardian_board.gameObject.SetActive(true);
                    RefreshSlotCount();

                    // Skipped when is_inven_tab is false, so a caller can switch tabs without
                    // changing the equip window's slot display.
                    if (is_inven_tab == true)
                        UI_Equip.instance.SetGuardianEmptySlot(true);

                    guardian_board.RefreshLocalRegisteredState();

                    break;
                case 2:
                    item_board.gameObject.SetActive(false);
                    guardian_board.gameObject.SetActive(false);
                    skill_board.desc.SetDescType(UI_Training_Skill_Desc.SkillDescType.Inventory);
                    skill_board.gameObject.SetActive(true);
                    RefreshSlotCount();

                    if (is_inven_tab == true)
                        UI_Equip.instance.SetSkillEmptySlot(true);

                    skill_board.RefreshLocalRegisteredState();

                    break;
            }
        }

        /// <summary>
        /// Picks the description panel by the item's desc type and sets its buttons. An unknown
        /// desc type returns null.
        /// </summary>
        public override UI_ItemGrid_Desc_Base GetDesc(UI_ItemSlot item)
        {
            int desc_type = item.game_item.GetDescType();

            UI_ItemGrid_Desc_Base desc = null;
            bool is_chest_inventory_mode = false;

            // is_chest_inventory_mode is a local that is always false, so the "Open" and "Sell"
            // button sets are the ones used.
            switch (desc_type)
            { 
                case E_INVEN_ITEMDESC.I_CHEST_TYPE:
                    desc = desc_chest;
                    if (is_chest_inventory_mode == true)
                        desc.SetButtons(new string[] { "Storage", "Sell" });
                    else
                        desc.SetButtons(new string[] { "Open", "Sell" });
                    break;
				case E_INVEN_ITEMDESC.I_EQUIPMENT_TYPE:
					desc = desc_equip_new;
					desc.SetButtons(new string[] { "Equip", "Sell" });
					break;
                case E_INVEN_ITEMDESC.I_CONSUM_TYPE:
                    desc = desc_potion;
                    if (is_chest_inventory_mode == true)
                    {
                        desc.SetButtons(new string[] { "Storage", "Sell" });
                    }
                    else 
                    {
                        // Consumables sold in the shop: revive and HP potions get no buttons, and
                        // any other consumable gets "Use". For non-shop consumables, revive and HP
                        // potions get "Sell" instead.
                        if (RefShopInfo.GetInstance().IsShopItem(item.game_item.RefId) == true)
                        {
                            if ( item.game_item.IsRevivePotion() || item.game_item.IsHPPotion() )
                                desc.SetButtons(null);
                            else
                                desc.SetButtons(new string[] { "Use" });
                        }
                        else
                        {
                            if ( item.game_item.IsRevivePotion() || item.game_item.IsHPPotion() )
                                desc.SetButtons(new string[] { "Sell" });
                            else
                                desc.SetButtons(new string[] { "Use" });
                        }
                    }
                    break;
                case E_INVEN_ITEMDESC.I_ITEM_TYPE:
                    desc = desc_etc;
                    if (item.game_item.GetRefItem().type == (short)ItemType.CHEST)
                    {
                        desc.SetButtons(new string[] { "Open", "Sell" });
                    }
                    else
                    {
                        // A shop item other than a mission ticket gets no buttons. A mission
                        // ticket, or an item that is not in the shop, gets "Sell".
                        if (RefShopInfo.GetInstance().IsShopItem(item.game_item.RefId) == true && item.game_item.GetItemType() != (short)ItemType.MISSION_TICKET)
                            desc.SetButtons(null);
                        else
                        {
                            if (is_chest_inventory_mode == true)
                                desc.SetButtons(new string[] { "Storage", "Sell" });
                            else
                                desc.SetButtons(new string[] { "Sell" });
                        }
                    }
                    break;
                case E_INVEN_ITEMDESC.I_GUARDIAN_SUMMON_STONE:
                    desc = desc_summon_stone;
                    desc.SetButtons(new string[] { "Summon" });
                    break;
                case E_INVEN_ITEMDESC.I_RUNE:
                    desc = desc_rune;
                    desc.SetButtons(new string[] { "Enchant", "Sell" });
                    break;
                case E_INVEN_ITEMDESC.I_EVOLUTION_INGREDIENT:
                    desc = desc_socket;
                    desc.SetButtons(new string[] { "SocketStone", "Sell" });

                    // Only enchant stones have the external change-option button toggled. A stone
                    // with season id 100100 has it disabled and drawn with the grayscale shader,
                    // and any other enchant stone has it enabled and drawn with the basic shader.
                    if ( item.game_item.GetItemType() == (int)GAME_DEFINE.ITEM_TYPE.ENCHANT_STONE )
                    {
                        if ( item.game_item.GetSeasonId() == 100100 )
                        {
                            btn_stone_change_op.btn_enable = false;
                            frame_op_change.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
                        }
                        else
                        {
                            btn_stone_change_op.btn_enable = true;
                            frame_op_change.SetShader(Shader.Find("DSCommon/UI/Basic"));
                        }
                    }
                    break;
				case E_INVEN_ITEMDESC.I_GUARDIAN_EVOLVE:
					desc = desc_guardian_piece;
					desc.SetButtons(new string[] { "CombinePiece", "Sell" });
					break;
            }

            return desc;
        }

        /// <summary>
        /// Prefers the town model from MainControl, falls back to the field's main PC, and returns
        /// null when neither exists.
        /// </summary>
        PCModel GetPCModel()
        {
            if (MainControl.instance != null)
                return MainControl.instance.GetCharModel();
            if (FieldControl.instance != null)
                return FieldControl.instance.GetMainPC();
            return null;
        }

        /// <summary>
        /// Follows the same lookup order as GetPCModel, but returns the character data behind the
        /// model.
        /// </summary>
        PlayerCharacter GetPCData()
        {
            if (MainControl.instance != null)
                return MainControl.instance.GetCharModel().char_data;
            if (FieldControl.instance != null)
                return FieldControl.instance.GetMainPC().char_data;
            return null;
        }

        /// <summary>
        /// Returns quietly when no character is available. A change of character always refreshes
        /// the cached references, even while update_lock is set.
        /// </summary>
        public override void Check_n_Refresh()
        {
            PlayerCharacter pc_data = GetPCData();

            if (pc_data == null)
                return;

            // Setting revision_id to -1 guarantees that the next revision comparison sees a
            // difference, so the new character's inventory is rebuilt.
            if (cur_character != pc_data)
            {
                revision_id = -1;
                cur_character = pc_data;
                cur_inventory = cur_character.GetInventory();
            }

            if (update_lock == true)
                return;

            // Rebuilds only when the inventory revision or the capacity has moved since the last
            // build. Repeated calls with no change cost nothing.
            if (cur_inventory.revision != revision_id || inventory_size != cur_character.InventorySize)
            {
                revision_id = cur_inventory.revision;
                inventory_size = cur_character.InventorySize;
                RefreshInventory();
            }
        }

        /// <summary>
        /// Sets the flag only for this one RearrangeNow, then clears it so later rearrangements do
        /// not jump to the bottom again.
        /// </summary>
        public void SetForceScrollBottom()
        {
            force_scroll_to_bottom = true;
            smooth_scroll = true;
            RearrangeNow();
            force_scroll_to_bottom = false;
        }

        /// <summary>
        /// Rebuilds the whole grid from the display list. It hides the templates and descriptions,
        /// removes the old rows, creates enough rows for the larger of capacity and item count,
        /// fills the slots in order, marks items this character cannot use, and adds an add-slot
        /// row at the end.
        /// </summary>
        public void RefreshInventory()
        {
            HideItem(new Component[] { row_source, row_source_addslot, 
                desc_chest, desc_equip, desc_potion, 
                desc_etc, desc_summon_stone, desc_rune, desc_socket, 
				desc_equip_new, desc_guardian_piece});

            // Saved before RemoveAllItems so the scroll position can be restored when
            // renewal_guardian_ui is applied.
            float prev_scroll_pos = cur_scrollpos;

            RemoveAllItems();

            var item_row = new List<UI_ItemGrid_Row>();
            var item_slot = new List<UI_ItemSlot>();

            var inven = cur_inventory.GetDisplayList();

            int inven_item_count = inven.Length;
            int needed_item_row_count = 0;

            // Row count is the larger of capacity and item count, divided by 4 and rounded up.
            // With capacity 30 and 25 items it is ceil(30/4) = 8 rows. With 33 items it is
            // ceil(33/4) = 9 rows.
            if (inventory_size > inven_item_count)
            {
                needed_item_row_count = Mathf.CeilToInt((float)inventory_size / 4f);
            }
            else
            {
                needed_item_row_count = Mathf.CeilToInt((float)inven_item_count / 4f);
            }

            for (int row_idx = 0; row_idx < needed_item_row_count; row_idx++)
            {
                var item_grid = MakeNewRow();

                item_slot.AddRange(item_grid.items);

                item_row.Add(item_grid);
            }

            // The add-slot row is appended after all item rows. Its slots are not in item_slot, so
            // the fill loop below never touches them.
            item_row.Add(MakeNewRow_AddSlot());

            var item_slot_arr = item_slot.ToArray();

            // Slots beyond the display list are emptied, so the empty part of the capacity shows
            // as blank slots.
            for (int i = 0; i < item_slot_arr.Length; i++)
            {
                if (i >= inven.Length)
                {
                    item_slot_arr[i].MakeEmpty();
                    continue;
                }

                item_slot_arr[i].Setup(inven[i]);

                // A slot is dimmed for Class when this character cannot equip the item at all, and
                // for LvLimit when it can equip it but its level is too low. Otherwise the dim
                // mark is cleared.
                if (cur_character.CanEquip(inven[i]))
                {
                    if (inven[i].CanEquip_ItemLevel(cur_character.Level))
                        item_slot_arr[i].SetNotMyItem(false);
                    else
                        item_slot_arr[i].SetNotMyItem(true, UI_ItemSlot.NotMyItemDeactiveType.LvLimit);
                }
                else
                {
                    item_slot_arr[i].SetNotMyItem(true, UI_ItemSlot.NotMyItemDeactiveType.Class);
                }
            }

            // Replaces the inherited items array with the new rows, including the add-slot row at
            // the end, before PostBuildItemList lays them out.
            items = item_row.ToArray();

            if ( GarriNex.SandBox.VersionConfig.IsPatchApplied("renewal_guardian_ui") )
            {
                PostBuildItemList(prev_scroll_pos);
            }
            else
            {
                PostBuildItemList();
            }

            popup_panel.ResetupFading();

            // Repeats the tab 0 counter update here so it stays correct when a rebuild comes
            // directly from Check_n_Refresh rather than from RefreshSlotCount.
            if (selected_tab_index == 0)
            {
                slot_count.gameObject.SetActive(true);
                if (cur_inventory.GetDisplayList().Length > inventory_size)
                    slot_count.SetColor(Color.red);
                else
                    slot_count.SetColor(new Color(0.83f, 0.78f, 0.78f));

                slot_count.SetText(string.Format("{0}/{1}", cur_inventory.GetDisplayList().Length, inventory_size));
            }
        }

        /// <summary>
        /// Marks every item in the current display list as confirmed. It does nothing when there is
        /// no character.
        /// </summary>
        public void ConfirmInventoryItems()
        {
            PlayerCharacter data = GetPCData();
            if (data == null)
                return;

            PcInventory inventory = data.GetInventory();
            GameItem[] list = inventory.GetDisplayList();
            foreach (GameItem gi_temp in list)
                gi_temp.ConfirmedItem = true;
        }

        /// <summary>
        /// Called by the grid's add-slot row, and opens the inventory expansion purchase.
        /// </summary>
        public override void OnClickAddSlot()
        {
            Popup.UI_Popup_Buy.Spawn_ExpandInventory();
        }

        /// <summary>
        /// A coroutine run for a description button on the selected slot. It does nothing when no
        /// slot or item is selected. Every path that raises the input layer lowers it exactly once,
        /// whether the request succeeds or fails.
        /// </summary>
        public override IEnumerator OnBtnDescOperation(UI_ItemGrid_Desc_Button b)
        {
            if (selected_item_slot == null)
                yield break;

            GameItem target_item = selected_item_slot.game_item;
            if (target_item == null)
                yield break;

            // Break and Decompose only spawn popups. Equip, Use, Open and Storage wait on server
            // requests. Summon, Enchant and SocketStone store the item, close the window and defer
            // the move to OnFadeEnd.
            switch (b.btn_type)
            {
                case UI_ItemGrid_Desc_Button.ButtonType.Break:
                    Popup.UI_Popup.Spawn_BreakItem(target_item, 1);
                    break;

                case UI_ItemGrid_Desc_Button.ButtonType.Equip:
                    if (cur_character.CanEquip(target_item) == false)
                    {
                        Popup.UI_Popup.Spawn_CannotEquip();
                        yield break;
                    }

                    // Blocks other input while the equip request is in flight.
                    InputModule.LayerUp();

                    {
                        var result = new JsonDic();
                        yield return GarriNexSandBox.instance.EquipItemReq(target_item.ItemUid, result);
                        // The model is updated only after the server replies "ok". An error code
                        // lowers the layer and shows a popup carrying the server's result string.
                        if (result.GetString("result") == "ok")
                        {
                            // Quest
                            UserQuest.Check_n_Complete(400, 0, 0);
                            GetPCModel().Equip(target_item);

                            // Weapons play the weapon change animation and other gear plays the
                            // equip change animation. Both apply only in town, where MainControl
                            // exists.
                            if (target_item.IsWepaon() == true && MainControl.instance != null)
                            {
                                MainControl.instance.GetCharModel().Start_WeaponChange();

                            }
                            else if (MainControl.instance != null)
                            {
                                MainControl.instance.GetCharModel().Start_EquipChange();
                            }

                            // Extra quest checks run only for grade 2 items, with one quest id for
                            // each of the listed item types.
                            if (target_item.GetGrade() == 2)
                            {
                                if (target_item.GetItemType() == 5)
                                {
                                    UserQuest.Check_n_Complete(470, 0, 0);
                                }
                                else if (target_item.GetItemType() == 2)
                                {
                                    UserQuest.Check_n_Complete(471, 0, 0);
                                }
                                else if (target_item.GetItemType() == 3)
                                {
                                    UserQuest.Check_n_Complete(472, 0, 0);
                                }
                                else if (target_item.GetItemType() == 1)
                                {
                                    UserQuest.Check_n_Complete(473, 0, 0);
                                }
                            }

                            UI_Equip.instance.RefreshMiniStat();
                        }
                        else
                        {
                            InputModule.LayerDown();

                            Popup.UI_Popup.Spawn_CommonSendReqError(result.GetString("result"));
                            yield break;
                        }
                    }

                    InputModule.LayerDown();
                    break;

                // Non-stackable runes get the rune sell popup, other non-stackable items get the
                // equipment sell popup, and stackable items get the count picker.
                case UI_ItemGrid_Desc_Button.ButtonType.Sell:

                    if (target_item.IsStackable() == false)
                    {
                        if (target_item.GetItemType() == (short)ItemType.RUNE)
                        {
                            Popup.UI_Popup_Buy.Spawn_SellRuneItem(target_item);
                        }
                        else
                        {
                            Popup.UI_Popup_Buy.Spawn_SellEquipItem(target_item);
                        }
                    }
                    else
                    {
                        Popup.UI_Popup_StackCount.instance.Show(target_item);
                    }
                    break;

                // Sends the store request. The grid updates later through the revision check, not
                // here.
                case UI_ItemGrid_Desc_Button.ButtonType.Storage:
                    JsonDic result_storage = new JsonDic();
                    yield return GarriNexSandBox.instance.StoreItemReq(target_item.ItemUid, result_storage);
                    if (result_storage.GetString("result") == "ok")
                    {

                    }
                    break;

                // Branches on the kind of consumable. Rename, map try-count extension and exp
                // items each finish early with their own layer release. Time service, skill reset
                // and potion items fall through to the shared LayerDown after the switch.
                case UI_ItemGrid_Desc_Button.ButtonType.Use:

                    InputModule.LayerUp();

                    {
                        var result = new JsonDic();
                        long uid = target_item.ItemUid;

                        if (target_item.IsTimeServiceItem() == true)
                        {
                            // The lock keeps Check_n_Refresh from rebuilding the slot while the
                            // use effect plays. It is released after the one-second wait, or at
                            // once on an error.
                            SetUpdateLock(true);

                            yield return GarriNexSandBox.instance.UseTimeServiceItemReq(target_item.ItemUid, result);
                            if (result.GetString("result") == "ok")
                            {
                                UI_MoneyInfo.instance.ResetRevision();

                                Effect.Effect_BasicParam.Spawn("ui_item_use", AssetType.etc, selected_item_slot.board.transform,  selected_item_slot.board.transform);

                                // Empties the slot only when the server removed the last of the
                                // item. A stack that still has items left keeps its slot.
                                if (cur_character.GetInventory().FindItemByUid(uid) == null)
                                    selected_item_slot.MakeEmpty();

                                // Holds the lock for one second so the effect finishes before a
                                // rebuild can replace the slot.
                                yield return new WaitForSeconds(1.0f);
                                SetUpdateLock(false);
                            }
                            else
                            {
                                SetUpdateLock(false);
                                InputModule.LayerDown();
                                Popup.UI_Popup.Spawn_CommonSendReqError(result.GetString("result"));
                                yield break;
                            }
                        }
                        else if (target_item.IsChangeHeroNameItem() == true)
                        {
                            InputModule.LayerDown();

                            Popup.UI_Popup_CreateChar.instance.ShowForRename(target_item.ItemUid, cur_character.Class);
                            yield break;
                        }
                        else if (target_item.IsExpPotion() == true)
                        {
                            // Stores the character's level data before the request, so the popup
                            // shown afterwards can compare against it.
                            SetUpdateLock(true);
                            Popup.UI_Popup_GarriNex.instance.SetPreLevelData(cur_character);

                            // UI_Condition is locked during the request. The loop below waits
                            // until it clears, so the garrinex popup compares against the
                            // pre-level data stored above.
                            UI_Condition.instance.UpdateLocked = true;
                            yield return GarriNexSandBox.instance.UseExpItemReq(target_item.ItemUid, result);
                            if (result.GetString("result") != "ok")
                            {
                                UI_Condition.instance.UpdateLocked = false;
                                SetUpdateLock(false);
                                InputModule.LayerDown();
                                Popup.UI_Popup.Spawn_CommonSendReqError(result.GetString("result"));
                                yield break;
                            }

                            Debug.LogError("test");

                            Effect.Effect_BasicParam.Spawn("ui_item_use", AssetType.etc, selected_item_slot.transform,  selected_item_slot.transform);

                            if (cur_character.GetInventory().FindItemByUid(uid) == null)
                                selected_item_slot.MakeEmpty();

                            yield return new WaitForSeconds(1.0f);
                            SetUpdateLock(false);

                            // Waits one frame at a time, with no limit, until something else
                            // clears UpdateLocked.
                            while (true)
                            {
                                yield return 0;
                                if (UI_Condition.instance.UpdateLocked == false)
                                    break;
                            }

                            InputModule.LayerDown();

                            Popup.UI_Popup_GarriNex.instance.Check_n_Show(cur_character);
                            yield break;
                        }
                        else if (target_item.IsExtendMapTryCountItem() == true)
                        {
                            InputModule.LayerDown();

                            Popup.UI_Popup_ExtendStageTryCount.instance.Show(target_item);
                            yield break;
                        }
                        else if (target_item.IsResetSkillPointItem() == true)
                        {
                            SetUpdateLock(true);

                            yield return GarriNexSandBox.instance.UseResettingSkillItemReq(target_item.ItemUid, result);
                            if (result.GetString("result") != "ok")
                            {
                                SetUpdateLock(false);
                                InputModule.LayerDown();
                                Popup.UI_Popup.Spawn_CommonSendReqError(result.GetString("result"));
                                yield break;
                            }

                            Effect.Effect_BasicParam.Spawn("ui_item_use", AssetType.etc, selected_item_slot.board.transform,  selected_item_slot.board.transform);

                            if (cur_character.GetInventory().FindItemByUid(uid) == null)
                                selected_item_slot.MakeEmpty();

                            yield return new WaitForSeconds(1.0f);
                            SetUpdateLock(false);
                        }
                        else
                        {
                            // Covers every other consumable. The item_time patch selects the V1
                            // potion request. The money display is also locked so its values do
                            // not change before the effect arrives.
                            SetUpdateLock(true);

                            if (GarriNex.SandBox.VersionConfig.IsPatchApplied("item_time") == true)
                            {
                                yield return GarriNexSandBox.instance.UsePotionV1Req(target_item.ItemUid, result);
                            }
                            else
                            {
                                yield return GarriNexSandBox.instance.UsePotionReq(target_item.ItemUid, result);
                            }

                            // Locked even when the request failed. Every branch below unlocks it
                            // again.
                            UI_MoneyInfo.instance.SetUpdateLock(true);

                            if (result.GetString("result") == "ok")
                            {
                                // Energy and RP potions play a flying icon effect aimed at the
                                // matching money pivot. Other potions release both locks at once.
                                if (target_item.IsEnergyPotion() == true || target_item.IsRpPotion() == true)
                                {
                                    Effect.Effect_BasicParam.AsyncSpawnResult ar = new Effect.Effect_BasicParam.AsyncSpawnResult();
                                    yield return Effect.Effect_BasicParam.Spawn("ui_potion_icon_blue", AssetType.etc, selected_item_slot.board.transform,  selected_item_slot.board.transform, ar);

                                    if (cur_character.GetInventory().FindItemByUid(uid) == null)
                                        selected_item_slot.MakeEmpty();

                                    Effect.Effect_BasicParam ebp = ar.effect_result;
                                    ebp.transform.localPosition = Vector3.zero;

                                    // Sets each gravity effect's target to the pivot, waits 0.5 s,
                                    // then calls ShowEnergyEffect with 2 for energy or 1 for RP.
                                    if (target_item.IsEnergyPotion() == true)
                                    {
                                        foreach (GravityEffect ge in ebp.gravity_effect)
                                        {
                                            ge.gravity_target = UI_MoneyInfo.instance.energy_effect_pivot;
                                        }
                                        yield return new WaitForSeconds(0.5f);
                                        UI_MoneyInfo.instance.ShowEnergyEffect(2);
                                    }
                                    else if (target_item.IsRpPotion() == true)
                                    {
                                        foreach (GravityEffect ge in ebp.gravity_effect)
                                        {
                                            ge.gravity_target = UI_MoneyInfo.instance.rp_effect_pivot;
                                        }
                                        yield return new WaitForSeconds(0.5f);
                                        UI_MoneyInfo.instance.ShowEnergyEffect(1);
                                    }

                                    // Together with the earlier 0.5 s, this holds the locks for
                                    // 1.9 s after the spawn, so the rebuild and the money refresh
                                    // wait for the animation.
                                    yield return new WaitForSeconds(1.4f);

                                    SetUpdateLock(false);
                                    UI_MoneyInfo.instance.SetUpdateLock(false);
                                }
                                else
                                {
                                    SetUpdateLock(false);
                                    UI_MoneyInfo.instance.SetUpdateLock(false);
                                }
                            }
                            else
                            {
                                SetUpdateLock(false);
                                UI_MoneyInfo.instance.SetUpdateLock(false);
                                InputModule.LayerDown();
                                Popup.UI_Popup.Spawn_CommonSendReqError(result.GetString("result"));
                                yield break;
                            }
                        }
                    }

                    InputModule.LayerDown();
                    break;

                case UI_ItemGrid_Desc_Button.ButtonType.Open:

                    InputModule.LayerUp();

                    {
                        var result = new JsonDic();

                        // Only chests send a request. For any other item type the layer is raised
                        // and then lowered with no request.
                        if (target_item.GetItemType() == (short)ItemType.CHEST)
                        {
                            // A value of -1 means no key. It is sent as is when the
                            // open_chest_without_key patch allows opening without one.
                            long key_item_uid = -1;

                            if (GarriNex.SandBox.VersionConfig.IsPatchApplied("open_chest_without_key") == true)
                            {
                                yield return GarriNexSandBox.instance.OpenChestReq(target_item.ItemUid, key_item_uid, result);
                            }
                            else
                            {
                                // Looks for the first mission ticket whose property value equals
                                // the chest grade. For example, a grade 3 chest takes a ticket
                                // with property value 3.
                                GameItem[] key_items = cur_inventory.GetItemListByType((short)ItemType.MISSION_TICKET);
                                foreach (GameItem gi in key_items)
                                {
                                    if (target_item.GetGrade() == gi.GetPropertyValue())
                                    {
                                        key_item_uid = gi.ItemUid;
                                        break;
                                    }
                                }

                                if (key_item_uid == -1)
                                {
                                    // use common key instead
                                    foreach (GameItem gi in key_items)
                                    {
                                        if (gi.GetPropertyValue() == 5)
                                        {
                                            key_item_uid = gi.ItemUid;
                                            break;
                                        }
                                    }
                                }

                                // When no matching key and no fallback key is found, the player
                                // gets an alert and no request is sent.
                                if (key_item_uid == -1)
                                {
                                    InputModule.LayerDown();
                                    Popup.UI_Popup.Spawn_CommonAlert(MultiLangTable.GetString("POPUP_ITEM_NOT_ENOUGH_KEY"));
                                    yield break;
                                }

                                yield return GarriNexSandBox.instance.OpenChestReq(target_item.ItemUid, key_item_uid, result);
                            }

                            // On success the update lock is set and the open chest window is shown
                            // for the chest's season id before its rewards are filled in.
                            if (result.GetString("result") == "ok")
                            {
                                SetUpdateLock(true);
                                UI_OpenChest.instance.Show(target_item.GetSeasonId());

                                // The renewal_drop format lists several rewards plus gold, cash
                                // and friendship points. The older format reads only the first
                                // entry of "_items".
                                if (GarriNex.SandBox.VersionConfig.IsPatchApplied("renewal_drop"))
                                {
									List<GameItem> rewards = new List<GameItem>();

									// With improve_enchant, the reply lists uids and counts of
									// items already in the inventory. Each one is looked up and
									// copied with the dropped count, and a uid that is not found
									// is logged and skipped.
									if(GarriNex.SandBox.VersionConfig.IsPatchApplied("improve_enchant"))
									{
										PcInventory pc_inventory = (GetPCData()).GetInventory();
										if (pc_inventory != null)
										{
											System.Collections.Generic.List<object> item_count = result.GetArray("item_count");

											foreach (object o in item_count)
											{
												JsonDic item = (JsonDic)o;
												long item_uid = item.GetInt("item_uid");

												GameItem gi = pc_inventory.FindItemByUid(item_uid);

												if (gi == null)
												{
													Debug.LogError("item not found.");
													continue;
												}
												
												int count = item.GetInt("count");
												GameItem gi_loot_in_chest = new GameItem();
												// Builds a separate GameItem from the inventory item
												// with the looted count, so the reward shows the
												// dropped amount rather than the stack total.
												gi_loot_in_chest.Parse(gi, count);
												rewards.Add(gi_loot_in_chest);
											}
										}
									}
									else
									{
										System.Collections.Generic.List<object> items = result.GetArray("dropped_item_list");
										for (int item_index = 0; item_index < items.Count; item_index++)
										{
											GameItem gi_loot_in_chest = new GameItem();
											gi_loot_in_chest.Parse((JsonDic)items[item_index]);
											rewards.Add(gi_loot_in_chest);
										}
									}
									int gold = result.GetInt("gold");
									int cash = result.GetInt("cash");
									int friendship_point = result.GetInt("friendship_point");

									UI_OpenChest.instance.SetItem(gold, cash, friendship_point, rewards.ToArray());
                                }
                                else
                                {
									System.Collections.Generic.List<object> items = result.GetArray("_items");
									GameItem gi_loot_in_chest = new GameItem();
									gi_loot_in_chest.Parse((JsonDic)items[0]);
									UI_OpenChest.instance.SetItem(gi_loot_in_chest);
								}
                            }
                            else
                            {
                                InputModule.LayerDown();
                                Popup.UI_Popup.Spawn_CommonSendReqError(result.GetString("result"));
                                yield break;
                            }
                        }
                    }

                    InputModule.LayerDown();
                    break;

				// Summon and Enchant share one path. It swipes to the dock and records the stone,
				// and the move to the guardian runs in OnFadeEnd after closing.
				case UI_ItemGrid_Desc_Button.ButtonType.Summon:
				case UI_ItemGrid_Desc_Button.ButtonType.Enchant:
					
                    AlphaFader.SceneChangeBackButtonLock = true;

					BgManager.instance.ForceSwipe(SectionPos.Dock);

					// Recording the uid before OnBtnClose matters, because Hide starts the fade
					// whose end reads these fields.
					selected_guardian_stone_uid = target_item.ItemUid;
                    selected_guardian_stone_type = target_item.GetItemType();

					OnBtnClose(null);
					break;
                // Takes the same path as OnBtnSocketStone, but acts on the item passed to this
                // coroutine.
                case UI_ItemGrid_Desc_Button.ButtonType.SocketStone:

                    AlphaFader.SceneChangeBackButtonLock = true;

                    BgManager.instance.ForceSwipe(SectionPos.Blacksmith);

                    selected_socket_stone_uid = target_item.ItemUid;
                    selected_guardian_stone_type = target_item.GetItemType();

                    OnBtnClose(null);
                    break;

                case UI_ItemGrid_Desc_Button.ButtonType.Decompose:
                    Popup.UI_Popup.Spawn_DecomposeEquip(target_item.ItemUid);
                    break;

				// Guardian pieces close the window and start the guardian move immediately rather
				// than waiting for OnFadeEnd. Any other type opens the forge set up with the item.
				case UI_ItemGrid_Desc_Button.ButtonType.CombinePiece:

                    short cur_type = target_item.GetItemType();

                    if (cur_type == StaticDataType.ItemType.GUARDIAN_PIECE)
                    {
                        instance.OnBtnClose(null);

                        BgManager.instance.ForceSwipe(SectionPos.Dock);
                        BgManager.instance.MoveToGuardianDelay(target_item.ItemUid, cur_type);

                        AlphaFader.SceneChangeBackButtonLock = true;
                    }
                    else
                    {
                        UI_GuardianForge.instance.Show();
                        UI_GuardianForge.instance.Setup(target_item);
                    }
					break;
            }
        }

        /// <summary>
        /// Exposes the revision the grid was last built from, so other code can compare it with the
        /// inventory.
        /// </summary>
        public int Get_UI_InventoryRevisionID() { return revision_id; }

        /// <summary>
        /// Makes the next Check_n_Refresh rebuild the grid, unless update_lock is set.
        /// </summary>
        public void ResetRevision() { revision_id = -1; }
        /// <summary>
        /// Controls the rebuild suppression that Check_n_Refresh checks. Callers pair true with a
        /// later false.
        /// </summary>
        public void SetUpdateLock(bool b)
        {
            update_lock = b;
        }

        /// <summary>
        /// Duplicates are allowed and are harmless, because Confirm_In_List only tests for
        /// membership.
        /// </summary>
        public void AddConfirmItem(long item_uid)
        {
            confirm_item_list.Add(item_uid);
        }
        /// <summary>
        /// Confirms only those displayed items whose uids were queued. The whole list is then
        /// cleared, so queued uids that were not displayed are dropped.
        /// </summary>
        public void Confirm_In_List()
        {
            PlayerCharacter data = GetPCData();
            if (data == null)
                return;

            PcInventory inventory = data.GetInventory();
            GameItem[] list = inventory.GetDisplayList();
            foreach (GameItem gi_temp in list)
            {
                if (confirm_item_list.Contains(gi_temp.ItemUid))
                    gi_temp.ConfirmedItem = true;
            }
            confirm_item_list.Clear();
        }

        /// <summary>
        /// Scans rows in order and, within each row, slots in order. It fills the first slot with
        /// no game_item, and the add-slot row at the end is included in the scan.
        /// </summary>
        public void InsertItemLastSlot(GameItem gi)
        {
            UI_ItemSlot selected_slot = null;
            foreach (UI_ItemGrid_Row ig in items)
            {
                foreach (UI_ItemSlot slot in ig.items)
                {
                    if (slot.game_item == null)
                    {
                        selected_slot = slot;
                        break;
                    }
                }
                if (selected_slot != null)
                    break;
            }

            selected_slot.Setup(gi);
        }

        /// <summary>
        /// Marks the current revision as already shown, so Check_n_Refresh skips a full rebuild
        /// after a slot was filled by hand.
        /// </summary>
        public void ForceRevisionUpdate()
        {
            revision_id = cur_inventory.revision;
        }

        /// <summary>
        /// A coroutine that combines the given item. A full inventory (display count at or above
        /// capacity) opens the expansion popup and sends no request.
        /// </summary>
        public IEnumerator TryToCombine(GameItem gi)
        {
            if (cur_inventory.GetDisplayList().Length >= cur_character.InventorySize)
            {
                Popup.UI_Popup_Buy.Spawn_ExpandInventory();
                yield break;
            }

            InputModule.LayerUp();
            long resel_ui = gi.ItemUid;

            JsonDic result = new JsonDic();
            // The reply holds the new item's data. Only its uid is used here, to find the matching
            // object in the inventory.
            yield return GarriNexSandBox.instance.MakeSoulStoneReq((int)gi.ItemUid, result);

            if (result.GetString("result") == "ok")
            {
                GameItem result_item = new GameItem();
                result_item.Parse(result.GetDic("result_item"));
                long combined_item_uid = result_item.ItemUid;

                // Places the combined item into the first empty slot and then records the
                // revision. Together these show the new item without rebuilding the grid.
                GameItem combined_item = cur_inventory.FindItemByUid(combined_item_uid);

                // Insert the empty item's slot
                InsertItemLastSlot(combined_item);

                ForceRevisionUpdate();

                // Keeps input blocked for one second after success before the layer is lowered.
                yield return new WaitForSeconds(1f);
            }
            else
            {
                InputModule.LayerDown();

                Popup.UI_Popup.Spawn_CommonSendReqError(result.GetString("result"));
                yield break;
            }

            InputModule.LayerDown();
        }
    }
}
