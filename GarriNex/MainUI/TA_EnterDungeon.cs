/*
 * Drives a tutorial that walks the player into a dungeon listed in the stage panel's event list.
 * Start resets the step counter, installs one of four per-frame step machines chosen by dungeon
 * type, and first points the tip at the move-to-event button; Update then calls that machine every
 * frame. Each machine waits for a UI condition, moves the tip to the next control, advances step,
 * and finally calls EndActor. The tips use desc_msg and desc_msg+1, so RefreshByTutorialData must
 * have set desc_msg before step 0 fires.
 */
using UnityEngine;

namespace GarriNex.MainUI
{
	public class TA_EnterDungeon : UI_Tutorial_Actor
	{
		public enum DungeonType
		{
			gold = 0,
			series = 1,
			treasure = 2,
			rune = 3,
		}

		/// <summary>
		/// Decides which step machine Start installs and, for rune, the text offset applied in
		/// RefreshByTutorialData.
		/// </summary>
		DungeonType duneon_tp;
		int event_type;

		/// <summary>
		/// Read only by the series flow, to pick one entry among those sharing event_type; the
		/// two-argument constructor leaves it 0.
		/// </summary>
		int event_id;
	
		int desc_msg;

		delegate void update_delegate();
		update_delegate updator = null;

		/// <summary>
		/// Index of the current stage in the active step machine; every machine only increments it
		/// and never moves back.
		/// </summary>
		int step = 0;

		public TA_EnterDungeon( DungeonType tp, int eventtp, int eventid )
		{
			duneon_tp = tp;
			event_type = eventtp;
			event_id = eventid;
		}

		public TA_EnterDungeon( DungeonType tp, int eventtp )
		{
			duneon_tp = tp;
			event_type = eventtp;
		}

		public override void RefreshByTutorialData(GarriNex.SandBox.RefTutorial.RefTutorial_Record tutorial_Data)
		{
			switch (duneon_tp)
			{
				case DungeonType.rune:
					// Rune tips are offset by 3 from the record's id: with string_ui_id 100, the
					// flow shows 103 and then 104.
					desc_msg = tutorial_Data.string_ui_id + 3;
					break;
				default:
					desc_msg = tutorial_Data.string_ui_id;
					break;
			}
		}

		public override void Start ()
		{
			base.Start ();

			step = 0;

			switch (duneon_tp)
			{
				case DungeonType.series:
					updator = series_star_upate;
					break;
				case DungeonType.gold:
					updator = gold_upate;
					break;
				case DungeonType.treasure:
					updator = treasure_upate;
					break;
				case DungeonType.rune:
					updator = rune_upate;
					break;
			}

			TelteLor.UI.ButtonControl btn = UI_MoveToEvent.instance.GetComponent<TelteLor.UI.ButtonControl>();
			ShowTipGuide( btn.col );
		}

		public override void Update ()
		{
			updator();
		}

		void gold_upate()
		{
			// Step 0 waits for the stage panel, opens the event list if needed and points at the
			// first event of event_type; step 1 waits for the list to close; step 2 waits for the
			// condition board and points at its try-count text; step 3 ends on the next touch
			// release.
			switch( step )
			{
				case 0:
					if( IsPopupPanel_Opened( UI_Stage_Normal.instance ) )
					{
						if( !UI_Stage_Normal.instance.ui_event.IsOpen() )
						{
							UI_Stage_Normal.instance.ui_event.Open();
						}

						UI_Stage_Event_Item target_item = UI_Stage_Normal.instance.ui_event.FindFirstEventItemByType( this.event_type );
						ShowTipGuide( desc_msg, target_item.col );

						step++;
					}
					break;
				case 1:
					if( !UI_Stage_Normal.instance.ui_event.IsOpen() )
					{
						HideTipGuide();
						step++;
					}
					break;
				case 2:
					if( UI_Stage_Normal.instance.stage_condition_board.gameObject.activeSelf )
					{
						ShowTipGuide( desc_msg+1, UI_Stage_Normal.instance.txt_condition_try_count.transform );
						step++;
					}
					break;
				case 3:
					if( TelteLor.InputModule.SingleTouchUp() != null )
					{
						HideTipGuide();
						EndActor();
					}
					break;
			}
		}

