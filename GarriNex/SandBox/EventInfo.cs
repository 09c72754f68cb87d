/*
 * Gathers one scheduled event's reference data and works out, from the current UTC time, whether
 * the event is open and how long until it closes or opens. The constructor copies the schedule
 * record and takes the already built timetable, stage, condition and side-mode objects. It also
 * turns the stage ranges into a linked array of map floors. IsAvailable, IsAllTimeOpen and the two
 * remaining-time methods loop over timetable_list, and the open/close cycle maths is left to
 * EventTimetable. IsRemainTerm and IsEventPeriod instead look up the schedule table again by
 * event_ref_id.
 */
namespace GarriNex.SandBox
{
	using System;
	using System.Text;
	using System.Collections.Generic;
	using UnityEngine;
	
	[Serializable]
	public class EventInfo
	{
		public int		event_ref_id;		// 이벤트 레퍼런스 id; ex) 1: 설날 이벤트, 2: 발렌타인 이벤트, 3 어딘가 이벤트, ...
		public DateTime	start_time;		// 이벤트 시작 시간 인덱스
		public DateTime	end_time;			// 이벤트 종료 시간 인덱스
		public int		event_type;		// 이벤트 타입; 0: schedule만 있는 이벤트, ...
		public int		reward_info;	// 보상 데이타 인덱스
		public int		condition1_info;	// 조건1 데이타 인덱스
		public int		condition1_param;	// 조건1 파라메터
		public int		condition2_info;	// 조건2 데이타 인덱스
		public int		condition2_param;	// 조건2 파라메터
		public int		condition3_info;	// 조건3 데이타 인덱스
		public int		condition3_param;	// 조건3 파라메터
		public int		condition4_info;	// 조건4 데이타 인덱스
		public int		condition4_param;	// 조건4 파라메터
		public int		condition5_info;	// 조건5 데이타 인덱스
		public int		condition5_param;	// 조건5 파라메터
		
		public List<EventTimetable> timetable_list;
		public List<EventStageInfo> stageinfo_list;
		public List<EventCondition> condition_list;
		public EventGuardianRecipe event_guardian_recipe;
		public EventChallengeMode event_challenge_mode;
		public EventWeekDungeon event_week_dungeon;
		/// <summary>
		/// Floors of every stage range, in stageinfo_list order; this stays null when
		/// stageinfo_list is empty.
		/// </summary>
		public RefMap.RefMap_Floor[] stage_floor_list;

		public EventInfo(
			RefEventScheduled.RefEventScheduled_Record _resr, 
			List<EventTimetable> _timetable_list, 
			List<EventStageInfo> _stageinfo_list, 
			List<EventCondition> _condition_list, 
			EventGuardianRecipe _event_guardian_recipe, 
			EventChallengeMode _event_challenge_mode, 
			EventWeekDungeon _event_week_dungeon
			) {
			this.event_ref_id = _resr.event_ref_id;
			this.start_time = DateTime.Parse(_resr.start_time);
			this.end_time = DateTime.Parse(_resr.end_time);
			this.event_type = _resr.event_type;
			this.reward_info = _resr.reward_info;
			this.condition1_info = _resr.condition1_info;
			this.condition1_param = _resr.condition1_param;
			this.condition2_info = _resr.condition2_info;
			this.condition2_param = _resr.condition2_param;
			this.condition3_info = _resr.condition3_info;
			this.condition3_param = _resr.condition3_param;
			this.condition4_info = _resr.condition4_info;
			this.condition4_param = _resr.condition4_param;
			this.condition5_info = _resr.condition5_info;
			this.condition5_param = _resr.condition5_param;
			this.timetable_list = _timetable_list;
			this.stageinfo_list = _stageinfo_list;
			this.condition_list = _condition_list;
			this.event_guardian_recipe = _event_guardian_recipe;
			this.event_challenge_mode = _event_challenge_mode;
			this.event_week_dungeon = _event_week_dungeon;

			// stageinfo_list must not be null. Each range yields floors numbered floor, floor+1,
			// and so on, stage_count in all. Floors that RefMap cannot find are logged and
			// skipped, so the array can be shorter than the sum of all stage_count values.
			if(this.stageinfo_list.Count > 0) {
				List<RefMap.RefMap_Floor> l_floor_list = new List<RefMap.RefMap_Floor>();
				foreach( EventStageInfo esi in this.stageinfo_list ) {
					for (int i = 0; i < esi.stage_count; i++) {
						int seasonId = esi.season_id;
						int floorNo = esi.floor + i;
						
						RefMap.RefMap_Floor floorTable = RefMap.GetInstance().GetFloorEvent(seasonId, floorNo);
						if (floorTable == null) {
							Debug.LogWarning("can't find floor : season[ " + seasonId + " ] floor[ " + floorNo + "]");
						}
						else {
							l_floor_list.Add(floorTable);
						}
					}
				}
				this.stage_floor_list = l_floor_list.ToArray();
				if(this.stage_floor_list.Length == 0) {
					Debug.LogError("there is no floor : event_ref_id - " + this.event_ref_id);
				}
				else {
					// Links each floor to its neighbours and gives it the count of maps on all
					// earlier floors. For example, floors with 5, 3 and 4 maps get offsets 0, 5
					// and 8.
					int l_stage_index_offset = 0;
					for(int j = 0; j < this.stage_floor_list.Length; j++) {
						if( j > 0 ) this.stage_floor_list[ j ].event_prev = this.stage_floor_list[ j - 1 ];
						if( j < this.stage_floor_list.Length - 1 ) this.stage_floor_list[ j ].event_next = this.stage_floor_list[ j + 1 ];
						
						this.stage_floor_list[ j ].stage_index_offset = l_stage_index_offset;
						l_stage_index_offset += this.stage_floor_list[ j ].maps.Length;
					}
				}
			}
		}

