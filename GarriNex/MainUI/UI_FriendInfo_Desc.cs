/*
 * Shows the detail strip under a selected friend row, picks its buttons by the friend list's
 * current tab, and runs their actions. Setup stores the row's UI_FriendInfo_Item, and every
 * handler reads that item's pc_data for the account id, account type and character uid. The look
 * handler fills the shared UI_FriendInfo panel with the friend's equipment, deck guardians and
 * model. It loads each part from the server only when that part is not cached yet. The other
 * buttons remove a friend, reject an invitation or start a friend battle, and a tutorial step can
 * be told of a friend request through a stored callback.
 */
using TelteLor.Scene;
using TelteLor.UI;
using GarriNex.Popup;
using GarriNex.SandBox;
using System.Collections;
using UnityEngine;
using TelteLor;

namespace GarriNex.MainUI
{
    public class UI_FriendInfo_Desc : AlphaFader
    {
        /// <summary>
        /// Counts finished fade-ins: OnFadeEnd adds one each time the strip ends a fade-in.
        /// </summary>
        private int cur_loading_index = 0;

        /// <summary>
        /// Uid of the friend last shown by OnBtnLook. A second tap on the same friend returns at
        /// once, before any clearing or loading.
        /// </summary>
        public int cur_user_uid = 0;

        public ButtonControl btn_look;
        public FrameBoard board;
        public TextLabel text_desc;
        public ButtonControl btn_remove;

        public ButtonControl btn_no;

        public ButtonControl btn_start_battle;
        
        [HideInInspector]
        public UI_FriendInfo_Item item;
        
        private TA_InviteFriend tutorial_callback;

        public Vector3 pos_btn_left = Vector3.zero;
        public Vector3 pos_btn_center = Vector3.zero;

        /// <summary>
        /// Buttons are bound by method name, so each string must match the name of its handler
        /// below.
        /// </summary>
        public override void Start()
        {
            base.Start();
            btn_look.SetCallback(gameObject, "OnBtnLook");
            btn_remove.SetCallback(gameObject, "OnBtnRemove");
            btn_no.SetCallback(gameObject, "OnBtnNo");
            btn_start_battle.SetCallback(gameObject, "OnBtnStartBattle");
        }

        /// <summary>
        /// Each call first hides the optional buttons and centers the look button, so a reused
        /// strip carries nothing over from an earlier tab. Tab 0 shows remove. When the
        /// guardian_evolve patch is not applied, tab 0 also shows the battle button and moves look
        /// to the left. Tab 1 only changes the text, and tab 2 shows the reject button.
        /// </summary>
        public void Setup(UI_FriendInfo_Item i)
        {
            this.item = i;
            btn_remove.gameObject.SetActive(false);
            btn_no.gameObject.SetActive(false);
            btn_start_battle.gameObject.SetActive(false);
            btn_look.transform.localPosition = pos_btn_center;

            switch (UI_FriendInfo.instance.GetTabIndex())
            {
                case 0:
                    btn_remove.gameObject.SetActive(true);
                    text_desc.SetText(MultiLangTable.GetString("MENU_FRIENDS_INGAME_DESC"));

                    if (!VersionConfig.IsPatchApplied("guardian_evolve"))
                    {
                        btn_start_battle.gameObject.SetActive(true);
                        btn_look.transform.localPosition = this.pos_btn_left;
                    }

                    break;

                case 1:
                    text_desc.SetText(MultiLangTable.GetString("MENU_FRIENDS_RECOMMAND_DESC"));
                    break;

                case 2:
                    btn_no.gameObject.SetActive(true);
                    text_desc.SetText(MultiLangTable.GetString("MENU_FRIENDS_INVITE_REQUEST_DESC"));
                    break;
            }

            Clipper.Setup_R(gameObject, UI_FriendInfo.instance.clipper);
        }

        public void OnFadeEnd(bool is_fade_out)
        {
            if (is_fade_out == false)
            {
                cur_loading_index++;
            }
        }

