/*
 * Runs a zombie's side of combat and death: debug toggles, the burn effect, car impacts, incoming
 * damage and the splatter that removes it. A car collision enters through OnNonSolidHit, which
 * either starts a cartwheel or calls Splatter, then computes the damage and push the zombie deals
 * back to the car. TakeDamage sends non-positive hits to FakeDamage, turns flame hits into timed
 * constant damage, and adds splats and floating numbers after the base class applies the hit.
 * Splatter spawns effects, drops loot, reports the kill and destroys the character. Timestamps on
 * CharacterManagerScript and the car's timeOfNextCartWheel limit effects and cartwheels across all
 * zombies.
 */
using UnityEngine;


public class ZombieBase : Character
{
    /// <summary>
    /// Each option's callback applies a change to characters already spawned; Start applies the
    /// same options to zombies spawned later.
    /// </summary>
    public static DebugOptionBool s_enableZombieAnims = new DebugOptionBool("Enemy/Enable Anims", true, OnEnableZombieAnims, true, null, "anims");

    public static DebugOptionBool s_enableZombieColliders = new DebugOptionBool("Enemy/Enable Colliders", true, OnEnableZombieColliders, false, null);

    public static DebugOptionBool s_enableZombieRendering = new DebugOptionBool("Enemy/Enable Rendering", true, OnEnableZombieRenderingCB);

    public static DebugOptionBool s_weaponZombos = new DebugOptionBool("Enemy/Weapon Zombos", true);

    /// <summary>
    /// Chance of spawning on fire, rolled in Start, OnRestore and OnTrickleRecycled; 0.05 means
    /// about one zombie in twenty burns.
    /// </summary>
    public static float oddsOfZombieBurn = 0.05f;

    public Object BloodSplatter;

    public float ChunkVelFwdMagMin;

    public float ChunkVelFwdMagMax = 1.2f;

    public float ChunkVelSideMax = 0.2f;

    public float ChunkVelUpMax = 4.0f;

    public float ChunkRandomSpread = 0.1f;

    public Object BurnEffectPrefab;

    /// <summary>
    /// Whether this zombie is burning is defined by this object existing, so isBurning and
    /// SetBurning both go through it.
    /// </summary>
    private GameObject m_burnEffect;

    /// <summary>
    /// Cached text object, reused by SpawnDamageText while its style matches the requested one.
    /// </summary>
    private DamageText damageText;

    public GameObject BloodSplash;

    public GameObject JibPrefab;

    [HideInInspector]
    public GameObject SpawnedJibEffect;

    /// <summary>
    /// Walks every character the manager tracks, not only zombies, setting the speed of each
    /// current anim state to zero.
    /// </summary>
    private static void OnEnableZombieAnims(bool b, DebugOptionBool o)
    {
        foreach (Character zombie in CharacterManagerScript.get().getCharacters())
        {
            if (zombie && zombie.m_currentAnimState)
                zombie.m_currentAnimState.speed = 0f;
        }

        // The global flip-book flag follows the new value of the option.
        FlipBookAnimManager.s_enabled = b;
    }


    /// <summary>
    /// Uses FindObjectsOfType, so it reaches every active Character in the scene, including ones
    /// the character manager does not list.
    /// </summary>
    private static void OnEnableZombieColliders(bool b, DebugOptionBool o)
    {
        Object[] zombies = FindObjectsOfType(typeof(Character));
        foreach (Object obj in zombies)
        {
            Character zombie = (Character)obj;
            zombie.collider.enabled = b;
        }
    }

    public override void SetTunableData(GameObject tunableDataObj)
    {
        base.SetTunableData(tunableDataObj);
    }

    /// <summary>
    /// The debug callbacks only touch characters that exist when an option changes, so a newly
    /// started zombie reads the options here itself.
    /// </summary>
    public void Start()
    {
        base.Start();

        if (!s_enableZombieColliders)
        {
            Collider collider = this.gameObject.GetComponent<Collider>();
            if (collider != null)
            {
                collider.enabled = false;
            }
        }

        if (!s_enableZombieRendering)
        {
            Renderer[] renderers = this.gameObject.GetComponentsInChildren<Renderer>();
            foreach (Renderer renderer in renderers)
            {
                renderer.enabled = false;
            }
        }

        if (Random.value < oddsOfZombieBurn)
        {
            SetBurning(true);
        }

        // Replaces any value set on the prefab with the shared blood effect prefab.
        BloodSplash = CommonPrefabsScript.get().BloodEffect1Prefab;
    }

