// Part of the Unity engine's plain stand-in: the legacy Animation component as a holder of what plays.
using System.Collections.Generic;

namespace UnityEngine
{
	public class AnimationClip : Object
	{
		public float length;
	}

	// A played state counts as playing until its length has elapsed in Time.time.
	public class AnimationState
	{
		internal AnimationClip clip;
		internal bool playing;
		float start, stopped;
		public string name;
		public int layer;
		public float speed = 1f;
		public float length { get { return clip != null ? clip.length : 0f; } }
		public float time
		{
			get { return playing ? (Time.time - start) * speed : stopped; }
			set { start = Time.time - (speed != 0f ? value / speed : 0f); stopped = value; }
		}
		internal void Play() { playing = true; time = 0f; }
		internal void Stop() { playing = false; stopped = 0f; }
		internal bool IsPlaying { get { return playing && time < length; } }
	}

	public class Animation : Behaviour
	{
		Dictionary<string, AnimationState> _states = new Dictionary<string, AnimationState>();
		int statesFor;
		// An instantiated copy gets its own states, not the original's.
		Dictionary<string, AnimationState> states
		{
			get
			{
				if (statesFor != GetInstanceID())
				{
					Dictionary<string, AnimationState> d = new Dictionary<string, AnimationState>();
					foreach (AnimationState o in _states.Values) { AnimationState s = new AnimationState(); s.name = o.name; s.clip = o.clip; s.layer = o.layer; s.speed = o.speed; d[s.name] = s; }
					_states = d;
					statesFor = GetInstanceID();
				}
				return _states;
			}
		}
		public AnimationClip clip;
		public bool playAutomatically = true;

		public AnimationState this[string name]
		{
			get
			{
				AnimationState s;
				// An unknown name gets a new state with no clip, where Unity's indexer returns
				// null.
				if (!states.TryGetValue(name, out s))
				{
					s = new AnimationState();
					s.name = name;
					states[name] = s;
				}
				if (s.clip == null && clip != null && clip.name == name) s.clip = clip;
				return s;
			}
		}

		public AnimationClip GetClip(string name) { AnimationState s; return states.TryGetValue(name, out s) ? s.clip : null; }
		public void AddClip(AnimationClip clip, string newName) { this[newName].clip = clip; }
		public bool isPlaying { get { foreach (AnimationState s in states.Values) if (s.IsPlaying) return true; return false; } }

		public bool Play() { return clip != null && Play(clip.name ?? ""); }
		/// <summary>
		/// Returns true even for a name with no clip, where Unity returns false and plays nothing.
		/// </summary>
		public bool Play(string animation)
		{
			AnimationState target = this[animation];
			foreach (AnimationState s in states.Values) if (s != target && s.layer == target.layer) s.Stop();
			target.Play();
			return true;
		}
		public void CrossFade(string animation) { Play(animation); }
		/// <summary>
		/// fadeLength is ignored, so the switch is instant, where Unity blends the two over that
		/// many seconds.
		/// </summary>
		public void CrossFade(string animation, float fadeLength) { Play(animation); }
		public void Stop() { foreach (AnimationState s in states.Values) s.Stop(); }
		public void Stop(string name) { AnimationState s; if (states.TryGetValue(name, out s)) s.Stop(); }
		public void Rewind() { foreach (AnimationState s in states.Values) s.time = 0f; }
	}
}
