/*
 * Describes one repeating opening window of an event and works out where the current UTC time
 * falls in its cycle. From start_time, a new cycle begins every min_interval minutes. The window
 * stays open for the first min_keep minutes of each cycle, until end_time.
 */
namespace GarriNex.SandBox
{
	using System;
	
	[Serializable]
	public struct EventTimetable
	{
		public int			event_ref_id;	// 오픈 이벤트 ref id
		public int			seq; 			// 오픈 시퀀스
		public int			schedule_type;	// 0 : 시 / 1 : 분
		public System.DateTime		start_time;
		public System.DateTime		end_time;
		public int			min_keep;
		public int			min_interval;
		
		public EventTimetable(RefEventScheduledTimetable.RefEventScheduledTimetable_Record restr) {
			this.event_ref_id = restr.event_ref_id;
			this.seq = restr.seq;
			this.schedule_type = restr.schedule_type;
			this.start_time = DateTime.Parse(restr.start_time);
			this.end_time = DateTime.Parse(restr.end_time);
			this.min_keep = restr.min_keep;
			this.min_interval = restr.min_interval;
		}

		/// <summary>
		/// min_interval must be nonzero because it is a divisor. Example: interval 60, keep 15, 70
		/// minutes after start. That gives 4200 % 3600 = 600 seconds into the cycle, which is below
		/// 900, so the window is open.
		/// </summary>
		public bool IsAvailable() {
			int sec_since_start = (int)(DateTime.UtcNow - this.start_time).TotalSeconds;
			if( sec_since_start < 0 || DateTime.UtcNow > this.end_time ) return false;
			int sec_into_cycle = sec_since_start % (this.min_interval * 60);
			return sec_into_cycle < (this.min_keep * 60);
		}

		/// <summary>
		/// Does not check the window, so past min_keep the result is negative. For example, 1200
		/// seconds into a 15-minute keep gives -300 seconds.
		/// </summary>
		public TimeSpan GetRemainTimeToClose() {
			int sec_since_start = (int)(DateTime.UtcNow - this.start_time).TotalSeconds;
			int sec_into_cycle = sec_since_start % (this.min_interval * 60);
			return new TimeSpan(0, 0, (this.min_keep * 60) - sec_into_cycle);
		}

		/// <summary>
		/// Before the start, returns the wait until start; otherwise, the wait until the next cycle
		/// begins. For example, 600 seconds into a 60-minute cycle gives 3000 seconds.
		/// </summary>
		public TimeSpan GetRemainTimeToOpen() {
			int sec_since_start = (int)(DateTime.UtcNow - this.start_time).TotalSeconds;
			if( sec_since_start < 0 ) { // 이전
				return new TimeSpan(0, 0, -sec_since_start);
			}
			int sec_into_cycle = sec_since_start % (this.min_interval * 60);
			return new TimeSpan(0, 0, (this.min_interval * 60) - sec_into_cycle);
		}

		public string PrintInfo() {
			return "EventTimetable" + " - schedule_type : " + schedule_type + ", event_ref_id : " + event_ref_id + ", seq : " + seq + ", start_time : " + start_time.ToString() + ", end_time : " + end_time.ToString() + ", min_keep : " + min_keep + ", min_interval : " + min_interval;
		}
	}	
}
