/*
 * Describes a range of event stages: stage_count consecutive floors of one season, starting at
 * floor.
 */
namespace GarriNex.SandBox
{
	using System;
	
	[Serializable]
	public class EventStageInfo
	{
		public int		event_ref_id;
		public int		season_id;
		public int		floor;
		public int		stage_count;

		public EventStageInfo(RefEventScheduledInfo.RefEventScheduledInfo_Record resir) {
			this.event_ref_id = resir.event_ref_id;
			this.season_id = resir.season_id;
			this.floor = resir.floor;
			this.stage_count = resir.stage_count;
		}

		/// <summary>
		/// Builds log text of the season, start floor and stage count; event_ref_id is left out.
		/// </summary>
		public string PrintInfo() {
			return string.Format("season id:{0} floor:{1}, stage_count:{2}", season_id, floor, stage_count);
		}
	}
}
