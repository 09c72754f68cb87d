using UnityEngine;

namespace GarriNex.Effect{
	// A begin and end pair: FireBegin at event_time, FireEnd at end_time (seconds after enable).
	public class Effect_DoubleEventBase : Effect_EventBase {
		public float end_time;

		protected bool is_end_fired = false;

		public override void Update() {
			base.Update();

			if (is_fired && !is_end_fired && Time.time >= enable_time + end_time) {
				is_end_fired = true;
				FireEnd();
			}
		}

		public override void FireNow() {
			is_end_fired = false;
			FireBegin();
		}

		public virtual void FireBegin() {
		}

		public virtual void FireEnd() {
		}

		public bool IsEndFired() {
			return is_end_fired;
		}
	}
}
