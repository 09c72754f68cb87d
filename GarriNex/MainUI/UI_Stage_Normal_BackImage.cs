/*
 * Background image for a stage that can fade through AlphaFader and takes its floor texture from a
 * map record. Start_Slide places it at a start local position, and Update then glides it toward a
 * target, deactivating it on arrival when asked. OnFadeEnd deactivates it once a fade-out ends.
 */
using TelteLor.UI;
using TelteLor.Scene;
using UnityEngine;
using GarriNex.SandBox;

namespace GarriNex.MainUI
{
	public class UI_Stage_Normal_BackImage : AlphaFader
	{
		public MeshSprite image;

		Transform tr;
		Vector3 cur_pos;
		Vector3 target_pos;
		bool hide_at_end;
		float speed;

		public void Setup(RefMap.RefMap_Record m)
		{
			image.SetTexture(m.res_image_floor, AssetType.etc);
		}

		public void Start_Slide(Vector3 cp, Vector3 tp, float s, bool he)
		{
			cur_pos = cp;
			target_pos = tp;
			tr = transform;
			speed = s;
			hide_at_end = he;
			tr.localPosition = cur_pos;
		}

		public void SnapToInit()
		{
			transform.localPosition = Vector3.zero;
			cur_pos = target_pos = Vector3.zero;
			hide_at_end = false;
		}

		public override void Update()
		{
			base.Update();

			if (target_pos != cur_pos) {
				// The step is proportional to the remaining distance, so the motion eases out. For
				// example, distance 2, speed 3 and deltaTime 0.016 give a step of 0.096. The 0.01
				// floor keeps the step from shrinking toward zero, so MoveTowards, which never
				// overshoots, lands exactly on target_pos and the equality test below can pass.
				float f = (target_pos - cur_pos).magnitude * speed * Time.deltaTime;
				if (f < 0.01f) f = 0.01f;
				cur_pos = Vector3.MoveTowards(cur_pos,target_pos,f);
				tr.localPosition = cur_pos;
				if (cur_pos == target_pos && hide_at_end) {
					gameObject.SetActive(false);
				}
			}
		}

		public void OnFadeEnd(bool is_fade_out)
		{
			if (is_fade_out) {
				gameObject.SetActive(false);
			}
		}
	}
}
