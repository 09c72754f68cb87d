using UnityEngine;

namespace GarriNex.Field
{
	/// <summary>
	/// Editor marker of a placement point on the field; it holds no data.
	/// </summary>
	public class Tool_Point : MonoBehaviour
	{
	}
}
