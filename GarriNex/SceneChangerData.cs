/*
 * Holds references to the overlay's panels, icon animation, text labels and per-FOV camera
 * offsets. GetCurrentAttachPos returns the first entry whose fov equals the main camera's exactly,
 * and otherwise the first entry. With entries 45 and 60, an FOV of 60 picks the second entry,
 * while 59.9 falls back to 45.
 */
using UnityEngine;
using TelteLor;
using TelteLor.UI;

namespace GarriNex
{
	[ExecuteInEditMode]
	public class SceneChangerData : MonoBehaviour {
		
		public PopupPanel info_root;
		public AlphaFader sc_base;
		public Animation icon_ani;
		public Renderer shield_icon;
		
		public TextLabel text_tip;
		public TextLabel text_loading;

		public AttachPos[] attach_poses;

		[System.Serializable]
		public class AttachPos{
			public float fov;
			public Vector3 offset;
		}

		//==================================================
		// Use this for initialization
		void Start () {
		}
		
		// Update is called once per frame
		void Update () {
		}

		//==================================================
		public AttachPos GetCurrentAttachPos(){
			float fov = UnityEngine.Camera.main.fieldOfView;
			foreach( AttachPos a in attach_poses ){
				if( a.fov == fov ){
					return a;
				}
			}
			
			return attach_poses[0];
		}
	}
}
