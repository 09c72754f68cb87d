/*
 * Provides the smithy's inventory grid: a lazily created singleton that lists the player's items
 * for whichever smithing mode is active and sends button presses on to the enchant, reforge,
 * socket, decompose and sell panels and popups. Show and Check_n_Refresh pick up the current
 * character and redraw only when the inventory revision changes. RefreshItemBox uses
 * cur_forge_type to choose one ShowItemAbout* builder, and each builder packs the filtered items
 * into rows of four slots. Popups narrow which slots are enabled through the activate/deactivate
 * filters and list_select_item, which every builder reads on its next pass.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TelteLor;
using GarriNex.SandBox;
using GarriNex.Popup;
using GarriNex.Field;

using MiniJSON = TelteLor.MiniJSON;
using TelteLor.UI;

namespace GarriNex.MainUI
{
	/// <summary>
	/// Items are shown as a grid of UI_ItemSlot rows. The selected slot's details appear in one of
	/// several description panels, and the smith buttons act on the item in the selected slot.
	/// </summary>
	public class UI_ForgeItemBox : UI_ItemGrid
	{
		/// <summary>
		/// Drives the fade in and fade out. RefreshItemBox casts it to AlphaFader, so the object
		/// assigned here must be one; otherwise that cast throws InvalidCastException.
		/// </summary>
		public PopupPanel popup_panel;
		[HideInInspector] public ButtonControl btn_close;
		[HideInInspector] public ButtonControl btn_enchant;
		[HideInInspector] public ButtonControl btn_enchant_new;
		[HideInInspector] public ButtonControl btn_reforge;
		[HideInInspector] public ButtonControl btn_reforge_new;
		[HideInInspector] public ButtonControl btn_manage_socket;
		[HideInInspector] public ButtonControl btn_sell;
		[HideInInspector] public ButtonControl btn_decompose;
		[HideInInspector] public ButtonControl btn_in_equip_change_op;
		[HideInInspector] public ButtonControl btn_in_equip_enchant_socket;
		[HideInInspector] public ButtonControl btn_in_equip_unequip;
		[HideInInspector] public ThreeDivFrame frame_btn_in_change_op;
		[HideInInspector] public ThreeDivFrame frame_btn_enchant;
		[HideInInspector] public ThreeDivFrame frame_btn_enchant_new;
		[HideInInspector] public ThreeDivFrame frame_btn_reforge;
		[HideInInspector] public ThreeDivFrame frame_btn_manage_socket;
		[HideInInspector] public ThreeDivFrame frame_btn_sell;
		[HideInInspector] public ThreeDivFrame frame_in_equip_enchant_socket;
		[HideInInspector] public ThreeDivFrame frame_btn_decompose;
		[HideInInspector] public UI_ItemGrid_Desc_Chest desc_chest;
		[HideInInspector] public UI_ItemGrid_Desc_Equip desc_equip_old;
		[HideInInspector] public UI_ItemGrid_Desc_Equip desc_equip_new;
		[HideInInspector] public UI_ItemGrid_Desc_Potion desc_potion;
		[HideInInspector] public UI_ItemGrid_Desc_Etc desc_etc;
		[HideInInspector] public UI_ItemGrid_Desc_Socket desc_socket;
		[HideInInspector] public TextLabel slot_count;
		[HideInInspector] public TextLabel txt_btn_socket;
		[HideInInspector] public TextLabel txt_no_mat_desc;
		/// <summary>
		/// prev_layer is not read anywhere in this class.
		/// </summary>
		int prev_layer;

		PlayerCharacter cur_character;
		PcInventory cur_inventory;
		PcEquipSlot cur_equip;
		/// <summary>
		/// Inventory revision that the grid was last built from. A value of -1 means "redraw on the
		/// next check" and is set by SetItemForgeBoxType, by a change of character and by
		/// ShowSlotitemOpValue.
		/// </summary>
		int revision_id;
		/// <summary>
		/// Selects the builder in RefreshItemBox and the button behaviour in GetDesc and
		/// OnBtnDescOperation. It is compared both against SMITH_TYPE members and against the bare
		/// values 3, 4 and 11.
		/// </summary>
		public int cur_forge_type;
		/// <summary>
		/// Slot filter set by the popup helpers. When it is not ITEM_TYPE.NONE, the builders enable
		/// only items of this type, and in some builders also only items of activate_item_grade.
		/// </summary>
		int activate_item_type;
		int activate_item_grade;
		int activate_set_id = -1;
		/// <summary>
		/// While true, Check_n_Refresh skips redrawing even if the inventory revision has moved.
		/// </summary>
		bool revision_lock;
		/// <summary>
		/// Uids of items already chosen as materials. The builders mark these slots as reserved,
		/// and GetDesc hides "Select" for them. It is filled through AddSelectedItem.
		/// </summary>
		public List<long> list_select_item = new List<long>();
		/// <summary>
		/// Snapshot of the items in the current slots, taken by SetDisplayItemList. When it is
		/// non-empty, ShowItemAboutReForge draws from this snapshot instead of the whole inventory.
		/// </summary>
		public List<GameItem> list_display_item = new List<GameItem>();
		UI_ItemGrid_Desc_Equip desc_equip;
		UI_ItemSlot[] slots;
		/// <summary>
		/// When non-empty, this list overrides activate_item_type in the enchant, decompose and
		/// smith builders: any item whose type is listed here is disabled.
		/// </summary>
		public List<int> deactivate_item_types;
		/// <summary>
		/// Maps an equipment item type to its slot order: weapon sub type 1, armor 2, helmet 3,
		/// glove 4, accessory 5, breast plate 6. Both comparers read it through the singleton.
		/// </summary>
		Dictionary<short, int> dic_sort_equip = new Dictionary<short, int>();

		static UI_ForgeItemBox _instance;
		/// <summary>
		/// Never creates the singleton. It returns false when no instance exists yet.
		/// </summary>
		static public bool IsVisible()
		{
			if( _instance == null )
				return false;
			return _instance.gameObject.activeSelf;
		}

		static public UI_ForgeItemBox instance
		{
			get
			{
				// On first access the prefab is loaded from Resources, attached to the camera,
				// activated, and then sent InitSingleton. That message hides the object again, so
				// a new instance starts hidden until Show is called.
				if( _instance == null )
				{
					GameObject ins_ui = (GameObject) GameObject.Instantiate( Resources.Load( "ui/UI_ForgeItemBox" , typeof( GameObject) ) );
					_instance = ins_ui.GetComponent<UI_ForgeItemBox>();
					if( _instance != null )
					{
						MainUI_AttachData.AttachToCamera(_instance);

						ins_ui.SetActive(true);
						_instance.SendMessage( "InitSingleton" );
					}

					// Clear runs before the adds so that Dictionary.Add cannot throw on a
					// duplicate key if this block ever runs again.
					_instance.dic_sort_equip.Clear();
					_instance.dic_sort_equip.Add((short)GAME_DEFINE.ITEM_TYPE.SUB_TYPE_WEAPON,1);
					_instance.dic_sort_equip.Add((short)GAME_DEFINE.ITEM_TYPE.ARMOR,2);
					_instance.dic_sort_equip.Add((short)GAME_DEFINE.ITEM_TYPE.HELMET,3);
					_instance.dic_sort_equip.Add((short)GAME_DEFINE.ITEM_TYPE.GLOVE,4);
					_instance.dic_sort_equip.Add((short)GAME_DEFINE.ITEM_TYPE.ACCESSORY,5);
					_instance.dic_sort_equip.Add((short)GAME_DEFINE.ITEM_TYPE.BREAST_PLATE,6);
				}
				return _instance;
			}
		}

		public UI_ForgeItemBox() { }

		void InitSingleton()
		{
			// Deactivating here, after the getter has activated the object, leaves it hidden until
			// Show. The enchant and reforge buttons and their "_new" variants are wired to the
			// same handlers.
			gameObject.SetActive(false);
			btn_close.SetCallback(gameObject, "OnBtnClose");
			btn_enchant.SetCallback(gameObject, "OnBtnEnchant");
			btn_enchant_new.SetCallback(gameObject, "OnBtnEnchant");
			btn_reforge.SetCallback(gameObject, "OnBtnReforge");
			btn_reforge_new.SetCallback(gameObject, "OnBtnReforge");
			btn_manage_socket.SetCallback(gameObject, "OnBtnManageSocket");
			btn_sell.SetCallback(gameObject, "OnBtnSell");
			btn_decompose.SetCallback(gameObject, "OnBtnDecompose");
			btn_in_equip_change_op.SetCallback(gameObject, "OnBtnInEquipChangeOption");
			btn_in_equip_enchant_socket.SetCallback(gameObject, "OnBtnInEquipEnchantSocket");
			btn_in_equip_unequip.SetCallback(gameObject, "OnBtnInEquipUnEquip");
		}

		public void Show()
		{
			// Repeated calls while the panel is visible return early, so the input layer is raised
			// only once per opening. That single raise matches the single LayerDown in OnFadeEnd.
			if (gameObject.activeSelf == true)
			{
				return;
			}

			gameObject.SetActive (true);
			popup_panel.FadeIn ();

			// The layer is raised before SetInputLayer so that the panel's controls register on
			// the new top layer, not the one below.
			InputModule.LayerUp ();
			BaseControl.SetInputLayer(transform, InputModule.layer);
			Debug.Log ("Forge Item Box Show() " + InputModule.layer);

			OnShow();

			// desc_equip is assigned only after this refresh. GetDesc and the smith button
			// handlers read the field, so it must point at desc_equip_new before the user can
			// click.
			Check_n_Refresh ();

			desc_equip= desc_equip_new;
			desc_equip.ShowSmithMenu(true);
			BgManager.HideMainHud_Bottom();

			UserDataAnalyzer.GetInstance().LogEvent(GarriNexSandBox.instance.GetGameUserInfo(), EventDescBuilder_Common.TownSmithy());
		}

		public void Hide()
		{
			// The panel is deactivated later, in OnFadeEnd. The fading-out check stops a second
			// FadeOut from starting while one is still running.
			if( gameObject.activeSelf == false || popup_panel.IsFadingOut() == true )
				return;

			Debug.Log ("Forge Item Box Hide() " + InputModule.layer);

			popup_panel.FadeOut();
		}

		public void OnFadeEnd( bool is_fade_out )
		{
			// Only the end of a fade-out deactivates the panel and lowers the input layer, undoing
			// what Show did. The end of a fade-in does nothing here.
			if (is_fade_out == true) {
				gameObject.SetActive (false);

				InputModule.LayerDown ();

				Debug.Log ("Forge Item Box OnFadeEnd() " + InputModule.layer);
			}
		}

		public UI_ItemGrid_Desc_Equip GetDesc ()
		{
			return (desc_equip);
		}

		//////////////////////////////////////////////////////////////////////////
		// Button Callbacks.

		void OnBtnClose( ButtonControl b )
		{
			// Before closing, the sub-panels that belong to the current forge type are hidden.
			// ENCHANT hides the enchant and socket-stone panels, SOCKET hides the socket-stone and
			// socket-work panels, and types 3 and 4 hide the reforge and decompose panels. Any
			// other type hides nothing. Each instance is null-checked first.
			switch(cur_forge_type)
			{
			case (int)GAME_DEFINE.SMITH_TYPE.ENCHANT:
				if(UI_Enchant.instance != null)
				{
					UI_Enchant.instance.Hide();
				}
				if(UI_MakeSocketStone.instance != null)
				{
					UI_MakeSocketStone.instance.Hide();
				}
				break;
			case (int)GAME_DEFINE.SMITH_TYPE.SOCKET:
				if(UI_MakeSocketStone.instance != null)
				{
					UI_MakeSocketStone.instance.Hide();
				}
				if(UI_SocketWork.instance != null)
				{
					UI_SocketWork.instance.Hide();
				}
				break;
			case 3:
				if(UI_Reforge.instance != null)
				{
					// Here Hide returns an IEnumerator, so it is run as a coroutine on this
					// component rather than called directly.
					StartCoroutine(UI_Reforge.instance.Hide());	
				}
				break;
			case 4:
				if(UI_Decompose.instance != null)
				{
					UI_Decompose.instance.Hide();	
				}
				break;
			}
			OnSameSlotSelClicked();
			Hide();
			RemoveAllItems();
			BgManager.ShowMainHud_Bottom();

			// Closing the grid also ends the enchant step of BgManager, but only when BgManager
			// exists and is at that step.
			if((BgManager.instance != null) && (BgManager.instance.GetStep() == BgManager.Step.Enchant))
			{
				BgManager.instance.EndEnchant();
			}
		}

		void OnBtnEnchant( ButtonControl b )
		{
			// Every handler below uses selected_item_slot directly, so each one needs a selected
			// slot that holds an item.
			UI_Enchant.instance.Show(UI_Enchant.Enchant_Type.Equip, selected_item_slot.game_item.ItemUid);
			desc_equip.ShowSmithMenu(false);
			UI_Enchant.instance.SetEquipmentItem(selected_item_slot.game_item);
		}

		void OnBtnReforge( ButtonControl b )
		{
			// The enchant panel is hidden and the smith menu collapsed before the reforge popup is
			// spawned for the selected item.
			UI_Enchant.instance.Hide();
			desc_equip.ShowSmithMenu(false);

			UI_Popup_Reforge.Spawn_PopupReforge(selected_item_slot.game_item);
		}

		void OnBtnManageSocket( ButtonControl b )
		{
			UI_SocketWork.instance.Show();
			desc_equip.ShowSmithMenu(false);
			// Switching to SOCKET resets revision_id to -1, so the next Check_n_Refresh rebuilds
			// the grid with the socket-stone list.
			SetItemForgeBoxType((int)GAME_DEFINE.SMITH_TYPE.SOCKET);
			UI_SocketWork.instance.SetEquipmentItem(selected_item_slot.game_item);
		}

		void OnBtnSell( ButtonControl b )
		{
			UI_Popup_Buy.Spawn_SellEquipItem(selected_item_slot.game_item);
		}

		void OnBtnDecompose( ButtonControl b )
		{
			UI_Popup_Decompose.Spawn_PopupDecompose(selected_item_slot.game_item);
		}

		void OnBtnInEquipChangeOption( ButtonControl b )
		{
			// The enchant panel opens with uid 0. The item actually worked on is the stone
			// attached in the first socket of the item shown in desc_equip, and its parent is
			// passed separately.
			UI_Enchant.instance.Show(UI_Enchant.Enchant_Type.ChangeOption, 0);

			GameItem target_equip = desc_equip.cur_item.game_item.GetAttachmentItem((int)FieldDefine.PC_ELEMENT.EQUIP_ELEM_SOCKET_1);
			long parent_uid = desc_equip.cur_item.game_item.ItemUid;
			bool parent_is_equip = false;
			// The parent counts as equipped when the character's equipment holds an item with its
			// uid. Otherwise it is treated as an inventory item.
			if (cur_character.GetEquips().FindItemByUid(desc_equip.cur_item.game_item.ItemUid) != null)
			{
				parent_is_equip = true;
			}

			UI_Enchant.instance.SetEquipmentItem(target_equip);
			UI_Enchant.instance.SetParentEquipItemUID(parent_uid, parent_is_equip);
			SetItemForgeBoxType((int)GAME_DEFINE.SMITH_TYPE.CHANGE_OPTION);
		}

		void OnBtnInEquipEnchantSocket( ButtonControl b )
		{
			UI_Enchant.instance.Show(UI_Enchant.Enchant_Type.EnchantStone, 0);

			long parent_uid = desc_equip.cur_item.game_item.ItemUid;
			GameItem target_equip = desc_equip.cur_item.game_item.GetAttachmentItem((int)FieldDefine.PC_ELEMENT.EQUIP_ELEM_SOCKET_1);
			bool parent_is_equip = false;
			if (cur_character.GetEquips().FindItemByUid(desc_equip.cur_item.game_item.ItemUid) != null)
			{
				parent_is_equip = true;
			}

			UI_Enchant.instance.SetEquipmentItem(target_equip);
			UI_Enchant.instance.SetParentEquipItemUID(parent_uid, parent_is_equip);
			SetItemForgeBoxType((int)GAME_DEFINE.SMITH_TYPE.SOCKET);
		}

		void OnBtnInEquipUnEquip( ButtonControl b )
		{
			// The same equipped-or-not test as above is passed to the unequip popup, together with
			// the first socket index.
			long parent_uid = desc_equip.cur_item.game_item.ItemUid;
			bool parent_is_equip = false;
			if (cur_character.GetEquips().FindItemByUid(desc_equip.cur_item.game_item.ItemUid) != null)
			{
				parent_is_equip = true;
			}

			UI_Popup_UnEquipItem.Spawn_UnEquipSocketGem(parent_is_equip, parent_uid, (int)FieldDefine.PC_ELEMENT.EQUIP_ELEM_SOCKET_1);
		}


		//////////////////////////////////////////////////////////////////////////
		// Methods.

		//세부 정보창
		public override UI_ItemGrid_Desc_Base GetDesc(UI_ItemSlot item)
		{
			// Picks the description panel for the item's desc type (0, 1, 2, 3 or 6) and sets its
			// buttons for the current forge type. For any other desc type, desc stays null and
			// null is returned.
			int type = item.game_item.GetDescType();
			UI_ItemGrid_Desc_Base desc = null;
			bool is_equip = false;
			switch (type)
			{
				case 0:
					desc = desc_chest;
					// is_equip is a local set to false, so in this method the chest and potion
					// panels always get the second button pair.
					if (is_equip == true)
						desc.SetButtons(new string[] { "Storage", "Break" }, false);
					else
						desc.SetButtons(new string[] { "Open", "Break" }, false);
					break;
				case 1:
					desc = desc_equip;
					// In ENCHANT mode an equipment item offers "Select" only when the smith menu
					// is hidden, the enchant panel already holds an equipment item, and this item
					// is not already in list_select_item. In every other case the panel gets no
					// buttons.
					if (cur_forge_type == (int)GAME_DEFINE.SMITH_TYPE.ENCHANT)
					{
						if (desc_equip.smith_btns != null && desc_equip.smith_btns.activeSelf)
						{
							desc.SetButtons(null, false);
						}
						else
						{
							if (UI_Enchant.instance.IsSetEquipmentItem() == true && IsSelectedItem(item.game_item.ItemUid) == false)
							{
								desc.SetButtons(new string[] { "Select" }, false);
							}
							else
							{
								desc.SetButtons(null, false);
							}
						}
					}
					else
					{
						desc.SetButtons(null, false);
					}
					break;
				case 2:
					desc = desc_potion;
					if (is_equip == true)
						desc.SetButtons(new string[] { "Storage", "Break" }, false);
					else
						desc.SetButtons(new string[] { "Use", "Break" }, false);
					break;
				case 3:
					desc = desc_etc;
					if (cur_forge_type == (int)GAME_DEFINE.SMITH_TYPE.EQUIP)
					{
						desc.SetButtons(null, false);
					}
					else if (cur_forge_type == (int)GAME_DEFINE.SMITH_TYPE.ENCHANT)
					{
						if (UI_Enchant.instance.IsSetEquipmentItem() == true && IsSelectedItem(item.game_item.ItemUid) == false)
							desc.SetButtons(new string[] { "Select" }, false);
						else
							desc.SetButtons(null, false);
					}
					else
					{
						desc.SetButtons(new string[] { "Select" }, false);
					}
					break;
				case 6:
					desc = desc_socket;
					// In the enchant, socket and change-option modes a socket item can be selected
					// only if the active panel already has its equipment item. The socket-work
					// panel is checked before the enchant panel. Outside those modes the item's
					// own type decides which action buttons appear.
					if (cur_forge_type == (int)GAME_DEFINE.SMITH_TYPE.ENCHANT || cur_forge_type == (int)GAME_DEFINE.SMITH_TYPE.SOCKET || cur_forge_type == (int)GAME_DEFINE.SMITH_TYPE.CHANGE_OPTION)
					{
						bool make_selectable = false;
						if (UI_SocketWork.instance.gameObject.activeSelf)
						{
							make_selectable = UI_SocketWork.instance.IsSetEquipmentItem ();
						}
						else if (UI_Enchant.instance.gameObject.activeSelf)
						{
							make_selectable = UI_Enchant.instance.IsSetEquipmentItem ();
						}

						if (make_selectable && IsSelectedItem (item.game_item.ItemUid) == false) 
						{
							desc.SetButtons (new string[]{"Select"}, false);
						} else 
						{
							desc.SetButtons (null, false);
						}
					}
					else
					{
						if (item.game_item.GetItemType() == (int)GAME_DEFINE.ITEM_TYPE.SOCKET_STONE)
						{
							desc.SetButtons(new string[] { "SocketStone", "Sell" }, false);
						}
						else if (item.game_item.GetItemType() == (int)GAME_DEFINE.ITEM_TYPE.ENCHANT_STONE)
						{
							desc.SetButtons(new string[] { "ChangeOption", "EnchantStone", "Sell" }, false);
						}
						else
						{
							desc.SetButtons(null, false);
						}
					}
					break;
			}

			return (desc);
		}

		PCModel GetPCModel()
		{
			// MainControl is preferred over FieldControl, and null is returned when neither
			// exists.
			if( MainControl.instance != null )
				return( MainControl.instance.GetCharModel() );
			else if( FieldControl.instance != null )
				return (FieldControl.instance.GetPC() );
			return (null);
		}

		PlayerCharacter GetPCData()
		{
			// Same lookup order as GetPCModel. Check_n_Refresh treats null as "no character yet"
			// and skips the redraw.
			if (MainControl.instance != null)
				return(MainControl.instance.GetCharModel().char_data);
			else if (FieldControl.instance != null)
				return(FieldControl.instance.GetPC().char_data);

			return null;
		}

		public void SetItemForgeBoxType(int type)
		{
			cur_forge_type = type;
			// Any change of type forces the next Check_n_Refresh to redraw. Switching to NONE also
			// clears the activate filters and shows the smith buttons again.
			revision_id = -1;
			if(cur_forge_type == (int)GAME_DEFINE.SMITH_TYPE.NONE)
			{
				activate_item_type = 0;
				activate_item_grade = 0;
				if(desc_equip != null)
				{
					desc_equip.smith_btns.SetActive(true);
				}
			}
		}

		public int GetItemForgeBoxType()
		{
			return(cur_forge_type);
		}

		public override void Check_n_Refresh()
		{
			// The CLOSE branch clears the grid once. Setting revision_id to 1 stops a later call
			// from clearing again, and from then on calls fall through to the normal revision
			// comparison below.
			if( cur_forge_type == (int)GAME_DEFINE.SMITH_TYPE.CLOSE && revision_id == -1 )
			{
				RemoveAllItems();
				revision_id = 1;
				return;
			}

			PlayerCharacter pc = GetPCData();

			if (pc == null)
				return;

			// A different character object means the cached inventory and equipment belong to
			// someone else. Both are re-fetched, and revision_id is reset to force a redraw.
			if (cur_character != pc)
			{
				revision_id = -1;

				cur_character = pc;
				cur_inventory = cur_character.GetInventory();
				cur_equip = cur_character.GetEquips();
			}

			// 인벤토리 리비전이 가진 리비전과 다를 때만 새로 그림.
			if (cur_inventory.revision == revision_id || revision_lock == true)
				return;

			// The revision is recorded before the rebuild, so calls made during the same inventory
			// revision return early.
			revision_id = cur_inventory.revision;
			RefreshItemBox();
		}

		/// <summary>
		/// Builds a single row. The item is looked up first among the equipped items and then in
		/// the inventory's display list. If it is found, it fills the first slot with no equip
		/// mark. If it is not found, every slot in the row is hidden.
		/// </summary>
		public void ShowOnlySelectedItem(long item_uid)
		{
			if( cur_inventory == null )
				return;
			List<UI_ItemGrid_Row> rows = new List<UI_ItemGrid_Row>();
			List<UI_ItemSlot> slot_list = new List<UI_ItemSlot>();

			ArrayList list_item = new ArrayList();
			Dictionary<short, GameItem> list_equips = cur_equip.GetEquips();
			foreach(KeyValuePair<short, GameItem> pair in list_equips)
			{
				if(pair.Value.GetDescType() == (int)GAME_DEFINE.ITEM.DESC_EQUIP)
				{
					if(pair.Value.ItemUid == item_uid)
					{
						list_item.Add(pair.Value);
						break;
					}
				}
			}

			if(list_item.Count == 0)
			{
				GameItem[] list = cur_inventory.GetDisplayList();
				foreach (GameItem gi in list)
				{
					if(gi.ItemUid == item_uid)
					{
						list_item.Add(gi);
						break;
					}
				}
			}

			UI_ItemGrid_Row row = MakeNewRow();
			slot_list.AddRange (row.items);
			rows.Add (row);

			slots = slot_list.ToArray();
			int count = 0;
			for (int i = 0; i < slots.Length; i++)
			{
				slots[i].gameObject.SetActive (true);
				slots[i].MakeEmpty();

				// Only index 0 can hold an item, because list_item has at most one entry. The
				// remaining slots of the row are cleared here and then hidden by the loop below.
				if (list_item.Count <= i)
				{
					continue;
				}

				GameItem gi = (GameItem) list_item[i];
				slots[count].Setup (gi);
				slots[count].SetEquipMark (false);

				count++;
			}
			for (int i = count; i < slots.Length; i++)
				slots[i].gameObject.SetActive (false);

			items = rows.ToArray();
			PostBuildItemList ();
		}

		/// <summary>
		/// With show_all, equipped items that can be enchanted come first, sorted by slot order and
		/// then name. They are followed by enchantable inventory equipment and enchant, socket,
		/// enchant-stone and add-option materials. Without show_all, only materials for the
		/// equipment already placed in UI_Enchant are listed.
		/// </summary>
		public void ShowItemAboutEnchant(bool show_all)
		{
			if (cur_inventory == null)
				return;

			List<UI_ItemGrid_Row> rows = new List<UI_ItemGrid_Row>();
			List<UI_ItemSlot> slot_list = new List<UI_ItemSlot>();

			ArrayList list_item = new ArrayList();
			List<GameItem> temp_list = new List<GameItem>();

			Dictionary<short, GameItem> list_equips = cur_equip.GetEquips();
			if (show_all)
			{
				foreach (KeyValuePair<short, GameItem> pair in list_equips)
				{
					if(pair.Value.GetDescType() == (int)GAME_DEFINE.ITEM.DESC_EQUIP && pair.Value.MaxEnchantableLevel > 0)
						temp_list.Add(pair.Value);
				}
				// CompareEquipForSlot indexes dic_sort_equip without a key check, so every item
				// sorted here must have a type among the six keys, or the comparer throws
				// KeyNotFoundException.
				temp_list.Sort(new CompareEquipForSlot());
				foreach (GameItem gi in temp_list)
					list_item.Add(gi);
			}

			List<GameItem> item_list = cur_inventory.GetItemList ();
			// Inventory items are sorted with CompareEquipForViewReverse before filtering, so the
			// material part of the list keeps that order.
			item_list.Sort (new CompareEquipForViewReverse());

			GameItem[] list = item_list.ToArray();
			temp_list.Clear();
			if (show_all == true)
			{
				foreach (GameItem gi in list)
				{
					if ((gi.GetDescType() == (int)GAME_DEFINE.ITEM.DESC_EQUIP && gi.MaxEnchantableLevel > 0) || 
						gi.GetItemType() == (int)GAME_DEFINE.ITEM_TYPE.ENCHANT_ITEM ||
						gi.GetItemType() == (int)GAME_DEFINE.ITEM_TYPE.SOCKET_STONE ||
						gi.GetItemType() == (int)GAME_DEFINE.ITEM_TYPE.ENCHANT_STONE || 
						gi.GetItemType() == (int)GAME_DEFINE.ITEM_TYPE.ADD_OPTION_SCROLL)
						temp_list.Add(gi);
				}
			}
			else
			{
				// This branch reads UI_Enchant's equipment slot, so that slot must already hold an
				// item. With the guardian_evolve patch, items of the same type as that equipment
				// are also accepted as material.
				GameItem equip_item = UI_Enchant.instance.equip_slot.game_item;
				foreach (GameItem gi in list)
				{
					if (VersionConfig.IsPatchApplied("guardian_evolve"))
					{
						if(gi.GetItemType() == (int)GAME_DEFINE.ITEM_TYPE.ENCHANT_ITEM || gi.GetItemType() == equip_item.GetItemType())
						{
							temp_list.Add(gi);
						}
					}
					else
					{
						if(gi.GetItemType() == (int)GAME_DEFINE.ITEM_TYPE.ENCHANT_ITEM)
						{
							temp_list.Add(gi);
						}
					}
				}
			}

			foreach (GameItem gi in temp_list)
				list_item.Add(gi);

			if (list_item.Count > 0)
			{
				txt_no_mat_desc.gameObject.SetActive(false);
			}
			else
			{
				txt_no_mat_desc.gameObject.SetActive(true);
			}

			// Rows hold four slots each, so the row count is rounded up. For example, 9 items give
			// CeilToInt(2.25) = 3 rows (12 slots), and slots 9 to 11 are hidden after the fill
			// loop.
			int row_count = Mathf.CeilToInt((float)list_item.Count / 4.0f);
			for (int i = 0; i < row_count; ++i)
			{
				UI_ItemGrid_Row row = MakeNewRow();
				slot_list.AddRange (row.items);
				rows.Add (row);
			}

			slots = slot_list.ToArray();
			int count = 0;

			for (int i = 0; i < slots.Length; i++)
			{
				slots[i].gameObject.SetActive (true);

				// 새로 찾은 row는 무조건 초기화.
				slots[i].MakeEmpty();

				// Slots past the last item are emptied but left active here. The loop after this
				// one deactivates them, starting at count.
				if (list_item.Count <= i)
				{
					continue;
				}

				GameItem gi = (GameItem) list_item[i];
				slots[count].Setup (gi);
				// Equipped items are detected by value in the equipment dictionary. They are
				// disabled when UI_Enchant already holds a different equipment item, so only the
				// piece being enchanted stays usable.
				if(list_equips.ContainsValue(gi) == true)
				{
					slots[count].SetEquipMark (true);
					slots[count].SetNewItem(false);
					if (UI_Enchant.instance.IsSetEquipmentItem() == true && UI_Enchant.instance.equip_slot.game_item.ItemUid != gi.ItemUid)
						slots[count].SetSlotEnable(false);
					else
						slots[count].SetSlotEnable(true);

					if( list_select_item.Contains( gi.ItemUid ) == true )
					{
						slots[count].SetSlotReserve(true);
					}
					
					count++;
				}
				else
				{
					slots[count].SetEquipMark (false);
					if( list_select_item.Contains( gi.ItemUid ) == true )
					{
						slots[count].SetSlotReserve(true);
					}
					else
					{
						slots[count].SetSlotReserve(false);

						// When no deactivate list is set, activate_item_type decides: enchant
						// items (and, with guardian_evolve, any equipment) stay enabled and
						// everything else is greyed out. When a deactivate list is set, only the
						// listed types are greyed out.
						if (deactivate_item_types.Count == 0)
						{
							if (activate_item_type != (int)GAME_DEFINE.ITEM_TYPE.NONE)
							{
								slots[count].SetSlotReserve(false);
								if(VersionConfig.IsPatchApplied("guardian_evolve"))
								{
									if (gi.GetItemType() == (int)GAME_DEFINE.ITEM_TYPE.ENCHANT_ITEM ||
										gi.GetDescType() == (int)GAME_DEFINE.ITEM.DESC_EQUIP)
									{
										slots[count].SetSlotEnable(true);
									}
									else
									{
										slots[count].SetSlotEnable(false);
									}
								}
								else
								{
									if (gi.GetItemType() == (int)GAME_DEFINE.ITEM_TYPE.ENCHANT_ITEM)
									{
										slots[count].SetSlotEnable(true);
									}
									else
									{
										slots[count].SetSlotEnable(false);
									}
								}
							}
							else
							{
								slots[count].SetSlotEnable(true);
							}
						}
						else
						{ 
							slots[count].SetSlotReserve(false);

							bool b_deactivate = false;
							foreach(int type in deactivate_item_types)
							{
								if(gi.GetItemType() == type)
								{
									b_deactivate = true;
									break;
								}
							}
							if(b_deactivate == true)
							{
								slots[count].SetSlotEnable(false);
							}
							else
							{
								slots[count].SetSlotEnable(true);
							}
						}
					}

					count++;
				}
			}
			for (int i = count; i < slots.Length; i++)
				slots[i].gameObject.SetActive (false);

			items = rows.ToArray();
			PostBuildItemList ();
		}

		/// <summary>
		/// Lists only items whose type equals socket_item_type. The items are enabled against the
		/// equipment held by whichever panel is active, with the enchant panel checked before the
		/// socket-work panel.
		/// </summary>
		public void ShowItemAboutSocket(int socket_item_type)
		{
			if (cur_inventory == null)
				return;

			List<UI_ItemGrid_Row> rows = new List<UI_ItemGrid_Row>();
			List<UI_ItemSlot> slot_list = new List<UI_ItemSlot>();

			ArrayList list_item = new ArrayList();
			List<GameItem> item_list = cur_inventory.GetItemList ();
			item_list.Sort (new CompareEquipForViewReverse());
			GameItem[] list = item_list.ToArray();

			foreach (GameItem gi in list)
			{
				if(gi.GetItemType() == socket_item_type)
				{
					list_item.Add(gi);
				}
			}

			if (list_item.Count > 0)
			{
				txt_no_mat_desc.gameObject.SetActive(false);
			}
			else
			{
				txt_no_mat_desc.gameObject.SetActive(true);
			}

			int row_count = Mathf.CeilToInt((float)list_item.Count / 4.0f);
			for (int i = 0; i < row_count; ++i)
			{
				UI_ItemGrid_Row row = MakeNewRow();
				slot_list.AddRange (row.items);
				rows.Add (row);
			}

			int equip_type = (int)GAME_DEFINE.ITEM_TYPE.NONE;
			int equip_set_id = (int)GAME_DEFINE.ITEM_TYPE.NONE;
			GameItem target_item = null;
			if (UI_Enchant.instance.gameObject.activeSelf)
			{
				target_item = UI_Enchant.instance.equip_slot.game_item;
			}
			else if (UI_SocketWork.instance.gameObject.activeSelf)
			{
				target_item = UI_SocketWork.instance.equip_slot.game_item;
			}

			// mat_socket_slot is read even when the enchant panel is inactive. It is used only in
			// the enchant-stone branch below.
			GameItem target_item_matrial = UI_Enchant.instance.mat_socket_slot.game_item;

			// Without a target item, equip_type and equip_set_id keep the NONE value. That sends
			// every slot to the final branch, where it is enabled.
			if (target_item != null)
			{
				equip_type = target_item.GetItemType();
				equip_set_id = target_item.GetRefItem().sub_type;
			}

			slots = slot_list.ToArray();
			int count = 0;
			for (int i = 0; i < slots.Length; i++)
			{
				slots[i].gameObject.SetActive (true);
				slots[i].MakeEmpty();

				if (list_item.Count <= i)
				{
					continue;
				}

				GameItem gi = (GameItem) list_item[i];
				slots[count].Setup(gi);
				slots[count].SetEquipMark(false);

				if( list_select_item.Contains( gi.ItemUid ) == true )
				{
					slots[count].SetSlotReserve(true);
				}
				else
				{
					slots[count].SetSlotReserve(false);
					// For ADD_OPTION_SCROLL no SetSlotEnable call is made, so those slots keep the
					// state left by Setup and SetSlotReserve. For other stones, equipment targets
					// enable a stone whose ref sub_type equals the equipment's item type. For
					// example, a target of type 5 enables only stones with sub_type 5.
					if(socket_item_type != (int)GAME_DEFINE.ITEM_TYPE.ADD_OPTION_SCROLL)
					{
						// SOCKET
						if(target_item != null && target_item.GetDescType() == (int)GAME_DEFINE.ITEM.DESC_EQUIP)
						{
							if(equip_type == gi.GetRefItem().sub_type) // SOCKET_TYPE이랑 비교
							{
								slots[count].SetSlotEnable(true);
							}
							else
							{
								slots[count].SetSlotEnable(false);
							}
						}
						// ENCHANT
						else
						{
							// When the target is itself an enchant stone, every stone is enabled
							// if the material socket slot holds a socket stone. Otherwise only
							// stones whose sub_type matches the target's sub_type are enabled.
							if( equip_type == (int)GAME_DEFINE.ITEM_TYPE.ENCHANT_STONE)
							{
								// 소마석 장착
								if(target_item_matrial != null && target_item_matrial.GetItemType() == (int)GAME_DEFINE.ITEM_TYPE.SOCKET_STONE)
								{
									slots[count].SetSlotEnable(true);
								}
								else
								{
									if (equip_set_id == gi.GetRefItem().sub_type)
									{
										slots[count].SetSlotEnable(true);
									}
									else
									{
										slots[count].SetSlotEnable(false);
									}
								}
							}
							else
							{
								// 인챈트 탭에서 보고있지.
								slots[count].SetSlotEnable(true);
							}
						}
					}
				}

				count++;
			}

			for (int i = count; i < slots.Length; i++)
				slots[i].gameObject.SetActive (false);

			items = rows.ToArray();
			PostBuildItemList ();
		}


		/// <summary>
		/// Uses the list_display_item snapshot when one exists, and falls back to the full display
		/// list otherwise. It keeps only equipment, excluding accessories and breast plates, that
		/// the current character's class cannot equip.
		/// </summary>
		public void ShowItemAboutReForge()
		{
			if (cur_inventory == null)
				return;

			List<UI_ItemGrid_Row> rows = new List<UI_ItemGrid_Row>();
			List<UI_ItemSlot> slot_list = new List<UI_ItemSlot>();

			ArrayList list_item = new ArrayList();
			GameItem[] list = null;
			list = GetDisplayItemList();

			if(list.Length == 0)
				list = cur_inventory.GetDisplayList();


			foreach (GameItem gi in list)
			{
				if (gi.GetDescType() == (int)GAME_DEFINE.ITEM.DESC_EQUIP && gi.GetItemType() != (int)GAME_DEFINE.ITEM_TYPE.ACCESSORY && gi.GetItemType() != (int)GAME_DEFINE.ITEM_TYPE.BREAST_PLATE && !gi.CanEquip(cur_character.Class))
				{
					list_item.Add(gi);
				}
			}

			int row_count = Mathf.CeilToInt((float)list_item.Count / 4.0f);
			for (int i = 0; i < row_count; ++i)
			{
				UI_ItemGrid_Row row = MakeNewRow();
				slot_list.AddRange (row.items);
				rows.Add (row);
			}

			slots = slot_list.ToArray();
			int count = 0;
			for (int i = 0; i < slots.Length; i++)
			{
				slots[i].gameObject.SetActive (true);
				slots[i].MakeEmpty();

				if (list_item.Count <= i)
				{
					continue;
				}

				GameItem gi = (GameItem) list_item[i];
				// This repeats the filter already applied when list_item was built, so count moves
				// with i and filled slots stay contiguous.
				if(gi.GetDescType() == (int)GAME_DEFINE.ITEM.DESC_EQUIP &&
					gi.GetItemType() != (int)GAME_DEFINE.ITEM_TYPE.ACCESSORY && gi.GetItemType() != (int)GAME_DEFINE.ITEM_TYPE.BREAST_PLATE)
				{
					slots[count].Setup (gi);
					if (activate_item_type != (int)GAME_DEFINE.ITEM_TYPE.NONE)
					{
						if( list_select_item.Contains( gi.ItemUid ) == true )
						{
							slots[count].SetSlotReserve(true);
						}
						else
						{
							slots[count].SetSlotReserve(false);
							// With an activate filter set, a slot is enabled only when both the
							// type and the grade match. A selected uid is reserved instead of
							// being enabled or disabled.
							if(gi.GetItemType() == activate_item_type && activate_item_grade == gi.GetGrade())
							{
								slots[count].SetSlotEnable(true);
							}
							else
							{
								slots[count].SetSlotEnable(false);
							}
						}
					}
					else
					{
						slots[count].SetSlotEnable(true);
					}

					count++;
				}
			}
			for (int i = count; i < slots.Length; i++)
				slots[i].gameObject.SetActive (false);

			items = rows.ToArray();
			PostBuildItemList ();
		}

		/// <summary>
		/// Lists equipment, enchant items and resource items from the display list. The enable
		/// rules are the same as in the smith builder, except that grade is not checked.
		/// </summary>
		public void ShowItemAboutDecompose()
		{
			if (cur_inventory == null)
				return;

			List<UI_ItemGrid_Row> rows = new List<UI_ItemGrid_Row>();
			List<UI_ItemSlot> slot_list = new List<UI_ItemSlot>();

			ArrayList list_item = new ArrayList();
			GameItem[] list = cur_inventory.GetDisplayList();

			foreach (GameItem gi in list)
			{
				if (gi.GetDescType() == (int)GAME_DEFINE.ITEM.DESC_EQUIP)
				{
					list_item.Add(gi);
				}
				else if(gi.GetItemType() == (int)GAME_DEFINE.ITEM_TYPE.ENCHANT_ITEM)
				{
					list_item.Add(gi);
				}
				else if(gi.GetItemType() == (int)GAME_DEFINE.ITEM_TYPE.RESOURCE_ITEM)
				{
					list_item.Add(gi);
				}
			}

			if (list_item.Count > 0)
			{
				txt_no_mat_desc.gameObject.SetActive(false);
			}
			else
			{
				txt_no_mat_desc.gameObject.SetActive(true);
			}

			int row_count = Mathf.CeilToInt((float)list_item.Count / 4.0f);
			for (int i = 0; i < row_count; ++i)
			{
				UI_ItemGrid_Row row = MakeNewRow();
				slot_list.AddRange (row.items);
				rows.Add (row);
			}

			slots = slot_list.ToArray();
			int count = 0;
			for (int i = 0; i < slots.Length; i++)
			{
				slots[i].gameObject.SetActive (true);
				slots[i].MakeEmpty();

				if (list_item.Count <= i)
				{
					continue;
				}

				GameItem gi = (GameItem) list_item[i];

				slots[count].Setup (gi);

				if (list_select_item.Contains(gi.ItemUid) == true)
				{
					slots[count].SetSlotReserve(true);
				}
				else
				{
					slots[count].SetSlotReserve(false);
					if (deactivate_item_types.Count == 0)
					{
						if (activate_item_type != (int)GAME_DEFINE.ITEM_TYPE.NONE)
						{
							if (gi.GetItemType() == activate_item_type)
							{
								slots[count].SetSlotEnable(true);
							}
							else
							{
								slots[count].SetSlotEnable(false);
							}
						}
						else
						{
							slots[count].SetSlotEnable(true);
						}
					}
					else
					{
						bool b_deactivate = false;
						foreach (int type in deactivate_item_types)
						{
							if (gi.GetItemType() == type)
							{
								b_deactivate = true;
								break;
							}
						}
						if (b_deactivate == true)
						{
							slots[count].SetSlotEnable(false);
						}
						else
						{
							slots[count].SetSlotEnable(true);
						}
					}
				}

				count++;
			}
			for (int i = count; i < slots.Length; i++)
				slots[i].gameObject.SetActive (false);

			items = rows.ToArray();
			PostBuildItemList ();
		}

		public void ShowItemAboutSmith()
		{
			if (cur_inventory == null)
				return;

			// Every filter is reset at the start, so this builder starts its pass from the
			// unfiltered state.
			deactivate_item_types.Clear();

			activate_item_type = 0;
			activate_item_grade = 0;

			List<UI_ItemGrid_Row> rows = new List<UI_ItemGrid_Row>();
			List<UI_ItemSlot> slot_list = new List<UI_ItemSlot>();

			ArrayList list_item = new ArrayList();
			GameItem[] list = cur_inventory.GetDisplayList();

			foreach (GameItem gi in list)
			{
				if (gi.GetDescType() == (int)GAME_DEFINE.ITEM.DESC_EQUIP ||
					gi.GetItemType() == (int)GAME_DEFINE.ITEM_TYPE.ENCHANT_ITEM ||
					gi.GetItemType() == (int)GAME_DEFINE.ITEM_TYPE.RESOURCE_ITEM)
				{
					list_item.Add(gi);
				}
			}

			// The "no material" text is always hidden in this view, even when list_item is empty.
			txt_no_mat_desc.gameObject.SetActive(false);

			int row_count = Mathf.CeilToInt((float)list_item.Count / 4.0f);
			for (int i = 0; i < row_count; ++i)
			{
				UI_ItemGrid_Row row = MakeNewRow();
				slot_list.AddRange (row.items);
				rows.Add (row);
			}

			slots = slot_list.ToArray();
			int count = 0;
			for (int i = 0; i < slots.Length; i++)
			{
				slots[i].gameObject.SetActive (true);
				slots[i].MakeEmpty();

				if (list_item.Count <= i)
				{
					continue;
				}

				GameItem gi = (GameItem) list_item[i];

				slots[count].Setup (gi);

				if (deactivate_item_types.Count == 0)
				{
					if (activate_item_type != (int)GAME_DEFINE.ITEM_TYPE.NONE)
					{
						if (gi.GetItemType() == activate_item_type)
						{
							// An activate grade of -1 accepts any grade of the activated type. For
							// example, with type T and grade -1, every item of type T is enabled.
							if (gi.GetGrade () == activate_item_grade || activate_item_grade == -1) {
								slots [count].SetSlotEnable (true);
							} else {
								slots [count].SetSlotEnable (false);
							}
						}
						else
						{
							slots[count].SetSlotEnable(false);
						}
					}
					else
					{
						slots[count].SetSlotEnable(true);
					}
				}
				else
				{
					bool b_deactivate = false;
					foreach (int type in deactivate_item_types)
					{
						if (gi.GetItemType() == type)
						{
							b_deactivate = true;
							break;
						}
					}
					if (b_deactivate == true)
					{
						slots[count].SetSlotEnable(false);
					}
					else
					{
						slots[count].SetSlotEnable(true);
					}
				}

				count++;
			}
			for (int i = count; i < slots.Length; i++)
				slots[i].gameObject.SetActive (false);

			items = rows.ToArray();
			PostBuildItemList ();
		}

		/// <summary>
		/// The selected uid is cached before RemoveAllItems and used to reselect the matching slot
		/// afterwards, through this class's OnSlotSelChanged, which also refreshes the smith
		/// buttons. A cached uid of 0 means nothing was selected. After the rebuild, the fader is
		/// set up again for the new rows.
		/// </summary>
		public void RefreshItemBox()
		{
			HideItem(new Component[] { row_source, desc_equip_old, desc_equip_new, desc_etc, desc_socket });

			long cached_item_uid = 0;

			if (selected_item_slot != null)
			{
				cached_item_uid = selected_item_slot.game_item.ItemUid;
			}

			RemoveAllItems();

			// Forge types 3, 4 and 11 are matched as bare numbers. Type 11 rebuilds only the
			// previously selected item, so it depends on the uid cached above.
			switch (cur_forge_type)
			{
				case (int)GAME_DEFINE.SMITH_TYPE.ENCHANT:
					ShowItemAboutEnchant(false);
					break;
				case (int)GAME_DEFINE.SMITH_TYPE.SOCKET:
					ShowItemAboutSocket((int)GAME_DEFINE.ITEM_TYPE.ENCHANT_STONE);
					break;
				case 3:
					ShowItemAboutReForge();
					break;
				case 4:
					ShowItemAboutDecompose();
					break;
				case (int)GAME_DEFINE.SMITH_TYPE.CHANGE_OPTION:
					ShowItemAboutSocket((int)GAME_DEFINE.ITEM_TYPE.ADD_OPTION_SCROLL);
					break;
				case (int)GAME_DEFINE.SMITH_TYPE.EQUIP:
					ShowItemAboutEnchant(true);
					break;
				case 11:
					ShowOnlySelectedItem(cached_item_uid);
					break;
				default:
					RemoveAllItems();
					break;
			}

			if (cached_item_uid != 0)
			{
				foreach (UI_ItemSlot slot in slots)
				{
					if (slot.game_item != null && slot.game_item.ItemUid == cached_item_uid)
					{
						OnSlotSelChanged(slot);
						break;
					}
				}
			}

			((AlphaFader)popup_panel).ResetupFading();
		}

		/// <summary>
		/// Instead of adding an inventory slot directly, this opens the inventory-expansion
		/// purchase popup.
		/// </summary>
		public override void OnClickAddSlot()
		{
			// 일단은 구매창을 띄운다.

			UI_Popup_Buy.Spawn_ExpandInventory();
		}

		/// <summary>
		/// Runs as a coroutine and acts on the selected slot's item, doing nothing if there is no
		/// selection or no item. Server requests are yielded so that their results are filled in
		/// before they are read.
		/// </summary>
		public override IEnumerator OnBtnDescOperation(UI_ItemGrid_Desc_Button b)
		{
			if (selected_item_slot == null)
			{
				yield break;
			}
			GameItem target_item = selected_item_slot.game_item;
			if (target_item == null)
			{
				yield break;
			}

			switch (b.btn_type)
			{
				case UI_ItemGrid_Desc_Button.ButtonType.Break:
					UI_Popup.Spawn_BreakItem(target_item, UI_Popup.BACK_INVEN);
					break;
				case UI_ItemGrid_Desc_Button.ButtonType.Select:
					switch (cur_forge_type)
					{
						case (int)GAME_DEFINE.SMITH_TYPE.ENCHANT:
							{
								if (target_item.GetDescType() == (int)GAME_DEFINE.ITEM.DESC_EQUIP)
								{
									// An equipment material triggers a warning when it is of a
									// higher grade than the base item and its season is not older.
									// It also triggers one when the grade is the same, the season
									// is not older and the quality is higher. For example, a base
									// of grade 3, season 2 with a material of grade 4, season 2
									// shows the warning.
									if ((UI_Enchant.instance.equip_slot.game_item.GetGrade() < target_item.GetGrade() &&
										UI_Enchant.instance.equip_slot.game_item.GetSeasonId() <= target_item.GetSeasonId()))
									{
										UI_Popup.Spawn_WarningEnchantItemGrade(target_item);
									}
									else if((UI_Enchant.instance.equip_slot.game_item.GetGrade() == target_item.GetGrade() &&
										UI_Enchant.instance.equip_slot.game_item.GetSeasonId() <= target_item.GetSeasonId()) &&
										UI_Enchant.instance.equip_slot.game_item.GetQuality() < target_item.GetQuality())
									{
										UI_Popup.Spawn_WarningEnchantItemGrade(target_item);
									}
									else
									{
										UI_Enchant.instance.SetMaterialItem(target_item);
									}
								}
								else if(target_item.GetDescType() == (int)GAME_DEFINE.ITEM.DESC_ETC)
								{
									UI_Enchant.instance.SetMaterialItem(target_item);
								}
								else if( target_item.GetDescType() == (int)GAME_DEFINE.ITEM.DESC_SOCKET)
								{
									// A socket-type material triggers a warning only when its
									// season is newer than the base equipment's season.
									if(UI_Enchant.instance.equip_slot.game_item.GetSeasonId() < target_item.GetSeasonId())
									{
										UI_Popup.Spawn_WarningEnchantItemGrade(target_item);
									}
									else
									{
										UI_Enchant.instance.SetMaterialItem(target_item);
									}
								}

								break;
							}
						case (int)GAME_DEFINE.SMITH_TYPE.SOCKET:
							// change or equip socket stone
							if (target_item.GetItemType() == (int)GAME_DEFINE.ITEM_TYPE.ENCHANT_STONE)
							{
								// An enchant stone becomes enchant material only when the enchant
								// panel is open in EnchantStone mode. Otherwise it goes to the
								// socket-work panel, which asks for confirmation through a change
								// popup if a stone is already attached.
								if(UI_Enchant.instance.gameObject.activeSelf && UI_Enchant.instance.GetEnchantType() == UI_Enchant.Enchant_Type.EnchantStone)
								{
									if(UI_Enchant.instance.equip_slot.game_item.GetSeasonId() < target_item.GetSeasonId())
									{
										UI_Popup.Spawn_WarningEnchantItemGrade(target_item);
									}
									else
									{
										UI_Enchant.instance.SetMaterialItem(target_item);
									}
								}
								else
								{
									if (UI_SocketWork.instance.IsAttachSocketStone())
									{
										UI_Popup_ChangeStone.Spawn_ChangeSocketStone(target_item);
									}
									else
									{
										UI_SocketWork.instance.SetSocketStone(target_item);
									}
								}
							}
							break;
						case (int)GAME_DEFINE.SMITH_TYPE.CHANGE_OPTION:
							if (target_item.GetItemType() == (int)GAME_DEFINE.ITEM_TYPE.ADD_OPTION_SCROLL)
							{
								UI_Enchant.instance.SetSocketStone(target_item);
							}
							break;
						case 3:
							break;
						case 4:
							if (target_item.GetDescType() == (int)GAME_DEFINE.ITEM.DESC_EQUIP)
							{
								UI_Decompose.instance.SetEquipmentItem(target_item);
							}
							break;
					}
					break;
				case UI_ItemGrid_Desc_Button.ButtonType.Storage:
					{
						// The request fills the result dictionary, and nothing in this method
						// reads it beyond the "ok" comparison.
						TelteLor.MiniJSON.JsonDic result = new TelteLor.MiniJSON.JsonDic();
						yield return GarriNexSandBox.instance.StoreItemReq(target_item.ItemUid, result);
						if (result.GetString("result") == "ok")
						{
						}
						break;
					}
				case UI_ItemGrid_Desc_Button.ButtonType.Use:
					{
						TelteLor.MiniJSON.JsonDic result = new TelteLor.MiniJSON.JsonDic();
						// The item_time patch flag chooses between the two potion request calls.
						if (VersionConfig.IsPatchApplied("item_time"))
						{
							yield return GarriNexSandBox.instance.UsePotionV1Req(target_item.ItemUid, result);
						}
						else
						{
							yield return GarriNexSandBox.instance.UsePotionReq(target_item.ItemUid, result);
						}
						if (result.GetString("result") == "ok")
						{
						}
						break;
					}
				case UI_ItemGrid_Desc_Button.ButtonType.Open:
					{
						TelteLor.MiniJSON.JsonDic request_result = new TelteLor.MiniJSON.JsonDic();
						long key_item_uid = -1;

						// A normal-grade chest is opened with key uid 0. Any other grade needs the
						// first mission ticket whose property value equals the chest grade. If no
						// ticket matches, key_item_uid stays -1 and the coroutine stops without
						// sending a request.
						if (target_item.GetGrade() == (int)GAME_DEFINE.ITEM_GRADE.NORMAL)
						{
							key_item_uid = 0;
						}
						else
						{
							GameItem[] key_items = cur_inventory.GetItemListByType((short)GAME_DEFINE.ITEM_TYPE.MISSION_TICKET);
							foreach (GameItem gi in key_items)
							{
								if (target_item.GetGrade() == gi.GetPropertyValue())
								{
									key_item_uid = gi.ItemUid;
									break;
								}
							}
						}

						if (key_item_uid == -1)
						{
							yield break;
						}

						yield return GarriNexSandBox.instance.OpenChestReq(target_item.ItemUid, key_item_uid, request_result);

						if (request_result.GetString("result") == "ok")
						{
							// Only the first entry of "_items" is parsed and shown in the
							// open-chest panel. Its season id picks how that panel is shown.
							List<object> items = request_result.GetArray("_items");
							GameItem gi_loot_in_chest = new GameItem();
							gi_loot_in_chest.Parse((TelteLor.MiniJSON.JsonDic)items[0]);

							UI_OpenChest.instance.Show(gi_loot_in_chest.GetSeasonId());
							UI_OpenChest.instance.SetItem(gi_loot_in_chest);
						}
						break;
					}
				case UI_ItemGrid_Desc_Button.ButtonType.SocketStone:
					UI_MakeSocketStone.instance.Show ();
					UI_MakeSocketStone.instance.SetMatrialItem(target_item);
					SetItemForgeBoxType ((int)GAME_DEFINE.SMITH_TYPE.SOCKET);
					break;
				case UI_ItemGrid_Desc_Button.ButtonType.Sell:
					// Items that cannot be stacked are sold through the single-item sell popup.
					// Stackable items first ask for a count.
					if( target_item.IsStackable() == false )
					{
						UI_Popup_Buy.Spawn_SellEquipItem(target_item);
					}
					else
					{
						UI_Popup_StackCount.instance.Show(target_item);
					}
					break;
			}
		}

		public int Get_UI_InventoryRevisionID()
		{
			return (revision_id);
		}

		// 이하 팝업용 함수
		public void SetActivate_OnlyThisType(int item_type, int item_grade)
		{
			// Clears any deactivate list, so this type and grade filter takes effect. Because the
			// rebuild drops the selection, the previous selection is restored afterwards through
			// the base handler, which skips this class's button updates.
			deactivate_item_types.Clear ();

			activate_item_type = item_type;
			activate_item_grade = item_grade;
			activate_set_id = -1;

			if (selected_item_slot != null && selected_item_slot.game_item != null)
			{
				long cached_item_uid = selected_item_slot.game_item.ItemUid;

				RefreshItemBox ();

				foreach (UI_ItemSlot slot in slots)
				{
					if (slot.game_item != null && slot.game_item.ItemUid == cached_item_uid)
					{
						base.OnSlotSelChanged(slot);
						break;
					}
				}
			}
			else
			{
				RefreshItemBox();
			}
		}

		public void SetActivate_OnlyEnchantedItem_n_SetID(int set_id, int item_type)
		{
			deactivate_item_types.Clear ();

			// Grade is reset to 0, so builders that compare grades will only enable grade-0 items
			// of this type. activate_set_id is stored but not read by any builder in this class.
			activate_item_type  = item_type;
			activate_item_grade = 0;
			activate_set_id 	= set_id;

			if (selected_item_slot != null && selected_item_slot.game_item != null)
			{
				long cached_item_uid = selected_item_slot.game_item.ItemUid;

				RefreshItemBox ();

				foreach (UI_ItemSlot slot in slots)
				{
					if (slot.game_item != null && slot.game_item.ItemUid == cached_item_uid)
					{
						base.OnSlotSelChanged(slot);
						break;
					}
				}
			}
			else
			{
				RefreshItemBox();
			}
		}

		public void SetDeactivate_ThisTypes(List<int> type_list)
		{
			// The current list is cleared and then replaced by the caller's list itself. The field
			// and the caller's list are then the same object, so later Clear calls here, such as
			// in ShowItemAboutSmith, empty the caller's list too.
			deactivate_item_types.Clear();
			deactivate_item_types = type_list;

			activate_set_id = -1;

			RefreshItemBox();
		}

		public void ShowSlotitemOpValue(long item_uid, bool bShow)
		{
			// Only the first slot with the uid is changed. Showing the value unlocks revisions and
			// forces a redraw. Hiding it locks revisions, so Check_n_Refresh leaves the grid
			// unchanged until the value is shown again.
			if(slots != null)
			{
				for (int i = 0; i < slots.Length; ++i)
				{
					if(slots[i].game_item != null && slots[i].game_item.ItemUid == item_uid)
					{
						slots[i].op_value.gameObject.SetActive(bShow);
						if(bShow)
						{
							revision_lock = false;
							revision_id = -1;
						}
						else
						{
							revision_lock = true;
						}
						
						break;
					}
				}
			}
		}

		public override void OnSlotSelChanged (UI_ItemSlot new_slot)
		{
			// The base selection logic runs first. A null slot clears the selection and leaves all
			// the smith buttons as they were.
			base.OnSlotSelChanged (new_slot);

			if (new_slot == null)
				return;
			
			// An item already at its maximum enchant level greys out both enchant buttons and the
			// socket panel's enchant-stone button, and they are re-enabled otherwise.
			if(new_slot.game_item.EnchantedLevel == new_slot.game_item.MaxEnchantableLevel)
			{
				// enchant 버튼 for tutorial
				btn_enchant.enabled = false;
				frame_btn_enchant.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
				desc_socket.btn_enchant_stone.btn_enable = false;
				desc_socket.frame_enchant_stone.SetShader(Shader.Find("DSCommon/UI/Grayscale"));

				// enchant 버튼 for tutorial
				btn_enchant_new.enabled = false;
				frame_btn_enchant_new.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
			}
			else
			{
				// enchant 버튼 for tutorial
				btn_enchant.enabled = true;
				frame_btn_enchant.SetShader(Shader.Find("DSCommon/UI/Basic"));
				desc_socket.btn_enchant_stone.btn_enable = true;
				desc_socket.frame_enchant_stone.SetShader(Shader.Find("DSCommon/UI/Basic"));

				// enchant 버튼 for tutorial
				btn_enchant_new.enabled = true;
				frame_btn_enchant_new.SetShader(Shader.Find("DSCommon/UI/Basic"));
			}

			// For an item the character's class can equip, reforge is disabled and socket
			// management is enabled. For one it cannot equip, reforge is enabled and socket
			// management is greyed out but still visible.
			if(new_slot.game_item.CanEquip(cur_character.Class))
			{
				btn_reforge.enabled = false;
				btn_reforge_new.gameObject.SetActive(false);
				btn_manage_socket.gameObject.SetActive(true);

				btn_manage_socket.btn_enable = true;
				frame_btn_manage_socket.SetShader(Shader.Find("DSCommon/UI/Basic"));
			}
			else
			{
				// reforge 버튼 for tutorial
				btn_reforge.enabled = true;
				frame_btn_reforge.SetShader(Shader.Find("DSCommon/UI/Basic"));
				btn_reforge_new.gameObject.SetActive(false);

				// socket 버튼 for tutorial
				btn_manage_socket.gameObject.SetActive(true);
				btn_manage_socket.btn_enable = false;
				frame_btn_manage_socket.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
			}

			Dictionary<short, GameItem> equips_info = cur_equip.GetEquips();
			// Sell and decompose are disabled when the decomposition function is not yet open,
			// when the item is currently equipped, or when its grade is at most NORMAL.
			if (UserGameFunction.instance.IsFuncOpend(UserGameFunction.GameFunc.GameFunc_DecompositionEquip) == false ||
				equips_info.ContainsValue(new_slot.game_item) ||
				new_slot.game_item.GetGrade() <= (int)GAME_DEFINE.ITEM_GRADE.NORMAL)
			{
				frame_btn_sell.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
				btn_sell.btn_enable = false;
				frame_btn_decompose.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
				btn_decompose.btn_enable = false;
			}
			else
			{
				frame_btn_sell.SetShader(Shader.Find("DSCommon/UI/Basic"));
				btn_sell.btn_enable = true;
				frame_btn_decompose.SetShader(Shader.Find("DSCommon/UI/Basic"));
				btn_decompose.btn_enable = true;
			}
			// The socket button reads "change" when the first socket is open and already holds a
			// stone, and "equip" otherwise.
			if (new_slot.game_item.IsOpenSocketSlot() == true && new_slot.game_item.GetAttachmentItem((int)FieldDefine.PC_ELEMENT.EQUIP_ELEM_SOCKET_1) != null)
			{
				txt_btn_socket.SetText(MultiLangTable.GetString("SMITH_CHANGE_STONE"));
			}
			else
			{
				txt_btn_socket.SetText(MultiLangTable.GetString("SMITH_EQUIP_STONE"));
			}

			if(cur_forge_type == (int)GAME_DEFINE.SMITH_TYPE.NONE)
			{
				desc_equip.ShowSmithMenu(true);
			}
		}

		public bool AddSelectedItem (long item_uid)
		{
			// Duplicates are refused: the method returns false and the list is left unchanged when
			// the uid is already present.
			if (list_select_item.Contains (item_uid) == false) 
			{
				list_select_item.Add (item_uid);
				return (true);
			} else
			{
				return(false);
			}
		}

		public void DelSelectedItem (long item_uid)
		{
			if( list_select_item.Contains(item_uid) == true )
			{
				list_select_item.Remove(item_uid);
			}
		}

		public void ClearSelectedItem()
		{
			// Also clears the display snapshot, so the next reforge list falls back to the whole
			// inventory.
			list_select_item.Clear();
			list_display_item.Clear();
		}

		public bool IsSelectedItem (long item_uid)
		{
			return (list_select_item.Contains (item_uid));
		}

		public void SetRevisonLock( bool b )
		{
			revision_lock = b;
		}

		public void SetDisplayItemList()
		{
			// Copies the items of the current non-empty slots in slot order. ShowItemAboutReForge
			// reads this snapshot in place of the whole inventory.
			list_display_item.Clear();

			foreach( UI_ItemSlot v in slots )
			{
				if( v.game_item != null )
					list_display_item.Add( v.game_item );
			}
		}
		
		public GameItem[] GetDisplayItemList()
		{
			return list_display_item.ToArray();
		}

		public void SetSlotReserve( long item_uid, bool reserve)
		{
			// The foreach casts each slot to UI_ForgeItemSlot, so every slot built by this grid
			// must be of that type, or the cast throws InvalidCastException.
			foreach(UI_ForgeItemSlot slot in slots)
			{
				if(slot.game_item != null && slot.game_item.ItemUid == item_uid)
				{
					slot.SetSlotReserve(reserve);
					break;
				}
			}
		}

		public UI_ForgeItemSlot FindItemSlot(long item_uid)
		{
			// Returns the first slot holding the uid, or null if no slot holds it.
			foreach(UI_ForgeItemSlot slot in slots)
			{
				if(slot != null && slot.game_item != null && slot.game_item.ItemUid == item_uid)
				{
					return slot;
				}
			}

			return null;
		}

		public class CompareEquipForSlot : IComparer<GameItem>
		{
			/// <summary>
			/// Orders equipment by the slot order in dic_sort_equip, then by name. Both item types
			/// must be keys of that dictionary.
			/// </summary>
			public int Compare(GameItem a, GameItem b)
			{
				if(UI_ForgeItemBox.instance.dic_sort_equip[a.GetItemType()] < UI_ForgeItemBox.instance.dic_sort_equip[b.GetItemType()]) { return -1; }
				if(UI_ForgeItemBox.instance.dic_sort_equip[a.GetItemType()] > UI_ForgeItemBox.instance.dic_sort_equip[b.GetItemType()]) { return 1; }

				return string.Compare( a.GetName(), b.GetName() );
			}
		}

		public class CompareEquipForViewReverse : IComparer<GameItem>
		{
			public int Compare(GameItem a, GameItem b)
			{
				// Sorts by desc type, season, grade and quality in ascending order, then by item
				// type, ref sub_type and available class in descending order, then by enchant
				// level in ascending order. It falls back to slot order only when both types are
				// in dic_sort_equip, and returns 0 for a full tie.
				if (a.GetDescType() < b.GetDescType()) { return -1; }
				if (a.GetDescType() > b.GetDescType()) { return 1; }

				if (a.GetSeasonId() < b.GetSeasonId()) { return -1; }
				if (a.GetSeasonId() > b.GetSeasonId()) { return 1; }

				if(a.GetGrade() < b.GetGrade()) { return -1; }
				if(a.GetGrade() > b.GetGrade()) { return 1; }

				if(a.GetQuality() < b.GetQuality()) { return -1; }
				if(a.GetQuality() > b.GetQuality()) { return 1; }

				if(a.GetItemType() > b.GetItemType()) { return -1; }
				if(a.GetItemType() < b.GetItemType()) { return 1; }

				if(a.GetRefItem().sub_type > b.GetRefItem().sub_type) { return -1; }
				if(a.GetRefItem().sub_type < b.GetRefItem().sub_type) { return 1; }

				if(a.GetRefItem().available_class > b.GetRefItem().available_class) { return -1; }
				if(a.GetRefItem().available_class < b.GetRefItem().available_class) { return 1; }

				if(a.EnchantedLevel < b.EnchantedLevel) { return -1; }
				if(a.EnchantedLevel > b.EnchantedLevel) { return 1; }

				if ((UI_ForgeItemBox.instance.dic_sort_equip.ContainsKey(a.GetItemType()) && UI_ForgeItemBox.instance.dic_sort_equip.ContainsKey(b.GetItemType())))
				{
					if(UI_ForgeItemBox.instance.dic_sort_equip[a.GetItemType()] < UI_ForgeItemBox.instance.dic_sort_equip[b.GetItemType()]) { return -1; }
					if(UI_ForgeItemBox.instance.dic_sort_equip[a.GetItemType()] > UI_ForgeItemBox.instance.dic_sort_equip[b.GetItemType()]) { return 1; }				
				}

				return 0;
			}
		}
	}
}