    public override void OnTrickleRecycled()
    {
        base.OnTrickleRecycled();
        // Rolls in both directions, so a recycled zombie loses fire it had in its previous life as
        // well as maybe gaining it.
        SetBurning(Random.value < oddsOfZombieBurn);
    }

    public override void SetBurning(bool enable)
    {
        if (enable)
        {
            // Crawlers never get the effect, so isBurning stays false for them even after
            // SetBurning(true); the existing-effect check stops a second effect being spawned.
            if (BurnEffectPrefab && !m_burnEffect && GetCharacterType() != ECharacterType.Crawler)
            {
                m_burnEffect = (GameObject)Instantiate(
                    BurnEffectPrefab,
                    this.gameObject.transform.position + new Vector3(0f, 0.5f, 0f),
                    Quaternion.identity);

                // Keeps a new effect consistent with the global particle switch, which it would
                // not otherwise follow.
                if(!PerfManagerScript.s_enableParticles)
                {
                    PerfManagerScript.EnableParticlesOnGob(m_burnEffect,false);
                }

                //Effects that stay in place when not parented
                m_burnEffect.transform.parent = this.gameObject.transform;
                // After parenting, the local offset is set again so the fire rides half a unit
                // above the zombie's pivot and moves with it.
                m_burnEffect.transform.localPosition = new Vector3(0f, 0.5f, 0f);
                m_burnEffect.transform.localRotation = Quaternion.identity;
            }
        }
        else
        {
            if (m_burnEffect)
            {
                Destroy(m_burnEffect);
                m_burnEffect = null;
            }
        }

    }

    public override bool isBurning()
    {
        return m_burnEffect != null;
    }

    private static void OnEnableZombieRenderingCB(bool enable, DebugOptionBool debugOption)
    {
        foreach (Character zombie in CharacterManagerScript.get().getCharacters())
        {
            Renderer[] renderers = zombie.GetComponentsInChildren<Renderer>();
            foreach (Renderer renderer in renderers)
            {
                renderer.enabled = enable;
            }
        }
    }

