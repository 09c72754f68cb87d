/*
 * Keeps one shared list of scheduled events. RegisterEvent parses a schedule record's dates and
 * drops events that have already ended. It then gathers that event's timetable, stage, condition,
 * guardian recipe, challenge mode and week dungeon rows from their tables, and builds an EventInfo
 * that also links the event's stage floors. Queries filter the list by event_type. Init and Clear
 * empty the whole list; single events are never removed.
 */
namespace GarriNex.SandBox {
	using System;
	using System.Collections.Generic;
	using UnityEngine;
	
	/// <summary>
	/// Process-wide singleton holding registered events; nothing stops duplicate registration of
	/// the same id.
	/// </summary>
	public class EventManager {
		/// <summary>
		/// Codes compared against EventInfo.event_type by GetEventsByType and GetAvailableEvents.
		/// </summary>
		public static class EventType { public const int NORMAL = 0, KNIGHT = 1, DAY_OF_WEEK_FIGHT = 2, DAY_OF_WEEK_COLLECT = 3, LimitedGuardianMix = 4; }
		public enum SubType { FLOOR_11_GOLD_CRYSTAL, FLOOR_13_SOULSTONE }

		
		/// <summary>
		/// Created once by the static initializer; the public constructor still lets callers make
		/// separate instances that do not share this list.
		/// </summary>
		private static EventManager OnlyOne = new EventManager();
		public EventManager() { }
		public static EventManager GetInstance() {
			return EventManager.OnlyOne;
		}
		// Event list
		private List<EventInfo> event_list = new List<EventInfo>();
		
		// Instance functions
		public void Init() {
			// Calling Init before registering again discards every previously registered event.
			this.Clear();
		}
		
		public void Clear() {
			this.event_list.Clear();
		}

		public int GetRegisteredEventCount() {
			return this.event_list.Count;
		}

		/// <summary>
		/// Builds a new list on each call, in registration order; a type with no events gives an
		/// empty list.
		/// </summary>
		public List<EventInfo> GetEventsByType(int event_type) {
			List<EventInfo> list = new List<EventInfo>();
			foreach(EventInfo ei in this.event_list) {
				if( ei.event_type == event_type ) {
					list.Add(ei);
				}
			}
			return list;
		}

		/// <summary>
		/// No time check happens here, so every registered event of the type is returned, including
		/// ones that have not started; callers check EventInfo.IsAvailable.
		/// </summary>
		public EventInfo[] GetAvailableEvents(int event_type) {
			return GetEventsByType(event_type).ToArray();
		}

		/// <summary>
		/// Events already past their end are dropped; events not yet started are still registered.
		/// </summary>
		public void RegisterEvent(RefEventScheduled.RefEventScheduled_Record resr) {
			// DateTime.Parse throws on a malformed string, and the exception leaves RegisterEvent
			// before anything is added.
			DateTime start_time = DateTime.Parse(resr.start_time);
			DateTime end_time = DateTime.Parse(resr.end_time);

			// DateTime comparison ignores Kind, so the parsed table time is compared with UtcNow
			// as if it were UTC.
			if(DateTime.UtcNow <= end_time) {
				List<EventTimetable> timetable_list = new List<EventTimetable>();
				List<EventStageInfo> stageinfo_list = new List<EventStageInfo>();

				// Missing timetable or stage rows leave empty lists, so EventInfo can iterate them
				// without null checks.
				List<RefEventScheduledTimetable.RefEventScheduledTimetable_Record> restr_list = RefEventScheduledTimetable.GetInstance().GetTimetable(resr.event_ref_id);
				if(restr_list != null) {
					foreach(RefEventScheduledTimetable.RefEventScheduledTimetable_Record restr in restr_list) {
						timetable_list.Add(new EventTimetable(restr));
					}
				}

				List<RefEventScheduledInfo.RefEventScheduledInfo_Record> resir_list = RefEventScheduledInfo.GetInstance().GetInfo(resr.event_ref_id);
				if(resir_list != null) {
					foreach(RefEventScheduledInfo.RefEventScheduledInfo_Record resir in resir_list) {
						stageinfo_list.Add(new EventStageInfo(resir));
					}
				}
				
				// Condition list, recipe, challenge mode and week dungeon stay null when absent,
				// so consumers must check for null.
				List<EventCondition> condition_list = null;
				List<RefEventScheduledCondition.RefEventScheduledCondition_Record> rescr_list = RefEventScheduledCondition.GetInstance().GetCondition(resr.event_ref_id);
				if(rescr_list != null) {
					condition_list = new List<EventCondition>();
					foreach(RefEventScheduledCondition.RefEventScheduledCondition_Record rescr in rescr_list) {
						condition_list.Add(new EventCondition(rescr));
					}
				}

				EventGuardianRecipe event_guardian_recipe = null;
				RefGuardianRecipeSchedule.RefGuardianRecipeSchedule_Record rgrsr = RefGuardianRecipeSchedule.GetInstance().Get(resr.event_ref_id);
				if(rgrsr != null) {
					event_guardian_recipe = new EventGuardianRecipe(rgrsr);
				}

				EventChallengeMode event_challenge_mode = null;
				// Only the event battle group type is looked up; a missing row leaves challenge
				// mode null.
				RefChallengeModeV1BattleGroup.RefChallengeModeV1BattleGroup_Record record = RefChallengeModeV1BattleGroup.GetInstance().GetChallengeModeBattleGroup(resr.event_ref_id, RefChallengeModeV1BattleGroup.BattleGroupType.BATTLE_GROUP_TYPE_EVENT);
				if(record != null) {
					event_challenge_mode = new EventChallengeMode(record);
				}

				EventWeekDungeon event_week_dungeon = null;
				RefEventScheduledWeek.RefEventScheduledWeek_Record record_scheduled_week = RefEventScheduledWeek.GetInstance().GetRefData(resr.event_ref_id);
				if(record_scheduled_week != null) {
					event_week_dungeon = new EventWeekDungeon(record_scheduled_week);
				}
				
				// The EventInfo constructor parses the dates again and links RefMap floors; if it
				// throws, the event is not added.
				this.event_list.Add(new EventInfo(resr, timetable_list, stageinfo_list, condition_list, event_guardian_recipe, event_challenge_mode, event_week_dungeon));
			}
		}
	}
}
