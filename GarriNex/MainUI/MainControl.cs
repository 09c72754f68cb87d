/*
 * Drives the main scene. Awake clears leftover objects, starts the app-wide singletons, switches
 * on the UI singletons and indexes the character anchor points. It then picks a start path from
 * whichever scene-entry object exists. Each start path is a coroutine that loads the current
 * player character model, and its leader guardian model, moves the background, shows HUD panels,
 * plays the town BGM, frees unused assets and finally sets step to Main. After that, Update
 * dispatches on step each frame; of the three handlers, only Process_Main does any work, ticking
 * the quest updates.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using TelteLor.Scene;
using TelteLor.UI;
using TelteLor.Audio;

using GarriNex;
using GarriNex.SandBox;
using GarriNex.Popup;

namespace GarriNex.MainUI
{
	public class MainControl : MonoBehaviour
	{
		/// <summary>
		/// Background controller; the start paths call its MoveTo* methods and then its swipe and
		/// collider refreshes.
		/// </summary>
		public BgManager bgman;
		/// <summary>
		/// Its direct children become named anchor points in char_pos_dic, looked up by child name
		/// such as "town".
		/// </summary>
		public Transform char_positions_root;
		/// <summary>
		/// Each child of each root, except those carrying CameraAlignAnchor, is activated and sent
		/// InitSingleton during Awake; null roots are skipped.
		/// </summary>
		public Transform[] ui_roots;
		public GameObject[] first_pass_release_objects;
		public Texture default_picture;

		/// <summary>
		/// Destroyed during Awake, after which the array is dropped.
		/// </summary>
		public GameObject[] trash_for_play;

		/// <summary>
		/// Published as MainUI_Tracker.instance during Awake, but only if no tracker has been
		/// published yet.
		/// </summary>
		public MainUI_Tracker ui_tracker;

		/// <summary>
		/// Keyed by child name; two children with the same name make Dictionary.Add throw during
		/// Awake.
		/// </summary>
		Dictionary<string, Transform> char_pos_dic = new Dictionary<string, Transform>();

		/// <summary>
		/// Static, so it outlives this component; it is compared with the current character to call
		/// ConfirmCurrentState only when the character changes, and GetLeaderGuardian reads it.
		/// </summary>
		static PlayerCharacter cur_player_char;

		//========== phase state ==========
		public enum Step
		{
			None = 0,
			Welcome,
			CreateChar,
			Main, // 메인 UI 상태(스퀘어, 이벤트, 맵 등 임시상태)
		}
		/// <summary>
		/// Starts at None, so Update does nothing until a start path sets Welcome or Main.
		/// </summary>
		Step step;

		/// <summary>
		/// Model of the current player character; it is replaced only when the current character
		/// changes.
		/// </summary>
		CharModel cur_char_model;

		/// <summary>
		/// Null when deck slot 4 is empty or the guardian model failed to load.
		/// </summary>
		GuardianModel cur_leader_guardian;

		/// <summary>
		/// Loaded once by PrepareMainBGM and then reused.
		/// </summary>
		AudioClip bgm_main = null;

		//---------- singleton ----------
		public static MainControl instance = null;
		public Step GetStep()
		{
			// Reports the phase that Update dispatches on.
			return step;
		}

		// Use this for initialization
		public void Awake()
		{
			// UI 트래킹 용 게임오브젝트 어웨이크 전에 전역에서 참조할 영역을 밀어 넣는다.
			if(MainUI_Tracker.instance==null)
			{
				// An already published tracker is kept, so the first one wins.
				MainUI_Tracker.instance = this.ui_tracker;
			}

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
			// The manager keeps its own default picture unless one is assigned in the inspector.
			if(default_picture!=null)
			{
				PictureDataManager.instance.default_picture = default_picture;
			}

			// Set before the UI setup and the start paths run, so code called from here on can
			// reach MainControl.instance.
			instance = this;
			Application.targetFrameRate = 60;

			SetupUISingletons();
			// Must run before any start path, because _Start_Main looks up the "town" anchor.
			SetupCharPositions();

			// EnterToMain takes priority, then EnterToMain_Startup; with neither, the square
			// default of _Start_Main is used.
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
				// Cleared so that the startup welcome runs only once.
				EnterToMain_Startup.instance = null;

				StartCoroutine(Start_Welcome());
			}
			else
			{
				Start_Main(SceneChangeHint.None);
			}
		}

		/// <summary>
		/// Returns at once once the clip is cached; otherwise it loads the "town@main_title" asset
		/// and casts the result to AudioClip.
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
		/// Only drops the references and destroys nothing; with cur_char_model null, the next
		/// _PrepareMainChar skips its same-character check and builds a fresh model.
		/// </summary>
		public void DiscardResources()
		{
			bgm_main = null;
			cur_char_model = null;
			cur_leader_guardian = null;
		}

		void Start()
		{
		}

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
		/// Activating a child first runs its Awake; SendMessage with default options logs an error
		/// for a child that has no InitSingleton receiver.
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

		void SetupCharPositions()
		{
			// Iterating a Transform visits direct children only, so deeper objects are not
			// indexed.
			foreach(Transform t in char_positions_root)
			{
				char_pos_dic.Add(t.name, t);
			}
		}

		public Transform GetCharPosition(string name)
		{
			// Unknown names yield null rather than throwing.
			if(!char_pos_dic.ContainsKey(name))
				return null;

			return char_pos_dic[name];
		}


		public Coroutine PrepareMainChar()
		{
			// Returns the Coroutine so that callers can yield on it until the model is ready.
			return StartCoroutine(_PrepareMainChar());
		}
		/// <summary>
		/// Gets the current character, refreshes its equips, and exits early if the existing model
		/// already shows that character. Otherwise it destroys the old model, remembering its
		/// position, loads a new one, and starts the leader guardian load.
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
				// Same character: nothing is reloaded, and neither the guardian refresh nor the
				// invitation request below runs.
				if(cur_char_model.char_data==c)
				{
					yield break;
				}

				// Kept so that the new model can appear where the old one stood.
				prev_pos = cur_char_model.GetCurPos();
				Destroy(cur_char_model.gameObject);
				cur_char_model = null;
			}

			AssetLoadResult ar = new AssetLoadResult();
			yield return StartCoroutine(CharModel.CreateModel(c, ar));

			GameObject new_o = (GameObject)ar.obj_result;
			cur_char_model = new_o.GetComponent<CharModel>();
			// With no previous model, placement is left to the caller, which uses the "town"
			// anchor.
			if(prev_pos!=null)
			{
				cur_char_model.Start_Appear(prev_pos);
			}
			if(cur_player_char!=c)
			{
				// Runs only on a character change, since cur_player_char persists as a static
				// field.
				GarriNexSandBox.instance.GetGameUserInfo().ConfirmCurrentState();
				cur_player_char = c;
			}

			// Started but not awaited, so the guardian model may finish loading after this
			// coroutine returns.
			PrepareLeaderGuardianModel();

			// 재접속 이벤트가 있는경우 이벤트 리스트 요청
			TelteLor.MiniJSON.JsonDic result = new TelteLor.MiniJSON.JsonDic();
			GarriNexSandBox.instance.LoadIngameFriendInvitationCountReq(result);
		}

		/// <summary>
		/// Reads deck entry 4 as the guardian uid, where 0 means none; for example, entry 4 holding
		/// 9001 makes the lookup search the user's guardian slot for uid 9001. With the
		/// "renewal_guardian_ui" patch, GetDeck(2) is used, and a null skill selection or deck
		/// leaves the uid at 0.
		/// </summary>
		Guardian GetLeaderGuardian()
		{
			long leader_guardian_uid = 0;
			if(VersionConfig.IsPatchApplied("renewal_guardian_ui"))
			{
				PcSkillSelected pcSkill = cur_player_char.GetSkillSelected();
				if(pcSkill!=null)
				{
					List<long> deck = pcSkill.GetDeck(2);
					if(deck!=null) {
						if(deck[4]==0) {
							return null;
						}
						leader_guardian_uid = deck[4];
					}
				}
			}
			else
			{
				long[] deck = cur_player_char.GetSkillSelected().GetDeck().ToArray();
				if(deck[4]==0) {
					return null;
				}
				leader_guardian_uid = deck[4];
			}

			return GarriNexSandBox.instance.GetGameUserInfo().GetUserGuardianSlot().FindByUid(leader_guardian_uid);
		}

		public void PrepareLeaderGuardianModel()
		{
			StartCoroutine(_PrepareLeaderGuardianModel());
		}
		IEnumerator _PrepareLeaderGuardianModel()
		{
			// Three outcomes: no leader, which removes any shown model; the same leader, which
			// keeps it; or a new leader, which replaces it.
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
			// A failed load or a missing GuardianModel component leaves cur_leader_guardian null,
			// since the old model is already gone.
			if(ar.obj_result==null)
				yield break;

			GameObject new_o = (GameObject)ar.obj_result;
			GuardianModel new_model = new_o.GetComponent<GuardianModel>();
			if(new_model==null)
				yield break;

			cur_leader_guardian = new_model;
			// The new model is told to follow the player character.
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
			// Shows the login background while the welcome flow runs.
			bgman.MoveToLogin();

			step = Step.Welcome;

			BGMModule.ValidateModule();
			SoundEffectModule.ValidateModule();

			// Mute state follows the saved option flags before any music starts.
			BGMModule.Mute(!UI_Option.instance.op_data.bgm);
			SoundEffectModule.Mute(!UI_Option.instance.op_data.sfx);
			
			BGMModule.Play("login@main_title", true);

			// HSPControl / handy3 에서만 스폰
			if(!Application.isEditor && !UI_Tutorial.instance.gameObject.activeSelf)
			{
				// Waits for the notice UI, outside the editor and only when the tutorial is
				// inactive, before the welcome panel appears.
				yield return StartCoroutine(HSPControl.instance.SpawnNoticeUI());
			}

			// welcom
			UI_Welcome.instance.Show();
			yield break;
		}

		void Process_Welcome()
		{

		}

		public void Start_CreateChar()
		{
			// Leaves step unchanged, so Update keeps dispatching on the previous phase.
			UI_CreateChar.instance.Show();

			// 장소 이동 연출
			bgman.MoveToCreateChar();
		}

		public void Process_CreateChar()
		{

		}


		public void Start_Main(SceneChangeHint hint)
		{
			StartCoroutine(_Start_Main(hint));
		}

		/// <summary>
		/// Readies the character, moves the background and HUD for the hint, plays the town BGM and
		/// frees memory. It then optionally runs the tutorial, handles the pending TipProcess,
		/// resets it, and only then enters Main.
		/// </summary>
		public IEnumerator _Start_Main(SceneChangeHint hint)
		{
			// 캐릭터 파트 준비
			yield return PrepareMainChar();
			// Runs even when PrepareMainChar returned early for the same character, so the model
			// is moved back to the town anchor.
			cur_char_model.Start_Appear(GetCharPosition("town"));

			// 장소 이동 처리
			switch(hint)
			{
				case SceneChangeHint.MoveToMain_Map:
				{
					bgman.MoveToSquare(false);
					UI_Condition.instance.Show();
					UI_MoneyInfo.instance.Show();
					// The map and event hints differ only in the flag passed to
					// UI_Stage_Normal.Show.
					UI_Stage_Normal.instance.Show(false);
				}
				break;
				case SceneChangeHint.MoveToMain_Event:
				{
					bgman.MoveToSquare(false);
					UI_Condition.instance.Show();
					UI_MoneyInfo.instance.Show();
					UI_Stage_Normal.instance.Show(true);
				}
				break;
				case SceneChangeHint.MoveToMain_Challenge:
				{
					// With the "new_challenge_mode" patch, the condition and money panels are
					// shown as well.
					if(VersionConfig.IsPatchApplied("new_challenge_mode"))
					{
                        UI_Condition.instance.Show();
                        UI_MoneyInfo.instance.Show();
                        bgman.MoveToNewChallenge();
					}
					else
					{
						bgman.MoveToChallenge();
					}
				}
				break;
				case SceneChangeHint.MoveToMain_Pub:
				{
					bgman.MoveToPvp();
				}
				break;
				case SceneChangeHint.Tutorial_Start:
				case SceneChangeHint.Tutorial_MoveToField:
				case SceneChangeHint.Tutorial_MoveToMain:
				case SceneChangeHint.MoveToMain_Square:
				// Tutorial hints, the square hint and SceneChangeHint.None all land here.
				default:
				{
					UI_QuestList.instance.Show();
					BgManager.ShowMainHud();

					bgman.MoveToSquare(false);

					UI_MenuShortCut.instance.LoadMessageFromServer(false); //메세지 있는지 확인, 연출 x
				}
				break;
			}
			// Refreshed after the background has moved to its new location.
			bgman.RefreshSwipeState();
			bgman.RefreshColliderState();

			//대화 캠페인 재시작
			if(hint==SceneChangeHint.Tutorial_Start)
			{
			     UI_MenuShortCut.instance.InitRestartTime();
			}

			// Townpage의 BGM 교체
			yield return StartCoroutine(PrepareMainBGM());
            // The clip is still loaded for the Pub hint but is not played.
            if(hint!=SceneChangeHint.MoveToMain_Pub)	TelteLor.Audio.BGMModule.Play(this.bgm_main, true);

			// 리소스 릴리즈
			yield return Resources.UnloadUnusedAssets();
			// Collected after UnloadUnusedAssets has finished, so the assets released there are
			// freed too.
			System.GC.Collect();

			// 활성화
			bgman.EnableSwipe(true);

			// 튜토리얼 시작
			if(hint==SceneChangeHint.Tutorial_Start)
			{
				// Waits for the tutorial check before the post-start steps.
				yield return StartCoroutine(UI_Tutorial.instance.Check_n_StartTutorial());
			}

			// 에디터가 아니라면 메인UI 시작 이벤트 전달
			if(!Application.isEditor)
			{
				HSPControl.instance.PostProcess_StartMain();
			}

			// 접속 시점 처리
			switch(GarriNexSandBox.instance.GetGameUserInfo().TipProcess)
			{
				// Matches the raw value 1 rather than a TipProcess member.
				case 1:		// 스테이지 안내
				{
					if(UI_Stage_Normal.instance.gameObject.activeSelf)
					{
						UI_Stage_Normal.instance.Hide();
					}
				}
				break;
				case (int)TipProcess.TipProcess_BattleCount:
				{
					if(GarriNex.SandBox.VersionConfig.IsPatchApplied("survey_url_enabled"))
					{
						// For example, a count of 5 with no tutorial active spawns the review
						// popup and resets the count to 0, while a count of 4 does nothing and
						// keeps the count.
						if(GarriNexSandBox.instance.GetGameUserInfo().BattleCountForSurvey >= 5 && !UI_Tutorial.instance.gameObject.activeSelf)
						{
							UI_Popup.Spawn_WriteReview();
							
							GarriNexSandBox.instance.GetGameUserInfo().BattleCountForSurvey = 0;
						}
					}
					else if(!UI_Tutorial.instance.gameObject.activeSelf)	// 튜토리얼 예외
					{
						// Without the "survey_url_enabled" patch, the popup ignores the battle
						// count.
						UI_Popup.Spawn_WriteReview();
					}
				}
				break;
				case (int)TipProcess.TipProcess_OpenGoblinShopRare:	//레알돼지 강함 추가 공지. 조만간 해당 플레그 사용할 수 있을것 같아 추가해 둠.
				{
					UI_MoveToGoblin.instance.OnBtnClick(null);
				}
				break;
				case (int)TipProcess.TipProcess_AfterBattle10:
				{
					UI_Quest.instance.SetConfirmMode(true);
					// Opens the quest view on the first quest list icon, in confirm mode.
					UI_Quest.instance.Show(UI_QuestList.instance.icons[0]);
				}
				break;
				default:
				{
					// 로그인 이벤트 스폰 체크 (튜토리얼 예외처리)	
					if(!UI_Tutorial.instance.gameObject.activeSelf)
					{
						// The login event is checked only for the square hint, not for
						// SceneChangeHint.None.
						if(hint==SceneChangeHint.MoveToMain_Square)
						{
							UI_LoginEvent.Check_n_Show(false);
						}
					}
				}
				break;
			}

			GarriNexSandBox.instance.GetGameUserInfo().TipProcess = (int)TipProcess.TipProcess_None; // 한번 진입하면 초기화

			// Set near the end, so Process_Main starts ticking quests only after setup.
			step = Step.Main;

			//ADD_CODE_START 21.07.14 (일일(쿼트 리뉴얼 - 목표) 일이 바뀌는 순간 '계산'이 필요한 로직)
			UserQuest.GetInstance().RenewPerformableQuests_Daily();
			UI_Chat.instance.Check_n_Connect();
			UserDataAnalyzer.GetInstance().LogEvent(GarriNexSandBox.instance.GetGameUserInfo(), EventDescBuilder_Common.Town());
		}

		/// <summary>
		/// The after-login path. It readies the character and BGM, fades out the login overlay,
		/// moves to the square with a slowed camera, frees memory, renews quests, places the model,
		/// runs the tutorial check, and then handles events, messages, chat, post-start and the
		/// inspection notice.
		/// </summary>
		public IEnumerator Start_Main_From_Login(TelteLor.UI.AlphaFader login_fader)
		{
			Debug.Log("start main from login");

			yield return PrepareMainChar();

			yield return StartCoroutine(PrepareMainBGM());
			TelteLor.Audio.BGMModule.Play(bgm_main, true);

			login_fader.FadeOut();
			// Gives the fade time to run before the background moves.
			yield return new WaitForSeconds(0.5f);

			bgman.MoveToSquare(false);

			bgman.main_camera.SetInterSpeed(2.0f, 2.0f);	// 느리게
			yield return Resources.UnloadUnusedAssets();
			System.GC.Collect();

			yield return new WaitForSeconds(0.5f);

			UI_MenuShortCut.instance.InitRestartTime();	//대화 캠페인 재시작
			BgManager.ShowMainHud();

			//ADD_CODE_START 21.07.14 (구간변경 - 무조건 즉시_초기화가 필요한 사안)
			UserQuest.GetInstance().RenewPerformableQuests_Key();
			//ADD_CODE_START 21.07.14 (일일(쿼트 리뉴얼 - 목표) 일이 바뀌는 순간 '계산'이 필요한 로직)
			UserQuest.GetInstance().RenewPerformableQuests_Daily();
			// Placed after the quest renewal, just before Main is entered.
			cur_char_model.Start_Appear(GetCharPosition("town"));
			step = Step.Main;

			bgman.EnableSwipe(true);

			// 튜토리얼 체크
			yield return StartCoroutine(UI_Tutorial.instance.Check_n_StartTutorial());

			// Refreshed after the tutorial check, which may have changed the UI state.
			bgman.RefreshSwipeState();
			bgman.RefreshColliderState();

			// 튜토리얼 중이지 않을때
			if(!UI_Tutorial.instance.gameObject.activeSelf)
			{
				// 로그인 이벤트 처리
				UI_LoginEvent.Check_n_Show(true);
			}

            // Sends the accept request only when at least one event with id 302 is available.
            if (VersionConfig.IsPatchApplied("dormancy_friend_invitation_event"))
            {
                EventInfo[] dormancyFriendInvitationEventInfo = EventManager.GetInstance().GetAvailableEvents(302);

                if (dormancyFriendInvitationEventInfo.Length > 0)
                {
                    TelteLor.MiniJSON.JsonDic result = new TelteLor.MiniJSON.JsonDic();
                    GarriNexSandBox.instance.AcceptDormancyFriendInvitationEventReq(result);
                }
            }
			
			//메세지 있는지 확인
			UI_MenuShortCut.instance.LoadMessageFromServer (true);

			// 챌린지에서 돌아왔을 때, 대화체크 
			PlayerPrefs.SetString("last_played_event_dungeon", "null");

			// 챗 서버 연결
			UI_Chat.instance.Check_n_Connect();

			// 에디터가 아니라면 메인UI 시작 이벤트 전달
			if(!Application.isEditor)
			{
				// Its result is yielded, so the inspection notice below waits for it.
				yield return HSPControl.instance.PostProcess_StartMain();
			}

			// 점검 예정 공지 팝업 노출
			string noti_msg = GarriNexSandBox.instance.GetNoticeForInspection();
			// The notice goes to the notice popup, the chat board and the mini chat line.
			if(!string.IsNullOrEmpty(noti_msg))
			{
				UI_Popup_Notice.instance.PushNotice(noti_msg);
				UI_Chat.instance.chat_board.AddItem(UI_Chat_Item.CHAT_NOTICE, string.Empty, noti_msg);
				UI_Chat.instance.SetMiniMessage(0, string.Empty, noti_msg, UI_Chat_Item.CHAT_NOTICE);
			}

			//ADD_CODE_START 21.07.14 (일일(쿼트 리뉴얼 - 목표) 일이 바뀌는 순간 '계산'이 필요한 로직)
			UserDataAnalyzer.GetInstance().LogEvent(GarriNexSandBox.instance.GetGameUserInfo(), EventDescBuilder_Common.Town());
		}

		/// <summary>
		/// Called from Update each frame once step is Main.
		/// </summary>
		void Process_Main()
		{
			//ADD_CODE_START 21.07.14 (쿼트 리뉴얼 처리용)
			UserQuest.GetInstance().Update();
		}

		public void MoveToLogin(MoveToLoginType type)
		{
			// Only hides the main HUD.
			BgManager.HideMainHud();
		}

		public void PlayMainBGM()
		{
			// Does nothing until PrepareMainBGM has cached the clip.
			if(bgm_main!=null)
				BGMModule.Play(bgm_main, true);
		}
	}
}
