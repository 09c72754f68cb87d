/*
 * Asks the player to type a localized confirmation word before the account is unregistered. Show
 * fills the description with that word inserted and clears the input. OnBtnOk compares the typed
 * text with the same localized string. On a mismatch the popup closes and an alert appears. On a
 * match it hides the options screen, calls the unregister routine outside the editor and then
 * closes.
 */
using UnityEngine;
using System.Collections;
using TelteLor;
using TelteLor.MiniJSON;
using TelteLor.UI;
using GarriNex.MainUI;
using GarriNex.SNS;
using GarriNex.SandBox;
using System.Collections.Generic;

namespace GarriNex.Popup
{
    public class UI_Popup_WithdrawAccount : PopupPanel
    {
        public static UI_Popup_WithdrawAccount instance;
	
        public ButtonControl btn_ok;
        public ButtonControl btn_cancel;
        public ButtonControl btn_close;

        public TextInputControl input_name;

        public TextLabel txt_desc;

        void InitSingleton()
        {
            instance = this;
            gameObject.SetActive(false);
            btn_ok.SetCallback(gameObject, "OnBtnOk");
            btn_cancel.SetCallback(gameObject, "OnBtnCancel");
            // The close button reuses the cancel handler, so both simply hide the popup.
            btn_close.SetCallback(gameObject, "OnBtnCancel");
        }

        public void Show()
        {
            InputModule.LayerUp();
            BaseControl.SetInputLayer(transform, InputModule.layer);
            
			txt_desc.SetTextBlocks(TextLabel.MakeTextBlocks(MultiLangTable.GetString( "POPUP_UNREGISTER_STEP2_DESC", MultiLangTable.GetString( "POPUP_UNREGISTER_PASSWORD" ) )));
			input_name.SetText(string.Empty);

            gameObject.SetActive(true);
            FadeIn();
        }

        public void Hide()
        {
            InputModule.LayerDown();

            FadeOut();
        }

        void OnFadeEnd(bool is_fade_out)
        {
            if (is_fade_out)
            {
                gameObject.SetActive(false);
            }
        }

        IEnumerator OnBtnOk(ButtonControl b)
        {
            string txt = input_name.GetText();
			
            string password = MultiLangTable.GetString("POPUP_UNREGISTER_PASSWORD");

            // The comparison is exact and case-sensitive, so any extra space or different letter
            // case fails it.
            if (txt != password)
            {
                Hide();
                UI_Popup.Spawn_CommonAlert(MultiLangTable.GetString("POPUP_UNREGISTER_NEED_PASSWORD"));
                yield break;
            }

            UI_Option.instance.Hide();

            // In the editor the unregister call is skipped, so only the UI closes.
            if (Application.isEditor == false)
            {
                yield return GarriNex.HSPControl.instance.UnregisterAccount();
            }

            Hide();
        }

        void OnBtnCancel(ButtonControl b)
        {
            Hide();
        }
    }
}
