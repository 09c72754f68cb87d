using UnityEngine;
using System.Collections;
using GarriNex.SandBox;
using TelteLor.Scene;

namespace GarriNex.MainUI
{
	/// <summary>
	/// Setup must run before FollowPC first re-targets, because that step restores localScale from
	/// or_scale, which stays zero until Setup stores it.
	/// </summary>
	[RequireComponent(typeof(RigManager))]
	[RequireComponent(typeof(AniModule))]
	public class GuardianModel : MonoBehaviour
	{//{{{
		private AniModule ds_ani;
		private Guardian guardian_data;
		private Step step;
		private float step_end_time;
		private Transform tr;
		private Vector3 target_pos;
		private Vector3 cur_pos;
		private Quaternion target_rot;
		private Quaternion cur_rot;
		private Transform pc_target;
		private Transform target_tr;
		private Vector3 or_scale;
		/// <summary>
		/// Distance the guardian starts from its slot when the leader model changes, so it runs in
		/// from the side; in the House section it starts two thirds as far.
		/// </summary>
		private static Vector3 appear_pos_offset = new Vector3(10.0f, 0f, 0f);
		private static float move_speed = 3.0f;
		private static float rot_speed = 6.0f;

		private enum Step
		{//{{{
			Stand,
			FollowPC,
		}//}}}

		// Use this for initialization
		void Awake()
		{//{{{
			ds_ani = GetComponent<AniModule>();
			tr = transform;
			target_pos = cur_pos = tr.position;
			target_rot = cur_rot = tr.rotation;
		}//}}}

		void Start()
		{//{{{
		}//}}}

		public Guardian GetGuardianData() { return guardian_data; }
		public void Setup(Guardian g)
		{//{{{
			this.guardian_data = g;
			or_scale = transform.localScale;
		}//}}}

		// Update is called once per frame
		void Update() {//{{{
			StepDispatch();
		}//}}}

		/// <summary>
		/// The step field defaults to Stand (the first enum value) until Start_Stand or
		/// Start_FollowPC is called.
		/// </summary>
		private void StepDispatch()
		{//{{{
			switch (step)
			{
			case Step.Stand: Process_Stand(); break;
			case Step.FollowPC: Process_FollowPC(); break;
			}
		}//}}}

		// 가디언 모델 생성
		public static IEnumerator CreateModel(Guardian g, AssetLoadResult ar)
		{//{{{
			yield return AssetManager.Load_n_Clone("mainui_" + g.GetObjectPath(), AssetType.etc, ar);
			if (ar.obj_result == null)
				yield break;

			GameObject new_obj = ar.obj_result as GameObject;
			new_obj.SetActive(true);

			GuardianModel script = new_obj.GetComponent<GuardianModel>();
			script.Setup(g);
		}//}}}

		// 서있는 상태
		public void Start_Stand()
		{//{{{
			ds_ani.ani.CrossFade("stand01");
			this.step = Step.Stand;
		}//}}}

		// 아무동작없이 서있는 상태에서 대기중
		private void Process_Stand()
		{//{{{
			ds_ani.ani.CrossFade("stand01");
		}//}}}


		// 대장 따라다니기
		public void Start_FollowPC()
		{//{{{
			this.step = Step.FollowPC;
			pc_target = null;
		}//}}}

		// 대장을 따라다니는 상태에서 대기중
		private void Process_FollowPC()
		{//{{{
			if (MainControl.instance.GetCharModel() == null)
				return;

			// 대장 모델의 현재 위치를 얻는다
			Transform newtarget_pos = MainControl.instance.GetCharModel().GetCurPos();

			// 대장 위치가 변경되면 이를 반영한다
			if (newtarget_pos != pc_target)
			{
				// 대장의 첫번째 가디언 위치를 찾는다
				target_tr = newtarget_pos.Find("g1_pos");

				// Parenting to the leader keeps the guardian with the leader's transform once it
				// has arrived.
				tr.parent = newtarget_pos;

				// 나타나는 위치의 오프셋을 더하여 먼 곳에서 날아오도록 한다
				if (BgManager.instance.GetSwipeSectionPos() == SectionPos.House)
				{
					// 특수한 설정, 작은 거리에서부터 나타난다
					cur_pos = target_tr.position + appear_pos_offset * 2.0f / 3.0f;
				}
				else
				{
					cur_pos = target_tr.position + appear_pos_offset;
				}

				// 목표 거리는 오프셋없이 대장의 뒤 자리로 이동하도록 한다
				target_pos = target_tr.position;

				// 갱신된 대장 모델을 저장해둔다
				pc_target = newtarget_pos;

				// Snapping to the offset position here is what makes the run-in visible; without
				// it the guardian would move from wherever it was.
				tr.position = cur_pos;
				tr.localScale = or_scale;
			}

			// 1. 타겟 위치가 현재 위치와 다르다면 이동한다
			if (target_pos != cur_pos)
			{
				bool move_immediately = false;

				// In the House section, while the swipe scroll is at or below 0.16, the guardian
				// jumps straight to its slot instead of running.
				if (BgManager.instance.GetSwipeSectionPos() == SectionPos.House)
				{
					if (BgManager.instance.GetSwipeScrollPos() <= 0 + 0.16f)
					{
						move_immediately = true;
					}
				}

				// 바로 위치변경
				if (move_immediately)
				{
					cur_pos = target_pos;
				}
				// 이동 중
				else
				{
					// 이동이 끝나기 전까지는 내부 방향은 유지된다
					target_rot = Quaternion.LookRotation(target_pos - cur_pos);

					// MoveTowards never overshoots, so cur_pos ends up exactly equal to target_pos
					// and the else branch below is reached.
					cur_pos = Vector3.MoveTowards(cur_pos, target_pos, move_speed * Time.deltaTime);
				}

				tr.position = cur_pos;

				ds_ani.ani.CrossFade("run01");
			}
			else
			{
				// 2-1. 도착했다면 카메라를 바라본다
				if (cur_pos == target_pos && 
					BgManager.instance.GetSwipeSectionPos () != SectionPos.House
					)
				{
					Vector3 view_dir = Camera.main.transform.position - cur_pos;
					// Flattening y keeps the guardian upright; the direction is measured in the
					// horizontal plane only.
					view_dir.y = 0;
					view_dir.Normalize();

					target_rot = Quaternion.LookRotation(view_dir);
				}

				ds_ani.ani.CrossFade("stand01");
			}

			// 2-2. 위치가 끝나면 방향전환 (위치가 변경중일 때는 방향도 변경되지 않고 유지된다)
			if (target_rot != cur_rot)
			{
				// Slerp by rot_speed * deltaTime eases toward the target; at 60 fps that is about
				// 0.1 of the remaining angle per frame.
				cur_rot = Quaternion.Slerp(cur_rot, target_rot, rot_speed * Time.deltaTime);
				tr.rotation = cur_rot;
			}
		}//}}}
	}//}}}
}
