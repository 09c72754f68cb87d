/*
 * Static helpers forward requests to methods of the same name on the current Android activity,
 * which is fetched through the Unity player class on every call. Calls are skipped in the editor
 * or off Android, and the methods that return values give fixed fallbacks there.
 */
using UnityEngine;

namespace TelteLor{
public class AppPlugin
{
	public static AndroidJavaObject GetActivity()
	{  
		// Attaches the calling thread to the Java VM so the JNI calls that follow also work from
		// threads other than the main one.
		AndroidJNI.AttachCurrentThread();
		AndroidJavaClass playerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		return playerClass.GetStatic<AndroidJavaObject>("currentActivity");
	}
	
	public static void StartMoreGames(GameObject callback)
	{
		if(Application.isEditor) return;  
		
		GetActivity().Call("StartMoreGames");
	}
	
	public static void OnMainSceneInitialized()
	{
		if(Application.isEditor) return;
	}
	
	public static void LogAnalyticsEvent(string ev,string param)
	{
		if(Application.isEditor) return;
		
		GetActivity().Call("LogAnalyticsEvent",ev,param);
	}		
	
	public static void AlertView(string title, string msg, string cancel_button_title, string other_button_title, string callback_target, string callback_method) {
		if ( Application.platform != RuntimePlatform.Android ) return;
		
		GetActivity().Call( "AlertView", title, msg, cancel_button_title, other_button_title, callback_target, callback_method );
	}

	public static string GetVersion() {
		// Off Android the result is the fixed text "unknown", not a real version.
		if ( Application.platform != RuntimePlatform.Android ) return "unknown";
		
		return GetActivity().Call<string>( "GetVersion" );
	}

	public static bool IsRooted() {
		// Off Android this reports not rooted.
		if ( Application.platform != RuntimePlatform.Android ) return false;
		
		return GetActivity().Call<bool>( "IsRooted" );
	}
}
}//end of namespace
