using UnityEngine;
using System.Collections.Generic;

namespace TelteLor.Scene
{
	// Bone lookup by name on a rig, and the attached parts (RigData) grouped by slot.
	public class RigManager : MonoBehaviour
	{
		Dictionary<string, Transform> bone_dic;
		Dictionary<string, List<RigData>> slot_dic = new Dictionary<string, List<RigData>>();

		public Transform FindChild(string name)
		{
			if (bone_dic == null)
			{
				bone_dic = new Dictionary<string, Transform>();
				foreach (Transform t in GetComponentsInChildren<Transform>(true))
				{
					if (!bone_dic.ContainsKey(t.name))
						bone_dic.Add(t.name, t);
				}
			}

			Transform result;
			bone_dic.TryGetValue(name, out result);
			return result;
		}

		// Parents the part to its target bone (the root when not found) with its local pose.
		public void Attach(RigData rd)
		{
			Transform bone = FindChild(rd.target);
			if (bone == null)
				bone = transform;

			Transform tr = rd.transform;
			tr.parent = bone;
			tr.localPosition = rd.local_position;
			tr.localRotation = rd.local_rot;
			tr.localScale = rd.local_scale;

			string slot = rd.slot ?? string.Empty;
			List<RigData> list;
			if (!slot_dic.TryGetValue(slot, out list))
			{
				list = new List<RigData>();
				slot_dic.Add(slot, list);
			}
			list.Add(rd);
		}

		public void Detach(RigData rd)
		{
			List<RigData> list;
			if (slot_dic.TryGetValue(rd.slot ?? string.Empty, out list))
				list.Remove(rd);
		}

		public void SetActiveSlot(string slot, bool on)
		{
			List<RigData> list;
			if (!slot_dic.TryGetValue(slot, out list))
				return;

			foreach (RigData rd in list)
			{
				rd.gameObject.SetActive(on);
			}
		}
	}
}
