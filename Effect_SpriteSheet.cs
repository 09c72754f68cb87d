/*
 * Shows one cell of a divx by divy sprite sheet by setting the renderer's main texture offset
 * whenever target_index changes. In play mode Start caches the renderer's material, and LateUpdate
 * writes to that; in edit mode LateUpdate writes to the shared material.
 */
using System;
using UnityEngine;

[Serializable]
[ExecuteInEditMode]
public class Effect_SpriteSheet : MonoBehaviour
{
    public int divx;
    public int divy;
    public float target_index;

    private float cur_index;
    private Material mat;

    public Effect_SpriteSheet()
    {
        divx = 3;
        divy = 3;
        // Starting at -1 means the first LateUpdate applies any non-negative target_index.
        cur_index = -1;
    }

    public virtual void Start()
    {
        if (Application.isPlaying)
            mat = GetComponent<Renderer>().material;
    }

    public virtual void LateUpdate()
    {
        if (target_index != cur_index)
        {
            cur_index = target_index;
            var offset = new Vector2();
            // Column becomes x and row becomes negative y; for example, index 4 on a 3x3 sheet
            // gives x = 1/3, y = -1/3.
            offset.x = (Mathf.Floor(cur_index % divx))
                / divx;
            offset.y = -(Mathf.Floor(cur_index / divx))
                / divy;
            if (!(Application.isPlaying))
                GetComponent<Renderer>().sharedMaterial
                    .mainTextureOffset = offset;
            else
                mat.mainTextureOffset = offset;
        }
    }
}
