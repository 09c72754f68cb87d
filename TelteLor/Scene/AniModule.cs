/*
 * Plays a named clip through the Animation component and then fires the event keys listed for that
 * clip as playback time passes them. CrossFadeQueued records the clip, its start time and the
 * callback, and each Update checks every key against the span elapsed since the previous frame.
 */
using UnityEngine;

namespace TelteLor.Scene
{
	// Plays clips by name; each event key sends OnDSAni_Event when its time passes.
	[RequireComponent(typeof(Animation))]
	public class AniModule : MonoBehaviour
	{
		[System.Serializable]
		public class EventKey
		{
			public string clip;
			public string name;
			public float time;
			public AudioClip u_audio;
		}

		public class EventInstance
		{
			public AniModule owner;
			public EventKey key;
		}

		public EventKey[] keys;

		[HideInInspector]
		public Animation ani;

		public new Animation animation { get { return ani; } }

		string cur_clip;
		float cur_start;
		float last_time;
		System.Action<EventInstance> cur_callback;

		void Awake()
		{
			ani = GetComponent<Animation>();
		}

		// Starts the clip now with a cross fade and returns its length in seconds.
		public float CrossFadeQueued(string name, float fade = 0.3f, System.Action<EventInstance> on_event = null)
		{
			if (ani == null)
				ani = GetComponent<Animation>();

			ani.CrossFade(name, fade);

			cur_clip = name;
			cur_start = Time.time;
			last_time = 0f;
			cur_callback = on_event;

			return ani[name].length;
		}

		void Update()
		{
			if (cur_clip == null || keys == null)
				return;

			float t = Time.time - cur_start;
			foreach (EventKey k in keys)
			{
				// A key fires when its time lies in [last_time, t), so each key fires once per
				// start. A key exactly at t fires on the next frame. Since t keeps growing from
				// the start, a looping clip does not repeat its events.
				if (k.clip == cur_clip && k.time >= last_time && k.time < t)
				{
					EventInstance ei = new EventInstance();
					ei.owner = this;
					ei.key = k;
					SendMessage("OnDSAni_Event", ei, SendMessageOptions.DontRequireReceiver);
					if (cur_callback != null)
						cur_callback(ei);
				}
			}
			last_time = t;
		}
	}
}
