using UnityEngine;

namespace TelteLor.UI
{
	// A control that takes input on one input layer.
	public abstract class BaseControl : MonoBehaviour
	{
		public virtual void SetInputLayer(int layer)
		{
		}

		public virtual void EnableControl(bool b)
		{
		}

		// Every control under root, inactive ones included.
		public static void SetInputLayer(Transform root, int layer)
		{
			foreach (BaseControl c in root.GetComponentsInChildren<BaseControl>(true))
				c.SetInputLayer(layer);
		}

		public static void EnableControl(Transform root, bool b)
		{
			foreach (BaseControl c in root.GetComponentsInChildren<BaseControl>(true))
				c.EnableControl(b);
		}
	}
}
