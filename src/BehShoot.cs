/*
 * Shooting sequence run as a state machine stepped by Update. The character turns until it faces
 * the target within a dot of 0.9, plays a start animation, loops the shoot animation resolving one
 * shot per completed loop, then plays an end animation and reports DONE. When the owner is a
 * DefenceSpawner, a shot hits with its accuracy and deals its damage. Otherwise each shot randomly
 * splatters the zombie and ends, flashes, or flashes with a small splatter. SetMuzzleFlash must be
 * called before shots start, because each flash instantiates that object at the locator.
 */
using UnityEngine;

public class BehShoot : BehWalk
{
	private enum State
	{
		TURNING,
		START_SHOOTING,
		SHOOTING,
		END_SHOOTING,
		DONE,
	};
	
	
	private enum Style
	{
		STANDING,
		KNEALING,
		WALKING,
	};

	const int NUM_SHOTS_TO_KILL = 3;

	Style style;
	State state;

	int shootCount;
	AnimationState shootLoopAnim;


	GameObject muzzleFlash;
	Transform muzzleLocator;

	public BehShoot()
	{
	}


	public bool IsDone()
	{
		return state == State.DONE;
	}


	public void SetMuzzleFlash(GameObject obj, Transform locator)
	{
		this.muzzleFlash = obj;
		this.muzzleLocator = locator;
	}


	void TriggerMuzzleFlash()
	{
		GameObject flash = Instantiate(muzzleFlash, muzzleLocator.position, muzzleLocator.rotation) as GameObject;
		flash.transform.parent = muzzleLocator.transform;
	}


	void Start()
	{
		switch(Random.Range(0, 2))
		{
		case 0: style = Style.STANDING; break;
		case 1: style = Style.KNEALING; break;
		case 2: style = Style.WALKING; break;
		}
	}

	public bool IsFacingTurnDir(float dot)
	{
		return Vector3.Dot(transform.forward, TurnDir) >= dot;
	}


	string GetShootAnim(State state)
	{
		// The walking style uses walk_shoot for every state. The other styles choose between the
		// attack_ and attacklow_ animation sets.
		if(style != Style.WALKING)
		{
			string animPrefix = style == Style.STANDING ? "attack_" : "attacklow_";

			switch(state)
			{
			case State.START_SHOOTING:
				return animPrefix + "start";
			case State.SHOOTING:
				return animPrefix + "loop";
			case State.END_SHOOTING:
				return animPrefix + "end";
			}
		}

		return "walk_shoot";
	}


	void PlayShootAnim(State state, float blendTime)
	{
		AnimationState anim = m_character.PlayAnim(GetShootAnim(state), false, blendTime);
		if(anim != null)
			anim.speed = 1.0f;
	}


	void UpdateTurning()
	{
		if(m_character.Target != null)
		{
			Vector3 dir = m_character.Target.transform.position - transform.position;
			dir.Normalize();
			TurnDir = dir;
			
			if(IsFacingTurnDir(0.9f))
			{
				PlayShootAnim(State.START_SHOOTING, 0.01f);
				state = State.START_SHOOTING;
				return;
			}
		}

		// BehWalk keeps turning the character only until it faces the target. After that, the turn
		// logic no longer runs.
		base.Update();
	}


	void UpdateStartShooting()
	{
		if(m_character.IsAnimDone())
		{
			// The loop is played with no blend. Its normalizedTime then counts completed loops for
			// UpdateShooting.
			shootLoopAnim = m_character.PlayAnim(GetShootAnim(State.SHOOTING), true, 0.0f);
			TriggerMuzzleFlash();
			state = State.SHOOTING;
		}
	}


	void EndShooting()
	{
		// Clearing the target lets the attacking behavior fall back to idle once this sequence
		// reports done.
		m_character.Target = null;
		shootLoopAnim = null;
		PlayShootAnim(State.END_SHOOTING, 0.0f);
		state = State.END_SHOOTING;
	}


	void UpdateShooting()
	{
		// One shot resolves per completed loop. For example, at normalizedTime 2.3 with shootCount
		// 1, one shot fires and the count becomes 2.
		if(shootCount < (int)shootLoopAnim.normalizedTime)
		{
			++shootCount;

			if(m_character.Target == null)
			{
				EndShooting();
			}
			else
			{
				var zombie = m_character.Target.GetComponent<ZombieBase>();

				if(zombie == null)
				{
					EndShooting();
				}
				else
				{
					DefenceSpawner spawner = m_character.owner as DefenceSpawner;
					if(spawner != null)
					{
						// hit calculation
						if(Random.Range(0.0f, 100.0f) < spawner.accuracyPercent)
						{
							zombie.TakeDamage(spawner.damage, new DamageInfo(gameObject, null, TurnDir * 5.0f));
							if(zombie.Health <= 0.0f)
							{
								EndShooting();
							}
							else
							{
								TriggerMuzzleFlash();
							}
						}
					}
					else
					{
						// The three outcomes are equally likely: a kill splatter that ends
						// shooting, a flash only, or a flash with a small splatter.
						int randomChance = Random.Range(0, 3);
						if(randomChance == 0)
						{
							zombie.Splatter(null, TurnDir * 5.0f);
							EndShooting();
						}
						else if(randomChance == 1)
						{
							TriggerMuzzleFlash();
						}
						else
						{
							TriggerMuzzleFlash();
							zombie.SmallSplatter();
						}
					}
				}
			}
		}
	}


	void UpdateEndShooting()
	{
		if(m_character.IsAnimDone())
		{
			state = State.DONE;
		}
	}


	public void Update()
	{
		switch(state)
		{
		case State.TURNING:			UpdateTurning();		break;
		case State.START_SHOOTING:	UpdateStartShooting();	break;
		case State.SHOOTING:		UpdateShooting();		break;
		case State.END_SHOOTING:	UpdateEndShooting();	break;
		}	
	}


	public override void BatonUpdate()
	{
		// Baton work runs only while turning, so the base logic cannot interrupt animations that
		// are already playing.
		if(state == State.TURNING)
		{
			base.BatonUpdate();
		}
	}


	private void OnDrawGizmos()
	{
		if(state == State.SHOOTING && shootLoopAnim != null && shootCount < (int)shootLoopAnim.normalizedTime)
		{
			if(m_character.Target != null)
			{
				Gizmos.color = Color.white;
				Gizmos.DrawLine(transform.position, m_character.Target.transform.position);
			}
		}
	}
}
