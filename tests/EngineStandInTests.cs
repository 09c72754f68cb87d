using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class EngineStandInTests : IDisposable
{
	static readonly List<string> log = new List<string>();

	public EngineStandInTests() { Engine.Reset(); log.Clear(); }
	public void Dispose() { Engine.Reset(); }

	[Serializable]
	public class Slot { public GameObject icon; }

	class Probe : MonoBehaviour
	{
		public Slot slot;
		public List<int> numbers;
		public string label;
		public Probe other;
		public GameObject target;
		void Awake() { log.Add("Awake"); }
		void OnEnable() { log.Add("OnEnable"); }
		void Start() { log.Add("Start"); }
		void Update() { log.Add("Update"); }
		void LateUpdate() { log.Add("LateUpdate"); }
		void OnDisable() { log.Add("OnDisable"); }
		void OnDestroy() { log.Add("OnDestroy"); }
		void Hit(int n) { log.Add("Hit " + n); }
		void OnLevelWasLoaded(int level) { log.Add("Loaded " + Application.loadedLevelName); }
	}

	class Runner : MonoBehaviour
	{
		public IEnumerator Outer()
		{
			log.Add("outer start " + Time.frameCount);
			yield return StartCoroutine(Inner());
			log.Add("outer after inner " + Time.frameCount);
			yield return new WaitForEndOfFrame();
			log.Add("end of frame " + Time.frameCount);
			yield return Nested();
			log.Add("after nested " + Time.frameCount);
			throw new InvalidOperationException("boom");
		}
		IEnumerator Inner()
		{
			yield return new WaitForSeconds(0.5f);
			log.Add("inner done " + Time.frameCount);
		}
		IEnumerator Nested() { yield return null; }
	}

	[Fact]
	public void MessagesRunInUnityOrderAndDestroyedObjectsCompareNull()
	{
		GameObject go = new GameObject("probe");
		Probe p = go.AddComponent<Probe>();
		Assert.Equal(new[] { "Awake", "OnEnable" }, log);
		Assert.NotNull(p.numbers);
		Assert.Equal("", p.label);
		Assert.True(p.other == null);

		Engine.RunFrame();
		Assert.Equal(new[] { "Awake", "OnEnable", "Start", "Update", "LateUpdate" }, log);

		go.SendMessage("Hit", 7);
		go.SendMessage("Missing", SendMessageOptions.DontRequireReceiver);
		go.SetActive(false);
		Engine.RunFrame();
		go.SetActive(true);
		Assert.Equal(new[] { "Hit 7", "OnDisable", "OnEnable" }, log.GetRange(5, 3));
		Assert.Same(go, GameObject.Find("probe"));

		log.Clear();
		GameObject.Destroy(go);
		Assert.False(go == null);
		Engine.RunFrame();
		Assert.True(go == null);
		Assert.True(p == null);
		Assert.False(p);
		Assert.Equal(new[] { "Update", "LateUpdate", "OnDisable", "OnDestroy" }, log);
	}

	[Fact]
	public void CoroutinesWaitForNestedCoroutinesSecondsAndEndOfFrame()
	{
		Engine.frameStep = 0.25f;
		string error = null;
		Engine.Logged += (level, message) => { if (level == "Exception") error = message; };
		Runner r = new GameObject("runner").AddComponent<Runner>();
		r.StartCoroutine(r.Outer());
		Engine.RunFrames(8);
		Assert.Equal(new[] { "outer start 0", "inner done 2", "outer after inner 2", "end of frame 2", "after nested 3" }, log);
		Assert.Contains("boom", error);
	}

	[Fact]
	public void InstantiateClonesHierarchyAndRemapsReferences()
	{
		GameObject prefab = Engine.NewPrefab("item");
		GameObject child = Engine.NewPrefab("icon");
		child.transform.parent = prefab.transform;
		child.transform.localPosition = new Vector3(1f, 2f, 3f);
		Probe p = prefab.AddComponent<Probe>();
		p.target = child;
		p.numbers.Add(5);
		p.slot.icon = child;
		Assert.Empty(log);

		GameObject clone = (GameObject)UnityEngine.Object.Instantiate(prefab, new Vector3(10f, 0f, 0f), Quaternion.identity);
		Probe cp = clone.GetComponent<Probe>();
		Assert.Equal("item(Clone)", clone.name);
		Assert.Equal(new[] { "Awake", "OnEnable" }, log);
		Assert.Same(clone.transform.Find("icon").gameObject, cp.target);
		Assert.NotSame(p.numbers, cp.numbers);
		Assert.Equal(new[] { 5 }, cp.numbers);
		Assert.NotSame(p.slot, cp.slot);
		Assert.Same(cp.target, cp.slot.icon);
		Assert.Equal(new Vector3(11f, 2f, 3f), clone.transform.Find("icon").position);
	}

	[Fact]
	public void LoadLevelAsyncKeepsDontDestroyOnLoadObjects()
	{
		GameObject keep = new GameObject("keep");
		keep.AddComponent<Probe>();
		UnityEngine.Object.DontDestroyOnLoad(keep);
		GameObject scene = new GameObject("scene");
		Engine.SceneLoading += name => new GameObject("built for " + name);
		log.Clear();

		AsyncOperation op = Application.LoadLevelAsync("MainUI_Simple");
		op.allowSceneActivation = false;
		Engine.RunFrames(2);
		Assert.False(op.isDone);
		Assert.Equal(0.9f, op.progress);
		op.allowSceneActivation = true;
		Engine.RunFrame();
		Assert.True(op.isDone);
		Assert.True(scene == null);
		Assert.False(keep == null);
		Assert.NotNull(GameObject.Find("built for MainUI_Simple"));
		Assert.Equal("MainUI_Simple", Application.loadedLevelName);
		Assert.Contains("Loaded MainUI_Simple", log);
	}
}
