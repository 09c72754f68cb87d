using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GarriNex.SandBox;
using GarriNex.Popup;
using GarriNex.Effect;
using GarriNex;
using TelteLor.UI;
using TelteLor;
using TelteLor.Audio;
using TelteLor.Scene;

namespace GarriNex.MainUI
{
	/// <summary>
	/// Popup for an eleven-guardian summon. Ten stones gather at reference points and an eleventh
	/// plays its own animation. Each stone is tapped open into its slot, and input stops once every
	/// slot is open.
	/// </summary>
	public class UI_OpenGuardianStone : PopupPanel
	{
		/// <summary>
		/// Set in InitSingleton, so only the last initialised panel is reachable through it.
		/// </summary>
		public static UI_OpenGuardianStone instance;
		
		// reference transform
		public Transform root_effect;					// 돌 나오는 이팩트의 부모
		public Transform root_stone;					// 돌 나오는 이팩트 담당
		public Transform[] ref_summon_stone_pos;		// 10개 돌 모일 레퍼런스 틀
		
		// 컨트롤, 동작 구현
		public ButtonControl btn_close;					// 닫기버튼
		public ButtonControl btn_one_more;				// 한번 더 버튼, 수호신 필요 젬 수 출력.
		public ButtonControl btn_all_open;				// 전부 벌리는 버튼
		public TextLabel txt_cost;						// 가격출력
		
		public UI_Guardian_Item[] guardian_slots;		// 얻어진 수호신들 필요한 말꼬리 출력
		
		// 컨트롤을 위한 리스트, 플래그, 배열
		bool process_input = false;						// 입력 허락 플래그
		Effect_BasicParam down_ebp;						// 다운 체크용
		List<Effect_BasicParam> list_summon_stone_eff = new List<Effect_BasicParam>();	//생겨난 이팩트 리스트
		/// <summary>
		/// One flag per slot, indexed like guardian_slots: zero means unopened and one means
		/// opened. The panel counts as fully opened only when all eleven entries are one.
		/// </summary>
		byte[] check_slot = new byte[11];				// 슬롯이 이팩트가 사라졌는지 체크용
		int summon_cost;								// 가격 정보 표시용
		public float interval_value = 0.16f;
		public float stop_all = 3.98f;					// layer stop time
		public float move_obj_speed = 0.5f;
		
		#region override
		void InitSingleton()
		{
			instance = this;
			gameObject.SetActive(false);
			
			btn_close.SetCallback(gameObject, "OnBtnClose");
			btn_one_more.SetCallback(gameObject, "OnBtnOnemore");
			btn_all_open.SetCallback(gameObject, "OnBtnAllOpen");
		}
		#endregion
		
		#region Set Method
		//초기 화면 압출을 위한 초기화 함수
		void Init()
		{
			//수호신 슬롯을 입력
			foreach (UI_Guardian_Item gi in guardian_slots)
			{
				gi.Init();
				gi.gameObject.SetActive(false);
			}
			//버튼들 끄고
			btn_all_open.gameObject.SetActive(false);
			btn_close.gameObject.SetActive(false);
			btn_one_more.gameObject.SetActive(false);
		}
		
		//수호신 슬롯 셋업
		public void SetGuardians(Guardian[] new_guardians)
		{
			// The first guardian goes to slot 10, the last stone, and guardian ii goes to slot
			// ii-1. With 11 guardians, slots 0 to 9 get guardians 1 to 10.
			guardian_slots[10].Setup(new_guardians[0]);
			guardian_slots[10].icon_new.gameObject.SetActive(false);
			check_slot[10] = 0;
			// With fewer than 11 guardians, the tail slots keep their old guardian and their
			// check_slot value, which can leave open_all unreachable.
			for (int ii = 1; ii < new_guardians.Length; ++ii)
			{
				guardian_slots[ii-1].Setup(new_guardians[ii]);
				guardian_slots[ii-1].icon_new.gameObject.SetActive(false);
				check_slot[ii-1] = 0;
			}
		}
		#endregion
		
		public void Show(Guardian[] guardians)
		{
			// Any other count is ignored silently, because slots, stones and check_slot all assume
			// exactly eleven entries.
			if (guardians.Length == 11)
			{
				gameObject.SetActive(true);
				FadeIn();
				BgManager.HideMainHud();
				
				// The config value is read as a double and truncated to int, so a fractional price
				// loses its fraction.
				summon_cost = (int)RefConfig.GetInstance().GetDouble("summon_multiple_guardian_by_cash");
				txt_cost.SetText(summon_cost.ToString("N0"));
				Init();
				SetGuardians(guardians);
				
				StartCoroutine(_Spawn_10_GuardianStone(true));
				
				BGMModule.Mute(true);
			}
		}
		
