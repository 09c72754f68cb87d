/*
 * Moves the background to a target section. The one-argument form forces the swipe and ends at
 * once. The other form shows an optional message and effect, allows swiping only toward the
 * target, and ends after the scroll reaches the target and the camera stops.
 */
using UnityEngine;
using TelteLor;


namespace GarriNex.MainUI
{
	public class TA_SwipeTo : UI_Tutorial_Actor
	{
		int msg_id;
		SectionPos target_section;
		int step;
		int section;
		bool immediate;

		public TA_SwipeTo(SectionPos ts) {
			target_section = ts;
			immediate = true;
		}
		public TA_SwipeTo(int msgid, SectionPos ts, int section_index) {
			msg_id = msgid;
			target_section = ts;
			section = section_index;
			immediate = false;
		}

		public override void Start() {
			base.Start();

			if (immediate) {
				if (target_section != BgManager.instance.GetSwipeSectionPos())
					BgManager.instance.ForceSwipe(target_section);
				EndActor();
				return;
			}

			if (msg_id != 0) {
				ShowSwipeMessage(msg_id);
			}
			
			SectionPos cur_pos = BgManager.instance.GetSwipeSectionPos();
			ShowSwipeEffect(cur_pos > target_section);

			// With the renewal_guardian_ui patch and a section index above 1, swipable_path_max
			// grows to at least that index; for example, max 2 and section 4 gives 4.
			if (GarriNex.SandBox.VersionConfig.IsPatchApplied("renewal_guardian_ui")) {
				if (1 < section)
					BgManager.instance.swipable_path_max = Mathf.Max(BgManager.instance.swipable_path_max, section);
				else
					BgManager.instance.swipable_path_min = Mathf.Min(0, section);
			}
			BgManager.instance.EnableSwipe(true);
			if (cur_pos > target_section) {
				BgManager.instance.LockSwipeDir(-1);
			}
			else {
				BgManager.instance.LockSwipeDir(1);
			}
			
			step = 0;
		}

		public override void Update() {
			base.Update();

			if (step == 0) {
				if ((int)target_section == BgManager.instance.GetSwipeScrollPos()) {
					step = 1;
					// Swiping is turned off as soon as the target is reached, so the player cannot
					// scroll past it while the camera settles.
					BgManager.instance.EnableSwipe(false);
				}
			}
			else if (step == 1) {
				if ((int)target_section == BgManager.instance.GetSwipeScrollPos() &&
					BgManager.instance.main_camera.IsUpdateTransformEnded()) {
					EndActor();
				}
			}
		}
		public override void End(bool last_actor)
		{
			base.End(last_actor);

			HideSwipeMessage();
			HideSwipeEffect();
			BgManager.instance.LockSwipeDir(0);
		}
	}
}
