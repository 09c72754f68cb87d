/*
 * A single music player that survives scene loads and is created on demand from a resource prefab.
 * The static methods make sure it exists, then either load a clip by name through AssetManager or
 * take a clip directly, and play it at full volume, with or without a delay. play_index is a
 * generation counter: each play or stop request raises it, and a delayed play that finishes
 * waiting goes ahead only if no newer request came in. Update carries out fade-out stops and eases
 * the volume toward the level given to SetVolume.
 */
using System.Collections;
using TelteLor.Scene;
using UnityEngine;

namespace TelteLor.Audio
{

public class BGMModule : MonoBehaviour {
	//BGMModuleはシーン間で共有
	[HideInInspector]
	static BGMModule instance = null;
	
	AudioSource source;

	bool		fade_stop;
	float		fade_speed;
	/// <summary>
	/// Generation counter, raised by every stop and by every play request that gets past the
	/// same-clip check.
	/// </summary>
	int			play_index;
	float		target_volume;
	/// <summary>
	/// The generation handed to the next delayed-play coroutine, which copies it before waiting.
	/// </summary>
	int			delayed_play_index;

	void Start () {
	
	}
	void Update () {
		//フェードして止める
		if ( fade_stop ) {
			// fade_speed is volume per second, so FadeTime 2 gives 0.5 per second and a full
			// volume of 1 reaches 0 in two seconds.
			source.volume = Mathf.MoveTowards( source.volume, 0f, fade_speed * Time.deltaTime );
			if ( source.volume <= 0f ) {
				source.Stop();
				source.clip = null;
				fade_stop = false;
			}
		}

		//音量操作をした
		else if ( source.volume != target_volume ) {
			// Moves toward target_volume at one unit per second, so going from 1 to 0.5 takes half
			// a second. This is skipped while a fade-out runs.
			source.volume = Mathf.MoveTowards( source.volume, target_volume, Time.deltaTime );
		}
	}

	void Awake () {

		source = audio;

		instance = this;
		fade_stop	= false;
		play_index	= 0;
		delayed_play_index = 0;

		// Keeps the music playing through scene changes.
		DontDestroyOnLoad( gameObject );
	}

	void OnLevelWasLoaded( int level ) {
	
	}

	void OnDestroy () {
		instance = null;
	}


	void _PlayBGM( AudioClip clip, bool loop, float delay = 0f) {

		// Asking for the assigned clip while it is not fading out returns before play_index
		// changes, so it neither restarts nor cancels a pending delay.
		if ( source.clip == clip && !fade_stop ) return;

		play_index ++;

		if ( delay <= 0f ) {
			fade_stop = false;

			source.clip = clip;
			source.loop = loop;
			source.volume = 1f;
			
			target_volume = 1f;
			
			source.Play();
		}
		else {
			delayed_play_index = play_index;
			StartCoroutine( _PlayBGMDelayed( clip, loop, delay ) );
		}
	}

	IEnumerator _PlayBGMDelayed( AudioClip clip, bool loop, float delay) {

		// Copied before the wait, because a later delayed request may overwrite
		// delayed_play_index.
		int index = delayed_play_index;

		yield return new WaitForSeconds( delay );

		// For example, a delayed play records generation 5; if Stop runs during the wait,
		// play_index becomes 6 and the clip is dropped. On a match, _PlayBGM is called without a
		// delay, which raises play_index again and starts the clip at once.
		if ( index == play_index ) {
			_PlayBGM( clip, loop );
		}
	}

	IEnumerator _Load_n_Play( string name, bool loop, float delay = 0f ) {
		// Ends quietly if the module was destroyed before the coroutine ran.
		if ( instance == null ) yield break;

		AssetLoadResult ar = new AssetLoadResult();
		// Waits until AssetManager has filled ar.
		yield return AssetManager.Load( name, typeof(AudioClip), AssetType.music, ar );

		AudioClip clip = ar.obj_result as AudioClip;
		if ( clip == null ) {
			Debug.Log( "can't load bgm : " + name );
			yield break;
		}

		instance._PlayBGM( clip, loop, delay );
	}

	
	/// <summary>
	/// FadeTime 0 stops at once and a positive value fades out. A negative value only raises
	/// play_index, which cancels pending delayed plays and leaves the current clip alone.
	/// </summary>
	void _Stop ( float FadeTime ) {
		play_index ++;

		if ( FadeTime == 0f ) {
			source.Stop();
			source.clip = null;
		}
		else if ( FadeTime > 0f ) {
			fade_stop = true;
			fade_speed = 1f / (FadeTime);
		}
	}
	
	// staticメソッドたち
	public static void Play( string name, bool loop, float delay = 0f ) {

		ValidateModule();

		// Relies on the prefab's Awake, run during Instantiate, having set instance.
		instance.StartCoroutine( instance._Load_n_Play( name, loop, delay ) );
	}

	public static void Play( AudioClip clip, bool loop, float delay = 0f ) {
	
		ValidateModule();

		if ( instance == null ) return;

		instance._PlayBGM( clip, loop, delay );
	}

	
	public static void Stop ( float FadeTime = 0f ) {

		ValidateModule();
		if ( instance == null ) return;

		instance._Stop( FadeTime );
	}

	//シーン遷移後に呼ばれる事を想定しているのでinstanceは毎回確かめる

	public static void ValidateModule() {
		
		if ( instance == null ) {
			//BGMModuleが生成されていなかったら生成する
			Object.Instantiate( Resources.Load( "audio_module/bgm_module" ) );
		}
	}


	public static void SetVolume ( float v) {
		if ( instance == null ) return;

		instance._SetVolume( v );
	}
	
	public void _SetVolume ( float v ) {
		// Only the target changes here; Update moves the volume toward it, and the next play
		// resets it to 1.
		target_volume = v;
	}


	//ミュート
	public bool _IsMute( ) {
		return source.mute;
	}
	public void	_Mute( bool b ) {
		source.mute = b;
	}
	public static bool IsMute( ) {
		// Reports muted when no module exists.
		if ( instance == null ) return true;

		return instance._IsMute();
	}
	public static void Mute( bool b ) {
		if ( instance == null ) return;

		instance._Mute( b );
	}

}

}
