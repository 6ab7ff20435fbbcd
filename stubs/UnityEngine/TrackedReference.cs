// Stand-in for the Unity engine (UnityEngine): TrackedReference, the base of engine-owned values
// such as AnimationState, which convert to false when null.
namespace UnityEngine
{
	public class TrackedReference
	{
		protected TrackedReference()
		{
		}

		public static implicit operator bool(TrackedReference r) { return (object)r != null; }
	}
}
