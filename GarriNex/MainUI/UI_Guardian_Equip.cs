/*
 * Shows a guardian's equipment panel: slot 0 holds the guardian and slots 1 to 3 hold runes, which
 * are shown as equipped, empty, socket-locked or unavailable past the guardian's slot count. Touch
 * input picks a slot, and OnSelectChanged opens the locked, empty or enchant popup for it.
 * OnSelectChanged also switches the UI_GuardianBoxV2 board view and sets update_lock, which makes
 * Show ignore calls until a popup's Hide calls Restore. Equipping and setting the leader send
 * server requests in coroutines. Those coroutines raise the input layer while they wait, which
 * stops Process_Input running, and lower it again when they finish.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using TelteLor;
using TelteLor.UI;
using TelteLor.Scene;
using TelteLor.MiniJSON;

using GarriNex.Popup;
using GarriNex.SandBox;
using GarriNex.Effect;

namespace GarriNex.MainUI
{
    public class UI_Guardian_Equip : AlphaFader
    {
        public Transform root_rune_slot;
        /// <summary>
        /// The array index is the slot id passed to the guardian's GetEquipedItem and
        /// IsLockEquipItemSlot, so slots must stay in that order.
        /// </summary>
        public UI_Guardian_Item[] slots; // 0 - guardian, 1~ rune
        public MeshSprite[] unactivate_slots; // 1~3
        public MeshSprite select_frame;
        public Transform[] equip_effect_pivots; // 1 ~ 3

        public ButtonControl btn_leader_set;
        public FrameBoard board_btn_leader_set;
        public Transform icon_check_leader;

        /// <summary>
        /// Index into slots of the current selection, where 0 means the guardian itself is
        /// selected. FindSlot overwrites it as a side effect, so callers that only want a hit test
        /// save and restore it.
        /// </summary>
        short selected_index = 0;
        UI_Guardian_Item selected_slot;
        public short SelectedEquipIndex { get { return selected_index; } }
        /// <summary>
        /// Number of rune slots the guardian in slot 0 can use. OnSelectChanged opens a popup only
        /// for indexes from 1 up to this value.
        /// </summary>
        public int MaxSlotableNum { get { return slots[0].GetGuardian().GetMaxEquipSlot(); } }

        public Texture tex_rune_lock;
        public Texture tex_rune_empty;
        public UI_Guardian_Info_Help guardian_info;

        [HideInInspector]
        public bool update_lock = false;

        public UI_Guardian_Equip_Menu_Empty popup_menu_empty;
        public UI_Guardian_Equip_Menu_Locked popup_menu_locked;
        public UI_Guardian_Equip_Menu_Enchant popup_menu_enchant;

        public Transform tooltip_root;
        public TextLabel txt_tooltip;

        public GarriNex.SandBox.Guardian maneged_guardian { get { return slots[0].GetGuardian(); } }
        /// <summary>
        /// Process_Input runs only while InputModule.layer equals this value, so raising the layer
        /// in the coroutines blocks touches on this panel.
        /// </summary>
        public int control_layer;
        public override void Awake()
        {
            btn_leader_set.SetCallback(gameObject, "OnBtnLeaderSet");
            tooltip_root.gameObject.SetActive(false);
        }

        void OnFadeEnd(bool is_fade_out)
        {
            if (is_fade_out) gameObject.SetActive(false);
        }

        /// <summary>
        /// When g is null, the call only refreshes the leader button and hides the popups and the
        /// selection frame for the guardian already shown, and it returns before any slot is set up
        /// again. When no guardian is shown either, it does nothing.
        /// </summary>
        public void Show(GarriNex.SandBox.Guardian g)
        {
            if (null == g && null == slots[0].GetGuardian())
                return;

            if (update_lock)
                return;

            GarriNex.SandBox.Guardian shown = (null != g) ? g : slots[0].GetGuardian();

            // The leader button is disabled for the guardian that is already the leader and for a
            // RuneShared guardian, and only the leader gets the check icon.
            if (UI_GuardianBoxV2.GetRepresentedGuardianUid() == shown.GuardianUid)
            {
                icon_check_leader.gameObject.SetActive(true);
                btn_leader_set.btn_enable = false;
                board_btn_leader_set.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
            }
            else if (GarriNex.SandBox.Guardian.GuardianUsageType.RuneShared == shown.UsageType)
            {
                icon_check_leader.gameObject.SetActive(false);
                btn_leader_set.btn_enable = false;
                board_btn_leader_set.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
            }
            else
            {
                icon_check_leader.gameObject.SetActive(false);
                btn_leader_set.btn_enable = true;
                board_btn_leader_set.SetShader(Shader.Find("DSCommon/UI/Basic"));
            }

            if (!gameObject.activeSelf)
                gameObject.SetActive(true);

            popup_menu_enchant.gameObject.SetActive(false);
            popup_menu_empty.gameObject.SetActive(false);
            popup_menu_locked.gameObject.SetActive(false);
            select_frame.gameObject.SetActive(false);

            if (null == g)
                return;

            slots[0].Setup(g);
            RefreshRuneSlot();
        }

        /// <summary>
        /// Only checks whether this guardian is the leader, without the RuneShared case that Show
        /// also handles.
        /// </summary>
        private void RefreshRepresentGuardianState()
        {
            GarriNex.SandBox.Guardian g = slots[0].GetGuardian();

            btn_leader_set.btn_enable = !(UI_GuardianBoxV2.GetRepresentedGuardianUid() == g.GuardianUid);
            if (btn_leader_set.btn_enable)
            {
                icon_check_leader.gameObject.SetActive(false);
                btn_leader_set.btn_enable = true;
                board_btn_leader_set.SetShader(Shader.Find("DSCommon/UI/Basic"));
            }
            else
            {
                icon_check_leader.gameObject.SetActive(true);
                btn_leader_set.btn_enable = false;
                board_btn_leader_set.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
            }
        }

        public void RefreshRuneSlot()
        {
            GarriNex.SandBox.Guardian g = slots[0].GetGuardian();

            // A RuneShared guardian shows no rune slots at all, so the whole rune root is hidden.
            if (GarriNex.SandBox.Guardian.GuardianUsageType.RuneShared == g.UsageType)
            {
                root_rune_slot.gameObject.SetActive(false);
                return;
            }

            root_rune_slot.gameObject.SetActive(true);

            int max_usable_num = g.GetMaxEquipSlot();

            // idx carries on from the first loop into the second. For example, with a maximum of
            // 2, slots 1 and 2 show their rune or an empty or locked texture, and slot 3 is
            // cleared, locked and covered by its unactivated sprite.
            short idx = 1;
            for ( ; idx <= max_usable_num; ++idx)
            {
                if (null != unactivate_slots[idx])
                    unactivate_slots[idx].gameObject.SetActive(false);
                GameItem gs = g.GetEquipedItem(idx);
                if (null != gs) slots[idx].Setup(gs);
                else
                {
                    slots[idx].Init();

                    if (g.IsLockEquipItemSlot(idx))
                        slots[idx].board.SetTexture(tex_rune_lock);
                    else
                        slots[idx].board.SetTexture(tex_rune_empty);
                }
            }

            for ( ; idx <= 3; ++idx )
            {
                if (null != unactivate_slots[idx])
                    unactivate_slots[idx].gameObject.SetActive(true);
                slots[idx].Init();
                slots[idx].MakeLock();
            }
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Resets every slot, returns the selection to the guardian, releases update_lock and hides
        /// the panel.
        /// </summary>
        public void ClearSelection()
        {
            slots[0].Init();
            foreach (var slot in slots)
                slot.Init();
            selected_index = 0;
            update_lock = false;
            Hide();
        }

        public void Restore()
        {
            update_lock = false;
        }

        /// <summary>
        /// With no rune, the selection goes back to the guardian menu. Otherwise the current slot's
        /// popup is reopened. The rune is posted as the selected item only when it differs from the
        /// stone already in the selected slot. When the guardian has changed and slot 0 is
        /// selected, the board shows the rune's menu instead.
        /// </summary>
        public void RestoreSelection(GarriNex.SandBox.Guardian g, GarriNex.SandBox.GameItem rune = null)
        {
            if (null == rune)
            {
                OnSameItemSelect(true);
                return;
            }

            OnSelectChanged(); 

            if (g == slots[0].GetGuardian() && g != null)
            {
                if(rune != slots[selected_index].GetGuardianStone())
                    UI_GuardianBoxV2.instance.PostSelectItem(rune);
            }
            else if (slots[selected_index].GetGuardianStone() != rune)
            {
                   if (0 != selected_index)
                       UI_GuardianBoxV2.instance.PostSelectItem(rune);
                   else UI_GuardianBoxV2.instance.SetShowMenu(rune);
            }
        }

        /// <summary>
        /// Selects the first slot from 1 upward that is neither locked nor holding a rune. If there
        /// is none, the selection stays on slot 1. For example, with slot 1 filled and slot 2
        /// empty, slot 2 is chosen.
        /// </summary>
        public void AutoSelectEquipableSlot()
        {
            selected_index = 1;

            GarriNex.SandBox.Guardian g = slots[0].GetGuardian();
            for (short idx = selected_index; idx < slots.Length; ++idx )
            {
                if (false == g.IsLockEquipItemSlot(idx) && null == g.GetEquipedItem(idx) )
                {
                    selected_index = idx;
                    break;
                }
            }

            selected_slot = slots[selected_index];

            OnSelectChanged();
        }

        /// <summary>
        /// Returns the selection to the guardian: the frame and any open slot popup are hidden, and
        /// the board shows the guardian's menu.
        /// </summary>
        void OnSameItemSelect(bool trace_select_guardian)
        {
            trace_select_guardian = true;

            selected_index = 0;
            select_frame.gameObject.SetActive(false);

            if (popup_menu_locked.gameObject.activeSelf)
            {
                popup_menu_locked.Hide();

                if(false == trace_select_guardian)
                    UI_GuardianBoxV2.instance.SetShowType(UI_Guardian_BoardV2.ShowType.Menu);
            }


            if (popup_menu_empty.gameObject.activeSelf)
            {
                popup_menu_empty.Hide();

                if (false == trace_select_guardian)
                    UI_GuardianBoxV2.instance.SetShowType(UI_Guardian_BoardV2.ShowType.Menu);
            }

            if (popup_menu_enchant.gameObject.activeSelf)
            {
                popup_menu_enchant.Hide();

                if (false == trace_select_guardian)
                    UI_GuardianBoxV2.instance.SetShowType(UI_Guardian_BoardV2.ShowType.Menu);
            }

            if(trace_select_guardian)
                UI_GuardianBoxV2.instance.SetShowMenu(slots[0].GetGuardian());
        }

        /// <summary>
        /// Slot 0 goes back to the guardian menu. A rune slot within MaxSlotableNum moves the frame
        /// there and opens one popup according to the slot's state: locked, holding a rune, or
        /// empty. Each popup has its own board view, and only this branch sets update_lock.
        /// </summary>
        public void OnSelectChanged()
        {
            if (null == slots[0].GetGuardian())
                return;

            if (0 == selected_index)
            {
                OnSameItemSelect(true);
            }
            else if (selected_index <= MaxSlotableNum)
            {
                select_frame.gameObject.SetActive(true);
                select_frame.transform.localPosition = selected_slot.transform.localPosition;
                // Restore runs first so that the lock is cleared by the popups' Hide calls before
                // it is set again at the end.
                Restore();

                if (maneged_guardian.IsLockEquipItemSlot(selected_index))
                {
                    popup_menu_enchant.gameObject.SetActive(false);
                    popup_menu_empty.gameObject.SetActive(false);
                    popup_menu_locked.Show();
                    popup_menu_locked.Setup(maneged_guardian, selected_index);
                    UI_GuardianBoxV2.instance.SetShowType(UI_Guardian_BoardV2.ShowType.Rune_Socket);
                }
                else if (null != maneged_guardian.GetEquipedItem(selected_index))
                {
                    popup_menu_locked.gameObject.SetActive(false);
                    popup_menu_empty.gameObject.SetActive(false);
                    popup_menu_enchant.Show();
                    popup_menu_enchant.Setup(maneged_guardian, selected_index);
                    UI_GuardianBoxV2.instance.SetShowType(UI_Guardian_BoardV2.ShowType.Rune_Compair);
                }
                else
                {
                    popup_menu_locked.gameObject.SetActive(false);
                    popup_menu_enchant.gameObject.SetActive(false);
                    popup_menu_empty.Show();
                    UI_GuardianBoxV2.instance.SetShowType(UI_Guardian_BoardV2.ShowType.Rune_Equip);
                }

                update_lock = true;
            }
            
        }

        void Update()
        {
            base.Update();
            Process_Input();
        }

        /// <summary>
        /// Returns the slot whose collider was hit, or null. It also sets selected_index to that
        /// slot's position.
        /// </summary>
        UI_Guardian_Item FindSlot(Collider col)
        {
            short idx = 0;
            foreach (UI_Guardian_Item slot in slots)
            {
                if (slot.col == col)
                {
                    selected_index = idx;
                    return slot;
                }
                ++idx;
            }

            return null;
        }

        UI_Guardian_Item down_icon = null;
        void Process_Input()
        {
            if (control_layer != InputModule.layer)
                return;

            TouchData data = null;

            data = InputModule.SingleTouchDown();
            if (null != data)
            {
                Collider col = InputModule.HitCollider(data.pos);
                if (null != col)
                {
                    // Only the slot found is needed here, so the index is put back after FindSlot.
                    short down_prev_index = selected_index;
                    down_icon = FindSlot(col);
                    selected_index = down_prev_index;
                    // Pressing a locked slot goes back to the guardian selection and shows a
                    // tooltip until the touch is released. Slots 2 and 3 have their own
                    // description text, and any other locked slot shows "-".
                    if (down_icon != null && 
                        UI_Guardian_Item.SlotType.Locked == down_icon.GetSlotType())
                    {
                        OnSameItemSelect(false);
                        selected_slot = slots[0];

                        TextLabel.TextBlock[] desc = null;
                        if (down_icon == slots[2])
                        {
                            desc = TextLabel.MakeTextBlocks(
                              MultiLangTable.GetString("UI_RUNE_UNACTIVATE_DESC_1"));
                        }
                        else if (down_icon == slots[3])
                        {
                           desc = TextLabel.MakeTextBlocks(
                                MultiLangTable.GetString("UI_RUNE_UNACTIVATE_DESC_2"));
                        }

                        Color c = new Color(
                            (float)0x56 / 255f,
                            (float)0x3F / 255f,
                            (float)0x3B / 255f
                            );
                        if (null != desc)
                        {
                            foreach (TextLabel.TextBlock tb in desc)
                                tb.color = c;
                            txt_tooltip.SetTextBlocks(desc);
                        }
                        else
                        {
                            txt_tooltip.SetColor(c);
                            txt_tooltip.SetText("-");
                        }
                        tooltip_root.gameObject.SetActive(true);
                    }
                }
            }

            data = InputModule.SingleTouchUp();
            if (null != data)
            {
                if (null != down_icon)
                {
                    Collider col = InputModule.HitCollider(data.pos);
                    if (null != col)
                    {
                        short up_prev_index = selected_index;
                        UI_Guardian_Item up_icon = FindSlot(col);
                        selected_index = up_prev_index;
                        // A tap counts only when the touch goes down and up on the same slot and
                        // that slot is not locked. Tapping the slot that is already selected
                        // deselects it and returns to the guardian. Tapping another slot selects
                        // it.
                        if (down_icon == up_icon && down_icon.GetSlotType() != UI_Guardian_Item.SlotType.Locked)
                        {
                            if (selected_slot == down_icon)
                            {
                                OnSameItemSelect(false);
                                selected_slot = slots[0];
                            }
                            else
                            {
                                // Called again only for its side effect of setting selected_index
                                // to the tapped slot before OnSelectChanged reads it.
                                FindSlot(col);
                                selected_slot = down_icon;
                                OnSelectChanged();
                            }
                            down_icon = null;
                        }
                    }
                }

                // Cleared and the tooltip hidden on every touch-up, even when the release lands
                // off the slot.
                down_icon = null;

                if (tooltip_root.gameObject.activeSelf)
                    tooltip_root.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Shows one of three confirmation popups for the selected slot: replacing an equipped
        /// rune, a rune whose main option the guardian cannot use, or a plain equip.
        /// </summary>
        public void EquipRune(GarriNex.SandBox.GameItem new_rune)
        {
            if (null != slots[selected_index].GetGuardianStone())
            {
                GarriNex.Popup.UI_Popup.Spawn_RuneOverlapEquipWarning(new_rune, selected_index);
            }
            else if (slots[0].GetGuardian().IsUnavailableMainOption(new_rune))
            {
                GarriNex.Popup.UI_Popup.Spawn_RuneEquipNotAvailableOptionWarniing(new_rune, selected_index);
            }
            else
            {
                GarriNex.Popup.UI_Popup.Spawn_RuneEquipWarning(new_rune, selected_index);
            }
        }

        public void EquipRuneAddApply(GarriNex.SandBox.GameItem rune, short slot_id)
        {
            StartCoroutine(_TryToEquipRune(rune, slot_id));
        }

        /// <summary>
        /// Each exit path lowers the input layer that this coroutine raises. The effect is spawned
        /// at equip_effect_pivots[slot_id], so that array is indexed by slot id like slots.
        /// </summary>
        IEnumerator _TryToEquipRune(GarriNex.SandBox.GameItem rune, short slot_id)
        {
            InputModule.LayerUp();

            TelteLor.MiniJSON.JsonDic result = new TelteLor.MiniJSON.JsonDic();

            GarriNex.SandBox.Guardian guardian = slots[0].GetGuardian();

            // The names are read before the request because the slot's old rune is replaced once
            // the request succeeds. The old name is needed for the discard analytics event.
            string target_g_name = guardian.GetName_en();
            string new_rune_name = rune.GetName_en();
            string old_rune_name = string.Empty;

            GameItem oldItem = guardian.GetEquipedItem(slot_id);
            if (null != oldItem)
            {
                old_rune_name = oldItem.GetName_en();
            }

            yield return GarriNexSandBox.instance.EquipRuneItemReq(
                guardian.GuardianUid, rune.ItemUid, slot_id, result);

            if (result.GetString("result") == "ok")
            {
                GA_GarriNexEvent.WriteEvent_RuneEquip(target_g_name, new_rune_name);
                if (false == string.IsNullOrEmpty(old_rune_name))
                {
                    GA_GarriNexEvent.WriteEvent_DiscardRune(old_rune_name, DiscardWhy._Replace);
                }

                UI_GuardianBoxV2.instance.guardian.Refresh(false);

                Transform tr_eff = equip_effect_pivots[slot_id];
                Effect_BasicParam.Spawn("ui_rune_equip_us",
                    AssetType.etc, tr_eff, tr_eff, null);


                Debug.LogError("test");
                // The short wait lets the equip effect start before the slot visuals are rebuilt.
                // The longer wait that follows keeps input blocked until the popup is refreshed.
                yield return new WaitForSeconds(0.2f);

                RefreshRuneSlot();
            }
            else
            {
                InputModule.LayerDown();

                UI_Popup.Spawn_CommonSendReqError(result.GetString("result"));
                yield break;
            }

            yield return new WaitForSeconds(1f);

            OnSelectChanged();

            InputModule.LayerDown();
        }

        /// <summary>
        /// Makes the shown guardian the leader. The tutorial callback, if any, is told 0 before the
        /// request and 1 after it, whether the request succeeds or fails. On failure, the error is
        /// only logged and the button state is left unchanged.
        /// </summary>
        IEnumerator OnBtnLeaderSet(ButtonControl b)
        {
            if (null != UI_GuardianBoxV2.instance.GetGuardianTutorialCallback())
            {
                UI_GuardianBoxV2.instance.GetGuardianTutorialCallback().OnSummonFinished(0);
            }

            InputModule.LayerUp();

            GarriNex.SandBox.Guardian g = slots[0].GetGuardian();
            PlayerCharacter pc_data = MainControl.instance.GetCharModel().char_data;
            pc_data.GetSkillSelected().SetSelectedId(2, 4, g.GuardianUid);

            List<long> represent_deck = new List<long>();
            // Eight entries, with the guardian's uid at index 4 and zeros everywhere else.
            represent_deck.AddRange(new long[] { 0,0,0,0,
                g.GuardianUid, 0, 0, 0});

            JsonDic result = new JsonDic();

            yield return GarriNexSandBox.instance.SavePcSkillSelectedReq((int)SkillSelected.CharSkillType.Guadian, represent_deck, result);
            if (result.GetString("result") == "ok")
            {
                pc_data.GetSkillSelected().SetSelectedId(2, 4, g.GuardianUid);

                icon_check_leader.gameObject.SetActive(true);
                btn_leader_set.btn_enable = false;
                board_btn_leader_set.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
                UI_GuardianBoxV2.instance.guardian.RefreshRepresentGuardianState();
            }
            else
            {
                Debug.LogError(result.GetString("result"));
            }

            if (null != UI_GuardianBoxV2.instance.GetGuardianTutorialCallback())
            {
                UI_GuardianBoxV2.instance.GetGuardianTutorialCallback().OnSummonFinished(1);
            }

            InputModule.LayerDown();
        }               
    }
}
