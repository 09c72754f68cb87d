/*
 * Waits for one of four game events, chosen by WaitType. Start maps each type to its own block of
 * steps (0, 100, 200, 300), turns on collision and swiping, and Update polls that block every
 * frame. Step -1 and any other unmatched step fall to the default case, which ends the actor.
 * Ending this actor only advances UI_Tutorial to its next actor.
 */
using UnityEngine;
using TelteLor;
using TelteLor.UI;
using GarriNex.Field;
using GarriNex.SandBox;


namespace GarriNex.MainUI
{
	public class TA_WaitEvent : UI_Tutorial_Actor
	{
		public enum WaitType
		{
			wait_stage_clear,
			wait_deck_select,
			wait_next_stage_open,
			wait_quest_job_over,
		}

		protected WaitType wait_type;
		protected int[] parameters;
		protected int step;

		/// <summary>
		/// wait_params holds a message id first. Stage waits then hold season, floor and stage
		/// index; quest waits hold quest type and ref id. Missing trailing entries read as 0.
		/// </summary>
		public TA_WaitEvent(WaitType tp, int[] wait_params) {
			wait_type = tp;
			parameters = wait_params;
		}

		int msgid {
			get {
				if (parameters == null)
					return 0;
				return parameters[0];
			}
		}

		int StageSeason {
			get {
				if (parameters == null || parameters.Length < 2)
					return 0;
				return parameters[1];
			}
		}

		int StageFloor {
			get {
				if (parameters == null || parameters.Length < 3)
					return 0;
				return parameters[2];
			}
		}

		int StageIndex {
			get {
				if (parameters == null || parameters.Length < 4)
					return 0;
				return parameters[3];
			}
		}
		
		int QuestType {
			get {
				if (parameters == null || parameters.Length < 2)
					return 0;
				return parameters[1];
			}
		}

		int QuestRefID {
			get {
				if (parameters == null || parameters.Length < 3)
					return 0;
				return parameters[2];
			}
		}

		public override void Start() {
			base.Start();

			switch (wait_type) {
				case WaitType.wait_stage_clear:
					step = 0;
					break;
				case WaitType.wait_deck_select:
					step = 100;
					break;
				case WaitType.wait_next_stage_open:
					// If the stage panel is already open, it must first close (step 200) and then
					// reopen (step 201). Otherwise only a reopening is awaited.
					if (IsPopupPanel_Opened(UI_Stage_Normal.instance))
						step = 200;
					else
						step = 201;
					break;
				case WaitType.wait_quest_job_over:
					step = 300;
					break;
			}
			InputModule.enable_collision = true;
			
			if (BgManager.instance != null)
				BgManager.instance.EnableSwipe(true);
		}

		public override void Update() {
			base.Update();

			switch(step) {
			case 0: // 스테이지 클리어 했는지 체크
				if (FieldControl.instance != null && IsPopupPanel_Opened(UI_BattleResult.instance)) {
					GarriNex.SandBox.RefMap.RefMap_Record r = FieldControl.instance.GetRefMap();
					// All three map fields must match exactly and the town button must be active
					// before the tip appears and col_filters limits taps to that button.
					if (r.season_id == StageSeason && r.floor == StageFloor && r.stage == StageIndex
						&& UI_BattleResult.instance.result_normal.btn_town.gameObject.activeInHierarchy) {
						UI_Tutorial.instance.ShowTipGuide(TelteLor.UI.MultiLangTable.GetString("UI_TUTORIAL_NEW_OP_OPEN"), UI_BattleResult.instance.result_normal.btn_town.col);
						InputModule.enable_collision = true;
						InputModule.col_filters = new Collider[]{ UI_BattleResult.instance.result_normal.btn_town.col };
						step = 1;
					}
				}
				break;

			case 1: // 마을로 버튼 클릭
				// A live EnterToMain instance means the town button has started the scene change.
				if (EnterToMain.instance != null) {
					step = 2;
					HideTipGuide();
				}
				break;

			case 2: // 마을로 버튼 클릭해서 씬 로딩 끝났는지 체크
				if (EnterToMain.instance == null && MainControl.instance != null 
						&& MainControl.instance.GetStep() == MainControl.Step.Main) {
					step = -1;
				}
				break;

			case 100: // 스테이지 들어갈 덱(파티) 선택했는지 체크
				if (IsPopupPanel_Opened(UI_Stage_Deck_Select.instance)) {
					GarriNex.SandBox.RefMap.RefMap_Record r = UI_Stage_Deck_Select.instance.GetMap();
					// A zero parameter matches any value: params {id, 2, 0, 0} accept any floor
					// and stage of season 2. A mismatch returns from Update, so the step stays at
					// 100.
					if (StageSeason != 0 && r.season_id != StageSeason)
						return;
					if (StageFloor != 0 && r.floor != StageFloor)
						return;
					if (StageIndex != 0 && r.stage != StageIndex)
						return;

					step = -1;
				}
				break;

			case 200: // 다음 스테이지 열릴때까지 기다림
				if (IsPopupPanel_Opened(UI_Stage_Normal.instance) == false) {
					step = 201;
				}
				break;

			case 201:
				if (IsPopupPanel_Opened(UI_Stage_Normal.instance)) {
					EndActor();
				}
				break;

			case 300: // 퀘스트 부여 기다림
				// A quest panel that is open at this first check is waited on until it closes. If
				// it is not open then, the wait ends at once.
				if (IsPopupPanel_Opened(UI_Quest.instance)) {
					step = 301;
				}
				else {
					step = -1;
				}
				break;

			case 301:
				if (IsPopupPanel_Opened(UI_Quest.instance) == false) {
					step = -1;
				}
				break;

			default:
				EndActor();
				break;
			}
		}

		/// <summary>
		/// Replaces the base EndActor completely, moving UI_Tutorial to its next actor.
		/// </summary>
		public override void EndActor() {
			UI_Tutorial.instance.MoveNext();
		}
	}
}
