// Stand-in for the Unity engine (UnityEngine): PrimitiveType, for GameObject.CreatePrimitive.
namespace UnityEngine
{
	public enum PrimitiveType
	{
		Cube = 3
	}
}
