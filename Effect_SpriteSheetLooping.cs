/*
 * Animates a divx by divy sprite sheet by advancing one cell every interval_time seconds and
 * writing the new offset to the renderer's material. Start pushes the first step back by the
 * delay_time of a DelayStart component when one exists. A loop_limit of 0 repeats forever.
 * Otherwise playback holds on the last cell once loop_limit passes are done.
 */
using System;
using UnityEngine;

[Serializable]
public class Effect_SpriteSheetLooping : MonoBehaviour
{
    public int divx;
    public int divy;
    public float interval_time;
    public int loop_limit;

    private float index;
    private float next_time;
    private Material mat;
    private int loop_count;

    public Effect_SpriteSheetLooping()
    {
        divx = 3;
        divy = 3;
        interval_time = 0.05F;
    }

    public virtual void Start()
    {
        float delay = 0;
        var delay_start = (DelayStart)GetComponent("DelayStart");
        if (delay_start != null)
            delay = delay_start.delay_time;
        next_time = Time.time + delay + interval_time;
        mat = GetComponent<Renderer>().material;
        loop_count = 0;
    }

    public virtual void Update()
    {
        if (Time.time >= next_time)
        {
            var offset = new Vector2();
            if (loop_limit == 0
                || loop_limit != 0 && loop_count < loop_limit)
            {
                index++;
                // On a 3x3 sheet, index reaching 9 ends a pass and either wraps to 0 or, once the
                // limit is reached, stays at 8.
                if (index >= divx * divy)
                {
                    loop_count++;
                    if (loop_limit == 0 || loop_count < loop_limit)
                        index = 0;
                    else
                        index = (divx * divy) - 1;
                }
            }
            offset.x = (Mathf.Floor(index % divx)) / divx;
            offset.y = -(Mathf.Floor(index / divx)) / divy;
            mat.mainTextureOffset = offset;
            next_time = Time.time + interval_time;
        }
    }
}
