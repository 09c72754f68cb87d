/*
 * Shows a short banner with the local player's name, level, PvP score and win streak, and slows
 * game time while the banner is up. Show fills the labels, sets Time.timeScale to 0.05 and fades
 * in. When the fade-in ends, WaitAtHide waits briefly and then calls Hide. When the fade-out ends,
 * OnFadeEnd sets timeScale to 1.2 and deactivates the object. InitSingleton must run before
 * anything reads instance.
 */
using UnityEngine;
using System.Collections;

using GarriNex.SandBox;

namespace GarriNex.Field
{
    public class UI_PvP_Present : TelteLor.UI.AlphaFader
    {
		public static UI_PvP_Present instance = null;

        public TelteLor.UI.TextLabel txt_level;
        public TelteLor.UI.TextLabel txt_name;
        public TelteLor.UI.TextLabel txt_score;
        public TelteLor.UI.TextLabel txt_win;

        public void InitSingleton()
        {
            instance = this;
            gameObject.SetActive(false);
        }

        public void OnDestroy()
        {
            instance = null;
        }

		public void Show()
		{
            txt_name.SetText(GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter().Name);
            txt_level.SetText("Lv." + GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter().Level);
            txt_score.SetText(GarriNexSandBox.instance.GetGameUserInfo().GetUserPvpInfo().score.ToString("N0"));
            // The streak label is hidden when the streak is 0, but its text is still set on the
            // next line.
            txt_win.gameObject.SetActive(GarriNexSandBox.instance.GetGameUserInfo().GetUserPvpInfo().straight_victories > 0 );
            txt_win.SetText(TelteLor.UI.MultiLangTable.GetString("PVP_SUCCESSIVE_SCORE", GarriNexSandBox.instance.GetGameUserInfo().GetUserPvpInfo().straight_victories.ToString()));

            // The slow-down is set before the object is activated and is undone only in the
            // fade-out branch of OnFadeEnd.
            Time.timeScale = 0.05f;
			gameObject.SetActive(true);

			FadeIn();
		}

		public void Hide()
		{
			FadeOut();
		}

		/// <summary>
		/// With is_fade_out false, the fade-in has finished and the auto-hide is scheduled. With
		/// true, time speed is restored and the panel is deactivated.
		/// </summary>
		public void OnFadeEnd(bool is_fade_out)
		{
            if (is_fade_out)
            {
                Time.timeScale = 1.2f;
                gameObject.SetActive(false);
            }
            else
            {
                StartCoroutine(WaitAtHide());
            }
		}

        /// <summary>
        /// WaitForSeconds runs on scaled time, so at timeScale 0.05 this 0.075 s wait lasts about
        /// 0.075 / 0.05 = 1.5 real seconds.
        /// </summary>
        public IEnumerator WaitAtHide()
        {
            yield return new WaitForSeconds(0.075f);
            Hide();
        }
    }
}
