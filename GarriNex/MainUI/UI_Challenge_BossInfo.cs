/*
 * The boss panel of the challenge screen: it finds the running challenge-map event and shows its
 * boss name, countdown, remaining tries, reward rows and boss skills, and launches the challenge.
 * CheckRemainChallenge takes the first available event and, when it changes, calls Setup, which
 * reads the user's challenge data, stores its revision and sets the try count and button look.
 * Update calls Setup again whenever that revision moves, and reruns CheckRemainChallenge once a
 * second while next_time is nonzero. The "new_challenge_mode" patch flag chooses between the grade
 * and reward tables used by Refresh and the older path that loads a boss model and floor image.
 */
using System.Collections;
using System.Collections.Generic;
using GarriNex.Field;
using GarriNex.Popup;
using GarriNex.SandBox;
using TelteLor;
using TelteLor.Scene;
using TelteLor.UI;
using UnityEngine;

namespace GarriNex.MainUI
{
	public class UI_Challenge_BossInfo : PopupPanel
	{
		public TextLabel boss_name;

		public TextLabel text_remain;
		public TextLabel text_challenge;
		public TextLabel remain_time;
		
		public TextLabel text_last_rank;
		public TextLabel text_last_score;
		public TextLabel text_next_rank;
		public TextLabel text_next_min;
		public TextLabel text_next_max;
		public TextLabel text_next_rand2;

		public ButtonControl btn_challenge;
		public FrameBoard frame_challenge;

		public UI_LoadingIndicator ui_loading;

		public Transform model_pos;
		public Collider rotate_area;

	    /// <summary>
	    /// Scale presets for the boss name: element 0 is used when an event's name is shown,
	    /// element 1 for the coming-soon text, both only without the new mode.
	    /// </summary>
	    public Vector3[] size_boss_name;

		private GameObject world_boss_model;

	    public UI_Select_Skill_Item[] boss_skill_item;

		/// <summary>
		/// Event whose boss model was last requested; Setup compares it to reload the model only
		/// when the event changes.
		/// </summary>
		private int cur_event_ref_id = 0;

		/// <summary>
		/// -1 until Setup first runs; Update compares it every frame with the revision of the
		/// user's challenge data.
		/// </summary>
		private int revision_id = -1;
		/// <summary>
		/// Every reward item cloned by SetupRewardItems, across all three reward roots, so
		/// ClearRewardSlot can destroy them together.
		/// </summary>
		private List<UI_Booties_Item> list_reward_slot = new List<UI_Booties_Item>();

	    public UI_Booties_Item source_reward_item;

		public Transform root_last_reward;
		public Transform root_next_reward;
		public Transform root_attainment_reward;

		private ChallengeModeInfo c_info;

		/// <summary>
		/// Set only on the new path; once it is non-null, Update watches its revision and ignores
		/// c_info.
		/// </summary>
		private UserNewChallengeMode user_new_c_info = null;

		/// <summary>
		/// Drag-rotation state for the boss model, applied on top of or_rotation captured in Init.
		/// </summary>
		private float target_angle = 0;
		private float cur_angle = 0;
		private TouchData last_touch = null;
		private bool rotating = false;
		private Quaternion or_rotation;

	    public Transform root_skill_tooltip;
		public FrameBoard board_tooltip;
		public TextLabel txt_tooltip_skill_name;
		public TextLabel txt_tooltip_skill_cool;
		public TextLabel txt_tooltip_skill_desc;

	    /// <summary>
	    /// The tooltip board starts at this size and grows in height by line_board_size for each
	    /// description line past the first.
	    /// </summary>
	    public Vector2 init_tooltip_board_size;
	    public float line_board_size;

		/// <summary>
		/// Zero turns off the once-per-second event check in Update; any other value is the time of
		/// the next check.
		/// </summary>
		private float next_time = 0;

		/// <summary>
		/// Makes the "no event was ever running" fallback in CheckRemainChallenge run only once.
		/// </summary>
		private bool init_state = false;


		private EventInfo cur_event_info = null;

		/// <summary>
		/// Read by OnBtnChallenge to choose between the extend-tries popup and deck selection.
		/// </summary>
		int remain_join_count = 0;

		private bool loading_model = false;
		private List<RefNewChallengeModeGrade.RefNewChallengeModeGrade_Record> grade_list;

