// Part of the Unity engine's plain stand-in: small engine enums.
namespace UnityEngine
{
	public enum Space { World, Self }
}
