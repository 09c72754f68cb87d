// Part of the Unity engine's plain stand-in: audio holders (nothing is heard).
namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length;
	}

	public class AudioSource : Behaviour
	{
		float started = -1f;
		public AudioClip clip;
		public float volume = 1f;
		public bool mute, loop;
		public bool isPlaying { get { return started >= 0f && (loop || (clip != null && Time.time - started < clip.length)); } }
		public void Play() { started = Time.time; }
		public void Stop() { started = -1f; }
		public void PlayOneShot(AudioClip clip) { }
	}
}
