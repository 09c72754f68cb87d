/*
 * Builds a nine-slice panel mesh: corner patches keep the corner size while the edges and the
 * centre stretch to size, and frame_only drops the centre. Each LateUpdate caches the components,
 * CheckUpdateMesh decides whether to rebuild, and UpdateMesh clamps the settings, saves them into
 * the last_ fields and calls MakeMesh when a clipper is set, otherwise MakeMesh_NoClipper.
 * MakeMesh clips each patch through the clipper and emits only the patches that are not Invisible.
 * Materials come from MatManager. The alpha-fading calls swap in a private copy of the material
 * until EndAlphaFading restores the cached one.
 */
using UnityEngine;
using System.Collections.Generic;
using QueueTag = ModifyRenderQueue.QueueTag;

namespace TelteLor.UI
{
  [RequireComponent (typeof (MeshFilter))]
  [ExecuteInEditMode]
  [RequireComponent (typeof (MeshRenderer))]
  public class FrameBoard : RenderBase
  {
    public enum HAlign
    {
      Left,
      Right,
      Center
    }

    public enum VAlign
    {
      Top,
      Bottom,
      Center
    }

    public Shader shader;
    public Texture texture;
    /// <summary>
    /// Used twice: as the corner patch size in local units and as the fraction of the texture each
    /// corner takes in UV space, which is why UpdateMesh caps each axis at 0.5.
    /// </summary>
    public Vector2 corner = new Vector2 (0.2f, 0.2f);
    /// <summary>
    /// Full panel size in local units. UpdateMesh raises each axis to at least twice corner so that
    /// the stretched middle spans never go negative.
    /// </summary>
    public Vector2 size = Vector2.one;
    public Color32 color = Color.white;
    public bool frame_only = true;
    /// <summary>
    /// render_queue plus render_queue_offset is the queue value handed to MatManager, so both take
    /// part in choosing the cached material.
    /// </summary>
    public QueueTag render_queue = QueueTag.Transparent;
    public Clipper clipper;
    public Clipper clipper_parent;
    public int render_queue_offset;
    /// <summary>
    /// Set by MakeMesh, and false once any patch clips as Invisible. Check_TotalClipStateChange
    /// uses it to keep rebuilding while the board is partly cut off.
    /// </summary>
    bool is_total_visible;
    [HideInInspector]
    public ClipState last_clip_state = ClipState.Invisible;
    /// <summary>
    /// Starts true so the first LateUpdate builds a mesh. The public setters raise it to force a
    /// rebuild.
    /// </summary>
    bool update_mesh = true;

    public HAlign align_h;
    public VAlign align_v;

    /// <summary>
    /// Settings used for the last build. Only the edit-mode path of CheckUpdateMesh compares
    /// against them, so in play mode a field edit needs a setter to take effect.
    /// </summary>
    Shader last_shader;
    Texture last_texture;
    Vector2 last_corner;
    Vector2 last_size;
    /// <summary>
    /// Holds either the clipper anchor's local position or this transform's world position,
    /// depending on which branch of CheckUpdateMesh stored it.
    /// </summary>
    Vector3 last_pos;
    Color last_color;
    bool last_frame_only;
    QueueTag last_render_queue;
    int last_render_queue_offset;
    HAlign last_align_h;
    VAlign last_align_v;

    bool component_prepare;
    Transform tr;
    MeshFilter mf;
    MeshRenderer mr;
    /// <summary>
    /// Whole-panel rectangle in local space, alignment included, plus its full UV range. Both mesh
    /// builders write these.
    /// </summary>
    Vector2 total_begin, total_end, total_uv_begin, total_uv_end;
    Vector2 clipped_begin, clipped_end, clipped_uv_begin, clipped_uv_end;

    /// <summary>
    /// While alpha_fading is true, every rebuild recreates alpha_fade_material so that the fade
    /// survives a material swap.
    /// </summary>
    bool alpha_fading;
    Color alpha_fading_color = Color.white;
    Material alpha_fade_material;

    void Start ()
    {

    }

    public void SetShader(Shader s)
    {
      shader = s;

      update_mesh = true;
    }