		public string PrintInfo() {
			return string.Format("{0}, {1}, {2}, {3}, {4}", start_time.ToString(), end_time.ToString(), reward_info, condition1_info, condition1_param);
		}

		/// <summary>
		/// True when some timetable whose start-end window holds the current time is inside the
		/// open part of its cycle. An empty list gives false.
		/// </summary>
		public bool IsAvailable() {
			foreach (EventTimetable wt in this.timetable_list) {
				if( wt.start_time <= DateTime.UtcNow && DateTime.UtcNow <= wt.end_time ) {
					if( !wt.IsAvailable() ) continue;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// A timetable that stays open for its whole interval never closes between its start and
		/// end, so the event counts as open all the time while that window lasts.
		/// </summary>
		public bool IsAllTimeOpen() {
			foreach (EventTimetable wt in this.timetable_list) {
				if (wt.start_time <= DateTime.UtcNow && DateTime.UtcNow <= wt.end_time) {
					if (wt.min_interval == wt.min_keep) return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Compares the time left until the schedule record's end with the wait until the next
		/// opening. It is true only while another opening still begins before the event ends, and
		/// false when event_ref_id is not in the table.
		/// </summary>
		public bool IsRemainTerm() {
			RefEventScheduled.RefEventScheduled_Record eventRef;
			if (RefEventScheduled.GetInstance()._table_data.TryGetValue(this.event_ref_id, out eventRef) == true) {
				DateTime end_time = DateTime.Parse(eventRef.end_time);
				TimeSpan span_term = GetRemainTimeToOpen();
				TimeSpan span = end_time - DateTime.UtcNow;
				return (span > span_term);
			}
			return false;
		}

		/// <summary>
		/// Uses only the schedule record's start and end, so a closed gap between openings still
		/// counts as the event period.
		/// </summary>
		public bool IsEventPeriod() {
			RefEventScheduled.RefEventScheduled_Record eventRef;
			if (RefEventScheduled.GetInstance()._table_data.TryGetValue(this.event_ref_id, out eventRef) == true) {
				DateTime start_time = DateTime.Parse(eventRef.start_time);
				DateTime end_time = DateTime.Parse(eventRef.end_time);
				if (start_time <= DateTime.UtcNow && end_time >= DateTime.UtcNow) {
					return true;
				}
			}
			return false;
		}

		public TimeSpan GetRemainTimeToClose() {
			// Sorting reorders timetable_list itself, so every later caller sees the new order.
			this.timetable_list.Sort(delegate(EventTimetable et1, EventTimetable et2) {
				return et1.GetRemainTimeToClose().CompareTo(et2.GetRemainTimeToClose());
			});

			// A timetable past its open span gives a negative remainder and is skipped. The
			// smallest non-negative remainder wins, and 0 is returned when no timetable qualifies.
			int min_close_sec = int.MaxValue;
			foreach (EventTimetable wt in this.timetable_list) {
				if( wt.start_time <= DateTime.UtcNow && DateTime.UtcNow <= wt.end_time ) {
					TimeSpan span_close = wt.GetRemainTimeToClose();
					if( (int)span_close.TotalSeconds < 0 ) continue;
					
					min_close_sec = System.Math.Min( min_close_sec, (int)span_close.TotalSeconds );
				}
			}

			return new TimeSpan(0, 0, min_close_sec == int.MaxValue ? 0 : min_close_sec);
		}

		public TimeSpan GetRemainTimeToOpen() {
			// Sorts timetable_list in place by waiting time to the next opening, ascending.
			this.timetable_list.Sort(delegate(EventTimetable et1, EventTimetable et2) {
				return et1.GetRemainTimeToOpen().CompareTo(et2.GetRemainTimeToOpen());
			});

			int min_open_sec = int.MaxValue;
			// After the sort, the first non-ended timetable with a non-negative wait has the
			// smallest wait, so the loop stops there. For example, waits of 300 and 1200 seconds
			// give 300. With no such timetable the result is 0.
			foreach (EventTimetable wt in this.timetable_list) {
				if (DateTime.UtcNow < wt.end_time ) {
					TimeSpan span_open = wt.GetRemainTimeToOpen();
					if( (int)span_open.TotalSeconds < 0 ) continue;
					
					min_open_sec = System.Math.Min( min_open_sec, (int)span_open.TotalSeconds );
					break;
				}
			}

			return new TimeSpan(0, 0, min_open_sec == int.MaxValue ? 0 : min_open_sec);
		}

		/// <summary>
		/// Shows the two largest units, or seconds alone under a minute. For example, 1 day 3 h 20
		/// min gives the day and hour texts, and 5 min 40 s gives the minute and second texts. Each
		/// number is passed into its localised format string.
		/// </summary>
		public static string MakeTimeSpanString(TimeSpan t) {
			string strText = string.Empty;
			if( t.TotalDays >= 1.0 ) {
				strText = TelteLor.UI.MultiLangTable.GetString("STAGE_EVENT_REMAIN_TIME_FORMAT_DAY", t.Days.ToString()) + " " + TelteLor.UI.MultiLangTable.GetString("STAGE_EVENT_REMAIN_TIME_FORMAT_HOUR", t.Hours.ToString());
			}
			else if( t.TotalHours >= 1.0 ) {
				strText = TelteLor.UI.MultiLangTable.GetString("STAGE_EVENT_REMAIN_TIME_FORMAT_HOUR", t.Hours.ToString()) + " " + TelteLor.UI.MultiLangTable.GetString("STAGE_EVENT_REMAIN_TIME_FORMAT_MINUTE", t.Minutes.ToString());
			}
			else if( t.TotalMinutes >= 1.0 ) {
				strText = TelteLor.UI.MultiLangTable.GetString("STAGE_EVENT_REMAIN_TIME_FORMAT_MINUTE", t.Minutes.ToString()) + " " + TelteLor.UI.MultiLangTable.GetString("STAGE_EVENT_REMAIN_TIME_FORMAT_SECOND", t.Seconds.ToString());
			}
			else {
				strText = TelteLor.UI.MultiLangTable.GetString("STAGE_EVENT_REMAIN_TIME_FORMAT_SECOND", t.Seconds.ToString());
			}
			return strText;
		}

		public string GetRemainTimeText() {
			// 가장 짧은 오픈에 대해서 남은 시간을 계산해서 보여준다.
			string strText = string.Empty;
			// While open, shows the time until the current opening closes; otherwise shows the
			// time until the next opening.
			if( this.IsAvailable() == true ) {
				TimeSpan span_close = this.GetRemainTimeToClose();
				strText = TelteLor.UI.MultiLangTable.GetString("STAGE_EVENT_REMAIN_TIME_TO_CLOSE", MakeTimeSpanString(span_close));
			}
			else {
				TimeSpan span_open = this.GetRemainTimeToOpen();
				strText = TelteLor.UI.MultiLangTable.GetString("STAGE_EVENT_REMAIN_TIME_TO_OPEN", MakeTimeSpanString(span_open));
			}
			return strText;
		}

		public string GetRemainTimeTextForLimitedGuardianMix() {
			string strText = string.Empty;
			// Unlike GetRemainTimeText, this returns an empty string while the event is closed.
			if (this.IsAvailable() == true) {
				TimeSpan span_close = this.GetRemainTimeToClose();
				strText = TelteLor.UI.MultiLangTable.GetString("STAGE_EVENT_REMAIN_TIME_TO_CLOSE", MakeTimeSpanString(span_close));
			}
			return strText;
		}

		public bool HasCondition() {
			return (this.condition1_info != 0);
		}

		public int GetConditionCount() {
			return 1;
		}
		
		public string GetConditionText(int index) {
			return RefGameText.GetName(this.condition1_info);
		}
	}
}
