/*
 * Caches UI materials keyed by shader, main texture and render queue, so in play mode boards with
 * the same combination share one material. Find_n_Create looks up the key with a reusable probe
 * material and stores a new material on a miss. RenewMaterial reassigns a renderer only when its
 * material no longer matches. Outside play mode nothing is cached.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace TelteLor.UI
{

  public class MatCompare : IEqualityComparer<Material>
  {
    public bool Equals (Material x, Material y)
    {
      if (x.renderQueue != y.renderQueue) {
        return false;
      }

      if (x.mainTexture != y.mainTexture) {
        return false;
      }

      if (x.shader != y.shader) {
        return false;
      }

      return true;
    }

    public int GetHashCode (Material obj)
    {
      // The hash uses only the texture, so entries with the same texture share a hash and Equals
      // tells them apart. Equal materials always hash alike because equality includes the texture.
      if (obj.mainTexture == null) {
        return 1;
      }

      return obj.mainTexture.GetInstanceID () % 255;
    }
  }

  public class MatManager
  {
    /// <summary>
    /// Each key is also its own value, and lookups go by the properties MatCompare checks, not by
    /// identity.
    /// </summary>
    static Dictionary<Material, Material> ms = new Dictionary<Material, Material> (new MatCompare ());
    static Material temp_value;

    public static void CleanUp ()
    {
      // Only forgets the entries; the materials themselves are not destroyed here.
      ms.Clear ();
    }

    public static Material Find_n_Create (Shader shader, Texture tex, int render_queue)
    {
      if (shader == null) {
        return null;
      }

      if (!Application.isPlaying) {
        return MakeNewMaterial (shader, tex, render_queue);
      }

      // One probe is reused for every lookup, so a cache hit allocates nothing.
      if (temp_value == null) {
        temp_value = new Material (Shader.Find ("DSCommon/UI/Basic"));
      }

      temp_value.shader = shader;
      temp_value.mainTexture = tex;
      temp_value.renderQueue = render_queue;
      temp_value.hideFlags = HideFlags.HideAndDontSave;

      if (!ms.ContainsKey (temp_value)) {
        Material new_mat = MakeNewMaterial (shader, tex, render_queue);

        ms.Add (new_mat, new_mat);

        return new_mat;

      } else {
        return ms [temp_value];
      }
    }

    public static Material MakeNewMaterial (Shader shader, Texture tex, int render_queue)
    {
      Material t = new Material (shader);
      if (tex != null) {
        t.mainTexture = tex;
      }
      t.renderQueue = render_queue;
      t.hideFlags = HideFlags.HideAndDontSave;

      return t;
    }

    public static bool CheckEqual (Material t, Shader shader, Texture tex, int render_queue)
    {
      return (t.renderQueue == render_queue && t.mainTexture == tex && t.shader == shader);
    }

    public static bool RenewMaterial (Renderer r, Shader shader, Texture tex, int render_queue)
    {
      // Returns true when it assigned a material, false when the current one already matches.
      if (r.sharedMaterial == null) {
        r.sharedMaterial = Find_n_Create (shader, tex, render_queue);
        return true;
      }

      if (CheckEqual (r.sharedMaterial, shader, tex, render_queue)) {
        return false;
      }

      r.sharedMaterial = Find_n_Create (shader, tex, render_queue);
      return true;

    }

    public static void DiscardMaterial (Material t)
    {
      if (t == null) {
        return;
      }

      ms.Remove (t);
      Object.DestroyImmediate (t);
    }
  }
}
