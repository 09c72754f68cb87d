/*
 * A persistent one-shot sound player that follows the main camera through scene changes and is
 * created on demand from a resource prefab. The static methods play a given clip, a clip loaded
 * from Resources by name, or the default button sound, each with an optional delay. Sounds may
 * overlap, because each plays as a one-shot on the shared AudioSource.
 */
using System.Collections;
using UnityEngine;
using TelteLor.Scene;

namespace TelteLor.Audio
{

public class SoundEffectModule : MonoBehaviour {
	
	//SoundEffectModuleはシーン間で共有
	[HideInInspector]
	static SoundEffectModule instance = null;

	[HideInInspector]
	public AudioSource source;

	Transform tr;
	Transform c_tr;	//カメラのTransform

	//UI周りで使うClip
	public AudioClip a_default_button_touch;
	
	void Start () {
	}

	void Awake () {
		instance = this;

		//こっちの方がいいかも
		source = audio;
		tr = transform;

		DontDestroyOnLoad( gameObject );
	}

	void OnLevelWasLoaded( int level ) {
		// Makes Update look up the current main camera again after a load.
		c_tr = null;
	}
	
	void Update () {

		if ( c_tr == null ) {
			// With no main camera the position stays as it is, and the lookup is retried every
			// frame.
			if ( Camera.main == null ) return;
			
			//カメラに追従する
			c_tr = Camera.main.transform;
		}
	
		//カメラと同じ位置に移動
		tr.position = c_tr.position;
	}

	void OnDestroy () {
		instance = null;
	}
	
	void _Play ( AudioClip clip, float delay = 0f ) {
		if ( clip == null ) return;

		// Only exactly zero plays immediately; any other value goes through a coroutine.
		if ( delay == 0f ) {
			_PlayOneShot( clip );
		}
		else {
			StartCoroutine( _PlayOneShotDelayed( clip, delay ) );
		}
	}

	void _PlayOneShot( AudioClip clip ) {
		
		//再生
		source.PlayOneShot( clip );
	}

	IEnumerator _PlayOneShotDelayed( AudioClip clip, float delay ) {
		yield return new WaitForSeconds( delay );

		_PlayOneShot( clip );
	}

	IEnumerator _Load_n_Play( string name, float delay = 0f ) {
		
		//名前から　AudioClip 読み込み
		AudioClip clip = Resources.Load( name, typeof(AudioClip) ) as AudioClip;
		if ( clip == null ) {
			if ( Debug.isDebugBuild ) Debug.LogError( "can't load AudioClip : " + name );
			yield break;
		}

		yield return new WaitForSeconds( delay );

		//再生
		_PlayOneShot( clip );
	}

	public static float Play ( AudioClip clip, float delay = 0f ) {

		ValidateModule();

		if ( instance == null || clip == null ) return 0f;

		instance._Play( clip, delay );

		// The delay is not included: a 1.5 second clip with a delay of 2 still returns 1.5.
		return clip.length;
	}

	public static void PlayFromResources ( string name, float delay = 0f ) {
		
		ValidateModule();

		if ( instance == null ) return;

		// Returns nothing, because the clip is only loaded inside the coroutine.
		instance.StartCoroutine( instance._Load_n_Play( name, delay ) );
	}

	public static void ValidateModule () {
		if ( instance == null ) {
			GameObject go = Resources.Load( "audio_module/sound_effect_module" ) as GameObject;

			// A missing prefab leaves instance null, so callers return without playing.
			if ( go == null ) return;
			
			Object.Instantiate( go );
		}
	}


	//汎用サウンドを再生するメソッド群
	public static void PlayDefaultButtonTouch() {

		ValidateModule();

		if ( instance == null ) return;

		// An unassigned clip is ignored by _Play.
		instance._Play( instance.a_default_button_touch );
	}

	//ミュート
	public bool _IsMute( ) {
		return source.mute;
	}
	public void	_Mute( bool b ) {
		source.mute = b;
	}
	public static bool IsMute( ) {
		if ( instance == null ) return true;

		return instance._IsMute();
	}
	public static void Mute( bool b ) {
		if ( instance == null ) return;

		instance._Mute( b );
	}
}

}
