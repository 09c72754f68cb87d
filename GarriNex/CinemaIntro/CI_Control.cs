using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TelteLor;
using TelteLor.UI;
using TelteLor.MiniJSON;
using TelteLor.Audio;
using GarriNex.SandBox;
using GarriNex.Field;
using GarriNex.Effect;
using GarriNex.Popup;

namespace GarriNex.CinemaIntro
{
	public class CI_Control : GarriNex.Field.FieldControl {
		public static CI_Control ci_instance = null;
		
		public CI_CinemaFrameInfo	ui_frameinfo;
		
		//==========================================
		//movie 1
		public Effect_BasicParam movie_1;
		public Transform movie_1_tr;

		//movie 2
		public Effect_BasicParam movie_2;
		public Transform movie_2_tr;
		
		public FieldGuardian[] ci_guardians;
		public FieldGuardian[] ci_us_guardians;
		public Texture[] ci_icon_guardian;
		
		public FieldMonster ci_dragon;
		
		public CI_Warrior ci_warrior;
		public CI_Archer ci_archer;
		public CI_Wizard ci_wizard;

		public Material mat_dragon;
		public Texture[] tex_dragon;
		
		public Transform[] guardian_shrine_poses;
		public Texture[] precached_textures;
		public bool start_at_movie_2;
		

		public ButtonControl btn_skip;
		public AudioClip a_archer_appear;
		public AudioClip a_wizard_appear;
		
		private bool wait_char = false;
		private bool enter_from_mainui = false;
		
		private Coroutine co_cinema = null;
		
		//=========================================================
		public override void Awake()
		{
			Time.timeScale = 1;
			Camera.main.fieldOfView = 43.0f;
			Screen.sleepTimeout = SleepTimeout.NeverSleep;

			// 플레이시 들어간 UI Root와 Camera Сopy Object는 풀 반환 시 제거합니다.
			first_pass_release_objects = new GameObject[2];
			first_pass_release_objects[0] = GameObject.Find("ui_root");
			first_pass_release_objects[1] = GameObject.Find("Background");

			// app control singleton dependency setup
			AppControl.PrepareSingleton();
			
			// SandBox Inst setup - 게임 유저 정보를 준비해 둡니다.
			GarriNexSandBox.PrepareSingleton();
			game_user = GarriNexSandBox.instance.GetGameUserInfo();
			
			FieldControl.instance = this;
			Application.targetFrameRate = 60;

			FieldRoot.instance = field_root;
			SetupUISingletons();

			ci_instance = this;
			
			//Reset 
			movie_1.gameObject.SetActive(false);
			movie_2.gameObject.SetActive(false);
			ci_dragon.gameObject.SetActive(false);
			ci_warrior.gameObject.SetActive(false);
			ci_archer.gameObject.SetActive(false);
			ci_wizard.gameObject.SetActive(false);
			
			
			foreach(FieldGuardian g in ci_us_guardians)
				g.gameObject.SetActive(false);
			
			foreach(FieldGuardian g in ci_guardians)
				g.gameObject.SetActive(false);
			
			ci_guardians = ci_us_guardians;
			
			CI_ScreenFader.instance.SetFadeIn();
			CI_ScreenFader.instance.gameObject.SetActive(true);
		}
		
