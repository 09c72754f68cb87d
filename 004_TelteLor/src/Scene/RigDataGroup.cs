using UnityEngine;

namespace TelteLor.Scene
{
	/// <summary>
	/// A prefab that holds several parts, each one a RigData.
	/// </summary>
	public class RigDataGroup : MonoBehaviour
	{
		public RigData[] rig_datas;
	}
}
