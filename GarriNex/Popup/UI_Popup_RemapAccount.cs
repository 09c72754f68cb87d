/*
 * Shows a choice between the signed-in account and a previous account, each with its character
 * portrait, level, name and guardians, and reports which one was picked. The instance property
 * creates the popup from Resources on first use and sends it InitSingleton, which hides it and
 * wires both buttons. A caller yields on Spawn, which polls every 0.1 seconds until popup_end is
 * set. The caller then reads select_result: true for the old account, false for the current one or
 * when the old account's data is missing.
 */
using TelteLor;
using TelteLor.UI;
using GarriNex.Effect;
using GarriNex.MainUI;
using GarriNex.SandBox;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace GarriNex.Popup
{
    public class UI_Popup_RemapAccount : PopupPanel
    {
        public ButtonControl btn_current;
        public ButtonControl btn_old;
        public Texture[] char_icons;
        public MeshSprite image_char;
        public TextLabel char_level;
        public TextLabel char_name;
        public UI_SelectDeck_Item[] guardians;
        public MeshSprite image_char_old;
        public TextLabel char_level_old;
        public TextLabel char_name_old;
        public UI_SelectDeck_Item[] guardians_old;
        [HideInInspector]
        public bool select_result;
        /// <summary>
        /// Ends the polling loop in Spawn. It is set by a confirmed choice or by a failed InitData.
        /// </summary>
        private bool popup_end;
        public static UI_Popup_RemapAccount _instance;

        public UI_Popup_RemapAccount()
            : base()
        {
        }

        public static UI_Popup_RemapAccount instance
        {
            get
            {
                if (_instance == null)
                {
                    // Created on first access and activated before InitSingleton, which
                    // deactivates it again until Show.
                    GameObject popup_object = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("ui/UI_Popup_RemapAccount", typeof(GameObject)));
                    popup_object.name = "UI_Popup_RemapAccount";
                    _instance = popup_object.GetComponent<UI_Popup_RemapAccount>();
                    if (_instance != null)
                    {
                        MainUI_AttachData.AttachToCamera(_instance);
                        popup_object.SetActive(true);
                        _instance.SendMessage("InitSingleton");
                    }
                }
                return _instance;
            }
        }

        private void InitSingleton()
        {
            _instance = this;
            base.gameObject.SetActive(false);
            this.btn_current.SetCallback(base.gameObject, "OnBtnCurrent");
            this.btn_old.SetCallback(base.gameObject, "OnBtnOld");
            return;
        }

        public IEnumerator Spawn(string prev_account_id)
        {
            this.popup_end = false;
            this.select_result = false;
            this.Show(prev_account_id);
            while (!this.popup_end)
            {
                yield return new WaitForSeconds(0.1f);
            }
            yield break;
        }

        private void Show(string prev_account_id)
        {
            // Without the old account's character or guardians, the popup never opens and Spawn
            // returns at once with select_result false.
            if (!this.InitData(prev_account_id))
            {
                this.popup_end = true;
            }
            else
            {
                InputModule.LayerUp();
                BaseControl.SetInputLayer(base.transform, InputModule.layer);
                base.gameObject.SetActive(true);
                base.FadeIn();
            }
            return;
        }

        private void Hide()
        {
            InputModule.LayerDown();
            base.FadeOut();
            return;
        }

        private void OnFadeEnd(bool is_fade_out)
        {
            if (is_fade_out)
            {
                base.gameObject.SetActive(false);
            }
            return;
        }

        private bool InitData(string old_account_id)
        {
            PlayerCharacter current_char = GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter();
            Guardian[] current_guardians = current_char.GetGuardians_From_SkillSelected();
            PlayerCharacter old_char = Friends.instance.GetPlayerCharacterByAccountId(old_account_id);
            if (old_char == null)
            {
                return false;
            }
            Guardian[] old_guardians = Friends.instance.GetGuardians(old_char.AccountId, old_char.AccountType);
            if (old_char == null || old_guardians == null)
            {
                return false;
            }
            // Class is used 1-based, so class 1 takes char_icons[0].
            this.image_char.SetTexture(this.char_icons[current_char.Class - 1]);
            this.char_level.SetText("Lv." + current_char.Level);
            this.char_name.SetText(current_char.Name);
            // Slots past the guardian count are cleared with null; for example, 3 slots and 2
            // guardians leave slot 2 empty.
            for (int index = 0; index < this.guardians.Length; index++)
            {
                if (index < current_guardians.Length)
                {
                    this.guardians[index].Setup(current_guardians[index]);
                }
                else
                {
                    this.guardians[index].Setup((Guardian)null);
                }
            }
            this.image_char_old.SetTexture(this.char_icons[old_char.Class - 1]);
            this.char_level_old.SetText("Lv." + old_char.Level);
            this.char_name_old.SetText(old_char.Name);
            for (int index = 0; index < this.guardians_old.Length; index++)
            {
                if (index < old_guardians.Length)
                {
                    this.guardians_old[index].Setup(old_guardians[index]);
                }
                else
                {
                    this.guardians_old[index].Setup((Guardian)null);
                }
            }
            return true;
        }

        private IEnumerator OnBtnCurrent(ButtonControl b)
        {
            // A second confirmation popup is awaited first. If it returns false, this popup stays
            // open so the player can choose again.
            yield return base.StartCoroutine(UI_Popup.Spawn_HSP_Remap_Account(false));
            if (UI_Popup.hsp_remap_account_result)
            {
                this.Hide();
                this.popup_end = true;
                this.select_result = false;
            }
            yield break;
        }

        private IEnumerator OnBtnOld(ButtonControl b)
        {
            yield return base.StartCoroutine(UI_Popup.Spawn_HSP_Remap_Account(true));
            if (UI_Popup.hsp_remap_account_result)
            {
                this.Hide();
                this.popup_end = true;
                // True tells the caller of Spawn that the old account was chosen.
                this.select_result = true;
            }
            yield break;
        }
    }
}