    /// <summary>
    /// Handles a car driving through the zombie. It always marks the kill as a car kill and always
    /// returns true.
    /// </summary>
    public virtual bool OnNonSolidHit(CarControl carControl)
    {
        Vector3 vel = carControl.rigidbody.velocity;
        killedByCarHit = true;
        if (carControl && carControl.IsDoingEBrakeMove)
        {
            killedByCarHit_EBrakeSlide = true;
        }

        //Cart Wheels!
        if (Time.time - carControl.timeOfNextCartWheel > 0
            && vel.sqrMagnitude > 225f
            && Random.value < 0.333f
            && !(m_behManager.GetCurrentBehavior() is BehCartWheel)
            && GetCharacterType() == ECharacterType.Walker)
        {
            //Never do cartwheels into the air.  Always make the cheap knockdown effect
            //  as it will send zombies into the air instead of hitting the motherfucker!
            if (carControl.IsDoingEBrakeMove || Vector3.Dot(vel, carControl.transform.forward) > 0f)
            {
                DoCartWheel(vel);
            }
            else
            {
                Splatter(carControl.rigidbody, vel, carControl, true, null);
            }
        }
        else
        {
            Splatter(carControl.rigidbody, vel, carControl, true, null);
        }

        if (!s_weaponZombos && AllowCombos)
        {
            HUD hud = HUD.Instance;
            if (hud != null)
            {
                hud.AddCombo();
            }
        }

        //Every time you smell the odor of a splattered zombie
        //  your nose will have a little freak out!
        carControl.IncrementBloodSplattage();

        // Zombie level minus player level, positive when the zombie outranks the player; for
        // example zombie 12 and player 8 give 4.
        float playerFallBack = level_ - (int)carControl.GetGearScore_PlayerLevel();
        // The full effect is kept unless the car is e-brake sliding, in which case the zombie must
        // outrank the player by at least RimShaderLevelDiffMin.
        bool doRimShader = !carControl.IsDoingEBrakeMove || playerFallBack >= RimShaderLevelDiffMin;

        Vector3 impactForce = Vector3.zero;
        float impStren = Random.Range(3f, 5f);

        // Higher-level zombies hit harder: the random 3 to 5 base is multiplied by a factor
        // MathUtil.ClampScale derives from playerFallBack with bounds 0 to 10 and 1 to 5.
        impStren *= MathUtil.ClampScale(playerFallBack, 0, 10, 1f, 5f);

        // The push goes sideways to the car; flipping it to agree with car-minus-zombie makes it
        // push the car away from the side the zombie was on.
        Vector3 impDir = carControl.transform.right;

        //
        // Get direction from player to zombie and if it's 
        // in the "negative direction" use that
        //
        Vector3 diffDir = carControl.transform.position - transform.position;
        diffDir.y = 0;
        if (Vector3.Dot(impDir,diffDir) < 0.0f)
        {
            impDir = -impDir;
        }
        
        if (!doRimShader)
        {
            // Without the rim effect the push drops to a fifth.
            impStren *= 0.2f;
        }

        // Slow hits push less: a factor from the car's last speed with bounds 5 to 12 and 0.2 to
        // 1.
        float velocityModifier = MathUtil.ClampScale(carControl.m_lastVelocityMag, 5f, 12f, 0.2f, 1f);
        impStren *= velocityModifier;

        impactForce = impDir.normalized * impStren;

        float dmgToApply = Damage * GameData.GenericGameData.Game_impactDamageCoefficient;

        // With armor off, a zombie no higher in level than the player deals no damage to the car.
        if (!GameData.GenericGameData.Game_enableArmor && playerFallBack <= 0.0f)
        {
            dmgToApply = 0.0f;
        }

        // A front hit on a car with a front weapon switches to the grill coefficient, but only if
        // the damage was not already zeroed.
        if (dmgToApply > 0 && lastOnSideOfCar == ESideOfCar.FRONT && carControl.equippedWithFrontWeapon)
        {
            dmgToApply = Damage * GameData.GenericGameData.Game_impactDamageCoefficientWithGrill;
        }

        if (GameData.GenericGameData.Game_enableArmor)
        {
            float armorCoeff = GameData.GenericGameData.Game_armorCoefficient;
            float cgs = carControl.GetGearScore();

            float theirGs = gearScore;
            float diffGs = theirGs - cgs;

            float theirArmor = carControl.carData.ArmorScore(carControl.carLevel);
            float targetDiffGs = (theirArmor - theirGs) * armorCoeff;

            //Stop dividing by zero like an idiot!!!!
            if (targetDiffGs > 0f)
            {
                // Scales by how far the zombie's gear score exceeds the car's, relative to the
                // armor gap; for car 50, zombie 60, armor 100 and coefficient 0.5 the target is
                // (100 - 60) * 0.5 = 20 and the factor 10 / 20 = 0.5.
                dmgToApply *= (diffGs / targetDiffGs);
            }
        }

        DamageInfo info = new DamageInfo();
        info.source = DamageInfo.ESource.Zombie_Collide;

        carControl.TakeDamage(dmgToApply, this.gameObject, impactForce, Vector3.zero, info);

        return true;
    }

    public override void TakeDamage(float damage, DamageInfo info)
    {
        // Hits of zero or less only play the fake reaction, and do so before the invincible check,
        // so invincible zombies still show it.
        if (damage <= 0)
        {
            FakeDamage(info);
            return;
        }

        if (invincible)
        {
            return;
        }

        // Keeps the hit before the power-up multiplier; the splatter check below uses this value.
        float amtDamage = damage;

        if (CarControl.get() != null && CarControl.get().GetCurrentPowerUp() == PowerUpData.Type.DamageX)
        {
            damage *= CarControl.get().GetPowerUpMultiplier();
        }

        // Flame hits become damage over two seconds instead of an immediate hit. Comparing against
        // the stored info stops the repeated constant-damage calls from restarting the timer.
        if (info != null && info != takeConstantDamageInfo && info.isFlames)
        {
            //Check for incompatability
            float numberOfDamages = Health / damage;
            // If health holds more than 1.25 hits, each tick deals the hit's amount; otherwise
            // health is divided by 1 to 1.5, so 100 health against a 90 hit gives a ratio of 1.11
            // and a tick of about 67 to 100.
            if (numberOfDamages > 1.25f)
            {
                takeConstantDamage = damage;
            }
            else
            {
                takeConstantDamage = Health / Random.Range(1f, 1.5f);
            }
            takeConstantDamageTimer = 2f;
            takeConstantDamageInfo = info;
            damage = 0f;
            SetBurning(true);
        }

        float prevHealth = Health;

        base.TakeDamage(damage, info);

        // Effects and numbers only appear if the zombie was alive before this hit.
        if (prevHealth > 0f)
        {
            if (amtDamage > 0f)
            {
                //Burn effects might pass consistent damage down instead of just finishing the job
                bool bigSplatter = true;
                // For hits with info, the splat chance per call is about deltaTime, so damage
                // arriving every frame splats roughly once a second; at 60 fps that is about 1.7%
                // per call.
                if (info != null && Random.value > Time.deltaTime*1f)
                {
                    bigSplatter = false;
                }

                if (bigSplatter)
                {
                    SmallSplatter();
                }

            }

            DamageText.Style style = DamageText.Style.Normal;
            if (info != null && info.isCritical && !info.isContinuous)
            {
                style = DamageText.Style.Critical;
            }

            // Uses the multiplied damage, which is zero for flame hits, so those show a zero.
            if (damage <= GameData.GenericGameData.Game_maxDamageText)
            {
                SpawnDamageText(damage, style);
            }
        }
    }

