/*
 * Plays a looping idle animation at a slightly randomized speed. From BatonUpdate it can interrupt
 * that with a one-shot wave, when the character faces the CarControl object at close range, or
 * with a fidget whose chance grows with the time since the last baton update. isFidgeting marks a
 * one-shot in progress and blocks new ones until Update sees the animation finish and returns to
 * idle.
 */
using UnityEngine; 

public class BehIdle : BehBase
{
	bool isFidgeting;

	const float FIDGET_TIME = 5.0f;


	public BehIdle()
	{
	}


	public override void OnEnter(BehBase last, object obj)
	{
		base.OnEnter(last, obj);

		TriggerIdleAnim();
	}


	public bool IsFacingPlayer()
	{
		CarControl controller = CarControl.get();		
		if(controller != null)
		{
			Vector3 controllerPos = controller.transform.position;

			Vector3 charaterToController = controllerPos - transform.position;
			float distFromChraracter = charaterToController.magnitude;
			// Facing is checked only within 20 units. Zero distance is excluded to avoid dividing
			// by zero.
			if(distFromChraracter < 20.0f && distFromChraracter != 0.0f)
			{
				// A dot of at least 0.9 means the CarControl object is within roughly 25 degrees
				// of straight ahead.
				return Vector3.Dot(transform.forward, charaterToController / distFromChraracter) >= 0.9f;
			}
		}

		return false;
	}


	void TriggerIdleAnim()
	{
		AnimationState idleAnim = m_character.PlayAnim("idle", true, 0.2f);
		if(idleAnim != null)
		{
			idleAnim.normalizedSpeed = Random.Range(0.9f, 1.1f);
		}

		isFidgeting = false;
	}


	void TriggerFidgetAnim()
	{
		AnimationState fidgetAnim = m_character.PlayAnim("idle2", false, 0.1f);
		if(fidgetAnim != null)
		{
			fidgetAnim.normalizedSpeed = Random.Range(1.0f, 2.0f);
		}

		isFidgeting = true;
	}


	void TriggerWaveAnim()
	{
		m_character.PlayAnim("wave", false, 0.1f);
		isFidgeting = true;
	}


	public override void BatonUpdate()
	{
		base.BatonUpdate();

		if(!isFidgeting)
		{
			if(IsFacingPlayer())
			{
				TriggerWaveAnim();
				return;
			}

			float timeFromLastBaton = Time.time - m_character.m_lastBatonUpdateTime;

			// The fidget chance grows with elapsed time: 1 second gives 20%, and 5 seconds or more
			// makes it certain.
			if(Random.value * FIDGET_TIME < timeFromLastBaton)
			{
				TriggerFidgetAnim();
			}
		}
	}


	void Update()
	{
		if(isFidgeting)
		{
			if(m_character.IsAnimDone())
			{
				TriggerIdleAnim();
			}
		}
	}
}