		/// <summary>
		/// Runs as one frame of the Start coroutine and fills the FieldControl state that the
		/// battle steps in Update read. Awake must already have run, because it sets ci_guardians
		/// and field_root.
		/// </summary>
		public IEnumerator _PrepareCinema()
		{
			// 몬스터 포메이션을 준비해 둡니다. 
			foreach(MonsterFormation m in monster_formations)
			{
				// Formation offsets are stored relative to pc_pos, so moving pc_pos moves the
				// whole formation with it.
				m.diff_from_pcs = new Vector3[m.poses.Length];
				for(int i=0; i<m.poses.Length; ++i)
					m.diff_from_pcs[i] = m.poses[i].position - pc_pos.position;
			}
			
			friend_diff = pc_pos_for_friend.position - pc_pos.position;

			// 가디언 Pose 를 준비해 둡니다.
			guardian_diff_poses = new Vector3[guardian_poses.Length];
			for(int i=0; i<guardian_diff_poses.Length; ++i)
				guardian_diff_poses[i] = guardian_poses[i].position - pc_pos.position;
			
			movie_1.gameObject.SetActive(false);
			movie_2.gameObject.SetActive(false);

			
			// 몬스터 object 매니저를 준비한다.
			field_battle_object_manager.Clear();
				
			// 출발 ///////////////////////////////////////////////
			
			// 일단 용사를 준비해 둡니다.
			int[] g_ids = {876042,856067,856046}; 
			// g_ids gives an id to only the first three guardians, so ci_guardians must hold at
			// most three entries or g_ids[i] goes out of range. The fourth slot stays null unless
			// a fourth guardian exists.
			Guardian[] guardian_array = new Guardian[4];
				
			ci_warrior.gameObject.SetActive(false);
			ci_warrior.PrepareComponent();
			ci_warrior.char_data = CreateWarriorData();
			
			//용사 가디언
			for(int i=0; i<ci_guardians.Length; ++i)
			{
				FieldGuardian fg = ci_guardians[i];
				
				//가디언 만들고
				Guardian g = new Guardian();
				g.MakeForGhacha(g_ids[i]);
				// Uids start at 1 and match the ids that the skill slots 4 to 6 select below.
				g.GuardianUid = i+1;
				guardian_array[i] = g; 
				
				//표시 오프젝트 초기화하고
				fg.Setup(g);
				fg.gameObject.SetActive(false);
				
				//BM에 등록해 둡니다.
				g.InitBattle();
				g.SetOwner(ci_warrior.char_data);
				g.ObjGroup = "A";
				g.AssocSeq = 0;
				// Guardians take their hash code as ObjId, while the heroes use 1, 2 and 3.
				// Guardian ids then differ from hero ids only if no hash lands on those small
				// numbers.
				g.ObjId = g.GetHashCode();
				g.SetFieldGuardian( fg );
				// ObjName is the key used here, so each name must be unique or Add fails on a
				// duplicate key.
				field_battle_object_manager.Add(g.ObjName, g);
			}
			
			//용사 가디언들 선택하고
			ci_warrior.char_data.GetSkillSelected().SetSelectedId(4, guardian_array[0].GuardianUid);
			ci_warrior.char_data.GetSkillSelected().SetSelectedId(5, guardian_array[1].GuardianUid);
			ci_warrior.char_data.GetSkillSelected().SetSelectedId(6, guardian_array[2].GuardianUid);

			//데이터 동기화시킵니다.
			ci_warrior.char_data.InitBattleWithGuardians(guardian_array);
			ci_warrior.char_data.SetFieldPc( ci_warrior );
			ci_warrior.char_data.ObjGroup = "A";
			ci_warrior.char_data.AssocSeq = 0;
			ci_warrior.char_data.ObjId = 1;
			field_battle_object_manager.Add(ci_warrior.char_data.ObjName, ci_warrior.char_data);
				
			// 궁수 준비 /////////////////////////////////////////
			
			ci_archer.gameObject.SetActive(false);
			ci_archer.PrepareComponent();
			
			ci_archer.char_data = CreateArcherData();
			ci_archer.char_data.GetSkillSelected().SetSelectedId(4, guardian_array[0].GuardianUid);
			ci_archer.char_data.GetSkillSelected().SetSelectedId(5, guardian_array[1].GuardianUid);
			ci_archer.char_data.GetSkillSelected().SetSelectedId(6, guardian_array[2].GuardianUid);
			ci_archer.char_data.InitBattleWithGuardians(guardian_array);
			ci_archer.char_data.SetFieldPc( ci_archer );
			ci_archer.char_data.ObjGroup = "A";
			ci_archer.char_data.AssocSeq = 0;
			ci_archer.char_data.ObjId = 2;
			field_battle_object_manager.Add(ci_archer.char_data.ObjName, ci_archer.char_data);

			// 마법사 준비 //////////////////////////////////////
			
			ci_wizard.gameObject.SetActive(false);
			ci_wizard.PrepareComponent();
			
			ci_wizard.char_data = CreateWizardData();
			ci_wizard.char_data.GetSkillSelected().SetSelectedId(4, guardian_array[0].GuardianUid);
			ci_wizard.char_data.GetSkillSelected().SetSelectedId(5, guardian_array[1].GuardianUid);
			ci_wizard.char_data.GetSkillSelected().SetSelectedId(6, guardian_array[2].GuardianUid);
			ci_wizard.char_data.InitBattleWithGuardians(guardian_array);
			ci_wizard.char_data.SetFieldPc( ci_wizard );
			ci_wizard.char_data.ObjGroup = "A";
			ci_wizard.char_data.AssocSeq = 0;
			ci_wizard.char_data.ObjId = 3;
			field_battle_object_manager.Add(ci_wizard.char_data.ObjName, ci_wizard.char_data);

			//용 준비 ////////////////////////////////////////////
			
			int dragon_shield = ci_guardians[0].GetGuardianInfo().GetGuardianAttack() * 60 / 2;
			int dragon_hp = dragon_shield;
			BattleMonsterInfo bm = new BattleMonsterInfo(200380, 1, 99, dragon_hp, dragon_shield);
			bm.InitBattle();
			bm.SetFieldMonster( ci_dragon );
			bm.ObjGroup = "B";
			bm.AssocSeq = 1;
			bm.ObjId = ci_dragon.GetHashCode();
			field_battle_object_manager.Add(bm.ObjName, bm);

			//베이스 스킬 몬스터 설정
			bm.ReserveNextAttackSkill();
			
			ci_dragon.Setup(bm, true);
			ci_dragon.gameObject.SetActive(false);

			//////////////////////////////////////////////
			
			//초기값 대입
			cur_pc = main_pc = ci_warrior;
			guardians = ci_guardians;
			Squad s = new Squad();
			s.is_last = true;
			s.monsters = new FieldMonster[1];
			s.monsters[0] = ci_dragon;
			// One squad under key 1 marked is_last, so the battle ends once this dragon is down.
			// It matches cur_sequence_index = 1 and the context key 1 below.
			monsters.Add(1, s);
			cur_squad = s;
			cur_target_monster = ci_dragon;
			
			//BC 생성 
			battle_context = new FieldBattleContext();
			battle_context.battle_mode = FieldBattleMode.Normal;
			BattleContext bc = new BattleContext();
			bc.battle_monster_info_dic.Add(1, bm);
			battle_context.battle_context_list.Add(1, bc);
			cur_sequence_index = 1;
			
			// 조각들을 배치해 놓고
			ci_warrior.transform.parent = field_root.transform;
			ci_archer.transform.parent = field_root.transform;
			ci_wizard.transform.parent = field_root.transform;
			// MoveTo is called with the current local position after reparenting, so each piece
			// stays where it was placed in the scene.
			ci_warrior.MoveTo( ci_warrior.transform.localPosition );
			ci_archer.MoveTo( ci_archer.transform.localPosition );
			ci_wizard.MoveTo( ci_wizard.transform.localPosition );
			
			ci_dragon.transform.parent = field_root.transform;
			ci_dragon.MoveTo(ci_dragon.transform.localPosition);

			foreach(FieldGuardian fg in ci_guardians)
			{
				fg.transform.parent = field_root.transform;
				fg.MoveTo(fg.transform.localPosition);
			}
			
			CI_ScreenFader.instance.SetFadeIn();
			CI_ScreenFader.instance.gameObject.SetActive(true);
			
			// EnterToCinema exists only when the player came from the main UI. This flag later
			// picks EnterToMain over EnterToStartup.
			if(EnterToCinema.instance != null)
			{
				enter_from_mainui = true;
				EnterToCinema.instance.gameObject.SetActive(false);
				InputModule.layer = 0;
			}
			else
			{
				enter_from_mainui = false;
			}
			
			btn_skip.SetCallback(gameObject, "OnBtnSkip");
			
			// Yielding one frame lets the objects that were just activated and set up run before
			// the cinema starts.
			yield return null;//res loader가 없다면 이렇게 한 프레임만 기다리면 될 것 같다
		}

