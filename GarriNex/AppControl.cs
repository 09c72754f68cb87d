/*
 * Keeps one app-wide settings object that survives scene loads. PrepareSingleton creates it on
 * demand. Awake claims the static instance and destroys any later copy, and OnDestroy releases it.
 * The remaining members are getters, PlayerPrefs writes, and share or invite calls that only log
 * here.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GarriNex.SandBox;

namespace GarriNex
{
	// The app root: lives across scenes and runs coroutines for non-MonoBehaviours.
	public class AppControl : MonoBehaviour {

		public static AppControl instance;

		public int gameNo = 0;
		public string gameID = "garrinex";
		public string gameVersion = "1.0.0";
		public bool global_version = false;
		public MarketType market_type = MarketType.PlayGoogle;

		// Launch parameters of a kakao link; null when the app was not started from one.
		public Dictionary<string, string> kakao_execute_url_dic;
		public string system_language_code;

		string adbrix_value = string.Empty;
		bool is_ready = false;

		//==================================================
		public static void PrepareSingleton(){
			if( instance == null ){
				// AddComponent runs Awake at once on this active new object, so instance is set
				// before PrepareSingleton returns.
				new GameObject( "AppControl" ).AddComponent<AppControl>();
			}
		}

		void Awake(){
			// A second copy destroys itself, so instance keeps pointing at the first one.
			if( instance != null && instance != this ){
				Destroy( gameObject );
				return;
			}
			instance = this;
			DontDestroyOnLoad( gameObject );

			// The SystemLanguage enum name is upper-cased, so Korean gives "KOREAN".
			system_language_code = Application.systemLanguage.ToString().ToUpper();
			is_ready = true;
		}

		void OnDestroy(){
			// Only the registered copy clears instance; destroyed duplicates leave it alone, so
			// PrepareSingleton can later create a fresh one.
			if( instance == this ){
				instance = null;
			}
		}

		public bool IsReady(){
			return is_ready;
		}

		public bool IsGlobalVersion(){
			return global_version;
		}

		public MarketType GetMarketType(){
			return market_type;
		}

		//==================================================
		public void ExitToLogin( SceneChangeHint h ){
			EnterToStartup.Spawn( h );
		}

		public void SaveTutorialStep( int step ){
			PlayerPrefs.SetInt( "tutorial_step", step );
			// Save writes PlayerPrefs out now instead of at a normal quit.
			PlayerPrefs.Save();
		}

		public void SaveTutorialState(){
			PlayerPrefs.SetString( "tutorial_state", UserGameFunction.instance.ToString() );
			PlayerPrefs.Save();
		}

		//==================================================
		public void write_adbrix_first_time_experience( string key ){
			// Only logs the key; nothing is stored or sent.
			Debug.Log( "adbrix first time experience : " + key );
		}

		public string get_adbrix_value(){
			return adbrix_value;
		}

		public Coroutine SpawnShareUI( string txt ){
			return StartCoroutine( _SpawnShareUI( txt ) );
		}

		IEnumerator _SpawnShareUI( string txt ){
			// No share sheet on this platform.
			Debug.Log( "share ui : " + txt );
			// The coroutine ends inside the StartCoroutine call, so a caller yielding on it
			// resumes without waiting on any UI.
			yield break;
		}

		public void SpawnFacebookInviteUI(){
			Debug.Log( "facebook invite ui" );
		}
	}
}
