/*
 * Walks the player into the special dungeon with a step counter. Start shows the event-move button
 * and points at it. Update then waits in turn for the stage panel, a touch and the condition
 * board, moving the tip to the help button, an active event item and the try-count text. Step -1
 * falls to the default case, which ends the actor on the next Update.
 */
using UnityEngine;
using TelteLor;
using TelteLor.UI;
using GarriNex.Field;
using GarriNex.SandBox;


namespace GarriNex.MainUI
{
	public class TA_SpecialDungeon : UI_Tutorial_Actor
	{
		int[] desc_msgs;
		int step;

		/// <summary>
		/// desc_msgs needs at least three entries, because steps 0, 1 and 2 read indexes 0, 1 and
		/// 2.
		/// </summary>
		public TA_SpecialDungeon(int[] msgs) {
			desc_msgs = msgs;
		}

		public override void Start() {
			base.Start();

			UI_MoveToEvent.instance.Show();
			ButtonControl btn_event = UI_MoveToEvent.instance.gameObject.GetComponent<ButtonControl>();
			// Without a ButtonControl there is no collider to point at, so step -1 makes the next
			// Update end the actor.
			if (btn_event == null) {
				step = -1;
				return;
			}
			ShowTipGuide(btn_event.col);
			step = 0;
		}

		public override void Update() {
			base.Update();

			switch(step) {
				case 0:
					if (IsPopupPanel_Opened(UI_Stage_Normal.instance)) {
						ShowTipGuide(desc_msgs[0], UI_Stage_Normal.instance.ui_event.btn_help.transform);
						step = 1;
					}
					break;

				case 1:
					if (InputModule.SingleTouchDown() != null) {
						UI_Stage_Event_Item event_item = UI_Stage_Normal.instance.ui_event.FindActivedEventItem(new int[]{111,112,113});
						// 스페셜던전 보이지 않으면 튜토리얼 KO
						if (event_item == null) {
							HideTipGuide();
							EndActor();
							return;
						}
						ShowTipGuide(desc_msgs[1], event_item.col);
						step = 2;
					}
					break;
					
				case 2:
					if (UI_Stage_Normal.instance.stage_condition_board.gameObject.activeSelf) {
						ShowTipGuide(desc_msgs[2], UI_Stage_Normal.instance.txt_condition_try_count.transform);
						step = 3;
					}
					break;

				case 3:
					if (InputModule.SingleTouchDown() != null) {
						HideTipGuide();
						step = -1;
					}
					break;

				default:
					EndActor();
					break;
			}
		}
	}
}
