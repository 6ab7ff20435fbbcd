/*
 * Chucker zombie that sets its type and melee damage source, tunes its throw interval per level,
 * and makes BehZombieChucker drive it on start and after restore.
 */
using UnityEngine;

public class ZombieChucker : ZombieBase
{
	public UnityEngine.Object GroundGrabFXPrefab;
	public float			TimeBetweenThrows = 2f;

	/// <summary>
	/// BehZombieChucker.Start reads this to pick its first attack delay.
	/// </summary>
	private bool m_beAggressive =true;

	ZombieChucker()
	{
		characterType = Character.ECharacterType.Chucker;
		meleeDamageSource = DamageInfo.ESource.Chucker_Melee;
	}
	
	public override void SetTunableData( GameObject tunableDataObj )
	{
		ZombieChucker_Data tunableData = tunableDataObj.GetComponent<ZombieChucker_Data>();
		
		float level = level_;
		// The current value is passed as the fallback to Evaluate, and this runs before the base
		// tuning.
		TimeBetweenThrows = 	tunableData.TimeBetweenThrows.Evaluate( Character.minLevel, Character.maxLevel, level, TimeBetweenThrows );
		
		base.SetTunableData( tunableDataObj );
	}
	
	public new void Start() {
		base.Start();
		// The behavior is only installed if none is set, so one assigned before Start is kept.
		if (m_behManager.GetCurrentBehavior() == null)
			m_behManager.SwitchToBehavior<BehZombieChucker>();
		
		AnimNameAttackMelee = "melee";
	}
	
	public override void OnRestore() {
		// On restore, the behavior is switched unconditionally, before the base restore runs.
		m_behManager.SwitchToBehavior<BehZombieChucker>();
		base.OnRestore();
	}

	public override void BeAggressive() {
		m_beAggressive = true;
	}

	public bool isAggressive() {
		return m_beAggressive;
	}
}
