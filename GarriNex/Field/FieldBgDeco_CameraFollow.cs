/*
 * Keeps a background decoration at local_pos from the main camera, in edit mode as well as play
 * mode. When the camera has a FieldCamera, it adds a horizontal shift of scroll_x times that
 * camera's scroll_pos. Missing camera references are looked up again each frame until they are
 * found.
 */
using UnityEngine;

namespace GarriNex
{
	namespace Field
	{
		[ExecuteInEditMode]
		public class FieldBgDeco_CameraFollow : MonoBehaviour 
		{
			public float	scroll_x = 0;
			public Vector3	local_pos = Vector3.zero;

			Transform		tr;
			Transform		cam_tr = null;
			FieldCamera		fc = null;

			private	void Awake () {
				tr = transform;

				cam_tr = null;
				fc = null;

				if( Camera.main != null ) {
					cam_tr = Camera.main.transform;
					fc = Camera.main.GetComponent<FieldCamera>();
				}
			}

			private void Start () {
			}

			private void LateUpdate () {
				if( Camera.main == null ) return;

				if( cam_tr == null ) {
					cam_tr = Camera.main.transform;
					fc = Camera.main.GetComponent<FieldCamera>();
				}

				// In edit mode the camera transform is re-read every frame, so a change of main
				// camera is followed.
				if( !Application.isPlaying ) {
					cam_tr = Camera.main.transform;
				}

				tr.position = cam_tr.position + this.local_pos;

				if( fc != null ) {
					float fc_scroll_pos = fc.scroll_pos;
					// Scroll positions above 1000 are treated as 0, so no shift is applied.
					if( fc_scroll_pos > 1000 ) {
						fc_scroll_pos = 0;
					}

					tr.position += new Vector3( this.scroll_x * fc_scroll_pos , 0 , 0 );
				} else {
					fc = Camera.main.GetComponent<FieldCamera>();
				}
			}
		}
	}
}
