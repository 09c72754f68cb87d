// The host's part: what Unity does to start the game (scenes are not written), run on the engine stand-in.
using System;
using System.IO;
using GameServer;
using GarriNex;
using GarriNex.SandBox;
using UnityEngine;

// Usage: dotnet run --project start [frame limit]
static class Program
{
	static int Main(string[] args)
	{
		// The first argument caps the frames run below; without one, 3000. A value that is not a
		// whole number makes int.Parse throw before anything starts.
		int limit = args.Length > 0 ? int.Parse(args[0]) : 3000;
		// All three Application paths sit in a run folder under the current working directory.
		string run = Path.GetFullPath("run");
		Application.persistentDataPath = Path.Combine(run, "persistent");
		Application.temporaryCachePath = Path.Combine(run, "cache");
		Application.streamingAssetsPath = Path.Combine(run, "StreamingAssets");

		// The address is written back so that SettingPort, given only the variable's name, and any
		// other reader of GARRINEX_SERVER see the same value, default included.
		string addr = Environment.GetEnvironmentVariable("GARRINEX_SERVER") ?? "127.0.0.1:10080";
		Environment.SetEnvironmentVariable("GARRINEX_SERVER", addr);
		if (string.IsNullOrEmpty(StartupControl.asset_url))
			StartupControl.asset_url = "file://" + Path.Combine(AppContext.BaseDirectory, "asset_bundles");

		GameServerStandIn server = new GameServerStandIn();
		server.Start(GameServerStandIn.SettingPort("GARRINEX_SERVER", 10080));
		Debug.Log("game server stand-in on " + server.Address + ", assets from " + StartupControl.asset_url);

		Engine.paced = true;
		Engine.SceneLoading += delegate(string scene)
		{
			// Only the Startup scene gets its controls built here; other scenes load with nothing
			// added by this handler.
			if (scene != "Startup")
				return;
			new GameObject("AppControl").AddComponent<AppControl>();
			new GameObject("StartupControl").AddComponent<StartupControl>();
			GarriNexSandBox.instance.ServerAddr = addr;
			string[] singletons = { "AppControl", "HSPControl", "GarriNexSandBox", "AssetManager" };
			Debug.Log("Startup scene loaded; singletons made: " + string.Join(", ", Array.FindAll(singletons, n => GameObject.Find(n) != null)));
		};
		Application.LoadLevelAsync("Startup");

		// settled is false when limit frames pass first; either way the run goes on to report and
		// stop.
		bool settled = Engine.RunUntil(() => Engine.quitRequested || Application.loadedLevelName == "MainUI_Simple", limit);
		Engine.RunFrame();
		Debug.Log((settled ? "settled in scene " : "frame limit reached in scene ") + Application.loadedLevelName + " at frame " + Time.frameCount
			+ (EnterToMain_Startup.instance != null ? ", EnterToMain_Startup hint " + EnterToMain_Startup.instance.hint : ""));
		server.Stop();
		// The exit code is 0 even when the frame limit was reached; only the log tells the two
		// apart.
		return 0;
	}
}