    protected void SpawnDamageText(float damage)
    {
        SpawnDamageText(damage, DamageText.Style.Normal);
    }

    protected void SpawnDamageText(float damage, DamageText.Style style)
    {
        // Floating numbers only appear on the FAST performance type and when both the game and
        // performance flags allow them.
        if (GenUtil.GetPerformanceType() != GenUtil.EPerformanceType.FAST ||
            !GameData.GenericGameData.Game_showDamageText ||
            !PerfManagerScript.s_enableDamageNumbers)
        {
            return;
        }

        GameObject damageTextGo = null;
        if (damageText != null && damageText.ActiveStyle == style)
        {
            damageTextGo = damageText.gameObject;
        }

        //Step 1 make text
        if (damageTextGo == null)
        {
            // A new object replaces the cached one when the style changed, so only the latest text
            // is reused.
            damageTextGo = Instantiate(CommonPrefabsScript.get().DamageTextPrefab) as GameObject;
            if (damageTextGo != null)
            {
                damageText = damageTextGo.GetComponent<DamageText>();
            }
        }

        //Check for existence
        if (damageText == null)
        {
            Debug.LogError("Unable to create damage text object");
            return;
        }

        Vector3 offset = Vector3.zero;

        //Step 2 position at head.
        Collider collider = this.gameObject.GetComponent<Collider>();
        if (collider != null)
        {
            // Lifts the text to one and a half times the collider's height above the zombie.
            offset.y = collider.bounds.size.y * 1.5f;
        }

        Vector3 targetPos = this.gameObject.transform.position;
        Vector3 playerPos = GameManagerScript.get().player.transform.position;

        Vector3 dif = targetPos - playerPos;
        // Text closer than 4 units to the player is pushed out to 4 units along the same line, so
        // a zombie 2 units away shows its number 4 units away.
        if (dif.magnitude < 4f)
        {
            dif.Normalize();
            dif.Scale(new Vector3(4f, 4f, 4f));
            targetPos = playerPos + dif;
        }

        damageText.Show(damage, targetPos + offset, style);
    }

    /// <summary>
    /// Sets a short extra movement of 0.1 seconds along dir. Anything slower than 2 is raised to
    /// speed 2 in the same direction, and vertical movement is removed.
    /// </summary>
    protected void Knockback(Vector3 dir, float scaler)
    {
        extraMovement = new ExtraMovement();
        extraMovement.time = .1f;
        extraMovement.velocity = dir;
        extraMovement.velocity.Scale(new Vector3(scaler, scaler, scaler));

        if (extraMovement.velocity.magnitude < 2)
        {
            extraMovement.velocity = dir.normalized * 2;
        }

        extraMovement.velocity.y = 0f;
    }

    public void FakeDamage(DamageInfo info)
    {
        if (!GameData.GenericGameData.Game_showFakeZombieDamage)
        {
            return;
        }

        //Step 0 error checks
        if (info == null)
        {
            return;
        }
        if (!info.canBeFake)
        {
            return;
        }

        //Step 1 make red guy.
        SmallSplatter();

        // Knockback grows with how far the player outranks the zombie: player 10, zombie 8 and
        // base 1 give 3, then clamped between 0 and the maximum.
        float knockMag = CarControl.get().GetGearScore_PlayerLevel() - level_ + GameData.GenericGameData.Game_baseFakeKnockback;
        knockMag = Mathf.Clamp(knockMag, 0f, GameData.GenericGameData.Game_maxFakeKnockback);

        Knockback(info.velocity, knockMag);

        //Step 3 make sure it only can happen once
        if (!info.isPenetrating)
        {
            // The info object is shared by every zombie the hit reaches, so clearing this lets a
            // non-penetrating hit cause only one fake reaction.
            info.canBeFake = false;
        }

        //Step 4 show a little text!
        if (!IsDead() && GameData.GenericGameData.Game_useWeakDamageText)
        {
            SpawnDamageText(1f, DamageText.Style.Weak);
        }
    }

