/*
 * Displays one event row on the notifier board and keeps its remaining-time text and active
 * styling current. Setup fills the row from an EventInfo, and Update checks once per second
 * whether the event is running, waiting within its term, or over. An ended event makes the row ask
 * its owning notifier to remove it.
 */
using UnityEngine;
using TelteLor.UI;
using TelteLor.Scene;
using GarriNex.SandBox;

namespace GarriNex.MainUI
{
	[RequireComponent(typeof(ChildAttachData))]
	public class UI_EventNotifier_Item : ScrollBoardItem
	{
		public FrameBoard board;
		public MeshSprite icon;
		public TextLabel name;
		public TextLabel time;
		
		public UI_EventNotifier notifier_owner = null;
		
		EventInfo eventinfo = null;
		float _next_time = 0.0f;
		bool act_state = false;
		
		
		/// <summary>
		/// The caller must set notifier_owner first, because the board textures come from it. A
		/// reward_info of 0 means no icon. The first refresh is scheduled one second later.
		/// </summary>
		public void Setup( EventInfo evnt )
		{
			eventinfo = evnt;
			if( eventinfo.reward_info != 0 )
			{
				icon.gameObject.SetActive(true);
				icon.SetTexture(RefGameText.GetName(eventinfo.reward_info), AssetType.etc);
			}
			else
			{
				icon.gameObject.SetActive(false);
			}
			
			name.SetText( RefGameText.GetName(evnt.event_ref_id) );
			time.SetText( eventinfo.GetRemainTimeText() );
			
			act_state = eventinfo.IsAvailable();
			if( act_state )
			{
				board.SetTexture( notifier_owner.tex_item_board[0] );
				icon.SetShader(Shader.Find("DSCommon/UI/Basic"));
				name.SetColor( new Color(0.2627451f, 0.2f, 0.1725490f) );
				time.SetColor( new Color(0.12549020f, 0.54901963f, 0.81960785f) );
			}
			else
			{
				// The inactive grey is 112/255, about 0.44, on every channel.
				float _c = 112.0f/255.0f;
				board.SetTexture( notifier_owner.tex_item_board[1] );
				icon.SetShader( Shader.Find("DSCommon/UI/Grayscale") );
				name.SetColor( new Color(_c, _c, _c) );
				time.SetColor( new Color(_c, _c, _c) );
			}
			
			_next_time = Time.time + 1.0f;
		}
		
		
		/// <summary>
		/// Restyles only when the state actually changes, so the per-second refresh does not
		/// reapply shaders each tick.
		/// </summary>
		void SetActiveState( bool act )
		{
			if( act_state == act ) return;
			
			act_state = act;
			if( act_state )
			{
				board.SetTexture( notifier_owner.tex_item_board[0] );
				icon.SetShader(Shader.Find("DSCommon/UI/Basic"));
				name.SetColor( new Color(0.2627451f, 0.2f, 0.1725490f) );
				time.SetColor( new Color(0.12549020f, 0.54901963f, 0.81960785f) );
			}
			else
			{
				float _c = 112.0f/255.0f;
				board.SetTexture( notifier_owner.tex_item_board[1] );
				icon.SetShader( Shader.Find("DSCommon/UI/Grayscale") );
				name.SetColor( new Color(_c, _c, _c) );
				time.SetColor( new Color(_c, _c, _c) );
			}
		}
		
		
		void RefreshRemainTime()
		{
			if( Time.time >= _next_time )
			{
				if( eventinfo.IsAvailable() )
				{
					time.SetText( eventinfo.GetRemainTimeText() );
					SetActiveState(true);
				}
				else if( eventinfo.IsRemainTerm() )
				{
					time.SetText( eventinfo.GetRemainTimeText() );
					SetActiveState(false);
				}
				else
				{
					// An ended guardian-enchant event also hides the enchant screen's point marker
					// if that screen is open.
					switch(eventinfo.event_type)
					{
					case DS_DEFINE.EVENT_ID.EVENT_GUARDIAN_ENCHANT:
						if (UI_GuardianEnchant.instance.gameObject.activeSelf == true)
						{
							UI_GuardianEnchant.instance.point_event.gameObject.SetActive(false);
						}
						break;
					}

					// eventinfo is cleared before removal so that Update stops refreshing this
					// row, which is then destroyed by RemoveItem.
					eventinfo = null;
					notifier_owner.RemoveItem(this);
				}
				
				_next_time = Time.time + 1.0f;
			}
		}
		
		
		public override void Update()
		{
			if( eventinfo != null )
				RefreshRemainTime();
		}
	}
}
