/*
 * Lays out a row of clones of obj_source stepping delta_distance along local X, each starting
 * delta_time after the one before, enough to span the distance to a target point. Setup builds the
 * row and sets end_time, after which Update sends Event_RisingEnd once to the caster. The clones
 * are destroyed on OnDestroy or an OnPool_Despawn message.
 */
using UnityEngine;
using TelteLor.Scene;

namespace GarriNex.Effect{
	public class Effect_ContinuouslyRising : MonoBehaviour {
		public Transform obj_source;
		public float delta_distance;
		public float delta_time;

		private Vector3 target_pos = Vector3.zero;
		private Transform[] instances;
		private float end_time;
		private Effect_BasicParam basic_param;

		
		// Use this for initialization
		void Awake () {
			// The template stays hidden; only its clones are shown.
			obj_source.gameObject.SetActive(false);
			basic_param = Effect_BasicParam.Find_BasicParam(transform);
		}
		
		void Start() {
			if (Application.isEditor) {
				if (target_pos == Vector3.zero) {
					// In the editor, with no target set, a point offset by -8 on world Z is used
					// so the row can be previewed.
					target_pos = obj_source.transform.position + new Vector3(0, 0, -8);
					Setup(target_pos);
				}
			}
		}
		
		// Update is called once per frame
		void Update () {
			if (end_time != 0.0f) {
				if (Time.time >= end_time) {
					if (basic_param.event_callback != null)
						basic_param.event_callback.SendMessage("Event_RisingEnd", this);
					end_time = 0.0f;
				}
			}
		}
		
		public float CalcAnimationLength(Transform t) {
			float max_len = 0.0f;
			
			Animation[] ani_set = t.GetComponentsInChildren<Animation>(true);
			foreach(Animation ani in ani_set) {
				float len = ani.clip.length;
				DelayStart ds = ani.GetComponent<DelayStart>();
				if (ds != null)
					len += ds.delay_time;
				if (len > max_len)
					max_len = len;
			}
			
			return max_len;
		}
		
		public void Setup(Vector3 tp) {
			target_pos = tp;
			
			Vector3 dist = obj_source.transform.position - target_pos;
			
			// A distance of 5 with delta_distance 2 gives ceil(2.5) = 3 clones, and end_time = now
			// + 3 * delta_time plus the source's longest animation.
			int clone_count = Mathf.CeilToInt(dist.magnitude / Mathf.Abs(delta_distance));
			
			end_time = Time.time + (clone_count * delta_time) + CalcAnimationLength(obj_source);
			
			instances = new Transform[clone_count];
			for (int i = 0; i < clone_count; i++) {
				GameObject go = GameObject.Instantiate(obj_source.gameObject) as GameObject;
				go.gameObject.SetActive(true);
				Transform clone = go.transform;
				clone.parent = obj_source.parent;
				clone.localPosition = obj_source.localPosition 
					+ new Vector3(delta_distance * i, 0 , 0);
				clone.localRotation = obj_source.localRotation;
				clone.localScale = obj_source.localScale;

				DelayStart[] dss = go.GetComponentsInChildren<DelayStart>();

				foreach (DelayStart ds in dss) {
					// Clone i starts i * delta_time later than its own configured delay.
					ds.delay_time += i * delta_time;
				}

				instances[i] = clone;
			}
		}
		
		public void OnDestroy() {
			if (instances != null) {
				foreach (Transform t in instances) {
					Destroy(t.gameObject);
				}
				instances = null;
			}
		}

		private void OnPool_Despawn() {
			if (instances != null) {
				foreach (Transform t in instances) {
					Destroy(t.gameObject);
				}
				instances = null;
			}
		}
	}
}