		override public void Update()
		{
			base.Update();
			if(process_input)
			{
				ProcessInput();
			}
		}

		public void Hide()
		{
			AlphaFader.PopLocalBackButtonDepth(btn_close);
			//이팩트 있다면 삭제.
			if (list_summon_stone_eff.Count > 0)
			{
				foreach (Effect_BasicParam ebp in list_summon_stone_eff)
				{ Destroy(ebp.gameObject); }
			}
			list_summon_stone_eff.Clear();
			FadeOut();
			BgManager.ShowMainHud();
			if (UI_Option.instance.op_data.bgm)
			{ BGMModule.Mute(false); }
		}
		
		void OnFadeEnd(bool is_fade_out)
		{
			if(is_fade_out)
				gameObject.SetActive(false);
		}
		
		public void SetRefGuardianTransform()
		{
			//이팩트에서 관리하는 6번째(5번) 루트오브젝트의 트랜스폼을 수집
			root_effect = BgManager.instance.ref_guardian_tr[5];
			//번쩍하는 루트 오브젝트를 수집.
			root_stone = BgManager.instance.ref_guardian_tr[6];
			
			//모이는 리퍼런스 트랜스폼.
			for (int counter = 0; counter < 10; ++counter)
			{
				// ref_guardian_tr entries 7 to 16 map to stone targets 0 to 9, so the array must
				// hold at least 17 transforms.
				ref_summon_stone_pos[counter] = BgManager.instance.ref_guardian_tr[7 + counter];
			}
		}
		
