using UnityEngine;

namespace GarriNex.Field
{
	// The editor's battle debug panel; made on first use.
	public class UI_DebugState : MonoBehaviour
	{
		static UI_DebugState _instance;

		public static UI_DebugState instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new GameObject("UI_DebugState").AddComponent<UI_DebugState>();
				}
				return _instance;
			}
		}

		public void Show()
		{
			gameObject.SetActive(true);
		}
	}
}
