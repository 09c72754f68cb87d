/*
 * Guides the player from the world button to one map stage and into the field, finishing once the
 * field's skill-selection popup is open. Start looks the stage up by season, floor and stage,
 * turns off deselection in the stage panel and clears the auto-battle and 2x-speed preferences;
 * End turns deselection back on. Every Update runs one of two step machines, chosen by whether the
 * guardian UI patch is applied: the older one goes through the friend guardian popup, the newer
 * one through deck selection. Both share the step counter and the target stage item found at step
 * 0.
 */
using UnityEngine;
using GarriNex.SandBox;

namespace GarriNex.MainUI
{
	public class TA_EnterMap : UI_Tutorial_Actor
	{
		int msg_1;
		int msg_2;
		int msg_3;
		int msg_4;
		
		int msg_5;
		int msg_6;
		int msg_7;
		int msg_8;
		int msg_9;
		int msg_10;
		int msg_11;

		int season;
		int floor;
		int stage;

		int step = 0;

		GarriNex.SandBox.RefMap.RefMap_Record ref_map;

		UI_Stage_Normal_ItemBase target_item;

		/// <summary>
		/// Sets only msg_1 to msg_4; msg_5 to msg_11 keep their default of 0.
		/// </summary>
		public TA_EnterMap( int id1, int id2, int id3, int id4, int ss, int fl, int st)
		{
			msg_1 = id1;
			msg_2 = id2;
			msg_3 = id3;
			msg_4 = id4;

			season = ss;
			floor = fl;
			stage = st;
		}

		/// <summary>
		/// msg_ids needs at least 11 entries; index 0 maps to msg_1 and index 10 to msg_11.
		/// </summary>
		public TA_EnterMap( int[] msg_ids, int ss, int fl, int st)
		{
			msg_1 = msg_ids[0];
			msg_2 = msg_ids[1];
			msg_3 = msg_ids[2];
			msg_4 = msg_ids[3];
			
			msg_5 = msg_ids[4];
			msg_6 = msg_ids[5];
			msg_7 = msg_ids[6];
			msg_8 = msg_ids[7];
			msg_9 = msg_ids[8];
			msg_10 = msg_ids[9];
			msg_11 = msg_ids[10];
	

			season = ss;
			floor = fl;
			stage = st;
		}

		public override void Start ()
		{
			base.Start ();

			ref_map = GarriNex.SandBox.RefMap.GetInstance().GetMap( season, floor, stage );
			// With no matching map there is no stage to point at, so the actor ends before
			// deselection or the battle preferences are touched.
			if (ref_map == null)
			{
				Debug.LogError("can't find map " + season + ":" + floor + ":" + stage );
				EndActor();
				return;
			}

			ShowTipGuide( msg_1, UI_MoveToWorld.instance.btn.col );
			step = 0;

			// Stops the player from deselecting the highlighted stage while the tutorial runs.
			UI_Stage_Normal.instance.EnableDeselect( false );

			PlayerPrefs.SetInt("battle_auto", 0 );
			PlayerPrefs.SetInt("battle_spped_2x", 0);
		}

		public override void Update ()
		{
			base.Update ();

			if( VersionConfig.IsPatchApplied( "renewal_guardian_ui" ) )
			{
				_updateV2();
			}
			else
			{
				_update();
			}
		}

		void _update()
		{
			if( step == 0 ) 
			{
				if ( IsPopupPanel_Opened( UI_Stage_Normal.instance ) )
				{
					step = 1;

					UI_Stage_Normal_ItemBase target_item = UI_Stage_Normal.instance.FindStageItem( ref_map.ref_id );
					if( target_item == null)
					{
						Debug.LogError("can't find stage item" );
						EndActor();
						return;
					}

					this.target_item = target_item;
					ShowTipGuide( msg_2, target_item.col );
				}
			}
			else if( step == 1 ) 
			{
				// Compared by reference with the item found in step 0, so only selecting that
				// exact stage item advances.
				if( UI_Stage_Normal.instance.GetSelectedItem() == this.target_item )
				{
					step = 2;

					ShowTipGuide( msg_3, target_item.col );
				}
			}
			else if( step == 2 ) 
			{
				if ( IsPopupPanel_Opened( UI_Select_Friend_Guardian.instance ) )
				{
					step = 3;
					ShowTipGuide( msg_4, UI_Select_Friend_Guardian.instance.btn_enter.col );
				}
			}
			else if( step == 3 ) 
			{
				// Once the field entry object exists, the stage has been entered and the tip is
				// hidden.
				if( EnterToField.instance != null )
				{
					HideTipGuide();
					step = 4;
				}
			}
			else if( step == 4 ) 
			{
				if( GarriNex.Field.UI_SelectSkill.instance != null && IsPopupPanel_Opened( GarriNex.Field.UI_SelectSkill.instance ) ) 
				{
					EndActor();
				}
			}
		}

