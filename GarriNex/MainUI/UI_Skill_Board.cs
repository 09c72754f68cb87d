/*
 * Lays out the current character's available skills as a scrolling list of rows, each holding
 * row_item_count slots, and rebuilds the list whenever the character or its active-skill revision
 * changes. Update and OnShow both call Check_n_Refresh, which compares the cached character and
 * revision with MainControl's model and calls RefreshSkills on a mismatch. RefreshSkills returns
 * old rows to the pool, spawns new ones from row_source, binds skills to slots in order and hides
 * the leftover slots. Touch handlers press and select slots, and a selection attaches the shared
 * desc panel under the chosen row and notifies parent_obj. ResetRevision lets other panels force a
 * rebuild on the next check.
 */
using System.Collections.Generic;

using TelteLor;
using GarriNex.SandBox;

namespace GarriNex.MainUI
{
	public class UI_Skill_Board : TelteLor.UI.ScrollBoardControl
	{
		/// <summary>
		/// Slots per row: 12 skills at 5 per row give CeilToInt(2.4) = 3 rows and 15 slots, and the
		/// last 3 slots are hidden.
		/// </summary>
		public int row_item_count = 5;

		// [ Common ]
		public UI_Training_Skill_Row row_source;
		public UI_Training_Skill_Desc desc;
		public UnityEngine.Transform effect_root;
		public UnityEngine.GameObject parent_obj;

		// [ Variables ]
		protected UI_Training_Skill_Item selected_skill_item;
		protected UI_Training_Skill_Row selected_row;
		/// <summary>
		/// The slot currently shown as pressed; at most one at a time, released on touch up or on
		/// the next touch down, and cleared by RemoveAllItems.
		/// </summary>
		protected UI_Training_Skill_Item down_item;

		// [ 계산을 위해 사용하는 최전 시그니처 ]
		private GarriNex.SandBox.PlayerCharacter cur_character;
		private GarriNex.SandBox.PcSkillActive cur_active;
		private UI_Training_Skill_Item[] slots;
	
		/// <summary>
		/// Starts at -1 so the first Check_n_Refresh rebuilds unless the active revision is itself
		/// -1; reset to -1 on a character change and by ResetRevision.
		/// </summary>
		private int active_revision_id = -1;

		/// <summary>
		/// Presses the slot whose collider is col_start; touches outside the clipper are ignored,
		/// so slots masked off the visible area can't be pressed.
		/// </summary>
		protected override void OnTouchDown()
		{
			if (items == null) return;
			if(clipper.IsTouchInside(first_touch) == false) return;

			if(down_item != null) // Down 이벤트가 전달되지 못할 수 있기 때문에..
			{
				down_item.OnUp();
				down_item = null;
			}

			// The inner break leaves only the slot loop, so the outer check stops the row scan
			// once a slot is pressed.
			foreach(UI_Training_Skill_Row row in items)
			{
				foreach(UI_Training_Skill_Item item in row.slots)
				{
					if(item.col == col_start)
					{
						item.OnDown();
						down_item = item;
						break;
					}
				}
				if(down_item != null) break;
			}
		}

		protected override void OnTouchUp()
		{
			if(down_item != null)
			{
				down_item.OnUp();
				down_item = null;
			}
		}

		/// <summary>
		/// Selects only when the collider under the release point is the one hit at touch start, so
		/// a drag ending on another slot selects nothing. Clicking the selected slot again
		/// deselects it.
		/// </summary>
		protected override void Process_ItemClick(TouchData touch)
		{
			if(items == null) return;
			if(clipper.IsTouchInside(touch) == false) return;

			// [ 일단, 터치 위치의 컬라이더를 확인한다. 왜냐하면, row로 먼저 히트가 체크될 수 있기 때문이다. ]
			UnityEngine.Collider target_col = InputModule.HitCollider(touch.pos);
			if(col_start == null || target_col != col_start) return;

			// [ 체크 된 컬라이더를 찾는다. ]
			UI_Training_Skill_Item slot = null;
			foreach(UI_Training_Skill_Row row in items)
			{
				foreach(UI_Training_Skill_Item item in row.slots)
				{
					if(item.col == target_col)
					{
						slot = item;
						break;
					}
				}
				if(slot != null) break;
			}

			// [ 찾아진 슬롯 아이템을 통해서 선택을 변경 시킨다. ]
			if(slot != null)
			{
				if(slot != selected_skill_item)
				{
					OnSlotSelChanged(slot);
				}
				else
				{
					OnSameSlotSelClicked();
				}
			}
		}

