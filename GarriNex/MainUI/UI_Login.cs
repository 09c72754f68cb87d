/*
 * Runs the login screen. Awake binds six buttons to handler coroutines by name and hides the two
 * extra server buttons outside debug builds. Each handler sets the sandbox's ServerAddr and runs
 * DoLogin, which swaps the button panel for progress text and waits for TryToLogin. On failure,
 * DoLogin shows a popup chosen by the result string and then restores the buttons. On success, an
 * account with no characters goes to character creation; otherwise character data loads and the
 * main flow starts through MainControl or MainControlForTest.
 */
using UnityEngine;
using System.Collections;
using TelteLor.Scene;
using TelteLor.UI;
using GarriNex.Popup;
using GarriNex.SandBox;

namespace GarriNex.MainUI
{
	public class UI_Login : MonoBehaviour
	{
		public AlphaFader fader_main; 
		public Transform btn_root;
		public ButtonControl btn_login;
		public ButtonControl btn_login_us;
		public ButtonControl btn_login_final;
		public ButtonControl btn_login_final_us;
        public ButtonControl btn_server1;
        public ButtonControl btn_server2;
		public TextLabel progress_txt;
		public TextLabel progress_txt_detail;
		public GameObject progress_root;

		/// <summary>
		/// Cached instance, created the first time the instance property is read.
		/// </summary>
		private static UI_Login _instance = null;

		// Use this for initialization
		void Awake()
		{
			// Each string names a handler coroutine below that takes a ButtonControl.
			btn_login.SetCallback(gameObject, "OnBtnLogin");
			btn_login_us.SetCallback(gameObject, "OnBtnLogin_US");
			btn_login_final.SetCallback(gameObject, "OnBtnLogin_Final");
			btn_login_final_us.SetCallback(gameObject, "OnBtnLogin_Final_US");
            btn_server1.SetCallback(gameObject, "OnBtnServer1");
            btn_server2.SetCallback(gameObject, "OnBtnServer2");

            // In non-debug builds only the four fixed login buttons remain visible.
            if (Debug.isDebugBuild == false)
            {
                btn_server1.gameObject.SetActive(false);
                btn_server2.gameObject.SetActive(false);
            }
        }

		void Start()
		{
		}

		// Update is called once per frame
		void Update()
		{
		}

		private void OnFadeEnd(bool is_fade_out)
		{
			// Only a finished fade-out deactivates the screen; a fade-in leaves it active.
			if(is_fade_out == true)
			{
				gameObject.SetActive(false);
			}
		}

		public void Show()
		{
			gameObject.SetActive(true);
			fader_main.FadeIn();
			btn_root.gameObject.SetActive(false);
			progress_root.SetActive(false);
		}

		public void Hide()
		{
			// Only starts the fade; the object stays active until OnFadeEnd(true).
			fader_main.FadeOut();
		}

		static public UI_Login instance
		{
			get
			{
				if(_instance == null)
				{
					// Instantiates the prefab from Resources. If it lacks a UI_Login component,
					// _instance stays null and is returned as null.
					GameObject go = Instantiate(Resources.Load("ui/UI_Login", typeof(GameObject))) as GameObject;
					_instance = go.GetComponent<UI_Login>();
					if(_instance != null)
					{
						MainUI_AttachData.AttachToCamera(_instance);
						go.SetActive(true);
						// SendMessage reaches the private InitSingleton by name.
						_instance.SendMessage("InitSingleton");
					}
				}

				return _instance;
			}
		}

		private void InitSingleton()
		{
			// Outside the editor the new object is destroyed; in the editor it is only
			// deactivated.
			if(Application.isEditor == false)
			{
				Destroy(gameObject);
			}
			else
			{
				gameObject.SetActive(false);
			}
		}

		private IEnumerator OnBtnLogin(ButtonControl b)
		{
			// Every login handler follows the same pattern: set the address, then run DoLogin with
			// retrieve_server_ip false.
			GarriNexSandBox.instance.ServerAddr = "dev1.game-server.example:10080";

			yield return StartCoroutine(DoLogin(false));
		}

