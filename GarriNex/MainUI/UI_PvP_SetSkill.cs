/*
 * Runs a PvP popup panel as a scene singleton. InitSingleton registers the instance and hides it.
 * Show activates it, requests the challenge-mode reward list in a coroutine and fades in. Hide
 * fades out, and OnFadeEnd deactivates the object once the fade-out ends. Closing also starts a
 * swipe transition and restores the shortcut menu, and the reward buttons open the PvP reward info
 * and reward panels.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using TelteLor.Scene;
using TelteLor.UI;
using TelteLor.MiniJSON;
using GarriNex.SandBox;
using GarriNex.Popup;

namespace GarriNex.MainUI
{
    public class UI_PvP_SetSkill : PopupPanel
    {
        public static UI_PvP_SetSkill instance;

        public MeshSprite back_image;

        public ButtonControl btn_close;
        public ButtonControl btn_reward_info;
        public ButtonControl btn_reward;

        public Light char_light;

        int cur_tab = 0;

        void InitSingleton()
        {
            instance = this;

            gameObject.SetActive(false);
        }

        public void Show()
        {
            // Reapplies the last chosen tab, so the panel reopens on the tab used before.
            SetTab(cur_tab);

            gameObject.SetActive(true);

            ShowBossInfo();

            // check reward from hurdle war
            StartCoroutine(CheckChallengeModeReward());

            FadeIn();
        }

        IEnumerator CheckChallengeModeReward()
        {
            JsonDic result = new JsonDic();
            yield return GarriNexSandBox.instance.GetChallengeModeRewardList(result);
            // Any result other than "ok" is shown to the player as an alert built from the result
            // string itself, and the coroutine stops.
            if (result.GetString("result") != "ok")
            {
                UI_Popup.Spawn_CommonAlert(result.GetString("result"));
                yield break;
            }

            if (ChallengeModeReward.GetInstance().reward_list.Count > 0)
            {
            }
        }

        public void Hide()
        {
            FadeOut();
        }

        void OnFadeEnd(bool is_fade_out)
        {
            if (is_fade_out)
            {
                gameObject.SetActive(false);
            }
        }

        void OnBtnClose(ButtonControl b)
        {
            BgManager.instance.Start_Transition(BgManager.Step.Swipe);
            // The shortcut menu is reshown only when its singleton has been registered.
            if (UI_MenuShortCut.instance != null)
            {
                UI_MenuShortCut.instance.Show();
            }
            Hide();
        }

        void SetTab(int t)
        {
            cur_tab = t;
        }

        void OnBtnTab(UI_Stage_Tab t)
        {
            SetTab(t.tab_index);
        }

        void OnBtnRewardInfo(ButtonControl b)
        {
            UI_Challenge_Reward_Info.instance.Show(UI_Challenge_Reward_Info.RewardType.PvP);
        }

        void OnBtnReward(ButtonControl b)
        {
            UI_Challenge_Reward.instance.Show(UI_Challenge_Reward.RewardType.PvP);
        }

        public void ShowDeckInfo(string account_id, string account_type, int pc_uid)
        {
        }

        public void ShowBossInfo()
        {
        }
    }


}
