/*
 * Unlocks a locked rune slot on a guardian by giving up a material guardian and paying gold. Setup
 * must run first, because later calls read the guardian and slot id it stores. It looks up the
 * cost and the required material grade, then switches the board to the socket view.
 * SetMaterialGuardian fills the material slot, but only once the previous slot is open.
 * OnBtnSocket checks gold, sends the extend request while input is blocked, plays effects,
 * refreshes the owner's rune slots and reselects through the owner. Hide fades out, clears the
 * owner's update lock and returns the board to the menu view.
 */
using UnityEngine;
using System.Collections;

using TelteLor;
using TelteLor.UI;
using TelteLor.MiniJSON;
using GarriNex.Popup;
using GarriNex.SandBox;
using GarriNex.Effect;
using TelteLor.Scene;

namespace GarriNex.MainUI
{
    /// <summary>
    /// Menu for unlocking a locked rune slot by giving up a material guardian and paying gold.
    /// </summary>
    public class UI_Guardian_Equip_Menu_Locked : PopupPanel
    {
        /// <summary>
        /// Panel that opened this menu. Hide clears its update lock, and a successful unlock
        /// refreshes its slots and reselects through it.
        /// </summary>
        public UI_Guardian_Equip owner;
        /// <summary>
        /// Holds the material guardian. OnBtnSocket reads the guardian here as the one given up in
        /// the request.
        /// </summary>
        public UI_Guardian_Item mat_slot;

        public TextLabel txt_desc;
        public TextLabel txt_cost;
        public UI_GuardianBoxV2.StateButton btn_create_socket;

        public Texture tex_empty_guardian;

        public ButtonControl btn_help;

        /// <summary>
        /// Gold price of the unlock, set by Setup from a table record. It stays 0 when no record is
        /// found.
        /// </summary>
        long cost = 0;

        /// <summary>
        /// Slot id being unlocked, in the owner's 1 to 3 numbering. The slot before it is checked
        /// as target_slot_id - 1.
        /// </summary>
        short target_slot_id;

        public Transform effect_pivot;
        GarriNex.SandBox.Guardian target_guardian;
        void Awake()
        {
            btn_create_socket.SetCallback(gameObject, "OnBtnSocket");

            if (btn_help != null)
            {
                btn_help.SetCallback(gameObject, "OnBtnHelp");
            }
        }

        public void Setup(GarriNex.SandBox.Guardian g, short slot_id)
        {
            target_guardian = g;
            target_slot_id = slot_id;
            mat_slot.Init();
            // The button starts disabled, and only SetMaterialGuardian enables it once a material
            // has been placed.
            btn_create_socket.btn_enable = false;
            cost = 0;

            // Cost and required grade come from one of two tables, picked by whether the
            // guardian_evolve patch is applied.
            if (VersionConfig.IsPatchApplied("guardian_evolve"))
            {
                // A slot can be opened only after the one before it. The text asks for a material
                // or for the previous slot first.
                if (false == g.IsLockEquipItemSlot((short)(slot_id - 1)))
                {
                    txt_desc.SetText(MultiLangTable.GetString("RUNE_UNLOCK_NEED_MATERIAL_GUARDIAN"));
                }
                else
                {
                    txt_desc.SetText(MultiLangTable.GetString("RUNE_UNLOCK_NEED_PRE_RUNE_SLOT_FIRST"));
                }

                // The record is keyed by grade and by how far the slot lies past the guardian's
                // base slots. For example, with 1 base slot, slot 3 looks up offset 2.
                RefRuneSlotExtension.RefRuneSlotExtension_Record rec =
                    RefRuneSlotExtension.GetInstance().Get((byte)g.GetGrade(), slot_id - g.GetBaseEquipSlot());
                if (null != rec)
                {
                    cost = rec.cost;
                    mat_slot.SetupNeedGuardian(rec.require_guardian_grade, tex_empty_guardian);
                }
                else
                {
                    mat_slot.board.SetTexture(tex_empty_guardian);
                }
            }
            else
            {
                if (false == g.IsLockEquipItemSlot((short)(slot_id - 1)))
                {
                    txt_desc.SetText(MultiLangTable.GetString("POPUP_RUNE_SOCKET_BTN_DESC"));
                }
                else
                {
                    txt_desc.SetText(MultiLangTable.GetString("RUNE_UNLOCK_NEED_PRE_RUNE_SLOT_FIRST"));
                }

                // This table is keyed by grade alone, so every locked slot of a guardian of that
                // grade gets the same cost and material grade.
                RefGuardianGradeInfo.RefGuardianGradeInfo_Record rec =
                    RefGuardianGradeInfo.instance.Get((byte)g.GetGrade());
                if (null != rec)
                {
                    cost = (long)rec.extend_rune_slot_cost;
                    mat_slot.SetupNeedGuardian((byte)rec.req_guardian_grade_to_extend, tex_empty_guardian);
                }
                else
                {
                    mat_slot.board.SetTexture(tex_empty_guardian);
                }
            }


            
            // A cost of 0 means no table record was found, so a dash is shown in place of a price.
            if (0 != cost)
                txt_cost.SetText(cost.ToString("N0"));
            else txt_cost.SetText("- ");

            UI_GuardianBoxV2.instance.SetShowType(UI_Guardian_BoardV2.ShowType.Rune_Socket);
        }

