/*
 * Goober zombie that tunes its ranged attack delay per level and runs BehZombieGoober. When
 * splattered, it spins the car that hit it and spawns a splat effect before the base splatter.
 */
using UnityEngine;

public class ZombieGoober : ZombieBase
{

	public GameObject splatPrefab = null;
	public float rangedAttackDelay = 0;

	ZombieGoober()
	{
		characterType = Character.ECharacterType.Goober;
		meleeDamageSource = DamageInfo.ESource.Goober_Melee;
	}
	
	public override void SetTunableData( GameObject tunableDataObj )
	{
		ZombieGoober_Data tunableData = tunableDataObj.GetComponent<ZombieGoober_Data>();
		
		float level = level_;
		// Unlike the other tunables, the fallback here is a fixed 1 rather than the current value,
		// so the field initializer of 0 plays no part.
		rangedAttackDelay = tunableData.rangedAttackDelay.Evaluate( Character.minLevel, Character.maxLevel, level, 1f );
		
		base.SetTunableData( tunableDataObj );
	}
	
	public new void Start() {
		base.Start();
		if (m_behManager.GetCurrentBehavior() == null)
			m_behManager.SwitchToBehavior<BehZombieGoober>();
	}
	
	public override void OnRestore() {
		m_behManager.SwitchToBehavior<BehZombieGoober>();
		base.OnRestore();
	}
	
	public override void Splatter(Rigidbody other, Vector3 vel, CarControl carControl, bool hitByCar, DamageInfo damageInfo) {
		// Without a rigidbody, no spin or splat effect happens.
		if (other) {
			if (carControl) {
				// The sign of the 200 argument is picked with even odds.
				carControl.TryStartSpin((float)(Random.value < 0.5f ? 200 : -200), 0.4f, true, new Color(0, 0.5f, 0, 1), 12);
			}
			
			// The splat effect is skipped when particles are disabled, but base.Splatter runs
			// either way.
			if (PerfManagerScript.s_enableParticles)
				ObjectRecycler.Instantiate_OneShot( splatPrefab, transform.position, transform.rotation );
		}
		
		base.Splatter(other, vel, carControl, hitByCar, damageInfo);
	}
}