		void _updateV2()
		{
			
			// Step 0 matches the older flow. The deck-select screen is then walked slot by slot:
			// slot 0 gets a skill (steps 2-3), slots 2, 3 and 4 each get a guardian (steps 4-9),
			// and step 10 waits on entry. A slot that is already filled, or no selectable
			// guardian, jumps straight to step 10.
			if( step == 0 ) 
			{
				if ( IsPopupPanel_Opened( UI_Stage_Normal.instance ) )
				{
					step = 1;
					
					UI_Stage_Normal_ItemBase target_item = UI_Stage_Normal.instance.FindStageItem( ref_map.ref_id );
					if( target_item == null)
					{
						Debug.LogError("can't find stage item" );
						EndActor();
						return;
					}
					
					this.target_item = target_item;
					ShowTipGuide( msg_2, target_item.col );
				}
			}
			else if( step == 1 ) 
			{
				if ( IsPopupPanel_Opened( UI_Stage_Deck_Select.instance ) )
				{
					// If slot 0 already holds an active skill, all skill and guardian steps are
					// skipped.
					if( UI_Stage_Deck_Select.instance.my_deck.decks[0].GetSkillActive() == null )
					{
						step = 2;
						ShowTipGuide( msg_4, UI_Stage_Deck_Select.instance.my_deck.decks[0].col );
					}
					else
					{
						ShowTipGuide( msg_11, UI_Stage_Deck_Select.instance.btn_enter.btn.col );
						step = 10;
					}
				}
			}
			else if( step == 2 ) 
			{
				if( UI_Stage_Deck_Select.instance.my_deck.selected == UI_Stage_Deck_Select.instance.my_deck.decks[0] )
				{
					ShowTipGuide( msg_5, UI_Stage_Deck_Select.instance.skill_list.items[0].col );
					step = 3;
				}
			}
			else if( step == 3 ) 
			{
				// Advances once the currently selected slot is no longer empty.
				if( UI_Stage_Deck_Select.instance.my_deck.selected.IsEmpty() == false )
				{
					ShowTipGuide( msg_6, UI_Stage_Deck_Select.instance.my_deck.decks[2].col );
					step = 4;
				}
			}
			else if( step == 4 ) 
			{
				if( UI_Stage_Deck_Select.instance.my_deck.selected == UI_Stage_Deck_Select.instance.my_deck.decks[2] )
				{					
					UI_SelectDeck_Item item = UI_Stage_Deck_Select.instance.guardian_list.FindFirstSelectableItem();
					if( item != null )
					{
						ShowTipGuide( msg_7, item.col );
						step = 5;
					}
					else
					{
						ShowTipGuide( msg_11, UI_Stage_Deck_Select.instance.btn_enter.btn.col );
						step = 10;
					}
				}
			}
			else if( step == 5 ) 
			{
				if( UI_Stage_Deck_Select.instance.my_deck.selected.IsEmpty() == false )
				{
					// Slots 3 and 4 may already hold guardians. With only slot 4 filled, the tip
					// goes to slot 3 (step 6); with slot 3 filled and 4 empty, it goes to slot 4
					// (step 8); with both filled, it goes to the enter button.
					if( UI_Stage_Deck_Select.instance.my_deck.decks[3].GetGuardian() == null )
					{
						ShowTipGuide( msg_8, UI_Stage_Deck_Select.instance.my_deck.decks[3].col );
						step = 6;
					}
					else {
						
						if( UI_Stage_Deck_Select.instance.my_deck.decks[4].GetGuardian() == null )
						{
							ShowTipGuide( msg_10, UI_Stage_Deck_Select.instance.my_deck.decks[4].col );
							step = 8;
						}
						else
						{
							ShowTipGuide( msg_11, UI_Stage_Deck_Select.instance.btn_enter.btn.col );
							step = 10;
						}
					}
				}
			}
			else if( step == 6 ) 
			{
				if( UI_Stage_Deck_Select.instance.my_deck.selected == UI_Stage_Deck_Select.instance.my_deck.decks[3] )
				{					
					UI_SelectDeck_Item item = UI_Stage_Deck_Select.instance.guardian_list.FindFirstSelectableItem();
					if( item != null )
					{
						ShowTipGuide( msg_9, item.col );
						step = 7;
					}
					else
					{
						ShowTipGuide( msg_11, UI_Stage_Deck_Select.instance.btn_enter.btn.col );
						step = 10;
					}
				}
			}
			else if ( step == 7)
			{
				if( UI_Stage_Deck_Select.instance.my_deck.selected.IsEmpty() == false )
				{
					ShowTipGuide( msg_10, UI_Stage_Deck_Select.instance.my_deck.decks[4].col );
					step = 8;
				}
			}
			else if( step == 8 )
			{
				if( UI_Stage_Deck_Select.instance.my_deck.selected == UI_Stage_Deck_Select.instance.my_deck.decks[4] )
				{
					UI_SelectDeck_Item item = UI_Stage_Deck_Select.instance.guardian_list.FindFirstSelectableItem();
					if( item != null )
					{
						ShowTipGuide( msg_11, item.col );
						step = 9;
					}
					else
					{
						ShowTipGuide( msg_11, UI_Stage_Deck_Select.instance.btn_enter.btn.col );
						step = 10;
					}
				}
			}
			else if( step == 9 )
			{
				if( UI_Stage_Deck_Select.instance.my_deck.selected.IsEmpty() == false )
				{
					ShowTipGuide( msg_11, UI_Stage_Deck_Select.instance.btn_enter.btn.col );
					step = 10;
				}
			}
			else if( step == 10 ) 
			{
				if( EnterToField.instance != null )
				{
					HideTipGuide();
					step = 11;
				}
			}
			else if( step == 11 ) 
			{
				// Same ending as the older flow: the actor finishes only once the field's
				// skill-selection popup is open.
				if( GarriNex.Field.UI_SelectSkill.instance != null && IsPopupPanel_Opened( GarriNex.Field.UI_SelectSkill.instance ) ) 
				{
					EndActor();
				}
			}
		}

		public override void End ( bool last_actor)
		{
			base.End( last_actor );

			// Undoes the EnableDeselect(false) from Start.
			UI_Stage_Normal.instance.EnableDeselect( true );
		}
	}
}
