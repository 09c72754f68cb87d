/*
 * Keeps a target marker above the selected FieldMonster. SetTarget records the monster, restarts
 * the marker animation and captures the head offset and the marker's own camera depth. Each
 * LateUpdate then projects the head point to the screen, lifts it by a margin, converts it back to
 * world space at that depth, and pins the unrotated bottom part at the monster's position.
 */
using TelteLor;
using TelteLor.Scene;
using TelteLor.UI;
using GarriNex.SandBox;
using UnityEngine;

namespace GarriNex.Field
{
	public class UI_MonsterTarget : MonoBehaviour
	{
		public Animation ani;
		public Transform bottom_tr;

		private FieldMonster target_monster;

		private Transform tr;

		private Transform target_tr;
		private float z_depth;

		private Vector3 offset;

		// Use this for initialization
		void Awake()
		{
			tr = transform;
		}

		void Start()
		{
		}

		// Update is called once per frame
		void LateUpdate()
		{
			if (target_tr != null)
			{
				// The margin is a screen-height fraction; on a 1080-pixel-tall screen it lifts the
				// marker by 45 pixels.
				Vector3 scrpos = Camera.main.WorldToScreenPoint(target_tr.position + offset);
				scrpos.z = z_depth;
				Vector3 margin = new Vector3(0.0f, (float)Screen.height / 24.0f, 0.0f); //margin y를 기기에 따라 다르게 설정
				Vector3 pos = Camera.main.ScreenToWorldPoint(scrpos + margin);
				tr.position = pos;

				bottom_tr.rotation = Quaternion.Euler(0f, 0f, 0f);
				bottom_tr.position = target_tr.position;
			}
		}

		public void SetTarget(FieldMonster m)
		{
			target_monster = m;

			target_tr = null;

			if (target_monster != null)
			{
				target_tr = target_monster.transform;
				ani.Stop();
				ani.Play();
				// The head offset is measured once, at selection, and reused every frame.
				offset = m.status_head_dummy.position - target_tr.position;
			}

			// Depth is read from the marker's current position even when the target is null.
			Vector3 s_pos = Camera.main.WorldToScreenPoint(transform.position);
			z_depth = s_pos.z;
		}
	}
}