    public void SetTexture(Texture tex)
    {
      texture = tex;
      update_mesh = true;

      if(tr != null)
      {
        // Shifts the stored position by one unit on each axis so it no longer equals tr.position.
        // The next position check in CheckUpdateMesh then treats the board as moved.
        last_pos = tr.position + Vector3.one;
      }
    }

    public void SetSize(Vector2 s)
    {
      size = s;
      update_mesh = true;
    }

    void LateUpdate ()
    {
      // Only the first call does any work, because component_prepare latches after it.
      PrepareComponents ();

      CheckUpdateMesh ();

      if (update_mesh) {
        UpdateMesh ();
      }
    }

    void PrepareComponents ()
    {
      if (component_prepare) {
        return;
      }

      component_prepare = true;

      if (tr == null) {
        tr = transform;
      }

      if (mf == null) {
        mf = GetComponent<MeshFilter> ();
      }

      if (mr == null) {
        mr = GetComponent<MeshRenderer> ();
      }
    }

    void CheckUpdateMesh ()
    {
      // Without both a shader and a texture nothing is flagged, so a rebuild waits until both are
      // set.
      if (shader == null || texture == null) {

        return;
      }

      // In play mode only movement is watched, and only when a clipper is set. Settings changes
      // rely on the setters raising update_mesh.
      if (Application.isPlaying) {

        if (clipper != null) {
          if (clipper.update_anchor != null) {
            // With an anchor, the anchor's local position is tracked instead of this transform.
            // The whole check, including storing last_pos, is skipped while a rebuild is already
            // pending.
            if (last_pos != clipper.update_anchor.localPosition && !update_mesh) {
              if (Check_TotalClipStateChange ()) {
                update_mesh = true;
              }

              last_pos = clipper.update_anchor.localPosition;
            }
          } else {
            // Without an anchor the board's world position is tracked. Unlike the anchor branch,
            // this runs even while a rebuild is pending.
            if (tr.position != last_pos) {
              if (Check_TotalClipStateChange ()) {
                update_mesh = true;
              }

              last_pos = tr.position;
            }
          }
        }

      } else {

        // Edit mode: any difference from the last build's settings forces a rebuild. If nothing
        // differs, only a moved anchor or transform does, and only when a clipper is set.
        if (last_shader == shader && last_texture == texture && last_corner == corner
            && last_size == size && last_color == color
            && last_frame_only == frame_only && last_render_queue == render_queue
            && last_render_queue_offset == render_queue_offset
            && last_align_h == align_h && last_align_v == align_v) {


          if (clipper != null) {
            if (clipper.update_anchor != null) {
              if (last_pos != clipper.update_anchor.localPosition) {
                update_mesh = true;

                last_pos = clipper.update_anchor.localPosition;
              }
            } else {
              if (tr.position != last_pos) {
                update_mesh = true;

                last_pos = tr.position;
              }
            }
          }


        } else {
          update_mesh = true;
        }
      }
    }

    void UpdateMesh ()
    {
      // Cleared first, so a call that bails out on a missing shader or texture does not retry
      // every frame.
      update_mesh = false;

      if (shader == null || texture == null) {
        return;
      }

      // Because corner doubles as a UV fraction, 0.5 is the most each axis can take before the two
      // corners overlap in the texture. The clamp writes back into the public field.
      if (corner.x > 0.5f) {
        corner.x = 0.5f;
      }

      if (corner.y > 0.5f) {
        corner.y = 0.5f;
      }

      // Example: corner.x 0.3 and size.x 0.4 gives size.x 0.6, which leaves a middle span of zero
      // width instead of a negative one.
      if (size.x < corner.x * 2) {
        size.x = corner.x * 2;
      }

      if (size.y < corner.y * 2) {
        size.y = corner.y * 2;
      }

      // Saved after clamping, so the edit-mode comparison matches what was stored and does not
      // rebuild every frame.
      last_shader = shader;
      last_texture = texture;
      last_corner = corner;
      last_size = size;
      last_color = color;
      last_frame_only = frame_only;
      last_render_queue = render_queue;
      last_render_queue_offset = render_queue_offset;
      last_align_h = align_h;
      last_align_v = align_v;


      if (clipper == null) {
        MakeMesh_NoClipper ();
      } else {
        MakeMesh ();
      }
    }

