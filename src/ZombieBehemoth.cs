/*
 * Configures the behemoth enemy. The constructor sets its type and melee damage source.
 * SetTunableData fills its timing fields from ZombieBehemoth_Data, scaled by level, before base
 * processing runs. Start switches to the boss behavior, adds layer 10 to the collision mask, adds
 * two footstep sounds to the walk animation and loads a material that depends on the performance
 * setting. OnKilled knocks the body down without destroying it, drops loot and reports the kill to
 * the car control. A static debug option spawns one behemoth beside the car.
 */
using UnityEngine;

public class ZombieBehemoth : ZombieBase
{
	public ZombieBehemoth()
	{
		characterType = Character.ECharacterType.Behemoth;
		meleeDamageSource = DamageInfo.ESource.Bemmy_Melee;
	}

	public float timeBetweenAttacks = 3.0f;
	public float vulnerableTime = 2.0f;
	public float invulnerableTime = 10.0f;
	public float moveWhileAttackingTime = 0.5f;
	
	public override void SetTunableData(GameObject tunableDataObj)
	{
		ZombieBehemoth_Data data = tunableDataObj.GetComponent<ZombieBehemoth_Data>();
		float level = this.level_;
		
		// Each Evaluate call takes the level range, the current level and the field's current
		// value.
		timeBetweenAttacks = data.timeBetweenAttacks.Evaluate(minLevel, maxLevel, level, timeBetweenAttacks);
		vulnerableTime = data.vulnerableTime.Evaluate(minLevel, maxLevel, level, vulnerableTime);
		invulnerableTime = data.invulnerableTime.Evaluate(minLevel, maxLevel, level, invulnerableTime);
		moveWhileAttackingTime = data.moveWhileAttackingTime.Evaluate(minLevel, maxLevel, level, moveWhileAttackingTime);

		base.SetTunableData(tunableDataObj);
	}

	// Use this for initialization
	public new void Start()
	{
		base.Start();

		m_walkSpeedRandomMag = 1f;

		m_behManager.SwitchToBehavior<BehBehemothBoss>();

		// Adds bit 10, value 1024, to the mask used for movement collision checks.
		collisionLayerBits |= 1 << 10;
		
		if(GenUtil.GetPerformanceType() != GenUtil.EPerformanceType.FAST)
		{
			PerfManagerScript.SwitchToSimpleShader(gameObject);
		}
		
		AnimListener walkListener = new AnimListener();
		walkListener.animName = "walk";
		walkListener.events = new System.Collections.Generic.List<AnimListener.Event>();
		AnimListener.Event e = new AnimListener.Event();
		// Two footstep sound events are added to the walk animation at these times.
		e.time = 0.46666667f;
		e.sound = "footstep";
		walkListener.events.Add(e);
		e = new AnimListener.Event();
		e.time = 0.96666664f;
		e.sound = "footstep";
		walkListener.events.Add(e);
		
		animListeners.Add(walkListener);

		string slowMaterial = null;
		if(GetCharacterType() == Character.ECharacterType.Behemoth)
		{
			// FAST performance gets the full material path and other settings get the low variant.
			slowMaterial = GenUtil.GetPerformanceType() == GenUtil.EPerformanceType.FAST ? "Dynamic/Zombies/ZombieBehemoth/Behemoth_d" :
				"Dynamic/Zombies/ZombieBehemoth/Behemoth_d_low";
		}
		
		if(slowMaterial != null)
		{
			SkinnedMeshRenderer skinnedRenderer = gameObject.GetComponentInChildren<SkinnedMeshRenderer>();
			skinnedRenderer.sharedMaterial = (Material) Resources.Load(slowMaterial);
		}
	}
	
	public override void OnKilled(DamageInfo info)
	{
		BehKnockDown knockDownBeh = m_behManager.SwitchToBehavior<BehKnockDown>();
		// Leaves the body in place after the knockdown animation instead of destroying it.
		knockDownBeh.destroyWhenAnimDone = false;
		
		if(DropStuffOnDeath)
		{
			CameraHeroMgr.get().DoCameraHero(gameObject, CameraHeroMgr.EType.SPLAT, 1.0f);
		}
		
		DropLoot();
		
		if(DoOnDestroyCallBacks)
		{
			// If car triggers kill notify carcontrol
			bool isFromCar = false;
			// The kill counts as coming from the car when the damage info's other object is the
			// car's game object.
			if(info != null && CarControl.get() != null && CarControl.get().gameObject == info.other)
			{
				isFromCar = true;
			}
			CarControl.get().OnZombieKilled(this, isFromCar, info);
		}
	}
	
	public static DebugOptionBool s_spawnBemmy = new DebugOptionBool("Enemy/SpawnBemmy", false, SpawnBemmy, false, null, "bemmy");
	
	private static void SpawnBemmy(bool c, DebugOptionBool o)
	{
		if(!c)
		{
			return;
		}
		
		// The option resets itself at once, so each toggle to true spawns exactly one behemoth.
		o.Set(false);
		
		CharacterManagerScript.SpawnParams spawnParams = new CharacterManagerScript.SpawnParams();
		
		spawnParams.type = Character.ECharacterType.Behemoth;
		if(GameManagerScript.get().levelParams != null)
		{
			spawnParams.gearScore = GameManagerScript.get ().levelParams.missionData.MissionGearScore;
		}
		// Spawns 4 units to the car's right, at ground height y = 0, using the mission's gear
		// score when level parameters exist.
		spawnParams.position = CarControl.get().transform.position + CarControl.get().transform.right * 4.0f;
		spawnParams.position.y = 0;
		
		CharacterManagerScript.get().Spawn(spawnParams);
	}
	
}
