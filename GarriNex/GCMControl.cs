/*
 * Bridges to an Android Java plugin for GCM registration. Awake gives the plugin this GameObject's
 * name as the callback target. Register asks the plugin to register, and the plugin answers
 * through OnGCMCallback with a JSON string; a "register" answer stores reg_id. In the editor no
 * plugin call is made.
 */
using UnityEngine;
using TelteLor;
using TelteLor.MiniJSON;

namespace GarriNex {
	public class GCMControl : MonoBehaviour {

		public static string reg_id = string.Empty;
		
#region plugin function
		
		/// <summary>
		/// Attaches the calling thread to the JVM before any JNI call. It looks up the plugin
		/// instance anew on each call.
		/// </summary>
		public static AndroidJavaObject GetPlugin() {
			AndroidJNI.AttachCurrentThread();
			AndroidJavaClass plugin_class = new AndroidJavaClass("com.evlerel.Common.GStoneCommon");
			return plugin_class.CallStatic<AndroidJavaObject>("GetPluginInstance");
		}
		
		private static void _gcm_setcallback(string name) {
			GetPlugin().Call("_gcm_setcallback", new object[1]{name});
		}
		
		private static void _gcm_register() {
			GetPlugin().Call("_gcm_register", new object[]{});
		}
		
#endregion
		void Awake () {
			if (Application.isEditor == false) {
				_gcm_setcallback(this.gameObject.name);
                DontDestroyOnLoad(gameObject);
			}
		}
		
	    void Start () {
	    }
	
	    void Update () {
	    }
		
		/// <summary>
		/// is_success is true only when "result" is exactly "success"; a missing result gives
		/// false. Only the "register" command is handled, and other commands are ignored.
		/// </summary>
		void OnGCMCallback(string str_data) {
			JsonDic dic = Json.Deserialize(str_data) as JsonDic;
			string cmd = dic.GetString("cmd");
			
			string result_str = dic.GetString("result");
			bool is_success = false;
			if (result_str != null) {
				is_success = (result_str=="success");
			}
			
			switch(cmd) {
			case "register": {
				reg_id = dic.GetString("reg_id");
				Debug.Log("GCM registered :" + reg_id + ":" + is_success);
				break;
				}
			}

			
			
		}

		/// <summary>
		/// For the answer to reach OnGCMCallback, Awake must already have set the callback name.
		/// </summary>
		public static void Register() {
			if (Application.isEditor) {
				return;
			}
			_gcm_register();
		}


	}
}
