// Part of the Unity engine's plain stand-in: Component, Behaviour and Transform (a real parent/child tree).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Component : Object
	{
		[ThreadStatic] internal static GameObject constructingFor;
		readonly GameObject _gameObject;

		public Component() { _gameObject = constructingFor; }

		public GameObject gameObject { get { return _gameObject; } }
		public Transform transform { get { return _gameObject.transform; } }
		public override string name { get { return _gameObject != null ? _gameObject.name : base.name; } set { if (_gameObject != null) _gameObject.name = value; else base.name = value; } }
		public string tag { get { return _gameObject.tag; } }
		public bool CompareTag(string t) { return _gameObject.tag == t; }

		public Animation animation { get { return GetComponent<Animation>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }

		public T GetComponent<T>() { return _gameObject.GetComponent<T>(); }
		public Component GetComponent(string type) { return _gameObject.GetComponent(type); }
		public T GetComponentInChildren<T>() { T[] all = GetComponentsInChildren<T>(false); return all.Length > 0 ? all[0] : default(T); }
		public T[] GetComponentsInChildren<T>() { return _gameObject.GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return _gameObject.GetComponentsInChildren<T>(includeInactive); }

		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { _gameObject.SendMessage(methodName, value, options); }
		public void SendMessage(string methodName, SendMessageOptions options) { _gameObject.SendMessage(methodName, null, options); }
	}

	public class Behaviour : Component
	{
		internal bool _enabled = true;
		public bool enabled
		{
			get { return _enabled; }
			set { if (_enabled == value) return; _enabled = value; if (this is MonoBehaviour && gameObject != null) Engine.Refresh(transform); }
		}
	}

	public class Transform : Component, IEnumerable
	{
		internal Transform _parent;
		internal readonly List<Transform> children = new List<Transform>();
		Vector3 _lp;
		Quaternion _lr = Quaternion.identity;
		Vector3 _ls = Vector3.one;

		/// <summary>
		/// Only this transform's own setters raise hasChanged, so moving a parent leaves its
		/// children's flags as they were, unlike Unity, which flags them too.
		/// </summary>
		public bool hasChanged { get; set; }
		public Vector3 localPosition { get { return _lp; } set { _lp = value; hasChanged = true; } }
		public Quaternion localRotation { get { return _lr; } set { _lr = value; hasChanged = true; } }
		public Vector3 localScale { get { return _ls; } set { _ls = value; hasChanged = true; } }
		public Vector3 localEulerAngles { get { return _lr.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }

		public Vector3 position
		{
			get { return _parent == null ? _lp : _parent.TransformPoint(_lp); }
			set { localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
		}
		public Quaternion rotation
		{
			get { return _parent == null ? _lr : _parent.rotation * _lr; }
			set { localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
		}
		public Vector3 lossyScale { get { return _parent == null ? _ls : Vector3.Scale(_parent.lossyScale, _ls); } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }
		public Vector3 right { get { return rotation * Vector3.right; } }
		public Vector3 up { get { return rotation * Vector3.up; } }

		public Transform parent
		{
			get { return _parent; }
			set
			{
				if (value == null) value = null;
				if (value == _parent) return;
				Vector3 wp = position, ws = lossyScale;
				Quaternion wr = rotation;
				SetParentRaw(value);
				position = wp;
				rotation = wr;
				Vector3 ps = value != null ? value.lossyScale : Vector3.one;
				localScale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
				Engine.Refresh(this);
			}
		}
		internal void SetParentRaw(Transform p)
		{
			if (_parent != null) _parent.children.Remove(this);
			_parent = p;
			if (p != null) p.children.Add(this);
		}

		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }
		/// <summary>
		/// Walks a copy of the child list, so reparenting or destroying children inside a foreach
		/// still visits every original child, while Unity's enumerator reads the live list by index
		/// and can skip some.
		/// </summary>
		public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }
		public Transform Find(string name)
		{
			Transform t = this;
			foreach (string part in name.Split('/'))
			{
				Transform next = null;
				foreach (Transform c in t.children) if (c.gameObject.name == part) { next = c; break; }
				if (next == null) return null;
				t = next;
			}
			return t;
		}

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 v = _lr * Vector3.Scale(_ls, p) + _lp;
			return _parent == null ? v : _parent.TransformPoint(v);
		}
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			if (_parent != null) p = _parent.InverseTransformPoint(p);
			Vector3 v = Quaternion.Inverse(_lr) * (p - _lp);
			return new Vector3(Div(v.x, _ls.x), Div(v.y, _ls.y), Div(v.z, _ls.z));
		}

		public void Translate(float x, float y, float z) { position += rotation * new Vector3(x, y, z); }
		public void Rotate(float x, float y, float z, Space relativeTo = Space.Self)
		{
			Quaternion q = Quaternion.Euler(x, y, z);
			if (relativeTo == Space.Self) localRotation = _lr * q; else rotation = q * rotation;
		}

		static float Div(float a, float b) { return b == 0f ? 0f : a / b; }
	}
}