		public override void OnDestroy()
		{
			base.OnDestroy();
			FieldControl.instance = null;
			ci_instance = null;
		}
		
		public PlayerCharacter CreateCharData(int class_type, int[] items, int[] skills)
		{
			//필수 정보 넣어주고
			JsonDic jd = new JsonDic();
			jd.Add("account_id", string.Empty);
			jd.Add("account_type", string.Empty);
			jd.Add("user_uid", 1.0);
			jd.Add("pc_uid", 1.0);
			jd.Add("class_type", (double)class_type);
			jd.Add("name", string.Empty);
			jd.Add("level", 99.0);
			jd.Add("exp", 0.0);
			jd.Add("passive_skill_point", 0.0);
			jd.Add("energy", 0.0);
			jd.Add("last_energy_charged_time", "2014-02-19 00:13:58");
			jd.Add(EncryptUtil.FromXor("TFU="), 10000.0);
			jd.Add("rp", 1.0);
			jd.Add("last_rp_charged_time", "2014-02-19 00:13:58");
			jd.Add("inventory_size", 1.0);
			
			PlayerCharacter pc = new PlayerCharacter();
			pc.Parse(jd);
			
			//테스트용 스킬과 아이템을 장착시킵니다.
			PcEquipSlot es =  pc.GetEquips();
			for(int i=0; i<items.Length; ++i)
			{
				//아이템 장착
				GameItem it = new GameItem();
				it.Parse(items[i], 1);
				es.SetItem(it.GetItemType(), it);
			}
			
			Dictionary<int, SkillActive> sk =  pc.GetSkillActive().GetSkillDictionary();
			pc.GetSkillSelected().CreateForBattleTest();
			
			// Skill 0 is learned but not placed in a slot. Skills 1 and 2 go to slots 1 and 2,
			// below the guardian slots 4 to 6.
			for(int i=0; i<skills.Length; ++i)
			{
				//스킬 배우고
				SkillActive actskill = new SkillActive(pc);
				actskill.MakeBattleTestPcSkill(skills[i]);
				actskill.ResetCoolTime(true);
				sk.Add(skills[i], actskill);
				
				//스킬 장착
				if(i > 0) 
					pc.GetSkillSelected().SetSelectedId(i, actskill.GetSkillID());
			}
			
			pc.Hp = pc.GetMaxHp();
			
			return pc;
		}
		
