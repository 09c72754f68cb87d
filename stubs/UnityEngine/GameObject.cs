// Part of the Unity engine's plain stand-in: GameObject (components, activation, Find, tags, SendMessage).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool _activeSelf = true, dontDestroy, isAsset;
		Transform _transform;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, false) { }
		internal GameObject(string name, bool asset)
		{
			this.name = name;
			isAsset = asset;
			_transform = (Transform)NewComponent(typeof(Transform), false);
			if (!asset) Engine.gameObjects.Add(this);
		}

		/// <summary>
		/// Any string can be assigned here, while Unity throws a UnityException when the tag is not
		/// defined in the tag manager.
		/// </summary>
		public string tag = "Untagged";
		public Transform transform { get { return _transform; } }
		public GameObject gameObject { get { return this; } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public bool activeSelf { get { return _activeSelf; } }
		public bool activeInHierarchy { get { return _activeSelf && (_transform._parent == null || _transform._parent.gameObject.activeInHierarchy); } }

		public void SetActive(bool value)
		{
			if (value == _activeSelf) return;
			_activeSelf = value;
			Engine.Refresh(_transform);
		}

		internal Component NewComponent(Type type, bool addRequired)
		{
			if (addRequired)
				foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
					if (r.m_Type0 != null && !r.m_Type0.IsAbstract && GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
			GameObject prev = Component.constructingFor;
			Component.constructingFor = this;
			Component c;
			try { c = (Component)Activator.CreateInstance(type, true); }
			finally { Component.constructingFor = prev; }
			components.Add(c);
			return c;
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			Component c = NewComponent(type, true);
			Engine.FillSerialized(c, 0);
			if (c is MonoBehaviour) Engine.behaviours.Add((MonoBehaviour)c);
			Engine.Refresh(_transform);
			return c;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type)
		{
			foreach (Component c in components) if (type.IsInstanceOfType(c)) return c;
			return null;
		}
		public Component GetComponent(string type)
		{
			foreach (Component c in components) if (c.GetType().Name == type || c.GetType().FullName == type) return c;
			return null;
		}
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { List<T> l = new List<T>(); Collect(l, includeInactive); return l.ToArray(); }

		void Collect<T>(List<T> list, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) return;
			foreach (Component c in components) if (c is T) list.Add((T)(object)c);
			foreach (Transform t in _transform.children) t.gameObject.Collect(list, includeInactive);
		}

		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			if (!Engine.Send(this, methodName, value, value != null) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
		public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			bool any = false;
			foreach (Transform t in _transform.GetComponentsInChildren<Transform>()) any |= Engine.Send(t.gameObject, methodName, value, value != null);
			if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
		}

		public static GameObject Find(string name)
		{
			string[] parts = name.Trim('/').Split('/');
			foreach (GameObject go in Engine.gameObjects)
			{
				if (go.destroyed || !go.activeInHierarchy) continue;
				Transform t = go._transform;
				int i = parts.Length - 1;
				while (i >= 0 && t != null && t.gameObject.name == parts[i]) { t = t._parent; i--; }
				if (i < 0 && (!name.StartsWith("/") || t == null)) return go;
			}
			return null;
		}
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> l = new List<GameObject>();
			// An undefined tag simply matches nothing and gives an empty array in this stub,
			// unlike Unity, which throws a UnityException.
			foreach (GameObject go in Engine.gameObjects) if (!go.destroyed && go.activeInHierarchy && go.tag == tag) l.Add(go);
			return l.ToArray();
		}
	}
}
