/*
 * A popup panel with two battle toggles, auto skill selection and double speed, whose flags are
 * saved in PlayerPrefs under "battle_auto" and "battle_spped_2x". Show reloads both flags while
 * ApplyStart is false, so the property setters only refresh the buttons and write the flags back.
 * The screen sleep timeout and Time.timeScale take their on values only after ApplyStart is set
 * true, which calls RefreshState. The button callbacks are registered by name in InitSingleton.
 * They flip the flags and apply the sleep timeout and time scale at once, without checking
 * ApplyStart.
 */
using UnityEngine;
using TelteLor.UI;
using TelteLor;
using TelteLor.Scene;
using GarriNex.SandBox;

namespace GarriNex.Field
{
	public class UI_SelectBattleEnv : PopupPanel
	{
		/// <summary>
		/// Set by InitSingleton to the panel that ran it.
		/// </summary>
		public static UI_SelectBattleEnv instance = null;

		public ButtonControl btn_auto_select;
		public MeshSprite image_auto_select;
		/// <summary>
		/// Index 0 is the "on" texture and index 1 the "off" texture, as used by RefreshAutoModeBtn
		/// and OnBtnAutoSelect.
		/// </summary>
		public Texture[]	image_auto_select_texs;
		public GameObject effect_auto;
		public ButtonControl btn_speed_x2;
		public MeshSprite image_speed_select;
		/// <summary>
		/// Index 0 is shown when double speed is on and index 1 when it is off.
		/// </summary>
		public Texture[]	image_speed_select_texs;
		public GameObject effect_speed_2x;

		// private.................
		protected bool		auto_select_skill = false;
		protected bool		speed_up_x2 = false;
		/// <summary>
		/// While false, Time.timeScale stays 1.2 and the sleep timeout follows the system setting,
		/// whatever the toggles hold.
		/// </summary>
		protected bool		_apply_start = false;
		
		/// <summary>
		/// Setting this re-applies both toggles through RefreshState; for example, auto on with
		/// ApplyStart true gives NeverSleep.
		/// </summary>
		public bool	ApplyStart
		{
			set
			{
				_apply_start = value;
				RefreshState();
			}
			get
			{
				return _apply_start;
			}
		}

		public bool IsAutoSelect
		{
			get {
				return auto_select_skill;
			}
			set {
				auto_select_skill = value;
				RefreshAutoModeBtn();
				if ( auto_select_skill && _apply_start )
					Screen.sleepTimeout = SleepTimeout.NeverSleep;
				else 
					Screen.sleepTimeout = SleepTimeout.SystemSetting;
			}
		}

		public bool IsSpeedX2Select
		{
			get {
				return speed_up_x2;
			}
			set {
				speed_up_x2 = value;
				// RefreshSpeedUpModeBtn also saves the flag, so setting true while ApplyStart is
				// false stores 1 but keeps timeScale at 1.2.
				RefreshSpeedUpModeBtn();
				if ( speed_up_x2 && _apply_start )
					Time.timeScale = 2.0f;
				else
					Time.timeScale = 1.2f;
			}
		}

		void InitSingleton()
		{
			instance = this;
			// Callbacks are bound by method name, so renaming OnBtnAutoSelect or OnBtnSpeedUp
			// unbinds the buttons.
			btn_auto_select.SetCallback(gameObject, "OnBtnAutoSelect");
			btn_speed_x2.SetCallback(gameObject, "OnBtnSpeedUp");
			gameObject.SetActive(false);
		}

		void OnFadeEnd(bool is_fade_out)
		{
			if ( is_fade_out )
			{
				gameObject.SetActive(false);
			}
		}

		// 들어갈 때 옵션 초기화
		public void Show()
		{
			int iAutoOn = PlayerPrefs.GetInt("battle_auto", 0);
			// Cleared before the setters run, so loading saved flags does not yet change time
			// scale or screen sleep.
			ApplyStart = false;

			// Any stored value other than 1 counts as off.
			if ( iAutoOn == 1 ) IsAutoSelect = true;
			else IsAutoSelect = false;

			int ix2SpeedUp = PlayerPrefs.GetInt("battle_spped_2x", 0);

			if ( ix2SpeedUp == 1 ) IsSpeedX2Select = true;
			else IsSpeedX2Select = false;

			gameObject.SetActive(true);

			bool bIsAutoUnlocked = UserGameFunction.instance.IsFuncOpend( UserGameFunction.GameFunc.GaneFunc_GuardianCashSummon);

			// Forcing both flags off here also overwrites both saved values with 0 through the
			// refresh methods.
			if (!bIsAutoUnlocked)
			{
				IsSpeedX2Select = false;
				IsAutoSelect = false;
			}

			// The speed button is hidden every time; only the auto button's visibility depends on
			// the unlock check.
			btn_speed_x2.gameObject.SetActive(false);
			btn_auto_select.gameObject.SetActive(bIsAutoUnlocked);

			FadeIn();
		}

