/*
 * Crawler zombie holding the leap tuning that BehZombieCrawler copies into each BehLeapAttack.
 * SetTunableData overrides the values per level, passing each current value as the fallback. Start
 * randomizes the attack distance and installs the crawler behavior if none is set, while OnRestore
 * reinstalls it unconditionally.
 */
using UnityEngine;

public class ZombieCrawler : ZombieBase
{
	public float attackDistance = 10;
	public float leapSpeed = 20;
	public float accuracy = 30;
	public float speedReducePerSecond = 20;
	public float leapDelay = 1.5f;
	public float thumpMagnitude = 0.4f;

	
	ZombieCrawler()
	{
		characterType = Character.ECharacterType.Crawler;
		meleeDamageSource = DamageInfo.ESource.Crawler_Melee;
	}
	
	public override void SetTunableData( GameObject tunableDataObj )
	{
		ZombieCrawler_Data tunableData = tunableDataObj.GetComponent<ZombieCrawler_Data>();
		
		float level = level_;
		attackDistance = 	tunableData.attackDistance.Evaluate( Character.minLevel, Character.maxLevel, level, attackDistance );
		leapSpeed = 		tunableData.leapSpeed.Evaluate( Character.minLevel, Character.maxLevel, level, leapSpeed );
		// The accuracy field is filled from the randomMissAngle curve.
		accuracy = 			tunableData.randomMissAngle.Evaluate( Character.minLevel, Character.maxLevel, level, accuracy );
		speedReducePerSecond = tunableData.speedReducePerSecond.Evaluate( Character.minLevel, Character.maxLevel, level, speedReducePerSecond );
		leapDelay = 		tunableData.leapDelay.Evaluate( Character.minLevel, Character.maxLevel, level, leapDelay );
		thumpMagnitude = 	tunableData.thumpMagnitude.Evaluate( Character.minLevel, Character.maxLevel, level, thumpMagnitude );

		base.SetTunableData( tunableDataObj );
	}
	
	public new void Start() {
		base.Start();
		
		// Each crawler gets 85% to 115% of its attack distance; for example, 10 becomes 8.5 to
		// 11.5.
		attackDistance *= UnityEngine.Random.Range(0.85f, 1.15f);
		
		if (m_behManager.GetCurrentBehavior() == null)
			m_behManager.SwitchToBehavior<BehZombieCrawler>();
	}
	
	public override void OnRestore() {
		m_behManager.SwitchToBehavior<BehZombieCrawler>();
		base.OnRestore();
	}
	
	/// <summary>
	/// Crawlers never report that they can be knocked down.
	/// </summary>
	public override bool CanDoKnockDown() {
		return false;
	}
}
