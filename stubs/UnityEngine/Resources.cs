// Part of the Unity engine's plain stand-in: Resources (what Resources.Add was given, else blank placeholders), TextAsset, AssetBundle.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
		static readonly Dictionary<string, Object> added = new Dictionary<string, Object>();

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
			// A path with no asset still gets a blank object of the asked type, cached per path
			// and type, where Unity's Load gives null.
			o = Placeholder(Path.GetFileName(path), type);
			if (o != null) assets[key] = o;
			return o;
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
		public byte[] bytes { get { return new byte[0]; } }
		public string text { get { return ""; } }
	}

	public class AssetBundle : Object
	{
		public static AssetBundle CreateFromFile(string path)
		{
			if (!File.Exists(path)) { Debug.LogError("Couldn't open file " + path); return null; }
			return new AssetBundle { name = Path.GetFileName(path) };
		}
		/// <summary>
		/// Any name gives a blank placeholder; Unity returns the bundle's asset, or null.
		/// </summary>
		public Object Load(string name, Type type) { return Resources.Placeholder(name, type); }
		public Object[] LoadAll() { return new Object[0]; }
	}
}
