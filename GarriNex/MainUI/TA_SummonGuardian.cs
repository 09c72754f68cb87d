/*
 * Guides a first guardian summon. Start checks the inventory for any of five summon stone types,
 * points at the guardian collider and registers this actor as the guardian box's tutorial
 * callback. Update waits for the box to open, for the stone slot to be selected and, after the
 * summon, for the box to close. OnSummonFinished is called through that callback and moves past
 * the summon itself. With no stone, or no stone slot, the tutorial swipes back to Square and ends
 * early.
 */
using UnityEngine;
using TelteLor;
using TelteLor.UI;
using GarriNex.Field;
using GarriNex.SandBox;


namespace GarriNex.MainUI
{
	public class TA_SummonGuardian : UI_Tutorial_Actor
	{
		int msg_1, msg_2, msg_3, msg_4, msg_5, msg_6;
		int step;
		UI_Guardian_Item target_slot;

		/// <summary>
		/// This form leaves msg_5 and msg_6 at 0; only the six-argument form sets msg_6, which
		/// OnLeaderSetFinished shows.
		/// </summary>
		public TA_SummonGuardian(int id1, int id2, int id3, int id4) {
			msg_1 = id1;
			msg_2 = id2;
			msg_3 = id3;
			msg_4 = id4;
		}
		public TA_SummonGuardian(int id1, int id2, int id3, int id4, int id5, int id6) {
			msg_1 = id1; msg_2 = id2; msg_3 = id3; msg_4 = id4; msg_5 = id5; msg_6 =id6;
		}

		public override void Start() {
			base.Start();

			PlayerCharacter ch_data = MainControl.instance.GetCharModel().char_data;
			var stone_type_list = new System.Collections.Generic.List<short>();
			stone_type_list.Add((short)ItemType.SummonStoneTrainee);
			stone_type_list.Add((short)ItemType.SummonStoneD);
			stone_type_list.Add((short)ItemType.SummonStoneC);
			stone_type_list.Add((short)ItemType.SummonStoneEliteD);
			stone_type_list.Add((short)ItemType.SummonStoneEliteC);
			GameItem[] stones = ch_data.GetInventory().GetItemListByType(stone_type_list);
			// 확률적으로 소환석을 하나도 못 구해서 튜토리얼 강제 끝냄
			if (stones == null || stones.Length <= 0) {
				BgManager.instance.ForceSwipe(SectionPos.Square);
				Debug.LogError("can't find summone stone");
				EndActor();
				return;
			}

			step = 0;
			ShowTipGuide(msg_1, BgManager.instance.col_guardian);
			UI_GuardianBox.instance.SetTutorialCallback(this);
		}

		public override void Update() {
			base.Update();
			
			switch(step) {
				case 0:
					if (IsPopupPanel_Opened(UI_GuardianBox.instance)) {
						target_slot = UI_GuardianBox.instance.guardian.FindFirstGuardianSummonStone();
						// 첫 가디언 열기 강제 취소
						if (target_slot == null) {
							BgManager.instance.ForceSwipe(SectionPos.Square);
							Debug.LogError("can't find summon stone slot");
							EndActor();
							return;
						}
						
						step = 1;
						ShowTipGuide(msg_2, target_slot.col);
					}
					break;

				case 1:
					// Slots are compared by reference, so only the exact slot found in step 0
					// moves the tip on to the summon button.
					if (UI_GuardianBox.instance.guardian.GetSelectedGuardianSlot() == target_slot) {
						step = 2;
						ShowTipGuide(msg_3, UI_GuardianBox.instance.btn_summon.col);
					}
					break;


				// OnSummonFinished에서 다음으로 이동
				case 2:
					break;

				case 3:
					// Waits until the box is hidden and the background is back in its Swipe step,
					// then forces the camera to Square.
					if (!UI_GuardianBox.instance.gameObject.activeSelf && BgManager.instance.GetStep() == BgManager.Step.Swipe) {
						step = 4;
						HideTipGuide();
						BgManager.instance.ForceSwipe(SectionPos.Square);
					}
					break;

				// Swipe가 끝날때까지 기다림
				case 4:
					if (BgManager.instance.main_camera.IsUpdateTransformEnded()) {
						EndActor();
					}
					break;
			}
		}

		/// <summary>
		/// Handles its result like OnSummonFinished, but success moves to step 5 and points msg_6
		/// at the close button of UI_GuardianBoxV2.
		/// </summary>
		public void OnLeaderSetFinished(int s) {
			if (UI_Tutorial.instance.gameObject.activeSelf == false)
				return;

			if (s == 0) {
				HideTipGuide();
				return;
			}

			step = 5;
			ShowTipGuide(msg_6, UI_GuardianBoxV2.instance.btn_close.col);
			UI_GuardianBox.instance.SetTutorialCallback(null);
		}

		/// <summary>
		/// Ignored while the tutorial UI is hidden. A result of 0 only hides the tip and keeps step
		/// 2. Any other value moves to step 3, points at the close button and unregisters the
		/// callback.
		/// </summary>
		public void OnSummonFinished(int s) {
			if (UI_Tutorial.instance.gameObject.activeSelf == false)
				return;

			if (s == 0) {
				HideTipGuide();
				return;
			}

			step = 3;
			ShowTipGuide(msg_4, UI_GuardianBox.instance.btn_close.col);
			UI_GuardianBox.instance.SetTutorialCallback(null);
		}
	}
}
