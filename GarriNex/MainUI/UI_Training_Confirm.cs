/*
 * Confirmation popup for spending passive skill points on one skill. Show sets apply_point back to
 * 1, and each enhance press adds one and refreshes a preview of the skill at level plus
 * apply_point along with the points left. OK sends a learn request as a coroutine. On success it
 * resets the revision of the inventory and PvP skill boards and sets enchanted, so Hide plays the
 * add-point effect. Show raises the input layer and Hide lowers it.
 */
using UnityEngine;
using GarriNex.SandBox;

using TelteLor;
using TelteLor.UI;
using TelteLor.MiniJSON;

using System.Collections;

namespace GarriNex.MainUI
{
	public class UI_Training_Confirm : PopupPanel
	{
		//[ 인스펙터 ]
		public TextLabel confirm_desc;

		public TextLabel txt_ok;
		public TelteLor.UI.ButtonControl btn_enhance;
		public TelteLor.UI.FrameBoard board_enhance;
		public TelteLor.UI.ButtonControl btn_ok;
		public TelteLor.UI.ButtonControl btn_close;

		public UI_Training_Skill_Desc next_desc;

		private int apply_point = 1;		// 현재 스킬에 적용할 스킬포인트
		private GarriNex.SandBox.SkillActive skill_active;

		public TextLabel txt_remain_point;

		bool enchanted = false;

		TA_TrainingSkill tutorial_callback = null;
		TA_TrainingSkillV2 tutorial_callback2 = null;

		public override void Start()
		{
			base.Start ();

			btn_enhance.SetCallback(gameObject, "OnBtnEnhance");
			btn_ok.SetCallback(gameObject, "OnBtnOK");
			btn_close.SetCallback(gameObject, "OnBtnClose");
		}

		/// <summary>
		/// Shows the points left after this spend, e.g. 5 points with apply_point 2 shows 3. The
		/// text is green whenever the character has any points, regardless of apply_point.
		/// </summary>
		void RefreshRemainSkillPoint()
		{
			txt_remain_point.SetText((MainControl.instance.GetCharModel().char_data.PassiveSkillPoint - apply_point).ToString());
			if (MainControl.instance.GetCharModel().char_data.PassiveSkillPoint > 0)
			{
				txt_remain_point.SetColor(new Color(0.2f, 1.0f, 0.0f));
			}
			else
			{
				txt_remain_point.SetColor(new Color(0.8431f, 0.8039f, 0.8039f));
			}
		}

		void RefreshSkillDescs()
		{
			// A detached SkillActive at the raised level drives the preview, e.g. level 2 with
			// apply_point 1 previews level 3.
			GarriNex.SandBox.SkillActive next_skill = new GarriNex.SandBox.SkillActive(null);
			next_skill.Init(skill_active.GetSkillID(), (short)(skill_active.GetLevel() + apply_point));

			next_desc.SetDescType(UI_Training_Skill_Desc.SkillDescType.GarriNex);
			next_desc.Setup(next_skill);

			// [ 버튼상태조정 ]
			if(next_skill.IsMaxLevel() || apply_point >= MainControl.instance.GetCharModel().char_data.PassiveSkillPoint)
			{
				btn_enhance.enabled = false;
				board_enhance.SetShader(UnityEngine.Shader.Find("DSCommon/UI/Grayscale"));
			}
			else
			{
				btn_enhance.enabled = true;
				board_enhance.SetShader(UnityEngine.Shader.Find("DSCommon/UI/Basic"));
			}

			// [ 설명 ]
			string new_confirm_desc = string.Format(TelteLor.UI.MultiLangTable.GetString("SKILL_TRAINING_ENCHANT_DESC_BY_POINT_AMOUNT"), 
			                        skill_active.GetName(), apply_point);
			confirm_desc.SetTextBlocks(TextLabel.MakeTextBlocks(new_confirm_desc));

			// Level 0 means the skill is being learned; any higher level is enchanted.
			if(skill_active.GetLevel() > 0)
			{
				txt_ok.SetText(TelteLor.UI.MultiLangTable.GetString("SKILL_TRAINING_ENCHANT_BUTTON"));
			}
			else
			{
				txt_ok.SetText(TelteLor.UI.MultiLangTable.GetString("SKILL_TRAINING_LEARN_BUTTON"));
			}
		}

