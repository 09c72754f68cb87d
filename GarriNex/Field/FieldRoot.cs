using UnityEngine;
using TelteLor;

namespace GarriNex.Field
{
	/// <summary>
	/// Holds a static instance field, but nothing shown here assigns it, so it stays null unless
	/// set elsewhere.
	/// </summary>
	public class FieldRoot : MonoBehaviour
	{
		public static FieldRoot instance;

		// Use this for initialization
		void Start()
		{
		}

		// Update is called once per frame
		void Update()
		{
		}
	}
}