        /// <summary>
        /// Board height in local units plus a 0.005 gap; for example, size.y 0.3 at scale 1 gives
        /// 0.305.
        /// </summary>
        public float GetHeight()
        {
            return board.size.y * board.transform.localScale.y + 0.005f;
        }

        public void UpdateButton()
        {
        }

        /// <summary>
        /// Fills the shared panel in a fixed order: owner info, clear old slots, equipment, skills,
        /// guardians, then the model. Input goes up one layer for the whole load, so taps are
        /// blocked until LayerDown at the end. The early return comes before LayerUp, so it leaves
        /// no layer raised.
        /// </summary>
        private IEnumerator OnBtnLook(ButtonControl b)
        {
            if (cur_user_uid == item.pc_data.UserUid)
                yield break;

            cur_user_uid = item.pc_data.UserUid;

            UI_FriendInfo.instance.SetSelectCharOwnerInfo(item.pc_data.AccountId, item.char_name.text, item.char_level.text);

            // Clears the three guardian buttons, the three skill slots and every equip slot but
            // the last, so nothing from the friend viewed before stays on screen if a load brings
            // nothing.
            for (int i = 0; i < 3; i++)
            {
                UI_FriendInfo.instance.btn_guardians[i].gameObject.SetActive(false);
                UI_FriendInfo.instance.slot_skills[i].MakeEmpty();
            }

            for (int i = 0; i < UI_FriendInfo.instance.slots.Length - 1; i++)
            {
                UI_FriendInfo.instance.slots[i].MakeEmpty();
            }

            InputModule.LayerUp();

            PcEquipSlot pc_slot = null;
            var result = new TelteLor.MiniJSON.JsonDic();

            // Uses cached equipment when it is there; otherwise it asks the server to fill
            // pc_data. On any result other than ok, pc_slot stays null and the slots stay empty.
            if (item.pc_data.IsLoadedEquipInfo())
            {
                pc_slot = item.pc_data.GetEquips();
            }
            else
            {
                yield return GarriNexSandBox.instance.LoadFriendInfoEquipReq(item.pc_data.AccountId, item.pc_data.AccountType, item.pc_data.PcUid, result);
                if (result.GetString("result") == "ok")
                {
                    pc_slot = item.pc_data.GetEquips();
                }
            }

            if (pc_slot != null)
            {
                // 장착된 아이템을 셋업합니다.
                var equips = pc_slot.GetEquips();
                foreach (var v in equips)
                {
                    int index = -1;
                    // Maps equip keys to display slot order: key 3 goes to slot 0, 5 to 1, 1 to 2,
                    // 2 to 3, 8 to 4, 9 to 5. Any other key keeps index -1 and is skipped by the
                    // bounds check.
                    switch (v.Key)
                    {
                        case (short)EquipCtrl.EquipSlot.EQUIP_HEAD_WEAPON:
                            index = 0;
                            break;
                        case (short)EquipCtrl.EquipSlot.EQUIP_ARMOR:
                            index = 1;
                            break;
                        case (short)EquipCtrl.EquipSlot.EQUIP_LEG_ACCESSORY:
                            index = 2;
                            break;
                        case (short)EquipCtrl.EquipSlot.EQUIP_HEAD_EXPENDITURE:
                            index = 3;
                            break;
                        case (short)EquipCtrl.EquipSlot.EQUIP_ARM_WEAPON:
                            index = 4;
                            break;
                        case (short)EquipCtrl.EquipSlot.EQUIP_ARM_ACCESSORY:
                            index = 5;
                            break;
                    }

                    if (index >= 0 && index < UI_FriendInfo.instance.slots.Length)
                    {
                        UI_FriendInfo.instance.slots[index].Setup(v.Value);
                    }
                }
            }

            // Skills and guardians are requested only when not cached yet. The result dictionary
            // is cleared first so each request writes into an empty one.
            if (!item.pc_data.IsLoadedSkillInfo())
            {
                result.Clear();
                yield return GarriNexSandBox.instance.LoadFriendInfoSkillActiveReq(item.pc_data.AccountId, item.pc_data.AccountType, item.pc_data.PcUid, result);
            }
            
            if (!Friends.instance.IsLoadedFriendGuardians(item.pc_data.AccountId, item.pc_data.AccountType))
            {
                result.Clear();
                yield return GarriNexSandBox.instance.LoadFriendInfoGuardiansReq(item.pc_data.AccountId, item.pc_data.AccountType, result);
            }

            
            // 친구의 가디언을 불러옵니다.
            string guardian_key = item.pc_data.AccountId + ":" + item.pc_data.AccountType;
            System.Collections.Generic.List<Guardian> list_guardians = null;
            // Guardians are cached per friend under the key accountId:accountType, built from the
            // same pair passed to the load request. With no cached list, the guardian buttons stay
            // hidden.
            if (Friends.instance.guardians_list.TryGetValue(guardian_key, out list_guardians))
            {
                // 팀에 담긴 가디언
                System.Collections.Generic.List<long> deck_guardian = null;
                deck_guardian = item.pc_data.GetSkillSelected().GetGuardians();

                int slot_index = 0;
                // Walks the deck in order and puts matching guardians in buttons 0 to 2. A uid
                // missing from the friend's list takes no button, so later guardians move up, and
                // no more than three are shown.
                foreach (var guardian_uid in deck_guardian)
                {
                    if (slot_index > 2)
                        break;

                    foreach (var g in list_guardians)
                    {
                        if (guardian_uid == g.GuardianUid)
                        {
                            UI_FriendInfo.instance.btn_guardians[slot_index].gameObject.SetActive(true);
                            UI_FriendInfo.instance.btn_guardians[slot_index].Setup(g);
                            slot_index++;
                            break;
                        }
                    }                    
                }
            }

            UI_FriendInfo.instance.SetCharacterModel(item.pc_data);
            InputModule.LayerDown();
        }