    bool Check_TotalClipStateChange ()
    {
      // Clips the whole panel rectangle from the last build, not single patches, to decide cheaply
      // whether movement needs a rebuild. ClipRect narrows these copies in place.
      clipped_begin = total_begin;
      clipped_end = total_end;
      clipped_uv_begin = total_uv_begin;
      clipped_uv_end = total_uv_end;

      ClipState clip_state = clipper.ClipRect (
                               tr, ref clipped_begin, ref clipped_end, ref clipped_uv_begin, ref clipped_uv_end);

      // Still Visible as a whole: rebuild only if the last build dropped a patch, so a partly
      // clipped board keeps being clipped again as it moves.
      if (clip_state == ClipState.Visible && last_clip_state == ClipState.Visible) {
        if (is_total_visible) {
          return false;
        } else {
          return true;
        }

      } else if (clip_state == ClipState.Invisible && last_clip_state == ClipState.Invisible) {
        return false;

      } else {
        // Any other pair, such as Invisible then Visible, records the new state and asks for a
        // rebuild. last_clip_state changes only here.
        last_clip_state = clip_state;
      }

      return true;

    }

    void MakeMesh ()
    {
      ClipState clip_state;

      List<Vector3> mf_vertices = new List<Vector3> ();
      List<Vector2> mf_uvs = new List<Vector2> ();
      List<int> mf_triangles = new List<int> ();
      List < Color32 > mf_colors = new List < Color32 > ();

      // Patch i runs from span_x[i] to span_y[i] in local units and from span_uv_x[i] to
      // span_uv_y[i] in UV. Index 8 is the centre, so a loop of 8 leaves it out for frame_only.
      Vector2[] span_x = new Vector2[9];
      Vector2[] span_y = new Vector2[9];
      Vector2[] span_uv_x = new Vector2[9];
      Vector2[] span_uv_y = new Vector2[9];

      span_x [0] = new Vector2 (0, 0);
      span_x [1] = new Vector2 (corner.x, 0);
      span_x [2] = new Vector2 (size.x - corner.x, 0);
      span_x [3] = new Vector2 (0, corner.y);
      span_x [8] = new Vector2 (corner.x, corner.y);
      span_x [5] = new Vector2 (size.x - corner.x, corner.y);
      span_x [6] = new Vector2 (0, size.y - corner.y);
      span_x [7] = new Vector2 (corner.x, size.y - corner.y);
      span_x [4] = new Vector2 (size.x - corner.x, size.y - corner.y);

      span_y [0] = new Vector2 (corner.x, corner.y);
      span_y [1] = new Vector2 (size.x - corner.x, corner.y);
      span_y [2] = new Vector2 (size.x, corner.y);
      span_y [3] = new Vector2 (corner.x, size.y - corner.y);
      span_y [8] = new Vector2 (size.x - corner.x, size.y - corner.y);
      span_y [5] = new Vector2 (size.x, size.y - corner.y);
      span_y [6] = new Vector2 (corner.x, size.y);
      span_y [7] = new Vector2 (size.x - corner.x, size.y);
      span_y [4] = new Vector2 (size.x, size.y);


      span_uv_x [0] = new Vector2 (0, 0);
      span_uv_x [1] = new Vector2 (corner.x, 0);
      span_uv_x [2] = new Vector2 (1 - corner.x, 0);
      span_uv_x [3] = new Vector2 (0, corner.y);
      span_uv_x [8] = new Vector2 (corner.x, corner.y);
      span_uv_x [5] = new Vector2 (1 - corner.x, corner.y);
      span_uv_x [6] = new Vector2 (0, 1 - corner.y);
      span_uv_x [7] = new Vector2 (corner.x, 1 - corner.y);
      span_uv_x [4] = new Vector2 (1 - corner.x, 1 - corner.y);

      span_uv_y [0] = new Vector2 (corner.x, corner.y);
      span_uv_y [1] = new Vector2 (1 - corner.x, corner.y);
      span_uv_y [2] = new Vector2 (1, corner.y);
      span_uv_y [3] = new Vector2 (corner.x, 1 - corner.y);
      span_uv_y [8] = new Vector2 (1 - corner.x, 1 - corner.y);
      span_uv_y [5] = new Vector2 (1, 1 - corner.y);
      span_uv_y [6] = new Vector2 (corner.x, 1);
      span_uv_y [7] = new Vector2 (1 - corner.x, 1);
      span_uv_y [4] = new Vector2 (1, 1);

      total_begin = Vector2.zero;
      total_end = size;

      total_uv_begin = Vector2.zero;
      total_uv_end = Vector2.one;

      // The panel grows right and up from the origin, and this offset moves it so the origin sits
      // at the chosen edge or centre. Example: size (2, 1) with HAlign.Center and VAlign.Top gives
      // align (-1, -1), so the panel spans x -1..1 and y -1..0.
      Vector2 align = Vector2.zero;

      switch (align_h) {
        case HAlign.Left:
          break;
        case HAlign.Right:
          align.x = -size.x;
          break;
        case HAlign.Center:
          align.x = -size.x / 2;
          break;
      }

      switch (align_v) {
        case VAlign.Top:
          align.y = -size.y;
          break;
        case VAlign.Bottom:
          break;
        case VAlign.Center:
          align.y = -size.y / 2;
          break;
      }

      total_begin += align;
      total_end += align;

      int start_vertex = 0;

      // The first pass only sets is_total_visible, which becomes false as soon as any patch clips
      // as Invisible.
      is_total_visible = true;

      int count = frame_only ? 8 : 9;

      for (int i = 0; i < count; i++) {
        Vector2 clipped_begin = span_x [i] + align;
        Vector2 clipped_end = span_y [i] + align;
        Vector2 clipped_uv_begin = span_uv_x [i];
        Vector2 clipped_uv_end = span_uv_y [i];

        clip_state = clipper.ClipRect (tr, ref clipped_begin, ref clipped_end,
                                       ref clipped_uv_begin, ref clipped_uv_end);

        if (clip_state == ClipState.Invisible) {
          is_total_visible = false;
          break;
        }
      }

      // The second pass clips each patch again and emits a quad for each one that is not
      // Invisible, using the narrowed positions and UVs.
      for (int i = 0; i < count; i++) {
        Vector2 clipped_begin = span_x [i] + align;
        Vector2 clipped_end = span_y [i] + align;
        Vector2 clipped_uv_begin = span_uv_x [i];
        Vector2 clipped_uv_end = span_uv_y [i];

        clip_state = clipper.ClipRect (tr, ref clipped_begin, ref clipped_end,
                                       ref clipped_uv_begin, ref clipped_uv_end);

        if (clip_state != ClipState.Invisible) {
          start_vertex = mf_vertices.Count;

          // Vertex order per quad is begin.x/end.y, begin.x/begin.y, end.x/end.y, end.x/begin.y.
          // The triangles (1,3,0) and (3,2,0) below depend on this order.
          mf_vertices.Add (new Vector3 (clipped_begin.x, clipped_end.y, 0));
          mf_vertices.Add (new Vector3 (clipped_begin.x, clipped_begin.y, 0));
          mf_vertices.Add (new Vector3 (clipped_end.x, clipped_end.y, 0));
          mf_vertices.Add (new Vector3 (clipped_end.x, clipped_begin.y, 0));

          mf_uvs.Add (new Vector2 (clipped_uv_begin.x, clipped_uv_end.y));
          mf_uvs.Add (new Vector2 (clipped_uv_begin.x, clipped_uv_begin.y));
          mf_uvs.Add (new Vector2 (clipped_uv_end.x, clipped_uv_end.y));
          mf_uvs.Add (new Vector2 (clipped_uv_end.x, clipped_uv_begin.y));

          mf_colors.Add (color);
          mf_colors.Add (color);
          mf_colors.Add (color);
          mf_colors.Add (color);

          mf_triangles.Add (start_vertex + 1);
          mf_triangles.Add (start_vertex + 3);
          mf_triangles.Add (start_vertex);
          mf_triangles.Add (start_vertex + 3);
          mf_triangles.Add (start_vertex + 2);
          mf_triangles.Add (start_vertex);
        }
      }

      // Everything was clipped away: the renderer is hidden and the previous mesh is left as it
      // was.
      if (mf_vertices.Count <= 0) {
        mr.enabled = false;
        return;
      }

      mr.enabled = true;

      Mesh new_mesh;

      // Play mode reuses the filter's mesh. Edit mode builds a fresh mesh each time and destroys
      // the old one only if it carries the HideAndDontSave flag that these builders set.
      if (Application.isPlaying) {
        if (mf.mesh == null) {
          new_mesh = new Mesh ();

          mf.mesh = new_mesh;

        } else {
          new_mesh = mf.mesh;
        }
      } else {
        Mesh old_mesh = mf.sharedMesh;
        new_mesh = new Mesh ();
        mf.mesh = new_mesh;
        if (old_mesh != null && old_mesh.hideFlags == HideFlags.HideAndDontSave) {
          Object.DestroyImmediate (old_mesh);
        }
      }

      new_mesh.MarkDynamic ();
      // Cleared before assigning, so old triangle indices cannot point past a shorter vertex
      // array.
      new_mesh.Clear (true);

      new_mesh.vertices = mf_vertices.ToArray ();
      new_mesh.uv = mf_uvs.ToArray ();
      new_mesh.triangles = mf_triangles.ToArray ();
      new_mesh.colors32 = mf_colors.ToArray ();
      new_mesh.hideFlags = HideFlags.HideAndDontSave;

      MarkGarbageCollect ();

      // RenewMaterial swaps the material only when the shader, texture or queue differ. In play
      // mode it is MatManager's cached material, so the colour set next is seen by every renderer
      // sharing that combination.
      MatManager.RenewMaterial (mr, shader, texture, (int)render_queue + render_queue_offset);
      mr.sharedMaterial.color = color;

      if (alpha_fading) {
        CreateAlphaFadingMaterial ();
      }
    }

