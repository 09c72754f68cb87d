// Part of the Unity engine's plain stand-in: Application (editor play mode, real folders, scene loading), Time, Screen, SystemInfo.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public enum RuntimePlatform { WindowsEditor = 7, IPhonePlayer = 8, Android = 11 }
	public enum NetworkReachability { ReachableViaLocalAreaNetwork = 2 }
	public enum SystemLanguage { English = 10 }

	public static class Application
	{
		static string _persistent, _cache, _streaming;
		static readonly List<string> levels = new List<string>();

		public static bool isEditor { get; set; }
		public static bool isPlaying { get { return true; } }
		public static RuntimePlatform platform { get; set; }
		public static int targetFrameRate { get; set; }
		public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
		public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
		public static string loadedLevelName { get; private set; }

		static Application() { Reset(); }
		internal static void Reset()
		{
			isEditor = true;
			platform = RuntimePlatform.WindowsEditor;
			loadedLevelName = "";
		}

		static string Dir(string path) { Directory.CreateDirectory(path); return path; }
		static string Root { get { return Path.Combine(Path.GetTempPath(), "garrinex"); } }
		/// <summary>
		/// Unlike Unity's read-only paths, these can be set, and each read of the persistent or
		/// cache path creates the folder.
		/// </summary>
		public static string persistentDataPath { get { return Dir(_persistent ?? Path.Combine(Root, "persistent")); } set { _persistent = value; } }
		public static string temporaryCachePath { get { return Dir(_cache ?? Path.Combine(Root, "cache")); } set { _cache = value; } }
		public static string streamingAssetsPath { get { return _streaming ?? Path.Combine(Root, "Assets", "StreamingAssets"); } set { _streaming = value; } }

		public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }
		public static void Quit() { Engine.quitRequested = true; }

		public static AsyncOperation LoadLevelAsync(string name)
		{
			AsyncOperation op = new AsyncOperation { sceneName = name, allowSceneActivation = true };
			Engine.loads.Add(op);
			return op;
		}

		internal static void LoadNow(string name)
		{
			foreach (GameObject go in Engine.gameObjects.ToArray())
				if (!go.destroyed && go.transform._parent == null && !go.dontDestroy) Engine.DestroyNow(go);
			loadedLevelName = name;
			if (!levels.Contains(name)) levels.Add(name);
			Action<string> build = Engine.SceneLoadingHandler;
			if (build != null) build(name);
			// OnLevelWasLoaded gets the order in which each name was first loaded, not a
			// build-settings index as in Unity.
			foreach (GameObject go in Engine.gameObjects.ToArray()) Engine.Send(go, "OnLevelWasLoaded", levels.IndexOf(name), true);
		}
	}

	public static class Time
	{
		static readonly Stopwatch watch = Stopwatch.StartNew();
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static int frameCount { get; private set; }
		public static float realtimeSinceStartup { get { return (float)watch.Elapsed.TotalSeconds; } }
		public static float timeScale { get; set; } = 1f;

		/// <summary>
		/// Each frame adds exactly frameStep × timeScale, so Time.time tracks the frame count, not
		/// the real clock as in Unity.
		/// </summary>
		internal static void Advance() { frameCount++; deltaTime = Engine.frameStep * timeScale; time += deltaTime; }
		internal static void Reset() { time = deltaTime = 0f; frameCount = 0; timeScale = 1f; }
	}

	public static class Screen
	{
		public static int width = 1280, height = 720;
		public static int sleepTimeout { get; set; }
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class SystemInfo
	{
		static string _id;
		public static string deviceUniqueIdentifier
		{
			get
			{
				if (_id == null)
					using (SHA1 sha = SHA1.Create())
						_id = BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName))).Replace("-", "").ToLowerInvariant();
				return _id;
			}
			set { _id = value; }
		}
	}
}
