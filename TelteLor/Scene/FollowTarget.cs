/*
 * In LateUpdate, copies world position, world rotation and local scale from target, each
 * controlled by its own flag; a null target leaves the object unchanged.
 */
using UnityEngine;
namespace TelteLor.Scene
{
	public class FollowTarget : MonoBehaviour {
	
		public	Transform	target;
	
		public	bool	follow_position;
		public	bool	follow_rotation;
		public	bool	follow_scale;
	
		private	Transform	tr;
	
		void Awake() 
		{
			tr = transform;
		}
	
		// Use this for initialization
		void Start () 
		{
		}
	
		void LateUpdate()
		{
			if( target == null )	// Root Coord!
			{
				return;
			}
	
			if( follow_position )
			{
				tr.position = target.position;
			}
	
			if( follow_rotation )
			{
				tr.rotation = target.rotation;
			}
	
			if( follow_scale )
			{
				// Scale is copied local to local, so different parent scales give different
				// visible sizes.
				tr.localScale = target.localScale;
			}
	
		}

	}

}
