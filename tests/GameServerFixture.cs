using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using GameServer;
using GarriNex;
using GarriNex.MainUI;
using GarriNex.Popup;
using GarriNex.SandBox;
using TelteLor.MiniJSON;
using TelteLor.Scene;
using TelteLor.UI;
using UnityEngine;

// The game server's stand-in on a free loopback port, and the client pointed at it in a cache folder of its own.
public class GameServerFixture : IDisposable
{
	// A screen part with blank parts (its prefab is art the build does not have), and their parts down to the given depth;
	// a screen part it names that it sits in (its owner) is that one, and the parts of its serialized holders (buttons, infos)
	// are blank too.
	public static T Blank<T>(T c, int depth = 0) where T : Component
	{
		foreach (FieldInfo fi in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			object v = fi.GetValue(c);
			if (v != null)
			{
				if (!(v is UnityEngine.Object) && v.GetType().IsDefined(typeof(SerializableAttribute), false))
					foreach (FieldInfo hf in v.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
						if (hf.GetValue(v) == null && (hf.FieldType == typeof(Transform) || typeof(Component).IsAssignableFrom(hf.FieldType)))
							hf.SetValue(v, BlankPart(c, hf, 0));
				continue;
			}
			if (typeof(MonoBehaviour).IsAssignableFrom(fi.FieldType))
				for (Transform t = c.transform.parent; t != null && fi.GetValue(c) == null; t = t.parent)
					fi.SetValue(c, t.gameObject.GetComponent(fi.FieldType));
			if (fi.GetValue(c) == null)
				fi.SetValue(c, BlankPart(c, fi, depth));
		}
		return c;
	}

	// A blank screen part under a parent (its owner).
	public static T Part<T>(Transform parent, string name, int depth = 0) where T : Component
	{
		GameObject part = new GameObject(name);
		part.transform.parent = parent;
		return Blank(part.AddComponent<T>(), depth);
	}

	static object BlankPart(Component c, FieldInfo fi, int depth)
	{
		GameObject part = new GameObject(fi.Name);
		part.transform.parent = c.transform;
		if (fi.FieldType == typeof(GameObject))
			return part;
		if (fi.FieldType == typeof(Transform))
			return part.transform;
		if (typeof(Component).IsAssignableFrom(fi.FieldType) && !fi.FieldType.IsAbstract)
			return depth > 0 ? Blank(part.AddComponent(fi.FieldType), depth - 1) : part.AddComponent(fi.FieldType);
		return null;
	}

	// The main scene's controller with the character model, which an asset bundle makes.
	public static void MainScene(PlayerCharacter pc)
	{
		GameObject scene = new GameObject("MainUI_Simple");
		scene.SetActive(false);
		CharModel model = scene.AddComponent<CharModel>();
		model.char_data = pc;
		MainControl.instance = scene.AddComponent<MainControl>();
		typeof(MainControl).GetField("cur_char_model", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(MainControl.instance, model);
	}

	// The common popup of the main scene, with its buttons, their images and texts.
	public static UI_Popup CommonPopup()
	{
		UI_Popup popup = Blank(new GameObject("UI_Popup").AddComponent<UI_Popup>());
		popup.buttons = new ButtonControl[4];
		popup.button_images = new FrameBoard[3];
		popup.button_texts = new TextLabel[3];
		popup.button_colors = new Texture[4];
		for (int i = 0; i < 4; i++)
			popup.buttons[i] = Part<ButtonControl>(popup.transform, i == 1 ? "btn_other" : "btn" + i);
		for (int i = 0; i < 3; i++)
		{
			popup.button_images[i] = Part<FrameBoard>(popup.transform, "img" + i);
			popup.button_texts[i] = Part<TextLabel>(popup.transform, "txt" + i);
		}
		popup.SendMessage("InitSingleton");
		return popup;
	}

	public readonly GameServerStandIn server = new GameServerStandIn();
	readonly MultiLangTable lang_table = MultiLangTable.instance;
	public readonly string cache_dir = Path.Combine(Path.GetTempPath(), "garrinex-signin-" + Guid.NewGuid().ToString("N"));

	class Runner : MonoBehaviour
	{
		public bool finished;
		public IEnumerator Wait(Coroutine c)
		{
			yield return c;
			finished = true;
		}
	}

	public GameServerFixture()
	{
		server.Start(0);
		Application.temporaryCachePath = cache_dir;
		SystemInfo.deviceUniqueIdentifier = "test-" + Guid.NewGuid().ToString("N");
		Engine.Reset();
		// The host makes the cache folder (no client code calls Init).
		RefData.GetInstance().Init();
		// A fresh install: no reference data header in the cache yet.
		RefData.GetInstance().SetRefDataHeader(new JsonDic());
		StartClient();
	}

	// An app start as the Startup scene makes it: fresh scene objects; GarriNexSandBox reads RefData from the cache.
	public void StartClient()
	{
		Engine.Reset();
		AppControl.PrepareSingleton();
		GarriNexSandBox.PrepareSingleton();
		GarriNexSandBox.instance.ServerAddr = server.Address;
		AssetManager.PrepareSingleton(GarriNexConst.GetInstance()._data_encrypt_key);
		AssetManager.GetInstance().SetDownloadUrl("http://" + server.Address + "/cdn/assets");
	}

	public GarriNexSandBox Client { get { return GarriNexSandBox.instance; } }

	// Runs frames until the coroutine ends (real time: the replies come over HTTP).
	public bool Run(Coroutine c)
	{
		Runner r = new GameObject("runner").AddComponent<Runner>();
		r.StartCoroutine(r.Wait(c));
		return RunUntil(() => r.finished);
	}

	// Runs frames until the condition holds.
	public static bool RunUntil(Func<bool> cond)
	{
		Stopwatch sw = Stopwatch.StartNew();
		while (!cond() && sw.Elapsed.TotalSeconds < 30)
		{
			Engine.RunFrame();
			System.Threading.Thread.Sleep(1);
		}
		return cond();
	}

	// The last request of the kind the stand-in received.
	public JsonDic LastSent(string message_id)
	{
		lock (server.Requests)
			return server.Requests.FindLast(r => r.GetString("message_id") == message_id);
	}

	public string SignIn()
	{
		Run(Client.TryToLogin(null, false));
		return Client.GetLoginResult();
	}

	public GameServerStandIn.Account Account
	{
		get { return server.Accounts[Client.GetAccountId()]; }
	}

	public void Dispose()
	{
		server.Stop();
		Engine.Reset();
		Application.temporaryCachePath = null;
		// Parsing ref_ui_text made its table the global one.
		MultiLangTable.instance = lang_table;
		try { Directory.Delete(cache_dir, true); }
		catch (Exception) { }
	}
}
