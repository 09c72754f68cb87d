/*
 * Holds one condition record of a scheduled event: the event ref id, the condition info and its
 * parameter.
 */
namespace GarriNex.SandBox
{
	using System;
	
	[Serializable]
	public class EventCondition
	{
		public int event_ref_id;
		public int condition_info;
		public int condition_param;
		
		public EventCondition(RefEventScheduledCondition.RefEventScheduledCondition_Record rescr) {
			this.event_ref_id = rescr.event_ref_id;
			this.condition_info = rescr.condition_info;
			this.condition_param = rescr.condition_param;
		}

		/// <summary>
		/// Builds log text for the condition and its parameter; event_ref_id is left out.
		/// </summary>
		public string PrintInfo() {
			return string.Format("condition:{0}, param:{1}", condition_info, condition_param);
		}
	}
}