		private IEnumerator OnBtnLogin_US(ButtonControl b)
		{
			GarriNexSandBox.instance.ServerAddr = "dev-us1.game-server.example:10080";

			yield return StartCoroutine(DoLogin(false));
		}

		private IEnumerator OnBtnLogin_Final(ButtonControl b)
		{
			GarriNexSandBox.instance.ServerAddr = "203.0.113.138:10080";

			yield return StartCoroutine(DoLogin(false));
		}

		private IEnumerator OnBtnLogin_Final_US(ButtonControl b)
		{
			GarriNexSandBox.instance.ServerAddr = "203.0.113.137:10080";
						
			yield return StartCoroutine(DoLogin(false));
		}

		private IEnumerator OnBtnServer1(ButtonControl b)
		{
            GarriNexSandBox.instance.ServerAddr = "10.0.1.51:10080";

            yield return StartCoroutine(DoLogin(false));
        }

        private IEnumerator OnBtnServer2(ButtonControl b)
		{
            GarriNexSandBox.instance.ServerAddr = "localhost:10080";

            yield return StartCoroutine(DoLogin(false));
		}

		private IEnumerator DoLogin(bool retrieve_server_ip)
		{
			btn_root.gameObject.SetActive(false);
			progress_root.SetActive(true);
			progress_txt_detail.gameObject.SetActive(false);

			// TryToLogin receives SetProgressText as its callback for progress messages.
			yield return GarriNexSandBox.instance.TryToLogin(SetProgressText, retrieve_server_ip);

			string login_result = GarriNexSandBox.instance.GetLoginResult();
			string login_result_param = GarriNexSandBox.instance.GetLoginResultParam();
			// "ok" means success. The two known failure strings get their own popups fed with the
			// result parameter, and any other result string is itself shown as the failure
			// message.
			if(login_result != "ok")
			{
				if(login_result == "invalid protocol")
				{
					yield return StartCoroutine(UI_Popup.Spawn_InvalidProtocol(login_result_param));
				}
				else if(login_result == "server under inspection")
				{
					yield return StartCoroutine(UI_Popup.Spawn_ServerUnderInspection(login_result_param));
				}
				else
				{
					yield return StartCoroutine(UI_Popup.Spawn_LoginFail(login_result));
				}

				// Restores the buttons so the user can try another login.
				btn_root.gameObject.SetActive(true);
				progress_root.SetActive(false);
				yield break;
			}


			GameUser gu = GarriNexSandBox.instance.GetGameUserInfo();
			// With no characters, the screen fades out and character creation begins.
			if(gu.pc_list.Count == 0)
			{
                fader_main.FadeOut();
				MainControl.instance.Start_CreateChar();
			}
			else
			{
				TelteLor.MiniJSON.JsonDic result = new TelteLor.MiniJSON.JsonDic();
				result.Clear();
				yield return GarriNexSandBox.instance.LoadCharacterData(result, SetProgressText);

				// MainControl takes precedence. The test controller is used only when MainControl
				// has no instance, and if neither exists nothing further happens here.
				if(MainControl.instance != null)
				{
					yield return MainControl.instance.StartCoroutine(MainControl.instance.Start_Main_From_Login(fader_main));
				}
                else if (MainControlForTest.instance != null)
                {
                    yield return MainControlForTest.instance.StartCoroutine(MainControlForTest.instance.Start_Main_From_Login(fader_main));
                }
            }
		}

		public void SetProgressText(string str_text)
		{
			// Both setters reactivate progress_root so the text is visible even when the panel was
			// hidden.
			progress_root.SetActive(true);
			progress_txt.SetText(str_text);
		}

		public void SetProgressTextDetail(string str_text)
		{
			progress_root.SetActive(true);
			progress_txt_detail.SetText(str_text);
		}
	}
}