		public PlayerCharacter CreateWarriorData()
		{
			int[] items = { 11060, 12060, 13060, 14060 };
			int[] skills = { 251011, 251032, 251043 };
			return CreateCharData(1, items, skills);
		}
		
		public PlayerCharacter CreateArcherData()
		{
			int[] items = { 21060, 22060, 23060, 24060 };
			int[] skills = { 252011, 252023, 252031 };
			return CreateCharData(2, items, skills);
		}
		
		public PlayerCharacter CreateWizardData()
		{
			int[] items = { 31060, 32060, 33060, 34060 };
			int[] skills = { 253011, 253032, 253041 };
			return CreateCharData(3, items, skills);
		}
		
		public override IEnumerator _StartBGM()
		{
			yield break;
		}
		
		public override IEnumerator Start()
		{
			//work collection commands here.
			UserDataAnalyzer.GetInstance().LogEvent(null, EventDescBuilder_Common.Intro());
			
			// Preparation must finish before the cinema starts, because _StartCinema turns on
			// objects that _PrepareCinema configured.
			yield return StartCoroutine(_PrepareCinema());
			
			// The handle is kept so OnBtnSkip can stop the cinema.
			co_cinema = StartCoroutine(_StartCinema());
			
			//wait for end...
			yield return co_cinema;
		}
		