		// [ 스킬 정보 확정 ]
		public void Setup(GarriNex.SandBox.SkillActive sa)
		{
			skill_active = sa;
			RefreshSkillDescs();
		}

		// [ 보이게 하고 숨도록 하기 ]
		public void Show()
		{
			// [ UI Input Layer ]
			TelteLor.InputModule.LayerUp();
			TelteLor.UI.BaseControl.SetInputLayer(transform, TelteLor.InputModule.layer);

			//[ 패널 처리 ]
			this.gameObject.SetActive(true);
			FadeIn();

			// [ Apply point 갱신 ]
			apply_point = 1;

			// [ 향상됬는지 여부 ]
			enchanted = false;

			// [ 스킬 잔여 포인트 갱신 ]
			RefreshRemainSkillPoint();
		}
		public void SetTutorialCallback(TA_TrainingSkillV2 tc)
		{
			tutorial_callback2 = tc;
		}
		public void SetTutorialCallback(TA_TrainingSkill tc)
		{
			tutorial_callback = tc;
		}

		// [ 이벤트 처리 ]
		IEnumerator OnBtnOK(TelteLor.UI.ButtonControl b)
		{

			if(tutorial_callback != null) tutorial_callback.OnAddPointFinished(0);
			if(tutorial_callback2 != null) tutorial_callback2.OnAddPointFinished(0);

			// [ 클릭 핸들을 빼준다. ]
			TelteLor.InputModule.LayerUp();

			// [ 스킬 습득 시도 ]
			TelteLor.MiniJSON.JsonDic result = new TelteLor.MiniJSON.JsonDic();
			yield return GarriNexSandBox.instance.PcSkillActiveLearnV1Req(skill_active.GetSkillID(), apply_point, result);
			if(result.GetString("result") == "ok")
			{
				UnityEngine.Debug.Log("Added Skill Point !!");
			}
			else
			{
				TelteLor.InputModule.LayerDown();

				// [ 팝업 뛰워서 다시 로드 ]
				Hide();

				GarriNex.Popup.UI_Popup.Spawn_CommonSendReqError(result.GetString("result"));
				yield break;
			}

			// [ 리프레쉬 명령... ]
			UI_Inventory.instance.skill_board.ResetRevision();
			UI_PvP.instance.skill_board.ResetRevision();

			// [ 향상됬으면... ]
			enchanted = true;


			// [ 클릭 핸들을 빼준다. ]
			TelteLor.InputModule.LayerDown();

			// [ 종료한다. ]
			if(tutorial_callback != null) tutorial_callback.OnAddPointFinished(1);
			if(tutorial_callback2 != null) tutorial_callback2.OnAddPointFinished(1);

			Hide();
		}

		/// <summary>
		/// No limit is checked here; RefreshSkillDescs disabling the button is what caps
		/// apply_point.
		/// </summary>
		void OnBtnEnhance()
		{
			++apply_point;
			RefreshSkillDescs();
			RefreshRemainSkillPoint();
		}

		/// <summary>
		/// Clearing enchanted keeps Hide from playing the effect.
		/// </summary>
		void OnBtnClose(ButtonControl b)
		{
			enchanted = false;
			Hide();
		}

		// [ 보이게 하고 숨도록 하기 ]
		public void Hide()
		{
			// [ UI Input Layer ]
			TelteLor.InputModule.LayerDown();

			//[ 패널 처리 ]
			if(enchanted)
			{
				UI_SkillBox.instance.skill.ShowAddPointEffect();
			}
			FadeOut();
		}

		void OnFadeEnd(bool is_fade_out)
		{
			if(is_fade_out)
			{
				this.gameObject.SetActive(false);
			}
		}

	}
}
