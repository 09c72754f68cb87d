using UnityEngine;
using GarriNex.Field;
using GarriNex.Effect;

namespace GarriNex.CinemaIntro
{
	public class CI_Archer : FieldPC_Archer
	{
		/// <summary>
		/// Puts the archer 10 units along +x from where it stands and makes that standing spot the
		/// run target, so it runs back into place.
		/// </summary>
		public void Start_Appear ()
		{
			step = FieldPC.Step.Custom3;
			target_pos = cur_pos;
			cur_pos.x += 10;
			tr.localPosition = cur_pos;
		}
		
		public override void Process_Custom3 ()
		{
			// 직선 달리기... 일시적으로 run01 애니만 재생. AI 공격 가능한 모델인 경우 게임 도중 공격자세가 튀는걸 방지하려면 원본 애니 복사를 응용해야 함
			ani.CrossFade("run01", 0.5f);
			
			// Arrival is exact: MoveTowards lands on target_pos, so the equality check fires once
			// and the appear-end callback is not repeated.
			if (target_pos != cur_pos) {
				cur_pos = Vector3.MoveTowards(cur_pos,target_pos,8 * Time.deltaTime);
				tr.localPosition = cur_pos;
				if (target_pos == cur_pos) {
					// 도착
					Start_Stand();
					CI_Control.ci_instance.OnArcherAppearEnd();
				}
			}
		}
		
		// 마지막 elite_skill_loop attack2에서 맞을때 넘어지는걸 강제 실행
		public override void Start_Hit ()
		{
			// Guard so repeated hits during the fall do not restart the fall animation or call
			// OnArcherFallStart again.
			if (step == Step.Custom2) return;
			step = Step.Custom2;
			step_end_time = Time.time + ds_ani.CrossFadeQueued("fall01",0.05f);
			CI_Control.ci_instance.OnArcherFallStart();
		}
		
		public override void Process_Custom2 ()
		{
			// OnArcherFallEnd is called every frame once the fall time has passed, because the
			// step is never changed here.
			if (Time.time >= step_end_time) {
				CI_Control.ci_instance.OnArcherFallEnd();
			}
		}
		
	}
}
