/*
 * Plays the animation once, delay_time seconds after starting or re-enabling, by checking
 * Time.time each frame.
 */
using UnityEngine;

[System.Serializable]
public partial class DelayStart : MonoBehaviour
{
    public void Start()
	{
        start_time = Time.time + delay_time;
    }

    public void OnEnable()
    {
        start_time = Time.time + delay_time;
    }

    public void Update()
	{
        // Zero means nothing pending; clearing it after playing prevents repeats until OnEnable
        // rearms it.
        if (start_time != 0 && Time.time >= start_time)
		{
            if ( animation != null) animation.Play();
			start_time = 0;
        }
    }
}
