/*
 * A co-op battle slot on a horizontal scroll board: each frame it checks how close it sits to a
 * center pivot, shows a loading gauge when near, and after a short dwell starts the detail-info
 * coroutine. Start records the base scale and width and binds the buttons, and OnDown/OnUp scale
 * the slot around that base. The result methods swap between ready, failed and success pages and
 * toggle a grayscale backing. SetFold shrinks the width to zero before handing the slot back to
 * its board, and a nested comparer sorts join info by contribution.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using TelteLor.UI;

using GarriNex.SandBox;
using GarriNex.Popup;


namespace GarriNex.MainUI
{
	public class UI_Co_op_ItemSlot : ScrollBoardItemH
	{
		public enum SlotType
		{
			Normal,
			Locked,
			AddSlot,
			StatOpen,
			StatClose,
			Empty,
		}
		public enum Battle_State
		{
			Find,
			Result,
			Success,
			Fail,
		}
		
		public MeshSprite back_board;
		public MeshSprite icon_face;
		public MeshSprite img_name;
		public TextLabel monster_level;
		public TextLabel monster_name;
		public TextLabel monster_name2;
		public TextLabel remain_time;
		
		public TextLabel text_hp_ratio;
		public TextLabel text_debug_info;
		public TextLabel text_pivot_distance;
		
		/// <summary>
		/// The open width; Start and OnDeselected set target_width back to it, while Fold drives
		/// target_width to 0.
		/// </summary>
		public float item_width=1f;
		
		public Transform ready_page;
		public Transform faild_page;
		public Transform success_page;
		public Transform main_section;
		
		public Transform center_pivot;
		public Transform gauge_loading;
		
		public SpriteGauge monster_hp_gauge;
		
		public ButtonControl btn_info;
		public ButtonControl btn_fail;
		
		public Battle_State battle_state = Battle_State.Find;
		
		private float next_update_time=0f;
		
		/// <summary>
		/// Zero means no dwell timer is armed; otherwise it holds the Time.time at which the
		/// near-pivot check fires.
		/// </summary>
		private float cur_pos_stay_time=0;
		private float next_send_msg_time=0;
		
		protected SlotType slot_type;
		
		protected Vector3 or_scale;
		
		/// <summary>
		/// Defaults to the creation time, so the remaining-time methods read about zero until it is
		/// changed.
		/// </summary>
		private DateTime battle_end_time=DateTime.UtcNow;
		private bool can_send_msg=true;
		
		public float pos_stay_time_interval = 0.5f;
		public float send_msg_interval = 5f;
		
		public override void Start()
		{
			or_scale = transform.localScale;
			
			// Callbacks are bound by method name, so renaming OnBtnInfo breaks the binding without
			// a compile error.
			btn_info.SetCallback(this.gameObject, "OnBtnInfo");
			btn_fail.SetCallback(this.gameObject, "OnBtnFail");
			
			this.can_send_msg = true;
			this.cur_pos_stay_time = 0;
			
			width = item_width;
			target_width = item_width;
			
			SetEnableColor(true);
		}
		
		#region ">> for client message ----------------------------------"
		
		/// <summary>
		/// Shrinks the slot to no width, then hands it to the board to be removed.
		/// </summary>
		public void SetFold()
		{
			StartCoroutine(Fold());
		}

		IEnumerator Fold()
		{
			target_width = 0;
			// The base class animates width toward target_width; the owner is notified only once
			// width reaches 0, checked once per frame.
			while (width > 0) { yield return null; }
			((ScrollBoardControlH)owner).OnItemFold(this);
		}
		public IEnumerator SendDetailInfoForList()
		{
			yield break;
		}
		
		#endregion
		
		public override void OnDeselected()
		{
			target_width = item_width;
		}
		
		#region ">> button environment -----------------------------------"
		
		public virtual void OnDown()
		{
			// Scales from or_scale rather than the current scale, so repeated presses do not
			// compound; OnUp restores it exactly.
			transform.localScale = or_scale*0.95f;
			TelteLor.Audio.SoundEffectModule.PlayFromResources("audio_common/battle@skill_button_touch", 0);
		}
		public virtual void OnUp()
		{
			transform.localScale = or_scale;
		}
		
		public bool IsNormal()
		{
			return (slot_type == SlotType.Normal);
		}
		public bool IsLocked()
		{
			// An Empty slot counts as locked too.
			return (slot_type == SlotType.Locked) || (slot_type == SlotType.Empty);
		}
		public bool IsAddSlot()
		{
			return (slot_type == SlotType.AddSlot);
		}
		public bool IsStatOpen()
		{
			return (slot_type == SlotType.StatOpen);
		}
		public bool IsStatClose()
		{
			return (slot_type == SlotType.StatClose);
		}
		
		private IEnumerator OnBtnInfo(ButtonControl b)
		{
			yield break;
		}
		#endregion
		
		public float GetRemainBattleTime()
		{
			// Truncated toward zero, e.g. 90.7 seconds left gives 90, and the result turns
			// negative once the end time has passed.
			return (int) (battle_end_time - DateTime.UtcNow).TotalSeconds;
		}
		public string GetRemainBattleTimeText()
		{
			TimeSpan span = battle_end_time - DateTime.UtcNow;
			
			
			// Comparisons are strict, e.g. exactly one hour falls through to the minutes branch as
			// "60m 0s", while 1h 30m 20s gives "1h 30m".
			if(span.TotalDays > 1d)
			{
				return string.Format("{0}d {1}h", (int) span.TotalDays, span.Hours);
			}
			else if(span.TotalHours > 1d)
			{
				return string.Format("{0}h {1}m", (int) span.TotalHours, span.Minutes);
			}
			else if(span.TotalMinutes > 1d)
			{
				return string.Format("{0}m {1}s", (int) span.TotalMinutes, span.Seconds);
			}
			else
			{
				return ((int) span.TotalSeconds) + "s";
			}
		}
		
		
		public override void Update()
		{
			base.Update();
			
			// When the dwell time expires, the request starts only if the slot is still within 0.4
			// of the pivot; the timer is cleared either way.
			if(this.cur_pos_stay_time != 0f && Time.time > this.cur_pos_stay_time)
			{
				if(Vector3.Distance(this.center_pivot.position, this.transform.position) < 0.4f)
				{
					this.StartCoroutine(SendDetailInfoForList());
				}
				
				this.cur_pos_stay_time = 0f;
			}
			
			// Arms the dwell timer only while none is pending, so staying near the pivot does not
			// keep pushing the deadline back.
			if(this.can_send_msg && this.cur_pos_stay_time == 0f && Vector3.Distance(this.center_pivot.position, this.transform.position) < 0.4f)
			{
				this.cur_pos_stay_time = Time.time + this.pos_stay_time_interval;
			}
			
			if(can_send_msg)
			{
				// The 0.35 radius is tighter than the 0.4 dwell radius, so the gauge shows only
				// when the slot is closer in.
				if(Vector3.Distance(this.center_pivot.position, this.transform.position) < 0.35f)
				{
					gauge_loading.gameObject.SetActive(true);
				}
				else
				{
					gauge_loading.gameObject.SetActive(false);
				}
			}
			
			// Sending is re-enabled after the wait passes, but never in the Fail or Success state.
			if(can_send_msg == false && Time.time > next_send_msg_time)
			{
				if(battle_state != Battle_State.Fail && battle_state != Battle_State.Success)
				{
					can_send_msg = true;
				}
				
				next_send_msg_time = 0;
			}
			
			
			switch(battle_state)
			{
			case Battle_State.Find:
				// next_update_time is never assigned in this class, so while in Find, RefreshData
				// runs every frame.
				if(Time.time >= next_update_time)
				{
					RefreshData();
				}
				break;
			}
		}
		private void RefreshData()
		{
		}
		
		public void ShowResultFaild()
		{
			// If this slot is the current selection, SameSelClicked is called before the
			// description panel is hidden.
			if(UI_Co_op.instance.IsSelectedItem(this))
			{
				UI_Co_op.instance.SameSelClicked();
			}
			
			UI_Co_op.instance.slot_desc.gameObject.SetActive(false);
			
			ready_page.gameObject.SetActive(false);
			success_page.gameObject.SetActive(false);
			faild_page.gameObject.SetActive(true);
			
			SetEnableColor(false);
		}
		
		public void ShowResultSuccess()
		{
			ready_page.gameObject.SetActive(false);
			success_page.gameObject.SetActive(true);
			faild_page.gameObject.SetActive(false);
			
			SetEnableColor(true);
		}
		
		private void SetEnableColor(bool b)
		{
			if(b)
			{
				back_board.SetShader(Shader.Find("DSCommon/UI/Basic"));
			}
			else
			{
				back_board.SetShader(Shader.Find("DSCommon/UI/Grayscale"));
			}
		}
	
		public class Compare_For_Dealt : IComparer<RaidJoinInfo>
		{
			/// <summary>
			/// Sorts in descending order of contributed, so the largest contributor comes first;
			/// equal values compare as 0.
			/// </summary>
			public int Compare(RaidJoinInfo a, RaidJoinInfo b)
			{
				if(a.contributed > b.contributed)
				{
					return -1;
				}
				else if(a.contributed < b.contributed)
				{
					return 1;
				}
				else
				{
					return 0;
				}
			}
		}
	}
}
