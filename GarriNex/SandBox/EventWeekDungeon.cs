/*
 * Copies one weekly dungeon schedule record: the event ref id, the dungeon's map ref id and four
 * drop item ref ids.
 */
namespace GarriNex.SandBox
{
	using System;
	
	[Serializable]
	public class EventWeekDungeon
	{
		public int event_ref_id;
		public int map_ref_id;
		public int drop_item_ref_id1;
		public int drop_item_ref_id2;
		public int drop_item_ref_id3;
		public int drop_item_ref_id4;
		
		public EventWeekDungeon(RefEventScheduledWeek.RefEventScheduledWeek_Record record) {
			this.event_ref_id = record.event_ref_id;
			this.map_ref_id = record.map_ref_id;
			this.drop_item_ref_id1 = record.drop_item_ref_id1;
			this.drop_item_ref_id2 = record.drop_item_ref_id2;
			this.drop_item_ref_id3 = record.drop_item_ref_id3;
			this.drop_item_ref_id4 = record.drop_item_ref_id4;
		}
	}
}