    public override void OnGoInactive()
    {
        // Removes the burn effect when the zombie goes inactive, so an inactive zombie holds no
        // fire object.
        SetBurning(false);
    }

    public override void OnRestore()
    {
        base.OnRestore();

        if (Random.value < oddsOfZombieBurn)
        {
            SetBurning(true);
        }
    }

    public override void OnKilled(DamageInfo info)
    {
        Vector3 vel = info != null ? info.velocity : Vector3.zero;
        // A kill with no info splatters with no velocity.
        Splatter(null, vel, null, false, info);
    }

    /// <summary>
    /// Invincible zombies, and those jumping on, chasing a target or cartwheeling, refuse a
    /// knockdown.
    /// </summary>
    public virtual bool CanDoKnockDown()
    {
        if (invincible)
        {
            return false;
        }
        if ((m_behManager.GetCurrentBehavior() is BehJumpOnTarget) ||
            (m_behManager.GetCurrentBehavior() is BehChaseTarget) ||
            (m_behManager.GetCurrentBehavior() is BehCartWheel))
        {
            return false;
        }
        else
        {
            return true;
        }
    }

    public void DoKnockDown(Vector3 velocity)
    {
        BehBase beh = m_behManager.GetCurrentBehavior();
        // Ignores repeat calls while already knocked down and calls on a dead zombie.
        if (beh is BehKnockDown || IsDead())
        {
            return;
        }

        // Detached from the trickle spawner and set to zero health before the knockdown behavior
        // starts.
        EnemyTrickleScript.get().OrphanZombie(this.gameObject);
        SetHealth(0f);

        velocity.y = 0;
        // Turns the zombie to face against the horizontal hit direction; the threshold keeps a
        // near-zero vector out of LookRotation, falling back to facing the target.
        if (velocity.sqrMagnitude > 0.001f)
        {
            this.gameObject.transform.rotation = Quaternion.LookRotation(-velocity);
        }
        else if (Target != null)
        {
            this.gameObject.transform.rotation = Quaternion.LookRotation(Target.transform.position - transform.position);
        }

        m_behManager.SwitchToBehavior<BehKnockDown>();
    }

    void DoCartWheel(Vector3 vel)
    {
        // The car's velocity is passed to the behavior as its start argument.
        BehCartWheel cartBeh = m_behManager.SwitchToBehavior<BehCartWheel>(vel);

        GameObject shadow = GenUtil.findChild(this.gameObject, "shadow");

        if (shadow)
        {
            Destroy(shadow);
        }

        // A pivot at CollisionHalfHeight lets the rig spin about the body's middle rather than its
        // feet; the rig is moved under it, and the behavior gets the pivot.
        GameObject container = new GameObject("PivotPoint");
        container.transform.parent = this.gameObject.transform;
        container.transform.localPosition = Vector3.up*CollisionHalfHeight;
        container.transform.localRotation = Quaternion.identity;

        GameObject rig = null;

        if (isUsingFlipBookAnim)
        {
            rig = flipBookAnimPlayer.spawnedObject;
        }
        else
        {
            rig = GenUtil.findChild(this.gameObject, "rig");
        }

        if (rig)
        {
            rig.transform.parent = container.transform;
        }

        cartBeh.pivotObj = container;

        // The changed hierarchy means this object must not return to the pool.
        canBePooled = false;

        CharacterManagerScript.get().OnZombieSplat(this, true);

        CarControl carControl = CarControl.get();

        //Make sure we don't do too many cartwheels in a row.
        carControl.timeOfNextCartWheel = Time.time + (Random.value < 0.1f ? 0 : Random.Range(2, 5));
    }

    public void BigSplatter()
    {
        RandomSplatter(CommonPrefabsScript.get().BigBloodSplats);
        RandomSplatter(CommonPrefabsScript.get().BigBloodGibs);
    }

