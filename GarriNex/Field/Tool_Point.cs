using UnityEngine;

namespace GarriNex.Field
{
	// Editor marker of a placement point on the field; it holds no data.
	public class Tool_Point : MonoBehaviour
	{
	}
}
