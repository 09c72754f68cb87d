/*
 * Lists the available events for one kind of map in a fixed set of slots. GetAvailableEvents
 * collects from EventManager by MapType. Gold, soul stone and series each take their own category,
 * non-event takes none, and dungeon_normal falls to the default, which combines series and stage
 * events. RefreshEventInfos stores the type so items can later refresh with the same type, then
 * fills the slots in order.
 */
using UnityEngine;

namespace GarriNex.MainUI
{
public class UI_Stage_Reward_Event : MonoBehaviour
{
	public MapType refresh_type;
	public UI_Stage_Reward_Event_Item[] items;
	
	/// <summary>
	/// The explicit values keep the enum stable when it is stored or set in the inspector.
	/// </summary>
	public enum MapType
	{
		dungeon_gold = 0,
		dungeon_soul_stone = 1,
		dungeon_normal = 2,
		dungeon_serise = 3,
		dungeon_non_event = 4,
	}
	
	static SandBox.EventInfo[] GetAvailableEvents( MapType type )
	{
		var r = new System.Collections.Generic.List<SandBox.EventInfo>();
		
		var event_man = SandBox.EventManager.GetInstance();
		
		switch( type )
		{
		case MapType.dungeon_gold :
			r.AddRange( event_man.GetAvailableEvents(SandBox.REF.EVENT.DUNGEON_GOLD) );
			break;
		case MapType.dungeon_soul_stone :
			r.AddRange( event_man.GetAvailableEvents(SandBox.REF.EVENT.DUNGEON_SOUL_STONE) );
			break;
		case MapType.dungeon_serise :
			r.AddRange( event_man.GetAvailableEvents(SandBox.REF.EVENT.STAGE_SERISE_DUNGEON) );
			break;	
		case MapType.dungeon_non_event:
			break;
		// Reached by dungeon_normal and any value not named above.
		default :
			r.AddRange( event_man.GetAvailableEvents(SandBox.REF.EVENT.STAGE_SERISE_DUNGEON) );
			r.AddRange( event_man.GetAvailableEvents(SandBox.REF.EVENT.STAGE_EVENT) );
			break;
		}
		
		return r.ToArray();
	}
	
	public void ClearAllInfos()
	{
		foreach( var item in this.items )
			item.gameObject.SetActive( false );
	}
	
    // Update is called once per frame
    void Update()
    {
    }
	
	/// <summary>
	/// Hides every item, then fills from index 0 with available events; events beyond the
	/// number of items are not shown.
	/// </summary>
	public void RefreshEventInfos( MapType type )
	{
		refresh_type = type;
		
		ClearAllInfos();
		
		var collector = GetAvailableEvents( refresh_type );
		
		int index = 0;
		foreach( var event_info in collector )
		{
			// Unavailable events are skipped without using up a slot.
			if( event_info.IsAvailable() == false ) continue ;
			
			if( index >= items.Length ) break;
			
			items[index].Setup( event_info );
			items[index].gameObject.SetActive( true );
			index++;
		}
	}
}
}
