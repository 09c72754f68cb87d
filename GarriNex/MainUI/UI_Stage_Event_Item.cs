/*
 * Drives one clickable scroll-board card for a dungeon entry, which is either a single scheduled
 * event, a day-of-week group or the infinite dungeon. One of the three Setup methods fills the
 * card and records its base scale, shaders and type. SetLockState may then gray it out behind a
 * game-function unlock. Update calls Refresh once per second whenever next_time is nonzero.
 * Refresh re-reads event availability and remaining time, or falls back to the lock view when the
 * function has closed.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using TelteLor;
using TelteLor.UI;
using GarriNex.SandBox;
using Scene = TelteLor.Scene;

namespace GarriNex.MainUI {
	public class UI_Stage_Event_Item : ScrollBoardItem {
		public MeshSprite board;
		public TextLabel txt_title;
		public TextLabel txt_time;
		public TextLabel[] txt_effects;
		public MeshSprite icon_type;
		public Shader[] shaders;
		
		/// <summary>
		/// Stays null except after SetupDayOfWeekDungeon, where it holds one chain per stage,
		/// ordered by stage.
		/// </summary>
		public EventInfoLnk[] lnked_event_infos;
		public EventInfo event_info;
		public RefMap.RefMap_Season season;
		public RefMap.RefMap_Floor floor;

		public Transform root_reward_event;
		public TextLabel txt_reward_event_name;
		private EventInfo event_reward ;

		/// <summary>
		/// Orders events ascending by their map's floor (for example, floor 2 before floor 5),
		/// using subtraction of the two floor values.
		/// </summary>
		class CompairEventStagefloor : IComparer<EventInfo> {
			public int Compare( EventInfo i1, EventInfo i2 ) {
				RefMap.RefMap_Record m1 = RefMap.GetInstance().GetMap(i1.event_week_dungeon.map_ref_id);
				RefMap.RefMap_Record m2 = RefMap.GetInstance().GetMap(i2.event_week_dungeon.map_ref_id);

				return m1.floor - m2.floor;
			}
		}

		/// <summary>
		/// Orders chains ascending by the stage of each chain's head map.
		/// </summary>
		class CompairEventScheduleSecq : IComparer<EventInfoLnk> {
			public int Compare( EventInfoLnk i1, EventInfoLnk i2 ) {
				RefMap.RefMap_Record m1 = RefMap.GetInstance().GetMap(i1.cur.event_week_dungeon.map_ref_id);
				RefMap.RefMap_Record m2 = RefMap.GetInstance().GetMap(i2.cur.event_week_dungeon.map_ref_id);

				return m1.stage - m2.stage;
			}
		}


		/// <summary>
		/// Taken from localScale in every Setup method, so OnDown and OnUp scale relative to the
		/// card's resting size.
		/// </summary>
		private Vector3 or_scale;

		/// <summary>
		/// A value of zero means "no timed refresh"; any other value is the Time.time at which
		/// Update next calls Refresh.
		/// </summary>
		private float next_time;

		public enum EventStageType
		{
			INVALID,
			SCHEDULE_DUNGEON,
			INFINITE_DUNGEON,
			DAYOFWEEK_DUNGEON,
		}
		public class EventInfoLnk
		{
			public EventInfo cur;
			public EventInfoLnk next;

			/// <summary>
			/// Walks recursively to the tail link and returns that link's map id.
			/// </summary>
			public int lastLnkedMapID { 
				get {
					if ( next == null )
						return cur.event_week_dungeon.map_ref_id;
					else
						return next.lastLnkedMapID;
				} 
			}
			/// <summary>
			/// Fills cur first, then appends at the tail by recursion, so the chain keeps insertion
			/// order; each push costs time proportional to the chain length.
			/// </summary>
			public void push_next(EventInfo info)
			{
				if( cur == null ) {
					cur = info;
				} else {
					if( next == null ) {
						next = new EventInfoLnk();
						next.cur = info;
					} else {
						next.push_next(info);
					}
				}
			}

			/// <summary>
			/// Returns an empty array when cur is null; otherwise it collects cur values until the
			/// next link is null.
			/// </summary>
			public EventInfo[] ToArray()
			{
				List<EventInfo> array = new List<EventInfo>();
				EventInfoLnk trv = this;
				while( trv.cur != null ) {
					array.Add(trv.cur);
					trv = trv.next;
					if( trv == null )
						break;
				}

				return array.ToArray();
			}

			/// <summary>
			/// Counts links from zero, so floor must be smaller than the chain length; a larger
			/// value reaches a null next.
			/// </summary>
			public EventInfo GetIndexedEvent(int floor)
			{
				if( floor == 0 )
					return this.cur;
				else
					return this.next.GetIndexedEvent(floor - 1);

			}
		}

		bool is_available				= true;
		UserGameFunction.GameFunc control_id = UserGameFunction.GameFunc.GameFunc_None_Lock_Item;
		EventStageType event_dungeon_type;
		public void Setup( EventInfo ei )
		{
			control_id = UserGameFunction.GameFunc.GameFunc_None_Lock_Item;
			or_scale	= transform.localScale;
			// shaders[0] is the normal look; shaders[1] is used for unavailable or locked cards.
			board.SetShader(shaders[0]);
			icon_type.SetShader(shaders[0]);
			event_dungeon_type	 = EventStageType.SCHEDULE_DUNGEON;
			root_reward_event.gameObject.SetActive(false);

			lnked_event_infos = null;
			event_info = ei;
			is_available = true;
			txt_title.SetText(RefGameText.GetName(ei.event_ref_id));
			txt_effects[0].gameObject.SetActive( false );
			txt_effects[1].gameObject.SetActive( false );
			txt_effects[2].gameObject.SetActive( false );
			icon_type.SetTexture( RefGameText.GetName(ei.reward_info), Scene.AssetType.etc );
			txt_time.gameObject.SetActive(true);

			// 詳細が決まっていないのでベタうち
			RefEventScheduled.RefEventScheduled_Record record = null;
			EventInfo[] ar = null;
			// The reward row appears only for NORMAL scheduled records on floor 11 or 13, each of
			// which queries its own event group. Only the first available event in that group is
			// named.
			if( RefEventScheduled.GetInstance()._table_data.TryGetValue( event_info.event_ref_id, out record ) && record.event_type == EventManager.EventType.NORMAL ) {
				switch( record.floor ) {
				case 11:
					ar = EventManager.GetInstance().GetAvailableEvents(201);
					foreach( EventInfo ey in ar ) {
						if( ey.IsAvailable() ) {
							root_reward_event.gameObject.SetActive(true);
							txt_reward_event_name.SetText(RefGameText.GetName(ey.event_ref_id));
							break;
						}
					}
					break;
				case 13:
					ar = EventManager.GetInstance().GetAvailableEvents(202);
					foreach( EventInfo ey in ar ) {
						if( ey.IsAvailable() ) {
							root_reward_event.gameObject.SetActive(true);
							txt_reward_event_name.SetText(RefGameText.GetName(ey.event_ref_id));
							break;
						}
					}
					break;
				}
			}

			// With the "stage_constraints" check on, event-dungeon maps and map type 101 also get
			// no countdown, like all-time-open events.
			if( VersionConfig.IsPatchApplied("stage_constraints")) {
				if( event_info.stage_floor_list[0].GetFirstMap().map_type == (int)RefMap.Type.EventDungeon) {
					next_time = 0f;
					txt_time.SetText(string.Empty);
				} else if( event_info.stage_floor_list[0].GetFirstMap().map_type == 101) {
					next_time = 0f;
					txt_time.SetText(string.Empty);
				} else if( event_info.IsAllTimeOpen() ) {
					next_time = 0f;
					txt_time.SetText(string.Empty);
				} else {
					// Schedules the next refresh one second ahead and also refreshes now, so the
					// time text is filled immediately.
					next_time = Time.time + 1.0f;
					Refresh();
				}
			} else {
				if( event_info.IsAllTimeOpen() ) {
					next_time = 0f;
					txt_time.SetText(string.Empty);
				} else {
					next_time = Time.time + 1.0f;
					Refresh();
				}
			}
		}

		public void SetupDayOfWeekDungeon( EventInfo[] events)
		{
			control_id = UserGameFunction.GameFunc.GameFunc_None_Lock_Item;
			or_scale	= transform.localScale;
			root_reward_event.gameObject.SetActive(false);
			event_dungeon_type = EventStageType.DAYOFWEEK_DUNGEON;

			// Groups the events by map stage; events that share a stage end up in one list.
			Dictionary<int, List<EventInfo>> stage_event = new Dictionary<int, List<EventInfo>>();

			foreach( EventInfo i in events ) {
				List<EventInfo> arrei;
				RefMap.RefMap_Record map = RefMap.GetInstance().GetMap(i.event_week_dungeon.map_ref_id);
				if( stage_event.TryGetValue(map.stage, out arrei )) {
					arrei.Add(i);
				} else {
					arrei = new List<EventInfo>();
					arrei.Add(i);
					stage_event.Add(map.stage, arrei);
				}
			}

			// sort by floar
			List<EventInfoLnk> lss = new List<EventInfoLnk>();

			// The order of Dictionary.Values is not defined, which is why the chains are sorted by
			// stage afterwards.
			foreach( List<EventInfo> ls in stage_event.Values ) {
				ls.Sort(new CompairEventStagefloor());

				EventInfoLnk lk = new EventInfoLnk();
				foreach( EventInfo ei in ls ) {
					lk.push_next(ei);
				}
				lss.Add(lk);
			}

			// sort by stage
			lss.Sort(new CompairEventScheduleSecq());
			
			lnked_event_infos = lss.ToArray();
			// Indexing [0] requires events to be non-empty. This head event is only a default and
			// is replaced by the first head found open or available.
			event_info = lnked_event_infos[0].cur;
			is_available = true;
			board.SetShader(shaders[ 0 ]);
			icon_type.SetShader(shaders[ 0 ]);

			txt_title.SetText(MultiLangTable.GetString("DUNGEON_DAY_OF_WEEK"));
			Vector3 lp = new Vector3(txt_title.transform.localPosition.x, -0.04066539f, txt_title.transform.localPosition.z);
			txt_title.transform.localPosition = lp;

			txt_effects[0].gameObject.SetActive( false );
			txt_effects[1].gameObject.SetActive( false );
			txt_effects[2].gameObject.SetActive( false );

			foreach( EventInfoLnk i in lnked_event_infos ) {
				if( i.cur.IsAllTimeOpen() || i.cur.IsAvailable() ) {
					event_info = i.cur;

					RefItems.RefItems_Record item_record;
					// The icon changes only when the chosen event's first drop item exists in
					// RefItems; otherwise the icon keeps its previous texture.
					if( RefItems.instance._table_data.TryGetValue( event_info.event_week_dungeon.drop_item_ref_id1, out item_record ) ) {
						icon_type.SetTexture( item_record.item_icon, Scene.AssetType.etc );
					}
					break;
				}
			}
			txt_time.gameObject.SetActive(false);
			next_time = 0f;
			Refresh();
		}

		public void SetupInfiniteDungeon()
		{
			control_id = UserGameFunction.GameFunc.GameFunc_None_Lock_Item;
			or_scale				= transform.localScale;
			root_reward_event.gameObject.SetActive(false);
			event_dungeon_type = EventStageType.INFINITE_DUNGEON;

			event_info = null;
			is_available = true;
			board.SetShader(shaders[ 0 ]);
			icon_type.SetShader(shaders[ 0 ]);
			season = RefMap.GetInstance()._infinite_season;
			// Shows the floor last saved under this PlayerPrefs key, and uses floor 1 when the key
			// is absent.
			floor = season.GetFloor(PlayerPrefs.GetInt("last_played_event_train_floor", 1));


			txt_title.SetText(RefGameText.GetName(RefMap.GetInstance()._infinite_season.season));
			Vector3 lp = new Vector3(txt_title.transform.localPosition.x, -0.04066539f, txt_title.transform.localPosition.z);
			txt_title.transform.localPosition = lp;

			txt_effects[0].gameObject.SetActive( false );
			txt_effects[1].gameObject.SetActive( false );
			txt_effects[2].gameObject.SetActive( false );

			icon_type.SetTexture(RefGameText.GetName(RefMap.GetInstance()._infinite_season.season + 1), Scene.AssetType.etc);
			txt_time.gameObject.SetActive(false);
			next_time = 0f;
			// event_info is null here, so Refresh does nothing; together with next_time of zero,
			// the card stays static.
			Refresh();
		}

		public void SetLockState(UserGameFunction.GameFunc fncid)
		{
			control_id = fncid;
			// When the function is open, only the title color changes, and the shaders and time
			// text from the Setup method are left as they are.
			is_available = UserGameFunction.instance.IsFuncOpend(control_id);
			if( !is_available ) {
				// Stops the once-per-second refresh, so the unlock text is not overwritten by the
				// remaining-time text.
				next_time = 0f;
				RefTutorial.RefTutorial_Record rec = RefTutorial.GetInstance().GetRefDataByControlID( (int)fncid );
				RefMap.RefMap_Record recm = RefMap.GetInstance().GetMap(rec.map_ref_id);
				// Trace: a season_id of 100300 gives (100300 - 100000) / 100 = 3 with integer
				// division.
				int season = (recm.season_id - 100000) / 100;
				
				txt_time.SetText(MultiLangTable.GetString( "UI_TUTORIAL_NEW_OP_CONDITION_WITH_STAGE", season, recm.floor, recm.stage));
				txt_time.gameObject.SetActive(true);
				board.SetShader(shaders[ 1 ]);
				icon_type.SetShader(shaders[ 1 ]);

				txt_time.SetColor(Color.black);
				txt_title.SetColor(Color.black);
			} else {
				txt_title.SetColor(new Color(0.8156863f, 0.8156863f, 0.8156863f));
				
			}
		}

		public EventStageType GetEventStageType()
		{
			return event_dungeon_type;
		}
		public override void Update()
		{
			base.Update();
			// The nonzero check keeps static cards from refreshing; the deadline moves from the
			// current time, so a late frame does not cause catch-up refreshes.
			if( next_time != 0f && Time.time >= next_time ) {
				next_time = Time.time + 1.0f;
				Refresh();
			}
		}

		public void OnDown()
		{
			// Shrinks the card while pressed; for example, a base scale of 1 becomes 0.95, and
			// OnUp restores it.
			transform.localScale = or_scale * 0.95f;
		}
		public void OnUp()
		{
			transform.localScale = or_scale;
		}

		public bool IsAvailable()
		{
			return is_available;
		}

		private void Refresh()
		{
			if (event_info != null ) {
				// When a lock function is set and has closed again, Refresh switches to the lock
				// view, which also zeroes next_time.
				if( control_id != UserGameFunction.GameFunc.GameFunc_None_Lock_Item 
				   && UserGameFunction.instance.IsFuncOpend( control_id ) == false ) {
					SetLockState(control_id);
				} else {
					// Availability and the green or black time color follow event_info on each
					// tick.
					is_available = event_info.IsAvailable();
					board.SetShader( is_available ? shaders[ 0 ] : shaders[ 1 ] );
					icon_type.SetShader( is_available ? shaders[ 0 ] : shaders[ 1 ] );
					txt_time.SetText(event_info.GetRemainTimeText());
					txt_time.SetColor( is_available ? Color.green : Color.black );
				}
			}
		}
	}
}
