/*
 * Guides the player by polling in Update. Start points at the world button. Step 0 waits for the
 * stage list and points at the stage found through RefMap. Step 1 waits for deck select and points
 * at its enter button. Step 2 waits for the field load to begin. Step 3 ends the actor when skill
 * select opens. swipe_desc skips all of this: it shows a swipe hint, enables background swiping,
 * and ends on the next single touch release.
 */
using UnityEngine;
using GarriNex.SandBox;

namespace GarriNex.MainUI
{
	// Tutorial actor: from the world button through one stage and the deck screen into the field.
	public class TA_EnterMapV2 : UI_Tutorial_Actor
	{
		public enum DescType
		{
			first_enter,
			enter_first_skill,
			enter_second_skill,
			enter_with_two_guardian_and_fixed_reward,
			desc_leader,
			desc_trophy_third_guardian,
			strong_star,
			strong_sun,
			swipe_desc,
		}

		DescType desc_type;
		int msg_id;
		int season;
		int floor;
		int stage;

		int step = 0;

		RefMap.RefMap_Record ref_map;
		UI_Stage_Normal_ItemBase target_item;

		public TA_EnterMapV2(DescType type, int msg, int ss, int fl, int st)
		{
			desc_type = type;
			msg_id = msg;
			season = ss;
			floor = fl;
			stage = st;
		}

		public override void Start()
		{
			base.Start();
			// Reset so the guide always begins from the world button.
			step = 0;

			if (desc_type == DescType.swipe_desc)
			{
				if (msg_id != 0) { ShowSwipeMessage(msg_id); }
				ShowSwipeEffect(true);
				BgManager.instance.EnableSwipe(true);
				return;
			}

			ref_map = RefMap.GetInstance().GetMap(season, floor, stage);
			// Without the map record there is no stage to point at, so the actor ends at once.
			if (ref_map == null)
			{
				Debug.LogError("can't find map " + season + ":" + floor + ":" + stage);
				EndActor();
				return;
			}

			ShowTipGuide(msg_id, UI_MoveToWorld.instance.btn.col);
			// Stage deselect stays off for the whole guide and is turned back on in End. The
			// swipe_desc path never changes it.
			UI_Stage_Normal.instance.EnableDeselect(false);
		}

		public override void Update()
		{
			base.Update();

			if (desc_type == DescType.swipe_desc)
			{
				// Any single touch release ends this mode.
				if (TelteLor.InputModule.SingleTouchUp() != null) { EndActor(); }
				return;
			}

			if (step == 0)
			{
				if (IsPopupPanel_Opened(UI_Stage_Normal.instance))
				{
					step = 1;
					target_item = UI_Stage_Normal.instance.FindStageItem(ref_map.ref_id);
					// The stage from RefMap must be in the open list, or the actor ends here.
					if (target_item == null)
					{
						Debug.LogError("can't find stage item");
						EndActor();
						return;
					}
					ShowTipGuide(target_item.col);
				}
			}
			else if (step == 1)
			{
				if (IsPopupPanel_Opened(UI_Stage_Deck_Select.instance))
				{
					step = 2;
					ShowTipGuide(UI_Stage_Deck_Select.instance.btn_enter.btn.col);
				}
			}
			else if (step == 2)
			{
				// EnterToField exists once the field load began.
				if (EnterToField.instance != null)
				{
					HideTipGuide();
					step = 3;
				}
			}
			else if (step == 3)
			{
				// The panel's instance is null-checked first, as it may not be set yet.
				if (GarriNex.Field.UI_SelectSkill.instance != null && IsPopupPanel_Opened(GarriNex.Field.UI_SelectSkill.instance))
				{
					EndActor();
				}
			}
		}

		public override void End(bool last_actor)
		{
			base.End(last_actor);

			if (desc_type == DescType.swipe_desc)
			{
				HideSwipeEffect();
				// Hides the message only when Start showed one, matching the same msg_id check
				// there.
				if (msg_id != 0) { HideSwipeMessage(); }
				return;
			}
			UI_Stage_Normal.instance.EnableDeselect(true);
		}
	}
}
