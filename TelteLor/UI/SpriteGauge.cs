using UnityEngine;

namespace TelteLor.UI
{
	// A MeshSprite drawn from its left edge up to cur_gauge (0..1).
	public class SpriteGauge : MeshSprite
	{
		public enum UpdateType
		{
			Linear,				// speed per second
			Quadratic,			// speed times the remaining distance per second
			AUTO_UPDATE,		// like Linear
			Time_n_Speed,		// like Linear
			Speed_n_Proportion,	// like Quadratic
			ONE_WAY,			// only rises; a lower target fills up to 1 first
			Fixed,				// jumps to the target
		}

		public float cur_gauge;
		public float target_gauge;
		public float speed = 1;
		public UpdateType update_type = UpdateType.Linear;

		public void SetGauge(float target)
		{
			target_gauge = target;
		}

		public void SetGaugeNow(float gauge)
		{
			cur_gauge = target_gauge = gauge;
			ApplyFill();
		}

		public virtual void Update()
		{
			if (cur_gauge == target_gauge)
				return;
			float step = speed * Time.deltaTime;
			switch (update_type)
			{
				case UpdateType.Fixed:
					cur_gauge = target_gauge;
					break;
				case UpdateType.Quadratic:
				case UpdateType.Speed_n_Proportion:
					cur_gauge = Mathf.MoveTowards(cur_gauge, target_gauge, Mathf.Max(Mathf.Abs(target_gauge - cur_gauge) * step, 0.001f));
					break;
				case UpdateType.ONE_WAY:
					cur_gauge = Mathf.MoveTowards(cur_gauge, target_gauge < cur_gauge ? 1 : target_gauge, step);
					break;
				default:
					cur_gauge = Mathf.MoveTowards(cur_gauge, target_gauge, step);
					break;
			}
			ApplyFill();
		}

		void ApplyFill()
		{
			fill = Mathf.Clamp01(cur_gauge);
			rebuild_sprite = true;
		}
	}
}