		#region _Spawn_10_GuardianStone
		public IEnumerator _Spawn_10_GuardianStone(bool camera_move)
		{
			//카메라 밑에서 돌이 나옴
			if (camera_move)
			{
				StartCoroutine(BgManager.instance.StartGuardianSummon10());
			}
			
			//이팩트 활성화를 위한 잠금
			UI_Achievement_Completed.instance.SetUpdateLock(true);
			
			// Index 10 holds the last stone's background child. It is kept separate so it can be
			// reparented when that stone's effect is swapped.
			Effect_BasicParam[] arr_child_eff = new Effect_BasicParam[11];
			for (int ii = 0; ii < arr_child_eff.Length; ++ii)
			{
				arr_child_eff[ii] = null;
			}
			
			//0, Spawn effect object to active knob(box?)
			Effect_BasicParam.AsyncSpawnResult ar_eff = new Effect_BasicParam.AsyncSpawnResult();
			//돌무더기?
			yield return Effect_BasicParam.Spawn(
				"ui_guardian_stone10", AssetType.etc, root_effect, root_effect, ar_eff);
			SoundEffectModule.PlayFromResources("audio_common/guardian@stone_summon03");
			
			float interval_time = 0.0f;
			//1. spawn stone effect object
			for (int ii = 0; ii < 10; ++ii)
			{
				//슬롯의 개수 만큼 함수를 호출 시켜 이팩트를 동작 시킨다.
				yield return Effect_BasicParam.Spawn(
					"ui_guardianstone_appear10", AssetType.etc, root_stone, root_stone, ar_eff);
				if (ar_eff != null)
				{
					Effect_BasicParam ebp = ar_eff.effect_result;
					Effect_Control ec = ebp.GetComponent<Effect_Control>();
					// Each stone starts interval_value later than the previous one. With 0.16 the
					// ten stones begin at 0, 0.16, and so on up to 1.44 seconds, and the eleventh
					// at 1.6.
					ec.ctrl_ani_delay_start.delay_time += interval_time;
					//모여진 이팩트 오브젝트를 리스트에 저장.
					list_summon_stone_eff.Add(ebp);
				}
				interval_time += interval_value;
			}

			//2. spawn last one effect object
			//9번째 슬롯 이후 획득되는 1개의 애니메이션을 플레이.
			yield return Effect_BasicParam.Spawn(
				"ui_guardianstone_appear11th", AssetType.etc, root_effect, root_effect, ar_eff);
			
			Effect_BasicParam ebp_add = ar_eff.effect_result;
			Effect_Control ec_add = ebp_add.GetComponent<Effect_Control>();
			ec_add.ctrl_ani_delay_start.delay_time += interval_time;
			list_summon_stone_eff.Add(ebp_add);
			// Absolute time at which the eleventh stone's animation finishes. The wait loop below
			// polls against it, so the swap happens only after that stone has fully played.
			float last_stone_end_time = Time.time + ec_add.ctrl_ani_delay_start.delay_time + ebp_add.animation_length;

			//선행이팩트가 있으면 10개 완료 이팩트와 상관하지않고 배치시킨다.
			yield return Effect_BasicParam.Spawn(
				"ui_guardianstone_4starback", AssetType.etc, ec_add.real_obj, ec_add.real_obj, ar_eff);
			Effect_BasicParam ebp_child_add = ar_eff.effect_result;
			ebp_child_add.transform.parent = ec_add.real_obj;
			ebp_child_add.transform.localPosition = Vector3.zero;
			arr_child_eff[10] = ebp_child_add;
			
			//3. stop all effect
			yield return new WaitForSeconds(stop_all);
			//실질적으로 10개의 이팩트가 제어를 시작. 하지만 최대한 같은 동작을 만들기 위해 Stop에 대한 연산이 요구되었다.
			for (int ii = 0; ii < 10; ++ii)
			{
				// The first ten list entries are the ten appear10 stones, because they were added
				// before the eleventh. This relies on ar_eff never being null, so that every
				// iteration adds an entry.
				Effect_Control ec = list_summon_stone_eff[ii].GetComponent<Effect_Control>();
				ec.ctrl_ani_delay_start.animation.Stop();
				
				//3-1. spawn effect stop
				yield return Effect_BasicParam.Spawn(
					"ui_guardianstone_appear10_keep", AssetType.etc, ec.real_obj, ec.real_obj, ar_eff);
				Effect_BasicParam ebp_change = ar_eff.effect_result;
				// The keep effect is moved under the stone's parent at the same position before
				// the original is destroyed, so the stone does not jump visually.
				ebp_change.transform.parent = list_summon_stone_eff[ii].transform.parent;	//돌 이팩트의 부모 오브젝트로 잠시 이동 시킴.
				ebp_change.transform.position = list_summon_stone_eff[ii].transform.position;	//그리고 포지션에 맞게 조정을 해준다.
				ebp_change.transform.localRotation = Quaternion.identity;
				
				Effect_Control ec_new = ebp_change.GetComponent<Effect_Control>();
				Guardian g = guardian_slots[ii].GetGuardian();
				// Only grades 4, 5 and 6 get a background child effect.
				if (g != null && g.GetGrade() >= 4 && g.GetGrade() <= 6)
				{
					switch (g.GetGrade())
					{
					case 4:
						yield return Effect_BasicParam.Spawn(
							"ui_guardianstone_4starback", AssetType.etc, ec.real_obj, ec.real_obj, ar_eff);
						break;
					case 5:
						yield return Effect_BasicParam.Spawn(
							"ui_guardianstone_5starback", AssetType.etc, ec.real_obj, ec.real_obj, ar_eff);
						break;
					case 6:
						yield return Effect_BasicParam.Spawn(
							"ui_guardianstone_6starback", AssetType.etc, ec.real_obj, ec.real_obj, ar_eff);
						break;
					}
					Effect_BasicParam ebp_child = ar_eff.effect_result;
					ebp_child.transform.parent = ec_new.real_obj;
					ebp_child.transform.localPosition = Vector3.zero;
					arr_child_eff[ii] = ebp_child;
				}
				// The list entry is replaced in place, so FindStone and the index lookups see the
				// keep effect from now on.
				Destroy(list_summon_stone_eff[ii].gameObject);
				list_summon_stone_eff[ii] = ebp_change;
				
				//3-3. stone Slot(==ebp_effect) obj move
				ObjMovePos omp = ec_new.real_obj.gameObject.AddComponent<ObjMovePos>();
				if (omp != null)
				{
					omp.start_pos = ec.real_obj;
					omp.target_pos = ref_summon_stone_pos[ii];
					omp.move_type = ObjMovePos.MoveType.Speed;
					omp.speed = move_obj_speed;
					omp.StartMoveObj();
				}
			}
			
			// 마지막 애니메이션까지 끝나기를 기다림
			while (last_stone_end_time > Time.time)
			{
				// Polled in 0.1-second steps, so the swap can lag the true end time by up to about
				// 0.1 seconds.
				yield return new WaitForSeconds(0.1f);
			}
			
			//3-4. spawn stop effect for last stone
			Effect_Control ec_pre_last = list_summon_stone_eff[10].GetComponent<Effect_Control>();
			yield return Effect_BasicParam.Spawn(
				"ui_guardianstone_appear10_keep", AssetType.etc, ec_pre_last.real_obj, ec_pre_last.real_obj, ar_eff);

			Effect_BasicParam ebp_last_change = ar_eff.effect_result;
			ebp_last_change.transform.parent = list_summon_stone_eff[10].transform.parent;
			ebp_last_change.transform.position = ec_pre_last.real_obj.position;
			ebp_last_change.transform.localRotation = Quaternion.identity;
			Effect_Control ec_last = ebp_last_change.GetComponent<Effect_Control>();
			
			//마지막 돌 (apear11 하단) 배경효과이팩트를 추가.
			if (arr_child_eff[10] != null)
			{
				arr_child_eff[10].transform.parent = ec_last.real_obj;
				arr_child_eff[10].transform.localPosition = Vector3.zero;
			}
			
			Destroy(list_summon_stone_eff[10].gameObject);
			list_summon_stone_eff[10] = ebp_last_change;
			
			//이팩트 활성화를 위한 잠금 풀기.
			UI_Achievement_Completed.instance.SetUpdateLock(false);
					
			//4. activate btns, input
			process_input = true;
			btn_all_open.gameObject.SetActive(true);
			// All-open becomes available only after every stone has settled and the achievement
			// lock has been released.
			AlphaFader.PushLocalBackButtonDepth(btn_all_open);
		}
		#endregion _Spawn_10_GuardianStone
		
