/*
 * Turns this link sprite to point at target_tr, adding a 270° yaw after LookRotation. In edit mode
 * it re-aims every frame; in play mode it aims once in Start, after clearing the sprite's clipper.
 */
using UnityEngine;

using TelteLor.UI;

namespace GarriNex.MainUI
{
[ExecuteInEditMode]
public class UI_Stage_Normal_Link : MonoBehaviour
{
	public Transform target_tr ;
	
	// Use this for initialization
	void Start ()
	{
		if( Application.isPlaying == false ) return ;
		
		MeshSprite sp = GetComponent<MeshSprite>();
		sp.clipper = null ;
		
		RotateTo();
	}
	
	// Update is called once per frame
	void Update ()
	{
		if( Application.isPlaying == false )
		{
			RotateTo();
		}
	}
	
	void RotateTo()
	{
		if( target_tr != null )
		{
			Vector3 p = target_tr.position - transform.position ;
			// LookRotation needs a non-zero direction, so nothing changes when both positions
			// coincide.
			if( p == Vector3.zero ) return ;
			
			Quaternion q = Quaternion.LookRotation( p ) * Quaternion.Euler( 0.0f, 270.0f, 0.0f );
			transform.rotation = q ;
		}
	}
}
}
