/*
 * Every LateUpdate pins the object to its parent's offset point, dropped to the fixed world height
 * static_y. Only the object's yaw is kept, so it lies flat on the ground; a parent is required.
 */
using UnityEngine;
namespace TelteLor.Scene
{
	[ExecuteInEditMode]
	public class FlatShadow : MonoBehaviour {

		private	Transform	tr;
		// Use this for initialization
		public	float		static_y = 0.001f;
		public	Vector3		offset = Vector3.zero;
	
		void Start () {
			tr = transform;

		}
	
		// Update is called once per frame
		void Update () {
		
		}
	
		void LateUpdate()
		{
			if( tr == null )
			{
				tr = transform;
			}
		
			tr.localPosition	= Vector3.zero;
		
			Vector3	t = tr.parent.TransformPoint(offset);
			t.y = static_y;
		
			tr.position = t;
		
			// Pitch and roll are cleared, leaving only rotation about the vertical axis.
			tr.rotation = Quaternion.Euler(0 , tr.rotation.eulerAngles.y , 0 );

		}

	}
}