		#region Effect Find Method
		Effect_BasicParam FindStone(Collider col)
		{
			// 돌 이팩트들을 돌면서 Collider을 찾는다
			foreach (Effect_BasicParam ebp in list_summon_stone_eff)
			{
				Effect_Control ec = ebp.GetComponent<Effect_Control>();
				if (ec.obj_collider == col) { return ebp; }
			}
			return null;
		}
		#endregion Effect Find Method
		
		#region Process Input & Open to Stone
		#region ProcessInput
		void ProcessInput()
		{
			// 1. 다운 체크
			TouchData td = InputModule.SingleTouchDown();
			if (td != null)
			{
				Collider collider = InputModule.HitCollider(td.pos);
				if (collider != null)
				{
					// This records which stone was pressed. The open happens on release only if
					// the finger lifts over that same stone's collider.
					down_ebp = FindStone(collider);
				}
			}
			
			// 2. 터치되었는지 체크
			td = InputModule.SingleTouchUp();
			if (td != null)
			{
				Collider collider = InputModule.HitCollider(td.pos);
				if (down_ebp != null)
				{
					Effect_Control ec = down_ebp.GetComponent<Effect_Control>();
					if (collider != null && ec.obj_collider == collider)
					{
						// Nothing blocks a second tap on a stone that is still active, so a quick
						// double tap can start two openings.
						StartCoroutine(OpenGuardianStone(down_ebp));
					}
				}
				down_ebp = null;
			}
		}
		#endregion  ProcessInput
		
		#region Open
		// 3. 체크된 블럭 이팩트 분리
		IEnumerator OpenGuardianStone(Effect_BasicParam ebp)
		{
			// Position of ebp in the stone list, which equals its guardian slot index. If ebp is
			// absent, the index ends at Count-1.
			int index = -1;
			foreach (Effect_BasicParam e in list_summon_stone_eff)
			{
				index++;
				if (e == ebp) { break; }
			}
			
			//돌 꺠지는 이팩트 완료효과
			Effect_BasicParam.AsyncSpawnResult asr = new Effect_BasicParam.AsyncSpawnResult();
			yield return Effect_BasicParam.Spawn(
				"ui_guardianstone_10summon_click", AssetType.etc,
				guardian_slots[index].transform, guardian_slots[index].transform, asr);
			Effect_BasicParam ebp_click = asr.effect_result;
			ebp_click.transform.parent = guardian_slots[index].transform.parent;
			ebp_click.transform.position = guardian_slots[index].transform.position;
			// The spawn resets the click effect's scale, so the stored local scale is reapplied
			// after reparenting.
			ebp_click.transform.localScale = ebp_click.local_scale;
			
			ebp.gameObject.SetActive(false);
			StartCoroutine(SlotEffect(ebp));
		}
		
