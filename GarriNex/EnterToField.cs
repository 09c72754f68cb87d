/*
 * Sends the game to a field scene named by the caller through the scene-changer overlay. Spawn and
 * _Spawn build the overlay the same way as the other changers. Setup locks the fader's back
 * button, stores the release objects, target, hint and icon, and starts the close fade. The lock
 * lasts until OnDestroy, which runs when the open phase destroys the overlay.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GarriNex.Field;
using GarriNex.MainUI;
using TelteLor;

namespace GarriNex
{
	public class EnterToField : SceneChanger {
		
		public static EnterToField instance;

		public GameObject[] first_pass_release_objects;
		
		//==================================================
		public override void LoadScene(){
			base.LoadScene();
		}
		
		/// <summary>
		/// Creates the field template at the origin in the newly loaded scene, before the base
		/// reattaches the overlay to the main camera.
		/// </summary>
		public override void OnLevelWasLoaded() {
			GameObject o = (GameObject)GameObject.Instantiate( Resources.Load( "field/FieldTemplate", typeof(GameObject) ), Vector3.zero, Quaternion.identity );
			o.SetActive( true );
			
			base.OnLevelWasLoaded();
		}

		/// <summary>
		/// Because this is exactly the EnterToField type, the base _LoadScene prepares the field
		/// scene before loading it.
		/// </summary>
		public virtual void Setup( string field_path, int bi, GameObject[] fpo, SceneChangeHint h ){
			TelteLor.UI.AlphaFader.SceneChangeBackButtonLock = true;
			first_pass_release_objects = fpo;
			this.target_scene = field_path;
			hint = h;
			SetIcon( bi );
			Start_Close();
		}
		
		//==================================================
		void OnDestroy(){
			TelteLor.UI.AlphaFader.SceneChangeBackButtonLock = false;
			instance = null;
		}
		
		//==================================================
		public static void Spawn( string field_path, int bi, GameObject[] fpo, SceneChangeHint h ){
			AppControl.instance.StartCoroutine( _Spawn( field_path, bi, fpo, h ) );
		}
		
		public static IEnumerator _Spawn( string field_path, int bi, GameObject[] fpo, SceneChangeHint h ){
			GameObject new_o = (GameObject)Instantiate( Resources.Load( "scene_changer/scene_changer", typeof(GameObject) ) );
			if( new_o == null ){
				yield break;
			}
			new_o.SetActive( true );

			EnterToField script = new_o.AddComponent<EnterToField>();

			script.Setup( field_path, bi, fpo, h );

			instance = script;
		}
	}
}
