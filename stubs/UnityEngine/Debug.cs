// Part of the Unity engine's plain stand-in: Debug (the log goes to the console and to Engine.Logged).
using System;

namespace UnityEngine
{
	public static class Debug
	{
		public static bool isDebugBuild { get { return true; } }
		public static void Log(object message) { Engine.Log("Log", Str(message)); }
		public static void LogWarning(object message) { Engine.Log("Warning", Str(message)); }
		public static void LogError(object message) { Engine.Log("Error", Str(message)); }
		public static void LogException(Exception exception) { Engine.Log("Exception", exception.ToString()); }
		public static void DrawLine(Vector3 start, Vector3 end) { }
		static string Str(object o) { return o == null ? "Null" : o.ToString(); }
	}
}