		/// <summary>
		/// The spawned copy is activated because RefreshSkills hides the row_source template it is
		/// cloned from; owner gives the row a reference back to this board.
		/// </summary>
		protected virtual UI_Training_Skill_Row MakeNewRow()
		{
			var new_row = TelteLor.Scene.Pool.Spawn(row_source.transform).gameObject;
			new_row.gameObject.SetActive(true);
			TelteLor.Scene.ChildAttachData.AttachToParent(scroll_root, new_row);

			var row = new_row.GetComponent<UI_Training_Skill_Row>();
			row.owner = this;
			return row;
		}

		/// <summary>
		/// Order matters: the old slot and description are cleared before the new slot is selected.
		/// selected_item and selected_row both become the slot's owning row, which the base scroll
		/// is told to bring to the top. desc must be assigned, since Setup and AttachDesc use it
		/// without a null check.
		/// </summary>
		public virtual void OnSlotSelChanged(UI_Training_Skill_Item new_slot)
		{
			// [ 기존의 선택을 해제한다. ]
			if(selected_skill_item != null)
			{
				selected_skill_item.OnDeselected();
			}

			// [ 기존의 설명을 지운다. ]
			if(selected_row != null)
			{
				selected_row.DetachDesc();
			}
			if(desc != null)
			{
				HideItem(desc.transform);
			}



			// [ 변경한다. ]
			new_slot.OnSelected();
			selected_skill_item = new_slot;
			selected_item = selected_row = new_slot.owner;

			// [ 스크롤 위치 강제. ]
			force_scroll_to_item = selected_row;
			force_scroll_to_top = true;

			// 구조 변경: 설명 보드가 직속으로 붙게 되며, 해당 row는 set으로 끼워지게된다.
			desc.Setup(new_slot);
			selected_row.AttachDesc(desc);
			desc.SetFadeOut();
			desc.FadeIn();

			// [ 강제 재로드 후 갱신: 이래 주지 않으면 갱신이 되지 않을 수 있따. ]
			TelteLor.UI.Clipper.Setup_R(scroll_root.gameObject, clipper);

			// [ 저장한다. ]
			if(parent_obj != null)
			{
				// An inventory parent is never notified; any other parent gets OnSelectedSkillSlot
				// with the new slot.
				if(parent_obj.GetComponent<UI_Inventory>() == null)
				{
					parent_obj.SendMessage("OnSelectedSkillSlot", new_slot);
				}
			}
		}
		/// <summary>
		/// Toggles the selection off: hides and detaches the description, clears all three
		/// selection references and notifies a non-inventory parent. Does nothing when nothing is
		/// selected.
		/// </summary>
		public virtual void OnSameSlotSelClicked()
		{
			// [ 아무것도 선택되지 않은 상태인지 확인한다. ]
			if(selected_skill_item != null)
			{
				// [ 설명을 가맀다가... ]
				HideItem(desc.transform);
				selected_row.DetachDesc();

				// [ 기존의 선택을 해제한다. ]
				selected_skill_item.OnDeselected();
				selected_skill_item = null;
				selected_item = selected_row = null;

				// [ 저장한다. ]
				if(parent_obj != null)
				{
					if(parent_obj.GetComponent<UI_Inventory>() == null)
					{
						parent_obj.SendMessage("OnSameSlotSelClicked");
					}
				}
			}
		}

		/// <summary>
		/// PostBuildItemList is called after items is nulled so the base layout sees an empty list.
		/// The selection fields are cleared even when items was already null.
		/// </summary>
		public override void RemoveAllItems()
		{
			// [ 모든 아이템을 없앤다. ]
			if(items != null)
			{
				foreach(TelteLor.UI.ScrollBoardItem i in items)
				{
					TelteLor.Scene.Pool.Despawn(i.transform);
				}
				items = null;

				base.PostBuildItemList();
			}
			
			// [ 선택해제 ]
			selected_row = null;
			selected_skill_item = null;
			down_item = null;
		}