		public void Init() {
			gameObject.SetActive(false);

			ui_loading.gameObject.SetActive(false);

			btn_challenge.SetCallback(gameObject, "OnBtnChallenge");

			// The authored rotation is stored so drag rotation is applied relative to it rather
			// than accumulating on the transform.
			or_rotation = model_pos.localRotation;

			if (source_reward_item != null)
			{
				source_reward_item.gameObject.SetActive(false);
			}

			// The list is sorted in place; Refresh takes the entry right after the current grade
			// as the next rank, so it depends on this order.
			grade_list = RefNewChallengeModeGrade.GetInstance().GetList();
			grade_list.Sort(new UI_SelectSkill_ChallengeBoard.CompareGradeInfo());

			if (root_skill_tooltip != null)
			{
				root_skill_tooltip.gameObject.SetActive(false);
			}

		}


		public override void Update()
		{
			base.Update();
			
			Process_Input();

			// Setup records the revision it used, so it reruns only when the user data changes,
			// such as after a try is spent.
			if (user_new_c_info != null)
			{
				if (revision_id != user_new_c_info.revision)
				{
					Setup();
				}
			}
			else if (c_info != null && revision_id != c_info.revision)
			{
				Setup();
			}

		    // Pushing next_time one second ahead limits the event check to about once per second.
		    if (next_time != 0 && Time.time >= next_time) {
				next_time = Time.time + 1;
				CheckRemainChallenge();
			}
		}

		public void Process_Input() 
		{
			// Touch를 한 상황에서 반응하자 //
		    TouchData m_input = InputModule.SingleTouchDown();

		    // Touching down on a boss skill slot opens the tooltip for that skill; touches on
		    // other colliders are ignored.
		    if (m_input != null)
		    {
				Collider col = InputModule.HitCollider(m_input.pos);
	        
				if (col != null)  {
					UI_Select_Skill_Item item = FindSlot(col);
					if(item != null) {
						root_skill_tooltip.gameObject.SetActive(true);
					    SetupSkillTooltip(item);
					}
				}
		    }
			
			// Any touch release closes the tooltip, so it stays open only while the finger is
			// held.
			m_input = InputModule.SingleTouchUp();
			if (m_input != null && root_skill_tooltip != null && root_skill_tooltip.gameObject.activeSelf)
			{
				root_skill_tooltip.gameObject.SetActive(false);
			}
		}

		private void SetupSkillTooltip(UI_Select_Skill_Item slot)
		{
			var skill = slot.GetSkillActive();
			txt_tooltip_skill_name.SetText(skill.GetName());
			if (skill.IsPassive())
			{
				txt_tooltip_skill_cool.SetText(MultiLangTable.GetString("INVENTORY_ITEM_INFO_SKILL_PASSIVE"));
			}
			else
			{
				txt_tooltip_skill_cool.SetText(string.Empty);
			}

			txt_tooltip_skill_desc.SetTextBlocks(skill.GetSkillSelectDesc());

			// The line count is read after MakeLetters so the board is sized from the built text.
			txt_tooltip_skill_desc.MakeLetters();

			int line_counts = txt_tooltip_skill_desc.GetTextBlockLineCounts();

			Vector2 target_board_size;

			target_board_size = new Vector2();
			target_board_size.Set(init_tooltip_board_size.x, init_tooltip_board_size.y);
			// Example: a base height of 100, line_board_size 20 and 3 lines give 100 + 2 × 20 =
			// 140.
			target_board_size.y += (line_counts - 1) * line_board_size;

			board_tooltip.SetSize(target_board_size);
		}

		/// <summary>
		/// Matches the hit collider against each skill slot; returns null when it belongs to none.
		/// </summary>
		private UI_Select_Skill_Item FindSlot(Collider col)
		{
			foreach (var slot in boss_skill_item)
			{
				if (slot.col == col)
				{
					return slot;
				}
			}
			return null;
		}


		/// <summary>
		/// Returns 0 while no challenge event is running.
		/// </summary>
		public int GetCurChallengeModeRefID()
		{
			if (cur_event_info != null)
			{
				return cur_event_info.event_ref_id;
			}

			return 0;
		}

		public void Show() 
		{
			gameObject.SetActive(true);
			// Runs first so cur_event_info is current before Refresh compares it with the boss ID;
			// on the old path, setting next_time to now starts the per-second check on the next
			// Update.
			CheckRemainChallenge();

			// 패치 유무에 따라 구분 //
			if(VersionConfig.IsPatchApplied("new_challenge_mode"))
				Refresh();
			else
				next_time = Time.time;
			
			FadeIn();
		}


