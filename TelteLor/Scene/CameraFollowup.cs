/*
 * Each LateUpdate places the object relative to origin, in edit mode as well as in play mode. Its
 * rotation is origin's rotation followed by local_rot, and local_pos is applied in that combined
 * frame.
 */
using UnityEngine;
namespace TelteLor.Scene
{
	[ExecuteInEditMode]
	public class CameraFollowup : MonoBehaviour {
	
		public	Transform	origin;
	
		public	Vector3	local_rot = Vector3.zero;
		public	Vector3	local_pos = Vector3.zero;
	
		private	Transform	tr;
		// Use this for initialization
	
		void Awake () {
			tr = transform;
		}
		void Start () {
		
		}
	
		void Update () {
		
		}
	
		void LateUpdate () {
			if( origin )
			{
				// Rotation is set first because the position below depends on it.
				tr.rotation = origin.rotation * Quaternion.Euler(local_rot) ;
				tr.position = origin.position + tr.rotation * local_pos;
			}
		}

	}

}
