/*
 * Runs a side board that lists current and upcoming game events and slides horizontally in and out
 * of view. CheckAndShow collects events of five ids from EventManager, sorts them with open events
 * first, and BuildEventinfo turns the showable ones into pooled item rows stacked downward. The
 * open button toggles scroll_in: Update then animates the board between the two x positions, while
 * other main-menu panels are hidden or restored. Items remove themselves through RemoveItem once
 * their event ends, and the board hides when none are left.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TelteLor.UI;
using TelteLor.Scene;
using GarriNex.SandBox;

namespace GarriNex.MainUI
{
	public class UI_EventNotifier : MonoBehaviour
	{
		// Enum _에 대한 주의!
		public enum EventType {
			bonus_gold,
			bonus_soul_stone,
			bonus_guardian_ston,
			bonus_enchant };
		
		public static UI_EventNotifier instance = null;
		
		// 화면에 보여질 팝업.
		public PopupPanel popup_pannel;
		public Transform scroll_in_target;
		public float outside_scroll_pos_x;
		public float inside_scroll_pos_x;
		public float speed;
		bool move = false;
		private bool _scroll_in = false;
		/// <summary>
		/// The setter ignores a repeated value. A real change sets move, which makes Update step
		/// RerangeNow until the board reaches its end position.
		/// </summary>
		public bool scroll_in
		{
			get{ return _scroll_in; }
			set{
				if( scroll_in == value ) return;
				_scroll_in = value; move = true;
				StartMove();
			}
		}
		
		// 아이템이 배치될 루트.
		public Transform			scroll_root;
		public UI_EventNotifier_Item	item_source;
		public ScrollBoardItem[]		items;
		EventInfo[]					events;
		

		public ButtonControl		btn_open;
		public MeshSprite			board_btn_open;
		public Texture[]			tex_item_board;	// 0 normal, 1 incative.
		
		#region //--- Function ---
		
		/// <summary>
		/// Places the board at the outside position before hiding, so the first slide-in starts
		/// from out of view.
		/// </summary>
		private void InitSingleton()
		{
			instance = this;
			item_source.gameObject.SetActive(false);
			
			// 단뇌 누를 수 있게 하고
			btn_open.SetCallback( gameObject, "OnBtnOpen" );
			
			scroll_in_target.localPosition = new Vector3( outside_scroll_pos_x, scroll_in_target.localPosition.y, scroll_in_target.localPosition.z ); 
			
			this.gameObject.SetActive(false);
		}
		
		
		void StartMove()
		{
			
		}
		
		
		/// <summary>
		/// The snap checks assume inside_scroll_pos_x is smaller than outside_scroll_pos_x. Each
		/// frame moves by the full span scaled by deltaTime/speed, so a full slide takes about
		/// speed seconds. For example, outside 10, inside 2, speed 0.5 and deltaTime 0.02 give -8 ×
		/// 0.04 = -0.32 per frame, about 25 frames.
		/// </summary>
		void RerangeNow()
		{
			float _cur = scroll_in_target.localPosition.x;
			float _gap = 0.0f;
			float _mov = 0.0f;
			
			if( scroll_in )
			{
				if( _cur <= inside_scroll_pos_x )
				{
					move = false;
					_mov = inside_scroll_pos_x;
				}
				else
				{
					_gap = inside_scroll_pos_x - outside_scroll_pos_x;
					_mov = _gap * ( Time.deltaTime / speed );
				}
			}
			else
			{
				if( _cur >= outside_scroll_pos_x )
				{
					move = false;
					_mov = outside_scroll_pos_x;
				}
				else
				{
					_gap = outside_scroll_pos_x - inside_scroll_pos_x;
					_mov = _gap * ( Time.deltaTime / speed );
				}
			}
			
			// While moving, the step is added to the current position. On arrival, _mov holds the
			// end x, which replaces x directly so that no overshoot remains.
			if( move )
			{
				scroll_in_target.localPosition = scroll_in_target.localPosition + new Vector3(_mov, 0.0f, 0.0f);
			}
			else
			{
				scroll_in_target.localPosition = new Vector3(_mov, scroll_in_target.localPosition.y, scroll_in_target.localPosition.z);
			}
		}
		
		
		void Update()
		{
			if( move ) RerangeNow();
		}
		
		
		/// <summary>
		/// The back-button depth push on slide-in and the pop on slide-out must stay paired.
		/// ResetHScroll also pops when the board is reset while slid in.
		/// </summary>
		void OnBtnOpen(ButtonControl b)
		{
			scroll_in = ! scroll_in;
			
			if( scroll_in )
			{
				AlphaFader.PushLocalBackButtonDepth(btn_open);
				
				UI_SpeechList.instance.Hide();
				UI_QuestList.instance.Hide();
				UI_MoveToRaid.instance.Hide();
				UI_Menu.instance.Hide();
			}
			else
			{
				AlphaFader.PopLocalBackButtonDepth(btn_open);
				
				UI_SpeechList.instance.Show();
				UI_QuestList.instance.Show();
				UI_MoveToRaid.instance.CheckRaidInfo();
				UI_Menu.instance.Show();
			}
		}
		
		
		void OnFadeEnd( bool is_fade_out )
		{
			if( is_fade_out ) { this.gameObject.SetActive(false); }
		}
		
		
		/// <summary>
		/// Writes _scroll_in directly instead of the property, so no animation starts and the board
		/// snaps to the outside position.
		/// </summary>
		void ResetHScroll()
		{
			if(scroll_in) AlphaFader.PopLocalBackButtonDepth(btn_open);
			_scroll_in = false;
			scroll_in_target.localPosition = new Vector3( outside_scroll_pos_x, scroll_in_target.localPosition.y, scroll_in_target.localPosition.z ); 
		}
		
		
		/// <summary>
		/// Private; it is reached through CheckAndShow. A panel that is already active is left
		/// untouched, so its scroll state is not reset.
		/// </summary>
		void Show()
		{
			if( this.gameObject.activeSelf ) return;
			this.gameObject.SetActive(true);
			ResetHScroll();
			
			popup_pannel.FadeIn();
		}
		public void Hide()
		{
			if( this.gameObject.activeSelf == false ) return;
			ResetHScroll();
			
			popup_pannel.FadeOut();
		}
		
		
		/// <summary>
		/// notifier_owner is assigned before returning because Item.Setup reads the owner's board
		/// textures.
		/// </summary>
		UI_EventNotifier_Item MakeNewItem()
		{
			GameObject obj = Pool.Spawn( item_source.transform ).gameObject;
			obj.gameObject.SetActive(true);
			ChildAttachData.AttachToParent( scroll_root, obj );
			UI_EventNotifier_Item item = obj.GetComponent<UI_EventNotifier_Item>();
			item.notifier_owner = this;
			return item;
		}
		
		
		/// <summary>
		/// Events outside their operating period are skipped, and of the rest only those that are
		/// running or still within their remaining term get a row. Returns false when no row was
		/// made, and CheckAndShow then hides the board.
		/// </summary>
		public bool BuildEventinfo( EventInfo[] event_infos )
		{
			// Clears the previous rows before building, so repeated calls do not stack duplicates.
			RemoveAllItems();
			events = event_infos;
			
			List<UI_EventNotifier_Item> toGraph = new List<UI_EventNotifier_Item>();
			foreach( EventInfo info in events )
			{
				if( info.IsEventPeriod() == false ) continue;	// 운영기간이 아니면.
				
				if( info.IsAvailable() || info.IsRemainTerm() )									// (진행중이면 or 현재 세션에서 종료되면.)
				{
					UI_EventNotifier_Item toArrange = MakeNewItem();
					toArrange.Setup( info );
					toGraph.Add( toArrange );
				}
			}
			
			items = toGraph.ToArray();
			if( items.Length == 0 ) return false;
			
			BuildItems();
			return true;
		}
		
		
		void RemoveAllItems()
		{
			foreach( ScrollBoardItem item in items )
				Destroy( item.gameObject );
			items = null;
		}
		
		
		/// <summary>
		/// The remaining rows are re-laid out so that no gap is left where the removed row was.
		/// </summary>
		public void RemoveItem( ScrollBoardItem del_item )
		{
			List<ScrollBoardItem> newArray = new List<ScrollBoardItem>();
			
			foreach( ScrollBoardItem item in items )
			{
				if( del_item == item ) continue;
				newArray.Add( item );
			}
			
			Destroy( del_item.gameObject );
			
			items = newArray.ToArray();
			
			if( items.Length == 0 )
			{
				// Slides out first, so the panels hidden on slide-in are shown again.
				if( scroll_in ) OnBtnOpen( btn_open );
				Hide();
			}
			else
			{
				BuildItems();
			}
		}
		
		
		/// <summary>
		/// Rows are stacked downward from the template's position, one target_height apart. With a
		/// height of 40, rows sit at y offsets 0, -40, -80, and so on.
		/// </summary>
		void BuildItems()
		{
			int i = 0;
			Vector3 basePos = item_source.transform.localPosition;
			Vector3 gap = new Vector3(0, item_source.target_height, 0);
			foreach( ScrollBoardItem item in items )
			{
				item.transform.parent = scroll_root;
				item.transform.localPosition = basePos + new Vector3(0, -item_source.target_height * i, 0);
				++i;
			}
		}
		
		
		/// <summary>
		/// Open events sort before those not yet open. Within each group, the event closing (or
		/// opening) sooner comes first. For example, closes in 10 minutes against closes in 30
		/// minutes gives diff = 20 minutes &gt; 0, so -1, and i1 sorts first. Equal times return 1.
		/// </summary>
		class CompairEventByRemaintime : IComparer<EventInfo>
		{
			public int Compare( EventInfo i1, EventInfo i2 )
			{
				bool b1 = i1.IsAvailable();
				bool b2 = i2.IsAvailable();
				
				if( b1 != b2 )
				{
					if(b1) return -1;
					return 1;
				}
				
				System.TimeSpan diff;
				if( b1 )
					diff = i2.GetRemainTimeToClose() - i1.GetRemainTimeToClose();
				else
					diff = i2.GetRemainTimeToOpen() - i1.GetRemainTimeToOpen();
				return (diff.TotalSeconds > 0) ? (-1) : (1);
			}
		}
		
		/// <summary>
		/// 현재 이벤트 정보 가져옴.
		/// </summary>
		/// <returns>The available events.</returns>
		static EventInfo[] GetAvailableEvents()
		{
			List<EventInfo> infos = new List<EventInfo>();
			
			EventManager evtm = EventManager.GetInstance();
			infos.AddRange( evtm.GetAvailableEvents(DS_DEFINE.EVENT_ID.EVENT_GOLD) );
			infos.AddRange( evtm.GetAvailableEvents(DS_DEFINE.EVENT_ID.EVENT_SOUL) );
			infos.AddRange( evtm.GetAvailableEvents(DS_DEFINE.EVENT_ID.EVENT_PARTS) );
			infos.AddRange (evtm.GetAvailableEvents(DS_DEFINE.EVENT_ID.EVENT_ENERGY_DROP) );
			infos.AddRange (evtm.GetAvailableEvents(DS_DEFINE.EVENT_ID.EVENT_GUARDIAN_ENCHANT) );
			
			infos.Sort( new CompairEventByRemaintime() );
			
			return infos.ToArray();
		}
		
		
		/// <summary>
		/// Uses the static instance, so the board's InitSingleton must already have run.
		/// </summary>
		public static void CheckAndShow()
		{
			EventInfo[] events = GetAvailableEvents();
			if( events.Length > 0 )
			{
				if( instance.BuildEventinfo( events ) )
					instance.Show();
				else
					instance.Hide();
			}
			else
			{
				instance.Hide();
			}
		}
		
		
		#endregion
		
		#region
		// OnDrawGizmosSelected
		public void OnDrawGizmosSelected()
		{
			// Editor-only guide: a white vertical line marks the inside x and a red line marks the
			// outside x, both in the board's local space.
			Vector3		in0 = new Vector3(inside_scroll_pos_x, 1.0f, 0);
			Vector3		in1 = new Vector3(inside_scroll_pos_x, -1.0f, 0);
			Vector3		out0 = new Vector3(outside_scroll_pos_x, 1.0f, 0);
			Vector3		out1 = new Vector3(outside_scroll_pos_x, -1.0f, 0);
			
			Gizmos.color = Color.white;
			Gizmos.DrawLine( this.transform.TransformPoint(in0), this.transform.TransformPoint(in1) );
			
			Gizmos.color = Color.red;
			Gizmos.DrawLine( this.transform.TransformPoint(out0), this.transform.TransformPoint(out1) );
		}
		// OnDrawGizmosSelected
		#endregion
	}
}
