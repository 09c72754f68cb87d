/*
 * Builds and drives the horizontal strip of deck-selection entries for a stage. Refrsh fills the
 * board with pooled UI_SelectDeck_Item entries, either for the user's guardians or for the player
 * character's active skills, depending on the state it is given. It then hands the list to the
 * base board through items and PostBuildItemList. RefreshDeckRegisterState later walks cur_items
 * and sets each entry's reg_state from the filled deck slots. When the stage_constraints patch is
 * on, entry and cost conditions read from UI_Stage_Deck_Select also decide the state. Update polls
 * touches every frame for dragging, fling scrolling, taps and long presses; selection changes
 * arrive in OnSelChanged and long presses in ProcessDeepTouch, and both forward to owner.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TelteLor;
using TelteLor.UI;
using TelteLor.Scene;

namespace GarriNex.MainUI
{
	public class UI_SelectDeck_Board : ScrollBoardControlH
	{
		public UI_Stage_Deck_Select owner;
		public UI_SelectDeck_Item item_source;
		
		/// <summary>
		/// Seconds a touch must be held before a move event can count as a long press; the friend
		/// board uses 1 second instead.
		/// </summary>
		const float deep_press_time_value = 0.3f;
		
		public int limited_guardian_cost;
		
		/// <summary>
		/// Entries built by the last refresh, in display order; items is set to the same array, and
		/// RefreshDeckRegisterState and FindFirstSelectableItem read it.
		/// </summary>
		UI_SelectDeck_Item[] cur_items;
		
		/// <summary>
		/// Current content kind; Refrsh rebuilds only when it changes, and RefreshDeckRegisterState
		/// switches on it.
		/// </summary>
		UI_Stage_Deck_Select.DeckSelectState showtype;
		
		public UI_SelectDeck_Item last_selected { get { return selected_item.GetComponent<UI_SelectDeck_Item>(); } }

		/// <summary>
		/// Time.time of the last touch-down, or 0 once the finger has drifted too far, which turns
		/// long-press detection off until the next touch-down.
		/// </summary>
		float deep_press_time;
		
		public override void Awake()
		{
			// Hides the template; MakeItem spawns copies of it and activates each one.
			item_source.gameObject.SetActive(false);
		}
		
		public override void Start()
		{
			base.Start();
			// Extends the lower scroll bound by one item width.
			scroll_start -= item_source.width;
		}
		
		public void Refrsh(UI_Stage_Deck_Select.DeckSelectState state, UI_SelectDeck_Item[] selected)
		{
			// With the same state this returns without rebuilding, so a changed selected array
			// alone never refreshes the list.
			if (showtype == state) return;
			showtype = state;
			RemoveAllItems();
			switch(showtype)
			{
			case UI_Stage_Deck_Select.DeckSelectState.Select_Guardian:
				RefrshGuardian(selected);
				break;
			case UI_Stage_Deck_Select.DeckSelectState.Select_Skill:
				RefrshSkill(selected);
				break;
			}
			scroll_start -= item_source.width;
		}
		
		protected override void OnSelChanged(ScrollBoardItemH new_item)
		{
			UI_SelectDeck_Item item_new = new_item.GetComponent<UI_SelectDeck_Item>();
			
			if (item_new != null && owner != null)
			{
				// Only free entries and the edited slot's own occupant (reselect) reach owner;
				// registered and overlapped entries do nothing.
				if (item_new.reg_state == UI_SelectDeck_Item.RegState.non || item_new.reg_state == UI_SelectDeck_Item.RegState.reselect)
				{
					owner.SelectDeckitem(item_new);
				}
			}
		}
		
		public void ProcessDeepTouch(TouchData touch)
		{
			if (items == null) return;
			
			// The press counts only if the collider under the finger now is the one hit at
			// touch-down and the touch is inside the clipper's visible area.
			Collider col = InputModule.HitCollider(touch.pos);
			
			if (col_start == null || col != col_start) return;
			
			if (!clipper.IsTouchInside(touch)) return;
			
			ScrollBoardItemH item = null;
			
			foreach (var i in items)
			{
				if (i.col == col) item = i;
			}
			
			if (item != null)
			{
				var item_s = item.GetComponent<UI_SelectDeck_Item>();
				if (item_s != null && owner != null)
				{
					owner.SelectDeepTouched(item_s);
				}
			}
		}
		
		/// <summary>
		/// Makes entries only for guardians whose UsageType is 1, so the result can be shorter than
		/// gs.
		/// </summary>
		UI_SelectDeck_Item[] MakeItem(GarriNex.SandBox.Guardian[] gs)
		{
			List<UI_SelectDeck_Item>	ret = new List<UI_SelectDeck_Item>();
			
			foreach (var g in gs)
			{
				if (g.UsageType == 1)
				{
					// Each entry is a pooled copy of item_source, activated, parented under
					// scroll_root and owned by this board.
					GameObject go = Pool.Spawn(item_source.transform).gameObject;
					go.gameObject.SetActive(true);
					ChildAttachData.AttachToParent(scroll_root, go);
					UI_SelectDeck_Item dl_item = go.GetComponent<UI_SelectDeck_Item>();
					dl_item.owner = this;
					dl_item.Setup(g);
					ret.Add(dl_item);
				}
			}
			
			return ret.ToArray();
		}
		
		/// <summary>
		/// Makes one entry per active skill except default skills, using the same pooled spawn
		/// steps as the guardian overload.
		/// </summary>
		UI_SelectDeck_Item[] MakeItem(GarriNex.SandBox.SkillActive[] sas)
		{
			List<UI_SelectDeck_Item>	ret = new List<UI_SelectDeck_Item>();
			
			foreach (var s in sas)
			{
				if (s.IsDefaultSkill())
				{
					continue;
				}
				
				GameObject go = Pool.Spawn(item_source.transform).gameObject;
				go.gameObject.SetActive(true);
				ChildAttachData.AttachToParent(scroll_root, go);
				UI_SelectDeck_Item dl_item = go.GetComponent<UI_SelectDeck_Item>();
				dl_item.owner = this;
				dl_item.Setup(s);
				ret.Add(dl_item);
			}
			
			return ret.ToArray();
		}
		
		void RefrshGuardian(UI_SelectDeck_Item[] selected)
		{
			// Collects the GuardianUid of each filled slot, in slot order, for GetDisplayList.
			List<long>	sel_ids = new List<long>();
			
			// 이미 등록한 가디언은 순서대로 맨 앞쪽으로 보낸다.
			foreach (var s in selected)
			{
				if (s.GetGuardian() != null) sel_ids.Add(s.GetGuardian().GuardianUid);
			}
			
			// 백업용 가디언 카운트도 표현 안한다.
			List<GarriNex.SandBox.Guardian>	gs = GarriNex.SandBox.GarriNexSandBox.instance.GetGameUserInfo()
																.GetUserGuardianSlot().GetDisplayList(sel_ids);
			/* Stage 제한 정책 */
			if (GarriNex.SandBox.VersionConfig.IsPatchApplied("stage_constraints"))
			{
				// Keys passed to GetEnterCondition; a null list back means that condition is not
				// applied.
				const int CLASS = 3;
				const int TYPE = 2;
				List<int> CostlyGuardianType			= UI_Stage_Deck_Select.instance.GetEnterCondition(CLASS);	// 도메인의 입장 가디언 클래스 타입
				List<int> CostlyGuardianCondition		= UI_Stage_Deck_Select.instance.GetEnterCondition(TYPE);	// 도메인의 입장 가디언 직업 속성

				List<GarriNex.SandBox.Guardian> ExceptGs = new List<GarriNex.SandBox.Guardian>();						// 입장조건에서 제외된 가디언 리스트

				// 입장조건에 해당하지 않는 가디언 제거
				foreach (var g in gs)
				{
					// A guardian becomes an entry only if both checks pass, and a null condition
					// list leaves its flag true. Example: a class list of {1, 2} drops a guardian
					// of class 3 even if its type matches. ExceptGs collects the guardians that
					// pass.
					bool CostExcept = true;																			// 코스트 입장조건 모두 통과?
					bool ConditionExcept = true;																	// 직업 속성 입장조건 모두 통과?

					if (CostlyGuardianType != null)
					{
						CostExcept = CostlyGuardianType.Contains(g.GetGuardianClassType());
					}
					
					if (CostlyGuardianCondition != null)
					{
						ConditionExcept = CostlyGuardianCondition.Contains(g.GetGuardianType());
					}

					if (ConditionExcept && CostExcept)
					{
						ExceptGs.Add(g);
					}
				}

				cur_items = MakeItem(ExceptGs.ToArray());
			}
			else
			{
				cur_items = MakeItem(gs.ToArray());
			}

			// The base board gets the same array, and PostBuildItemList runs only after items is
			// set.
			items = cur_items;
			PostBuildItemList();
		}

		/// <summary>
		/// Lists the player character's leveled skills, with the skills in filled slots placed
		/// first.
		/// </summary>
		void RefrshSkill(UI_SelectDeck_Item[] selected)
		{
			List<long>	sel_ids = new List<long>();
			
			// 이미 등록한 스킬은 순서대로 맨 앞쪽으로 보낸다.
			foreach (var s in selected)
			{
				if (s.GetSkillActive() != null) sel_ids.Add(s.GetSkillActive().GetSkillID());
			}
			
			GarriNex.SandBox.PlayerCharacter pc = UI_Stage_PlayerDeck.GetPCData();
			
			GarriNex.SandBox.PcSkillActive sks = pc.GetSkillActive();
			
			// 스킬 레벨이 1 이상인 스킬만을 리스트에 넣는다. 
			Dictionary<int, GarriNex.SandBox.SkillActive> dic = sks.GetSkillDictionary();
			
			List<GarriNex.SandBox.SkillActive>	skills = new List<GarriNex.SandBox.SkillActive>();
			
			foreach (var s in dic.Values)
			{
				// Skips unlearned skills and skills already in a slot; the slotted ones are added
				// back below.
				if (s.GetLevel() <= 0) continue;
				
				if (sel_ids.Contains(s.GetSkillID()))	continue;
				
				skills.Add(s);
			}
			
			// 등록된 스킬은 순서대로 뒤에 추가
			List<GarriNex.SandBox.SkillActive>	reged_skills = new List<GarriNex.SandBox.SkillActive>();
			
			// Looks up the slotted ids (cast to int) in the same dictionary, so slotted skills
			// keep slot order and ids missing from it are dropped.
			foreach (long reged_id in sel_ids)
			{
				GarriNex.SandBox.SkillActive sa;
				if (dic.TryGetValue((int)reged_id, out sa))
				{
					reged_skills.Add(sa);
				}
			}
			
			// Example: slots hold 7 then 3 and the leveled skills are 3, 5 and 7; the loop leaves
			// [5], and this gives [7, 3, 5].
			skills.InsertRange(0, reged_skills.ToArray());
			
			cur_items = MakeItem(skills.ToArray());
			items = cur_items;
			PostBuildItemList();
		}
		
		/// <summary>
		/// Sets reg_state on every entry of cur_items from the slots in registered_decks. In the
		/// guardian case selected is the slot being edited and is dereferenced, so it must not be
		/// null.
		/// </summary>
		public void RefreshDeckRegisterState(UI_SelectDeck_Item selected, UI_SelectDeck_Item[] registered_decks)
		{
			int guardianCostLimit = 0;
			int playerCostLimit = 0;
			
			/* Stage 제한 정책 */
			if (GarriNex.SandBox.VersionConfig.IsPatchApplied("stage_constraints"))
			{
				const int GUARDIAN = 5;
				const int USER = 7;
				
				List<int> CostLimit = new List<int>();

				CostLimit	= UI_Stage_Deck_Select.instance.GetEnterCondition(GUARDIAN); 
				// Each limit is the first value of its condition list; a null list leaves it 0,
				// which means no limit.
				if (CostLimit != null) guardianCostLimit = CostLimit[0];

				CostLimit	= UI_Stage_Deck_Select.instance.GetEnterCondition(USER);
				if (CostLimit != null)
				{
					playerCostLimit = CostLimit[0]; 
					// Caps the total cost limit at three times the per-guardian limit. Example: a
					// guardian limit of 10 and a total of 40 give 30.
					if ((guardianCostLimit != 0) && (guardianCostLimit * 3 < playerCostLimit))
					{
						playerCostLimit = guardianCostLimit * 3;
					}
				}
			}
			
			switch(showtype)
			{
				case UI_Stage_Deck_Select.DeckSelectState.Select_Guardian:
					List<long>	registerd_ids = new List<long>();	// 이미 등록된 가디언들.
					long excludingId = 0;
					// Sums the costs of guardians in the other slots; the edited slot is left out
					// because its occupant would be replaced.
					int tempPlayerCost = 0;
					if ( GarriNex.SandBox.VersionConfig.IsPatchApplied("guardian_evolve") )
					{
						List<int>	register_groups = new List<int>();	// 이미 등록된 성장그룹.
						int selectedGroup = 0; // 현재 선택중인 성장그룹
						// With an empty slot selected, excludingId and selectedGroup stay 0.
						if ( selected.guardian != null)
						{
							excludingId = selected.guardian.GuardianUid;
							selectedGroup = selected.guardian.GetEvolutionGroupID();
						}
							
						foreach (var r in registered_decks)
						{
							if (r.guardian != null)
							{
								if (r != selected)
								{
									tempPlayerCost += r.guardian.GetCost();
								}
								registerd_ids.Add(r.guardian.GuardianUid);
								// Collects the groups of other slots but not the edited slot's own
								// group, so guardians sharing a group with its occupant stay
								// pickable as replacements.
								if ((selectedGroup != r.guardian.GetEvolutionGroupID()) && (!register_groups.Contains(r.guardian.GetEvolutionGroupID())))
								{
									register_groups.Add(r.guardian.GetEvolutionGroupID());
								}
							}
						}
					
						// 개별 목록에 등록 여부를 갱신 한다.
						foreach (var i in cur_items)
						{
							// Precedence is: in a slot (reselect for the edited slot's occupant,
							// registered otherwise), then same group as another slot, then the
							// cost limits, else non.
							if (registerd_ids.Contains(i.guardian.GuardianUid))
							{
								if (i.guardian.GuardianUid == excludingId)
								{
									i.reg_state = UI_SelectDeck_Item.RegState.reselect;
								}
								else
								{
									i.reg_state = UI_SelectDeck_Item.RegState.registered;
								}
							}
							else if (register_groups.Contains(i.guardian.GetEvolutionGroupID()))
							{
								i.reg_state = UI_SelectDeck_Item.RegState.overlapped;
							}
							else if (GarriNex.SandBox.VersionConfig.IsPatchApplied("stage_constraints"))
							{
								// A per-guardian limit, when set, is checked instead of the
								// remaining total budget.
								if (guardianCostLimit != 0)
								{
									if (i.GetGuardian().GetCost() > guardianCostLimit) i.reg_state = UI_SelectDeck_Item.RegState.overlapped;
									else i.reg_state = UI_SelectDeck_Item.RegState.non;
								}
								else if (playerCostLimit != 0)
								{
									// Example: total limit 30, other slots cost 22 and candidate
									// cost 9; 30 - 22 = 8 < 9, so the entry is overlapped.
									if (playerCostLimit - tempPlayerCost < i.GetGuardian().GetCost()) i.reg_state = UI_SelectDeck_Item.RegState.overlapped;
									else i.reg_state = UI_SelectDeck_Item.RegState.non;
								}
								else
								{
									i.reg_state = UI_SelectDeck_Item.RegState.non;
								}
							}
							else
							{
								i.reg_state = UI_SelectDeck_Item.RegState.non;
							}
							//체크박스 이미지를 갱신하기 위해서 실행.
							i.gameObject.SetActive(false);
							i.gameObject.SetActive(true);
						}
					}
					else
					{
						//리사이클 정책 버전 CS 식별로 사용하기 위하여 기존코드를 유지.
						List<int>	register_ref_ids = new List<int>();	// 이미 등록된 가디언들의 레퍼런스 아이디.
						int selected_ref_id = 0; // 현재 선택중인 가디언의 레퍼런스 아이디.
						if (selected.guardian != null)
						{
							excludingId = selected.guardian.GuardianUid;
							selected_ref_id = selected.guardian.RefId;
						}
							
						// Same pass as the evolution branch, keyed by RefId instead of evolution
						// group; this branch does not toggle item activity afterwards.
						foreach (var r in registered_decks)
						{
							if (r.guardian != null)
							{
								if (r != selected)
								{
									tempPlayerCost += r.guardian.GetCost();
								}
								registerd_ids.Add(r.guardian.GuardianUid);
								if ((selected_ref_id != r.guardian.RefId) && (!register_ref_ids.Contains(r.guardian.RefId)))
								{
									register_ref_ids.Add(r.guardian.RefId);
								}
							}
						}
					
						// 개별 목록에 등록 여부를 갱신 한다.
						foreach (var i in cur_items)
						{
							if (registerd_ids.Contains(i.guardian.GuardianUid))
							{
								if (i.guardian.GuardianUid == excludingId)
								{
									i.reg_state = UI_SelectDeck_Item.RegState.reselect;
								}
								else
								{
									i.reg_state = UI_SelectDeck_Item.RegState.registered;
								}
							}
							else if (register_ref_ids.Contains(i.guardian.RefId))
							{
								i.reg_state = UI_SelectDeck_Item.RegState.overlapped;
							}
							else if (GarriNex.SandBox.VersionConfig.IsPatchApplied("stage_constraints"))
							{
								if (guardianCostLimit != 0)
								{
									if (i.GetGuardian().GetCost() > guardianCostLimit) i.reg_state = UI_SelectDeck_Item.RegState.overlapped;
									else i.reg_state = UI_SelectDeck_Item.RegState.non;
								}
								else if (playerCostLimit != 0)
								{
									if (playerCostLimit - tempPlayerCost < i.GetGuardian().GetCost()) i.reg_state = UI_SelectDeck_Item.RegState.overlapped;
									else i.reg_state = UI_SelectDeck_Item.RegState.non;
								}
								else
								{
									i.reg_state = UI_SelectDeck_Item.RegState.non;
								}
							}
							else
							{
								i.reg_state = UI_SelectDeck_Item.RegState.non;
							}
						}
					}
					break;
				case UI_Stage_Deck_Select.DeckSelectState.Select_Skill:
					// 이미 등록된 스킬들.
					List<long>	registerd_skill_ids = new List<long>();
						
					foreach (var r in registered_decks)
					{
						if(r.skill != null)
						{
							registerd_skill_ids.Add(r.skill.GetSkillID());
						}
					}
					
					// 개별 목록에 등록 여부를 갱신 한다.
					foreach (var i in cur_items)
					{
						// Skill entries are only registered or non; no cost or overlap rules apply
						// to them.
						if (registerd_skill_ids.Contains(i.skill.GetSkillID()))
						{
							i.reg_state = UI_SelectDeck_Item.RegState.registered;
						}
						else
						{
							i.reg_state = UI_SelectDeck_Item.RegState.non;
						}
					}
					break;
			}
		}
		
		/// <summary>
		/// Runs only when InputModule's active layer is this board's layer. Down, move and up are
		/// each polled once per frame, then any fling animation advances.
		/// </summary>
		void ProcessInput()
		{
			if (InputModule.layer != input_layer)
				return;
			
			TouchData touch;
			
			touch = InputModule.SingleTouchDown();
			if (touch != null)
			{
				smooth_scroll = false;
				last_touch = touch;
				
				first_touch = touch;
				
				deep_press_time = Time.time;
				
				col_start = InputModule.HitCollider(touch.pos);
				
				scroll_right = false;
				// Screen-space depth of scroll_root, used to map later touch positions back into
				// its plane.
				scroll_depth = Camera.main.WorldToScreenPoint(scroll_root.position).z;
					
				// Dragging starts if the touch lands on scroll_col, either as the first collider
				// hit or through a direct raycast against it.
				if (scroll_enable)
				{
					if (col_start == scroll_col)
					{
						scroll_right = true;
					}
					else
					{
						RaycastHit ray_info = new RaycastHit();
						if (InputModule.HitCollider(scroll_col, touch.pos, ref ray_info))
						{
							scroll_right = true;
						}
					}
				}
			}
			
			touch = InputModule.SingleTouchMove();
			if (touch != null)
			{
				// Once deep_press_time_value seconds have passed, each move within a tenth of the
				// screen height of the touch-down point (108 px on a 1080 px screen) calls
				// ProcessDeepTouch. A larger move sets deep_press_time to 0, which ends the check
				// until the next touch-down.
				if (deep_press_time != 0.0f && Time.time - deep_press_time > deep_press_time_value)
				{
					Vector2 diff = touch.pos - first_touch.pos;
					//드래그가 있었는데 확인하면 안됨. 드래그가 아닐 때만
					if (diff.magnitude < Screen.height/10.0f)
					{
						ProcessDeepTouch(touch);
					}
					else
					{
				  		deep_press_time = 0.0f;
					}
				}
				
				if (scroll_right)
				{
					// Converts both touches into scroll_root local space so the x delta is in the
					// strip's own units; the new x stays inside the bounce limits.
					Vector3 prev_point = scroll_root.InverseTransformPoint(last_touch.ToWorldPoint(scroll_depth));
					
					Vector3 cur_point = scroll_root.InverseTransformPoint(touch.ToWorldPoint(scroll_depth));
					
					Vector3 diff = cur_point - prev_point;
					
					float new_x = Mathf.Clamp(scroll_root.localPosition.x + diff.x, scroll_start_bounce, scroll_end_bounce);
					scroll_root.localPosition = new Vector3(new_x, scroll_root.localPosition.y, scroll_root.localPosition.z);
					
					// Keeps the latest frame's delta as the fling velocity for touch-up.
					last_diff = diff.x;

					last_touch = touch;
				}
			}
			
			touch = InputModule.SingleTouchUp();
			if (touch != null)
			{
				if (scroll_right)
				{
					Vector3 prev_point = scroll_root.InverseTransformPoint(last_touch.ToWorldPoint(scroll_depth));
					
					Vector3 cur_point = scroll_root.InverseTransformPoint(touch.ToWorldPoint(scroll_depth));
					
					Vector3 diff = cur_point - prev_point;
					
					float new_x = Mathf.Clamp(scroll_root.localPosition.x - diff.x, scroll_start_bounce, scroll_end_bounce);
					scroll_root.localPosition = new Vector3(new_x, scroll_root.localPosition.y, scroll_root.localPosition.z);
					
					// Sets the fling target ten times the last delta beyond the release point,
					// clamped to the non-bounce range. Example: last_diff 4 released at x 0 aims
					// for 40.
					smooth_scroll_target = Mathf.Clamp(new_x + last_diff * 10.0f, scroll_start, scroll_end);
					
					smooth_scroll = (smooth_scroll_target != new_x);
					
					smooth_scroll_speed = Mathf.Clamp(Mathf.Abs(-last_diff * 10.0f), 2.0f, 100.0f);
					
					scroll_right = false;
				}
				
				// A release within a tenth of the screen height of the touch-down point counts as
				// a tap.
				if (first_touch != null)
				{
					Vector2 diff = touch.pos - first_touch.pos;
					if (diff.magnitude < Screen.height/10.0f)
					{
						Process_ItemClick(touch);
					}
				}
			}
			
			if (smooth_scroll)
			{
				// Step speed is ten times the remaining distance per second, but never below ten
				// times scroll_start_bounce; smoothing stops once x equals the target.
				float spd = Mathf.Abs(smooth_scroll_target - scroll_root.localPosition.x);
				if (spd < scroll_start_bounce)
				{
					spd = scroll_start_bounce;
				}
				
				
				float new_x = Mathf.MoveTowards(scroll_root.localPosition.x, smooth_scroll_target, spd*10.0f*Time.deltaTime);
				scroll_root.localPosition = new Vector3(new_x, scroll_root.localPosition.y, scroll_root.localPosition.z);
				smooth_scroll = (smooth_scroll_target != new_x);
				
				if (!smooth_scroll)
				{
					if (scroll_to_end)
					{
						scroll_to_end = false;
					}
				}
			}
		}
		
		void Update()
		{
			ProcessInput();
			
			// Runs a pending rearrangement at most once per frame, after input.
			if (rearrange)
			{
				RearrangeNow();
				rearrange = false;
			}
		}

		//		자동 선택의 편의를 위하여 선택 가능한 첫번째 아이템을 반환
		public UI_SelectDeck_Item FindFirstSelectableItem()
		{
			// Returns the first entry in cur_items order whose reg_state is non, or null; reselect
			// entries are not picked.
			foreach (var i in cur_items)
			{
				if (i.reg_state == UI_SelectDeck_Item.RegState.non)
				{
					return i;
				}
			}

			return null;
		}
	}
	
}
