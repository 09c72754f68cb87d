/*
 * Offers to link the account to Facebook and shows the cash bonus for doing so. On first access,
 * the instance property loads the prefab from Resources, attaches it to the camera and calls
 * InitSingleton by name, which wires the three buttons and deactivates the object. Show reads the
 * bonus from config and fills both labels. The login button hides the popup and starts the remap
 * through HSPControl.
 */
using GarriNex.MainUI;
using GarriNex.SandBox;
using TelteLor;
using TelteLor.MiniJSON;
using UnityEngine;
using GarriNex.SNS;
using TelteLor.UI;
using GarriNex.Popup;

namespace GarriNex.Popup
{
	public class UI_Popup_Suggest_Facebook_Login : PopupPanel
	{
		public ButtonControl btn_login;
		public ButtonControl btn_cancel;
		public ButtonControl btn_close;

		private static UI_Popup_Suggest_Facebook_Login _instance;

		public static UI_Popup_Suggest_Facebook_Login instance
		{
			get
			{
				// If the prefab lacks this component, _instance stays null and the next access
				// loads the prefab again.
				if (_instance == null)
				{
					GameObject prefab = (GameObject)Resources.Load("ui/UI_Popup_Suggest_Facebook_Login", typeof(GameObject));
					GameObject go = (GameObject)GameObject.Instantiate(prefab);
					_instance = go.GetComponent<UI_Popup_Suggest_Facebook_Login>();
					if (_instance != null)
					{
						MainUI_AttachData.AttachToCamera(_instance);
						go.SetActive(true);
						_instance.SendMessage("InitSingleton");
					}
				}
				return _instance;
			}
		}

		void InitSingleton()
		{
			btn_login.SetCallback(this.gameObject, "OnBtnLogin");
			btn_cancel.SetCallback(this.gameObject, "OnBtnCancel");
			btn_close.SetCallback(this.gameObject, "OnBtnClose");

			gameObject.SetActive(false);
		}

		public void OnBtnLogin(ButtonControl b)
		{
			Hide();
			HSPControl.instance.RemapToFacebook();
		}

		public void OnBtnCancel(ButtonControl b)
		{
			Hide();
		}

		public void OnBtnClose(ButtonControl b)
		{
			Hide();
		}

		public TextLabel txt_bonus_count;
		public TextLabel txt_suggest_text_2;

		public void Show()
		{
			InputModule.LayerUp();
			BaseControl.SetInputLayer(transform, InputModule.layer);


			// The config value is a double truncated to int; for example, 50.0 gives the label
			// "x50". The second text uses N0 digit grouping.
			int bonus_cash =(int) RefConfig.GetInstance().GetDouble("first_remap_facebook_reward_cash");
			txt_bonus_count.SetText("x"+bonus_cash.ToString());
			txt_suggest_text_2.SetText(MultiLangTable.GetString("SUGGEST_FACEBOOK_LOGIN_TEXT_2", bonus_cash.ToString("N0")));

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
	}
}
