/*
 * Turns on swiping and collision and waits for the quest control to report the given quest as
 * complete. It then ends and unregisters itself.
 */
using UnityEngine;
using TelteLor;
using TelteLor.UI;
using GarriNex.Field;


namespace GarriNex.MainUI
{
	public class TA_WaitCompleteQuest : UI_Tutorial_Actor
	{
		int quest_id;

		public TA_WaitCompleteQuest(int q) {
			quest_id = q;
		}

		public override void Start() {
			base.Start();

			if (BgManager.instance != null)
				BgManager.instance.EnableSwipe(true);
			InputModule.enable_collision = true;

			UI_Quest.instance.GetQuestControl().SetTutorialCallback(this);
		}

		public override void Update() {
			base.Update();
			
		}

		/// <summary>
		/// Other quest ids are ignored, so the actor keeps waiting.
		/// </summary>
		public void OnCompleteQuest(int id) {
			if (id == quest_id) {
				EndActor();
			}
		}

		public override void End(bool last_actor) {
			base.End(last_actor);
			UI_Quest.instance.GetQuestControl().SetTutorialCallback(null);
		}
	}
}