    void MakeMesh_NoClipper ()
    {
      // Four rows of four vertices run from the top (y = size.y) to the bottom, and each row runs
      // from x = size.x to 0. The vertex index is row * 4 + column.
      Vector3[] vertices = new Vector3[16];
      Vector2[] uvs = new Vector2[16];
      Color32[] colors = new Color32[16];
      int[] triangles;

      if (frame_only) {
        triangles = new int[6 * 8];
      } else {
        triangles = new int[6 * 9];
      }

      vertices [0] = new Vector3 (size.x, size.y, 0);
      vertices [1] = new Vector3 (size.x - corner.x, size.y, 0);
      vertices [2] = new Vector3 (corner.x, size.y, 0);
      vertices [3] = new Vector3 (0, size.y, 0);

      vertices [4] = new Vector3 (size.x, size.y - corner.y, 0);
      vertices [5] = new Vector3 (size.x - corner.x, size.y - corner.y, 0);
      vertices [6] = new Vector3 (corner.x, size.y - corner.y, 0);
      vertices [7] = new Vector3 (0, size.y - corner.y, 0);

      vertices [8] = new Vector3 (size.x, corner.y, 0);
      vertices [9] = new Vector3 (size.x - corner.x, corner.y, 0);
      vertices [10] = new Vector3 (corner.x, corner.y, 0);
      vertices [11] = new Vector3 (0, corner.y, 0);

      vertices [12] = new Vector3 (size.x, 0, 0);
      vertices [13] = new Vector3 (size.x - corner.x, 0, 0);
      vertices [14] = new Vector3 (corner.x, 0, 0);
      vertices [15] = new Vector3 (0, 0, 0);

      // UV v is written as 0 at the top row and flipped in the loop below, so the top row ends at
      // v = 1. With corner.y 0.2, the second row goes from 0.2 to 0.8.
      uvs [0] = new Vector2 (1, 0);
      uvs [1] = new Vector2 (1 - corner.x, 0);
      uvs [2] = new Vector2 (corner.x, 0);
      uvs [3] = new Vector2 (0, 0);

      uvs [4] = new Vector2 (1, corner.y);
      uvs [5] = new Vector2 (1 - corner.x, corner.y);
      uvs [6] = new Vector2 (corner.x, corner.y);
      uvs [7] = new Vector2 (0, corner.y);

      uvs [8] = new Vector2 (1, 1 - corner.y);
      uvs [9] = new Vector2 (1 - corner.x, 1 - corner.y);
      uvs [10] = new Vector2 (corner.x, 1 - corner.y);
      uvs [11] = new Vector2 (0, 1 - corner.y);

      uvs [12] = new Vector2 (1, 1);
      uvs [13] = new Vector2 (1 - corner.x, 1);
      uvs [14] = new Vector2 (corner.x, 1);
      uvs [15] = new Vector2 (0, 1);

      total_begin = Vector2.zero;
      total_end = size;

      total_uv_begin = Vector2.zero;
      total_uv_end = Vector2.one;


      Vector2 align = Vector2.zero;

      switch (align_h) {
        case HAlign.Left:
          break;
        case HAlign.Right:
          align.x = -size.x;
          break;
        case HAlign.Center:
          align.x = -size.x / 2;
          break;
      }

      switch (align_v) {
        case VAlign.Top:
          align.y = -size.y;
          break;
        case VAlign.Bottom:
          break;
        case VAlign.Center:
          align.y = -size.y / 2;
          break;
      }

      total_begin += align;
      total_end += align;

      for (int i = 0; i < 16; i++) {
        vertices [i].x += align.x;
        vertices [i].y += align.y;
        uvs [i].y = 1 - uvs [i].y;
        colors [i] = color;
      }

      // Row offsets 0, 8, 4 visit the top band, then the bottom band, then the middle band. The
      // centre quad is therefore written last, and it is the part cut off when frame_only sizes
      // the array to 48.
      int[] iter = { 0, 2, 1 };

      for (int i = 0; i < 3; i++) {
        int k = iter [i] * 4;

        // Each band gets the right column quad (columns 0 and 1), then the left column quad
        // (columns 2 and 3), then the middle column quad (columns 1 and 2).
        triangles [18 * i] = 4 + k;
        triangles [18 * i + 1] = 0 + k;
        triangles [18 * i + 2] = 5 + k;
        triangles [18 * i + 3] = 0 + k;
        triangles [18 * i + 4] = 1 + k;
        triangles [18 * i + 5] = 5 + k;

        triangles [18 * i + 6] = 6 + k;
        triangles [18 * i + 7] = 2 + k;
        triangles [18 * i + 8] = 7 + k;
        triangles [18 * i + 9] = 2 + k;
        triangles [18 * i + 10] = 3 + k;
        triangles [18 * i + 11] = 7 + k;

        // Skipped only for the middle band under frame_only, which is exactly the centre patch.
        if (!frame_only || (frame_only && i < 2)) {
          triangles [18 * i + 12] = 5 + k;
          triangles [18 * i + 13] = 1 + k;
          triangles [18 * i + 14] = 6 + k;
          triangles [18 * i + 15] = 1 + k;
          triangles [18 * i + 16] = 2 + k;
          triangles [18 * i + 17] = 6 + k;
        }
      }

      Mesh new_mesh;

      if (Application.isPlaying) {
        if (mf.mesh == null) {
          new_mesh = new Mesh ();

          mf.mesh = new_mesh;
        } else {
          new_mesh = mf.mesh;
        }
      } else {
        Mesh old_mesh = mf.sharedMesh;
        new_mesh = new Mesh ();
        mf.mesh = new_mesh;
        if (old_mesh != null && old_mesh.hideFlags == HideFlags.HideAndDontSave) {
          Object.DestroyImmediate (old_mesh);
        }
      }

      new_mesh.MarkDynamic ();
      new_mesh.Clear (true);

      new_mesh.vertices = vertices;
      new_mesh.colors32 = colors;
      new_mesh.uv = uvs;
      new_mesh.triangles = triangles;

      new_mesh.hideFlags = HideFlags.HideAndDontSave;

      mr.sharedMaterial = MatManager.Find_n_Create (shader, texture, (int)render_queue + render_queue_offset);
      mr.sharedMaterial.color = color;

      if (alpha_fading) {
        CreateAlphaFadingMaterial ();
      }
    }

