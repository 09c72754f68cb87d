// Part of the Unity engine's plain stand-in: Resources (files under a settable Resources folder, else blank placeholders), TextAsset, AssetBundle.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;

namespace UnityEngine
{
	public static class Resources
	{
		static string _root;
		static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
		static readonly Dictionary<string, Object> added = new Dictionary<string, Object>();

		public static string root { get { return _root ?? Path.Combine(Application.dataPath, "Resources"); } set { _root = value; } }
		public static void Add(string path, Object asset) { added[path] = asset; }
		internal static void Reset() { assets.Clear(); added.Clear(); }

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static Object Load(string path, Type type)
		{
			Object o;
			if (added.TryGetValue(path, out o) && o != null)
			{
				if (type.IsInstanceOfType(o)) return o;
				if (o is GameObject && typeof(Component).IsAssignableFrom(type)) return ((GameObject)o).GetComponent(type);
			}
			string key = path + "|" + type.FullName;
			if (assets.TryGetValue(key, out o) && o != null) return o;
			o = FromFile(path, type) ?? Placeholder(Path.GetFileName(path), type);
			if (o != null) assets[key] = o;
			return o;
		}

		static Object FromFile(string path, Type type)
		{
			string dir = Path.Combine(root, Path.GetDirectoryName(path) ?? "");
			if (!Directory.Exists(dir)) return null;
			foreach (string f in Directory.GetFiles(dir, Path.GetFileName(path) + ".*"))
			{
				if (f.EndsWith(".meta")) continue;
				byte[] bytes = File.ReadAllBytes(f);
				Object o = null;
				if (type.IsAssignableFrom(typeof(TextAsset)) && !f.EndsWith(".png") && !f.EndsWith(".jpg")) o = new TextAsset(bytes);
				else if (type.IsAssignableFrom(typeof(Texture2D))) { Texture2D t = new Texture2D(2, 2); t.LoadImage(bytes); o = t; }
				if (o != null) { o.name = Path.GetFileName(path); return o; }
			}
			return null;
		}

		internal static Object Placeholder(string name, Type type)
		{
			Object o;
			if (type.IsAssignableFrom(typeof(GameObject))) o = new GameObject(name, true);
			else if (typeof(Component).IsAssignableFrom(type)) return new GameObject(name, true).AddComponent(type);
			else if (type.IsAssignableFrom(typeof(Texture2D))) o = new Texture2D(2, 2);
			else if (type.IsAbstract) return null;
			else
			{
				try { o = (Object)Activator.CreateInstance(type, true); }
				catch (MissingMethodException) { o = (Object)RuntimeHelpers.GetUninitializedObject(type); }
			}
			o.name = name;
			return o;
		}

		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true, progress = 1f }; }
	}

	public class TextAsset : Object
	{
		readonly byte[] _bytes;
		public TextAsset() : this(new byte[0]) { }
		public TextAsset(byte[] bytes) { _bytes = bytes; }
		public byte[] bytes { get { return _bytes; } }
		public string text { get { return new StreamReader(new MemoryStream(_bytes), Encoding.UTF8, true).ReadToEnd(); } }
	}

	public class AssetBundle : Object
	{
		public static AssetBundle CreateFromFile(string path)
		{
			if (!File.Exists(path)) { Debug.LogError("Couldn't open file " + path); return null; }
			return new AssetBundle { name = Path.GetFileName(path) };
		}
		public Object Load(string name, Type type) { return Resources.Placeholder(name, type); }
		public Object[] LoadAll() { return new Object[0]; }
	}
}
