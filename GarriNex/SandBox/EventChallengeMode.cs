/*
 * Pairs an event ref id, taken from the record's ref_id, with the battle group id of its challenge
 * mode.
 */
namespace GarriNex.SandBox
{
	using System;
	
	[Serializable]
	public class EventChallengeMode
	{
		public int event_ref_id;
		public int battle_group_id;
		
		public EventChallengeMode(RefChallengeModeV1BattleGroup.RefChallengeModeV1BattleGroup_Record record) {
			this.event_ref_id = record.ref_id;
			this.battle_group_id = record.battle_group_id;
		}
	}
}
