/*
 * Goblin-shop shortcut that appears only when the function is open and the goblin_shop patch is
 * applied. It then asks the server for the current character's goblin shop and reveals root_pivot
 * if the rare shop is open. Update checks every second whether the rare shop's reserved refresh
 * time has passed and hides root_pivot once it has. Clicking moves the background to the goblin
 * shop and opens the shop UI one second later, with the input layer raised during the wait.
 */
using TelteLor.UI;
using GarriNex.SandBox;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace GarriNex.MainUI
{
    [RequireComponent(typeof(ButtonControl))]
    public class UI_MoveToGoblin : PopupPanel
    {
        public static UI_MoveToGoblin instance;

        public Transform root_pivot;

        private System.DateTime end_time;
        /// <summary>
        /// Zero keeps Update's expiry check idle until a successful server response arms it.
        /// </summary>
        private float   next_update_time;

        private PcGoblinShop cur_goblin_shop = null;

        public void OnBtnClick(ButtonControl b)
        {
            BgManager.instance.MoveToGoblinShop();
            StartCoroutine(_OpenShopUI());
        }

        /// <summary>
        /// LayerUp and LayerDown must stay paired around the one-second wait, so input returns to
        /// its previous layer before the shop opens.
        /// </summary>
        private IEnumerator _OpenShopUI()
        {
            TelteLor.InputModule.LayerUp();
            yield return new WaitForSeconds(1f);
            TelteLor.InputModule.LayerDown();
            UI_Shop.instance.Show();
        }

        private void InitSingleton()
        {
            instance = this;
            gameObject.SetActive(false);
            GetComponent<ButtonControl>().SetCallback(gameObject, "OnBtnClick");
        }

        public override void Update()
        {
            base.Update();

            if (next_update_time > 0
                && Time.time > next_update_time)
            {
                TimeSpan remainTime = end_time - System.DateTime.UtcNow;
                // A negative remainder means the rare shop's refresh time has passed, so its
                // marker is hidden.
                if (remainTime.TotalSeconds < 0)
                {
                    root_pivot.gameObject.SetActive(false);
                    next_update_time = 0;
                }
                next_update_time = Time.time + 1;
            }
        }

        public void Show()
        {
            if (!UserGameFunction.instance.IsFuncOpend(UserGameFunction.GameFunc.GameFunc_GoblineShop))
                return;

            if (VersionConfig.IsPatchApplied("goblin_shop"))
            {
                gameObject.SetActive(true);
                // root_pivot stays hidden until the server response confirms an open rare shop.
                root_pivot.gameObject.SetActive(false);

                CheckGoblinShopInfo();
                FadeIn();
            }
        }

        public void Hide()
        {
            FadeOut();
        }

        private void OnFadeEnd(bool is_fade_out)
        {
            if (is_fade_out)
            {
                gameObject.SetActive(false);
            }
        }

        public void CheckGoblinShopInfo()
        {
            StartCoroutine(SendGoblinShopInfo());
        }

        IEnumerator SendGoblinShopInfo()
        {
            TelteLor.MiniJSON.JsonDic result = new TelteLor.MiniJSON.JsonDic();
            yield return GarriNexSandBox.instance.LoadPcGoblinShopReq(result);

            // Any result other than "ok" hides the marker; on success with a closed rare shop the
            // marker simply stays hidden.
            if (result.GetString("result") == "ok")
            {
                PlayerCharacter cur_character = GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter();
                cur_goblin_shop = cur_character.GetGoblinShop();
                if (cur_goblin_shop.GetRareShop().isOpend() == true)
                {
                    root_pivot.gameObject.SetActive(true);
                    end_time   = cur_goblin_shop.GetRareShop().reserved_refresh_time;
                    // Set to the current time so the first expiry check runs on the next frame.
                    next_update_time = Time.time;
                }
            }
            else
                root_pivot.gameObject.SetActive(false);
        }
    }
}
