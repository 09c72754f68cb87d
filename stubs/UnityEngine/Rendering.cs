// Part of the Unity engine's plain stand-in: rendering holders (materials, meshes, textures, renderers, camera, font, gizmos).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object
	{
		static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
		public int renderQueue = 2000;
		/// <summary>
		/// Makes and keeps a shader for any name, where Unity's Find gives null for a shader it
		/// cannot find.
		/// </summary>
		public static Shader Find(string name)
		{
			Shader s;
			if (!shaders.TryGetValue(name, out s)) { s = new Shader(); s.name = name; shaders[name] = s; }
			return s;
		}
	}

	public class Material : Object
	{
		readonly Dictionary<string, object> props = new Dictionary<string, object>();
		Shader _shader;
		int _renderQueue = -1;
		public Material(Shader shader) { _shader = shader; }
		public Material(Material source)
		{
			_shader = source._shader;
			_renderQueue = source._renderQueue;
			foreach (KeyValuePair<string, object> p in source.props) props[p.Key] = p.Value;
			name = source.name;
		}
		public Shader shader { get { return _shader; } set { _shader = value; } }
		public int renderQueue
		{
			get { return _renderQueue >= 0 ? _renderQueue : (_shader != null ? _shader.renderQueue : 2000); }
			set { _renderQueue = value; }
		}
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return Get<Texture>("_MainTex", null); } set { props["_MainTex"] = value; } }
		public Vector2 mainTextureOffset { get { return Get("_MainTex_Offset", Vector2.zero); } set { props["_MainTex_Offset"] = value; } }
		T Get<T>(string key, T def) { object o; return props.TryGetValue(key, out o) && o is T ? (T)o : def; }
		/// <summary>
		/// True for any property once set, plus _Color and _MainTex, whatever the shader; Unity
		/// asks the shader.
		/// </summary>
		public bool HasProperty(string propertyName) { return props.ContainsKey(propertyName) || propertyName == "_Color" || propertyName == "_MainTex"; }
		public Color GetColor(string propertyName) { return Get(propertyName, Color.white); }
		public void SetColor(string propertyName, Color color) { props[propertyName] = color; }
	}

	public class Texture : Object
	{
		public int width { get; set; }
		public int height { get; set; }
	}

	public enum TextureFormat { RGB24 = 3, ARGB32 = 5 }

	public class Texture2D : Texture
	{
		Color32[] pixels;
		public TextureFormat format { get; private set; }
		public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			this.width = width; this.height = height; this.format = format;
			pixels = new Color32[width * height];
		}
		/// <summary>
		/// miplevel is ignored and the full-size pixels come back, where Unity gives that mip
		/// level's pixels.
		/// </summary>
		public Color32[] GetPixels32(int miplevel) { return (Color32[])pixels.Clone(); }
		public void SetPixels32(Color32[] colors) { pixels = (Color32[])colors.Clone(); }
		public void Apply() { }
		// Reads the size from a PNG or JPEG header; the pixels stay blank.
		public bool LoadImage(byte[] data)
		{
			int w = 0, h = 0;
			if (data == null) return false;
			if (data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
			{
				w = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
				h = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
				format = TextureFormat.ARGB32;
			}
			else if (data.Length >= 4 && data[0] == 0xFF && data[1] == 0xD8)
			{
				for (int i = 2; i + 8 < data.Length; )
				{
					if (data[i] != 0xFF) { i++; continue; }
					int m = data[i + 1];
					if (m >= 0xC0 && m <= 0xC3) { h = (data[i + 5] << 8) | data[i + 6]; w = (data[i + 7] << 8) | data[i + 8]; break; }
					if (m == 0xD8 || m == 0x01 || (m >= 0xD0 && m <= 0xD7)) { i += 2; continue; }
					i += 2 + ((data[i + 2] << 8) | data[i + 3]);
				}
				format = TextureFormat.RGB24;
			}
			if (w <= 0 || h <= 0) return false;
			width = w; height = h;
			pixels = new Color32[w * h];
			return true;
		}
	}

	public class Renderer : Component
	{
		Material[] _shared = new Material[0];
		int instancedFor;
		bool instanced { get { return instancedFor == GetInstanceID(); } set { instancedFor = value ? GetInstanceID() : 0; } }
		public bool enabled = true;
		public bool castShadows = true;
		public bool receiveShadows = true;
		public Material sharedMaterial
		{
			get { return _shared.Length > 0 ? _shared[0] : null; }
			set { _shared = new Material[] { value }; instanced = false; }
		}
		public Material[] sharedMaterials { get { return (Material[])_shared.Clone(); } set { _shared = value == null ? new Material[0] : (Material[])value.Clone(); instanced = false; } }
		public Material material
		{
			get { return materials.Length > 0 ? _shared[0] : null; }
			set { sharedMaterial = value; instanced = true; }
		}
		public Material[] materials
		{
			get
			{
				if (!instanced)
				{
					Material[] m = new Material[_shared.Length];
					for (int i = 0; i < m.Length; i++) m[i] = _shared[i] != null ? new Material(_shared[i]) : null;
					_shared = m;
					instanced = true;
				}
				return (Material[])_shared.Clone();
			}
		}
	}

	public class MeshRenderer : Renderer { }
	public class TrailRenderer : Renderer { }

	public class LineRenderer : Renderer
	{
		public void SetVertexCount(int count) { }
		public void SetPosition(int index, Vector3 position) { }
		public void SetWidth(float start, float end) { }
	}

	public class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
		public Vector3[] normals;
		public Vector2[] uv = new Vector2[0];
		public Color32[] colors32;
		public int[] triangles;
		/// <summary>
		/// Only vertices and uv are emptied; Unity's Clear also drops triangles, normals and
		/// colors.
		/// </summary>
		public void Clear(bool keepVertexLayout) { vertices = new Vector3[0]; uv = new Vector2[0]; }
		public void MarkDynamic() { }
	}

	public class MeshFilter : Component
	{
		Mesh _mesh;
		public Mesh sharedMesh { get { return _mesh; } set { _mesh = value; } }
		public Mesh mesh { get { if (_mesh == null) _mesh = new Mesh(); return _mesh; } set { _mesh = value; } }
	}

	public class Light : Behaviour { }

	public class Camera : Behaviour
	{
		static readonly List<Camera> all = new List<Camera>();
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public Color backgroundColor = new Color(0.192f, 0.302f, 0.475f, 0f);

		public Camera() { all.Add(this); }

		/// <summary>
		/// Picks any enabled camera on an active object, earliest made first, without the
		/// MainCamera tag check Unity makes.
		/// </summary>
		public static Camera main
		{
			get
			{
				all.RemoveAll(c => c == null);
				foreach (Camera c in all) if (c.enabled && c.gameObject.activeInHierarchy) return c;
				return null;
			}
		}

		public float aspect { get { return Screen.height > 0 ? (float)Screen.width / Screen.height : 1f; } }

		float TanHalfFov { get { return Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }

		// Screen x/y in pixels from the bottom left; z is the distance in front of the camera.
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float h = TanHalfFov, z = p.z != 0f ? p.z : 1E-06f;
			return new Vector3((p.x / (z * h * aspect) * 0.5f + 0.5f) * Screen.width, (p.y / (z * h) * 0.5f + 0.5f) * Screen.height, p.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			float h = TanHalfFov, z = position.z;
			Vector3 p = new Vector3((position.x / Screen.width * 2f - 1f) * z * h * aspect, (position.y / Screen.height * 2f - 1f) * z * h, z);
			return transform.position + transform.rotation * p;
		}
	}

	public enum FontStyle { Normal }

	public struct CharacterInfo
	{
		public Rect uv;
		public Rect vert;
		public float width;
		public bool flipped;
	}

	// Glyphs have no texture here: a wide script character is size wide, others half of it; control characters have none.
	public class Font : Object
	{
		public delegate void FontTextureRebuildCallback();
		public FontTextureRebuildCallback textureRebuildCallback;
		public Material material = new Material(Shader.Find("Font"));
		/// <summary>
		/// Every character counts as present, unlike Unity, which checks the font.
		/// </summary>
		public bool HasCharacter(char c) { return true; }
		public void RequestCharactersInTexture(string characters, int size, FontStyle style) { }
		public bool GetCharacterInfo(char ch, out CharacterInfo info, int size)
		{
			info = new CharacterInfo();
			if (char.IsControl(ch)) return false;
			info.width = ch >= 0x1100 ? size : size * 0.5f;
			info.vert = new Rect(0f, 0f, info.width, -size);
			return true;
		}
	}

	public static class Gizmos
	{
		public static Color color { get; set; }
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
	}

	public struct LayerMask
	{
		static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "ui" };
		/// <summary>
		/// Names come from this fixed table, not from the project's layer settings Unity reads; an
		/// unknown name gives -1 as in Unity.
		/// </summary>
		public static int NameToLayer(string layerName) { return Array.IndexOf(names, layerName); }
	}
}
