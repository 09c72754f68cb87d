/*
 * Fills this object with count copies of the source sprite laid in a row along local x, and can
 * remove them again. Setup clears the previous copies first.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TelteLor.UI
{
	// A row of copies of source (e.g. grade stars), gap apart and centred on this object.
	public class MeshSpriteArray : MonoBehaviour
	{
		public MeshSprite source;
		public float gap = 2;
		public List<GameObject> list_mesh = new List<GameObject>();

		public void Setup(int count)
		{
			ClearList();
			for (int i = 0; i < count; ++i)
			{
				GameObject go = (GameObject)Object.Instantiate(source.gameObject);
				// Each copy is made active whatever state source is in.
				go.SetActive(true);
				go.transform.parent = transform;
				// Offsets are measured from the middle: count 3 with gap 2 places the copies at
				// -2, 0 and 2.
				go.transform.localPosition = new Vector3((i - (count - 1) * 0.5f) * gap, 0, 0);
				go.transform.localRotation = source.transform.localRotation;
				go.transform.localScale = source.transform.localScale;
				list_mesh.Add(go);
			}
		}

		public void ClearList()
		{
			foreach (GameObject go in list_mesh)
				Destroy(go);
			list_mesh.Clear();
		}

		public void SetShader(Shader s)
		{
			foreach (GameObject go in list_mesh)
				go.GetComponent<MeshSprite>().SetShader(s);
		}
	}
}
