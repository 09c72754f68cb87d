/*
 * Copies a guardian recipe schedule record's event ref id and available count, casting both to
 * int.
 */
namespace GarriNex.SandBox
{
	using System;
	
	[Serializable]
	public class EventGuardianRecipe
	{
		public int event_ref_id;
		public int available_count;
		
		public EventGuardianRecipe(RefGuardianRecipeSchedule.RefGuardianRecipeSchedule_Record rgrsr) {
			this.event_ref_id = (int)rgrsr.event_ref_id;
			this.available_count = (int)rgrsr.available_count;
		}
	}
}
