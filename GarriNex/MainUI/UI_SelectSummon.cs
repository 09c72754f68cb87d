using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using TelteLor.UI;
using GarriNex.SandBox;
using TelteLor.MiniJSON;
using TelteLor;
using TelteLor.Scene;
using GarriNex.Popup;

namespace GarriNex.MainUI
{
	public class UI_SelectSummon : ScrollBoardControl
	{
		private static UI_SelectSummon _instance = null;

		#region "#region Singleton"

		public static UI_SelectSummon instance
		{
			get
			{
				if (_instance == null)
				{
					GameObject res = Instantiate(Resources.Load("ui/UI_SelectSummon", typeof(GameObject))) as GameObject;

					_instance = res.GetComponent<UI_SelectSummon>();

					if (_instance != null)
					{
						MainUI_AttachData.AttachToCamera(_instance);
						res.SetActive(true);
						_instance.SendMessage("InitSingleton");
					}
				}

				return _instance;
			}
		}

		public void InitSingleton()
		{
			btn_summon.SetCallback(gameObject, "OnBtnSummon");
			btn_close.SetCallback(gameObject, "OnBtnClose");

			item_source.gameObject.SetActive(false);
			gameObject.SetActive(false);
			desc.gameObject.SetActive(false);
		}
		#endregion

		public PopupPanel pannel;
		public UI_Guardian_Row item_source;
		public UI_Guardian_Desc desc;
		public ButtonControl btn_summon, btn_close;
		public MeshSprite ms_select_slot;

		private UI_Guardian_Row selected_row = null;
		private UI_Guardian_Item selected_guardian_item = null;
		private UI_Guardian_Item down_item = null;
		private GameItem selected_stone = null;
		private Guardian[] selectable_guardians;

		protected override void OnTouchDown()
		{
			if (items == null) return;
			if (clipper.IsTouchInside(first_touch) == false) return;

			if (down_item != null)
			{
				down_item.OnUp();
				down_item = null;
			}

			foreach(UI_Guardian_Row row in items)
			{
				foreach(UI_Guardian_Item item in row.slots)
				{
					if (item.col == col_start)
					{
						item.OnDown();
						down_item = item;
						break;
					}
				}
				if (down_item != null) break;
			}
		}

		protected override void OnTouchUp()
		{
			if (down_item != null)
			{
				down_item.OnUp();
				down_item = null;
			}
		}

		public virtual void OnSlotSelChanged(UI_Guardian_Item new_slot)
		{
#if LOG
			Util.Log("<color=yellow> #### OnSlotSelChanged!!</color>");
#endif
			new_slot.select = ms_select_slot;
			ms_select_slot.transform.parent = new_slot.transform;
			ms_select_slot.transform.localPosition = Vector3.zero;

			if (selected_guardian_item != null)
			{
				selected_guardian_item.OnDeselected();
			}
			if (selected_row != null) selected_row.DetachDesc();

			if (desc != null) HideItem(desc.transform);
			
			new_slot.OnSelected();

			selected_guardian_item = new_slot;
			selected_item = selected_row = new_slot.owner;

			desc.Reset();
			desc.Setup(new_slot);
			selected_row.AttachDesc(desc);
			force_scroll_to_item = selected_row;
			if (new_slot.GetGuardian() == null)
			{
#if LOG
				Util.Log("<color=blue> #### force_scroll_to_top = true;	</color>");		
#endif
				force_scroll_to_top = true;
			}
			else
			{
				force_scroll_to_top = false;
			}

			desc.SetFadeOut();
			desc.FadeIn();

			TelteLor.UI.Clipper.Setup_R(scroll_root.gameObject, clipper);
		}

		public virtual void OnSameSlotSelClicked()
		{
#if LOG
			Util.Log("<color=yellow> #### OnSameSlotSelClicked!!</color>");
#endif
			ms_select_slot.transform.parent = this.scroll_root.transform;
			ms_select_slot.transform.localPosition = Vector3.zero;
			ms_select_slot.gameObject.SetActive(false);

			if (selected_item != null)
			{
				HideItem(desc.transform);
				selected_row.DetachDesc();
				force_scroll_to_item = selected_row;
				force_scroll_to_top = true;

				selected_guardian_item.OnDeselected();
				selected_guardian_item = null;

				selected_item = selected_row = null;
			}
		}

		protected override void Process_ItemClick(TouchData touch)
		{
			if (items == null) return;
			if (clipper.IsTouchInside(touch) == false) return;

			Collider col = InputModule.HitCollider(touch.pos);

			if( col_start == null || col != col_start ) return; // 터치 시작 위치와 끝이 동일하지 않으면 이벤트를 발생시키지 안혼다.

			UI_Guardian_Item new_slot = null;
			foreach(UI_Guardian_Row row in items)
			{
				foreach(UI_Guardian_Item item in row.slots)
				{
					if (item.col == col)
					{
						new_slot = item;
						break;
					}
				}
				if (new_slot != null) break;
			}
			if (new_slot != null)
			{
				if (new_slot != selected_guardian_item)
				{
					OnSlotSelChanged(new_slot);
				}
				else
				{
					OnSameSlotSelClicked();
				}
			}
		}

		#region External Call
		#endregion

		#region Internal Use
		void OnFadeEnd(bool is_fade_out)
		{
			if (is_fade_out == true)
			{
				gameObject.SetActive(false);
			}
		}

		private UI_Guardian_Row MakeNewRow()
		{
			GameObject row_obj = Pool.Spawn(this.item_source.transform).gameObject;
			row_obj.gameObject.SetActive(true);
			ChildAttachData.AttachToParent(this.scroll_root, row_obj);

			UI_Guardian_Row row = row_obj.GetComponent<UI_Guardian_Row>();
			row.owner = this;

			return row;
		}

