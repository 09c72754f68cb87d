/*
 * Builds a quad mesh for a texture, repeats the quad along x and trims each copy through an
 * optional Clipper. It then assigns a shared material keyed by shader, texture and render queue.
 * Setters only change a field and set rebuild_sprite, and LateUpdate rebuilds at most once per
 * frame. It also rebuilds whenever the object moves while a clipper is set, because the clip
 * depends on world position. Alpha fading swaps in a private copy of the material tinted with the
 * fade color, and every rebuild recreates that copy after the material is renewed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TelteLor.Scene;
using QueueTag = ModifyRenderQueue.QueueTag;

namespace TelteLor.UI
{
	// A textured quad repeated repeat_count times along x, cut by the clipper.
	[RequireComponent(typeof(MeshFilter))]
	[RequireComponent(typeof(MeshRenderer))]
	public class MeshSprite : RenderBase
	{
		public Shader shader;
		public Texture texture;
		public Color32 color = Color.white;
		public QueueTag render_queue = QueueTag.Transparent;
		public int render_queue_offset;
		public Clipper clipper;
		[HideInInspector] public bool rebuild_sprite = true;
		/// <summary>
		/// PreAppear means nothing has been drawn yet, or the last build clipped every quad away.
		/// </summary>
		[HideInInspector] public ClipState last_clip_state = ClipState.PreAppear;

		protected int repeat_count = 1;
		// Part of each quad drawn from its left edge (SpriteGauge's fill).
		protected float fill = 1;

		protected Transform tr;
		protected MeshFilter mf;
		protected MeshRenderer mr;
		Vector3 last_pos;
		bool alpha_fading;
		Color alpha_fading_color = Color.white;
		Material alpha_fade_material;

		/// <summary>
		/// Fills the cached components on first use, so LateUpdate and the fade calls work before
		/// any other setup has run.
		/// </summary>
		void Prepare()
		{
			if (tr == null)
				tr = transform;
			if (mf == null)
				mf = GetComponent<MeshFilter>();
			if (mr == null)
				mr = GetComponent<MeshRenderer>();
		}

		public virtual void LateUpdate()
		{
			Prepare();
			if (clipper != null && tr.position != last_pos)
			{
				last_pos = tr.position;
				rebuild_sprite = true;
			}
			if (rebuild_sprite)
				UpdateMesh();
		}

		public void SetTexture(Texture tex)
		{
			texture = tex;
			rebuild_sprite = true;
		}

		// With a type, from that asset bundle; else from Resources.
		public void SetTexture(string path, AssetType? type = null)
		{
			AssetManager am = AssetManager.GetInstance();
			if (type == null || am == null)
			{
				SetTexture(Resources.Load(path, typeof(Texture)) as Texture);
				return;
			}
			// The coroutine runs on AssetManager, so the load continues even if this object is
			// deactivated meanwhile.
			am.StartCoroutine(_LoadTexture(path, type.Value));
		}

		IEnumerator _LoadTexture(string path, AssetType type)
		{
			AssetLoadResult r = new AssetLoadResult();
			yield return AssetManager.Load(path, typeof(Texture), type, r);
			// Unity's overloaded null check: if this sprite was destroyed during the load, the
			// texture is dropped.
			if (this != null)
				SetTexture(r.obj_result as Texture);
		}

		public void DiscardTexture()
		{
			texture = null;
			rebuild_sprite = true;
		}

		public void SetShader(Shader s)
		{
			shader = s;
			rebuild_sprite = true;
		}

		public void SetRepeatCount(int count)
		{
			repeat_count = count;
			rebuild_sprite = true;
		}

		public void SetColor(Color c)
		{
			color = c;
			rebuild_sprite = true;
		}

		public void Invalidate()
		{
			last_clip_state = ClipState.PreAppear;
			rebuild_sprite = true;
		}

		protected virtual void UpdateMesh()
		{
			rebuild_sprite = false;
			if (shader == null || texture == null || repeat_count <= 0)
			{
				mr.enabled = false;
				return;
			}

			List<Vector3> vertices = new List<Vector3>();
			List<Vector2> uvs = new List<Vector2>();
			List<Color32> colors = new List<Color32>();
			List<int> triangles = new List<int>();
			ClipState state = ClipState.Entire;
			for (int i = 0; i < repeat_count; ++i)
			{
				// Quad i spans x from 2i - repeat_count, is 2 units wide at full fill, and spans y
				// from -1 to 1. With repeat_count 3 the quads start at -3, -1 and 1, so the row
				// covers -3 to 3 around the pivot. Fill 0.5 keeps the left half of each quad and
				// limits u to 0..0.5.
				Vector2 b = new Vector2(i * 2 - repeat_count, -1);
				Vector2 e = new Vector2(b.x + 2 * fill, 1);
				Vector2 uv_b = Vector2.zero;
				Vector2 uv_e = new Vector2(fill, 1);
				if (clipper != null)
				{
					// ClipRect may move the corners and their uvs in place. A single Partial quad
					// makes the state of the whole sprite Partial.
					ClipState s = clipper.ClipRect(tr, ref b, ref e, ref uv_b, ref uv_e);
					if (s == ClipState.Invisible)
						continue;
					if (s == ClipState.Partial)
						state = ClipState.Partial;
				}
				int n = vertices.Count;
				// Corners are added as bottom-left, bottom-right, top-left, top-right, and the two
				// triangles below index them from base n.
				vertices.Add(new Vector3(b.x, b.y));
				vertices.Add(new Vector3(e.x, b.y));
				vertices.Add(new Vector3(b.x, e.y));
				vertices.Add(new Vector3(e.x, e.y));
				uvs.Add(uv_b);
				uvs.Add(new Vector2(uv_e.x, uv_b.y));
				uvs.Add(new Vector2(uv_b.x, uv_e.y));
				uvs.Add(uv_e);
				for (int k = 0; k < 4; ++k)
					colors.Add(color);
				triangles.AddRange(new int[] { n, n + 2, n + 1, n + 1, n + 2, n + 3 });
			}
			if (vertices.Count == 0)
			{
				last_clip_state = ClipState.PreAppear;
				mr.enabled = false;
				return;
			}
			last_clip_state = state;

			Mesh mesh = mf.mesh;
			if (mesh == null)
			{
				mesh = new Mesh();
				mf.mesh = mesh;
			}
			// Vertices are assigned before triangles, because Unity rejects triangle indices
			// beyond the current vertex count.
			mesh.Clear(true);
			mesh.vertices = vertices.ToArray();
			mesh.uv = uvs.ToArray();
			mesh.colors32 = colors.ToArray();
			mesh.triangles = triangles.ToArray();
			MarkGarbageCollect();

			// Renewing may replace mr's material, so an active fade makes its own copy again
			// afterwards.
			MatManager.RenewMaterial(mr, shader, texture, (int)render_queue + render_queue_offset);
			mr.enabled = true;
			if (alpha_fading)
				CreateAlphaFadingMaterial();
		}

		public override void SetClipper(Clipper c)
		{
			clipper = c;
			rebuild_sprite = true;
		}

		public override Material CreateAlphaFadingMaterial()
		{
			Prepare();
			if (mr.sharedMaterial == null)
				return null;
			if (alpha_fade_material != null)
				Destroy(alpha_fade_material);
			// The copy belongs to this sprite and is destroyed when the next copy is made or when
			// the fade ends.
			Material mat = new Material(mr.sharedMaterial);
			mat.color = alpha_fading_color;
			mr.sharedMaterial = mat;
			alpha_fade_material = mat;
			return mat;
		}

		public override void StartAlphaFading(Color start_color)
		{
			alpha_fading = true;
			alpha_fading_color = start_color;
			CreateAlphaFadingMaterial();
		}

		public override void SetAlphaFading(Color c)
		{
			if (!alpha_fading)
				StartAlphaFading(c);
			alpha_fading_color = c;
			if (mr.sharedMaterial != null)
				mr.sharedMaterial.color = c;
		}

		public override void EndAlphaFading()
		{
			alpha_fading = false;
			if (alpha_fade_material != null)
			{
				Destroy(alpha_fade_material);
				alpha_fade_material = null;
			}
			if (mr != null && shader != null && texture != null)
				mr.sharedMaterial = MatManager.Find_n_Create(shader, texture, (int)render_queue + render_queue_offset);
		}

		public override void MoveRenderQueueOffset(int delta)
		{
			render_queue_offset += delta;
			rebuild_sprite = true;
		}
	}
}
