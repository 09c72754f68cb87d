/*
 * Builds and drives a scrollable grid of slots that show the user's guardians, stones and runes,
 * filtered by the current UI_GuardianBox show type. Each Update calls Check_n_Refresh. It compares
 * the guardian slot object and its revision counter with the cached ones, and on a change it
 * returns the rows to the pool and rebuilds them in RefreshGuardian. Touch handling pairs
 * OnTouchDown and OnTouchUp with Process_ItemClick to pick a slot. Selecting a slot moves the
 * highlight sprite, attaches the shared description panel under that slot's row, and notifies
 * parent_obj through SendMessage. The flat slots array built by a refresh is the shared state that
 * every lookup and state-refresh method scans.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using TelteLor;
using TelteLor.Scene;
using GarriNex;
using GarriNex.SandBox;
using UnityEngine;
using GarriNex.Popup;

namespace GarriNex.MainUI
{
    public class UI_Guardian_Board : TelteLor.UI.ScrollBoardControl
    {
        /// <summary>
        /// Template rows cloned through the pool for each rebuild; RefreshGuardian hides them, so
        /// only spawned copies are shown.
        /// </summary>
        public UI_Guardian_Row row_source;
        public UI_Guardian_Row row_source_addslot;
        /// <summary>
        /// A single description panel that is moved from row to row as the selection changes.
        /// </summary>
        public UI_Guardian_Desc desc;
        public Transform effect_root;
        public GameObject parent_obj;

        /// <summary>
        /// Used as the divisor when turning an item count into a row count, for example 12 items /
        /// 5 = 2.4, rounded up to 3 rows.
        /// </summary>
        public int row_item_count = 5;

        /// <summary>
        /// Highlight sprite that is re-parented under whichever slot was last tapped.
        /// </summary>
        public TelteLor.UI.MeshSprite ms_select_slot;

        protected UI_Guardian_Item selected_guardian_item;
        protected UI_Guardian_Row selected_row;
        /// <summary>
        /// Slot currently shown as pressed, so that the next touch down or up can release it.
        /// </summary>
        protected UI_Guardian_Item down_item;

        /// <summary>
        /// Cached guardian slot object and the revision last drawn from it; -1 means no revision
        /// has been drawn, which forces a rebuild on the next check.
        /// </summary>
        private UserGuardianSlot cur_guardians;
        private int active_revision_id = -1;

        /// <summary>
        /// Every slot of every spawned row, in row order; it is filled only by RefreshGuardian.
        /// </summary>
        private UI_Guardian_Item[] slots;

        /// <summary>
        /// Slots flagged as reserved, kept without duplicates by AddReserveItem.
        /// </summary>
        private List<UI_Guardian_Item> list_reserve_item = new List<UI_Guardian_Item>();
        /// <summary>
        /// Guardians whose slots RefreshSlotItemState draws as disabled, unless the slot is
        /// reserved.
        /// </summary>
        private List<Guardian> list_inactivate_item = new List<Guardian>();

        // 条件一括指定のロックとする設定値
        private bool refresh_lock = false;

        /// <summary>
        /// Presses the slot whose collider equals col_start, releasing any slot still pressed from
        /// an earlier touch first.
        /// </summary>
        protected override void OnTouchDown()
        {
            if (items == null)
            {
                return;
            }
            // A touch starting outside the clipper's visible area is ignored, so rows scrolled out
            // of view cannot be pressed.
            if (!clipper.IsTouchInside(first_touch))
            {
                return;
            }
            if (down_item != null)
            {
                down_item.OnUp();
                down_item = null;
            }
            // Scans every row's slots for the collider hit at touch start; the outer break stops
            // the scan after the first match.
            foreach (UI_Guardian_Row row in items)
            {
                foreach (UI_Guardian_Item slot in row.slots)
                {
                    if (slot.col == col_start)
                    {
                        slot.OnDown();
                        down_item = slot;
                        break;
                    }
                }
                if (down_item != null)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Releases the pressed slot, if any, when the touch ends.
        /// </summary>
        protected override void OnTouchUp()
        {
            if (down_item != null)
            {
                down_item.OnUp();
                down_item = null;
            }
        }

        /// <summary>
        /// Treats a tap as a click only when the collider under the release point is the same one
        /// hit at touch start, so a drag that ends on another slot does nothing.
        /// </summary>
        protected override void Process_ItemClick(TelteLor.TouchData touch)
        {
            if (items == null)
            {
                return;
            }
            if (!clipper.IsTouchInside(touch))
            {
                return;
            }
            Collider c = TelteLor.InputModule.HitCollider(touch.pos);
            if (col_start == null || c != col_start)
            {
                return;
            }
            UI_Guardian_Item slot = null;
            foreach (UI_Guardian_Row row in items)
            {
                foreach (UI_Guardian_Item i in row.slots)
                {
                    if (i.col == c)
                    {
                        slot = i;
                        break;
                    }
                }
                if (slot != null)
                {
                    break;
                }
            }
            // Tapping a new slot selects it, and tapping the selected slot again clears the
            // selection.
            if (slot != null)
            {
                if (slot != selected_guardian_item)
                {
                    OnSlotSelChanged(slot);
                }
                else
                {
                    OnSameSlotSelClicked();
                }
            }
        }

        /// <summary>
        /// Spawns a pooled copy of row_source, parents it under scroll_root and sets its owner to
        /// this board. OnSlotSelChanged later reads the row back through the slot's owner.
        /// </summary>
        UI_Guardian_Row MakeNewRow()
        {
            GameObject row = TelteLor.Scene.Pool.Spawn(row_source.transform).gameObject;
            row.gameObject.SetActive(true);
            ChildAttachData.AttachToParent(scroll_root, row);
            UI_Guardian_Row row_con = (UI_Guardian_Row)row.GetComponent(typeof(UI_Guardian_Row));
            row_con.owner = this;
            return row_con;
        }

        /// <summary>
        /// Same as MakeNewRow, but clones the add-slot row template instead.
        /// </summary>
        UI_Guardian_Row MakeNewRowAddType()
        {
            GameObject row = TelteLor.Scene.Pool.Spawn(row_source_addslot.transform).gameObject;
            row.gameObject.SetActive(true);
            ChildAttachData.AttachToParent(scroll_root, row);
            UI_Guardian_Row row_con = (UI_Guardian_Row)row.GetComponent(typeof(UI_Guardian_Row));
            row_con.owner = this;
            return row_con;
        }
        public TelteLor.UI.ScrollBoardItem GetForceScrollItem()
        {
            return force_scroll_to_item;
        }
        /// <summary>
        /// Makes the next rearrange scroll so that the given row is at the top, then rearranges at
        /// once.
        /// </summary>
        public void SetForceScrollToTop(UI_Guardian_Row row)
        {
            force_scroll_to_item = row;
            force_scroll_to_top = true;
            RearrangeNow();
        }
        /// <summary>
        /// Moves the highlight under the tapped slot before anything else, so add slots and locked
        /// slots are also highlighted. Those two kinds stop early: an add slot opens the
        /// slot-expansion purchase popup, and a locked slot leaves the current selection and
        /// description as they are.
        /// </summary>
        public virtual void OnSlotSelChanged(UI_Guardian_Item new_slot)
        {
            new_slot.select = ms_select_slot;
            ms_select_slot.transform.parent = new_slot.transform;
            ms_select_slot.transform.localPosition = Vector3.zero;

            // 追加スロットの場合は移行の処理は不要
            if (new_slot.IsAddSlot() == true)
            {
                OnClickAddSlot();
                return;
            }
            // ロック中の場合は移行の処理は不要
            if (new_slot.IsLocked() == true)
            {
                return;
            }
            
            // Clears the old selection first, so only one slot is selected and only one row holds
            // the description.
            if (selected_guardian_item != null)
            {
                selected_guardian_item.OnDeselected();
            }
            if (selected_row != null)
            {
                selected_row.DetachDesc();
            }
            if (desc != null)
            {
                HideItem(desc.transform);
            }
            new_slot.OnSelected();

            selected_guardian_item = new_slot;
            // selected_item in the base class and selected_row both point at the slot's owning
            // row, which the scroll layout uses to place the description.
            selected_item = selected_row = new_slot.owner;

            desc.Reset();
            desc.Setup(new_slot);
            selected_row.AttachDesc(desc);
            force_scroll_to_item = selected_row;
            // Slots without a guardian, such as stones, runes or empty slots, scroll their row to
            // the top; guardian slots do not force that.
            if (new_slot.GetGuardian() == null)
            {
                force_scroll_to_top = true;
            }
            else
            {
                force_scroll_to_top = false;
            }
            desc.SetFadeOut();
            desc.FadeIn();

            // Runs the clipper setup again over scroll_root now that the description sits under
            // the selected row.
            TelteLor.UI.Clipper.Setup_R(scroll_root.gameObject, clipper);

            if (parent_obj != null)
            {
                parent_obj.SendMessage("OnSelectedGuardianSlot", new_slot);
            }
        }

        /// <summary>
        /// Turns the selection off: the highlight is hidden and parked under scroll_root, the
        /// description is detached, and the row is scrolled to the top. parent_obj is notified only
        /// when there was a selection.
        /// </summary>
        public virtual void OnSameSlotSelClicked()
        {
            ms_select_slot.transform.parent = scroll_root.transform;
            ms_select_slot.transform.localPosition = Vector3.zero;
            ms_select_slot.gameObject.SetActive(false);

            if (selected_item != null)
            {
                HideItem(desc.transform);
                selected_row.DetachDesc();
                force_scroll_to_item = selected_row;
                force_scroll_to_top = true;
                selected_guardian_item.OnDeselected();
                selected_guardian_item = null;
                selected_item = selected_row = null;
                if (parent_obj != null)
                {
                    parent_obj.SendMessage("OnSameSlotSelClicked");
                }     
            }
        }

        /// <summary>
        /// Returns every spawned row to the pool and clears the press and selection references,
        /// because those slots no longer belong to the board.
        /// </summary>
        public override void RemoveAllItems()
        {
            if (items != null)
            {
                foreach (TelteLor.UI.ScrollBoardItem i in items)
                {
                    TelteLor.Scene.Pool.Despawn(i.transform);
                }
                items = null;
                // PostBuildItemList runs with items set to null so the base board can lay out an
                // empty list.
                PostBuildItemList();
            }
            selected_row = null;
            selected_guardian_item = null;
            down_item = null;
        }

        /// <summary>
        /// Sets up the clipper again when the board is shown, then rebuilds it if the guardian data
        /// has changed since the last draw.
        /// </summary>
        public virtual void OnShow()
        {
            if (scroll_root != null && clipper != null)
            {
                TelteLor.UI.Clipper.Setup_R(scroll_root.gameObject, clipper);
            }
            Check_n_Refresh();
        }

        public override void Update()
        {
            base.Update();
            Check_n_Refresh();
        }

        // 強制的にリフレッシュを止める
        public void SetRefreshLock( bool b )
        {
            refresh_lock = b;
        }

        /// <summary>
        /// Rebuilds at most once per revision change. For example, if revision goes from 7 to 8,
        /// then active_revision_id becomes 8 and RefreshGuardian runs, and later frames at revision
        /// 8 skip it. While refresh_lock is set, or before a character model exists, nothing is
        /// checked.
        /// </summary>
        public virtual void Check_n_Refresh()
        {
            if (refresh_lock == true)
            {
                return;
            }

            if (MainControl.instance.GetCharModel() == null)
            {
                return;
            }
            // A different UserGuardianSlot object resets the revision to -1, so the new object is
            // always drawn, even if it shares the old object's revision number.
            if (cur_guardians != GarriNexSandBox.instance.GetGameUserInfo().GetUserGuardianSlot())
            {
                cur_guardians = GarriNexSandBox.instance.GetGameUserInfo().GetUserGuardianSlot();
                active_revision_id = -1;
            }
			
			if (active_revision_id != cur_guardians.revision)
            {
                // The revision is stored before the rebuild, so a rebuild that fails part way is
                // not retried on later frames.
                active_revision_id = cur_guardians.revision;
                RefreshGuardian();
                // Registered and local-setting markers are only refreshed while the inventory or
                // PvP screen is visible.
                if (UI_Inventory.IsVisible() || UI_PvP.IsVisible())
                {
                    RefreshRegisteredState();
                    RefreshLocalRegisteredState();
                }
            }
        }
		
		/// <summary>
		/// リバイジョンのみを最新のバージョンに更新するだけの関数
		/// </summary>
        public void CheckOnlyRevision()
		{
			// Marks the current revision as drawn without rebuilding; cur_guardians must already
			// have been set by Check_n_Refresh.
			if (active_revision_id != cur_guardians.revision)
			{
                active_revision_id = cur_guardians.revision;
			}
		}

        /// <summary>
        /// Sets the bottom-scroll flag only for this one rearrange, then clears it; smooth_scroll
        /// stays on afterwards.
        /// </summary>
        public void SetForceScrollBottom()
        {
            force_scroll_to_bottom = true;
            smooth_scroll = true;
            RearrangeNow();
            force_scroll_to_bottom = false;
        }

        /// <summary>
        /// Forces Check_n_Refresh to rebuild on its next call.
        /// </summary>
        public void ResetRevision()
        {
            active_revision_id = -1;
        }

        // 他画面でガーディアンリストに影響を与える処理を実行し、fwdへのPostが発生しない場合に
        // この関数を使用して、このコンポーネント上の差分検出カウンタを更新する。
        // 差分カウンタが合わないと表示ゴースティングが発生する可能性があることに注意。
        public void UpdateRevisionImmediately()
        {
            if (cur_guardians != null)
            {
                active_revision_id = cur_guardians.revision;
            }
        }

        /// <summary>
        /// Rebuilds every row. It hides the template objects, returns the old rows to the pool, and
        /// builds the guardian list with deck entries moved to the front. It then filters
        /// guardians, stones and runes by show type, spawns enough rows, and fills the slots in
        /// order. Slots left over are cleared or hidden. The method finishes by updating the
        /// inventory slot counter and auto-selecting a target guardian where the mode has one.
        /// </summary>
        public void RefreshGuardian()
        {
            if (row_source_addslot != null)
            {
                HideItem(new Component[] { row_source, row_source_addslot, desc });
            }
            else
            {
                HideItem(new Component[] { row_source, desc });
            }
            
            RemoveAllItems();

            PlayerCharacter ch = MainControl.instance.GetCharModel().char_data;
            if (ch == null)
                return;
            List<UI_Guardian_Row> new_rows = new List<UI_Guardian_Row>();
            List<UI_Guardian_Item> new_slots = new List<UI_Guardian_Item>();
			
            List<Guardian> list_guardians = null;
            // The Enchant mode starts from the material display list; every other mode uses the
            // normal display list.
            if (UI_GuardianBox.instance.GetCurShowType() == UI_GuardianBox.ShowType.Enchant)
            {
                list_guardians = GarriNexSandBox.instance.GetGameUserInfo().GetUserGuardianSlot().GetMatDisplayList();
            }
            else
            {
                list_guardians = GarriNexSandBox.instance.GetGameUserInfo().GetUserGuardianSlot().GetDisplayList();
            }
            // Moves deck entries 6, 5 and 4 to the front, each inserted at index 0, which leaves
            // them in order 4, 5, 6. For example, a list [A, B, C] with deck[4]=X and deck[6]=Z
            // becomes [X, Z, A, B, C]. The deck array must have at least seven entries, and a zero
            // uid means the position is empty.
            long[] list_deck = ch.GetSkillSelected().GetDeck().ToArray();
            for (int i = 6; i > 3; i--)
            {
                if (list_deck[i] != 0)
                {
                    Guardian gd = GarriNexSandBox.instance.GetGameUserInfo().GetUserGuardianSlot().FindByUid(list_deck[i]);
                    list_guardians.Remove(gd);
                    list_guardians.Insert(0, gd);
                }
            }
			
            Guardian[] guardians = list_guardians.ToArray();
            int item_count = guardians.Length;
            GameItem[] guardian_stones = null;
            GameItem[] runes = null;
            
            UI_GuardianBox.ShowType show_guardian_type = UI_GuardianBox.instance.GetCurShowType();
            switch (show_guardian_type)
            {
                // Stones and runes are added only in the Menu mode, and only when the parent is
                // the object named UI_GuardianBox.
                case UI_GuardianBox.ShowType.Menu:
                {
                    if (parent_obj != null && parent_obj.name == "UI_GuardianBox")
                    {
                        List<short> list_type = new List<short>();
                        list_type.Add(StaticDataType.ItemType.GUARDIAN_SUMMON_STONE_COMMON);
                        list_type.Add(StaticDataType.ItemType.GUARDIAN_SUMMON_STONE_TK);
                        list_type.Add(StaticDataType.ItemType.GUARDIAN_SUMMON_STONE_SP);
                        list_type.Add(StaticDataType.ItemType.JEWELRY_GRID_SUMMON);
                        list_type.Add(StaticDataType.ItemType.JEWELRY_GRID);
                        guardian_stones = ch.GetInventory().GetItemListByType(list_type);
                        item_count += guardian_stones.Length;
                        runes = ch.GetInventory().GetItemListByType((short)ItemType.RUNE);
                        item_count += runes.Length;
                    }
                    break;
                }
                // Material candidates for enchanting are the guardians that are neither in the
                // selected skill deck nor the target itself. If the target cannot be enchanted, no
                // guardians are listed. Grow stones are added only when CanGarrinexBy allows it
                // for the target.
                case UI_GuardianBox.ShowType.Enchant:
                {            
                    List<Guardian> list = new List<Guardian>();
                    Guardian target = UI_GuardianEnchant.instance.GetTargetGuardian();
                    if (Guardian.CanEnchant(target))
                    {
                        foreach (var g in guardians)
                        {
                            if (!ch.GetSkillSelected().IsSelectedSkillId(g.GuardianUid) && target.GuardianUid != g.GuardianUid)
                            {
                                list.Add(g);
                            }
                        }
                        guardians = list.ToArray();
                        item_count = guardians.Length;
                    }
                    else
                    {
                        guardians = null;
                        item_count = 0;
                    }
                    
                    if (Guardian.CanGarrinexBy(target) == true)
                    {
                        guardian_stones = ch.GetInventory().GetItemListByType((short)ItemType.GROW_STONE);
                        item_count += guardian_stones.Length;
                    }
                    break;
                }
                // Fusion candidates must be at max level and max enchant level, share the target's
                // grade, and be neither the target nor in the deck.
                case UI_GuardianBox.ShowType.Fusion:
                {
                    List<Guardian> list = new List<Guardian>();
                    Guardian target = null;
                    target = UI_GuardianFusion.instance.GetTargetGuardian();
                    foreach (var g in guardians)
                    {
                        if (!ch.GetSkillSelected().IsSelectedSkillId(g.GuardianUid) && g.Level == g.MaxLevel && g.EnchantedLevel == g.MaxEnchantableLevel && target.GetGrade() == g.GetGrade() && target.GuardianUid != g.GuardianUid)
                        {
                            list.Add(g);
                        }
                    }
                    guardians = list.ToArray();
                    item_count = guardians.Length;
                    break;
                }
                // Shows only the fusion screen's target guardian.
                case UI_GuardianBox.ShowType.GrowUp:
                {
                    List<Guardian> list = new List<Guardian>();
                    Guardian target = null;
                    target = UI_GuardianFusion.instance.GetTargetGuardian();
                    list.Add(target);
                    guardians = list.ToArray();
                    item_count = guardians.Length;
                    break;
                }
                // Global builds match candidates by the target's RefId, and other builds match
                // them by grade. In the grade branch, the target falls back to the fusion screen's
                // target when the enchant screen has none.
                case UI_GuardianBox.ShowType.Transcendence:
                {
                    List<Guardian> list = new List<Guardian>();
                    Guardian target = UI_GuardianEnchant.instance.GetTargetGuardian();
                    if (AppControl.instance.IsGlobalVersion() == true)
                    {
                        foreach (var g in guardians)
                        {
                            if (!ch.GetSkillSelected().IsSelectedSkillId(g.GuardianUid) && target.GuardianUid != g.GuardianUid && target.RefId == g.RefId)
                            {
                                list.Add(g);
                            }
                        }
                    }
                    else // ここのshow_typeはGrowUpしか利用していないので改修する必要はない
                    {
                        if (UI_GuardianFusion.IsActivateInstance == true && target == null)
                        {
                            target = UI_GuardianFusion.instance.GetTargetGuardian();
                        }
                        foreach (var g in guardians)
                        {
                            if (!ch.GetSkillSelected().IsSelectedSkillId(g.GuardianUid) && target.GuardianUid != g.GuardianUid && target.GetGrade() == g.GetGrade())
                            {
                                list.Add(g);
                            }
                        }
                    }
                    guardians = list.ToArray();
                    item_count = guardians.Length;
                    break;
                }
                // The rules are the reverse of Transcendence: global builds match by grade, and
                // other builds match by RefId. Deck guardians and the target are always excluded.
                case UI_GuardianBox.ShowType.LevelExceed:
                {
                    List<Guardian> list = new List<Guardian>();
                    Guardian target = UI_GuardianEnchant.instance.GetTargetGuardian();
                    if (AppControl.instance.IsGlobalVersion() == true)
                    {
                        foreach (var g in guardians)
                        {
                            if (!ch.GetSkillSelected().IsSelectedSkillId(g.GuardianUid) && target.GuardianUid != g.GuardianUid && target.GetGrade() == g.GetGrade())
                            {
                                list.Add(g);
                            }
                        }
                    }
                    else
                    {
                        foreach (var g in guardians)
                        {
                            if (!ch.GetSkillSelected().IsSelectedSkillId(g.GuardianUid) && target.GuardianUid != g.GuardianUid && target.RefId == g.RefId)
                            {
                                list.Add(g);
                            }
                        }
                    }
                    guardians = list.ToArray();
                    item_count = guardians.Length;
                    break;
                }
                case UI_GuardianBox.ShowType.RuneMenu:
                {
                    List<Guardian> list = new List<Guardian>();
                    Guardian target = UI_GuardianBox.instance.rune_menu.target_guardian;
                    list.Add(target);
                    guardians = list.ToArray();
                    item_count = guardians.Length;
                    break;
                }
                // Candidates must have exactly the grade that the grade table lists as
                // req_guardian_grade_to_extend for the target's grade.
                case UI_GuardianBox.ShowType.RuneSocket:
                {
                    List<Guardian> list = new List<Guardian>();
                    Guardian target = UI_RuneSocket.instance.target_info.guardian;
                    int grade = target.GetGrade();
                    RefGuardianGradeInfo.RefGuardianGradeInfo_Record ref_grade = RefGuardianGradeInfo.instance.Get((byte)grade);
                    int req_grade = ref_grade.req_guardian_grade_to_extend;
                    foreach (var g in guardians)
                    {
                        if (!ch.GetSkillSelected().IsSelectedSkillId(g.GuardianUid) && target.GuardianUid != g.GuardianUid && req_grade == g.GetGrade())
                        {
                            list.Add(g);
                        }
                    }
                    guardians = list.ToArray();
                    item_count = guardians.Length;
                    break;
                }
                // Only runes are shown, ordered from low to high grade.
                case UI_GuardianBox.ShowType.RuneEquip:
                {
                    guardians = null;
                    item_count = 0;
                    runes = ch.GetInventory().GetItemListByType((short)ItemType.RUNE);
                    List<GameItem> list_sort = new List<GameItem>();
                    list_sort.AddRange(runes);
                    list_sort.Sort(new CompairItemByGrade());
                    runes = list_sort.ToArray();
                    item_count = runes.Length;
                    break;
                }
                // Lists every rune except the one being enchanted, ordered from low to high grade;
                // with no target, all runes are kept.
                case UI_GuardianBox.ShowType.RuneEnchant:
                {
                    guardians = null;
                    item_count = 0;
                    runes = ch.GetInventory().GetItemListByType((short)ItemType.RUNE);
                    GameItem target = UI_RuneEnchant.instance.GetTargetItem();
                    List<GameItem> lsit_runes = new List<GameItem>();
                    foreach (var g in runes)
                    {
                        if (target == null || g.ItemUid != target.ItemUid)
                        {
                            lsit_runes.Add(g);
                        }
                    }
                    lsit_runes.Sort(new CompairItemByGrade());
                    runes = lsit_runes.ToArray();
                    item_count = runes.Length;
                    break;
                }
            }
            
			// slot_countを表示する
			int actual_count = 0;
			bool is_inventory = false;
			// Under UI_Inventory, the height follows the owned slot capacity divided by 4 while
			// capacity exceeds the item count. For example, a capacity of 18 gives ceil(4.5) = 5
			// rows. Otherwise, the height follows the item count over row_item_count, and the same
			// formula applies to every other parent.
			if (base.gameObject.transform.parent.name == "UI_Inventory")
			{
				int maxCountGuardians = GarriNexSandBox.instance.GetGameUserInfo().GuardianSlotCount;
				int curCountGuardians = item_count;
				if (maxCountGuardians > curCountGuardians)
				{
					actual_count = Mathf.CeilToInt( (float)GarriNexSandBox.instance.GetGameUserInfo().GuardianSlotCount / 4f ); // 高さはスロット数に揃える。
				}
				else
				{
					actual_count = Mathf.CeilToInt((float)item_count / (float)row_item_count);
				}
                is_inventory = true;
			}
			else // その他はキャラ未所持にも拘らず余分なスロットは必要ない。
			{
			    actual_count = Mathf.CeilToInt((float)item_count / (float)row_item_count);
			}
			
            for (int i = 0; i < actual_count; i++)
            {
                UI_Guardian_Row new_row = MakeNewRow();
                new_slots.AddRange(new_row.slots);
                new_rows.Add(new_row);
            }
			// The inventory also gets one extra row holding the add-slot button, after the normal
			// rows; its slots are not part of slots.
			if (is_inventory == true)
			{
                new_rows.Add(MakeNewRow_AddSlot());
			}
			
            // スロット数を調整する
            slots = new_slots.ToArray();

            // j is the next free slot index. In Enchant mode, stones fill the slots before
            // guardians; in other modes they come after. Runes always come last.
            int j = 0;

            if (show_guardian_type == UI_GuardianBox.ShowType.Enchant)
            {
                if (guardian_stones != null)
                {
                    foreach (var d in guardian_stones)
                    {
                        slots[j].Setup(d);
                        j++;
                    }
                }
            }
            if ( guardians != null )
            {
                foreach (var d in guardians)
                {
                    slots[j].Setup(d);
                    j++;
                }
            }
            if (show_guardian_type != UI_GuardianBox.ShowType.Enchant )
            {
                if (guardian_stones != null)
                {
                    foreach (var d in guardian_stones)
                    {
                        slots[j].Setup(d);
                        j++;
                    }
                }
            }
            // When RuneEnchant or RuneEquip has no target, no runes are placed here, and their
            // slots fall through to the clearing loop.
            if (runes != null)
            {
                switch (UI_GuardianBox.instance.GetCurShowType())
                {
                    case UI_GuardianBox.ShowType.RuneEnchant:
                    {
                        GameItem target = UI_RuneEnchant.instance.GetTargetItem();
                        if (target != null)
                        {
                            foreach (var d in runes)
                            {
                                slots[j].Setup(d);
                                // A rune of higher grade than the rune being enchanted is shown
                                // but disabled.
                                if (d.GetGrade() > target.GetGrade())
                                {
                                    slots[j].SetSlotEnable(false);
                                }
                                j++;
                            }
                        }
                        break;
                    }
                    case UI_GuardianBox.ShowType.RuneEquip:
                    {
                        Guardian target = UI_GuardianBox.instance.rune_equip.target_guardian;
                        if (target != null)
                        {
                            // Collects the sub types of runes equipped in the target's other
                            // slots, from 1 to GetMaxEquipSlot, skipping the slot being filled. A
                            // rune is greyed out when it shares one of those sub types or needs a
                            // class other than the target's, where available_class 0 means any
                            // class.
                            List<short> list_equip = new List<short>();
                            int index = UI_GuardianBox.instance.rune_equip.selected_real_slot;
                            int max = target.GetMaxEquipSlot();
                            for (short ind = 1; ind <= max; ind++)
                            {
                                if (ind == index)
                                {
                                    continue;
                                }
                                GameItem ge = target.GetEquipedItem(ind);
                                if (ge != null)
                                {
                                    list_equip.Add(ge.GetRefItem().sub_type);
                                }
                            }
                            int guardian_type = target.GetGuardianType();
                            foreach (var d in runes)
                            {
                                slots[j].Setup(d);
                                int available_class = d.GetRefItem().available_class;
                                if (list_equip.Contains(d.GetRefItem().sub_type) == true ||
                                  (available_class != 0 && guardian_type != available_class) )
                                {
                                    slots[j].board.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
                                    slots[j].icon.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
                                }
                                else
                                {
                                    slots[j].board.SetShader(Shader.Find("DSCommon/UI/Basic"));
                                    slots[j].icon.SetShader(Shader.Find("DSCommon/UI/Basic"));
                                }
                                j++;
                            }
                        }
                        break;
                    }
                    default:
                    {
                        foreach (var d in runes)
                        {
                           slots[j].Setup(d);
                           j++;
                        }
                        break;
                    }
                }
            }
            // Unused slots are reset to empty in the inventory and hidden elsewhere.
            for (; j < slots.Length; j++)
            {
                if (is_inventory == true)
                {
                    slots[j].Init();
                }
                else
                {
                    slots[j].gameObject.SetActive(false);
                }
            }
            items = new_rows.ToArray();

			if (is_inventory == true)
			{
                UI_Inventory.instance.slot_count.gameObject.SetActive( true );
                int maxCount = GarriNexSandBox.instance.GetGameUserInfo().GuardianSlotCount;
                int current = GarriNexSandBox.instance.GetGameUserInfo().GetUserGuardianSlot().GetGuardianCount();
                // The counter turns red when the owned guardian count exceeds the slot capacity.
                if (current > maxCount)
                {
                    UI_Inventory.instance.slot_count.SetColor(Color.red);
                }
                else
                {
                    UI_Inventory.instance.slot_count.SetColor(new Color(0.83f, 0.78f, 0.78f, 1.0f));
                }
                UI_Inventory.instance.slot_count.SetText(string.Format("{0}/{1}", current, maxCount));
			}

            // Auto-selection runs after PostBuildItemList, so the selected row's description is
            // placed in the rebuilt layout.
            PostBuildItemList();
            Guardian target_g = null;
            switch (show_guardian_type)
            {
                case UI_GuardianBox.ShowType.RuneMenu:
                    target_g = UI_GuardianBox.instance.rune_menu.target_guardian;
                    break;
                case UI_GuardianBox.ShowType.GrowUp:
                    target_g = UI_GuardianFusion.instance.GetTargetGuardian();
                    break;
            }

            if (target_g != null)
            {
                PostSelectGuardian(target_g);
            }
        }

        /// <summary>
        /// Selects the first slot whose guardian has the same uid as g and stops; nothing happens
        /// if no slot matches.
        /// </summary>
        private void PostSelectGuardian(Guardian g)
        {
            UI_Guardian_Item select_slot = null;
            foreach (UI_Guardian_Row row in items)
            {
                foreach (var item in row.slots)
                {
                    if (item.GetGuardian() != null && item.GetGuardian().GuardianUid == g.GuardianUid)
                    {
                        select_slot = item;
                        OnSlotSelChanged(select_slot);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Flags every guardian in the display list as confirmed; it does nothing until a character
        /// model with character data exists.
        /// </summary>
        public void ConfirmGuardians()
        {
            if (MainControl.instance.GetCharModel() == null)
                return;

            PlayerCharacter ch = MainControl.instance.GetCharModel().char_data;
            if (ch == null)
                return;
            // chキャラ依存が無くなっているのはどうか。一応ゲームユーザで取得する。
            // もしcharの依存が必要ならPlayerCharacterからUserGuardianSlotを取得できるように変えておく。
            List<Guardian> comps = GarriNexSandBox.instance.GetGameUserInfo().GetUserGuardianSlot().GetDisplayList();
            foreach (var c in comps)
            {
                c.confirmed_guardian = true;
            }
        }

        /// <summary>
        /// Looks up the training skill slot for the id and passes it to the training result view.
        /// </summary>
        public void SetResult(int ref_skill_id)
        {
            UI_Training_Skill_Item slot = UI_Training.instance.skill.FindSkillSlot(ref_skill_id);
            UI_Training.instance.result.SetSkillResult(slot);
        }

        /// <summary>
        /// Linear scan over slots that returns the first slot whose guardian uid matches, or null
        /// when none does.
        /// </summary>
        public UI_Guardian_Item FindGuardianSlotUid(long guardian_uid)
        {
            foreach(var slot in slots)
            {
                if (slot.GetGuardian() != null && slot.GetGuardian().GuardianUid == guardian_uid)
                {
                    return slot;
                }
            }
            return null;
        }

        /// <summary>
        /// Same scan as FindGuardianSlotUid, but matches the stone item uid.
        /// </summary>
        public UI_Guardian_Item FindItemSlotUid(long item_uid)
        {
            foreach (var slot in slots)
            {
                if (slot.GetGuardianStone() != null && slot.GetGuardianStone().ItemUid == item_uid)
                {
                    return slot;
                }
            }
            return null;
        }

        public UI_Guardian_Item GetSelectedGuardianSlot()
        {
            return selected_guardian_item;
        }

        /// <summary>
        /// Returns every slot whose stone has the given RefId, in slot order; the list is empty
        /// when none match.
        /// </summary>
        public List<UI_Guardian_Item> GetGuardianStoneList(int ref_id)
        {
            List<UI_Guardian_Item> list = new List<UI_Guardian_Item>();
            foreach (var item in slots)
            {
                if (item.GetGuardianStone() != null && item.GetGuardianStone().RefId == ref_id)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        /// <summary>
        /// Searches the character's active skills by id and returns null when there is no character
        /// data or no match.
        /// </summary>
        public SkillActive GetSkillActive(int skill_id)
        {
            PlayerCharacter ch = MainControl.instance.GetCharModel().char_data;
            if (ch == null)
                return null;

            PcSkillActive acts = ch.GetSkillActive();
            SkillActive[] list = acts.GetSkills();
            foreach (SkillActive act in list)
            {
                if (act.GetSkillID() == skill_id)
                {
                    return act;
                }
            }
            return null;
        }

        public void ClearReserveItem()
        {
            list_reserve_item.Clear();
        }

        /// <summary>
        /// Adds a slot to the reserved list only once; the visuals change when RefreshSlotItemState
        /// runs.
        /// </summary>
        public void AddReserveItem(UI_Guardian_Item item)
        {
            if (list_reserve_item.Contains(item) == false)
            {
                list_reserve_item.Add(item);
            }
        }

        public void DelReserveItem(UI_Guardian_Item item)
        {
            if (list_reserve_item.Contains(item) == true)
            {
                list_reserve_item.Remove(item);
            }
        }

        /// <summary>
        /// Reserved slots get the reserve flag and keep their current enable state. Every other
        /// slot is disabled when its guardian is in the inactivate list, and enabled otherwise.
        /// </summary>
        public void RefreshSlotItemState()
        {
            foreach (var item in slots)
            {
                if (list_reserve_item.Contains(item) == true)
                {
                    item.SetSlotReserve(true);
                }
                else
                {
                    item.SetSlotReserve(false);
                    if (item.GetGuardian() != null && list_inactivate_item.Contains( item.GetGuardian()) == true)
                    {
                        item.SetSlotEnable(false);
                    }
                    else
                    {
                        item.SetSlotEnable(true);
                    }
                }
            }
        }

        /// <summary>
        /// Shows the registered marker for guardians in the selected deck and hides it for stone
        /// slots. Slots with neither keep their marker as it is.
        /// </summary>
        public void RefreshRegisteredState()
        {
            PlayerCharacter ch = MainControl.instance.GetCharModel().char_data;

            List<long> list_deck = ch.GetSkillSelected().GetDeck();

            foreach (var item in slots)
            {
                if (item.GetGuardian() != null)
                {
                    if (list_deck.Contains(item.GetGuardian().GuardianUid) == true)
                    {
                        item.registered.gameObject.SetActive(true);
                    }
                    else
                    {
                        item.registered.gameObject.SetActive(false);
                    }
                }
                if (item.GetGuardianStone() != null)
                {
                    item.registered.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// 主にPvP, Equipで使用されている。
        /// UI_PvPの変数: guardians
        /// UI_Equipの変数: uids, ref_ids
        /// 両方に影響があると困るかも知れないので暫定的に静的変数使用する。
        /// </summary>
        public void RefreshLocalRegisteredState()
        {
            // Reads the local setting from PvP when that screen's object is active, and from Equip
            // otherwise. A guardian is greyed out when its uid or its RefId is in the chosen
            // lists.
            List<long> local_setting = null;
            List<int> local_setting_ref_id = null;
            bool is_available = false;
            if (UI_PvP.instance.gameObject.activeSelf == true)
            {
                local_setting = UI_PvP.instance.GetGuardianLocalSetting();
                local_setting_ref_id = UI_PvP.instance.GetGuardianLocalSetting_RefID();
                is_available = true;
            }
            else
            {
                local_setting = UI_Equip.instance.GetGuardianLocalSetting();
                local_setting_ref_id = UI_Equip.instance.GetGuardianLocalSetting_RefID();
                is_available = true;
            }

            if (is_available == true)
            {
                foreach (var item in slots)
                {
                    if (item.GetGuardian() != null)
                    {
                        if (local_setting.Contains(item.GetGuardian().GuardianUid) == true ||
                            local_setting_ref_id.Contains(item.GetGuardian().RefId) == true)
                        {
                            item.board.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
                            item.icon.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
                        }
                        else
                        {
                            item.board.SetShader(Shader.Find("DSCommon/UI/Basic"));
                            item.icon.SetShader(Shader.Find("DSCommon/UI/Basic"));
                        }
                    }
                }
            }
        }

        public void ClearInactivateItem()
        {
            list_inactivate_item.Clear();
        }

        /// <summary>
        /// Null guardians and duplicates are ignored.
        /// </summary>
        public void AddInactivateItem(Guardian g)
        {
            if (g != null && list_inactivate_item.Contains(g) == false)
            {
                list_inactivate_item.Add(g);
            }
        }

        public void DelInactivateItem(Guardian g)
        {
            if (list_inactivate_item.Contains(g) == true)
            {
                list_inactivate_item.Remove(g);
            }
        }

        /// <summary>
        /// Re-attaches the given description to the selected row without forcing a scroll to the
        /// top; a row must already be selected.
        /// </summary>
        public void ReAttachDesc( UI_Guardian_Desc guardian_desc )
        {
            selected_row.AttachDesc( guardian_desc );
            force_scroll_to_item = selected_row;
            force_scroll_to_top = false;
        }

        /// <summary>
        /// Spawns the add-slot row and turns its content into the add-slot button.
        /// </summary>
        public UI_Guardian_Row MakeNewRow_AddSlot()
        {
           UI_Guardian_Row row =  MakeNewRowAddType();
            row.MakeAddSlot();
            return row;
        }

        public void OnClickAddSlot()
        {
            UI_Popup_Buy.Spawn_ExpandGuardianSlot();
        }
		
		/// <summary>
		/// Returns the first slot holding a stone, in slot order.
		/// </summary>
		public UI_Guardian_Item FindFirstGuardianSummonStone()
		{
			foreach (var item in slots)
            {
                if (item.GetGuardianStone() != null)
				{
					return item;
				}
            }
			return null;
		}
		/// <summary>
		/// Returns the first slot whose guardian is not in the selected deck.
		/// </summary>
		public UI_Guardian_Item FindFirstActiveGuardian()
		{
            PlayerCharacter ch = MainControl.instance.GetCharModel().char_data;
            List<long> list_deck = ch.GetSkillSelected().GetDeck();
			foreach (var item in slots)
            {
                if (item.GetGuardian() != null && list_deck.Contains(item.GetGuardian().GuardianUid) == false)
				{
					return item;
				}
            }
			return null;
		}
		/// <summary>
		/// Matches the leader by object reference rather than by uid.
		/// </summary>
		public UI_Guardian_Item FindLeaderGuardian()
		{
            PlayerCharacter ch = MainControl.instance.GetCharModel().char_data;
			if (ch == null)
				return null;
			Guardian guardian = ch.GetSkillSelected().GetLeaderGuardian();
			if (guardian == null)
				return null;
            foreach (var item in slots)
            {
                if (item.GetGuardian() != null && item.GetGuardian() == guardian)
				{
					return item;
				}
            }
			return null;
		}
		/// <summary>
		/// Returns the first slot that does not hold a deck guardian, which can also be a stone,
		/// rune or empty slot.
		/// </summary>
		public UI_Guardian_Item FindFirstEnchantMaterialItem()
		{
            PlayerCharacter ch = MainControl.instance.GetCharModel().char_data;
			if (ch == null)
				return null;
			
            List<long> list_deck = ch.GetSkillSelected().GetDeck();
			foreach (var item in slots)
            {
                if (item.GetGuardian() != null && list_deck.Contains(item.GetGuardian().GuardianUid) == true)
				{
					continue;
				}
				return item;
            }
			return null;
		}
        /// <summary>
        /// Disables the guardian's slot while it is selected for fusion and re-enables it when
        /// deselected; an unknown uid is ignored.
        /// </summary>
        public void Check_FusionGuardian( long guardian_uid, bool selected )
        {
            UI_Guardian_Item item = FindGuardianSlotUid( guardian_uid );
            if (item != null )
            {
                item.SetSlotEnable( ! selected );
            }
        }

        /// <summary>
        /// Sorts by ascending grade by subtracting the two grades; List.Sort does not keep the
        /// order of items with equal grade.
        /// </summary>
        private class CompairItemByGrade : IComparer<GameItem>
        {
            public int Compare(GameItem i1, GameItem i2)
            {
                return i1.GetGrade() - i2.GetGrade();
            }
        }
    }
}
