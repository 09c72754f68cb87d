/*
 * Single friend entry in the stage friend row. Setup loads the friend's profile picture from its
 * URL and local file path. width is half the spacing the parent row uses between entries, drawn as
 * yellow ticks at plus and minus width when selected in the editor.
 */
using UnityEngine;
using TelteLor;
using TelteLor.UI;
using GarriNex.SNS;

namespace GarriNex.MainUI
{
	public class UI_Stage_Normal_Friend_Item : MonoBehaviour
	{
		public float	width;
		public PictureControl picture;

		void Start()
		{

		}

		void Update()
		{

		}

		void OnDrawGizmosSelected()
		{
			Gizmos.color = Color.blue;
			Transform	tr = transform;
			Gizmos.color = Color.yellow;
			Gizmos.DrawLine(tr.TransformPoint(new Vector3(-width, -0.05f, 0f)), tr.TransformPoint(new Vector3(-width, 0.05f, 0f)));
			Gizmos.DrawLine(tr.TransformPoint(new Vector3(width, -0.05f, 0f)), tr.TransformPoint(new Vector3(width, 0.05f, 0f)));
		}

		public void Setup(SNSFriend f)
		{
			picture.Setup(f.GetProfileImageUrl(), f.GetProfileImageFilePath(), 0.5f);
		}
	}
}
