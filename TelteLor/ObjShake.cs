/*
 * Shakes the object around the pose it had when Shake was called, jittering its position inside a
 * sphere and each quaternion component by a random amount. The amplitude falls by shake_decay
 * every frame. When the amplitude reaches zero, the object snaps back to the position and rotation
 * captured in Start and stops.
 */
using UnityEngine;

public class ObjShake : MonoBehaviour {

	private	float shake_intensity;
	private	Vector3 oriPos;
	private	Quaternion oriRot;

	public	float shake_decay = 0.01f;
	public	float shake_range = 0.04f;
	public	float intensity = 0.2f;

	public	Vector3	pos;
	public	Quaternion rot;

	private	bool	bUpdate;

	void Awake ()
	{
	
	}


	// Use this for initialization
	void Start () {
	
		oriPos = transform.position;
		oriRot = transform.rotation;
	}

	private	void	Update()
	{
		if( bUpdate )
		{
			if( shake_intensity > 0 )
			{
				// Example: an intensity of 0.2 with a decay of 0.01 gives about 20 frames of
				// shaking.
				transform.position = pos + Random.insideUnitSphere * shake_intensity;
				transform.rotation = new Quaternion(
					rot.x + Random.Range(-shake_intensity,shake_intensity) * shake_range,
					rot.y + Random.Range(-shake_intensity,shake_intensity) * shake_range,
					rot.z + Random.Range(-shake_intensity,shake_intensity) * shake_range,
					rot.w + Random.Range(-shake_intensity,shake_intensity) * shake_range);
				shake_intensity -= shake_decay;
			}else 
			{
				// This restores the pose from Start, not the pose captured by Shake.
				transform.position    = oriPos;
				transform.rotation    = oriRot;
				bUpdate				  =	false;
			}
		}
	}


	public void Shake(float inten = 0)
	{
		pos	= transform.position;
		rot	= transform.rotation;

		// An argument of zero means the stored intensity field is used.
		if(inten != 0)
			shake_intensity = inten;
		else
			shake_intensity = intensity;

		bUpdate				=	true;
	}

	public	void	SetParameter(float decay , float range, float inten)
	{
		shake_decay	= decay;
		shake_range	= range;
		intensity	= inten;
	}

}