		public void Hide()
		{
			FadeOut();
		}

		public void RefreshAutoModeBtn()
		{
			if ( auto_select_skill )
			{
				image_auto_select.SetTexture(image_auto_select_texs[0]);
				effect_auto.SetActive(true);
				PlayerPrefs.SetInt("battle_auto", 1);
			}
			else
			{
				image_auto_select.SetTexture(image_auto_select_texs[1]);
				effect_auto.SetActive(false);
				PlayerPrefs.SetInt("battle_auto", 0);
			}
		}

		public void RefreshSpeedUpModeBtn()
		{
			if ( speed_up_x2 )
			{
				image_speed_select.SetTexture(image_speed_select_texs[0]);
				effect_speed_2x.SetActive(true);
				PlayerPrefs.SetInt("battle_spped_2x", 1);
			}
			else
			{
				image_speed_select.SetTexture(image_speed_select_texs[1]);
				effect_speed_2x.SetActive(false);
				PlayerPrefs.SetInt("battle_spped_2x", 0);
			}
		}

		/// <summary>
		/// Applies the same rules as the two setters, without touching buttons or PlayerPrefs.
		/// </summary>
		private void RefreshState()
		{
			if ( auto_select_skill && _apply_start )
				Screen.sleepTimeout = SleepTimeout.NeverSleep;
			else 
				Screen.sleepTimeout = SleepTimeout.SystemSetting;

			if ( speed_up_x2 && _apply_start )
				Time.timeScale = 2.0f;
			else
				Time.timeScale = 1.2f;
		}

		// on call backs,..........
		public void OnBtnAutoSelect(ButtonControl b)
		{
			// Auto is allowed only once the highest character level reaches
			// "auto_battle_unlock_level"; with max level 9 and unlock 10, the locked popup shows
			// and the flag is unchanged.
			int iCurLevel	= GarriNexSandBox.instance.GetGameUserInfo().GetMaxLevelOfAllCharacters();
			int iUnlockLv	= RefConfig.GetInstance().GetInt("auto_battle_unlock_level");

			if(iCurLevel < iUnlockLv)
			{
				GarriNex.Popup.UI_Popup.Spawn_AutoSkillLocked();
				return;
			}

			// While the tutorial object is active and the "renewal_guardian_ui" patch is not
			// applied, toggling is refused.
			if ( VersionConfig.IsPatchApplied("renewal_guardian_ui") == false &&
				MainUI.UI_Tutorial.instance.gameObject.activeSelf == true )
			{
				GarriNex.Popup.UI_Popup.Spawn_AutoSkilLocked_Tutorial();
				return;
			}

			auto_select_skill = !auto_select_skill;

			if ( auto_select_skill )
			{
				image_auto_select.SetTexture(image_auto_select_texs[0]);
				effect_auto.SetActive(true);
				PlayerPrefs.SetInt("battle_auto", 1);
				Screen.sleepTimeout = SleepTimeout.NeverSleep;
			}
			else
			{
				image_auto_select.SetTexture(image_auto_select_texs[1]);
				effect_auto.SetActive(false);
				PlayerPrefs.SetInt("battle_auto", 0);
				Screen.sleepTimeout = SleepTimeout.SystemSetting;
			}
		}

		public void OnBtnSpeedUp(ButtonControl b)
		{
			if ( VersionConfig.IsPatchApplied("renewal_guardian_ui") == false &&
				MainUI.UI_Tutorial.instance.gameObject.activeSelf == true )
			{
				GarriNex.Popup.UI_Popup.Spawn_SpeedUpLocked_Tutorial();
				return;
			}

			speed_up_x2 = !speed_up_x2;

			if ( speed_up_x2 )
			{
				image_speed_select.SetTexture(image_speed_select_texs[0]);
				effect_speed_2x.SetActive(true);
				Time.timeScale = 2.0f;
				PlayerPrefs.SetInt("battle_spped_2x", 1);
			}
			else
			{
				image_speed_select.SetTexture(image_speed_select_texs[1]);
				effect_speed_2x.SetActive(false);
				Time.timeScale = 1.2f;
				PlayerPrefs.SetInt("battle_spped_2x", 0);
			}
		}
	}
}