    public void SmallSplatter()
    {
        RandomSplatter(CommonPrefabsScript.get().BloodSplats);
    }

    public void FakeSplatter()
    {
        RandomSplatter(CommonPrefabsScript.get().FakeBloodSplats);
    }

    /// <summary>
    /// Spawns one entry picked at random from splats, on the ground under the zombie and up to 0.75
    /// units off in x and z, only while particles are enabled.
    /// </summary>
    public void RandomSplatter(GameObject[] splats)
    {
		if(PerfManagerScript.s_enableParticles) {
        //random offset
        Vector3 offset = new Vector3(Random.Range(-.75f, .75f), 0, Random.Range(-.75f, .75f));
        Vector3 position = transform.position;
        position.y = 0;
        ObjectRecycler.Instantiate_OneShot(splats[Random.Range(0, splats.Length)], position + offset, Quaternion.identity);
		}
    }

    /// <summary>
    /// This command is neccessary because DropStuffOnDeath wants to prevent splattering due to overwrites
    /// </summary>
    public void Splatter_DropNothing()
    {
        // Both flags are cleared before Splatter, so it skips loot, the car's kill report and
        // destroy callbacks.
        DropStuffOnDeath = false;
        DoOnDestroyCallBacks = false;
        this.Splatter(null, Vector3.zero, null, false, null);
    }

    public void SplatterCartWheel(Vector3 vel)
    {
        CarControl car = CarControl.get();
        // hitByCar is only true when a car exists, because Splatter reads the car's ImpactDamage
        // in that case.
        this.Splatter(null, vel, car, car != null, null);
    }

    public void Splatter(Rigidbody other, Vector3 vel)
    {
        Splatter(other, vel, null, false, null);
    }

