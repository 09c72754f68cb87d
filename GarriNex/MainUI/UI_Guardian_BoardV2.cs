/*
 * Builds and manages a scrolling grid of guardian, stone and rune slots, choosing which inventory
 * entries and guardians to show from list_type (guardian or rune tab) and show_type (the current
 * operation). Refresh clears the board, updates the guardian box's slot count and tab switching,
 * and then fills rows through RefreshGuardian or RefreshRune. Both of those size rows with
 * MakeRows, call Setup on slots in a fixed order and hide the unused slots. Each frame, unless
 * locked, CheckAndRefresh compares stored revisions of the inventory and guardian slot data with
 * the current ones, rebuilds on a change and restores the previous selection by uid. Touches pick
 * a slot, attach the matching description panel to its row and scroll that row to the top, and the
 * Find helpers let callers locate slots and scroll to them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using GarriNex.SandBox;
using TelteLor;
using TelteLor.UI;
using TelteLor.Scene;

namespace GarriNex.MainUI {
    public class UI_Guardian_BoardV2 : TelteLor.UI.ScrollBoardControl {
        /// <summary>
        /// Values that list_type is compared against in Refresh and RefreshRepresentGuardianState:
        /// 0 builds the guardian list and 1 builds the rune list.
        /// </summary>
        public const int tab_index_guardian = 0;
        public const int tab_index_rune = 1;

        /// <summary>
        /// Chooses which candidate set RefreshGuardian or RefreshRune builds, and is passed to each
        /// description panel's Setup. Enchant, Growth, Fusion, Transcendence, Exceed and
        /// Rune_Enchant also make Refresh turn off tab switching.
        /// </summary>
        public enum ShowType {
            Menu,
            Enchant,
            Growth,
            Fusion,
            Evolve,
            Transcendence,
            Exceed,
            Rune_Equip,
            Rune_Compair, //스탯비교아이템들 조회
            Rune_Enchant,
            Rune_Socket
        }

        /// <summary>
        /// Receives OnSelectedGuardianSlot with the slot, or OnSelectSameGuardianSlot with no
        /// argument, through SendMessage when a slot is clicked. When it is null, nothing is
        /// notified.
        /// </summary>
        public GameObject parent_obj;
        /// <summary>
        /// Template row that MakeRows and the Insert methods clone through the pool. Its slots
        /// length sets how many slots each row holds, and Start hides it so that only clones
        /// appear.
        /// </summary>
        public UI_Guardian_RowV2 row_source;
        /// <summary>
        /// The four description panels that SelectDesc chooses between. The chosen panel is
        /// attached under the selected row, and the others stay hidden.
        /// </summary>
        public UI_Guardian_DescBase desc_guardian;
        public UI_Guardian_DescBase desc_rune;
        public UI_Guardian_DescBase desc_etc;
        public UI_Guardian_DescBase desc_guardian_piece;
        /// <summary>
        /// Several of the filtered lists in RefreshGuardian show this label when they produce no
        /// entries and hide it otherwise. The Menu list hides it whatever the count.
        /// </summary>
        public TextLabel txt_no_mat;
        /// <summary>
        /// A single selection marker sprite. It is moved under whichever slot is selected, and back
        /// under the scroll root when the selection is cleared.
        /// </summary>
        public MeshSprite ms_select_slot;
        /// <summary>
        /// Rows built for the current list, in display order. The touch handling and every Find
        /// method walk this array. MakeRows replaces it, and the Insert methods append to it.
        /// </summary>
        UI_Guardian_RowV2[] row_items;
        public int list_type; //0 = guardian, 1 = rune
        public ShowType show_type;
        /// <summary>
        /// Last seen revision of the guardian slot data, and below it of the inventory. A value of
        /// -1 turns off that comparison in CheckAndRefresh, so nothing is rebuilt until Refresh or
        /// a Force method stores a real revision.
        /// </summary>
        int revision_guardian = -1;
        int revision_item = -1;


        protected UI_Guardian_Item selected_guardian_item;
        protected UI_Guardian_RowV2 selected_row;
        /// <summary>
        /// Slot that received OnDown on the current press. It is kept so that OnUp can be sent to
        /// it when the touch ends or a new press starts.
        /// </summary>
        UI_Guardian_Item down_item;
        /// <summary>
        /// While true, Update skips CheckAndRefresh, so revision changes do not rebuild the list
        /// until the lock is released.
        /// </summary>
        bool refresh_lock;

        public override void Start() {
            base.Start();
            // Hides the template row so that only the pooled copies built by MakeRows are visible.
            row_source.gameObject.SetActive(false);
        }
        public void SetRefreshLock(bool b) {
            refresh_lock = b;
        }

        /// <summary>
        /// Stores the current guardian slot revision, so a change made before this call no longer
        /// triggers a rebuild in CheckAndRefresh. It also turns guardian tracking on if the
        /// revision was -1.
        /// </summary>
        public void ForceGuardianRevUpdate() {
            revision_guardian = GarriNexSandBox.instance.GetGameUserInfo().GetUserGuardianSlot().revision;
        }
        /// <summary>
        /// Same as ForceGuardianRevUpdate, for the inventory revision.
        /// </summary>
        public void ForceItemRevUpdate() {
            var ch = MainControl.instance.GetCharModel().char_data;
            revision_item = ch.GetInventory().revision;
        }

        /// <summary>
        /// Polls for data changes once per frame while the refresh lock is off.
        /// </summary>
        public override void Update() {
            base.Update();
            if (refresh_lock == false) {
                CheckAndRefresh();
            }
        }

        /// <summary>
        /// Rebuilds the list when a tracked revision differs. The inventory check runs first, and
        /// the guardian check is reached only when the inventory is unchanged or untracked. In the
        /// rune tab, Refresh resets the guardian revision to -1, so there only inventory changes
        /// count.
        /// </summary>
        void CheckAndRefresh() {
            var is_changed = false;
            var ch = MainControl.instance.GetCharModel().char_data;

            if (revision_item != ch.GetInventory().revision && revision_item != -1) {
                is_changed = true;
            } else if (revision_guardian != -1 && revision_guardian != GarriNexSandBox.instance.GetGameUserInfo().GetUserGuardianSlot().revision) {
                is_changed = true;
            }

            if (is_changed == true) {
                // Remembers the selected slot by uid before Refresh rebuilds the rows. A stone uid
                // takes priority over a guardian uid, and 0 is used as the no-selection value, so
                // an entry whose uid is 0 is not restored.
                var maintain_uid_stone = 0L;
                var maintain_uid_guardian = 0L;
                if (selected_guardian_item != null) {
                    if (selected_guardian_item.GetGuardianStone() != null) {
                        maintain_uid_stone = selected_guardian_item.GetGuardianStone().ItemUid;
                    } else if (selected_guardian_item.GetGuardian() != null) {
                        maintain_uid_guardian = selected_guardian_item.GetGuardian().GuardianUid;
                    }
                }
                // Rebuilds while keeping the current scroll position, so the view keeps its place
                // after a data change.
                Refresh(true);

                UI_Guardian_Item new_select_slot = null;
                if (maintain_uid_stone != 0L) {
                    new_select_slot = FindItemSlotUid(maintain_uid_stone);
                } else if (maintain_uid_guardian != 0L) {
                    new_select_slot = FindGuardianSlotUid(maintain_uid_guardian);
                }

                // When the remembered entry is missing from the rebuilt list, no slot is found and
                // OnSlotSelChanged is not called.
                if (new_select_slot != null) {
                    OnSlotSelChanged(new_select_slot);
                }
            }

        }

        /// <summary>
        /// Highlights the slot whose collider started the touch, stopping at the first match.
        /// Touches outside the clipper area are ignored.
        /// </summary>
        protected override void OnTouchDown() {
            if (items == null) return;
            if (!clipper.IsTouchInside(first_touch)) return;

            // Releasing the earlier slot first means that at most one slot is held down at a time.
            if (down_item != null) {
                down_item.OnUp();
                down_item = null;
            }
            foreach (var row in row_items) {
                foreach (var slot in row.slots) {
                    if (slot.col == col_start) {
                        slot.OnDown();
                        down_item = slot;
                        break;
                    }
                }
                if (down_item != null) break;
            }
        }

        /// <summary>
        /// Releases the pressed slot when the touch ends.
        /// </summary>
        protected override void OnTouchUp() {
            if (down_item != null) {
                down_item.OnUp();
                down_item = null;
            }
        }

        /// <summary>
        /// Maps a slot to its description panel. A guardian wins over a stone, and rune stones use
        /// the rune panel. Both guardian piece types share the piece panel, and any other stone
        /// type or an empty slot falls back to desc_etc.
        /// </summary>
        UI_Guardian_DescBase SelectDesc(UI_Guardian_Item slot) {
            if (slot.GetGuardian() != null) {
                return desc_guardian;
            } else if (slot.GetGuardianStone() != null) {
                switch (slot.GetGuardianStone().GetItemType()) {
                    case StaticDataType.ItemType.GUARDIAN_SUMMON_STONE_RUNE:
                        return desc_rune;
                    case StaticDataType.ItemType.GUARDIAN_PIECE:
                    case StaticDataType.ItemType.ADVANCED_GUARDIAN_PIECE:
                        return desc_guardian_piece;
                    default:
                        return desc_etc;
                }
            }
            return desc_etc;
        }

        /// <summary>
        /// Moves the selection to new_slot. The marker is reparented under it, and the previous
        /// description is hidden and detached from its row. The new description is set up with the
        /// current show_type and attached to the new slot's row, and that row is flagged to scroll
        /// to the top.
        /// </summary>
        public virtual void OnSlotSelChanged(UI_Guardian_Item new_slot) {
            //이 부분이 갱신이다
            new_slot.select = ms_select_slot;
            ms_select_slot.transform.parent = new_slot.transform;
            ms_select_slot.transform.localPosition = Vector3.zero;
            if (selected_guardian_item != null) {
                var old_desc = SelectDesc(selected_guardian_item);
                old_desc.gameObject.SetActive(false);
                selected_guardian_item.OnDeselected();
            }
            if (selected_row != null) {
                selected_row.DetachDesc();
            }
            var new_desc = SelectDesc(new_slot);

            new_slot.OnSelected();
            selected_guardian_item = new_slot;
            // owner2 is the row assigned to the slot in MakeRows or in the Insert methods. The
            // base class selected_item is therefore kept equal to the selected row, while the slot
            // itself is tracked here.
            selected_item = selected_row = selected_guardian_item.owner2;

            new_desc.gameObject.SetActive(true);
            new_desc.Setup(selected_guardian_item, show_type);
            selected_row.AttachDesc(new_desc);

            // Only sets the scroll flags. Unlike SetForceScrollToTop, it does not call
            // RearrangeNow.
            force_scroll_to_item = selected_row;
            force_scroll_to_top = true;
            // Runs clipper setup again over the whole scroll root, after the description and the
            // marker have been reparented into it.
            TelteLor.UI.Clipper.Setup_R(this.scroll_root.gameObject, this.clipper);
        }

        /// <summary>
        /// Clears the selection when the selected slot is tapped again. The marker returns to the
        /// scroll root and is hidden, the description is hidden and detached, and the row is still
        /// scrolled to the top. The clearing is skipped when selected_item is null.
        /// </summary>
        public virtual void OnSameSlotSelClicked() {
            //선택했던 아이템 또 눌렀을때!!
            ms_select_slot.transform.parent = this.scroll_root.transform;
            ms_select_slot.transform.localPosition = Vector3.zero;
            ms_select_slot.gameObject.SetActive(false);
            if (selected_item != null) {
                var old_desc = SelectDesc(selected_guardian_item);
                old_desc.gameObject.SetActive(false);
                selected_guardian_item.OnDeselected();
                selected_row.DetachDesc();
                force_scroll_to_item = selected_row;
                force_scroll_to_top = true;

                selected_guardian_item.OnDeselected();
                selected_guardian_item = null;
                selected_item = selected_row = null;
            }
        }

        /// <summary>
        /// Resolves a click to a slot. A click counts only inside the clipper and on the same
        /// collider where the touch started (col_start), so a drag that ends on another slot
        /// selects nothing. A different slot changes the selection, while the selected slot toggles
        /// the selection off.
        /// </summary>
        protected override void Process_ItemClick(TouchData touch) {
            if (items == null) return;
            if (!clipper.IsTouchInside(touch)) return;

            var hit_col = InputModule.HitCollider(touch.pos);
            if (col_start == null || hit_col != col_start) return;

            UI_Guardian_Item new_slot = null;
            // items holds the rows built by MakeRows, and the explicit row type in this foreach
            // casts each entry.
            foreach (UI_Guardian_RowV2 row in items) {
                foreach (var slot in row.slots) {
                    if (slot.col == hit_col) {
                        new_slot = slot;
                        break;
                    }
                }
                if (new_slot != null) break;
            }
            if (new_slot != null) {
                if (new_slot != selected_guardian_item) {
                    // The parent is notified after the board has updated its own selection and
                    // description.
                    OnSlotSelChanged(new_slot);
                    if (parent_obj != null) {
                        parent_obj.SendMessage("OnSelectedGuardianSlot", new_slot);
                    }
                } else {
                    OnSameSlotSelClicked();
                    if (parent_obj != null) {
                        parent_obj.SendMessage("OnSelectSameGuardianSlot");
                    }
                }
            }
        }
        public UI_Guardian_Item GetSelectedGuardianSlot() {
            return selected_guardian_item;
        }
        //게임오브젝트 만들고 리스트 만드는 코드!
        int MakeRows(int slot_len, out List<UI_Guardian_Item> maked_slots) { //만들어진 슬롯갯수리턴
            // Spawns enough rows from the pool for slot_len slots. maked_slots lists every slot of
            // every row in order, so its count is a whole multiple of the row size and can exceed
            // slot_len, and callers hide the extra slots.
            maked_slots = new List<UI_Guardian_Item>();
            var maked_rows = new List<UI_Guardian_RowV2>();
            // Ceiling division of slot_len by the row size: with 4 slots per row, 7 slots give (7
            // + 3) / 4 = 2 rows, or 8 slots. A zero or negative length gives no rows.
            var slot_number = (slot_len + row_source.slots.Length - 1) / row_source.slots.Length;
            if (slot_number > 0) {
                for (int i = 0; i < slot_number; ++i) {
                    var new_obj = Pool.Spawn(this.row_source.transform).gameObject;
                    new_obj.gameObject.SetActive(true);
                    ChildAttachData.AttachToParent(this.scroll_root, new_obj);
                    var new_row = new_obj.GetComponent<UI_Guardian_RowV2>();
                    // Links each row to this board and each slot to its row. OnSlotSelChanged
                    // later reads that row as the place to attach the description.
                    new_row.owner = this;
                    foreach (var s in new_row.slots) {
                        s.owner2 = new_row;
                    }
                    maked_slots.AddRange(new_row.slots);
                    maked_rows.Add(new_row);
                }
                // Both the local row array and the base class items array are replaced with the
                // new rows.
                row_items = maked_rows.ToArray();
                this.items = maked_rows.ToArray();
                return maked_slots.Count;
            }
            // With no rows, row_items becomes empty, so the Find methods return null. items is not
            // assigned on this path.
            row_items = new UI_Guardian_RowV2[0];
            return 0;
        }


        /// <summary>
        /// Rebuilds the whole list for the current list_type and show_type. The description panels
        /// and the marker are hidden first, since selection may have attached them under rows that
        /// are about to be cleared. When remain_scroll_offset is true, the scroll position read
        /// before clearing is passed to PostBuildItemList.
        /// </summary>
        public void Refresh(bool remain_scroll_offset = false) {
            HideItem(desc_guardian, desc_rune, desc_etc, desc_guardian_piece, ms_select_slot);
            //원래 있던 스크롤 위치를 기억하고 있다가 refresh 이후 되돌려준다 
            var remain_scrollpos = cur_scrollpos;
            RemoveAllItems();
            UI_GuardianBoxV2.instance.RefreshSlotCount();
            // Tab switching is turned off for the material-picking show types. It is turned on for
            // Menu, Evolve and the rune equip, compare and socket types.
            switch (show_type) {
                case ShowType.Enchant:
                case ShowType.Growth:
                case ShowType.Fusion:
                case ShowType.Transcendence:
                case ShowType.Exceed:
                case ShowType.Rune_Enchant:
                    UI_GuardianBoxV2.instance.TabSelectEnable(false);
                    break;
                default:
                    UI_GuardianBoxV2.instance.TabSelectEnable(true);
                    break;
            }
            var ch = MainControl.instance.GetCharModel().char_data;
            switch (list_type) {
                case tab_index_guardian:
                    RefreshGuardian();
                    // The guardian tab also tracks the inventory revision, so both stone changes
                    // and guardian changes trigger CheckAndRefresh. RefreshGuardian has just
                    // stored the guardian revision.
                    revision_item = ch.GetInventory().revision; //강화석 정리를 위해 리빌전 확인해줌
                    break;
                case tab_index_rune:
                    RefreshRune();
                    // The rune tab stops guardian tracking. RefreshRune has already stored the
                    // inventory revision.
                    revision_guardian = -1; //가디언리스트 체커 리셋
                    break;
            }
            if (remain_scroll_offset) {
                PostBuildItemList(remain_scrollpos);
            } else {
                PostBuildItemList();
            }
        }

        /// <summary>
        /// Fills the guardian tab for the current show_type. Each case gathers candidates, counts
        /// them, builds rows with MakeRows, calls Setup on the slots in order and hides the padding
        /// slots past the candidate count. Show types without a case build no rows. Candidates on
        /// the operation screens are filtered against a target guardian read from the screen that
        /// owns the operation.
        /// </summary>
        void RefreshGuardian() {
            int slot_len;
            var ch = MainControl.instance.GetCharModel().char_data;
            // Stored before building, so that CheckAndRefresh compares against the data this list
            // reflects.
            revision_guardian = GarriNexSandBox.instance.GetGameUserInfo().GetUserGuardianSlot().revision;
            List<UI_Guardian_Item> maked_slots = null;
            switch (show_type) {
                case ShowType.Menu:
                    // The menu lists everything in this order: guardians from the display list
                    // (given the representative guardian uid), advanced guardian pieces, summon
                    // stones and jewelry grid items, grow stones, and then guardian pieces. The
                    // summon stone list is gathered first but placed third.
                    var represent_guardian_uid = UI_GuardianBoxV2.GetRepresentedGuardianUid();
                    var glist = GarriNexSandBox.instance.GetGameUserInfo().GetUserGuardianSlot().GetDisplayList(represent_guardian_uid);
                    var t_list = new List<short>();
                    t_list.Add(StaticDataType.ItemType.GUARDIAN_SUMMON_STONE_COMMON);
                    t_list.Add(StaticDataType.ItemType.GUARDIAN_SUMMON_STONE_TK);
                    t_list.Add(StaticDataType.ItemType.GUARDIAN_SUMMON_STONE_SP);
                    t_list.Add(StaticDataType.ItemType.JEWELRY_GRID_SUMMON);
                    t_list.Add(StaticDataType.ItemType.JEWELRY_GRID);
                    var gsplist = ch.GetInventory().GetItemListByType(t_list);
                    var glist2 = ch.GetInventory().GetItemListByType(StaticDataType.ItemType.ADVANCED_GUARDIAN_PIECE);
                    var restonelist = ch.GetInventory().GetItemListByType(StaticDataType.ItemType.GROW_STONE);
                    var gplist = ch.GetInventory().GetItemListByType(StaticDataType.ItemType.GUARDIAN_PIECE);

                    // slot_len is the sum of all five lists, so every candidate gets a slot and
                    // makeing_index reaches slot_len before the hiding loop.
                    slot_len = glist.Count + gsplist.Length + glist2.Length + restonelist.Length + gplist.Length;
                    this.txt_no_mat.gameObject.SetActive(false);
                    int maked_slot_cnt = MakeRows(slot_len, out maked_slots);
                    int makeing_index = 0;
                    foreach (var g in glist) {
                        maked_slots[makeing_index].Setup(g);
                        ++makeing_index;
                    }
                    foreach (var gsp in glist2) {
                        maked_slots[makeing_index].Setup(gsp);
                        ++makeing_index;
                    }
                    foreach (var gs in gsplist) {
                        maked_slots[makeing_index].Setup(gs);
                        ++makeing_index;
                    }
                    foreach (var gs in restonelist) {
                        maked_slots[makeing_index].Setup(gs);
                        ++makeing_index;
                    }
                    foreach (var gs in gplist) {
                        maked_slots[makeing_index].Setup(gs);
                        ++makeing_index;
                    }
                    // Hides the spare slots in the last row. For 9 entries and 4 slots per row,
                    // MakeRows makes 12 slots, and indices 9 to 11 are hidden.
                    for (; makeing_index < maked_slot_cnt; ++makeing_index) {
                        maked_slots[makeing_index].gameObject.SetActive(false);
                    }
                    break;
                // With the guardian_evolve patch, Growth lists grow stones first and then
                // guardians whose UsageType is PIECE. Without the patch it lists only grow stones
                // and leaves the empty-list label as it was.
                case ShowType.Growth:
                    if(VersionConfig.IsPatchApplied("guardian_evolve") == true) {

                        var g2list = ch.GetInventory().GetItemListByType(StaticDataType.ItemType.GROW_STONE);
                        
                        var glist3 = new List<Guardian>();
                        #region 진화석부터 표시하기위해 진화석 타입만 필터
                        var alllist = GarriNexSandBox.instance.GetGameUserInfo().GetUserGuardianSlot().GetMatDisplayList();
                        foreach (var pg in alllist) {
                            if(pg.UsageType == StaticDataType.Guardian.UsageType.PIECE) {
                                glist3.Add(pg);
                            }
                        }
                        #endregion
                        slot_len = g2list.Length + glist3.Count;
                    
                        if (slot_len > 0) {
                            this.txt_no_mat.gameObject.SetActive(false);
                        } else {
                            this.txt_no_mat.gameObject.SetActive(true);
                        }
                        var t_g = UI_GuardianEvolution.instance.info.slot.GetGuardian();

                        maked_slot_cnt = MakeRows(slot_len, out maked_slots);
                        int maked_index2 = 0;
                        //진화석 먼저 넣어주고
                        foreach (var pgs in g2list) {
                            maked_slots[maked_index2].Setup(pgs);
                            maked_index2++;
                        }
                        //가디언들 넣어주고
                        foreach (var pgs in glist3) {
                            maked_slots[maked_index2].Setup(pgs);
                            maked_index2++;
                        }
                        for (; maked_index2 < maked_slot_cnt; ++maked_index2) {
                            maked_slots[maked_index2].gameObject.SetActive(false);
                        }

                    } else {
                        var g2list = ch.GetInventory().GetItemListByType(StaticDataType.ItemType.GROW_STONE);
                        slot_len = g2list.Length;
                        maked_slot_cnt = MakeRows(slot_len, out maked_slots);
                        int maked_index2 = 0;
                        foreach (var pgs in g2list) {
                            maked_slots[maked_index2].Setup(pgs);
                            maked_index2++;
                        }
                        for (; maked_index2 < maked_slot_cnt; ++maked_index2) {
                            maked_slots[maked_index2].gameObject.SetActive(false);
                        }
                    }
                    break;
                // Evolve candidates leave out the base guardian itself. They keep only PIECE
                // guardians with the same grade and guardian type as the base guardian from the
                // evolution screen.
                case ShowType.Evolve:
                    var base_guardian = UI_GuardianEvolution.instance.info.slot.GetGuardian();
                    var alllist2 = GarriNexSandBox.instance.GetGameUserInfo().GetUserGuardianSlot().GetMatDisplayList();
                    var glist_same_evolve = new List<Guardian>();
                    foreach(var g in alllist2) {
                        if(g.GuardianUid == base_guardian.GuardianUid) {
                            continue;
                        }
                        if( base_guardian.GetGrade() != g.GetGrade()) {
                            continue;
                        }
                        if(base_guardian.GetGuardianType() != g.GetGuardianType()) {
                            continue;
                        }
                        if(g.UsageType != StaticDataType.Guardian.UsageType.PIECE) {
                            continue;
                        }
                        glist_same_evolve.Add(g);
                    }
                    slot_len = glist_same_evolve.Count;
                    if (slot_len > 0) {
                        this.txt_no_mat.gameObject.SetActive(false);
                    } else {
                        this.txt_no_mat.gameObject.SetActive(true);
                    }
                    maked_slot_cnt = MakeRows(slot_len, out maked_slots);
                    int maked_index3 = 0;
                    foreach(var g in glist_same_evolve) {
                        maked_slots[maked_index3].Setup(g);
                        ++maked_index3;
                    }
                    for (; maked_index3 < maked_slot_cnt; ++maked_index3) {
                        maked_slots[maked_index3].gameObject.SetActive(false);
                    }
                    break;
                // With the patch, enchant material is every other guardian in the target's
                // evolution group. Without it, every guardian except the target is listed, and the
                // slot count is the list size minus one for the skipped target.
                case ShowType.Enchant:
                    var glist4 = GarriNexSandBox.instance.GetGameUserInfo().GetUserGuardianSlot().GetMatDisplayList();
                    if(VersionConfig.IsPatchApplied("guardian_evolve") == true) {
                        var target_guardian = UI_Guardian_Evolve_Enchant.instance.guardian_info.target_guardian;
                        var glist4_filtered = new List<Guardian>();
                        foreach (var tg in glist4) {
                            if(tg.GuardianUid == target_guardian.GuardianUid) {
                                continue;
                            }
                            if(tg.GetEvolutionGroupID() != target_guardian.GetEvolutionGroupID()) {
                                continue;
                            }
                            glist4_filtered.Add(tg);
                        }
                        slot_len = glist4_filtered.Count;
                        if (slot_len > 0) {
                            this.txt_no_mat.gameObject.SetActive(false);
                        } else {
                            this.txt_no_mat.gameObject.SetActive(true);
                        }
                        maked_slot_cnt = MakeRows(slot_len, out maked_slots);
                        int maked_index6 = 0;
                        foreach (var pg in glist4_filtered) {
                            maked_slots[maked_index6].Setup(pg);
                            maked_index6++;
                        }
                        for (; maked_index6 < maked_slot_cnt; ++maked_index6) {
                            maked_slots[maked_index6].gameObject.SetActive(false);
                        }

                    } else {
                        var target_guardian = UI_GuardianEnchant.instance.GetTargetGuardian();

                        slot_len = glist4.Count - 1;
                        maked_slot_cnt = MakeRows(slot_len, out maked_slots);
                        int maked_index6 = 0;
                        foreach (var pg in glist4) {
                            if (pg.GuardianUid == target_guardian.GuardianUid) {
                                continue;
                            }
                            maked_slots[maked_index6].Setup(pg);
                            maked_index6++;
                        }
                        for (; maked_index6 < maked_slot_cnt; ++maked_index6) {
                            maked_slots[maked_index6].gameObject.SetActive(false);
                        }
                    }
                    break;
                // Fusion uses the full display list and keeps guardians that Guardian.CanFusion
                // accepts and that have the target's grade. Each slot is marked unusable when the
                // grow-step screen's IsMaterialize returns true for its guardian, and usable
                // otherwise.
                case ShowType.Fusion:
                    var glist5 = GarriNexSandBox.instance.GetGameUserInfo().GetUserGuardianSlot().GetDisplayList();
                    var filter5 = new List<Guardian>();
                    Guardian target_guardian5 = UI_GuardianGrowStep.instance.TargetGuardian;
                    foreach (var g in glist5) {
                        if (Guardian.CanFusion(g)) {
                            if(g.GetGrade() != target_guardian5.GetGrade()) {
                                continue;
                            }
                            filter5.Add(g);
                        }
                    }
                    slot_len = filter5.Count;
                    if (slot_len > 0) {
                        this.txt_no_mat.gameObject.SetActive(false);
                    } else {
                        this.txt_no_mat.gameObject.SetActive(true);
                    }

                    maked_slot_cnt = MakeRows(slot_len, out maked_slots);
                    int maked_index4 = 0;
                    foreach (var g in filter5) {
                        maked_slots[maked_index4].Setup(g);
                        if (UI_GuardianGrowStep.instance.IsMaterialize(g)) {
                            maked_slots[maked_index4].SetSlotUseable(false);
                        } else {
                            maked_slots[maked_index4].SetSlotUseable(true);
                        }
                        maked_index4++;
                    }
                    for (; maked_index4 < maked_slot_cnt; ++maked_index4) {
                        maked_slots[maked_index4].gameObject.SetActive(false);
                    }
                    break;
                // Transcendence uses the full display list and keeps every other guardian that has
                // the standard guardian's grade.
                case ShowType.Transcendence:
                    var glist6 = GarriNexSandBox.instance.GetGameUserInfo().GetUserGuardianSlot().GetDisplayList();
                    var filter6 = new List<Guardian>();
                    Guardian standard = UI_GuardianEnchant.instance.GetTargetGuardian();
                    foreach (var g in glist6) {
                        if(standard.GuardianUid == g.GuardianUid) {
                            continue;
                        }
                        if(standard.GetGrade() != g.GetGrade()) {
                            continue;
                        }
                        filter6.Add(g);
                    }
                    slot_len = filter6.Count;
                    if (slot_len > 0) {
                        this.txt_no_mat.gameObject.SetActive(false);
                    } else {
                        this.txt_no_mat.gameObject.SetActive(true);
                    }

                    maked_slot_cnt = MakeRows(slot_len, out maked_slots);
                    int maked_index5 = 0;
                    foreach (var g in filter6) {
                        maked_slots[maked_index5].Setup(g);
                        maked_index5++;
                    }
                    for (; maked_index5 < maked_slot_cnt; ++maked_index5) {
                        maked_slots[maked_index5].gameObject.SetActive(false);
                    }
                    break;
                // Exceed leaves out the target. With the patch it keeps guardians of the same
                // grade and guardian type; without it, it keeps only guardians with the same
                // RefId.
                case ShowType.Exceed:
                    var glist7 = GarriNexSandBox.instance.GetGameUserInfo().GetUserGuardianSlot().GetMatDisplayList();
                    var glist7_filtered = new List<Guardian>();
                    var target_guardian7 = UI_GuardianEnchant.instance.GetTargetGuardian();
                    if(VersionConfig.IsPatchApplied("guardian_evolve") == true) {
                        foreach (var tg in glist7) {
                            if(target_guardian7.GuardianUid == tg.GuardianUid) {
                                continue;
                            }
                            if(target_guardian7.GetGrade() != tg.GetGrade()) {
                                continue;
                            }
                            if(target_guardian7.GetGuardianType() != tg.GetGuardianType()) {
                                continue;
                            }
                            glist7_filtered.Add(tg);
                        }
                    } else {
                        foreach (var tg in glist7) {
                            if(target_guardian7.GuardianUid == tg.GuardianUid) {
                                continue;
                            }
                            if(target_guardian7.RefId != tg.RefId) {
                                continue;
                            }
                            glist7_filtered.Add(tg);
                        }    
                    }
                    slot_len = glist7_filtered.Count;
                    if (slot_len > 0) {
                        this.txt_no_mat.gameObject.SetActive(false);
                    } else {
                        this.txt_no_mat.gameObject.SetActive(true);
                    }

                    maked_slot_cnt = MakeRows(slot_len, out maked_slots);
                    int maked_index7 = 0;
                    foreach (var g in glist7_filtered) {
                        maked_slots[maked_index7].Setup(g);
                        maked_index7++;
                    }
                    for (; maked_index7 < maked_slot_cnt; ++maked_index7) {
                        maked_slots[maked_index7].gameObject.SetActive(false);
                    }
                    break;
                // Socket candidates must have the required grade looked up from reference data,
                // and must not be the managed guardian itself.
                case ShowType.Rune_Socket:
                    var rune_list = GarriNexSandBox.instance.GetGameUserInfo().GetUserGuardianSlot().GetMatDisplayList();
                    var rune_can_list = new List<Guardian>();
                    var target_guardian_socket = UI_GuardianBoxV2.instance.equip_manager.maneged_guardian;

                    // Stays 0 when the lookup finds no entry, and then only guardians whose grade
                    // equals 0 pass the filter.
                    Byte required_grade = 0;
                    if(VersionConfig.IsPatchApplied("guardian_evolve") == true) {
                        // The patched lookup uses the guardian grade and the selected equip index
                        // relative to the guardian's base equip slot. For example, index 5 with
                        // base slot 3 gives offset 2.
                        var rune_info = RefRuneSlotExtension.GetInstance().Get(
                            (Byte)target_guardian_socket.GetGrade(), 
                            UI_GuardianBoxV2.instance.equip_manager.SelectedEquipIndex - target_guardian_socket.GetBaseEquipSlot());
                        if (rune_info != null) {
                            required_grade = rune_info.require_guardian_grade;
                        }
                    } else {
                        var rune_info = RefGuardianGradeInfo.instance.Get((Byte)target_guardian_socket.GetGrade());
                        if (rune_info != null) {
                            required_grade = (Byte)rune_info.req_guardian_grade_to_extend;
                        }
                    }


                    foreach (var r in rune_list) {
                        if (required_grade != r.GetGrade()) {
                            continue;
                        }
                        if (target_guardian_socket.GuardianUid == r.GuardianUid) {
                            continue;
                        }
                        rune_can_list.Add(r);
                    }
                    slot_len = rune_can_list.Count;
                    if (slot_len > 0) {
                        this.txt_no_mat.gameObject.SetActive(false);
                    } else {
                        this.txt_no_mat.gameObject.SetActive(true);
                    }
                    maked_slot_cnt = MakeRows(slot_len, out maked_slots);
                    int maked_index71 = 0;
                    foreach (var g in rune_can_list) {
                        maked_slots[maked_index71].Setup(g);
                        maked_index71++;
                    }
                    for (; maked_index71 < maked_slot_cnt; ++maked_index71) {
                        maked_slots[maked_index71].gameObject.SetActive(false);
                    }
                    break;
            }
            // Runs after every case, so the representative marker matches the rows just built.
            RefreshRepresentGuardianState();
        }

        /// <summary>
        /// Fills the rune tab from the rune summon stones in the inventory and stores the inventory
        /// revision for CheckAndRefresh. Menu lists all of them, and Rune_Enchant drops the target
        /// and any stone graded above it. Rune_Equip and Rune_Compair list all of them and set each
        /// one's usability by whether the managed guardian can equip it at the selected equip
        /// index. Other show types build nothing.
        /// </summary>
        void RefreshRune() {
            var ch = MainControl.instance.GetCharModel().char_data;
            var ilist = ch.GetInventory().GetItemListByType(StaticDataType.ItemType.GUARDIAN_SUMMON_STONE_RUNE);
            revision_item = ch.GetInventory().revision;
            switch (show_type) {
                case ShowType.Menu:
                    var slot_len = ilist.Length;
                    List<UI_Guardian_Item> maked_slots = null;
                    var maked_slot_cnt = MakeRows(slot_len, out maked_slots);
                    int makeing_index = 0;
                    foreach (var i in ilist) {
                        maked_slots[makeing_index].Setup(i);
                        makeing_index++;
                    }
                    for (; makeing_index < maked_slot_cnt; ++makeing_index) {
                        maked_slots[makeing_index].gameObject.SetActive(false);
                    }
                    break;
                case ShowType.Rune_Enchant:
                    var target_item = UI_RuneEnchant.instance.GetTargetItem();
                    var filter = new List<GameItem>();
                    foreach (var il in ilist) {
                        if (il.ItemUid == target_item.ItemUid) continue;
                        // Only grades above the target are skipped; equal and lower grades remain.
                        if (il.GetGrade() > target_item.GetGrade()) continue;
                        filter.Add(il);
                    }
                    // ilist is replaced by the filtered array, so the count and the Setup loop use
                    // only the stones that passed.
                    ilist = filter.ToArray();
                    slot_len = ilist.Length;
                    List<UI_Guardian_Item> maked_slots2 = null;
                    maked_slot_cnt = MakeRows(slot_len, out maked_slots2);
                    int maked_index = 0;
                    foreach (var i in ilist) {
                        maked_slots2[maked_index].Setup(i);
                        maked_index++;
                    }
                    for (; maked_index < maked_slot_cnt; ++maked_index) {
                        maked_slots2[maked_index].gameObject.SetActive(false);
                    }
                    // Walks the slots in order and stops at the first slot whose GetGuardianStone
                    // returns null. Stones graded above the target are marked unusable.
                    foreach (var item in maked_slots2) {
                        var tr = item.GetGuardianStone();
                        if (tr == null) break;
                        if (tr.GetGrade() > target_item.GetGrade()) {
                            item.SetSlotUseable(false);
                        }
                    }
                    break;
                case ShowType.Rune_Equip:
                case ShowType.Rune_Compair:
                    var slot_len3 = ilist.Length;
                    List<UI_Guardian_Item> maked_slots3 = null;
                    var maked_slot_cnt2 = MakeRows(slot_len3, out maked_slots3);
                    int makeing_index2 = 0;
                    foreach (var i in ilist) {
                        maked_slots3[makeing_index2].Setup(i);
                        makeing_index2++;
                    }
                    for (; makeing_index2 < maked_slot_cnt2; ++makeing_index2) {
                        maked_slots3[makeing_index2].gameObject.SetActive(false);
                    }
                    var equip_target = UI_GuardianBoxV2.instance.equip_manager.maneged_guardian;
                    var target_equip_index = UI_GuardianBoxV2.instance.equip_manager.SelectedEquipIndex;
                    // The same walk: each stone slot takes its usability from IsEquipableRune,
                    // stopping at the first slot without a stone.
                    foreach (var item in maked_slots3) {
                        var tr = item.GetGuardianStone();
                        if (tr == null) break;
                        item.SetSlotUseable(equip_target.IsEquipableRune(target_equip_index, tr));
                    }
                    break;
            }
        }

        /// <summary>
        /// Shows the registered marker only on the slot that holds the representative guardian, and
        /// hides it on the others. It does nothing in the rune tab or before any rows exist, and
        /// slots without a registered object are skipped.
        /// </summary>
        public void RefreshRepresentGuardianState() {
            if (row_items == null) return;
            var rep_uid = UI_GuardianBoxV2.GetRepresentedGuardianUid();
            if (list_type != tab_index_guardian) return;
            foreach (var row in row_items) {
                foreach (var slot in row.slots) {
                    if (slot.registered != null) {
                        if (slot.GetGuardian() != null && slot.GetGuardian().GuardianUid == rep_uid) {
                            slot.registered.gameObject.SetActive(true);
                        } else {
                            slot.registered.gameObject.SetActive(false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first slot holding a guardian with the same uid and scrolls its row to the
        /// top at once. It returns null when the guardian is not on the board.
        /// </summary>
        public UI_Guardian_Item FindSlotAndScrollup(Guardian g) {
            Dictionary<int, UI_Guardian_Item> dic = new Dictionary<int, UI_Guardian_Item>();
            foreach (var row in row_items) {
                foreach (var slot in row.slots) {
                    if (slot.GetGuardian() != null && slot.GetGuardian().GuardianUid == g.GuardianUid) {
                        SetForceScrollToTop( row);
                        return slot;
                    }
                }
            }
            return null;
        }
        //UsageType.MAT   Guardian
        //UsageType.SLOT  Guardian
        //UsageType.GROW  Stone
        //UsageType.PIECE Stone
        public UI_Guardian_Item FindCanEnchantGuardianSlotAndScorllup() {
            // Finds two non-PIECE guardians that share an evolution group and returns the earlier
            // one, scrolling its row to the top. For slots A (group 10), B (group 20) and C (group
            // 10), reaching C finds group 10 already stored for A, so A is returned. Null means no
            // group appears twice.
            Dictionary<int, UI_Guardian_Item> dic = new Dictionary<int, UI_Guardian_Item>();
            foreach (var row in row_items) { 
                foreach (var slot in row.slots) {
                    if (slot.GetGuardian() == null) {
                        continue;
                    }
                    if(slot.GetGuardian().UsageType == StaticDataType.Guardian.UsageType.PIECE) {
                        continue;
                    }
                    UI_Guardian_Item resultSlot;
                    if(dic.TryGetValue( slot.GetGuardian().GetEvolutionGroupID(), out resultSlot)) {
                        SetForceScrollToTop(resultSlot.owner2);
                        return resultSlot;
                    }
                    dic.Add(slot.GetGuardian().GetEvolutionGroupID(), slot);
                }
            }
            return null;
        }


        /// <summary>
        /// Returns the first non-PIECE guardian of LEGEND grade whose Level equals MaxLevel,
        /// scrolling its row to the top, or null if there is none.
        /// </summary>
        public UI_Guardian_Item FindCanExceedGuardianAndScrollup() {
            foreach (var row in row_items) {
                foreach (var slot in row.slots) {
                    var g = slot.GetGuardian();
                    if (g == null) {
                        continue;
                    }
                    if(g.UsageType == StaticDataType.Guardian.UsageType.PIECE) {
                        continue;
                    }
                    if(g.GetGrade() == StaticDataType.Guardian.GuardianGrade.LEGEND && g.Level == g.MaxLevel ) {
                        SetForceScrollToTop(row);
                        return slot;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The same search, for guardians graded below LEGEND at max level. The comparison relies
        /// on the ordering of the grade values.
        /// </summary>
        public UI_Guardian_Item FindCanEvolveGuardianAndScrollUp() {
            foreach (var row in row_items) {
                foreach (var slot in row.slots) {
                    var g = slot.GetGuardian();
                    if (g == null) {
                        continue;
                    }
                    if (g.UsageType == StaticDataType.Guardian.UsageType.PIECE) {
                        continue;
                    }
                    if (g.GetGrade() < StaticDataType.Guardian.GuardianGrade.LEGEND && g.Level == g.MaxLevel) { 
                        SetForceScrollToTop(row);
                        return slot;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first slot that has neither a guardian nor a stone. Padding slots hidden by
        /// the Refresh methods count as empty, so a partly filled last row is used before a new row
        /// is made.
        /// </summary>
        public UI_Guardian_Item FindFirstEmptySlot() {
            foreach (var row in row_items) {
                foreach (var slot in row.slots) {
                    if (slot.GetGuardian() == null && slot.GetGuardianStone() == null) {
                        return slot;
                    }
                }
            }
            return null; //슬롯 없슴
        }

        /// <summary>
        /// Returns the first slot that holds a guardian, or null.
        /// </summary>
        public UI_Guardian_Item FindFirstGuardianSlot() {
            foreach (var row in row_items) {
                foreach (var slot in row.slots) {
                    if (slot.GetGuardian() != null) return slot;
                }
            }
            return null; //슬롯 없슴
        }

        /// <summary>
        /// Puts a guardian into the first empty slot and activates it, since it may be hidden
        /// padding. When no slot is empty, a new row is spawned, passed to PostAddRow and appended
        /// to row_items. Its slots are hidden and the first slot is used, so the rest stay hidden
        /// until they are used.
        /// </summary>
        public void InsertGuardianLastSlot(Guardian g) {
            var maked_slot = FindFirstEmptySlot();
            if (maked_slot == null) { //없으면 맨 끝에 슬롯만들어서 추가해줌
                var new_obj = Pool.Spawn(this.row_source.transform).gameObject;
                new_obj.gameObject.SetActive(true);
                ChildAttachData.AttachToParent(this.scroll_root, new_obj);
                var new_row = new_obj.GetComponent<UI_Guardian_RowV2>();
                new_row.owner = this;
                PostAddRow(new_row);

                var row_list = new List<UI_Guardian_RowV2>();
                row_list.AddRange(row_items);
                row_list.Add(new_row);
                row_items = row_list.ToArray();
                foreach (var slot in new_row.slots) {
                    slot.owner2 = new_row;
                    slot.gameObject.SetActive(false);
                }
                maked_slot = new_row.slots[0];
            }
            if (maked_slot != null) {
                maked_slot.gameObject.SetActive(true);
                maked_slot.Setup(g);
            }
        }

        /// <summary>
        /// Same as InsertGuardianLastSlot, but sets the slot up with an inventory item.
        /// </summary>
        public void InsertItemLastSlot(GameItem item) {
            var maked_slot = FindFirstEmptySlot();
            if (maked_slot == null) { //없으면 맨 끝에 슬롯만들어서 추가해줌
                var new_obj = Pool.Spawn(this.row_source.transform).gameObject;
                new_obj.gameObject.SetActive(true);
                ChildAttachData.AttachToParent(this.scroll_root, new_obj);
                var new_row = new_obj.GetComponent<UI_Guardian_RowV2>();
                new_row.owner = this;
                PostAddRow(new_row);

                var row_list = new List<UI_Guardian_RowV2>();
                row_list.AddRange(row_items);
                row_list.Add(new_row);
                row_items = row_list.ToArray();
                foreach (var slot in new_row.slots) {
                    slot.owner2 = new_row;
                    slot.gameObject.SetActive(false);
                }
                maked_slot = new_row.slots[0];
            }
            if (maked_slot != null) {
                maked_slot.gameObject.SetActive(true);
                maked_slot.Setup(item);
            }
        }

        /// <summary>
        /// Linear search for the first slot holding a guardian with this uid. CheckAndRefresh uses
        /// it to restore the selection after a rebuild.
        /// </summary>
        public UI_Guardian_Item FindGuardianSlotUid(long uid) {
            foreach (var row in row_items) {
                foreach (var slot in row.slots) {
                    if (slot.GetGuardian() != null && slot.GetGuardian().GuardianUid == uid) {
                        return slot;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Linear search by item uid among the stone slots, used the same way to restore a selected
        /// stone.
        /// </summary>
        public UI_Guardian_Item FindItemSlotUid(long uid) {
            foreach (var row in row_items) {
                foreach (var slot in row.slots) {
                    if (slot.GetGuardianStone() != null && slot.GetGuardianStone().ItemUid == uid) {
                        return slot;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Collects every stone slot whose item RefId equals ref_id, in board order, and returns an
        /// empty list when none match.
        /// </summary>
        public List<UI_Guardian_Item> GetGuardianStoneList(int ref_id) {
            var ret = new List<UI_Guardian_Item>();
            foreach (var row in row_items) {
                foreach (var slot in row.slots) {
                    if (slot.GetGuardianStone() != null && slot.GetGuardianStone().RefId == ref_id) {
                        ret.Add(slot);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Flags the row to scroll to the top and calls RearrangeNow at once, unlike
        /// OnSlotSelChanged, which only sets the flags.
        /// </summary>
        public void SetForceScrollToTop(UI_Guardian_RowV2 row) {
            this.force_scroll_to_item = row;
            this.force_scroll_to_top = true;
            RearrangeNow();
        }

        /// <summary>
        /// Returns the first slot holding a common, TK or SP summon stone. Jewelry and rune items
        /// do not match.
        /// </summary>
        public UI_Guardian_Item FindFirstGuardianSummonStone() {
            foreach (var row in row_items) {
                foreach (var slot in row.slots) {
                    var item = slot.GetGuardianStone();
                    if (item != null) {
                        if(item.GetItemType() == StaticDataType.ItemType.GUARDIAN_SUMMON_STONE_COMMON ||
                            item.GetItemType() == StaticDataType.ItemType.GUARDIAN_SUMMON_STONE_TK ||
                            item.GetItemType() == StaticDataType.ItemType.GUARDIAN_SUMMON_STONE_SP) {
                            return slot;
                        }
                    }
                }
            }
            return null;
        }
    }
}