        public void SetMaterialGuardian(GarriNex.SandBox.Guardian g)
        {
            // Refuses a material while the previous slot is still locked. The socket button stays
            // disabled.
            if (target_guardian.IsLockEquipItemSlot((short)(target_slot_id - 1)))
            {
                UI_Popup.Spawn_CommonAlert(MultiLangTable.GetString("RUNE_UNLOCK_NEED_PRE_RUNE_SLOT_FIRST"));
                return;
            }

            // Placing a material again replaces the one shown before.
            mat_slot.Setup(g); 
            btn_create_socket.btn_enable = true;
        }

        void OnFadeEnd()
        {
            if (is_fade_out) gameObject.SetActive(false);
        }

        public void Show()
        {
            // Returning early keeps repeated Show calls from restarting the fade-in.
            if (gameObject.activeSelf)
                return;

            gameObject.SetActive(true);
            this.FadeIn();
        }

        public void Hide()
        {
            // Nothing happens on an already hidden panel, so the owner's lock and the board view
            // are only reset by a real close.
            if (!gameObject.activeSelf)
                return;

            this.FadeOut();
            owner.Restore();
            UI_GuardianBoxV2.instance.SetShowType(UI_Guardian_BoardV2.ShowType.Menu);
        }

        IEnumerator OnBtnSocket(ButtonControl b)
        {
            // Gold is checked locally before the request, and nothing is sent if it's short.
            if (cost > GarriNexSandBox.instance.GetGameUserInfo().Gold)
            {
                UI_Popup.Spawn_NotEnoughMoney(
                            MultiLangTable.GetString("POPUP_NOT_ENOUGH_GOLD"),
                            UI_CashShop.Category_Type.Gold,
                            0);
                yield break;
            }

            // Raises the input layer so taps are blocked during the request. Both the success path
            // and the error path lower it again.
            InputModule.LayerUp();

            GarriNex.SandBox.Guardian mat_guardian = mat_slot.GetGuardian();

            // Names and type are read before the request so the events can still be written after
            // the material guardian is given up.
            string target_g_name = target_guardian.GetName_en();
            string mat_g_name = mat_guardian.GetName_en();
            int mat_g_type = mat_guardian.GetGuardianType();
 
            JsonDic result = new JsonDic();
            yield return GarriNexSandBox.instance.ExtendRuneSocketReq(
                target_guardian.GuardianUid, mat_guardian.GuardianUid, result);

            if (result.GetString("result") == "ok")
            {
                btn_create_socket.btn_enable = false;
                GA_GarriNexEvent.WriteEvent_RuneSocket(target_g_name, mat_g_name);
                GA_GarriNexEvent.WriteEvent_DiscardedGuardian(mat_g_name, mat_g_type, DiscardWhy._Material_Rune);

                Effect_BasicParam.Spawn("ui_rune_enhance",
                    AssetType.etc, effect_pivot, effect_pivot, null);

                // The second effect plays at the owner's pivot for its currently selected slot
                // index.
                Effect_BasicParam.Spawn("ui_rune_enhance",
                    AssetType.etc, owner.equip_effect_pivots[owner.SelectedEquipIndex],
                    owner.equip_effect_pivots[owner.SelectedEquipIndex] , null);

                yield return new WaitForSeconds(1f);

                // Empties the material slot and restores the empty guardian picture, ready for
                // another unlock.
                mat_slot.Init();
                mat_slot.board.SetTexture(tex_empty_guardian);

                // Rebuilds the owner's slot row so the new lock state is shown before the menu is
                // picked again.
                owner.RefreshRuneSlot();
                yield return new WaitForSeconds(1f);
            }
            else
            {
                // Lowered before yield break so input is not left blocked after an error.
                InputModule.LayerDown();

                UI_Popup.Spawn_CommonSendReqError(result.GetString("result"));
                yield break;
            }

            // The owner picks its menu from the guardian's current lock and equip state, so a slot
            // that is no longer locked opens a different menu than this one.
            owner.OnSelectChanged();

            InputModule.LayerDown();
        }

        void OnBtnHelp(ButtonControl b)
        {
            UI_ContentsGuide.instance.ShowDirectGuide((int)UI_ContentsGuide.eGuideList.RUNE_DROP, (int)UI_ContentsGuide.BtnType.RUNE_SLOT_EXPAND, 0, 0);
        }
    }
}
