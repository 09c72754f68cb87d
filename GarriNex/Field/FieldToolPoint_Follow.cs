using UnityEngine;
using TelteLor;
using TelteLor.Scene;

namespace GarriNex.Field
{
	// 특정 위치를 따라간다.
	[RequireComponent(typeof(Tool_Point))]
	[ExecuteInEditMode]
	public class FieldToolPoint_Follow : MonoBehaviour
	{
	    public Transform target_tr;							// 따라갈 TR
		public bool apply_rotate = false;

		public bool update_now = false;


		// Use this for initialization
	    void Start()
	    {
			// Editor-only marker: it follows its target while editing and switches itself off once
			// the game runs.
			if ( Application.isPlaying ) {
				gameObject.SetActive( false );		// 실행 중엔 끈다.
			}
	    }

		// Update is called once per frame
	    void Update()
	    {
			// In play mode the object is already inactive, so this branch only runs while editing.
			if ( !Application.isPlaying ) {
				if ( target_tr != null ) {
					if ( apply_rotate ) {
						// 크기, 회전, 위치 적용
						transform.localScale = target_tr.localScale;
						// Copies local scale but world rotation and position, so the match is
						// exact only when both parents share the same scale.
						transform.rotation = target_tr.rotation;
						transform.position = target_tr.position;
					} else {
						// 위치만 적용
						transform.position = target_tr.position;
					}
				}
				// Cleared every editor frame, so setting it only forces one more refresh pass.
				update_now = false;
			}
	    }
	}
}
