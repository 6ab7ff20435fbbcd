// Stand-in for the Unity engine (UnityEngine): HideFlags, editor visibility flags of an Object.
// Nothing here sets them.
namespace UnityEngine
{
	[System.Flags]
	public enum HideFlags
	{
		HideInHierarchy = 1,
	}
}