		public IEnumerator _StartCinema()
		{
			// Forced to false on every run, so the value set in the Inspector does not apply here.
			start_at_movie_2 = false;
			
			TelteLor.Scene.AssetManager.GetInstance().Start_PreDonwload_AssetBundles();
			
			if(start_at_movie_2 == false)
			{
				mat_dragon.mainTexture = tex_dragon[1];
				
				//First stage start Log
				GA_GarriNexEvent.WriteEvent_AcqFunnel(FunnelStep.IntroCinema, 1, "Movie1");
				AppControl.instance.write_adbrix_first_time_experience("IntroCinemaMovie1");
				
				// Two end-of-frame waits give the first movie frame time to be set before the
				// fader hides.
				yield return new WaitForEndOfFrame();
				yield return new WaitForEndOfFrame();
				CI_ScreenFader.instance.Hide();

				movie_1.event_callback = movie_1_tr.gameObject;
				movie_1.gameObject.SetActive(true);
				
				//용 등장 2초 전
				float appear_dragon = (34000.0f + 333.0f) / 1000.0f;
				yield return new WaitForSeconds(appear_dragon);
				ci_dragon.gameObject.SetActive(true);
				
				//길드 4초 전
				float appear_guardian = (38000.0f + 166.667f) / 1000.0f - appear_dragon;
				yield return new WaitForSeconds(appear_guardian);
				
				//가디언 이팩트 호출
				foreach(FieldGuardian g in ci_guardians)
				{
					g.gameObject.SetActive(true);
					GameObject new_effect = (GameObject)Instantiate(guardian_spawn_effect.gameObject);
					new_effect.gameObject.SetActive(true);
					new_effect.transform.position = g.transform.position;
					new_effect.transform.rotation = Quaternion.Euler(0, -90.0f, 0);
					Effect_BasicParam eb = new_effect.GetComponent<Effect_BasicParam>();
					eb.SetDestroyTime(Time.time + eb.animation_length);
					// The guardians spawn 0.2 s apart, so three guardians add 0.6 s before the 1.2
					// s wait below.
					yield return new WaitForSeconds(200 / 1000.0f);
				}

				yield return new WaitForSeconds(1.2f);
				movie_1.gameObject.SetActive(false);
				ci_warrior.gameObject.SetActive(true);
				
				//Second stage start Log
				GA_GarriNexEvent.WriteEvent_AcqFunnel(FunnelStep.IntroCinema, 2, "Battle");
				AppControl.instance.write_adbrix_first_time_experience("IntroCinemaBattle");
				
				//Camera!
				CI_Camera.ci_instance.StartBattleMode();

				yield return new WaitForSeconds(0.8f);
				
				//HUD 출발 - Caption_head로 해보자
				CI_Caption.instance.Hide();
				
				//Exp Bar 등장
				CI_SelectSkill.ci_instance.Show(true);
				UI_FieldCondition.instance.Show();
				UI_MonsterCondition.instance.Show();
				
				yield return new WaitForEndOfFrame();
				yield return new WaitForEndOfFrame();
				
				CI_SkillGuide.instance.Show();
				yield return new WaitForSeconds(3.0f);
				CI_SkillGuide.instance.Hide();
				
				//스킬 선택이 시작
				CI_SelectSkill.ci_instance.Start_SelectBegin();
				// This is a handshake. wait_char is set to true here and polled every 0.5 s.
				// OnWarriorFallEnd, OnArcherAppearEnd, OnArcherFallEnd, OnWizardAppearEnd and
				// Start_Defense clear it. If no callback fires, the cinema waits here with no
				// limit.
				wait_char = true;
				while(wait_char == true){
					yield return new WaitForSeconds(0.5f);
				}
				
				//용사 캐릭터 사라짐
				ci_warrior.gameObject.SetActive(false);
				
				//궁수 캐릭터 등장
				ci_archer.gameObject.SetActive(true);
				ci_archer.Start_Appear();
				wait_char = true;
				while(wait_char == true){
					yield return new WaitForSeconds(0.5f);
				}
				
				//다음 18400 약 0.5초 쯤 전에 =_Appear_0400_Sound= 효과음 ㄱㄱ
				SoundEffectModule.Play(a_archer_appear, 0);
				// Switching main_pc and cur_pc makes the battle steps act for the archer from this
				// point on.
				main_pc = cur_pc = ci_archer;
				
				//궁수 스킬 선택
				CI_SelectSkill.ci_instance.Show(false);
				UI_FieldCondition.instance.Show();
				wait_char = true;
				while(wait_char == true){
					yield return new WaitForSeconds(0.5f);
				}
				
				//궁수 캐릭터 사라짐
				ci_archer.gameObject.SetActive(false);
				
				//마법사 캐릭터 등장
				ci_wizard.gameObject.SetActive(true);
				ci_wizard.Start_Appear();
				wait_char = true;
				while(wait_char == true){
					yield return new WaitForSeconds(0.5f);
				}
				
				//다음 33371~44064 약 0.5초 쯤 전에 =_Appear_0300_Sound= 효과음 ㄱㄱ
				SoundEffectModule.Play(a_wizard_appear, 0);
				main_pc = cur_pc = ci_wizard;
				
				//마법사 스킬 선택
				CI_SelectSkill.ci_instance.Show(false);
				UI_FieldCondition.instance.Show();
				wait_char = true;
				while(wait_char == true){
					yield return new WaitForSeconds(0.5f);
				}
				
				//다음 나레이션 전에는 숨어라
				UI_SelectSkill.instance.Hide();
				UI_FieldCondition.instance.Hide();
				UI_MonsterCondition.instance.Hide();
			}
			else
			{
				CI_ScreenFader.instance.gameObject.SetActive(false);
				foreach(FieldGuardian g in ci_guardians)
				{
					g.gameObject.SetActive(true);
				}
			}
			
			//나레이션 시작
			GA_GarriNexEvent.WriteEvent_AcqFunnel(FunnelStep.IntroCinema, 3, "Movie2");
			AppControl.instance.write_adbrix_first_time_experience("IntroCinemaMovie2");
			
			// last_wait_time holds the absolute movie_2 time reached so far. Each wait subtracts
			// it, so the steps land at fixed points on the timeline: 0.65 s, then 5.333 s, 20 s,
			// 36.67 s and 43.33 s.
			float last_wait_time = 0;
			
			// Read before activation. The final wait uses it to start the fade 3 s before the
			// movie ends.
			float ani_length = movie_2.animation_length;
			movie_2.event_callback = movie_2_tr.gameObject;
			movie_2.gameObject.SetActive(true);
			CI_Camera.ci_instance.ChangeFov(43);
			
			//0110 용 사라지고 ㅠㅠ
			ci_dragon.gameObject.SetActive(false);
			
			//0540효과음 Monster_Scream : 나온다 이녀석
			last_wait_time = 0;
			yield return new WaitForSeconds((650) / 1000.0f - last_wait_time);
			last_wait_time = (650) / 1000.0f;
			
			//0650 캐일 등장 - 이걸 낮추어 보자
			ci_wizard.gameObject.SetActive(false);
			
			//0740 가디언 사라지고 씬 -> 플레이어 앞으로 모임
			foreach(FieldGuardian g in ci_guardians)
			{
				// A shift of 3.02277 on x moves the guardians toward the players for the movie_2
				// staging.
				g.MoveTo(g.GetPos() + new Vector3(3.02277f, 0, 0));
			}
			
			yield return new WaitForSeconds(5.3333335f - last_wait_time);
			last_wait_time = 5.3333335f;
			
			//15323 giatnt 0040 Monster_Attack
			//21360 warrior Spawn_0540_Sound
			//22023 ranger
			//22060 wizard
			
			
			//25820 스킬 발동
			//28268 warrior appear
			//33332 ranger appear
			//33396 wizard appear
			
			//36160 가디언 등장
			foreach(FieldGuardian g in ci_guardians)
			{
				g.gameObject.SetActive(false);
			}
			
			//37651 용 등장 - 빠르게...
			yield return new WaitForSeconds((20000) / 1000.0f - last_wait_time);
			last_wait_time = (20000) / 1000.0f;
			
			mat_dragon.mainTexture = tex_dragon[0];
			
			//0000 감사합니다...! - 사실 3, 4 사이가 3333임...!
			yield return new WaitForSeconds(36.666668f - last_wait_time);
			last_wait_time = 36.333332f;
			
			// This requires at least three guardians and at least three guardian_shrine_poses.
			for(int i=0; i<3; ++i)
			{
				FieldGuardian g = ci_guardians[i];
				g.gameObject.SetActive(true);
				g.MoveTo(guardian_shrine_poses[i].position);
			}
			
			//+200 해치웠나
			//+200 아앗~~ 퍽! 3 3340
			//+3553
			//+6053
			//+6553
			
			//0000 스킬이 되살아난다
			yield return new WaitForSeconds(43.333332f - last_wait_time);
			last_wait_time = 43.333332f;
			
			//1800, 1500, 1200
			int[] g_array = {2, 1, 0};
			for(int i=0; i<3; ++i)
			{
				FieldGuardian g = ci_guardians[g_array[i]];
				GameObject new_effect = (GameObject)Instantiate(guardian_spawn_effect.gameObject);
				new_effect.gameObject.SetActive(true);
				new_effect.transform.position = g.transform.position;
				Effect_BasicParam eb = new_effect.GetComponent<Effect_BasicParam>();
				eb.SetDestroyTime(Time.time + eb.animation_length);
				yield return new WaitForSeconds(300 / 1000.0f);
				last_wait_time += 300 / 1000.0f;
				g.gameObject.SetActive(false);
				yield return new WaitForSeconds(100 / 1000.0f);
				last_wait_time += 100 / 1000.0f;
			}
			
			//대사는 3초 남았을 때부터...
			//53333 (약 50초) 
			
			yield return new WaitForSeconds(ani_length - last_wait_time - 3.0f);
			// Disabling skip here stops OnBtnSkip from starting a second scene change during the
			// fade.
			btn_skip.btn_enable = false;
			
			CI_ScreenFader.instance.SetFadeOut();
			CI_ScreenFader.instance.Show();
			yield return new WaitForSeconds(3.0f);
				
			//대사 끝!
			BGMModule.Stop(1.0f);
			// Pre-download must stop before the scene change. The skip path makes this same call.
			yield return TelteLor.Scene.AssetManager.GetInstance().Stop_PreDownload_AssetBundles();
			
			if(enter_from_mainui)
			{
				EnterToMain.Spawn(null, 0, SceneChangeHint.MoveToMain_Cinema);
			}
			else
			{
				EnterToStartup.Spawn(SceneChangeHint.MoveToStartup_Cinema);
			}
			
			yield break;
		}

