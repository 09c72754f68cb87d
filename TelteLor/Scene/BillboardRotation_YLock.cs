/*
 * Each LateUpdate turns the object to face opposite the main camera's forward direction.
 */
using UnityEngine;
namespace TelteLor.Scene
{
	public class BillboardRotation_YLock : MonoBehaviour {

		private	Transform	tr;

		// Use this for initialization
		void Start () {
			tr = transform;
		}
		
		// Update is called once per frame
		void Update () {
		}

		void LateUpdate()
		{
			// 회전시켜준다... TurnTo 하도록!
			if(	tr.lossyScale.x < 0 ||
				tr.lossyScale.y < 0 ||
				tr.lossyScale.z < 0)
			{
				// If any world scale axis is negative, the direction is divided by the scale on
				// each axis and only roll is zeroed, so pitch is kept.
				Vector3 t = -Camera.main.transform.forward;
				t.x /= tr.lossyScale.x;
				t.y /= tr.lossyScale.y;
				t.z /= tr.lossyScale.z;
			
				t.Normalize();
				Vector3	e = Quaternion.LookRotation(t).eulerAngles;
				tr.rotation = Quaternion.Euler( new Vector3( e.x , e.y, 0));

			}else 
			{
				// Flattening y keeps the object upright, so it turns only about the vertical axis.
				Vector3 flat_dir = -Camera.main.transform.forward;
				flat_dir.y = 0;
				flat_dir.Normalize();
				tr.rotation = Quaternion.LookRotation(flat_dir);

			}

		}
	
	}
}