		// 4. 연출 완료 후 슬롯에 올려줌.
		IEnumerator SlotEffect(Effect_BasicParam ebp)
		{
			// Deadline measured from the moment of the tap. The slot appears about 1.2 seconds
			// later, after the break effect.
			float show_slot_time = Time.time + 1.2f;
			int index = -1;
			foreach (Effect_BasicParam e in list_summon_stone_eff)
			{
				index++;
				if (e == ebp) { break; }
			}
			if (index != -1)
			{
				// 모든 연출이 완료될 때까지 대기
				while (Time.time < show_slot_time)
				{
					yield return new WaitForSeconds(0.1f);
				}
				
				guardian_slots[index].gameObject.SetActive(true);
				check_slot[index] = 1;
				
				bool open_all = true;
				// 아직 열지 않은 슬롯이 있는지 체크
				foreach (byte v in check_slot)
				{
					if (v == 0)
					{
						open_all = false;
						break;
					}
				}
				// Input stops once all eleven slots are open, which also enables the close and
				// one-more buttons.
				if (open_all)
				{
					process_input = false;
					btn_close.gameObject.SetActive(true);
					btn_one_more.gameObject.SetActive(true);
					btn_all_open.gameObject.SetActive(false);
				}
				
				yield return Effect_BasicParam.Spawn("ui_icon_shining_us", AssetType.etc,
					guardian_slots[index].board.transform, guardian_slots[index].board.transform, null);
				//수호신의 보드 자식에 반짝임 이팩트 재생.
				
			}
		}
		#endregion Open
		#endregion Process Input & Open to Stone
		
		#region BTN CALLBACK
		public void OnBtnClose(ButtonControl b)
		{
			// Close is ignored while stones can still be tapped.
			if(process_input) return;
			Hide();
			//닫는 순간 수호신의 위치로 움직임.
			BgManager.instance.MoveToGuardian();
		}
		
		public IEnumerator OnBtnOnemore(ButtonControl b)
		{
			// The request is rejected while input is active, so a new summon cannot start
			// mid-reveal.
			if (process_input) { yield break; }
			
			if (GarriNexSandBox.instance.GetGameUserInfo().Cash < summon_cost)
			{
				UI_Popup.Spawn_NotEnoughMoney(MultiLangTable.GetString("POPUP_RUBY_SHORT_SHOP_DESCRIPTION"), UI_CashShop.Category_Type.Ruby, 0);
				yield break;
			}
			
			// The input layer is raised during the server request so that other touches are
			// blocked until it returns.
			TelteLor.InputModule.LayerUp();
			
			// 기존에 나와있는 이팩트 제거
			if (list_summon_stone_eff.Count > 0)
			{
				foreach (Effect_BasicParam ebp in list_summon_stone_eff)
				{
					Destroy(ebp.gameObject);
				}
			}
			list_summon_stone_eff.Clear();
			
			TelteLor.MiniJSON.JsonDic res = new TelteLor.MiniJSON.JsonDic();
			yield return GarriNexSandBox.instance.SummonMultipleGuardianReq(11, 0L, res);

			TelteLor.InputModule.LayerDown();
			
			// On failure the old guardians stay in the slots and no new stones are spawned.
			if (res.GetString("result") == "ok")
			{
				List<object> guardians = res.GetArray("_guardians");
				
				List<Guardian> new_guardians = new List<Guardian>();
				foreach (TelteLor.MiniJSON.JsonDic guardian_slot_item_data in guardians)
				{
					int guardian_uid = guardian_slot_item_data.GetInt("guardian_uid");
					
					Guardian g = GarriNexSandBox.instance.GetGameUserInfo().GetUserGuardianSlot().FindByUid(guardian_uid);
					if (g != null)
					{
						new_guardians.Add(g);
					}
				}
				
				Init();
				// Guardians whose uid is not found are skipped, so fewer than eleven can reach
				// SetGuardians.
				SetGuardians(new_guardians.ToArray());
			}
			else
			{
				yield break;
			}
			
			// false skips the camera move, because the camera is already in summon position.
			StartCoroutine(_Spawn_10_GuardianStone(false));
		}
		
		IEnumerator OnBtnAllOpen(ButtonControl b)
		{
			if (process_input)
			{
				AlphaFader.PopLocalBackButtonDepth(btn_all_open);
				process_input = false;
				// Stones are opened one after another, 0.2 seconds apart. Stones the player has
				// already opened are inactive and are skipped.
				foreach (Effect_BasicParam ebp in list_summon_stone_eff)
				{
					if (ebp.gameObject.activeSelf)
					{
						yield return StartCoroutine(OpenGuardianStone(ebp));
						yield return new WaitForSeconds(0.2f);
					}
				}
				
				AlphaFader.PushLocalBackButtonDepth(btn_close);
				btn_all_open.gameObject.SetActive(false);
				btn_close.gameObject.SetActive(true);
				btn_one_more.gameObject.SetActive(true);
			}
		}
		#endregion
	}
}