		public IEnumerator OnBtnSkip(ButtonControl b) {
			// skip 버튼 입력시 스킵 팝업을 띄웁니다.
			// 팝업 입력에 따라서 이후 진행을 처리합니다.
			btn_skip.btn_enable = false;
			// This runs on AppControl so the popup is not tied to this object's coroutines.
			yield return AppControl.instance.StartCoroutine(UI_Popup.Spawn_SkipCinema());

			if(UI_Popup.skip_cinema_popup_result == false) {
				btn_skip.btn_enable = true;
				yield break;
			}
			btn_skip.btn_enable = false;

			// Cinema Corutine을 중지합니다.
			if(co_cinema != null) {
				// This stops the cinema through the handle kept when it was started.
				StopCoroutine(co_cinema);
				co_cinema = null;
			}

			// The skip fade is shortened to 0.5 s, and the wait below matches it.
			CI_ScreenFader.instance.fade_duration = 0.5f;
			CI_ScreenFader.instance.SetFadeOut();
			CI_ScreenFader.instance.Show();

			yield return new WaitForSeconds(0.5f);
			BGMModule.Stop(0.5f);

			yield return TelteLor.Scene.AssetManager.GetInstance().Stop_PreDownload_AssetBundles();

			if(enter_from_mainui) {
				EnterToMain.Spawn(null, 0, SceneChangeHint.MoveToMain_Cinema);
			} else {
				EnterToStartup.Spawn(SceneChangeHint.MoveToStartup_Cinema);
			}
		}

