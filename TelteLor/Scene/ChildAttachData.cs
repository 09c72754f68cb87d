/*
 * Stores a local pose to be reapplied when the object is attached to a parent. In edit mode,
 * ticking update_local captures the current local position, scale and rotation, plus the main
 * camera fov. In play mode the component disables itself on its first Update. The static helpers
 * reparent a target and restore the stored pose only when the target carries this component.
 */
using UnityEngine;
namespace TelteLor.Scene
{
	[ExecuteInEditMode]
	public class ChildAttachData : MonoBehaviour
	{
	
	
		public	bool		update_local = false;
	
		public	Vector3		local_position;
		public	Vector3		local_scale;
		public	Quaternion	local_rot;
	
		public	float		width;
		public	float		height;
	
		public	float	camera_fov = 30.5f;
	
		// Use this for initialization
		void Start () {
		}
	
		// Update is called once per frame
		public void	Update () {
			if ( Application.isPlaying )
			{
				// After this the stored values can still be applied through ApplyLocalTransform.
				enabled = false;
			}else
			{
				if (update_local)
				{
					UpdateLocalTransform();
				
					// The flag is cleared so the capture happens once per tick.
					update_local = false;
				}
			}
		}
	
		public	virtual void	UpdateLocalTransform()
		{
			local_position	= transform.localPosition;
			local_scale	= transform.localScale;
			local_rot	= transform.localRotation;
		
			camera_fov	= Camera.main.fieldOfView;
		}
	
		public	void	ApplyLocalTransform()
		{
			transform.localPosition	= local_position;
			transform.localRotation	= local_rot;
			transform.localScale	= local_scale;
		}
	
		public	static void		ApplyLocalTransform( Component	target )
		{
			ChildAttachData cad = target.GetComponent<ChildAttachData>();
			if ( cad != null )
			{
				cad.ApplyLocalTransform();
			}
		}
	
		/// <summary>
		/// A target without the component is not reparented.
		/// </summary>
		public	static void		AttachToParent( Transform	parent ,GameObject	target )
		{
			ChildAttachData	cad = target.GetComponent<ChildAttachData>();
			if ( cad != null )
			{
				// Setting parent keeps the world pose, so the stored local values are written
				// afterwards to replace the local values that reparenting produced.
				target.transform.parent	= parent;
				cad.ApplyLocalTransform();	// Setting 값을 적용..
			}
		}
		public	static void		AttachToParent( Transform	parent ,Component	target )
		{
			ChildAttachData	cad = target.GetComponent<ChildAttachData>();
			if ( cad != null )
			{
				target.transform.parent	= parent;
				cad.ApplyLocalTransform();	// Setting 값을 적용..
			}
		}

	}

}
