// Stand-in for the Unity engine (UnityEngine): what a coroutine can yield to wait. WaitForSeconds
// waits in scaled game time; WaitForFixedUpdate until after the next fixed step.
namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_seconds;

		public WaitForSeconds(float seconds)
		{
			m_seconds = seconds;
		}
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}
}
