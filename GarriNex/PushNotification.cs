/*
 * Lazily creates a GameObject named "PushNotification" that carries this component and keeps it in
 * the static instance; SetEnableNotify makes sure that object exists.
 */
using UnityEngine;

namespace GarriNex
{
	public class PushNotification : MonoBehaviour {

		public static PushNotification instance = null;

		//==================================================
		public static void PrepareSingleton(){
			if( instance == null ){
				GameObject go = new GameObject();
				go.name = "PushNotification";
				instance = go.AddComponent<PushNotification>();
			}
		}

		//==================================================
		public static void SetEnableNotify( bool b ){
			PrepareSingleton();
		}
	}
}
