using TelteLor;
using UnityEngine;
using Xunit;

// The scripts outside a namespace: the sprite-sheet effects, SpawnTest and DelayStart, on the engine stand-in.
public class GlobalScriptTests : System.IDisposable
{
	public GlobalScriptTests() { Engine.Reset(); }
	public void Dispose() { Engine.Reset(); }

	static T Add<T>(string name) where T : Component
	{
		// The effect scripts need a renderer, and its material's texture offset is what the
		// asserts read.
		GameObject go = new GameObject(name);
		go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("fx"));
		return go.AddComponent<T>();
	}

	[Fact]
	public void SpriteSheetsStepTheirFramesAndDelayStartPlaysOncePerEnable()
	{
		Effect_SpriteSheet sheet = Add<Effect_SpriteSheet>("sheet");
		sheet.target_index = 4;
		Engine.RunFrame();
		Material m = sheet.GetComponent<Renderer>().material;
		Assert.Equal(new Vector2(1f / 3, -1f / 3), m.mainTextureOffset);

		Effect_SpriteSheetLooping loop = Add<Effect_SpriteSheetLooping>("loop");
		loop.divx = 2;
		loop.divy = 1;
		loop.interval_time = 0.1f;
		loop.loop_limit = 2;
		DelayStart ds = loop.gameObject.AddComponent<DelayStart>();
		ds.delay_time = 0.2f;
		Animation anim = loop.gameObject.AddComponent<Animation>();
		anim.clip = new AnimationClip { name = "fx", length = 0.1f };
		Material lm = loop.GetComponent<Renderer>().material;
		// Playback waits out the 0.2 s start delay, steps to the second of two columns (x 0.5),
		// then stays there with the animation stopped.
		Engine.RunFrames(9);
		Assert.Equal(0f, lm.mainTextureOffset.x);
		Assert.True(anim.isPlaying);
		Engine.RunFrames(2);
		Assert.Equal(0.5f, lm.mainTextureOffset.x);
		Engine.RunFrames(30);
		Assert.Equal(0.5f, lm.mainTextureOffset.x);
		Assert.False(anim.isPlaying);
		// Turning the object off and on makes DelayStart wait again before replaying.
		loop.gameObject.SetActive(false);
		loop.gameObject.SetActive(true);
		Engine.RunFrames(5);
		Assert.False(anim.isPlaying);
		Engine.RunFrames(3);
		Assert.True(anim.isPlaying);
	}

	[Fact]
	public void SpawnTestSpawnsOnAMousePressAndDragsItAlong()
	{
		Camera cam = new GameObject("cam").AddComponent<Camera>();
		SpawnTest st = cam.gameObject.AddComponent<SpawnTest>();
		st.spawn_target = new GameObject("fx");
		st.spawn_target.transform.position = new Vector3(0, 0, 10);
		Engine.RunFrame();
		Assert.False(st.spawn_target.activeSelf);
		Engine.SetMousePosition(new Vector3(640, 360, 0));
		Engine.MouseButton(0, true);
		Engine.RunFrame();
		GameObject spawned = GameObject.Find("fx(Clone)");
		Assert.True(spawned.activeSelf);
		Engine.SetMousePosition(new Vector3(740, 360, 0));
		Engine.RunFrame();
		Assert.True(spawned.transform.position.x > 0.5f);
		Engine.MouseButton(0, false);
		Engine.RunFrame();
		// Unity's overloaded null comparison is true for a destroyed object, so releasing the
		// button removes the clone.
		Assert.True(spawned == null);
	}
}
