/*
 * Shows a short banner for the PvP opponent in a field battle: name, level, score, win streak and
 * a revenge marker. It reads the opponent's character from FieldControl.instance and the numbers
 * from its battle context. Like the player banner, it drops Time.timeScale to 0.05 while shown,
 * hides itself through WaitAtHide after the fade-in, and sets timeScale to 1.2 when the fade-out
 * ends.
 */
using UnityEngine;
using System.Collections;

using GarriNex.SandBox;

namespace GarriNex.Field
{
    public class UI_PvP_Present_OpponentPC : TelteLor.UI.AlphaFader
    {
		public static UI_PvP_Present_OpponentPC instance = null;

        /// <summary>
        /// Marker object shown only when the battle context flags this match as a revenge match.
        /// </summary>
        public Transform revenge;

        public TelteLor.UI.TextLabel txt_name;
        public TelteLor.UI.TextLabel txt_level;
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
            // Both FieldControl lookups must return values; the opponent PC and battle context are
            // read without null checks.
            PlayerCharacter opponent_pc = FieldControl.instance.GetOpponentPC().char_data;
            FieldBattleContext ctx = FieldControl.instance.GetBattleContext();

            txt_name.SetText(opponent_pc.Name);
            txt_level.SetText("Lv." + opponent_pc.Level);
            txt_score.SetText(ctx.pvp_opponent_score.ToString());
            // A streak of 0 hides the streak label.
            txt_win.gameObject.SetActive(ctx.pvp_opponent_streak_win > 0);
            txt_win.SetText(TelteLor.UI.MultiLangTable.GetString("PVP_SUCCESSIVE_SCORE", ctx.pvp_opponent_streak_win.ToString()));

            revenge.gameObject.SetActive(ctx.pvp_opponent_revenge);

            Time.timeScale = 0.05f;
			gameObject.SetActive(true);

			FadeIn();
		}

		public void Hide()
		{
			FadeOut();
		}

		/// <summary>
		/// The fade-in end (false) starts the auto-hide. The fade-out end (true) restores time
		/// speed and deactivates the banner.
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
        /// The wait uses scaled time, so at timeScale 0.05 it is roughly 1.5 real seconds.
        /// </summary>
        public IEnumerator WaitAtHide()
        {
            yield return new WaitForSeconds(0.075f);
            Hide();
        }
    }
}
