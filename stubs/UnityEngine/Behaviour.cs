// Stand-in for the Unity engine (UnityEngine): Behaviour, a component that can be enabled or
// disabled. For scripts, a change sends OnEnable/OnDisable when the GameObject is active.
namespace UnityEngine
{
	public class Behaviour : Component
	{
		bool m_enabled = true;

		public bool enabled
		{
			get { return m_enabled; }
			set
			{
				if (m_enabled == value) return;
				m_enabled = value;
				if (this is MonoBehaviour) Engine.Refresh((MonoBehaviour)this);
			}
		}
	}
}
