/*
 * Unit tests for the framework's components, each building its own GameObjects on the Engine frame
 * loop, which the constructor and Dispose reset so no objects or input layer carry across tests.
 * Helpers make a camera at z = -10, components on new objects, textured sprites, and clicks that
 * press in one frame and release in the next. Wait polls with a short sleep for work done on other
 * threads or by I/O. Server serves byte arrays by path over HTTP for the asset download test.
 * Tests advance frames and then check positions, colours, vertex counts or the callback names Sink
 * records.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Threading;
using TelteLor;
using TelteLor.Audio;
using TelteLor.MiniJSON;
using TelteLor.Scene;
using TelteLor.UI;
using UnityEngine;
using Xunit;

// The TelteLor framework on the engine stand-in's GameObjects and frame loop.
public class TelteLorTests : IDisposable
{
	/// <summary>
	/// Layer 0 matches the layer new controls start on, so buttons take touches until a test raises
	/// the layer.
	/// </summary>
	public TelteLorTests() { Engine.Reset(); InputModule.layer = 0; }
	public void Dispose() { Engine.Reset(); }

	/// <summary>
	/// Controls call back by method name on a given GameObject; each method records a fixed string
	/// so tests can check which callbacks ran and in what order.
	/// </summary>
	class Sink : MonoBehaviour
	{
		public List<string> got = new List<string>();
		void OnBtn(ButtonControl b) { got.Add("click"); }
		void OnFadeEnd(bool fade_out) { got.Add("fade " + fade_out); }
		void OnFadeScreenEffect() { got.Add("screen"); }
		void OnOneTimeCallback() { got.Add("once"); }
	}

	/// <summary>
	/// Gives "Hi " text in English and "An " text in any other language, so the output shows which
	/// language was used.
	/// </summary>
	class Table : MultiLangTable
	{
		public override string GetString(string id, MultiLangType lang) { return lang == MultiLangType.ENGLISH ? "Hi " + id : "An " + id; }
	}

	class Board : ScrollBoardControl
	{
		/// <summary>
		/// Puts the items in place and runs PostBuildItemList, which lays them out as a real build
		/// would.
		/// </summary>
		public void Fill(ScrollBoardItem[] list) { items = list; PostBuildItemList(); }
	}

	static Camera Cam()
	{
		Camera c = new GameObject("cam").AddComponent<Camera>();
		c.transform.position = new Vector3(0, 0, -10);
		return c;
	}

	static T Add<T>(string name, Transform parent = null) where T : Component
	{
		GameObject go = new GameObject(name);
		if (parent != null)
			go.transform.parent = parent;
		return go.AddComponent<T>();
	}

	static Material Mat() { return new Material(Shader.Find("Unlit/Transparent")); }

	static MeshSprite Sprite(string name, Transform parent = null)
	{
		MeshSprite ms = Add<MeshSprite>(name, parent);
		ms.SetShader(Shader.Find("Unlit/Transparent"));
		ms.SetTexture(new Texture2D(4, 4));
		return ms;
	}

	/// <summary>
	/// The press and the release land in separate frames, so a control sees a touch start and then
	/// a touch end.
	/// </summary>
	static void Click(Vector3 screen)
	{
		Engine.SetMousePosition(screen);
		Engine.MouseButton(0, true);
		Engine.RunFrame();
		Engine.MouseButton(0, false);
		Engine.RunFrame();
	}

	static void Near(Vector3 a, Vector3 b) { Assert.True((a - b).magnitude < 1e-3f, a + " != " + b); }

	/// <summary>
	/// The 2 ms sleep gives background downloads and loads time to finish; frames caps how long the
	/// wait runs.
	/// </summary>
	static bool Wait(Func<bool> cond, int frames)
	{
		return Engine.RunUntil(() => { Thread.Sleep(2); return cond(); }, frames);
	}

	[Fact]
	public void MiniJsonRoundTripsAndRejectsMalformedText()
	{
		string text = "{\"a\":1,\"b\":[true,false,null,2.5,\"x\\\"y\\n\"],\"c\":{\"d\":-3,\"e\":{}},\"f\":\"\\u00e9\"}";
		JsonDic dic = Json.Deserialize(text) as JsonDic;
		Assert.Equal(1, dic.GetInt("a"));
		List<object> b = dic.GetArray("b");
		// Numbers with a fraction come back as double, and escaped quotes and newlines are
		// decoded.
		Assert.Equal(new object[] { true, false, null, 2.5, "x\"y\n" }, b.ToArray());
		// Whole numbers are read back as long, so GetLong gives -3L.
		Assert.Equal(-3L, dic.GetDic("c").GetLong("d"));
		Assert.Equal("\u00e9", dic.GetString("f"));
		string again = dic.ConvertToString();
		// A second serialise of the parsed output gives the same text, so the output is stable.
		Assert.Equal(again, ((JsonDic)Json.Deserialize(again)).ConvertToString());
		JsonDic copy = new JsonDic();
		copy.CopyFrom(dic);
		Assert.Equal(again, copy.ConvertToString());
		// A missing key reads as 0 instead of throwing.
		Assert.Equal(0, dic.GetInt("missing"));

		// Unclosed objects or arrays, missing colons or values, bare words, trailing data, an
		// unterminated string and empty text all give null.
		foreach (string bad in new[] { "{\"a\":1", "[1,2", "{\"a\" 1}", "{\"a\":}", "nope", "[1] 2", "\"open", "" })
			Assert.Null(Json.Deserialize(bad));
	}

	[Fact]
	public void EncryptUtilRoundTripsHashesAndLeavesHiddenStringsAsWritten()
	{
		byte[] data = Encoding.UTF8.GetBytes("payload ###");
		byte[] enc = EncryptUtil.Encrypt(data, "key");
		Assert.NotEqual(data, enc);
		Assert.Equal(data, EncryptUtil.Decrypt(enc, "key"));
		// A wrong key fails its padding check or gives other bytes.
		byte[] wrong = null;
		try { wrong = EncryptUtil.Decrypt(enc, "other"); } catch (Exception) { }
		// If Decrypt threw, wrong stays null and still differs from data, so both outcomes pass.
		Assert.NotEqual(data, wrong);
		Assert.Equal(EncryptUtil.ComputeHash("ab_ver.json"), EncryptUtil.ComputeHash("ab_ver.json"));
		Assert.NotEqual(EncryptUtil.ComputeHash("a"), EncryptUtil.ComputeHash("b"));
		// FromXor gives this input back as written.
		Assert.Equal("TFU=", EncryptUtil.FromXor("TFU="));

		string path = Path.Combine(Path.GetTempPath(), "teltelor_json_" + Guid.NewGuid());
		JsonDic dic = new JsonDic();
		dic.Add("lobby", 3);
		dic.WriteToFile(path, "key");
		// The key name does not appear in the written file, so the file is not plain JSON.
		Assert.DoesNotContain("lobby", File.ReadAllText(path));
		Assert.Equal(3, JsonDic.ReadFromFile(path, "key").GetInt("lobby"));
		File.Delete(path);
		// Reading a file that no longer exists gives null.
		Assert.Null(JsonDic.ReadFromFile(path, "key"));
	}

	[Fact]
	public void TextLabelLaysOutLinesAndNumberAndMultiLangLabelsShowTheirText()
	{
		TextLabel t = Add<TextLabel>("label");
		t.font = new Font { material = Mat() };
		t.outline = false;
		t.halign = TextLabel.HAlign.Left;
		// Three glyphs of four vertices each make 12; left-aligned, the first starts at x 0, the
		// second at 0.5 (a 0.5 advance), and the line after the newline sits 1 lower.
		t.SetText("AB\nC");
		Engine.RunFrame();
		Vector3[] v = t.GetComponent<MeshFilter>().mesh.vertices;
		Assert.Equal(12, v.Length);
		Assert.Equal(0f, v[0].x, 3);
		Assert.Equal(0.5f, v[4].x, 3);
		Assert.Equal(v[0].y - 1f, v[8].y, 3);
		Assert.True(t.GetComponent<MeshRenderer>().enabled);

		t.halign = TextLabel.HAlign.Center;
		t.outline = true;
		t.SetText("ABCD");
		Engine.RunFrame();
		v = t.GetComponent<MeshFilter>().mesh.vertices;
		// With outline on, "ABCD" has 32 vertices, eight per glyph. Vertices 16 onward are one set
		// of four quads: the first starts at -1 and the fourth's vertex 1 reaches 1, so the
		// centred 2.0-wide line spans -1 to 1.
		Assert.Equal(32, v.Length);
		Assert.Equal(-1f, v[16].x, 3);
		Assert.Equal(1f, v[16 + 13].x, 3);
		Assert.Equal(-1f, t.GetTotalBegin().x, 3);

		// A wrapped line's inserted "\r\n" builds no glyph: 8 letters (outlined: 64 vertices), each line 2.0 wide, centred.
		t.max_line_width = 100;
		t.SetText("AAAA BBBB");
		Engine.RunFrame();
		Assert.Equal(64, t.GetComponent<MeshFilter>().mesh.vertices.Length);
		Assert.Equal(-1f, t.GetTotalBegin().x, 3);
		Assert.Equal(1f, t.GetTotalEnd().x, 3);

		NumberTextLabel n = t.gameObject.AddComponent<NumberTextLabel>();
		// Counts from 0 to 300 over several frames: it has not finished after one frame, is done
		// within 20, and then shows "300".
		n.SetValue_StartEnd(0, 300);
		Engine.RunFrame();
		Assert.False(n.IsAniEnd());
		Assert.True(Engine.RunUntil(n.IsAniEnd, 20));
		Assert.Equal("300", t.text);

		MultiLangTable old = MultiLangTable.instance;
		MultiLangTable.instance = new Table();
		MultiLangTextLabel ml = Add<MultiLangTextLabel>("ml");
		ml.text_id = "T1";
		Engine.RunFrame();
		// Before any language change the label shows the non-English text.
		Assert.Equal("An T1", ml.GetComponent<TextLabel>().text);
		MultiLangTable.ChangeLanguage(MultiLangType.ENGLISH);
		// ChangeLanguage updates the label at once, with no frame run.
		Assert.Equal("Hi T1", ml.GetComponent<TextLabel>().text);
		MultiLangTable.instance = old;
	}

	[Fact]
	public void TextInputControlTakesWhatIsTyped()
	{
		TextLabel label = Add<TextLabel>("input");
		label.font = new Font { material = Mat() };
		TextInputControl input = label.gameObject.AddComponent<TextInputControl>();
		// The backspace removes the c, so the input and its label both end with "abd".
		Engine.TypeText("abc\bd");
		Engine.RunFrame();
		Assert.Equal("abd", input.GetText());
		Assert.Equal("abd", label.text);
	}

	[Fact]
	public void ButtonControlCallsBackOnATouchInsideItsColliderOnItsLayer()
	{
		Cam();
		ButtonControl btn = Add<ButtonControl>("btn");
		btn.col = btn.gameObject.AddComponent<BoxCollider>();
		Sink sink = Add<Sink>("sink");
		btn.SetCallback(sink.gameObject, "OnBtn");

		// The screen centre hits the collider at the origin, while (100, 100) misses it.
		Click(new Vector3(640, 360, 0));
		Assert.Equal(new[] { "click" }, sink.got);
		Click(new Vector3(100, 100, 0));
		Assert.Single(sink.got);
		// Raising the input layer leaves the button on the old layer, so the click is ignored
		// until SetInputLayer moves it up.
		InputModule.LayerUp();
		Click(new Vector3(640, 360, 0));
		Assert.Single(sink.got);
		BaseControl.SetInputLayer(btn.transform, InputModule.layer);
		Click(new Vector3(640, 360, 0));
		Assert.Equal(2, sink.got.Count);
		// With down_click set, the press alone fires the callback, before any release.
		btn.down_click = true;
		Engine.SetMousePosition(new Vector3(650, 350, 0));
		Engine.MouseButton(0, true);
		Engine.RunFrame();
		Assert.Equal(3, sink.got.Count);
		InputModule.enable_collision = false;
		// The held press is released first, so the next Click starts a new touch while collision
		// is off.
		Engine.MouseButton(0, false);
		Click(new Vector3(640, 360, 0));
		InputModule.enable_collision = true;
		Assert.Equal(3, sink.got.Count);
	}

	[Fact]
	public void ScrollBoardControlScrollsItsItemsWithADragAndSelectsOnATap()
	{
		Cam();
		Board board = Add<Board>("board");
		board.scroll_root = new GameObject("root").transform;
		board.scroll_root.parent = board.transform;
		board.clipper = Add<Clipper>("clip", board.transform);
		board.clipper.begin = new Vector2(-3, -3);
		board.clipper.end = new Vector2(3, 3);
		board.clipper.gameObject.AddComponent<BoxCollider>().size = new Vector3(6, 6, 0);
		ScrollBoardItem[] items = new ScrollBoardItem[10];
		for (int i = 0; i < items.Length; ++i)
		{
			items[i] = Add<ScrollBoardItem>("item" + i, board.scroll_root);
			items[i].col = items[i].gameObject.AddComponent<BoxCollider>();
			// Only item 0 can be hit, so a tap at the centre can select nothing else.
			items[i].col.enabled = i == 0;
			((BoxCollider)items[i].col).center = new Vector3(0, 0, -0.1f);
		}
		board.Fill(items);
		// Items are stacked one unit apart downward, putting item 9 at y -9.
		Assert.Equal(-9f, items[9].transform.localPosition.y, 3);

		// Screen pixels per world unit at depth 10, for a 720-pixel-high view and a 60-degree
		// field of view: 720 / (2 * 10 * tan 30°) ≈ 62.35.
		float px = 720f / (2 * 10 * Mathf.Tan(30 * Mathf.Deg2Rad));
		Engine.SetMousePosition(new Vector3(640, 250, 0));
		Engine.MouseButton(0, true);
		Engine.RunFrame();
		// Dragging 2 * px pixels upward moves scroll_root up by 2 world units.
		Engine.SetMousePosition(new Vector3(640, 250 + 2 * px, 0));
		Engine.RunFrame();
		Assert.Equal(2f, board.scroll_root.localPosition.y, 2);
		Engine.MouseButton(0, false);
		Engine.RunFrames(30);
		// After release the board keeps moving for a while, ending within this range.
		Assert.InRange(board.scroll_root.localPosition.y, 1.9f, 7.15f);

		// The scroll is reset so item 0 is back under the screen centre for the tap.
		board.scroll_root.localPosition = Vector3.zero;
		Click(new Vector3(640, 360, 0));
		Assert.Same(items[0], board.GetSelectedItem());
	}

	[Fact]
	public void ClipperCutsQuadsAndTouchesToItsRect()
	{
		Cam();
		Clipper clip = Add<Clipper>("clip");
		clip.begin = new Vector2(-1, -1);
		clip.end = new Vector2(1, 1);
		clip.transform.localPosition = Vector3.zero;
		Vector2 b = new Vector2(0, 0), e = new Vector2(2, 1), uv_b = Vector2.zero, uv_e = Vector2.one;
		// The quad from x 0 to 2 is cut at the clipper's edge x 1, and its right UV moves to 0.5
		// in proportion, as half the width is kept.
		Assert.Equal(ClipState.Partial, clip.ClipRect(clip.transform, ref b, ref e, ref uv_b, ref uv_e));
		Assert.Equal(1f, e.x, 3);
		Assert.Equal(0.5f, uv_e.x, 3);
		b = new Vector2(3, 0); e = new Vector2(4, 1);
		Assert.Equal(ClipState.Invisible, clip.ClipRect(clip.transform, ref b, ref e, ref uv_b, ref uv_e));
		// (660, 340) is 20 pixels right and 20 up from the centre, about 0.32 units at 62.35
		// pixels per unit, inside the rect; (900, 360) is about 4.2 units right, outside.
		Assert.True(clip.IsTouchInside(new TouchData { pos = new Vector3(660, 340, 0) }));
		Assert.False(clip.IsTouchInside(new TouchData { pos = new Vector3(900, 360, 0) }));

		MeshSprite ms = Sprite("sprite");
		ms.transform.position = new Vector3(1.5f, 0, 0);
		Clipper.Setup_R(ms.gameObject, clip);
		Engine.RunFrame();
		Assert.Equal(ClipState.Partial, ms.last_clip_state);
		Mesh mesh = ms.GetComponent<MeshFilter>().mesh;
		// For a sprite at x 1.5, the clipper's edge at world x 1 is local -0.5, and the kept part
		// of the texture ends at u 0.25.
		Assert.Equal(-0.5f, mesh.vertices[1].x, 3);
		Assert.Equal(0.25f, mesh.uv[1].x, 3);
		ms.transform.position = new Vector3(5, 0, 0);
		Engine.RunFrame();
		// Wholly outside, the sprite is marked PreAppear and its renderer is turned off.
		Assert.Equal(ClipState.PreAppear, ms.last_clip_state);
		Assert.False(ms.GetComponent<MeshRenderer>().enabled);
	}

	[Fact]
	public void AlphaFaderFadesItsRenderersAndCallsBack()
	{
		AlphaFader fader = Add<AlphaFader>("panel");
		MeshSprite ms = Sprite("icon", fader.transform);
		Sink sink = Add<Sink>("sink");
		fader.SetCallback(sink.gameObject);
		// Starts fully faded out, so FadeIn has a full range to cover.
		fader.SetFadeOut();
		Engine.RunFrame();
		fader.FadeIn();
		Engine.RunFrame();
		Assert.True(fader.IsFadingIn());
		// One frame into the fade-in, the child sprite's alpha is part way up.
		Assert.InRange(ms.GetComponent<MeshRenderer>().sharedMaterial.color.a, 0.2f, 0.5f);
		Assert.True(Engine.RunUntil(() => sink.got.Count == 1, 10));
		// OnFadeEnd gets false at the end of a fade-in and true at the end of a fade-out.
		Assert.Equal("fade False", sink.got[0]);
		fader.FadeOut();
		Assert.True(Engine.RunUntil(() => sink.got.Count == 2, 10));
		Assert.Equal("fade True", sink.got[1]);
		Assert.False(fader.IsFadingOut());
	}

	[Fact]
	public void FadeEffectsGaugesAndFrameBoardsSizeAndColourWhatTheyOwn()
	{
		MeshRenderer screen = Add<MeshRenderer>("screen");
		screen.sharedMaterial = Mat();
		FadeScreenEffect fse = screen.gameObject.AddComponent<FadeScreenEffect>();
		fse.fade_duration = 0.1f;
		Sink sink = Add<Sink>("sink");
		fse.callback_object = sink.gameObject;
		// The callback comes with the material at full white; after that the effect fades to clear
		// black and deactivates its object.
		fse.StartEffect(true);
		Assert.True(Engine.RunUntil(() => sink.got.Contains("screen"), 10));
		Assert.Equal(Color.white, screen.material.color);
		Assert.True(Engine.RunUntil(() => !screen.gameObject.activeSelf, 10));
		Assert.Equal(new Color(0, 0, 0, 0), screen.material.color);

		MeshRenderer model = Add<MeshRenderer>("Background");
		model.sharedMaterial = Mat();
		model.sharedMaterial.color = Color.white;
		ModelFader mf = Add<ModelFader>("fader");
		// With targets empty, the renderer changed is the one on the object named Background.
		mf.targets = new Transform[0];
		Engine.RunFrame();
		mf.FadeIn();
		Engine.RunFrames(5);
		// Fading in dims the colour to half grey and swaps in the GarriNex/Blackout/Opaque shader;
		// fading out restores Unlit/Transparent.
		Assert.Equal(new Color(0.5f, 0.5f, 0.5f, 1), model.sharedMaterial.color);
		Assert.Equal("GarriNex/Blackout/Opaque", model.sharedMaterial.shader.name);
		mf.FadeOut();
		Engine.RunFrames(5);
		Assert.Equal("Unlit/Transparent", model.sharedMaterial.shader.name);

		ThreeColorGauge tcg = Add<ThreeColorGauge>("gauge");
		tcg.gauges = new SpriteGauge[3];
		tcg.gauges[0] = Add<SpriteGauge>("g0", tcg.transform);
		tcg.gauges[1] = Add<SpriteGauge>("g1", tcg.transform);
		tcg.gauges[2] = Add<SpriteGauge>("g2", tcg.transform);
		tcg.tex_gauge = new Texture[] { new Texture2D(1, 1), new Texture2D(1, 1), new Texture2D(1, 1) };
		tcg.line_gap = new Transform[0];
		tcg.Setup(new byte[] { 0, 1, 2 }, 2, 1, 1);
		Assert.Equal(1.5f, tcg.gauges[0].transform.localScale.x, 3);
		Assert.Equal(4.5f, tcg.gauges[2].transform.localPosition.x, 3);
		// The asserts put the third segment's share at 0.75 to 1: at 0.75 it is empty, and at
		// 0.875 it fills halfway.
		tcg.SetGaugeNow(0.75f);
		Assert.Equal(1f, tcg.gauges[0].cur_gauge);
		Assert.Equal(1f, tcg.gauges[1].cur_gauge);
		Assert.Equal(0f, tcg.gauges[2].cur_gauge);
		// SetGauge animates: after one frame the third segment is only slightly filled, and within
		// 20 more it reaches 0.5.
		tcg.SetGauge(0.875f);
		Engine.RunFrame();
		Assert.InRange(tcg.gauges[2].cur_gauge, 0.01f, 0.1f);
		Engine.RunFrames(20);
		Assert.Equal(0.5f, tcg.gauges[2].cur_gauge);

		FrameBoard fb = Add<FrameBoard>("frame");
		fb.SetShader(Shader.Find("Unlit/Transparent"));
		fb.SetTexture(new Texture2D(8, 8));
		fb.color = Color.red;
		TextLabel label = Add<TextLabel>("label", fb.transform);
		label.font = new Font { material = Mat() };
		label.SetText("ABCD");
		FrameBoard_ResizeByTextLabel resize = fb.gameObject.AddComponent<FrameBoard_ResizeByTextLabel>();
		resize.target_label = label;
		FrameBoard_Anchor anchor = Add<FrameBoard_Anchor>("anchor");
		anchor.target = fb;
		anchor.align_h = FrameBoard_Anchor.HAlign.Right;
		Engine.RunFrames(3);
		// The frame is resized to 2.2 wide for the 2.0-wide text, and vertices 0 and 15 span that
		// width.
		Assert.Equal(2.2f, fb.size.x, 3);
		Assert.Equal(Color.red, fb.GetComponent<MeshRenderer>().sharedMaterial.color);
		Vector3[] v = fb.GetComponent<MeshFilter>().mesh.vertices;
		Assert.Equal(2.2f, v[0].x - v[15].x, 3);
		// The right-aligned anchor sits on the frame's right end.
		Assert.Equal(fb.GetTotalEnd().x, anchor.transform.position.x, 3);
	}

	class Server : IDisposable
	{
		readonly HttpListener listener = new HttpListener();
		public readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
		public readonly string url;

		public Server()
		{
			// Binding a TcpListener to port 0 and stopping it finds a free port for HttpListener
			// to use.
			var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			url = "http://127.0.0.1:" + port;
			listener.Prefixes.Add(url + "/");
			listener.Start();
			new Thread(Serve) { IsBackground = true }.Start();
		}

		void Serve()
		{
			while (listener.IsListening)
			{
				HttpListenerContext ctx;
				// GetContext throws once the listener is closed, which ends the serving thread.
				try { ctx = listener.GetContext(); } catch { return; }
				byte[] body;
				// The path without its leading slash is the key; an unknown path gets a 404 with
				// an empty body.
				if (!files.TryGetValue(ctx.Request.Url.AbsolutePath.TrimStart('/'), out body))
				{
					ctx.Response.StatusCode = 404;
					body = new byte[0];
				}
				ctx.Response.ContentLength64 = body.Length;
				ctx.Response.OutputStream.Write(body, 0, body.Length);
				ctx.Response.Close();
			}
		}

		public void Dispose() { listener.Close(); }
	}

	static byte[] Zip(string entry, byte[] data)
	{
		MemoryStream ms = new MemoryStream();
		// leaveOpen keeps ms usable after the archive is disposed, and disposing it before ToArray
		// writes the finished archive into ms.
		using (ZipArchive zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
		using (Stream s = zip.CreateEntry(entry).Open())
			s.Write(data, 0, data.Length);
		return ms.ToArray();
	}

	[Fact]
	public void AssetManagerDownloadsUnzipsCachesAndLoadsABundle()
	{
		Application.temporaryCachePath = Path.Combine(Path.GetTempPath(), "teltelor_cache_" + Guid.NewGuid());
		AssetManager.PrepareSingleton("bundle key");
		AssetManager am = AssetManager.GetInstance();
		string root = AssetBundleCache.instance.GetCacheRoot();
		Directory.CreateDirectory(root);
		// The bundle's file name on the server; the zip entry inside it is named with the hash of
		// that name.
		string bundle = am.MakeAssetName(AssetType.lobby, 0);
		using (Server server = new Server())
		{
			server.files["ab_ver.json"] = Encoding.UTF8.GetBytes("{\"lobby\":2}");
			server.files[bundle] = Zip(EncryptUtil.ComputeHash(bundle), new byte[] { 1, 2, 3 });
			am.SetDownloadUrl(server.url);
			am.StartCoroutine(am.Load_VersionTable());
			Assert.True(Wait(() => am.GetVersion("lobby") == 2, 500));
			am.StartCoroutine(am.Check_n_Load(AssetType.lobby, false));
			// Waits until the cache records the lobby bundle, index 0, at version 2.
			Assert.True(Wait(() => AssetBundleCache.instance.IsCached(AssetType.lobby, 0, 2), 2000));
		}
		// The unzipped bytes are stored in the cache root under the hashed name.
		Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(root, EncryptUtil.ComputeHash(bundle))));
		// The version table is also kept in the cache, encrypted with AssetBundleCache.encrypt_key
		// under the hash of its name.
		JsonDic table = JsonDic.ReadFromFile(root + "/" + EncryptUtil.ComputeHash("ab_ver.json"), AssetBundleCache.encrypt_key);
		Assert.Equal(2, table.GetInt("lobby"));
		AssetLoadResult r = new AssetLoadResult();
		AssetManager.Load("lobby_bg", typeof(GameObject), AssetType.lobby, r);
		Assert.True(Engine.RunUntil(() => r.obj_result != null, 5));
		Directory.Delete(Application.temporaryCachePath, true);
	}

	[Fact]
	public void PoolHandsOutAndTakesBackInstances()
	{
		Pool pool = Add<Pool>("pool");
		Transform src = new GameObject("bullet").transform;
		// Spawn gives a new instance, never the source itself.
		Transform a = Pool.Spawn(src);
		Assert.NotSame(src, a);
		Assert.True(a.gameObject.activeSelf);
		Pool.Despawn(a);
		// Despawn parks the instance, inactive, under a child of the pool object; the next Spawn
		// hands back that same instance and detaches it, and a further Spawn must make a new one.
		Assert.Same(pool.transform, a.parent.parent);
		Assert.False(a.gameObject.activeInHierarchy);
		Assert.Same(a, Pool.Spawn(src));
		Assert.Null(a.parent);
		Assert.NotSame(a, Pool.Spawn(src));
	}

	[Fact]
	public void AudioModulesPlayStopAndMute()
	{
		AudioSource bgm = Add<AudioSource>("bgm");
		bgm.gameObject.AddComponent<BGMModule>();
		AudioClip clip = new AudioClip { length = 2 };
		BGMModule.Play(clip, true);
		Assert.Same(clip, bgm.clip);
		Assert.True(bgm.isPlaying);
		BGMModule.Mute(true);
		Assert.True(BGMModule.IsMute());
		// Stop with a time clears the clip and stops play within 20 frames.
		BGMModule.Stop(0.5f);
		Assert.True(Engine.RunUntil(() => bgm.clip == null, 20));
		Assert.False(bgm.isPlaying);
		// The third argument delays the start: the clip is set only after some frames.
		BGMModule.Play(clip, false, 0.5f);
		Assert.Null(bgm.clip);
		Assert.True(Engine.RunUntil(() => bgm.clip == clip, 20));
		BGMModule.Stop();
		Assert.False(bgm.isPlaying);

		AudioSource se = Add<AudioSource>("se");
		se.gameObject.AddComponent<SoundEffectModule>();
		// Play returns the clip length, 2.
		Assert.Equal(2f, SoundEffectModule.Play(clip));
		Assert.False(SoundEffectModule.IsMute());
		SoundEffectModule.Mute(true);
		Assert.True(SoundEffectModule.IsMute());
	}

	[Fact]
	public void PictureDataManagerLoadsAPictureThroughWWWAndCachesIt()
	{
		Application.temporaryCachePath = Path.Combine(Path.GetTempPath(), "teltelor_pic_" + Guid.NewGuid());
		string png = Path.Combine(Path.GetTempPath(), "teltelor_" + Guid.NewGuid() + ".png");
		File.WriteAllBytes(png, new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R', 0, 0, 0, 3, 0, 0, 0, 2, 8, 6, 0, 0, 0 });
		PictureDataManager.PrepareSingleton();
		PictureData pd = PictureDataManager.GetPictureData("file://" + png, "p1.png", null);
		PictureDataManager.instance.LoadPicture(pd);
		Assert.True(Wait(() => pd.state == PictureData.State.Load, 100));
		Assert.Equal(3, pd.tex.width);
		// The loaded picture is saved to the cache path named after its file name.
		Assert.True(File.Exists(PictureDataManager.MakePictureFilePath("p1.png")));
		// A second lookup by the same file name returns the same PictureData, whatever the URL.
		Assert.Same(pd, PictureDataManager.GetPictureData("x", "p1.png"));
		File.Delete(png);
		Directory.Delete(Application.temporaryCachePath, true);
	}

	[Fact]
	public void SceneHelpersMoveWhatTheyOwnEachFrame()
	{
		Camera cam = Cam();
		Transform origin = new GameObject("origin").transform;
		origin.position = new Vector3(1, 2, 3);
		CameraFollowup cf = Add<CameraFollowup>("cf");
		cf.origin = origin;
		cf.local_pos = new Vector3(0, 0, -1);
		FollowTarget ft = Add<FollowTarget>("ft");
		ft.target = origin;
		ft.follow_position = true;
		BillboardRotation bb = Add<BillboardRotation>("bb");
		BillboardRotation_YLock yl = Add<BillboardRotation_YLock>("yl");
		// The camera turns before the first frame, so the billboards face the turned camera.
		cam.transform.rotation = Quaternion.Euler(30, 0, 0);
		FlatShadow shadow = Add<FlatShadow>("shadow", origin);
		ChildAttachData cad = Add<ChildAttachData>("cad");
		cad.local_position = new Vector3(0, 1, 0);
		cad.local_rot = Quaternion.identity;
		cad.local_scale = Vector3.one * 2;
		ChildAttachData.AttachToParent(origin, cad);
		Transform anchor_parent = new GameObject("anchor_parent").transform;
		CameraAlignAnchor caa = Add<CameraAlignAnchor>("caa", anchor_parent);
		caa.camera_fov = 60;
		caa.screen_pos = new Vector3(0.25f, 0.5f, 10);
		Engine.RunFrame();
		// CameraFollowup places itself at origin plus local_pos: (1, 2, 3) + (0, 0, -1) = (1, 2,
		// 2). ChildAttachData puts its object at origin + (0, 1, 0) = (1, 3, 3).
		Near(new Vector3(1, 2, 2), cf.transform.position);
		Near(origin.position, ft.transform.position);
		Near(-cam.transform.forward, bb.transform.forward);
		Assert.Equal(0f, yl.transform.forward.y, 4);
		// The shadow under origin sits just above ground at y 0.001.
		Near(new Vector3(1, 0.001f, 3), shadow.transform.position);
		Near(new Vector3(1, 3, 3), cad.transform.position);
		// The anchor matches the camera's world point for screen (240, 360) at depth 10.
		Near(cam.ScreenToWorldPoint(new Vector3(240, 360, 10)), caa.transform.position);

		ObjShake shake = Add<ObjShake>("shake");
		Engine.RunFrame();
		shake.Shake(0.05f);
		Engine.RunFrame();
		Assert.NotEqual(Vector3.zero, shake.transform.position);
		Engine.RunFrames(10);
		// Ten frames after a 0.05 shake, the object is back at the origin.
		Assert.Equal(Vector3.zero, shake.transform.position);

		Sink sink = Add<Sink>("sink");
		GameObject hider = new GameObject("hide");
		hider.SetActive(false);
		ObjHide hide = hider.AddComponent<ObjHide>();
		hide.start_delay_time = 0.2f;
		hide.hide_object = new GameObject("hidden");
		// The delay is set while the object is inactive, so it is in place when ObjHide starts.
		hider.SetActive(true);
		GameObject doomed = new GameObject("doomed");
		DestroyDelayTime.Setup(doomed, 0.2f);
		OneTimeCallback once = Add<OneTimeCallback>("once");
		once.callback_object = sink.gameObject;
		once.start_delay_time = 0.2f;
		once.StartAction();
		Animation anim = Add<Animation>("anim");
		anim.clip = new AnimationClip { name = "idle", length = 5 };
		anim.AddClip(anim.clip, "idle");
		anim.gameObject.AddComponent<DelayStartAnimation>().delay_time = 0.2f;
		MaterialOffsetAnimation moa = Add<MaterialOffsetAnimation>("moa");
		moa.mat = Mat();
		moa.speed = new Vector2(3, 0);
		MaterialOffsetAnimation2 moa2 = Add<MaterialOffsetAnimation2>("moa2");
		moa2.renderer = moa2.gameObject.AddComponent<MeshRenderer>();
		moa2.renderer.sharedMaterial = Mat();
		moa2.speed = new Vector2(0, -0.3f);
		GravityEffect grav = Add<GravityEffect>("grav");
		grav.gravity_target = origin;
		grav.destroy_distance = 0.5f;
		Engine.RunFrames(3);
		Assert.True(hide.hide_object.activeSelf);
		Assert.False(anim.isPlaying);
		Assert.Empty(sink.got);
		// Three frames moved the offset 0.3 at speed 3, which is 0.1 s; moa2's -0.03 shows as
		// 0.97, so offsets wrap into 0..1.
		Assert.Equal(0.3f, moa.mat.mainTextureOffset.x, 3);
		Assert.Equal(0.97f, moa2.renderer.sharedMaterial.mainTextureOffset.y, 3);
		Engine.RunFrames(5);
		// Eight frames, about 0.27 s, pass every 0.2 s delay: the object is hidden, destroyed, the
		// callback has run and the animation plays.
		Assert.False(hide.hide_object.activeSelf);
		Assert.True(doomed == null);
		Assert.Equal(new[] { "once" }, sink.got);
		Assert.True(anim.isPlaying);
		// The object moves toward origin and is destroyed once within 0.5 of it.
		Assert.True(Engine.RunUntil(() => grav == null, 300));
	}
}