        /// <summary>
        /// Only spawns the remove-friend popup with the friend's name and account pair; nothing is
        /// removed in this method.
        /// </summary>
        private void OnBtnRemove(ButtonControl b)
        {
            UI_Popup.Spawn_RemoveFriend(item.char_name.text, item.pc_data.AccountId, item.pc_data.AccountType);
        }

        public void SetTutorialCallback(TA_InviteFriend tc)
        {
            this.tutorial_callback = tc;
        }

        /// <summary>
        /// Forwards a step value to the tutorial callback if one was set. The row's friend-request
        /// handler sends 0 on tap and 1 when the request has finished.
        /// </summary>
        public void TutorialRequestComplete(int s)
        {
            if (tutorial_callback != null)
                tutorial_callback.OnRequestComplete(s);
        }

        /// <summary>
        /// On ok the panel's invitation list is reset; otherwise the raw result string is shown as
        /// the alert text.
        /// </summary>
        private IEnumerator OnBtnNo(ButtonControl b)
        {
            var result = new TelteLor.MiniJSON.JsonDic();

            yield return GarriNexSandBox.instance.RejectIngameFriendInvitationReq(item.pc_data.AccountId, item.pc_data.AccountType, result);

            if (result.GetString("result") == "ok")
            {
                UI_FriendInfo.instance.ResetInviteRequest();
            }
            else
            {
                UI_Popup.Spawn_CommonAlert(result.GetString("result"));
            }
        }

        /// <summary>
        /// With renewal_guardian_ui applied, the friend panel hides and deck selection opens in PVP
        /// mode for this friend. Otherwise a server battle request is sent, and its result is not
        /// read here.
        /// </summary>
        private IEnumerator OnBtnStartBattle(ButtonControl b)
        {
            if (VersionConfig.IsPatchApplied("renewal_guardian_ui"))
            {
                UI_FriendInfo.instance.Hide();
                UI_Stage_Deck_Select.instance.ShowPvpBattle(FieldBattleMode.PVP, this.item.pc_data.AccountId, this.item.pc_data.AccountType);
            }
            else
            {
                var result = new TelteLor.MiniJSON.JsonDic();
                yield return GarriNexSandBox.instance.TryToStartFriendBattle(item.pc_data.AccountId, item.pc_data.AccountType, result);

            }

        }

    }
}
