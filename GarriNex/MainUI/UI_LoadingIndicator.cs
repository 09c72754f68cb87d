/*
 * Spins this object by -360 degrees per second about its forward axis and keeps its MeshSprite
 * unclipped, for use as a loading indicator.
 */
using UnityEngine;
using TelteLor.UI;

namespace GarriNex.MainUI
{
	[RequireComponent(typeof(MeshSprite))]
	public class UI_LoadingIndicator : MonoBehaviour
	{
		Transform tr;
		MeshSprite ms;

		void Awake()
		{
			tr = transform;
			ms = GetComponent<MeshSprite>();
		}
		
		// Use this for initialization
		void Start()
		{
		}
		
		// Update is called once per frame
		void Update()
		{
			tr.rotation *= Quaternion.AngleAxis(-360f * Time.deltaTime, Vector3.forward);

			// Any clipper assigned to the sprite is removed each frame, and the sprite is flagged
			// for rebuild.
			if (ms.clipper != null)
			{
				ms.clipper = null;
				ms.rebuild_sprite = true;
			}
		}
	}
}
