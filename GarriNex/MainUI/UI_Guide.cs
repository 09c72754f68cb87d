/*
 * A popup of shortcut buttons, created on first access like the contents guide. Three shortcuts
 * close it, then have BgManager swipe to a section and start a delayed move to the guardian,
 * enchant or training screen. Another button opens a web page whose address is read from config.
 * Show raises the input layer and Hide lowers it, and the object is deactivated only when the
 * fade-out ends.
 */
using TelteLor.Scene;
using UnityEngine;
using TelteLor.Net;
using GarriNex.SandBox;
using TelteLor.UI;
using TelteLor;

namespace GarriNex.MainUI
{
	public class UI_Guide : PopupPanel
	{//{{{
		private static UI_Guide _instance;
		public static UI_Guide instance {
			get {
				if (_instance == null)
				{
					GameObject prefab_obj = Instantiate(Resources.Load("ui/UI_Guide", typeof(GameObject))) as GameObject;
					_instance = prefab_obj.GetComponent<UI_Guide>();
					if (_instance != null)
					{
						MainUI_AttachData.AttachToCamera(_instance);
						prefab_obj.SetActive(true);
						_instance.SendMessage("InitSingleton");
					}
				}

				return _instance;
			}
		}//}}}

		public ButtonControl btn_close;
		public ButtonControl btn_guardian;
		public ButtonControl btn_enchant;
		public ButtonControl btn_skill;
		public ButtonControl btn_cafe;

		private void InitSingleton()
		{//{{{
			gameObject.SetActive(false);
			btn_close.SetCallback(gameObject, "OnBtnClose");

			btn_guardian.SetCallback(gameObject, "OnBtnGuardian");
			btn_enchant.SetCallback(gameObject, "OnBtnEnchant");
			btn_skill.SetCallback(gameObject, "OnBtnSkill");

			btn_cafe.SetCallback(gameObject, "OnBtnCafeLink");
		}//}}}

		public void Show()
		{//{{{
			InputModule.LayerUp();
			BaseControl.SetInputLayer(transform, 1);
			UI_MoneyInfo.instance.SetBtnInputLayer(0);
			gameObject.SetActive(true);
			this.FadeIn();
		}//}}}

		public void Hide()
		{//{{{
			// TipProcess is reset on every close, including closes made through the shortcut
			// buttons, because each of them calls Hide.
			GarriNexSandBox.instance.GetGameUserInfo().TipProcess = 0;
			InputModule.LayerDown();
			this.FadeOut();
		}//}}}

		private void OnFadeEnd(bool is_fade_out)
		{//{{{
			if (is_fade_out)
			{
				gameObject.SetActive(false);
				Debug.Log("Guide Out Layer" + InputModule.layer.ToString());
			}
		}//}}}

		private void OnBtnClose(ButtonControl b)
		{//{{{
			Hide();
		}//}}}

		private void OnBtnGuardian(ButtonControl b)
		{//{{{
			// Hide runs before the swipe, so the input layer is already lowered and the popup is
			// fading out when BgManager moves the scene.
			Hide();

			BgManager.instance.ForceSwipe(SectionPos.Dock);
			BgManager.instance.MoveToGuardianDelay();
		}//}}}

		private void OnBtnEnchant(ButtonControl b)
		{//{{{
			Hide();

			BgManager.instance.ForceSwipe(SectionPos.Blacksmith);
			BgManager.instance.MoveToEnchantDelay();
		}//}}}

		private void OnBtnSkill(ButtonControl b)
		{//{{{
			Hide();

			BgManager.instance.ForceSwipe(SectionPos.Dock);
			BgManager.instance.MoveToTrainingDelay();
		}//}}}

		private void OnBtnCafeLink(ButtonControl b)
		{//{{{
			Hide();
			// The address comes from RefConfig under the key "better_than_now".
			Application.OpenURL(RefConfig.GetInstance().GetString("better_than_now"));
		}//}}}
	}//}}}
}