    /// <summary>
    /// Local-space corners of the whole panel from the last build, alignment included.
    /// </summary>
    public Vector2 GetTotalBegin ()
    {
      return total_begin;
    }

    public Vector2 GetTotalEnd ()
    {
      return total_end;
    }

    public Vector3 GetTotalBegin_World ()
    {
      // tr is set on the first LateUpdate. Before that, the world corners read as zero.
      if (tr == null) {
        return Vector3.zero;
      }

      return tr.TransformPoint (new Vector3 (total_begin.x, total_begin.y, 0));
    }

    public Vector3 GetTotalEnd_World ()
    {
      if (tr == null) {
        return Vector3.zero;
      }

      return tr.TransformPoint (new Vector3 (total_end.x, total_end.y, 0));
    }

    public override void SetClipper (Clipper c)
    {
      clipper = c;
    }

    public override void SetParentClipper (Clipper c)
    {
      clipper_parent = c;
    }

    public override Material CreateAlphaFadingMaterial ()
    {
      // Copies the current material, switches it to the fade shader with the stored fade colour,
      // and gives the copy to this renderer only. Any previous copy is destroyed first. Returns
      // null when there is no renderer or material yet.
      if (mr != null && mr.sharedMaterial != null) {
        if (alpha_fade_material != null) {
          Destroy (alpha_fade_material);
          alpha_fade_material = null;
        }

        Material fade_mat = new Material (mr.sharedMaterial);

        fade_mat.shader = Shader.Find ("DSCommon/UI/MaterialColor");
        // The queue is copied over explicitly so the faded board keeps its draw order.
        fade_mat.renderQueue = mr.sharedMaterial.renderQueue;
        fade_mat.color = alpha_fading_color;
        fade_mat.hideFlags = HideFlags.HideAndDontSave;

        mr.sharedMaterial = fade_mat;

        alpha_fade_material = fade_mat;

        return fade_mat;
      }

      return null;
    }

