/*
 * Runs a full-screen loading overlay as a state machine driven by Update. Start_Close fades in the
 * base panel, waits for the icon, fades in the info panel and enters Load. After a short delay,
 * Load calls LoadScene, which discards current resources and loads target_scene asynchronously
 * while showing progress. Start_Open, called from outside, reverses the fades and destroys the
 * overlay. The object survives the load through DontDestroyOnLoad, follows the main camera after
 * each level load, and shows a loading tip picked through Util.ShuffleArray.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GarriNex.Field;
using GarriNex.MainUI;
using TelteLor;
using TelteLor.UI;

namespace GarriNex
{
	public class SceneChanger : MonoBehaviour {

		/// <summary>
		/// step stays at Spawn, the default zero value, until Start_Close runs; Update does nothing
		/// in that step.
		/// </summary>
		public enum Step{
			Spawn=0,
			Close=1,
			Load=2,
			Open=3
		}

		public enum SubStep{
			Fade_ScBase=0,
			Icon_Ani=1,
			Fade_Info=2
		}
		
		public Step step;
		/// <summary>
		/// Both end times are absolute Time.time values; a step_end_time of 0 marks the LoadScene
		/// call as done.
		/// </summary>
		public float step_end_time;
		public SubStep sub_step;
		public float sub_step_end_time;
		public string target_scene;

		public SceneChangeHint hint;
		public int hint_param;
		
		public static SceneChanger base_instance;
		
		TelteLor.Scene.ChildAttachData cad;

		Transform tr;
		Transform cam_tr;
		protected SceneChangerData sc_data;
		AsyncOperation load_ao;

		float last_progress;

		float last_fov = -1;
		SceneChangerData.AttachPos attach_pos = null;

		string[] tutorial_array = null;
		int[] shuffle_array;
		MultiLangType tutorial_lang;
		int tutorial_array_index;

		string loading_text = null;
		
		//==================================================
		void MakeTutorialArray(){
			List<string> tmp_array = new List<string>();
			// Keys LOADING_DESCRIPTION_1 to _99 are probed one by one, so gaps in the numbering
			// are skipped instead of ending the scan.
			for( int i=1; i<100; i++ ){
				if( MultiLangTable.HasString( "LOADING_DESCRIPTION_" + i ) ){
					tmp_array.Add( MultiLangTable.GetString( "LOADING_DESCRIPTION_" + i ) );
				}
			}

			tutorial_array = tmp_array.ToArray();

			shuffle_array = Util.ShuffleArray( tutorial_array.Length );
			tutorial_array_index = 0;
			tutorial_lang = MultiLangTable.GetCurLanguage();
		}

		void Awake () {
			if( tutorial_array == null || tutorial_lang != MultiLangTable.GetCurLanguage() ){
				MakeTutorialArray();
			}

			// Keeping the overlay across LoadLevelAsync lets it cover the switch and run the open
			// phase in the new scene.
			MonoBehaviour.DontDestroyOnLoad( gameObject );
			
			// SceneChangerData must be on the same prefab; AddComponent runs Awake at once, before
			// the subclass Setup.
			sc_data = GetComponent<SceneChangerData>();
			sc_data.info_root.gameObject.SetActive( false );
			sc_data.info_root.SetCallback( gameObject );
			
			// The index is raised before use and clamped to the last tip. With 5 tips, a fresh
			// array shows the tip at shuffle_array[1]; with 1 tip, the clamp brings the index back
			// to 0.
			tutorial_array_index++;
			if( tutorial_array_index >= tutorial_array.Length ){
				tutorial_array_index = tutorial_array.Length - 1;
			}
			sc_data.text_tip.SetText( tutorial_array[ shuffle_array[ tutorial_array_index ] ] );
			sc_data.text_tip.gameObject.SetActive( true );

			base_instance = this;
		}

		void Start () {
		}

		void OnDestroy(){
			base_instance = null;
		}
		
		// Update is called once per frame
		void Update () {
			switch( step ){
			case Step.Close : Process_Close(); break;
			case Step.Load : Process_Load(); break;
			case Step.Open : Process_Open(); break;
			}
		}

		void LateUpdate() {
		}
		
		//==================================================
		public virtual void Start_Close(){
			if( MainUI.UI_Chat.instance != null ){
				MainUI.UI_Chat.instance.gameObject.SetActive( false );
			}

			// Raised here and lowered in Start_Open, so the two calls pair up for each transition.
			InputModule.LayerUp();

			step = Step.Close;
			sub_step = SubStep.Fade_ScBase;
			sub_step_end_time = Time.time + sc_data.sc_base.fade_duration;
			
			sc_data.sc_base.FadeIn();
		}
		
		public virtual void Process_Close(){
			switch( sub_step ){
			case SubStep.Fade_ScBase :
				if( Time.time >= sub_step_end_time ){
					sub_step = SubStep.Icon_Ani;
					sub_step_end_time = Time.time + 0.9f;
				}
				break;
			case SubStep.Icon_Ani :
				if( Time.time >= sub_step_end_time ){
					sc_data.info_root.gameObject.SetActive( true );
					sc_data.info_root.FadeIn();
					sub_step = SubStep.Fade_Info;
					sub_step_end_time = Time.time + sc_data.info_root.fade_duration;
				}
				break;
			case SubStep.Fade_Info :
				if( Time.time >= sub_step_end_time ){
					Start_Load();
				}
				break;
			}
		}
		
		public virtual void Start_Load(){
			step = Step.Load;
			step_end_time = Time.time + 0.1f;
		}

		public virtual void Process_Load(){
			// Zeroing step_end_time makes LoadScene run once. Later frames only refresh the
			// percentage when progress changes, e.g. 0.45 is written as "45" into the
			// MAIN_UI_LOADING format.
			if( step_end_time != 0 && Time.time >= step_end_time ){
				step_end_time = 0;

				LoadScene();
			}

			if( load_ao != null ){
				if( last_progress != load_ao.progress ){
					last_progress = load_ao.progress;

					if( loading_text == null ){
						loading_text = MultiLangTable.GetString( "MAIN_UI_LOADING" );
					}
					
					sc_data.text_loading.SetText( string.Format( loading_text, ((int)(last_progress*100)).ToString() ) );
				}
			}
		}

		void OnCompleteDownloadScene( TelteLor.Scene.AssetManager am ){
			StartCoroutine( _LoadScene() );
		}
		
		public virtual void LoadScene(){
			StartCoroutine( _LoadScene() );
		}
		
		IEnumerator _LoadScene(){
			Screen.sleepTimeout = SleepTimeout.NeverSleep;

			// Only the exact EnterToField type, not a subclass, waits for the field scene to be
			// prepared.
			if( GetType() == typeof(EnterToField) ){
				yield return StartCoroutine( TelteLor.Scene.AssetManager.GetInstance().PrepareFieldScene( target_scene ) );
			}
			
			//========================================
			// 리소스 정리.
			if( MainControl.instance != null ){
				MainControl.instance.DiscardResources();
			}
			
			if( Field.FieldControl.instance != null ){
				Field.FieldControl.instance.DiscardResources();
			}
			
			//========================================
			AsyncOperation ao = Application.LoadLevelAsync( target_scene );
			
			load_ao = ao;

			// Yielding the operation waits for the level load to finish before the final
			// percentage is written.
			yield return ao;

			if( loading_text == null ){
				loading_text = MultiLangTable.GetString( "MAIN_UI_LOADING" );
			}

			sc_data.text_loading.SetText( string.Format( loading_text, ((int)(load_ao.progress*100)).ToString() ) );

			ao.allowSceneActivation = true;
		}
		
		/// <summary>
		/// Returns the whole open time to callers, e.g. an info fade of 0.3 s, an open clip of 0.5
		/// s and a base fade of 0.3 s give 1.1 s; Process_Open steps through the same three parts.
		/// </summary>
		public virtual float Start_Open(){
			InputModule.LayerDown();

			float duration = 0f;
			duration += sc_data.info_root.fade_duration;
			duration += sc_data.icon_ani["open"].length;
			duration += sc_data.sc_base.fade_duration;
			
			step = Step.Open;
			step_end_time = Time.time + duration;
			sub_step = SubStep.Fade_Info;
			sub_step_end_time = Time.time + sc_data.info_root.fade_duration;

			sc_data.info_root.FadeOut();
			
			return duration;
		}
		
		/// <summary>
		/// Walks the sub-steps in the reverse order of close. Destroying the object fires
		/// OnDestroy, which in the subclasses clears instance and the back-button lock.
		/// </summary>
		public virtual void Process_Open(){
			switch( sub_step ){
			case SubStep.Fade_Info :
				if( Time.time >= sub_step_end_time ){
					sub_step = SubStep.Icon_Ani;
					// PlayOpen returns the clip length, so this sub-step lasts exactly as long as
					// the open animation.
					sub_step_end_time = Time.time + PlayOpen();
				}
				break;
			case SubStep.Icon_Ani :
				if( Time.time >= sub_step_end_time ){
					sub_step = SubStep.Fade_ScBase;
					sub_step_end_time = Time.time + sc_data.sc_base.fade_duration;
					sc_data.icon_ani.gameObject.SetActive( false );
					sc_data.sc_base.FadeOut();
				}
				break;
			case SubStep.Fade_ScBase :
				if( Time.time >= sub_step_end_time ){
					MonoBehaviour.Destroy( gameObject );
				}
				break;
			}
		}
		
		float PlayClose(){
			sc_data.icon_ani.Play( "close" );
			return sc_data.icon_ani[ "close" ].length;
		}
		
		float PlayOpen(){
			sc_data.icon_ani.Play( "open" );
			return sc_data.icon_ani[ "open" ].length;
		}
		
		public virtual void OnLevelWasLoaded(){
			// cam_tr is reset so FollowCamera rebinds to the new scene's main camera; if there is
			// none, the overlay keeps its last pose.
			cam_tr = null;
			
			if( UnityEngine.Camera.main != null ){
				FollowCamera( UnityEngine.Camera.main.transform );
			}
		}
		
		public void FollowCamera( Transform c_tr ){

			if( cad == null )
				cad = GetComponent<TelteLor.Scene.ChildAttachData>();
			if( tr == null )
				tr = transform;
			if( cam_tr != c_tr ){
				cam_tr = c_tr;
			}
			// The attach offset is looked up again only when the main camera's field of view
			// changes.
			if( attach_pos == null || last_fov != UnityEngine.Camera.main.fieldOfView ){
				last_fov = UnityEngine.Camera.main.fieldOfView;
				attach_pos = sc_data.GetCurrentAttachPos();
			}
			
			// The offset is in camera space: a camera at the origin facing +Z with offset (0,0,1)
			// puts the overlay at (0,0,1).
			tr.position = cam_tr.position + cam_tr.rotation * attach_pos.offset;
			
			tr.rotation = cam_tr.rotation;

			if( UnityEngine.Camera.main.nearClipPlane > 0.1f )
				UnityEngine.Camera.main.nearClipPlane = 0.1f;
		}

		public void SetHint( SceneChangeHint h, int p ){
			hint = h;
			hint_param = p;
		}

		void OnFadeEnd( bool is_fade_out ){
			if( is_fade_out ){
				sc_data.info_root.gameObject.SetActive( false );
			}
		}

		public void SetIcon( int index ){
			StartCoroutine( _SetIcon( index ) );
		}

		/// <summary>
		/// Index 0 to 3 picks the normal, heroic, champion or dungeon texture, and any other index
		/// throws. A missing texture leaves the icon unchanged.
		/// </summary>
		public IEnumerator _SetIcon( int index ){
			string[] mode_texture = new string[]{ 
				"battle_mode_normal", 
				"battle_mode_heroic", 
				"battle_mode_champion", 
				"battle_mode_dungeon" 
			};
			
			Texture tex = (Texture)Resources.Load( "scene_changer/loading/" + mode_texture[index], typeof(Texture) );
		
			if( tex == null ){
				yield break;
			}

			sc_data = GetComponent<SceneChangerData>();
			sc_data.shield_icon.material.mainTexture = tex;
		}

		public void SetText( string str ){
			sc_data.text_loading.SetText( str );
		}
	}
}
