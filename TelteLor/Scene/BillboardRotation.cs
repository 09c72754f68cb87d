/*
 * Turns its object each frame to face back along the main camera's view direction, after all
 * Update calls have run.
 */
using UnityEngine;

namespace TelteLor.Scene{
	public class BillboardRotation : MonoBehaviour {
		Transform tr;
		
		
		// Use this for initialization
		void Start () {
			tr = transform;
		}
		
		// Update is called once per frame
		void Update () {
	
		}
		
		void LateUpdate(){
			// Under a negative scale, the direction is divided by each scale axis so the mirrored
			// object still faces the camera.
			if (tr.lossyScale.x < 0 || tr.lossyScale.y < 0 || tr.lossyScale.z < 0) 
			{
				Vector3 ReverseDir = -Camera.main.transform.forward;
				ReverseDir.x /= tr.lossyScale.x;
				ReverseDir.y /= tr.lossyScale.y;
				ReverseDir.z /= tr.lossyScale.z;
				ReverseDir.Normalize();
				tr.rotation = Quaternion.LookRotation(ReverseDir);
			}
			else
			{
				tr.rotation = Quaternion.LookRotation(-Camera.main.transform.forward);
			}
		}
	}
}
