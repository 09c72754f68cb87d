/*
 * Starts the house transition and shows a side message. On the first touch release it unlocks
 * swiping only toward the Square section, and it ends once the player reaches that section.
 */
using UnityEngine;
using TelteLor;
using TelteLor.UI;
using GarriNex.Field;
using GarriNex.SandBox;


namespace GarriNex.MainUI
{
	public class TA_StartInHouse : UI_Tutorial_Actor
	{
		int message_id;
		int step;
		SectionPos cur_pos;
		SectionPos tar_pos;

		public TA_StartInHouse(int msgid) {
			message_id = msgid;
		}

		public override void Start() {
			base.Start();

			BgManager.instance.Start_Transition(BgManager.Step.House);
			step = 0;
		}

		public override void Update() {
			switch(step) {
				case 0:
					ShowSideMessage(message_id, 0);
					++step;
					break;

				case 1:
					if (InputModule.SingleTouchUp() != null) {
						HideSideMessage();

						cur_pos = BgManager.instance.GetSwipeSectionPos();
						tar_pos = SectionPos.Square;
						// SectionPos values compare by their order. A current section above Square
						// locks swiping to -1, otherwise to 1, and the swipe effect uses the same
						// test for its direction.
						if (cur_pos > tar_pos) {
							BgManager.instance.LockSwipeDir(-1);
						}
						else {
							BgManager.instance.LockSwipeDir(1);
						}
						BgManager.instance.EnableSwipe(true);
						ShowSwipeEffect(cur_pos > tar_pos);
						step++;
					}
					break;
				
				case 2:
					if (BgManager.instance.GetSwipeSectionPos() == tar_pos) {
						EndActor();
					}
					break;
			}
		}

		/// <summary>
		/// Removes the swipe effect and swipe message shown while the player swipes.
		/// </summary>
		public override void End(bool last_actor)
		{
			base.End(last_actor);

			HideSwipeEffect();
			HideSwipeMessage();
		}
	}
}
