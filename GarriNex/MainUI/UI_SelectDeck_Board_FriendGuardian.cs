/*
 * Shows friends' leader guardians as a horizontal strip the player can borrow one from. Refrsh
 * builds one pooled entry per in-game friend that has a leader guardian. Entries whose guardian or
 * friend character is in an unfinished battle are marked overlapped, and the list is sorted with
 * Compare_ForDisplay before it goes to the base board. RefreshDeckRegisterState marks the borrowed
 * guardian as registered. Input handling matches the main deck board, but a long press needs one
 * second.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TelteLor;
using TelteLor.UI;
using TelteLor.Scene;

namespace GarriNex.MainUI
{
	public class UI_SelectDeck_Board_FriendGuardian : ScrollBoardControlH
	{
		public UI_Stage_Deck_Select owner;
		public UI_SelectDeck_Item item_source;
		/// <summary>
		/// Entries in build order; items receives the sorted copy.
		/// </summary>
		UI_SelectDeck_Item[] cur_items;
		
		public UI_SelectDeck_Item last_selected { get { return selected_item.GetComponent<UI_SelectDeck_Item>(); } }

		/// <summary>
		/// Touch-down time for long-press detection; 0 turns the check off until the next
		/// touch-down.
		/// </summary>
		float deep_press_time;
		
		/// <summary>
		/// Entries with reg_state non sort first, and two entries in different non-non states
		/// compare equal. Equal states sort by ascending grade, then ascending Level. Example: same
		/// state, equal grade, levels 10 and 5 returns 5, so the level-5 entry comes first.
		/// </summary>
		public class Compare_ForDisplay : IComparer<UI_SelectDeck_Item>
		{
			public int Compare(UI_SelectDeck_Item a, UI_SelectDeck_Item b)
			{
				if (a.reg_state != b.reg_state)
				{
					if (a.reg_state == UI_SelectDeck_Item.RegState.non) return -1;
					else if (b.reg_state == UI_SelectDeck_Item.RegState.non) return 1;
					else return 0;
				}
				else
				{
					int grade = a.guardian.GetGrade() - b.guardian.GetGrade();
					if (grade == 0) return a.guardian.Level - b.guardian.Level;
					else return grade;
				}
			}
		}
		
		public override void Awake()
		{
			item_source.gameObject.SetActive(false);
		}
		
		/// <summary>
		/// Spawns a pooled copy of item_source under scroll_root, active, owned by this board and
		/// reset with Init(null).
		/// </summary>
		UI_SelectDeck_Item MakeItem()
		{
			GameObject go = Pool.Spawn(item_source.transform).gameObject;
			go.gameObject.SetActive(true);
			ChildAttachData.AttachToParent(scroll_root, go);
			UI_SelectDeck_Item item = go.GetComponent<UI_SelectDeck_Item>();
			item.owner = this;
			item.Init(null);
			return item;
		}
		
		public void Refrsh()
		{
			RemoveAllItems();
			List<UI_SelectDeck_Item>	ret = new List<UI_SelectDeck_Item>();
			
			var items_ =  GarriNex.SandBox.GarriNexSandBox.instance.GetGameUserInfo().Friend.IngameFriendList.data;
			
			// Walks every in-game friend entry; friends without a leader guardian get no entry.
			foreach (var item in items_)
			{
				// 친구 대표 캐릭터
				GarriNex.SandBox.PlayerCharacter friend_pc = GarriNex.SandBox.Friends.instance.GetPlayerCharacterByAccountId(item.Value.account_id); 
				GarriNex.SandBox.Friends.FriendGuardian pc_guardian = GarriNex.SandBox.Friends.instance.GetFriendLeaderGuardian(item.Value.account_id); 
				
				if (pc_guardian == null)
				{
					continue;
				}

				UI_SelectDeck_Item dl_item = MakeItem();
				dl_item.Init(null);
				dl_item.Setup(pc_guardian);
				dl_item.SetFriendPC(friend_pc);

				// 전투 중인 가디언이 있다면 사용 불가로 변경
				GarriNex.SandBox.JoinBattleTime joinBattleTime
					= GarriNex.SandBox.UserJoinBattleTime.instance.Find(pc_guardian);
				
				// 가디언을 찾지 못했다면, 유저의 가디언이 들어 있는지 찾아본다 
				if (joinBattleTime == null)
				{
					joinBattleTime = GarriNex.SandBox.UserJoinBattleTime.instance.Find(friend_pc);
				}

				//lock 이미지 이용
				if (joinBattleTime != null)
				{
					if(!joinBattleTime.IsCompleted())
						dl_item.reg_state = UI_SelectDeck_Item.RegState.overlapped;
				}
					
				ret.Add(dl_item);
				cur_items = ret.ToArray();
			}
			// 정렬
			ret.Sort(new Compare_ForDisplay());
			items = ret.ToArray();
			PostBuildItemList();
		}
		
		protected override void OnSelChanged(ScrollBoardItemH new_item)
		{
			UI_SelectDeck_Item item_new = new_item.GetComponent<UI_SelectDeck_Item>();
			
			if (item_new != null && owner != null)
			{
				// Only free entries go to owner; registered and battle-locked ones are ignored.
				if (item_new.reg_state == UI_SelectDeck_Item.RegState.non)
				{
					owner.SelectDeckitem(item_new);
				}
			}
		}
		
		/// <summary>
		/// Only one borrowed guardian is allowed. Registering it marks that entry and resets all
		/// others to non, except battle locks set in Refrsh, which are kept.
		/// </summary>
		public void RefreshDeckRegisterState(UI_SelectDeck_Item registered_decks)
		{
			if (cur_items != null)
			{
				if (registered_decks.guardian != null)
				{
					long registerdID = registered_decks.guardian.GuardianUid;
					// 개별 목록에 등록 여부를 갱신 한다.
					foreach (var i in cur_items)
					{
						if (registerdID == i.guardian.GuardianUid)
						{
							i.reg_state = UI_SelectDeck_Item.RegState.registered;
						}
						else if (i.reg_state != UI_SelectDeck_Item.RegState.overlapped)
						{
							i.reg_state = UI_SelectDeck_Item.RegState.non;
						}
					}
				}
				else
				{
					foreach (var i in cur_items)
					{
						if (i.reg_state == UI_SelectDeck_Item.RegState.non)
						{
						    i.reg_state = UI_SelectDeck_Item.RegState.non;
						}
					}
				}
			}
		}
		
		public void ProcessDeepTouch(TouchData touch)
		{
			if (items == null) return;
			
			Collider col = InputModule.HitCollider(touch.pos);
			// Same checks as the main board's long press: the collider hit at touch-down must
			// still be under the finger, inside the clipper.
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

		#region Scroll
		/// <summary>
		/// Same touch handling as the main deck board, except that a long press needs the finger
		/// held for 1 second.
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
				scroll_depth = Camera.main.WorldToScreenPoint(scroll_root.position).z;
					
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
				// Example: pressed at 2.0 s, a move at 3.1 s within a tenth of the screen height
				// of the start calls ProcessDeepTouch.
				if (deep_press_time != 0.0f && Time.time - deep_press_time > 1.0f)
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
					Vector3 prev_point = scroll_root.InverseTransformPoint(last_touch.ToWorldPoint(scroll_depth));
					
					Vector3 cur_point = scroll_root.InverseTransformPoint(touch.ToWorldPoint(scroll_depth));
					
					Vector3 diff = cur_point - prev_point;
					
					float new_x = Mathf.Clamp(scroll_root.localPosition.x + diff.x, scroll_start_bounce, scroll_end_bounce);
					scroll_root.localPosition = new Vector3(new_x, scroll_root.localPosition.y, scroll_root.localPosition.z);
					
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
					
					// Fling target and speed use ten times the last frame's delta, as on the main
					// board.
					smooth_scroll_target = Mathf.Clamp(new_x + last_diff * 10.0f, scroll_start, scroll_end);
					
					smooth_scroll = (smooth_scroll_target != new_x);
					
					smooth_scroll_speed = Mathf.Clamp(Mathf.Abs(-last_diff * 10.0f), 2.0f, 100.0f);
					
					scroll_right = false;
				}
				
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
		#endregion

		void Update()
		{
			// This board runs base Update before its own input handling.
			base.Update();
			ProcessInput();
		}
	}
}