		void series_star_upate()
		{
			switch( step )
			{
				case 0:
					if( IsPopupPanel_Opened( UI_Stage_Normal.instance ) )
					{
						if( !UI_Stage_Normal.instance.ui_event.IsOpen() )
						{
							UI_Stage_Normal.instance.ui_event.Open();
						}

						UI_Stage_Event_Item target_item = null;
						// Several events may share event_type; the target is the one whose
						// event_ref_id equals event_id.
						UI_Stage_Event_Item[] arr = UI_Stage_Normal.instance.ui_event.FindFirstEventItemsByType( this.event_type );
						foreach( UI_Stage_Event_Item item in arr )
						{
							if( item.event_info.event_ref_id == this.event_id )
							{
								target_item = item;
								break;
							}
						}

						ShowTipGuide( desc_msg, target_item.col );

						step++;
					}
					break;
				case 1:
					if( !UI_Stage_Normal.instance.ui_event.IsOpen() )
					{
						HideTipGuide();
						step++;
					}
					break;
				case 2:
					if( UI_Stage_Normal.instance.stage_condition_board.gameObject.activeSelf )
					{
						ShowTipGuide( desc_msg+1, UI_Stage_Normal.instance.txt_condition_try_count.transform );
						step++;
					}
					break;
				case 3:
					if( TelteLor.InputModule.SingleTouchUp() != null )
					{
						HideTipGuide();
						EndActor();
					}
					break;
			}
		}

		void treasure_upate()
		{
			switch( step )
			{
				case 0:
					if ( IsPopupPanel_Opened( UI_Stage_Normal.instance ) )
					{
						if( !UI_Stage_Normal.instance.ui_event.IsOpen() )
						{
							UI_Stage_Normal.instance.ui_event.Open();
						}

						UI_Stage_Event_Item target_item = UI_Stage_Normal.instance.ui_event.FindTreasureDungeon();
						ShowTipGuide( desc_msg, target_item.col );

						step++;
					}
					break;
				case 1:
					if( !UI_Stage_Normal.instance.ui_event.IsOpen() )
					{
						// Once the list closes, the tip moves to the first stage item; if there is
						// none, the tutorial ends here instead of waiting for a touch.
						UI_Stage_Normal_ItemBase item = UI_Stage_Normal.instance.FindStageItemByIndex(0);
						if( item == null )
						{
							HideTipGuide();
							EndActor();
						}
						else
						{
							ShowTipGuide( desc_msg+1, item.transform );
							step++;
						}
					}
					break;
				case 2:
					if( TelteLor.InputModule.SingleTouchUp() != null )
					{
						HideTipGuide();
						EndActor();
					}
					break;
			}
		}
	

		void rune_upate()
		{
			switch( step )
			{
				case 0:
					if( IsPopupPanel_Opened( UI_Stage_Normal.instance ) )
					{
						if( !UI_Stage_Normal.instance.ui_event.IsOpen() )
						{
							UI_Stage_Normal.instance.ui_event.Open();
						}
						
						UI_Stage_Event_Item target_item = UI_Stage_Normal.instance.ui_event.FindFirstEventItemByType( this.event_type );
						ShowTipGuide( desc_msg, target_item.col );
						
						step++;
					}
					break;
				case 1:
					if( !UI_Stage_Normal.instance.ui_event.IsOpen() )
					{
						// Rune has no condition-board step: after the list closes, it points at
						// the map title and ends on the next touch.
						ShowTipGuide( desc_msg+1, UI_Stage_Normal.instance.map_title.transform );
						step++;
					}
					break;
				case 2:
					if( TelteLor.InputModule.SingleTouchUp() != null )
					{
						HideTipGuide();
						EndActor();
					}
					break;
			}
		}
	}
}