		/// <summary>
		/// The model is destroyed right away, before the fade; Setup loads it again because
		/// world_boss_model is then null.
		/// </summary>
		public void Hide() 
		{
			// 모델을 삭제한다 //
			if (world_boss_model != null)
			{
				UnityEngine.Object.Destroy(world_boss_model);
				world_boss_model = null;
			}

			FadeOut();
		}

		private void OnFadeEnd(bool is_fade_out) 
		{
			if(is_fade_out) {
				gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Clones the hidden template item, activates the clone and parents it under the given
		/// root.
		/// </summary>
		private UI_Booties_Item MakeNewItem(Transform tr_root) 
		{
			var new_item = (GameObject)(Instantiate(source_reward_item.gameObject));
			new_item.gameObject.SetActive(true);
			ChildAttachData.AttachToParent(tr_root, new_item.transform);
			return new_item.GetComponent<UI_Booties_Item>();
		}

		public void ClearRewardSlot()
		{
			foreach (UI_Booties_Item item in list_reward_slot)
			{
				UnityEngine.Object.Destroy(item.gameObject);
			}
			list_reward_slot.Clear();
		}

		/// <summary>
		/// Items run right to left from x = 0, each shifted left by the previous one's width times
		/// its scale: width 100 at scale 0.8 gives 0, -80, -160. The offset restarts at 0 on each
		/// call, so each root lays out its own row.
		/// </summary>
		public void SetupRewardItems(Transform tr_root, List<RefNewChallengeModeReward.RefNewChallengeModeReward_Record> list_reward)
		{
			if (list_reward != null)
			{
				// user_score에 해당하는 rank, rank_no에 해당하는 record를 돌면서 아이템을 설정한다. //
				float offset_x = 0;
				foreach (RefNewChallengeModeReward.RefNewChallengeModeReward_Record record in list_reward)
				{
					UI_Booties_Item item = MakeNewItem(tr_root);
					item.transform.localPosition = new Vector3(offset_x, 0, 0);

					offset_x = offset_x - (item.width * item.transform.localScale.x);
					// A reward type not handled here still gets a slot, but without any content
					// set up.
					switch (record.reward_param_type)
					{
						case (int)RefRewardSet.RefRewardSet_Record.ParameterType.Item:
							GameItem game_item = new GameItem();
							game_item.Parse(record.reward_param1, record.reward_param2);
							item.Setup(game_item);
							break;
						case (int)RefRewardSet.RefRewardSet_Record.ParameterType.Ruby:
							item.SetupRuby(record.reward_param1);
							break;
						case (int)RefRewardSet.RefRewardSet_Record.ParameterType.Coin:
							item.SetupCoin(record.reward_param1);
							break;
						case (int)RefRewardSet.RefRewardSet_Record.ParameterType.Friendship:
							item.SetupFriendshipPoint(record.reward_param1);
							break;
					}
					list_reward_slot.Add(item);
				}
			}
			
		}

		/// <summary>
		/// Looks up the boss's battle group at step 1; with none, all skill slots are hidden and
		/// nothing else changes.
		/// </summary>
		public void SetBossSkillInfo(int select_boss_id)
		{
			// 먼저 보스의 guardian type으로부터 monster를 찾는다. //
			RefChallengeModeV1BattleGroup.RefChallengeModeV1BattleGroup_Record battle_record = RefChallengeModeV1BattleGroup.GetInstance().GetChallengeModeBattleGroup(select_boss_id, 1);
			if (battle_record == null)
			{
				foreach (var slot in boss_skill_item)
				{
					slot.gameObject.SetActive(false);
				}
				return;
			}

			RefMonster.RefMonster_Record mon_ref = null;
			// 그 다음 guardian type이 1인 몬스터에서 스킬을 찾는다. //
			for (int position = 1; position < 4; position++)
			{
				// Positions 1 to 3 are searched; the break leaves only the monster loop, so a
				// summon boss found at a later position replaces one found earlier.
				RefBattleSelect.RefBattleSelect_Record battle_select = RefBattleSelect.Get(battle_record.battle_group_id, position);
				// 1,2,3 순으로 guardian type을 찾는다 (bosy type guardian) //
				if (battle_select != null)
				{
					List<int> list_monster_id = battle_select.GetMonsterRefIdList();
					foreach (int mon_id in list_monster_id)
					{
						RefMonster.RefMonster_Record mon_type = RefMonster.GetMonster(mon_id);
						if (mon_type.type == RefMonster.Type.AnimalBoss_Summon)
						{
							mon_ref = mon_type;
							break;
						}
					}
				}
			}

			// 레코드 리스트 추가 //
			List<int> skill_id_list = new List<int>();
			// Zero IDs are skipped, so skills are packed into the first slots: IDs 11, 0, 13 fill
			// two slots and the rest are hidden.
			if (mon_ref.skill_id1 != 0)
			{
				skill_id_list.Add(mon_ref.skill_id1);
			}
			if (mon_ref.skill_id2 != 0)
			{
				skill_id_list.Add(mon_ref.skill_id2);
			}
			if (mon_ref.skill_id3 != 0)
			{
				skill_id_list.Add(mon_ref.skill_id3);
			}
			if (mon_ref.skill_id4 != 0)
			{
				skill_id_list.Add(mon_ref.skill_id4);
			}
			if (mon_ref.skill_id5 != 0)
			{
				skill_id_list.Add(mon_ref.skill_id5);
			}

			// 툴팁 설정. //
			List<SkillActive> skill_list = new List<SkillActive>();
			foreach (var skill_id in skill_id_list)
			{
				// Each ID is made into a monster skill object so a slot can show its name, passive
				// state and description in the tooltip.
				SkillActive skill = new SkillActive(null);
				skill.MakeMobSkill(skill_id);
				
				skill_list.Add(skill);
			}

			int i = 0;
			foreach (SkillActive skill in skill_list)
			{
				boss_skill_item[i].gameObject.SetActive(true);
				boss_skill_item[i].Setup(skill);
				i++;
			}
			for (; i < boss_skill_item.Length; i++)
			{
				boss_skill_item[i].gameObject.SetActive(false);
			}
		}

		public void Refresh()
		{
			// Reward rows are cleared first because SetupRewardItems only adds items.
			ClearRewardSlot();

			// The boss comes from the new challenge screen's selection, not from the running
			// event.
			int boss_id = UI_NewChallenge.instance.GetCurChallengeID();
			boss_name.SetText(RefGameText.GetName(boss_id));

			// Last-period results show only when the running event is this boss; then next_time
			// starts the countdown refresh, while the else branch sets it to 0 and stops it.
			if (cur_event_info != null && cur_event_info.event_ref_id == boss_id)
			{
                // 시간이 흘러감에 따라 지난 보상과, 현재의 보상, 현재 랭크 보상을 갱신 시킨다 //
                // 이전 점수의 랭크 가져오기 //
				next_time = Time.time;

				text_last_score.SetText(user_new_c_info.PrevScore.ToString("N0"));

				// The previous score is mapped to a grade whose league and rank select the
				// last-reward list.
				RefNewChallengeModeGrade.RefNewChallengeModeGrade_Record grade_info = RefNewChallengeModeGrade.GetInstance().GetByScore(user_new_c_info.PrevScore);
				text_last_rank.SetText(string.Format("Rank {0}", grade_info.rank));

	            // 해당 점수에 해당하는 보상 리스트 생성하기(마지막 보상) //
				List<RefNewChallengeModeReward.RefNewChallengeModeReward_Record> reward_list;
				reward_list = RefNewChallengeModeReward.GetInstance().GetByScore(grade_info.league, grade_info.rank);
				SetupRewardItems(root_last_reward, reward_list);
	        }
	        else
	        {
				next_time = 0;

				text_last_score.SetText(" - ");
				text_last_rank.SetText("Rank - ");
				remain_time.SetText(" - ");
	        }
			
			// 현재 랭크 정보 가져오기, 보상 리스트도 같이 //
			int score = GarriNexSandBox.instance.GetGameUserInfo().GetNewChallengeModeInfo().GetScore(boss_id).score;
			// The current score's grade is located in the sorted grade_list by matching min_score;
			// with no match, the next-rank texts and rewards are not updated.
			RefNewChallengeModeGrade.RefNewChallengeModeGrade_Record now_grade_info = RefNewChallengeModeGrade.GetInstance().GetByScore(score);

			// 현재 랭크 정보로 다음 랭크 정보 구하기 //
			// 한단계 더 높은 랭크 찾기 //
			for (int i = 0; i < grade_list.Count; i++)
			{
				// 내 랭크의 점수와 list의 점수가 다르면 continue//
				if (now_grade_info.min_score != grade_list[i].min_score)
					continue;

				// 높은 랭크가 있으면 //
				if (i + 1 < grade_list.Count)
				{
					//다음 랭크 보상 설정 (grade) //
					// 만약 점수가 0이면, 0점의 보상 출력 //
					RefNewChallengeModeGrade.RefNewChallengeModeGrade_Record grade_info = null;
					// Example with grades starting at 0, 1000 and 5000: a score of 1200 matches
					// the second entry, so the 5000 grade is shown as next; a score of 0 shows the
					// 0 grade itself. When the current grade is the last entry, "-" is shown
					// instead.
					if (score == 0)
					{
						grade_info = grade_list[i];
					}
					else
					{
						grade_info = grade_list[i + 1];
					}

					text_next_rank.SetText(string.Format("Rank {0}", grade_info.rank));
					text_next_min.SetText(grade_info.min_score.ToString("N0"));
					text_next_max.SetText(string.Format("~ {0}", grade_info.max_score.ToString("N0")));
					text_next_rand2.SetText(string.Format("Rank {0}", grade_info.rank));

					List<RefNewChallengeModeReward.RefNewChallengeModeReward_Record> reward_list;
					reward_list = RefNewChallengeModeReward.GetInstance().GetByScore(grade_info.league, grade_info.rank);
					SetupRewardItems(root_next_reward, reward_list);

					// 도전과제 보상 설정 이를테면 그 랭크의 도전과제를 모두 받을 경우 //
					List<RefNewChallengeModeReward.RefNewChallengeModeReward_Record> rank_reward_list;
					rank_reward_list = RefNewChallengeModeReward.GetInstance().GetByBestScore(grade_info.league, grade_info.rank);
					SetupRewardItems(root_attainment_reward, rank_reward_list);
				}
				else
				{
					// Reached when the current grade is the highest, so no next rank exists.
					text_next_min.SetText("-");
					text_next_max.SetText("");
				}
				break;
			}
			
			SetBossSkillInfo(boss_id);
		}

		public void Setup()
		{
			int max_join_count = 0;

			// New path: the daily maximum comes from config and the user's new-mode data is tied
			// to the running event's ID when there is one.
			if (VersionConfig.IsPatchApplied("new_challenge_mode"))
			{
				max_join_count = RefConfig.GetInstance().GetInt("new_challenge_mode_initial_count");
				user_new_c_info = GarriNexSandBox.instance.GetGameUserInfo().GetNewChallengeModeInfo();
				if (cur_event_info != null)
				{
					user_new_c_info.RefId = cur_event_info.event_ref_id;
				}

				// Storing the revision stops Update from calling Setup again until the data
				// changes.
				revision_id = user_new_c_info.revision;

				remain_join_count = user_new_c_info.RemainCount;
			}
			else
			{
				// Old path: without a running event or its reference record, Setup returns before
				// any text or button changes.
				if (cur_event_info == null)
				{
					return;
				}

				var old_info = RefChallengeModeV1.GetInstance().GetChallengeModeInfo(cur_event_info.event_ref_id);
				if (old_info == null)
				{
					Debug.LogError("ChallengeModeInfo Not Find !!");
					return;
				}

				max_join_count = old_info.playable_count_a_day;

				c_info = GarriNexSandBox.instance.GetGameUserInfo().GetChallengeModeInfo();
				GarriNexSandBox.instance.GetGameUserInfo().GetChallengeModeInfo().RefId = cur_event_info.event_ref_id;

				revision_id = c_info.revision;

				remain_join_count = c_info.GetRemainJoinCount();

				// 배경도 바꿔줌 //
				UI_Challenge.instance.back_image.SetTexture(old_info.res_image_floor, AssetType.etc);

				// 모델을 가져온다 //
				if (world_boss_model == null || cur_event_ref_id != cur_event_info.event_ref_id)
				{
					// Reloaded only when no model exists or the event changed; the coroutine runs
					// on MainControl, so deactivating this panel does not stop it.
					MainControl.instance.StartCoroutine(_LoadMonsterModel(old_info.res_obj));
					cur_event_ref_id = cur_event_info.event_ref_id;
				}
			}
			
			text_remain.SetText(MultiLangTable.GetString("CHALLENGE_BTN_REMAIN_CHANCE", remain_join_count, max_join_count));
			// With no tries left the frame is greyed, but the button stays enabled; on the new
			// path a click then opens the extend-tries popup.
			if (remain_join_count > 0)
			{
				frame_challenge.SetShader(Shader.Find("DSCommon/UI/Basic"));
				text_challenge.SetColor(Color.white);
			}
			else
			{
				frame_challenge.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
				text_challenge.SetColor(Color.gray);
			}	
		}

		IEnumerator _LoadMonsterModel(string str_path)
		{
			// A request made while another load is running is dropped, not queued.
			if (loading_model)
				yield break;

			// loading //
			ui_loading.gameObject.SetActive(true);
			if (world_boss_model != null)
			{
				UnityEngine.Object.Destroy(world_boss_model);
				world_boss_model = null;
			}

			loading_model = true;
			// The asset path is lower-cased before loading.
			str_path = str_path.ToLower();
			AssetLoadResult ar = new AssetLoadResult();
			yield return AssetManager.Load_n_Clone(str_path, AssetType.etc, ar);
		
			// On a failed load the flag and indicator are reset, leaving no model.
			if (ar.obj_result == null)
			{
				loading_model = false;
				ui_loading.gameObject.SetActive(false);
				yield break;
			}
		
			world_boss_model = (GameObject)ar.obj_result;
			world_boss_model.transform.parent = model_pos;
		
			world_boss_model.transform.localPosition = Vector3.zero;
			// The model faces 30° around Y; target_angle returns to 0 while cur_angle is left
			// unchanged.
			world_boss_model.transform.localRotation = Quaternion.Euler(0.0f, 30.0f, 0.0f);
		
			target_angle = 0;
		
			loading_model = false;
			ui_loading.gameObject.SetActive(false);
		}
		
		void Process_RotateModel()
		{
			// Touch를 한 상황에서 반응하자 //
			TouchData m_input = InputModule.SingleTouchDown();
			if (m_input != null && InputModule.HitCollider(rotate_area, m_input.pos))
			{
				rotating = true;
				last_touch = m_input;
			}
			
			m_input = InputModule.SingleTouchMove();
			if(m_input != null) 
			{
				if (rotating)
				{
					float drag_delta = m_input.pos.x - last_touch.pos.x;
					// Dragging across the full screen width turns 720°: on a 1080-pixel-wide
					// screen, a 270-pixel drag to the right gives -180°.
					target_angle -= (drag_delta * 720) / Screen.width;
				}

				last_touch = m_input;
			}
			
			m_input = InputModule.SingleTouchUp();
			if(m_input != null) 
			{
				// 땟을 때 각도 고정 //
				rotating = false;
			}


			// The transform is written only when the angle changed, always relative to the stored
			// base rotation.
			if (target_angle != cur_angle)
			{
				cur_angle = target_angle;
				model_pos.localRotation = or_rotation * Quaternion.Euler(0.0f, cur_angle, 0.0f);
			}
		}
		
		
		private void OnBtnChallenge(ButtonControl b) 
		{
			// 해금 레벨보다 낮으면 팝업을 띄워줌 //
			var level = GarriNexSandBox.instance.GetGameUserInfo().GetMaxLevelOfAllCharacters();
			// The unlock-level check is skipped in the editor.
			if (!Application.isEditor)
			{
				if (level < RefConfig.GetInstance().GetInt("challenge_mode_unlock_level"))
				{
					UI_Popup.Spawn_ChallengeModeLocked();
					return;
				}
			}

			// 먼저 패치가 적용되었는지부터 확인한다 //
			if (VersionConfig.IsPatchApplied("renewal_guardian_ui"))
			{
				// Without "renewal_guardian_ui" the map is entered directly through the old data;
				// with it, deck selection opens first.
				if (VersionConfig.IsPatchApplied("new_challenge_mode"))
				{
					// On the new path, running out of tries leads to the popup that extends the
					// count, not to the battle.
					if (remain_join_count <= 0)
					{
						UI_Popup_ExtendStageTryCount.instance.ShowForChallengeMode();
					}
					else
					{
						UI_Stage_Deck_Select.instance.Show((user_new_c_info.RefMap), FieldBattleMode.Challenge);
					}
				}
				else
				{
					UI_Stage_Deck_Select.instance.Show(c_info.GetCurrentChallengeModeMap(), FieldBattleMode.Challenge);
				}
			}
			else
			{
				// 패치가 되어 있지 않으면, 그냥 진행 //
				GarriNexSandBox.instance.TryToEnterMap(FieldBattleMode.Challenge, c_info.GetCurrentChallengeModeMap(), null, null);
			}
		}

		public void CheckRemainChallenge() 
		{
			bool is_find = false;
			var event_list = EventManager.GetInstance().GetAvailableEvents((int)RefEvent.Type.ChallengeMap);

			// 일단 한달로 해놨다. y2k 버그 방지용 //
			System.TimeSpan remain = System.DateTime.Now.AddMonths(1) - System.DateTime.Now;

			// remain starts at one month, so the soonest-opening unavailable event within that
			// span ends up in to_next_event.
			EventInfo to_next_event = null;
			foreach (EventInfo event_info in event_list) 
			{
				// Only the first available event is shown; later ones are skipped by the continue.
				if (event_info.IsAvailable())
				{
					if (!is_find)
					{
						remain_time.SetText(event_info.GetRemainTimeText());

						// 보스가 바뀌었을 때, 보스와 설명을 갱신한다. //
						if (cur_event_info != event_info)
						{
							// The event is compared by reference; Setup, the name and the enabled
							// button are refreshed only when a different event appears.
							cur_event_info = event_info;
							
							Setup();
							// 갱신된 후에 이름을 갱신한다. //
							boss_name.SetText(RefGameText.GetName(event_info.event_ref_id));
							// 긴급 보정을 위한 수정 //
							if(!VersionConfig.IsPatchApplied("new_challenge_mode"))
                        	    boss_name.transform.localScale = size_boss_name[0];

							btn_challenge.btn_enable = true;
							frame_challenge.SetShader(Shader.Find("DSCommon/UI/Basic"));
						}
						is_find = true;
					}

					continue;
				}
				// Tracks the unavailable event that opens soonest, for the countdown and the
				// old-path floor image.
				if (remain > event_info.GetRemainTimeToOpen())
				{
					remain = event_info.GetRemainTimeToOpen();
					to_next_event = event_info;
				}
			}

			// With no running event the button is disabled either way, and the countdown points at
			// the next event.
			if (!is_find)
			{
				// 현재 챌린지 이벤트가 활성화 되지 않으면 현재 보스가 지워졌다는 뜻이므로, 처리한다. //
				if (cur_event_info != null)
				{
					// A running event ended: its data is dropped and its model removed.
					cur_event_info = null;
					if (world_boss_model != null)
					{
						UnityEngine.Object.Destroy(world_boss_model);
						world_boss_model = null;
					}

					btn_challenge.btn_enable = false;
					frame_challenge.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
				}
				else if(!init_state)
				{
					if (VersionConfig.IsPatchApplied("new_challenge_mode"))
					{
						// No event has been seen yet; this initial disabled state is set only
						// once, guarded by init_state.
						btn_challenge.btn_enable = false;
						frame_challenge.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
					}
					else
					{
						// 아무 정보 없으면 맨 끝 이미지를 설정해줌 //
						if (to_next_event != null)
						{
							// The old path shows the floor image of the next event to open.
							RefChallengeModeV1.RefChallengeModeV1_Record next_mode_info = RefChallengeModeV1.GetInstance().GetChallengeModeInfo(to_next_event.event_ref_id);
							UI_Challenge.instance.back_image.SetTexture(next_mode_info.res_image_floor, AssetType.etc);
						}


						btn_challenge.btn_enable = false;
						frame_challenge.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
					}
					init_state = true;
				}

				// With no upcoming event either, the countdown shows " - ".
				remain_time.SetText(to_next_event != null ? to_next_event.GetRemainTimeText() : " - ");
				// The boss name is replaced by the coming-soon text on every check while no event
				// runs.
				boss_name.SetText(MultiLangTable.GetString("CHALLENGE_MODE_COMMING_SOON"));
                // 긴급 보정을 위한 수정 //
				if(!VersionConfig.IsPatchApplied("new_challenge_mode"))
				    boss_name.transform.localScale = size_boss_name[1];
			}
		}
		
	}
}
