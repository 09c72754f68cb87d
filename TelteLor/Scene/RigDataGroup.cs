using UnityEngine;

namespace TelteLor.Scene
{
	// A prefab that holds several parts, each one a RigData.
	public class RigDataGroup : MonoBehaviour
	{
		public RigData[] rig_datas;
	}
}
