/*
 * Runs one of two skill point flows, picked by DescType: desc_first_skill uses steps 0 to 5 and
 * desc_add_Skill uses steps 100 to 106. Each flow waits for the skill box, a touch after the
 * remaining point tip, the chosen slot, the add-point button and the confirm popup.
 * OnAddPointFinished, reached through the confirm callback registered in Start, advances from the
 * waiting steps 4 and 104. Both flows end at step -1, whose default case ends the actor once the
 * camera stops.
 */
using UnityEngine;
using TelteLor;
using TelteLor.UI;
using GarriNex.Field;
using GarriNex.SandBox;


namespace GarriNex.MainUI
{
	public class TA_TrainingSkillV2 : UI_Tutorial_Actor
	{
		public enum DescType
		{
			desc_first_skill,
			desc_add_Skill
		};
		int desc_msg;		
		int	 step;
		DescType desc_type;
		int skill_index;
		PcSkillActive skill_active;
		int skill_target_ref_id;
		UI_Training_Skill_Item target_skill_slot;

		/// <summary>
		/// skill_index picks the slot through FindIndexedSkillSlot. msg is shown at the remaining
		/// point text, and the add flow also shows msg + 1 after the point is spent.
		/// </summary>
		public TA_TrainingSkillV2(DescType type, int msg, int index) {
			desc_type = type;
			desc_msg = msg;
			skill_index = index;
		}

		public override int GetStartOffset() {
			return -1;
		}
		
		public override void Start() {
			base.Start();

			// Enabling col_trainning after RefreshColliderState keeps it on whatever the refresh
			// set.
			BgManager.instance.RefreshColliderState();
			BgManager.instance.col_trainning.enabled = true;

			PlayerCharacter ch_data = GarriNexSandBox.instance.GetGameUserInfo().GetCurCharacter();
			// With no passive point the actor ends before registering any callback, and unlike
			// TA_TrainingSkill it does not force a swipe.
			if (ch_data.PassiveSkillPoint <= 0) {
				Debug.LogError("remain skill point is 0");
				EndActor();
				return;
			}

			switch (desc_type)
			{
			case DescType.desc_add_Skill:
				step = 100;
				ShowTipGuide(BgManager.instance.training_info.col);
				break;
			case DescType.desc_first_skill:
			default:
				step = 0;
				ShowTipGuide(BgManager.instance.training_info.col);
				break;
			}
			UI_SkillBox.instance.traning_confirm.SetTutorialCallback(this);
		}

		public override void Update() {
			base.Update();

			switch(step)
			{
			case 0:	// UI_SkillBox 떴는지 체크하고 remain
				if (IsPopupPanel_Opened(UI_SkillBox.instance)) {
					ShowTipGuide(desc_msg, UI_SkillBox.instance.remain_point.transform);
					step = 1;
				}
				break;
			case 1: // remain 클릭하는지 체크
				// Any touch advances this step; the touched object is not checked.
				if (InputModule.SingleTouchDown() != null) {
					step = 2;
					target_skill_slot = UI_SkillBox.instance.FindIndexedSkillSlot(skill_index);
					ShowTipGuide(target_skill_slot.col);
				}
				break;
			case 2:	// 스킬 아이템 클릭 하는지 체크
				if (UI_SkillBox.instance.skill.GetSelectedSkillSlot() == target_skill_slot) {
					step ++;
					if (VersionConfig.IsPatchApplied("renewal_guardian_ui")) {
						ShowTipGuide(UI_SkillBox.instance.skill.desc.btn_add_point2.col);
					}
					else {
						ShowTipGuide(UI_SkillBox.instance.skill.desc.btn_add_point.col);
					}
				}
				break;
			case 3:	// skill 투자확인창 체크
				if (IsPopupPanel_Opened(UI_SkillBox.instance.traning_confirm)) {
					step ++;
					ShowTipGuide(UI_SkillBox.instance.traning_confirm.btn_ok.col);
				}
				break;
			case 4:	// OnAddPointFinished 에서 다음으로 이동
				break;
			case 5:	// swipe로 돌아가는지 체크
				if (!UI_SkillBox.instance.gameObject.activeSelf && BgManager.instance.GetStep() == BgManager.Step.Swipe) {
					HideTipGuide();
					BgManager.instance.ForceSwipe(SectionPos.Square);
					step = -1;
				}
				break;
				
			case 100: // UI_SkillBox 떴는지 체크하고 remain 떠야됨
				if (IsPopupPanel_Opened(UI_SkillBox.instance)) {
					step++;
					ShowTipGuide(desc_msg, UI_SkillBox.instance.remain_point.transform);
				}
				break;
			case 101: // remain 클릭하는지 체크
				if (InputModule.SingleTouchDown() != null) {
					step++;
					target_skill_slot = UI_SkillBox.instance.FindIndexedSkillSlot(skill_index);
					ShowTipGuide(target_skill_slot.col);
				}
				break;
			case 102:	// 스킬 아이템 클릭 하는지 체크
				if (UI_SkillBox.instance.skill.GetSelectedSkillSlot() == target_skill_slot) {
					step ++;
					if (VersionConfig.IsPatchApplied("renewal_guardian_ui")) {
						ShowTipGuide(UI_SkillBox.instance.skill.desc.btn_add_point2.col);
					}
					else {
						ShowTipGuide(UI_SkillBox.instance.skill.desc.btn_add_point.col);
					}			
				}
				break;
			case 103:	// skill 투자확인창 체크
				if (IsPopupPanel_Opened(UI_SkillBox.instance.traning_confirm)) {
					step ++;
					ShowTipGuide(UI_SkillBox.instance.traning_confirm.btn_ok.col);
				}
				break;
			case 104:	// OnAddPointFinished 에서 다음으로 이동
				break;
		
			// Turns collision on and clears col_filters so taps are no longer limited. Step 106
			// turns collision off again once the player is back on the swipe screen.
			case 105: // 클릭 체크
				if (InputModule.SingleTouchDown() != null) {
					HideTipGuide();	
					InputModule.enable_collision = true;
					InputModule.col_filters = null;
					step = 106;
				}
				break;
			
			case 106: // swipe로 돌아가는지 체크
				if (!UI_SkillBox.instance.gameObject.activeSelf && BgManager.instance.GetStep() == BgManager.Step.Swipe) {
					InputModule.enable_collision = false;
					HideTipGuide();
					BgManager.instance.ForceSwipe(SectionPos.Square);
					step = -1;
				}
			break;
				
			default:	// Swipe가 끝날때까지 기다림
				if (BgManager.instance.main_camera.IsUpdateTransformEnded()) {
					EndActor();
				}
				break;
			}			
		}

		/// <summary>
		/// Ignored while the tutorial UI is hidden, and a result of 0 only hides the tip. Otherwise
		/// step 4 points at the close button, and step 104 shows message desc_msg + 1 at the
		/// remaining point text (desc_msg 500 shows 501). The step then rises by one, 4 to 5 or 104
		/// to 105, and the callback is dropped.
		/// </summary>
		public void OnAddPointFinished(int s) {
			if (UI_Tutorial.instance.gameObject.activeSelf == false)
				return;

			if (s == 0) {
				HideTipGuide();
				return;
			}
			switch(step)
			{
			case 4:
				ShowTipGuide(UI_SkillBox.instance.btn_close.col);
				break;
			case 104:
				ShowTipGuide(desc_msg+1, UI_SkillBox.instance.remain_point.transform);
				break;
			}
			step ++;
			UI_SkillBox.instance.traning_confirm.SetTutorialCallback((TA_TrainingSkillV2)null);
		}
	}
}
