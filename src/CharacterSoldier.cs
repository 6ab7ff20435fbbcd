/*
 * Soldier character: marks itself as Soldier type, opts out of auto-targeting, destroy callbacks
 * and death drops, routes damage to TakeDamage, and starts the attacking or plain soldier
 * behaviour.
 */
using UnityEngine;

public class CharacterSoldier : ZombieBase 
{
	public bool             isAttacking   = false; 
	public GameObject		muzzleFlash;
	
	private Transform		muzzleLocator = null;
	
	// Use this for initialization
	public CharacterSoldier() 
	{ 
		characterType = Character.ECharacterType.Soldier;
	}

	void Setup()
	{
		CanBeAutoTargetted = false;

		DoOnDestroyCallBacks = false;
		DropStuffOnDeath = false;
		
		AttackableObject atko = GetComponent<AttackableObject>();
		if( atko != null )	
			atko.onTakeDamageCB = TakeDamage;

		// Only picks a behaviour when none is active, so rerunning Setup from OnRestore does not
		// replace an active one.
		if( !m_behManager.GetCurrentBehavior() )
		{
			if( isAttacking )
				m_behManager.SwitchToBehavior<BehCharacterSoldierAttacking>();
			else 
				m_behManager.SwitchToBehavior<BehCharacterSoldier>();
		}
	}
	
	// Use this for initialization
	public void Start () 
	{		
		// resume normal initialization procedure
		base.Start();

		Setup();

		GameObject	go = GenUtil.findChild( this.gameObject, "Spawn_Projectile_Point");
		
		if( go != null )
		{
			// Left null when no child has that name.
			muzzleLocator = go.transform;
		}
	}

	public override void OnRestore()
	{
		Setup();
	}

	public Transform MuzzleLocator
	{
		get{ return muzzleLocator; }
	}
	
}
