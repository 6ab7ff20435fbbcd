// Stand-in for the Unity engine (UnityEngine): MonoBehaviour, the base of the game's scripts.
// The engine calls their messages by name (see Engine.cs); StartCoroutine runs a coroutine up
// to its first yield at once, then resumes it from the frame loop (see Coroutine.cs).
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool m_awake;
		internal bool m_started;
		internal bool m_isOn;		// OnEnable was sent and OnDisable not since
		internal int m_coroutines;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null) return null;
			if (m_gameObject == null || m_gameObject.IsAsset || !m_gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			return Coroutine.Start(this, routine);
		}

		public Coroutine StartCoroutine(string methodName, object value = null)
		{
			MethodInfo method = Engine.FindMessage(GetType(), methodName, value != null, value);
			if (method == null && value == null) method = Engine.FindMessage(GetType(), methodName, true, null);
			IEnumerator routine = method == null ? null : Engine.Invoke(this, method, value) as IEnumerator;
			if (routine == null)
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			return StartCoroutine(routine);
		}
	}
}