		protected override void Start_Defense()
		{
			cur_attack_monsters = GetNextAttackMonsters();
			
			//몬스터가 공격을 안하면 스킵합니다.
			if(cur_attack_monsters.Length <= 0)
			{
				UpdateTurn();
				Start_SelectSkill();
				return;
			}
			
			//마법사 캐릭선택. 첫방어는 용이 가디언을 때림 - so dirty
			if(ci_wizard.gameObject.activeSelf)
			{
				wait_char = false;
				step = Step.SelectSkill;
				return;
			}
			
			base.Start_Defense();
			return;
		}
		
		public void OnWarriorFallStart()
		{
			UI_SelectSkill.instance.Hide();
			UI_FieldCondition.instance.Hide();
		}
		
		public void OnWarriorFallEnd()
		{
			wait_char = false;
		}
		
		public void OnArcherAppearEnd()
		{
			wait_char = false;
		}
		
		public void OnArcherFallStart()
		{
			UI_SelectSkill.instance.Hide();
			UI_FieldCondition.instance.Hide();
		}
		
		public void OnArcherFallEnd()
		{
			wait_char = false;
		}
		
		public void OnWizardAppearEnd()
		{
			wait_char = false;
		}
		
		public override void Update()
		{
			// This reproduces the FieldControl step dispatch so the overridden steps, such as
			// Start_Defense, run in this scene.
			switch(step)
			{
				case Step.PrepareField:		Process_PrepareField();		break;
				case Step.PresentPC:		Process_PresentPC();		break;
				case Step.PrepareNextSequence: Process_PrepareNextSequence(); break;
				case Step.Seek: 			Process_Seek(); 		break;
				case Step.SelectSkill:		Process_SelectSkill(); 		break;
				case Step.Critical: 		Process_Critical(); 		break;
				case Step.Attack: 			Process_Attack(); 		break;
				case Step.Defense:			Process_Defense(); 		break;
				case Step.TurnEnd:			Process_TurnEnd(); 		break;
				case Step.EndBattle: 		Process_EndBattle(); 	break;
				case Step.GDCEvent: 		Process_GDCEvent();		break;
				case Step.PCDead: 			Process_PCDead(); 		break;
				case Step.AttackGuardian:	Process_AttackGuardian(); 	break;
				case Step.MonsterAppear:	Process_MonsterAppear(); 	break;
				case Step.TurnOver: 		Process_TurnOver(); 	break;
			}
		}
	}
	
	public class CI_ScreenFader : AlphaFader {
		public static CI_ScreenFader instance = null;
		private void InitSingleton()
		{
			instance = this;
			gameObject.SetActive(false);
		}
	
		public new void Show()
		{
			// Speed is recomputed on each Show, so a changed fade_duration, such as 0.5 s on skip,
			// takes effect. A fade_duration of zero gives an infinite speed.
			fade_speed = 1.0f / fade_duration;
			gameObject.SetActive(true);
			FadeIn();
		}
	
		public new void OnDestroy()
		{
			instance = null;
		}
	
		public void Hide()
		{
			FadeOut();
		}
		
		/// <summary>
		/// The fader object is deactivated only after a fade-out ends. After a fade-in it stays
		/// active and covers the screen.
		/// </summary>
		private new void OnFadeEnd(bool is_fade_out) {
			if(is_fade_out) {
				gameObject.SetActive(false);
			}
		}
	}
}