		#region Build Scroll CompairKey
		class GuardianDisplayCompair : IComparer<Guardian>
		{
			public int Compare(Guardian x, Guardian y)
			{
				return x.GetGuardianType() - y.GetGuardianType();
			}
		}
		#endregion Build Scroll CompairKey

		long[] GetLimitedCombineGuardianRefs()
		{
			List<long> limited_guardians = new List<long>();
			foreach (RefEventScheduled.RefEventScheduled_Record schedule_record in RefEventScheduled.GetInstance()._table_data.Values)
			{
				if (schedule_record.event_type == eEventType.GuardianRecipe)
				{
					RefGuardianRecipe.RefGuardianRecipe_Record recipe_record = RefGuardianRecipe.GetGuardianRecipe(schedule_record.event_ref_id);
					if (recipe_record != null)
					{
						limited_guardians.Add((long)recipe_record.target_guardian_ref_id);
					}
				}
			}
			return limited_guardians.ToArray();
		}

		private void SetupGuardians()
		{
			OnSameSlotSelClicked();
			RemoveAllItems();

			int source_slot_count = item_source.slots.Length;
			int slot_count = source_slot_count;
			UI_Guardian_Row row = null;
			List<UI_Guardian_Row> rows = new List<UI_Guardian_Row>();
			foreach(Guardian g in selectable_guardians)
			{
				if (slot_count == source_slot_count)
				{
					slot_count = 0;
					row = MakeNewRow();
					rows.Add(row);
				}
				
				row.slots[slot_count].SetupForBook(g, true);
				++slot_count;
			}

			for(; slot_count < source_slot_count; ++slot_count)
				row.slots[slot_count].gameObject.SetActive(false);

			this.items = rows.ToArray();

			// 여기가 호출되면 이 scrollboard 는 완성되는 것임.
			PostBuildItemList();
		}

		// 밖에서호출하는 놈들.
		public void Show(GameItem stone)
		{
			if (gameObject.activeSelf == true) return;
			InputModule.LayerUp();

			// layer management
			BaseControl.SetInputLayer(this.transform, InputModule.layer);

			this.selected_stone = stone;
			
			// need modify only select guardians.
			List<Guardian> target_guardians = new List<Guardian>();

			if(VersionConfig.IsPatchApplied("renewal_guardian_selection_summon") == true)
			{

				List<RefGuardian.RefGuardian_Record> summonable_guardian_records = RefGuardianSelectionSummon.GetInstance().GetSummonableGuardians(stone.GetPropertyValue());

				foreach (RefGuardian.RefGuardian_Record guardian_record in summonable_guardian_records)
				{
					Guardian guardian = new Guardian();
					guardian.MakeForTemp((int)guardian_record.ref_id, 1, 20, 0);

					target_guardians.Add(guardian);
				}
			}
			else
			{
				foreach(RefGuardian.RefGuardian_Record record in RefGuardian.GetInstance()._table_data.Values)
				{
					Guardian guardian = new Guardian();
					guardian.MakeForTemp((int)record.ref_id, 1, 20, 0);

					target_guardians.Add(guardian);
				}
			}

			Guardianfilter filter = new Guardianfilter(target_guardians.ToArray());
			
			// 기존 시스템 : 소환 돌과 진화 돌을 통한 소환 또는 제단을 통한 소환
			if(VersionConfig.IsPatchApplied("renewal_guardian_selection_summon") == false)
			{
				int stone_type = stone.GetRefItem().sub_type;

				if (stone_type != 0)
				{
					filter.ApplySelectFilterByGrades(stone_type, false);
				}
				// 조합하기로만 만들어지는 카드는 터겟 목록에서 제외
				if (stone.GetItemType() == DMItem._ITEM_TYPE.SelectGuardian)
				{
					filter.ApplyExceptRefsFilter(GetLimitedCombineGuardianRefs(), false);
				}
			}

			filter.Sort(new GuardianDisplayCompair());
			selectable_guardians = filter.Filtered_Guardian;

			SetupGuardians();
			
			gameObject.SetActive(true);
			pannel.FadeIn();
		}

		private void Hide()
		{
			pannel.FadeOut();
			InputModule.LayerDown();
		}

		IEnumerator OnBtnSummon(ButtonControl b)
		{
			if (selected_guardian_item == null) yield break;

			long new_guardian_uid = 0;
			InputModule.LayerUp();

			TelteLor.MiniJSON.JsonDic jsond = new JsonDic();
			yield return GarriNexSandBox.instance.SummonGuardianSelectedReq(
				(int)GarriNexSandBox.SUMMON_REQ_TYPE.GUARDIAN_PIECE, selected_stone.ItemUid, selected_guardian_item.GetGuardian().RefId, jsond);

			string err_msg = jsond.GetString("result");

#if LOG
			Util.Log("SummonGuardianSelectedReq ServerRet = " + jsond.ToPrintFormat());
#endif
			if (err_msg == "ok")
			{
				if (VersionConfig.IsPatchApplied("renewal_guardian_ui") == true)
				{
					UI_GuardianBoxV2.instance.StartSummonSelectedGuardian(jsond);
				}
				else
				{
					UI_GuardianBox.instance.StartSummonSelectedGuardian(jsond);
				}
				
				Hide();
			}
			else
			{
				InputModule.LayerDown();
				UI_Popup.Spawn_CommonSendReqError(err_msg);
				yield break;
			}

			InputModule.LayerDown();
		}

		void OnBtnClose(ButtonControl b)
		{
			Hide();
		}

		#endregion

		#region IGM

		#endregion

	}
}
