using UnityEngine;
using System.Collections;
using GarriNex.SandBox;
using GarriNex.TimeKiller;

namespace GarriNex
{
	// Startup scene: loads the asset bundles while TimeKiller runs, then opens MainUI_Simple.
	public class StartupControl : MonoBehaviour {

		public static StartupControl instance;

		// Asset download address; empty reads the bundles from the streaming assets folder.
		public static string asset_url = System.Environment.GetEnvironmentVariable( "GARRINEX_ASSET_URL" );

		public SceneChangeHint hint;

		bool handed_over = false;

		//==================================================
		void Awake(){
			instance = this;

			if( EnterToStartup.instance != null ){
				hint = EnterToStartup.instance.hint;
				EnterToStartup.instance.Start_Open();
			}

			AppControl.PrepareSingleton();
			HSPControl.PrepareSingleton();
			GarriNexSandBox.PrepareSingleton();
			TelteLor.Scene.AssetManager.PrepareSingleton( GarriNexConst.GetInstance()._data_encrypt_key );
			TelteLor.Scene.AssetManager.GetInstance().SetDownloadUrl( asset_url );
		}

		IEnumerator Start(){
			if( Camera.main != null ){
				TK_Control.Spawn();
			}

			TelteLor.Scene.AssetManager am = TelteLor.Scene.AssetManager.GetInstance();
			yield return am.StartCoroutine( am.Check_n_Load( false ) );
			Debug.Log( "asset check complete : " + am.GetCheckResult() );

			// Nothing to wait for when the mini game is not up.
			if( TK_Control.instance == null ){
				OnTimeKillerEnd();
			}
		}

		void OnDestroy(){
			if( instance == this ){
				instance = null;
			}
		}

		//==================================================
		public void OnTimeKillerEnd(){
			if( handed_over ){
				return;
			}
			handed_over = true;

			EnterToMain_Startup.Spawn( hint );
			Application.LoadLevelAsync( "MainUI_Simple" );
		}
	}
}
