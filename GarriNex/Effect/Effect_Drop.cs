using UnityEngine;

namespace GarriNex.Effect{
	// Places drop_source on the position it is aimed at, following a target when one is set.
	public class Effect_Drop : MonoBehaviour {
		public enum DropTargetType {
			Target,
			Caster,
			PC,
			All_Monster,
			All_Guardian,
			Center_of_Monsters,
			AppliedTargets_Only,
			AppliedTargets_Only_Guardian,
			AppliedTargets_Only_PC,
			AppliedTargets_Only_Monster,
			AppliedTargets_Only_Enemy,
		}

		public DropTargetType drop_target;
		public Transform drop_source;

		Vector3 target_pos;
		Transform follow_target;

		void Awake() {
			if (drop_source == null)
				drop_source = transform;
		}

		public void SetTargetPos(Vector3 pos) {
			target_pos = pos;
			drop_source.position = target_pos;
		}

		public void SetFollowTarget(Transform t) {
			follow_target = t;
		}

		void LateUpdate() {
			if (follow_target != null) {
				target_pos = follow_target.position;
				drop_source.position = target_pos;
			}
		}

		// A copy of drop_source beside it, with its own Effect_Drop of the same target type.
		public Effect_Drop MakeClone() {
			GameObject new_o = (GameObject)Instantiate(drop_source.gameObject);
			new_o.transform.parent = drop_source.parent;
			Effect_Drop clone = new_o.GetComponent<Effect_Drop>();
			if (clone == null)
				clone = new_o.AddComponent<Effect_Drop>();
			clone.drop_target = drop_target;
			clone.drop_source = new_o.transform;
			return clone;
		}

		public void CancelFire() {
			enabled = false;
			drop_source.gameObject.SetActive(false);
		}
	}
}
