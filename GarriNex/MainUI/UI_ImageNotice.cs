/*
 * Shows an image notice popup with close, "not today" and open-link buttons, as a coroutine the
 * caller can wait on. Show reads the image and link URLs and skips the notice if it was dismissed
 * for today. It then waits until a button sets the state to Close and the fade-out has ended. The
 * "not today" choice is kept in PlayerPrefs under a hash of the image URL.
 */
using System;
using TelteLor;
using TelteLor.MiniJSON;
using TelteLor.UI;
using UnityEngine;
using System.Collections;

namespace GarriNex.MainUI
{
    public class UI_ImageNotice : PopupPanel
    {
        public static UI_ImageNotice instance;

        public ButtonControl btn_close;
        public ButtonControl btn_no_today;
        public ButtonControl bnt_go_url;

        public Transform icon_check;

        public Transform root_pivot;

        public PictureControl url_image;

        private bool check_no_today;
        public enum NotiState
        {
            Waitting = 0,
            Close = 1,
            Hiding = 2,
            HideEnd = 3
        }

        /// <summary>
        /// Waitting until a button closes the popup, Hiding during the fade-out, and HideEnd once
        /// OnFadeEnd runs.
        /// </summary>
        private NotiState noti_state;
        private string img_url;
        private string contents_url;

        private void InitSingleton()
        {
            instance = this;
            gameObject.SetActive(false);
            btn_close.SetCallback(gameObject, "OnBtnClose");
            btn_no_today.SetCallback(gameObject, "OnBtnNoToDay");
            bnt_go_url.SetCallback(gameObject, "OnBtnGoUrl");
        }

        public IEnumerator Show(JsonDic url_dic)
        {
            img_url = url_dic.GetString("subject_url");
            contents_url = url_dic.GetString("content_url");
            // The stored value is the UTC time of the "not today" tap, or "null" when unset or
            // cleared. The notice is skipped when less than a whole day has passed: 23 hours gives
            // Days 0 and skips it, and 25 hours shows it.
            var url_time = PlayerPrefs.GetString(EncryptUtil.ComputeHash(img_url), "null");
            if (url_time != "null")
            {
                DateTime date_time = DateTime.Parse(url_time);
                TimeSpan diff = DateTime.UtcNow - date_time;
                Debug.Log(">>>>>>>>>> URL Remain Time " + diff.Days);
                if (diff.Days < 1)
                {                    
                    yield break;
                }
            }

            noti_state = NotiState.Waitting;
            check_no_today = false;
            icon_check.gameObject.SetActive(false);
            url_image.Setup_ForImage(img_url, "image_notice_" + EncryptUtil.ComputeHash(img_url));
            gameObject.SetActive(true);
            root_pivot.gameObject.SetActive(true);

            // The input layer goes up for the popup and comes down in Hide.
            InputModule.LayerUp();
            BaseControl.SetInputLayer(transform, InputModule.layer);
            FadeIn();

            while (noti_state == NotiState.Waitting)
            {
                yield return new WaitForSeconds(0.1f);
            }

            Hide();

            while (noti_state == NotiState.Hiding)
            {
                yield return new WaitForSeconds(0.1f);
            }
        }

        public void Hide()
        {

            noti_state = NotiState.Hiding;
            InputModule.LayerDown();
            FadeOut();
        }

        void OnFadeEnd(bool is_fade_out)
        {
            if (is_fade_out == true)
            {
                noti_state = NotiState.HideEnd;
                gameObject.SetActive(false);
            }
        }
        public override void Update()
        {
            base.Update();           
        }
        void OnBtnClose(ButtonControl b)
        {
            noti_state = NotiState.Close;
        }

        void OnBtnNoToDay(ButtonControl b)
        {
            // Each toggle writes or clears the stamp at once, so closing with the box checked
            // keeps the notice hidden for a day.
            check_no_today = !check_no_today;
            if (check_no_today == true)
            {
                icon_check.gameObject.SetActive(true);
                PlayerPrefs.SetString(EncryptUtil.ComputeHash(img_url), DateTime.UtcNow.ToString());
            }
            else
            {
                icon_check.gameObject.SetActive(false);
                PlayerPrefs.SetString(EncryptUtil.ComputeHash(img_url), "null");
            }
        }

        void OnBtnGoUrl(ButtonControl b)
        {
            Debug.Log(">>>>>>>>> Open URL~~~~!!!!!!");
            // Setting Close lets Show hide the popup while the link opens.
            noti_state = NotiState.Close;
            Application.OpenURL(contents_url);
        }
    }
}
