/*
 * Sends the game to the "BattleTest" scene through a scene-changer overlay. Spawn starts _Spawn on
 * AppControl, which instantiates the overlay prefab from Resources, adds this component, and calls
 * Setup to store the objects to release and begin the close fade; only after that does it record
 * instance. When the base class reaches loading, LoadScene destroys those objects, unloads unused
 * assets and forces a collection before the base load runs. OnDestroy clears instance.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GarriNex.MainUI;
using TelteLor;

namespace GarriNex
{
	public class EnterToBattleTest : SceneChanger {
		
		public static EnterToBattleTest instance;

		public GameObject[] first_pass_release_objects;
		
		//==================================================
		public override void LoadScene(){
			if( first_pass_release_objects != null ){
				foreach( GameObject o in first_pass_release_objects ){
					MonoBehaviour.Destroy( o );
				}
				first_pass_release_objects = null;
			}
			
			Resources.UnloadUnusedAssets();
			System.GC.Collect();
			
			base.LoadScene();
		}

		public void Setup( string field_path, GameObject[] fpo ){
			first_pass_release_objects = fpo;
			this.target_scene = field_path;

			Start_Close();
		}
		
		//==================================================
		void OnDestroy(){
			instance = null;
		}
		
		//==================================================
		public static void Spawn( GameObject[] fpo ){
			AppControl.instance.StartCoroutine( _Spawn( fpo ) );
		}
		
		public static IEnumerator _Spawn( GameObject[] fpo ){
			GameObject new_o = (GameObject)Instantiate( Resources.Load( "scene_changer/scene_changer", typeof(GameObject) ) );
			if( new_o == null ){
				yield break;
			}
			new_o.SetActive( true );

			EnterToBattleTest script = new_o.AddComponent<EnterToBattleTest>();

			script.Setup( "BattleTest", fpo );
			
			instance = script;
		}
	}
}
