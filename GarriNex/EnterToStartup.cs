/*
 * Sends the game to the "Startup" scene through the scene-changer overlay with icon 0. _Spawn
 * instantiates the overlay prefab, adds this component, calls Setup to store the hint and start
 * the close fade, then records instance, which OnDestroy clears.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GarriNex.MainUI;
using TelteLor;

namespace GarriNex
{
	public class EnterToStartup : SceneChanger {
		
		public static EnterToStartup instance;
		
		//==================================================
		public override void LoadScene(){
			base.LoadScene();
		}

		public void Setup( SceneChangeHint h ){
			hint = h;
			this.target_scene = "Startup";
			SetIcon( 0 );
			Start_Close();
		}
		
		//==================================================
		void OnDestroy(){
			instance = null;
		}
		
		//==================================================
		public static Coroutine Spawn( SceneChangeHint h ){
			return AppControl.instance.StartCoroutine( _Spawn( h ) );
		}
		
		public static IEnumerator _Spawn( SceneChangeHint h ){
			GameObject new_o = (GameObject)Instantiate( Resources.Load( "scene_changer/scene_changer", typeof(GameObject) ) );
			if( new_o == null ){
				yield break;
			}
			new_o.SetActive( true );
			
			EnterToStartup script = new_o.AddComponent<EnterToStartup>();
			script.Setup( h );
			
			instance = script;
		}
	}
}
