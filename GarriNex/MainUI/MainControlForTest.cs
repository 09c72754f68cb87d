/*
 * Runs a reduced main-scene start. Awake prepares the app singletons and UI singletons and picks a
 * start path from the scene-entry objects. Each start path loads the current character model,
 * places it at pivot_zero, frees memory and enters Main. No background moves and no guardian
 * preparation take place; the login path also fades out the overlay and shows the condition and
 * skill tooltip panels. Process_Main is empty, so Update does no per-frame work.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using TelteLor.Scene;
using TelteLor.UI;
using TelteLor.Audio;

using GarriNex.SandBox;
using GarriNex.Popup;

namespace GarriNex.MainUI
{
	public class MainControlForTest : MonoBehaviour
	{
		public Transform char_positions_root;
		public Transform[] ui_roots;
		public GameObject[] first_pass_release_objects;
		public Texture default_picture;

		public GameObject[] trash_for_play;

		/// <summary>
		/// The anchor where both start paths place the character model.
		/// </summary>
		public Transform pivot_zero;

		//========== phase state ==========
		public enum Step
		{
			None = 0,
			Welcome,
			CreateChar,
			Main, // 메인 UI 상태(스퀘어, 이벤트, 맵 등 임시상태)
		}

		Step step;

		/// <summary>
		/// Static, so it outlives this component; GetLeaderGuardian reads it.
		/// </summary>
		static PlayerCharacter cur_player_char;

		CharModel cur_char_model;
		GuardianModel cur_leader_guardian;
		AudioClip bgm_main = null;

		//---------- singleton ----------
		public static MainControlForTest instance = null;
		public Step GetStep()
		{
			return step;
		}

		// Use this for initialization
		public void Awake()
		{
			// Unity defers Destroy until the end of the frame, so these objects still exist for
			// the rest of Awake.
			foreach(GameObject o in trash_for_play)
			{
				if(o!=null)
					Destroy(o);
			}
			trash_for_play = null;

			Debug.Log("MainControl::Awake");
			Time.timeScale = 1.0f;
			Screen.sleepTimeout = SleepTimeout.SystemSetting;

			//App - HSP - SandBox - Noti - Resource Control 의 순으로 싱글톤 생성
			AppControl.PrepareSingleton();
			HSPControl.PrepareSingleton();
			GarriNexSandBox.PrepareSingleton();
			PushNotification.PrepareSingleton();

			PictureDataManager.PrepareSingleton();
			if(default_picture!=null)
			{
				PictureDataManager.instance.default_picture = default_picture;
			}

			// Set before the UI setup and the start paths, so code called from here on can reach
			// the instance.
			instance = this;
			Application.targetFrameRate = 60;

			SetupUISingletons();
			// EnterToMain takes priority, then EnterToMain_Startup, then the default start.
			if(EnterToMain.instance!=null)
			{
				Debug.Log("EnterToMain.instance.Start_Open:"+EnterToMain.instance.hint);
				EnterToMain.instance.Start_Open();

				// Hints not listed here start no path, leaving step at None.
				switch(EnterToMain.instance.hint)
				{
					case SceneChangeHint.MoveToMain_Square:
					case SceneChangeHint.MoveToMain_Event:
					case SceneChangeHint.MoveToMain_Map:
					case SceneChangeHint.MoveToMain_Challenge:
					case SceneChangeHint.MoveToMain_Pub:
					{
						Start_Main(EnterToMain.instance.hint);
					}
					break;
					case SceneChangeHint.MoveToMain_Cinema:
					{
						StartCoroutine(Start_Welcome());
					}
					break;
				}
			}
			else if(EnterToMain_Startup.instance!=null)
			{
				Debug.Log("EnterToMain_Startup:"+EnterToMain_Startup.instance.hint);
				EnterToMain_Startup.instance = null;

				StartCoroutine(Start_Welcome());
			}
			else
			{
				Start_Main(SceneChangeHint.None);
			}
		}

		/// <summary>
		/// Loads the clip once and caches it.
		/// </summary>
		IEnumerator PrepareMainBGM()
		{
			if(bgm_main!=null)
				yield break;

			AssetLoadResult ar = new AssetLoadResult();
			yield return AssetManager.Load("town@main_title", typeof(AudioClip), AssetType.etc, ar);
			bgm_main = (AudioClip)ar.obj_result;
		}

		void OnDestroy()
		{
			instance = null;
		}

		/// <summary>
		/// Drops the references only; no objects are destroyed.
		/// </summary>
		public void DiscardResources()
		{
			bgm_main = null;
			cur_char_model = null;
			cur_leader_guardian = null;
		}

		// Use this for initialization
		void Start()
		{
		}

		// Update is called once per frame
		void Update()
		{
			switch(step)
			{
				case Step.Welcome:	Process_Welcome();	break;
				case Step.CreateChar:	Process_CreateChar();	break;
				case Step.Main:			Process_Main();	break;
			}
		}


		/// <summary>
		/// Activating a child first runs its Awake; children carrying CameraAlignAnchor are left
		/// untouched.
		/// </summary>
		void SetupUISingletons()
		{
			foreach(Transform ui_root in ui_roots)
			{
				if(ui_root==null)
					continue;

				foreach(Transform t in ui_root)
				{
					// default 가 아니라면 스킵
					if(t.GetComponent<CameraAlignAnchor>()!=null)
						continue;

					t.gameObject.SetActive(true);		// 켜고 InitSingleton 날림
					t.SendMessage("InitSingleton");
				}
			}
		}
		Dictionary<string, Transform> char_pos_dic = new Dictionary<string, Transform>();

		public Transform GetCharPosition(string name)
		{
			if(!char_pos_dic.ContainsKey(name))
				return null;

			return char_pos_dic[name];
		}


		public Coroutine PrepareMainChar()
		{
			return StartCoroutine(_PrepareMainChar());
		}
		/// <summary>
		/// Exits early for the same character. Otherwise it replaces the model at the old model's
		/// position, does no ConfirmCurrentState call and starts no guardian load.
		/// </summary>
		public IEnumerator _PrepareMainChar()
		{
			// CharModel Prepare 전에 장비가 업데이트 되어 있어야함
			PlayerCharacter c = GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter();
			if(c==null)
			{
				Debug.LogError("current character is null");
				yield break;
			}
			c.GetEquips().Invalidate();

			// 현재 캐릭터 다를경우 지움
			Transform prev_pos = null;
			if(cur_char_model!=null)
			{
				if(cur_char_model.char_data==c)
				{
					yield break;
				}

				// Kept so that the new model appears where the old one stood.
				prev_pos = cur_char_model.GetCurPos();
				Destroy(cur_char_model.gameObject);
				cur_char_model = null;
			}

			AssetLoadResult ar = new AssetLoadResult();
			yield return StartCoroutine(CharModel.CreateModel(c, ar));
    
			GameObject new_o = (GameObject)ar.obj_result;
			cur_char_model = new_o.GetComponent<CharModel>();
			if(prev_pos!=null)
			{
				cur_char_model.Start_Appear(prev_pos);
			}
			if(cur_player_char!=c)
			{
				cur_player_char = c;
			}

			Debug.Log("prepare char");
		}

		/// <summary>
		/// Deck entry 4 holds the guardian uid, with 0 meaning none; it needs cur_player_char and
		/// its skill selection to be set.
		/// </summary>
		Guardian GetLeaderGuardian()
		{
			long[] deck = cur_player_char.GetSkillSelected().GetDeck().ToArray();
			if(deck[4]==0) {
				return null;
			}
			return GarriNexSandBox.instance.GetGameUserInfo().GetUserGuardianSlot().FindByUid(deck[4]);
		}
		public void PrepareLeaderGuardianModel()
		{
			StartCoroutine(_PrepareLeaderGuardianModel());
		}
		/// <summary>
		/// No leader removes the shown model; the same leader keeps it; a new leader replaces it,
		/// and a failed load leaves it null.
		/// </summary>
		IEnumerator _PrepareLeaderGuardianModel()
		{
			Guardian leader_guardian = GetLeaderGuardian();
			if(leader_guardian==null)
			{
				if(cur_leader_guardian!=null)
				{
					Destroy(cur_leader_guardian.gameObject);
					cur_leader_guardian = null;
				}
				yield break;
			}
			if(cur_leader_guardian!=null)
			{
				if(leader_guardian==cur_leader_guardian.GetGuardianData())
					yield break;
			}
			// 새로운 대표영령
			if(cur_leader_guardian!=null)
			{
				Destroy(cur_leader_guardian.gameObject);
				cur_leader_guardian = null;
			}
			
			AssetLoadResult ar = new AssetLoadResult();
			yield return StartCoroutine(GuardianModel.CreateModel(leader_guardian, ar));
			if(ar.obj_result==null)
				yield break;

			GameObject new_o = (GameObject)ar.obj_result;
			GuardianModel new_model = new_o.GetComponent<GuardianModel>();
			if(new_model==null)
				yield break;

			cur_leader_guardian = new_model;
			cur_leader_guardian.Start_FollowPC();
		}

		public CharModel GetCharModel()
		{
			return cur_char_model;
		}
		public GuardianModel GetLeaderGuardianModel()
		{
			return cur_leader_guardian;
		}

		IEnumerator Start_Welcome()
		{
			// The welcome step sets audio and shows the welcome panel without moving any
			// background.
			step = Step.Welcome;

			BGMModule.ValidateModule();
			SoundEffectModule.ValidateModule();

			BGMModule.Mute(!UI_Option.instance.op_data.bgm);
			SoundEffectModule.Mute(!UI_Option.instance.op_data.sfx);
			
			BGMModule.Play("login@main_title", true);

			// HSPControl / handy3 에서만 스폰
			if(!Application.isEditor && !UI_Tutorial.instance.gameObject.activeSelf)
			{
				yield return StartCoroutine(HSPControl.instance.SpawnNoticeUI());
			}

			// welcom
			UI_Welcome.instance.Show();
			yield break;
		}

		void Process_Welcome()
		{
		}

		public void Process_CreateChar()
		{
		}


		public void Start_Main(SceneChangeHint hint)
		{
			StartCoroutine(_Start_Main(hint));
		}

		/// <summary>
		/// Places the character at pivot_zero, shows the condition and money panels and frees
		/// memory. It then handles TipProcess values 1 and BattleCount before entering Main.
		/// </summary>
		public IEnumerator _Start_Main(SceneChangeHint hint)
		{
			// 캐릭터 파트 준비
			yield return PrepareMainChar();
			cur_char_model.Start_Appear(pivot_zero);

			UI_Condition.instance.Show();
			UI_MoneyInfo.instance.Show();

			// 리소스 릴리즈
			yield return Resources.UnloadUnusedAssets();
			System.GC.Collect();

			// 접속 시점 처리
			switch(GarriNexSandBox.instance.GetGameUserInfo().TipProcess)
			{
				case 1:		// 스테이지 안내
				{
					if(UI_Stage_Normal.instance.gameObject.activeSelf)
					{
						UI_Stage_Normal.instance.Hide();
					}
					// Besides hiding the stage panel, this opens the guide panel.
					UI_Guide.instance.Show();
				}
				break;
				case (int)TipProcess.TipProcess_BattleCount:	// 리뷰 유도 팝업
				{
					// Spawns the review popup without any count or tutorial check.
					UI_Popup.Spawn_WriteReview();
				}
				break;
			}

            // Set after the tip handling, so Update dispatches to Process_Main from here on.
            step = Step.Main;

			//ADD_CODE_START 21.07.14 (일일(쿼트 리뉴얼 - 목표) 일이 바뀌는 순간 '계산'이 필요한 로직)
			UserQuest.GetInstance().RenewPerformableQuests_Daily();
			UI_Chat.instance.Check_n_Connect();
		}

		/// <summary>
		/// Readies the character, frees memory, waits half a second, renews quests and places the
		/// model. It then enters Main, fades out the login overlay and shows the condition and
		/// skill tooltip panels.
		/// </summary>
		public IEnumerator Start_Main_From_Login(TelteLor.UI.AlphaFader login_fader)
		{
			Debug.Log("start main from login");

			yield return PrepareMainChar();
			yield return Resources.UnloadUnusedAssets();
			System.GC.Collect();

			yield return new WaitForSeconds(0.5f);

			//ADD_CODE_START 21.07.14 (구간변경 - 무조건 즉시_초기화가 필요한 사안)
			UserQuest.GetInstance().RenewPerformableQuests_Key();
			//ADD_CODE_START 21.07.14 (일일(쿼트 리뉴얼 - 목표) 일이 바뀌는 순간 '계산'이 필요한 로직)
			UserQuest.GetInstance().RenewPerformableQuests_Daily();
			// Placed at the fixed pivot rather than at a named anchor.
			cur_char_model.Start_Appear(pivot_zero);
			step = Step.Main;

			// 알파 페이드
            login_fader.FadeOut();

			UI_Condition.instance.Show();
			UI_SkillTooltipTest.instance.Show();
		}

		void Process_Main()
		{
		}

		public void MoveToLogin(MoveToLoginType type)
		{
			// Only hides the main HUD.
			BgManager.HideMainHud();
		}

		
		public void PlayMainBGM()
		{
			// Does nothing while bgm_main is null.
			if(bgm_main!=null)
				BGMModule.Play(bgm_main, true);
		}
	}
}