		// [ 기반 ]
		public virtual void OnShow()
		{
			if(scroll_root != null && clipper != null)
			{
				TelteLor.UI.Clipper.Setup_R(scroll_root.gameObject, clipper);
			}

			Check_n_Refresh();
		}

		public override void Update ()
		{
			base.Update ();

			// [ Refresh 체크 ]
			Check_n_Refresh();
		}
		/// <summary>
		/// Runs every frame. A different char_data object resets the cached PcSkillActive and sets
		/// the revision back to -1; after that any mismatch rebuilds, e.g. cached 4 and current 5
		/// rebuilds once and stores 5.
		/// </summary>
		public virtual void Check_n_Refresh()
		{
			// [ 만약 캐릭터의 유닛 타입이 바뀐다면 초기화 시킴 ]
			if(MainControl.instance.GetCharModel() == null) return;
			if(MainControl.instance.GetCharModel().char_data == null) return;

			if(cur_character != MainControl.instance.GetCharModel().char_data)
			{
				cur_character = MainControl.instance.GetCharModel().char_data;
				cur_active = cur_character.GetSkillActive();
				this.active_revision_id = -1;
			}

			// [ Refresh 확인 ]
			if(this.active_revision_id != cur_active.revision)
			{
				this.active_revision_id = cur_active.revision;
				this.RefreshSkills();
			}
		}
		/// <summary>
		/// Called by the confirm popup after a skill is learned, so the next Check_n_Refresh
		/// rebuilds.
		/// </summary>
		public void ResetRevision()
		{
			this.active_revision_id = -1;
		}

		// [ 기능 ]
		public void RefreshSkills()
		{
			HideItem(row_source, desc);

			// [ 기존의 UI아이템 모두 제거 ]
			RemoveAllItems();

			// [ 새로 만들 리스트 요소 ]
			List<UI_Training_Skill_Row> rows = new List<UI_Training_Skill_Row>();
			List<UI_Training_Skill_Item> t_slots = new List<UI_Training_Skill_Item>();

			// [ 스킬액티브 획득 ]
			GarriNex.SandBox.SkillActive[] skills = cur_character.GetSkillActive().GetAvailableSkills(false);

			// [ 만든다. ]
			int make_row_count = UnityEngine.Mathf.CeilToInt(skills.Length / (float)row_item_count);
			for(int i = 0; i < make_row_count; i++)
			{
				var new_row = MakeNewRow();
				t_slots.AddRange(new_row.slots);
				rows.Add(new_row);
			}

			// [ 슬롯 리스트 ]
			slots = t_slots.ToArray();

			// [ 바인딩한다. ]
			for(int i = 0; i < slots.Length; i++)
			{
				if(i < skills.Length)
				{
					slots[i].Setup(skills[i]);
				}
				else
				{
					slots[i].gameObject.SetActive(false);
				}
			}

			// [ 스크롤뷰 리스트 조정 ]
			items = rows.ToArray();
			// Assigning items before PostBuildItemList lets the base scroll lay out the new rows.
			base.PostBuildItemList();
		}
		public void ConfirmActiveSkills()
		{
			// [ 캐릭터 유효성 검사 ]
			if(MainControl.instance.GetCharModel() == null) return;
			GarriNex.SandBox.PlayerCharacter cur_character = MainControl.instance.GetCharModel().char_data;
			if(cur_character == null) return;
		}
		/// <summary>
		/// Looks the slot up through the training panel's skill view, not this board's slots, and
		/// passes the result to the result view even when it is null.
		/// </summary>
		public void SetResult(int ref_skill_id)
		{
			UI_Training_Skill_Item change_skill = UI_Training.instance.skill.FindSkillSlot(ref_skill_id);
			UI_Training.instance.result.SetSkillResult(change_skill);
		}

		/// <summary>
		/// Needs cur_character, so a refresh must have happened. Sorceresses also get a hit effect
		/// at effect_root before the background animation starts.
		/// </summary>
		public void StartTraningAnimation(bool bStart)
		{
			if(cur_character.Class == (int)ClassType.SORCERESS) // 소서리스 한정
			{
				if(effect_root != null)
				{
					Effect.Effect_BasicParam.Spawn("ui_sorceress_hit", TelteLor.Scene.AssetType.scene, effect_root, effect_root, null);
				}
			}

			BgManager.instance.StartTrainingCharacter(cur_character.Class, bStart);
		}