    /// <summary>
    /// Removes the zombie with effects. The order matters: effects and loot use the live object,
    /// and the kill report comes before DestroyCharacter, which gets the same callback flag.
    /// </summary>
    public virtual void Splatter(Rigidbody other, Vector3 vel, CarControl carControl, bool hitByCar, DamageInfo damageInfo)
    {
        if (invincible)
        {
            return;
        }

        if (GetCharacterType() != ECharacterType.Goober)
        {
            // Head flight uses the velocity passed in, before it is replaced by the rigidbody's
            // velocity below, and needs more than half the car's top forward speed.
            float maxSpeed = GameManagerScript.get().carControl.MaxSpeedForward;
            if (vel.magnitude > 0.5f * maxSpeed)
            {
                ZombieHeadScript.MaybeDoHeadFly(this.gameObject.transform.position, vel);
            }
        }

        vel = other != null ? other.velocity : vel;

        bool optimize = GenUtil.GetPerformanceType() != GenUtil.EPerformanceType.FAST;

        Vector3 bloodPosition = transform.position;
        bloodPosition.y = 0;

        if (JibPrefab)
        {
            // On non-FAST settings gibs are limited to one every 0.25 seconds across all zombies
            // through the shared timestamp.
            if (!optimize || Time.time - CharacterManagerScript.get().LastGibEffectTime > 0.25f)
            {
                CharacterManagerScript.get().LastGibEffectTime = Time.time;
                if (PerfManagerScript.s_enableParticles)
                {
                    // Non-FAST settings always use the recycled gib; FAST uses it 80% of the time
                    // and otherwise builds the fuller gib prefab.
                    if (GenUtil.GetPerformanceType() != GenUtil.EPerformanceType.FAST || Random.value < 0.8f)
                    {
                        Quaternion rot = Quaternion.Euler(0f, Random.Range(0, 360), 0f);
                        this.SpawnedJibEffect = ObjectRecycler.Instantiate_OneShot(JibPrefab, bloodPosition, rot);

                        MoverScript mover = SpawnedJibEffect.GetComponent<MoverScript>();
                        if (mover)
                        {
                            mover.WorldVelocity = vel * Random.Range(1.5f, 2.25f);

                            RaycastHit hit;
                            // Casts up to 7 units along the velocity against layer mask 1 and
                            // stops the gibs one unit short of a hit.
                            if (!optimize && Physics.Raycast(mover.transform.position + new Vector3(0f, 0.5f, 0f), vel, out hit, 7.0f, 1))
                            {
                                mover.SetMaxMoveDist(hit.distance - 1f);
                            }

                            mover.RecycledObjStart();

                            PlayRandomAnimScript ranimscript = SpawnedJibEffect.GetComponent<PlayRandomAnimScript>();
                            if (ranimscript)
                            {
                                ranimscript.RecycledObjStart();
                            }
                        }
                    }
                    else
                    {
                        Quaternion rot = Quaternion.Euler(0f, Random.Range(0, 360), 0f);

                        this.SpawnedJibEffect = GameObject.Instantiate(CommonPrefabsScript.get().GibsWithBloodEffects, bloodPosition, rot) as GameObject;
                        MoverScript mover = SpawnedJibEffect.GetComponent<MoverScript>();
                        if (mover)
                        {
                            mover.WorldVelocity = vel * Random.Range(1.5f, 2.25f);

                            RaycastHit hit;
                            if (!optimize && Physics.Raycast(mover.transform.position + new Vector3(0f, 0.5f, 0f), vel, out hit, 7.0f, 1))
                            {
                                mover.SetMaxMoveDist(hit.distance - 1f);
                            }
                        }
                    }
                }
            }
        }

        if (BloodSplash != null)
        {
            // Big blood splashes share the same throttle scheme with a 0.5 second gap.
            if (!optimize || Time.time - CharacterManagerScript.get().LastBloodSplatTime_Big > 0.5f)
            {
                CharacterManagerScript.get().LastBloodSplatTime_Big = Time.time;
                if (PerfManagerScript.s_enableParticles)
                {
                    // Aims the splash away from the hitting body, or along the velocity when there
                    // is none.
                    Vector3 dif = other != null ? bloodPosition - other.position : vel;
                    dif.y = 0;

                    Quaternion rot = Quaternion.identity;

                    if (dif.sqrMagnitude > 0.001f)
                    {
                        rot = Quaternion.LookRotation(dif);
                    }

                    ObjectRecycler.Instantiate_OneShot(BloodSplash, bloodPosition, rot);
                }
            }
        }

        //over optimised o_O
        int small_scope = GenUtil.GetPerformanceType() == GenUtil.EPerformanceType.FAST ? Random.Range(3, 5) : 1;
        // Random.Range(3, 5) with ints gives 3 or 4 small splats on FAST, one otherwise.
        for (int i = small_scope; i > 0; i--)
        {
            SmallSplatter();
        }

        if (GenUtil.PlatformFeaturesBonusFX && GameData.GenericGameData.Game_enableBonusEffects)
        {
            BigSplatter();
        }

        CharacterManagerScript.get().OnZombieSplat(this, hitByCar);

        DropLoot();

        if (soundThemePlayer)
        {
            soundThemePlayer.PlaySoundEvent("death");
            soundThemePlayer.PlaySoundEvent("death_emote");
        }

        if (DoOnDestroyCallBacks)
        {
            CarControl.get().OnZombieKilled(this, hitByCar, damageInfo);
        }

        DestroyCharacter(DoOnDestroyCallBacks);

        if (hitByCar)
        {
            // Shown after the character is destroyed, using the car's impact damage rather than
            // any damage value.
            SpawnDamageText(carControl.ImpactDamage);
        }

        // Paired with the check in OnNonSolidHit: one adds the combo when weapon zombos is on, the
        // other when it is off.
        if (s_weaponZombos && AllowCombos)
        {
            HUD hud = HUD.Instance;
            if (hud != null)
            {
                hud.AddCombo();
            }
        }
    }

    public void DropLoot()
    {
        if (DropStuffOnDeath && PerfManagerScript.s_enableDropLoot)
        {
            // Equals 10 * level^0.8; level 10 gives 10^0.8 ≈ 6.31, so 63.1, truncated to 63.
            float experience = Mathf.Pow(level_, 1.8f) / level_ * 10f;
            XPOrb.Spawn(this.gameObject, (int)experience);
            PickupManager.MaybeSpawn(this.gameObject);
            // Clearing the flag limits loot to one drop per life.
            DropStuffOnDeath = false;
        }
    }

    public virtual void BeAggressive()
    {
        //override
    }

    /// <summary>
    /// The player can always be attacked; other targets can, except by the two zombie types checked
    /// below.
    /// </summary>
    public virtual bool CanAttackTarget(GameObject target)
    {
        if (target == GameManagerScript.get().player)
        {
            return true;
        }
        else
        {
            return !((object)this is ZombieBehemoth) && !((object)this is ZombieRunner);
        }
    }
}
