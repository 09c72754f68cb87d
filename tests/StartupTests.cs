/*
 * Runs the Startup scene end to end on the Engine frame loop, with real-time pacing and a
 * temporary cache directory, and checks that it reaches MainUI_Simple with the right hint. The
 * constructor resets the engine, points StartupControl.asset_url at the asset bundle folder found
 * relative to this source file, clears the static singletons, and hooks SceneLoading so that
 * loading "Startup" creates AppControl and StartupControl. Dispose restores asset_url and the
 * MultiLangTable saved at construction, clears the singletons and deletes the cache directory.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using GarriNex;
using TelteLor.Scene;
using TelteLor.UI;
using UnityEngine;
using Xunit;

// The first scene "Startup" as Unity loads it (AppControl, StartupControl) on the stand-in's frame loop, assets from the shipped version table.
public class StartupTests : IDisposable
{
	/// <summary>
	/// A GUID in the name gives each test instance its own cache directory.
	/// </summary>
	readonly string cache_dir = Path.Combine(Path.GetTempPath(), "garrinex-startup-" + Guid.NewGuid().ToString("N"));
	readonly string asset_url = StartupControl.asset_url;
	readonly MultiLangTable lang_table = MultiLangTable.instance;

	/// <summary>
	/// Reports only LOADING_DESCRIPTION_1 as present, so the scene changer has exactly one tip id
	/// to find.
	/// </summary>
	class Tips : MultiLangTable
	{
		public override bool HasString(string id, MultiLangType lang) { return id == "LOADING_DESCRIPTION_1"; }
	}

	public StartupTests()
	{
		Engine.Reset();
		// Real-time frames: the version table is read asynchronously.
		Engine.paced = true;
		Application.temporaryCachePath = cache_dir;
		// A fresh install: no asset versions cached yet.
		AssetBundleCache.instance = null;
		EnterToMain_Startup.instance = null;
		// Two GetDirectoryName calls climb from this file's compile-time path to the folder above
		// tests; the asset folder must exist there when the tests run.
		string dir = Path.GetDirectoryName(Path.GetDirectoryName(SourceFile()));
		StartupControl.asset_url = "file://" + Path.Combine(dir, "GarriNex", "StreamingAssets", "asset_bundles");
		// The handler runs on every scene load, but only Startup gets the two control objects.
		Engine.SceneLoading += delegate(string scene)
		{
			if (scene != "Startup")
				return;
			new GameObject("AppControl").AddComponent<AppControl>();
			new GameObject("StartupControl").AddComponent<StartupControl>();
		};
	}

	static string SourceFile([CallerFilePath] string path = null) { return path; }

	public void Dispose()
	{
		StartupControl.asset_url = asset_url;
		MultiLangTable.instance = lang_table;
		EnterToMain_Startup.instance = null;
		AssetBundleCache.instance = null;
		Engine.Reset();
		Engine.paced = false;
		Application.temporaryCachePath = null;
		// A failed delete is ignored, so cleanup never fails the test.
		try { Directory.Delete(cache_dir, true); }
		catch (Exception) { }
	}

	// The scene changer overlay the game ships as a prefab (Resources "scene_changer/scene_changer").
	static void ShipSceneChanger()
	{
		// Dispose restores the table swapped in here.
		MultiLangTable.instance = new Tips();
		GameObject sc = Engine.NewPrefab("scene_changer");
		SceneChangerData d = sc.AddComponent<SceneChangerData>();
		d.info_root = GameServerFixture.Part<PopupPanel>(sc.transform, "info_root");
		d.sc_base = GameServerFixture.Part<AlphaFader>(sc.transform, "sc_base");
		d.icon_ani = GameServerFixture.Part<Animation>(sc.transform, "icon_ani");
		d.shield_icon = GameServerFixture.Part<MeshRenderer>(sc.transform, "shield_icon");
		d.shield_icon.material = new Material(Shader.Find("Unlit/Transparent"));
		d.text_tip = GameServerFixture.Part<MeshFilter>(sc.transform, "text_tip").gameObject.AddComponent<TextLabel>();
		d.text_loading = GameServerFixture.Part<MeshFilter>(sc.transform, "text_loading").gameObject.AddComponent<TextLabel>();
		// Registered under the path the scene changer is loaded from, so the Startup scene can
		// find it.
		Resources.Add("scene_changer/scene_changer", sc);
	}

	[Fact]
	public void ExitToLoginComesBackThroughStartupAndHandsOverToMainUI()
	{
		ShipSceneChanger();
		AppControl.PrepareSingleton();
		AppControl.instance.ExitToLogin(SceneChangeHint.MoveToMain_Login);

		// Up to 600 frames are allowed for the whole exit, reload and handover.
		Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "MainUI_Simple", 600));
		Assert.Equal(SceneChangeHint.MoveToMain_Login, EnterToMain_Startup.instance.hint);
		Assert.True(AssetManager.GetInstance().GetCheckResult());
		Assert.True(AppControl.instance != null);
		// StartupControl is gone once the main UI has taken over, while AppControl survives.
		Assert.True(StartupControl.instance == null);
		// The scene changer opened in Startup and went away.
		Assert.True(Engine.RunUntil(() => EnterToStartup.instance == null, 300));
	}

	[Fact]
	public void AFirstStartWithoutASceneChangerHandsOverWithNoHint()
	{
		// No scene changer is registered in this test, so Startup runs without one and the
		// handover carries SceneChangeHint.None.
		Application.LoadLevelAsync("Startup");

		Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "MainUI_Simple", 300));
		Assert.Equal(SceneChangeHint.None, EnterToMain_Startup.instance.hint);
		Assert.True(AssetManager.GetInstance().GetCheckResult());
	}
}
