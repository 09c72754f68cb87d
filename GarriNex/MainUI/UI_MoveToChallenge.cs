/*
 * Challenge-mode shortcut that appears only when the challenge function is open and carries a
 * badge with the remaining entry count. Clicking it checks the character's level against a
 * configured unlock level before starting one of two challenge flows, chosen by a patch flag.
 */
using TelteLor.UI;
using GarriNex.SandBox;
using System; using TelteLor;
using UnityEngine;

namespace GarriNex.MainUI
{
    [RequireComponent(typeof(ButtonControl))]
    public class UI_MoveToChallenge : PopupPanel
    {
        public Transform       tr_effect;
        public TextLabel txt_remain_count;

        public static UI_MoveToChallenge instance;

        /// <summary>
        /// Publishes the instance, starts hidden, and binds the required ButtonControl's click to
        /// OnBtnClick by name.
        /// </summary>
        private void InitSingleton()
        {
            instance = this;
            gameObject.SetActive(false);
            GetComponent<ButtonControl>().SetCallback(gameObject, "OnBtnClick");
        }

        public void Show()
        {
            // When the function is closed, Show returns without activating, so the shortcut stays
            // hidden.
            if (!UserGameFunction.instance.IsFuncOpend(UserGameFunction.GameFunc.GameFunc_Challenge))
                return;

            // 입장 횟수가 남았다면 표시
            int remain_join = GarriNexSandBox.instance.GetGameUserInfo().GetChallengeModeInfo().GetRemainJoinCount();
            // A count of zero or less hides the badge instead of showing "0".
            if (remain_join > 0)
            {
                txt_remain_count.gameObject.SetActive(true);
                txt_remain_count.SetText(remain_join.ToString());
            }
            else
            {
                txt_remain_count.gameObject.SetActive(false);
            }

            gameObject.SetActive(true);
            FadeIn();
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

        private void OnBtnClick(ButtonControl b)
        {
            // The configured double is truncated to an int, e.g. 15.0 becomes 15; a level of 14
            // then gets the locked popup showing 15.
            int           pnUnlockLevel = (int)RefConfig.GetInstance().GetDouble("challenge_mode_unlock_level");
            PlayerCharacter pcData = MainControl.instance.GetCharModel().char_data;
            if( pcData.Level < pnUnlockLevel )
            {
                GarriNex.Popup.UI_Popup.Spawn_CommonConfirm(MultiLangTable.GetString("POPUP_CHALLENGE_MODE_LOCKED_DESC", pnUnlockLevel.ToString()) );
                return;
            }

            // The new_challenge_mode patch selects the new flow; otherwise the older Challenge
            // transition step is used.
            if (VersionConfig.IsPatchApplied("new_challenge_mode"))
            {
                BgManager.instance.MoveToNewChallenge();
            }
            else
            {
                BgManager.instance.Start_Transition(BgManager.Step.Challenge);
            }            
        }
    }
}
