using UnityEngine;

public partial class DelayStart : MonoBehaviour
{
	public float delay_time;
	// Time.time at which the animation plays; 0 once it has played.
	float start_time;
}
