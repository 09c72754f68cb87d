/*
 * Shows one event's name and watches for the event to end. Starting a second after Setup, Update
 * checks IsAvailable on every frame, because _next_time is not moved forward. When availability
 * turns false, the parent reward list is rebuilt with its stored refresh_type.
 */
using UnityEngine;

namespace GarriNex.MainUI
{
public class UI_Stage_Reward_Event_Item : MonoBehaviour
{
	public TelteLor.UI.TextLabel txt;
	
	public SandBox.EventInfo event_info ;
	
	bool act_state ;
	
	float _next_time ;
	
	public void Setup(  SandBox.EventInfo evnt )
	{
		event_info = evnt;
		
		txt.SetText( GarriNex.SandBox.RefGameText.GetName( event_info.event_ref_id ));
		
		_next_time = Time.time + 1.0f ;
	}
	
	void Update()
	{
		if( event_info != null && _next_time <= Time.time )
		{
			SetActiveState( event_info.IsAvailable() ) ;
		}
	}
	
	public void SetActiveState( bool act )
	{
		// Acts only on a change. act_state starts false, so the first true result is only
		// recorded.
		if( act_state == act ) return ;
		
		act_state = act ;
		
		if( act_state == false )
		{
			UI_Stage_Normal.instance.stage_reward_event.RefreshEventInfos( UI_Stage_Normal.instance.stage_reward_event.refresh_type );
		}
	}
}
}
