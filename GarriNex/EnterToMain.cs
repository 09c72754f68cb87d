/*
 * Sends the game to the "MainUI_Simple" scene through the scene-changer overlay, showing the icon
 * chosen by bi. Spawn runs _Spawn on AppControl to instantiate the overlay prefab, add this
 * component and call Setup. Setup locks the fader's back button, stores the hint and release
 * objects and starts the close fade, and instance is set afterwards. OnDestroy releases the lock
 * and instance once the open phase destroys the overlay.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GarriNex.MainUI;
using TelteLor;

namespace GarriNex
{
	public class EnterToMain : SceneChanger {
		
		public static EnterToMain instance;

		public GameObject[] first_pass_release_objects;
		
		//==================================================
		public override void LoadScene(){
			base.LoadScene();
		}

		public void Setup( GameObject[] fpo, int bi, SceneChangeHint h ){
			TelteLor.UI.AlphaFader.SceneChangeBackButtonLock = true;
			hint = h;
			first_pass_release_objects = fpo;
			this.target_scene = "MainUI_Simple";
			SetIcon( bi );
			Start_Close();
		}
		
		//==================================================
		void OnDestroy(){
			TelteLor.UI.AlphaFader.SceneChangeBackButtonLock = false;
			instance = null;
		}
		
		//==================================================
		public static void Spawn( GameObject[] fpo, int bi, SceneChangeHint h ){
			AppControl.instance.StartCoroutine( _Spawn( fpo, bi, h ) );
		}
		
		public static IEnumerator _Spawn( GameObject[] fpo, int bi, SceneChangeHint h ){
			GameObject new_o = (GameObject)MonoBehaviour.Instantiate( Resources.Load( "scene_changer/scene_changer", typeof(GameObject) ) );
			if( new_o == null ){
				yield break;
			}
			new_o.SetActive( true );
			
			EnterToMain script = new_o.AddComponent<EnterToMain>();
			script.Setup( fpo, bi, h );

			instance = script;
		}
	}
}
