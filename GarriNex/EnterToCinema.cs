/*
 * Sends the game to the "CinemaIntro" scene through the scene-changer overlay, always with icon 0.
 * Spawn runs _Spawn on AppControl, which instantiates the overlay prefab, adds this component and
 * calls Setup to store the hint and start the close fade. instance is set after Setup and cleared
 * when the overlay is destroyed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GarriNex.MainUI;
using TelteLor;

namespace GarriNex
{
	public class EnterToCinema : SceneChanger {
		
		public static EnterToCinema instance;
		
		//==================================================
		public override void LoadScene(){
			base.LoadScene();
		}

		public void Setup( SceneChangeHint h ){
			hint = h;
			this.target_scene = "CinemaIntro";
			SetIcon( 0 );
			Start_Close();
		}
		
		//==================================================
		void OnDestroy(){
			instance = null;
		}
		
		//==================================================
		public static void Spawn( SceneChangeHint h ){
			AppControl.instance.StartCoroutine( _Spawn( h ) );
		}
		
		public static IEnumerator _Spawn( SceneChangeHint h ){
			GameObject new_o = (GameObject)Instantiate( Resources.Load( "scene_changer/scene_changer", typeof(GameObject) ) );
			if( new_o == null ){
				yield break;
			}
			new_o.SetActive( true );
			
			EnterToCinema script = new_o.AddComponent<EnterToCinema>();
			script.Setup( h );
			
			instance = script;
		}
	}
}
