/*
 * Guides spending one passive skill point. Start requires a remaining point and registers this
 * actor with the training confirm popup. Update follows the skill box opening, the selection of
 * the slot at index 1, the add-point button and the confirm popup. OnAddPointFinished, reached
 * through that registration, moves past the confirm. The last steps wait for the box to close,
 * swipe to Square and wait for the camera.
 */
using UnityEngine;
using TelteLor;
using TelteLor.UI;
using GarriNex.Field;
using GarriNex.SandBox;


namespace GarriNex.MainUI
{
	public class TA_TrainingSkill : UI_Tutorial_Actor
	{
		int msg_1, msg_2, msg_3, msg_4, msg_5;
		int step;
		PcSkillActive skill_active;
		int skill_target_ref_id;
		UI_Training_Skill_Item target_skill_slot;

		public TA_TrainingSkill(int id1, int id2, int id3, int id4, int id5) {
			msg_1 = id1;
			msg_2 = id2;
			msg_3 = id3;
			msg_4 = id4;
			msg_5 = id5;
		}

		public override void Start() {
			base.Start();

			PlayerCharacter ch_data = GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter();
			// With no point left there is nothing to train, so the tutorial returns to Square and
			// ends without showing a tip.
			if (ch_data.PassiveSkillPoint <= 0) {
				Debug.LogError("remain skill point is 0");
				BgManager.instance.ForceSwipe(SectionPos.Square);
				EndActor();
				return;
			}

			step = 0;
			ShowTipGuide(msg_1, BgManager.instance.training_info.col);
			UI_SkillBox.instance.traning_confirm.SetTutorialCallback(this);
		}

		public override void Update() {
			base.Update();

			if (step == 0) {
				if (IsPopupPanel_Opened(UI_SkillBox.instance)) {
					step = 1;

					target_skill_slot = UI_SkillBox.instance.FindIndexedSkillSlot(1);
					ShowTipGuide(msg_2, target_skill_slot.col);
				}
			}

			else if (step == 1) {
				if (UI_SkillBox.instance.skill.GetSelectedSkillSlot() == target_skill_slot) {
					step = 2;
					// The renewal_guardian_ui patch decides which of the two add-point buttons
					// gets the tip.
					if (VersionConfig.IsPatchApplied("renewal_guardian_ui")) {
						ShowTipGuide(msg_3, UI_SkillBox.instance.skill.desc.btn_add_point2.col);
					}
					else {
						ShowTipGuide(msg_3, UI_SkillBox.instance.skill.desc.btn_add_point.col);
					}
				}
			}

			else if (step == 2) {
				if (IsPopupPanel_Opened(UI_SkillBox.instance.traning_confirm)) {
					step = 3;
					ShowTipGuide(msg_4, UI_SkillBox.instance.traning_confirm.btn_ok.col);
				}
			}

			// OnAddPointFinished 에서 다음으로 이동
			else if (step == 3) {

			}

			else if (step == 4) {
				if (!UI_SkillBox.instance.gameObject.activeSelf && BgManager.instance.GetStep() == BgManager.Step.Swipe) {
					HideTipGuide();
					BgManager.instance.ForceSwipe(SectionPos.Square);
					step = 5;
				}
			}

			// Swipe가 끝날때까지 기다림
			else if (step == 5) {
				if (BgManager.instance.main_camera.IsUpdateTransformEnded()) {
					EndActor();
				}
			}
		}

		public void OnAddPointFinished(int s) {
			if (UI_Tutorial.instance.gameObject.activeSelf == false)
				return;

			// A result of 0 hides the tip and keeps step 3. Other values advance to step 4 and
			// unregister the callback.
			if (s == 0) {
				HideTipGuide();
				return;
			}
			
			step = 4;
			ShowTipGuide(msg_5, UI_SkillBox.instance.btn_close.col);
			UI_SkillBox.instance.traning_confirm.SetTutorialCallback((TA_TrainingSkill)null);
		}
	}
}
