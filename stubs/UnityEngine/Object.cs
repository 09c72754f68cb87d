// Part of the Unity engine's plain stand-in: UnityEngine.Object (fake null after Destroy, Instantiate, Destroy, DontDestroyOnLoad, Find).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public enum HideFlags { HideAndDontSave = 13 }

	public class Object
	{
		static int lastId;
		int id = ++lastId;
		string _name;
		internal bool destroyed;


		public virtual string name { get { return _name ?? ""; } set { _name = value; } }
		public HideFlags hideFlags { get; set; }
		public int GetInstanceID() { return id; }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }
		public override bool Equals(object o) { return o is Object ? this == (Object)o : (o == null && this == null); }
		public override int GetHashCode() { return id; }

		static bool IsNull(Object o) { return (object)o == null || o.destroyed; }
		public static bool operator ==(Object a, Object b) { bool an = IsNull(a), bn = IsNull(b); return an || bn ? an && bn : ReferenceEquals(a, b); }
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }

		public static void Destroy(Object obj) { if (!IsNull(obj)) Engine.pendingDestroy.Add(obj); }
		public static void DestroyImmediate(Object obj) { if (!IsNull(obj)) Engine.DestroyNow(obj); }

		/// <summary>
		/// Marks any object, even a child, in this stub, while Unity applies it only to root
		/// GameObjects and logs a warning for others.
		/// </summary>
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if (go == null && target is Component) go = ((Component)target).gameObject;
			if (go != null) go.dontDestroy = true;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			Object[] found = FindObjectsOfType(typeof(T));
			return found.Length > 0 ? (T)found[0] : null;
		}

		/// <summary>
		/// Only components are matched here, so asking for GameObject or a non-component type finds
		/// nothing, whereas Unity returns active GameObjects and other loaded objects of the type.
		/// </summary>
		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in Engine.gameObjects.ToArray())
			{
				if (go.destroyed || !go.activeInHierarchy) continue;
				foreach (Component c in go.components) if (type.IsInstanceOfType(c)) found.Add(c);
			}
			return found.ToArray();
		}

		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			Object clone = Instantiate(original);
			Transform t = clone is GameObject ? ((GameObject)clone).transform : clone is Component ? ((Component)clone).transform : null;
			if (t != null) { t.position = position; t.rotation = rotation; }
			return clone;
		}
		public static Object Instantiate(Object original)
		{
			if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject go = original as GameObject;
			if (go == null && original is Component) go = ((Component)original).gameObject;
			if (go == null)
			{
				// Non-GameObject objects get a shallow memberwise copy in this stub, so reference
				// fields stay shared with the original, while Unity copies serialized data into
				// the clone.
				Object copy = (Object)original.MemberwiseClone();
				copy.id = ++lastId;
				copy.name = original.name + "(Clone)";
				return copy;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject root = CloneTree(go, null, map);
			root.name = go.name + "(Clone)";
			foreach (KeyValuePair<Object, Object> kv in map) if (kv.Key is Component) CopyFields(kv.Key, kv.Value, map, 0);
			Engine.Spawn(root.transform);
			return map[original];
		}

		static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject go = new GameObject(src.name, true);
			go.tag = src.tag; go.hideFlags = src.hideFlags;
			go._activeSelf = src._activeSelf;
			map[src] = go;
			map[src.transform] = go.transform;
			Transform st = src.transform, t = go.transform;
			t.SetParentRaw(parent);
			t.localPosition = st.localPosition; t.localRotation = st.localRotation; t.localScale = st.localScale;
			foreach (Component c in src.components)
			{
				if (c is Transform) continue;
				Component n = go.NewComponent(c.GetType(), false);
				if (c is Behaviour) ((Behaviour)n)._enabled = ((Behaviour)c)._enabled;
				map[c] = n;
			}
			foreach (Transform child in st.children.ToArray()) CloneTree(child.gameObject, t, map);
			return go;
		}

		static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
		{
			for (Type t = src.GetType(); t != typeof(Behaviour) && t != typeof(Component) && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
			{
				bool engineType = t.Assembly == typeof(Object).Assembly;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!engineType && !Engine.IsSerialized(f)) continue;
					f.SetValue(dst, Remap(f.GetValue(src), map, depth));
				}
			}
		}

		static object Remap(object v, Dictionary<Object, Object> map, int depth)
		{
			if (v != null && depth < 7 && Engine.IsSerializableClass(v.GetType()))
			{
				object copy = Activator.CreateInstance(v.GetType(), true);
				CopyFields(v, copy, map, depth + 1);
				return copy;
			}
			Object o = v as Object;
			if ((object)o != null) { Object n; return map.TryGetValue(o, out n) ? n : o; }
			Array a = v as Array;
			if (a != null)
			{
				Array c = (Array)a.Clone();
				if (a.Rank == 1) for (int i = 0; i < c.Length; i++) c.SetValue(Remap(c.GetValue(i), map, depth), i);
				return c;
			}
			IList l = v as IList;
			if (l != null && v.GetType().IsGenericType)
			{
				IList c = (IList)Activator.CreateInstance(v.GetType());
				foreach (object e in l) c.Add(Remap(e, map, depth));
				return c;
			}
			return v;
		}
	}
}
