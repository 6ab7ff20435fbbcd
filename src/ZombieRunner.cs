/*
 * Defines the runner character, whose pooling, restoring, knock-down and car-hit handling depend
 * on which behavior its behavior manager is running. It also defines the walker's top-level
 * behavior, a state machine that picks a child behavior (wander, walk toward the target, attack)
 * each frame. While walking, that state machine cycles the walker between normal and fast speed
 * with randomized delays. Tunable values are read from level-scaled data before the base class
 * applies its own.
 */
using UnityEngine;

public class ZombieRunner : ZombieBase
{
	[HideInInspector] public bool	didSomeChasing;

	public float		jumpDistance = 3;
	public float		minWanderTime = 1;
	public float		delayBeforeFirstAttack = 2;
	public float		timeBetweenAttacks = 3;
	public float		oddsAttachAtCarHalfSpeed = 10;

	private ZombieRunner() {

		characterType = ECharacterType.Runner;
		meleeDamageSource = DamageInfo.ESource.Runner_Melee;
	}

	public override void SetTunableData(GameObject tunableDataObj)
	{
		ZombieRunner_Data data = tunableDataObj.GetComponent<ZombieRunner_Data>();
		float level = level_;
		// Each value is evaluated for this character's level between minLevel and maxLevel, with
		// the current field value passed as the last argument.
		jumpDistance = data.jumpDistance.Evaluate(minLevel, maxLevel, level, jumpDistance );
		delayBeforeFirstAttack = data.delayBeforeFirstAttack.Evaluate(minLevel, maxLevel, level, delayBeforeFirstAttack );
		timeBetweenAttacks = data.timeBetweenAttacks.Evaluate(minLevel, maxLevel, level, timeBetweenAttacks );
		oddsAttachAtCarHalfSpeed = data.oddsAttachAtCarHalfSpeed.Evaluate(minLevel, maxLevel, level, oddsAttachAtCarHalfSpeed );

		base.SetTunableData( tunableDataObj );
	}

	// Use this for initialization
	public void Start () 
	{
		base.Start();
		if(! m_behManager.GetCurrentBehavior()) m_behManager.SwitchToBehavior<BehZombieRunner>();
	}

	public override bool CanBePooled()
	{
		// Only a runner back in its default BehZombieRunner behavior may be pooled.
		if(m_behManager.GetCurrentBehavior() is BehZombieRunner)
			return true;
		return false;
	}

	public override void OnRestore()
	{
		didSomeChasing = false;
		// Per-life state and the behavior are reset before the base restore runs.
		m_behManager.SwitchToBehavior<BehZombieRunner>();
		base.OnRestore();
	}

	public override bool CanDoKnockDown()
	{
		if(m_behManager.GetCurrentBehavior() && ! m_behManager.GetCurrentBehavior().CanDoKnockDown())
			return false;

		return base.CanDoKnockDown();
	}
	public override bool OnNonSolidHit(CarControl carControl)
	{
		// While jumping on a target, a hit from a car the runner is behind (its offset from the
		// car points against the car's forward) is ignored rather than passed to the base
		// handling.
		if(m_behManager.GetCurrentBehavior() as BehJumpOnTarget && Vector3.Dot(transform.position - carControl.transform.position, carControl.transform.forward) < 0)
			return false;
		return base.OnNonSolidHit(carControl);
	}
}


public class BehZombieWalker: BehTargeter
{
	private enum EState {NONE, WALK, ATTACK, RANDOM_WANDER};
	private EState state = EState.NONE;
	private enum ECrazyState {SLOW, SWITCH_TO_FAST, FAST, SWITCH_TO_SLOW};
	private ECrazyState crazyState = ECrazyState.SLOW;
	private float timer = 0;

	private ZombieWalker	zombieWalker;

	public BehZombieWalker()
	{}
	void Start()
	{
		zombieWalker 	= m_character as ZombieWalker;
	}

	void Update() 
	{
		if( m_character.IsDead() || ! GameManagerScript.s_enableEnemyAI )
			return;

		float dist = m_character.lastDistFromTarget;

		if(!m_character.Target || m_character.TargetIsDead())
		{
			// The wander behavior is started once on entering the state, not every frame.
			if(state != EState.RANDOM_WANDER)
			{
				state = EState.RANDOM_WANDER;
				StartChildBehavior<BehRandomWander>();
			}
			return;
		}

		zombieWalker.delayAttackTimer -= Time.deltaTime;

		if(state == EState.ATTACK)
		{
			BehAttackTarget beh = child as BehAttackTarget;
			bool attack = beh && beh.m_didAttack;
			// && binds tighter than ||, so the attack ends in two cases. The first is when no
			// attack was made or its animation is done and the target is beyond melee range plus
			// 0.5. The second is whenever the delay timer is positive. The 0.5 margin stops it
			// flipping straight back after entering attack under MeleeAttackDistance.
			if(( !attack || m_character.IsAnimDone() ) && dist > m_character.MeleeAttackDistance + 0.5f || zombieWalker.delayAttackTimer > 0 )
			{
				state = EState.WALK;
				StartChildBehavior<BehWalkToTargetWithWander>();
			}
		}
		else if(state == EState.WALK)
		{
			if(!GameManagerScript.get().IsSoftPaused)
			{
				if(dist < m_character.MeleeAttackDistance && zombieWalker.delayAttackTimer <= 0)
				{
					state = EState.ATTACK;
					StartChildBehavior<BehAttackTarget>();
				}
				else
				{
					if(zombieWalker)
					{
						switch(crazyState)
						{
							case ECrazyState.SLOW:
								if(zombieWalker.ShouldWalkFast(dist))
								{
									// The wait before speeding up is walkFastMinStartTime plus 0
									// to 3 s.
									timer = zombieWalker.walkFastMinStartTime + Random.Range(0, 3.0f);
									crazyState = ECrazyState.SWITCH_TO_FAST;
								}
								break;
							case ECrazyState.SWITCH_TO_FAST:
								timer -= Time.deltaTime;
								if(timer <= 0)
								{
									timer = zombieWalker.walkFastMinTime;
									// This is a multiplier on normal speed: a walkFastSpeed of 6
									// over a WalkSpeed of 2 gives 3.
									m_character.m_walkSpeedMag = zombieWalker.walkFastSpeed / m_character.WalkSpeed;
									crazyState = ECrazyState.FAST;
								}
								break;
							case ECrazyState.FAST:
								timer -= Time.deltaTime;
								if(timer <= 0 || !zombieWalker.ShouldWalkFast(dist))	
								{
									// Speed drops back to normal only after a further 4 to 6 s.
									timer = Random.Range(4.0f, 6.0f);
									crazyState = ECrazyState.SWITCH_TO_SLOW;
								}
								break;
							case ECrazyState.SWITCH_TO_SLOW:
								timer -= Time.deltaTime;
								if(timer <= 0)
								{
									m_character.m_walkSpeedMag = 1;
									crazyState = ECrazyState.SLOW;
								}
								break;
						}
					}
				}
			}		
		}
		else
		{
			// The NONE state, seen on the first update, goes straight to walking.
			state = EState.WALK;
			StartChildBehavior<BehWalkToTargetWithWander>();
		}
	}

	public override void BatonUpdate()
	{
		base.BatonUpdate();
		// Retargeting is skipped while attacking, so the walker keeps its current target.
		if(state != EState.WALK && state != EState.RANDOM_WANDER)
			return; 

		UpdateTarget<CharacterSoldier>();
	}
}