		public void StartTraningIdleAnimation(bool bStart)
		{
			BgManager.instance.StartTrainingCharacterIdle(cur_character.Class, bStart);
		}

		// ----------------------------------------------------------------------------------
		// [ 가공 데이터 및 로우 데이터 관리 ]
		public UI_Training_Skill_Item FindSkillSlot(int skill_ref_id)
		{
			foreach(UI_Training_Skill_Item item in slots)
			{
				if(item.GetSkillActive() != null && item.GetSkillActive().GetSkillID() == skill_ref_id)
				{
					return item;
				}
			}
			return null;
		}
		public UI_Training_Skill_Item GetSelectedSkillSlot()
		{
			return selected_skill_item;
		}

		/// <summary>
		/// Counts unlocked slots whose bound skill is not yet confirmed.
		/// </summary>
		public int GetNewSkillCount()
		{
			int count = 0;
			foreach(UI_Training_Skill_Item item in slots)
			{
				if(item.IsLocked() == false && item.GetSkillActive() != null && item.GetSkillActive().confirmed_skill == false)
				{
					count++;
				}
			}
			return count;
		}
		
		/// <summary>
		/// Reads the character from MainControl rather than the cached one and searches GetSkills,
		/// not the available-skill list the slots use.
		/// </summary>
		public GarriNex.SandBox.SkillActive GetSkillActive(int skill_id)
		{
			GarriNex.SandBox.PlayerCharacter cur_character = MainControl.instance.GetCharModel().char_data;
			if(cur_character == null) return null;
			
			GarriNex.SandBox.PcSkillActive pc_active = cur_character.GetSkillActive();
			GarriNex.SandBox.SkillActive[] skill_actives = pc_active.GetSkills();
			
			foreach(GarriNex.SandBox.SkillActive skill_active in skill_actives)
			{
				if (skill_active.GetSkillID() == skill_id)
				{
					return skill_active;
				}
			}
			
			return null;
		}

		public void RefreshRegisteredState()
		{
		}

		/// <summary>
		/// A slot is disabled and marked registered when its skill id, widened to long to match the
		/// saved list, is in the equip panel's local setting or is a default skill. Otherwise it is
		/// enabled and the mark is hidden. Slots with no bound skill are left unchanged.
		/// </summary>
		public void RefreshLocalRegisteredState()
		{
            // Local Registered Skill 세팅.
            List< long > LOCAL_REGISTERD_SKILL = UI_Equip.instance.GetSkillLocalSetting();

			foreach(UI_Training_Skill_Item item in slots)
			{
				if(item.GetSkillActive() != null)
				{
                    if(LOCAL_REGISTERD_SKILL.Contains((long)(item.GetSkillActive().GetSkillID()))
                       || item.GetSkillActive().IsDefaultSkill())
					{
						item.SetEnableSlot(false);
						item.registered.gameObject.SetActive(true);
					}
					else
					{
						item.SetEnableSlot(true);
						item.registered.gameObject.SetActive(false);
					}
				}
			}
		}

		/// <summary>
		/// Same rule as RefreshLocalRegisteredState, checked against the PvP panel's saved skill
		/// list.
		/// </summary>
		public void RefreshLocalRegisteredStateForPvP()
		{
			// Local Registered Skill 세팅.
            List< long > LOCAL_REGISTERD_SKILL = UI_PvP.instance.GetSkillLocalSetting();

			foreach(UI_Training_Skill_Item item in slots)
			{
				if(item.GetSkillActive() != null)
				{
					if(LOCAL_REGISTERD_SKILL.Contains((long)(item.GetSkillActive().GetSkillID()))
						|| item.GetSkillActive().IsDefaultSkill())
					{
						item.SetEnableSlot(false);
						item.registered.gameObject.SetActive(true);
					}
					else
					{
						item.SetEnableSlot(true);
						item.registered.gameObject.SetActive(false);
					}
				}
			}
		}
	}
}
