/*
 * Subclasses override FireNow. Update compares the delay against the enable time every frame, and
 * OnEnable rearms it, so each enable fires at most once.
 */
using UnityEngine;

namespace GarriNex.Effect{
	// FireNow runs once, event_time seconds after the object is enabled.
	public class Effect_EventBase : MonoBehaviour {
		public float event_time;

		protected float enable_time;
		protected bool is_fired = false;

		void OnEnable() {
			// Re-enabling the object restarts the delay and allows another fire.
			enable_time = Time.time;
			is_fired = false;
		}

		public virtual void Update() {
			if (!Application.isPlaying)
				return;

			if (!is_fired && Time.time >= enable_time + event_time) {
				is_fired = true;
				FireNow();
			}
		}

		public virtual void FireNow() {
		}

		protected Effect_BasicParam Find_BasicParam() {
			return Effect_BasicParam.Find_BasicParam(transform);
		}
	}
}