    public override void StartAlphaFading (Color start_color)
    {
      // If mr is not cached yet, no copy is made now, but because alpha_fading stays set, the next
      // rebuild creates it.
      alpha_fading = true;

      alpha_fading_color = start_color;

      CreateAlphaFadingMaterial ();
    }

    public override void EndAlphaFading ()
    {
      alpha_fading = false;

      if (alpha_fade_material != null) {
        Destroy (alpha_fade_material);
        alpha_fade_material = null;
      }

      if (mr != null && shader != null) {
        // Drops the private copy and goes back to MatManager's material for the current settings.
        mr.sharedMaterial = MatManager.Find_n_Create (shader, texture, (int)render_queue + render_queue_offset);
      }
    }

    public override void SetAlphaFading (Color c)
    {
      // Writes to the current material: the private copy while fading, otherwise the cached one
      // from MatManager. The colour is also kept so a rebuild that recreates the copy uses it.
      // Both steps are skipped while mr is null.
      if (mr != null) {
        if (mr.sharedMaterial != null) {
          mr.sharedMaterial.color = c;
        }

        alpha_fading_color = c;
      }
    }

    public override void MoveRenderQueueOffset (int delta)
    {
      // The new offset reaches the material on the next rebuild, which this flags.
      render_queue_offset += delta;
      update_mesh = true;
    }

    public void OnDestroy ()
    {
      // Meshes flagged HideAndDontSave are not freed with the scene, so the one this board built
      // is destroyed here. The filter is looked up again because mf may never have been cached.
      MeshFilter mf = GetComponent<MeshFilter> ();

      if (mf.sharedMesh != null && mf.sharedMesh.hideFlags == HideFlags.HideAndDontSave) {
        Mesh m = mf.sharedMesh;
        mf.sharedMesh = null;
        Object.DestroyImmediate (m);
      }
    }

  }
}
