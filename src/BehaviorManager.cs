/*
 * Keeps one current behaviour component on a game object and swaps it. SwitchToBehavior<T> adds a
 * new T, exits and destroys the old one, wires in the character and manager, then calls OnEnter
 * with the previous behaviour and the caller's object. BatonUpdate forwards to the behaviour and
 * then to its child manager, which is how nested behaviours get ticked. StopCurrentBehavior stops
 * the child chain before exiting its own behaviour with null.
 */
using UnityEngine;



public class BehaviorManager : MonoBehaviour
{
	public	Character m_character;
	
	private	BehBase		m_behavior;
	
	private	static int	s_uniqueId = 0;
	private	int			m_uniqueId = 0;


	private static DebugOptionBool s_logBehaviours = new DebugOptionBool("Debug/Log Behaviours", false);
	
	private	void		Start()
	{
		// The counter is shared by all managers, so the first one gets 1. The id only labels log
		// lines.
		m_uniqueId = s_uniqueId = s_uniqueId + 1;
	}
	
	public	void BatonUpdate()
	{
		if (m_behavior)
		{
			m_behavior.BatonUpdate();
			
			if (m_behavior.childBehaviorManager)
			{
				m_behavior.childBehaviorManager.BatonUpdate();
			}
		}
	}	
	
	private	BehBase		SwitchToBehavior(BehBase beh, object obj)
	{
		if (!beh)
		{
			return null;
		}
		
		if (m_behavior)
		{
			if (s_logBehaviours)
			{
				L.Log("BMgr:"+m_uniqueId+" OnExit:"+m_behavior);
			}
			m_behavior.OnExit(beh);
			Destroy(m_behavior);
		}
		
		// Still refers to the exiting component, because Destroy is deferred. It is passed to
		// OnEnter as the previous behaviour.
		BehBase lastBeh = m_behavior;
		
		m_behavior = beh;
		if (!m_character)
		{
			// If the Character is not assigned, it is looked up on the same object.
			m_character = this.gameObject.GetComponent<Character>();
		}
		m_behavior.m_character = m_character;
		if (!m_behavior.enabled)
		{
			m_behavior.enabled = true;
		}
		m_behavior.manager = this;
		if (s_logBehaviours)
		{
			L.Log ("BMgr:"+m_uniqueId+" OnEnter:"+m_behavior);
		}
		m_behavior.OnEnter(lastBeh, obj);
		
		return beh;
	}
	
	public	T			SwitchToBehavior<T>() where T : BehBase
	{
		return SwitchToBehavior<T>(null);
	}
	
	public	T			SwitchToBehavior<T>(object obj) where T : BehBase
	{
		T beh = null;
		if (!beh)
		{
			beh = this.gameObject.AddComponent<T>();
			if (!beh)
			{
				L.Log("Error: Couldn't find component type:"+typeof(T)+", and couldn't create one!");
			}
		}
		
		if (beh)
		{
			return (T)SwitchToBehavior(beh, obj);
		}
		return null;
	}
	
	public	BehBase		GetCurrentBehavior()
	{
		return m_behavior;
	}
	
	public	void		StopCurrentBehavior()
	{
		if (m_behavior)
		{
			if (s_logBehaviours)
			{
				L.Log("BMgr StopCurrentBehavior:"+m_uniqueId+" OnExit:"+m_behavior);
			}
			
			if (m_behavior.childBehaviorManager)
			{
				m_behavior.childBehaviorManager.StopCurrentBehavior();
			}
			
			m_behavior.OnExit(null);
			// Destroy waits for the frame's end: disabled, the behaviour gets no Update meanwhile.
			m_behavior.enabled = false;
			Destroy(m_behavior);
		}
		m_behavior = null;
	}
}
