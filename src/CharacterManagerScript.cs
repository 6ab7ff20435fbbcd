/*
 * Tracks every active character plus a pool of deactivated ones kept for reuse. DestroyCharacter
 * nulls a character's list slot and either parks it in the pool, capped at 40 with the oldest
 * evicted, or destroys it. SpawnCharacter takes a pooled character of the same type before
 * instantiating a prefab, which GetCharacterPrefab loads lazily per type from the characterData
 * table. Update gives BatonUpdate to one character per frame in round-robin order and prunes null
 * slots. LateUpdate parks pooled characters out of the way and applies a pending gear-score change
 * a little at a time. The instance is reachable through get() between Awake and OnDestroy.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class CharacterManagerScript : MonoBehaviour
{
    /// <summary>
    /// Pool entry; inactiveTime is the Time.time at which the character was pooled, and
    /// DestroyCharacter compares it to evict the oldest entry when the pool is full.
    /// </summary>
    class InactiveCharacter
    {
        public Character character;
        public float inactiveTime;
    }

    /// <summary>
    /// Inputs to Spawn. A gearScore of zero or less means the mission's gear score is used instead,
    /// and extraGearScore is added on top in either case.
    /// </summary>
    public class SpawnParams
    {
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public Character.ECharacterType type;
        public int gearScore = 0;
        public int extraGearScore = 0;
    }

    /// <summary>
    /// Pool cap; once this many characters are pooled, DestroyCharacter evicts the oldest one.
    /// </summary>
    const int maxNumCachedZombies = 40;

    static CharacterManagerScript s_this = null;

    [HideInInspector]
    public bool enableMovement = true;

    /// <summary>
    /// Character that last received BatonUpdate; Update advances it one step each frame.
    /// </summary>
    private Character m_currentBaton = null;
    [HideInInspector]
    public Character m_nearestCharacter = null;


    /// <summary>
    /// Active characters. Destroyed ones leave null slots until Update prunes them, so readers of
    /// getCharacters must skip nulls.
    /// </summary>
    List<Character> m_characters = new List<Character>();
    List<InactiveCharacter> m_inactiveCharacters = new List<InactiveCharacter>();

    [HideInInspector]
    public float timeOfLastZombieSplat;

    public static DebugOptionBool s_logNearestZombie = new DebugOptionBool("Debug/Log Nearest Zombie", false);

    static DebugStat s_debugStat_ZombieCount = new DebugStat("ZombieCount:", 0);
    static DebugStat s_debugStat_ZombiePool = new DebugStat("ZombiePool:", 0);

    public static DebugOptionBool s_allWalkers = new DebugOptionBool("!Enemy/All Walkers", false);
    public static DebugOptionBool s_disableRangeAttacks = new DebugOptionBool("Enemy/Disable Range Attacks", false, null, false, null, "range");
    public static DebugOptionBool s_killAllZombies = new DebugOptionBool("Enemy/Kill All Zombies", false, OnKillAllZombiesCB, true, null, "kill");
    public static DebugOptionBool s_rendererDisable = new DebugOptionBool("Enemy/Enable Rndr Main Mesh", true, OnDebugRendererDisable);
    static DebugOptionBool destroyFlipBookMeshes = new DebugOptionBool("Debug/Destroy FlipBook Meshes On Win", true);

    private float numZombiesStat_lastTime = 0;

    [HideInInspector]
    public Character.OnDestroyDelegate m_onAnyCharacterDestroyedCB = null;

    public float LastBloodSplatTime_Big { get; set; }
    public float LastGibEffectTime { get; set; }


    /// <summary>
    /// Debug trigger: resets the option so it fires once, then destroys every ZombieBase in the
    /// list except CharacterSoldier instances.
    /// </summary>
    private static void OnKillAllZombiesCB(bool b, DebugOptionBool option){
        if(b == false) return;
        option.Set(false);

        List<Character> characters = CharacterManagerScript.get().getCharacters();
        for (int i = 0; i < characters.Count; ++i){
            Character character = characters[i];
            if (character is CharacterSoldier)
                continue;
            
            ZombieBase z = character as ZombieBase;
            if (z)
                z.DestroyCharacter();
        }
    }

    /// <summary>
    /// Shows or hides the main skinned mesh of every listed character to match the option.
    /// </summary>
    private static void OnDebugRendererDisable(bool value, DebugOptionBool debugOption)
    {
        List<Character> zombies = CharacterManagerScript.get().getCharacters();
        foreach (Character zombie in zombies)
        {
            if (zombie == null)
                continue;

            SkinnedMeshRenderer renderer = zombie.GetComponentInChildren<SkinnedMeshRenderer>();
            renderer.enabled = value;
        }
    }

    public static CharacterManagerScript get()
    {
        return s_this;
    }

    private void Awake(){
        s_this = this;
    }

    private void OnDestroy(){
        s_this = null;
    }

    void Update()
    {
        int antIndex = -1;
        bool didFindCurrentBaton = false;
        Character firstNonNullCharacter = null;
        bool pickNextBaton = false;

        // The count is refreshed at most about six times a second, and only while debug stats are
        // shown.
        if (DebugStatManager.showDebugStats && Time.time - numZombiesStat_lastTime > 0.166f)
        {
            numZombiesStat_lastTime = Time.time;

            // This is monkey code, but this stat is just for looking at
            int numCharacters = 0;
            foreach (var ch in m_characters)
            {
                if (ch != null)
                    numCharacters++;
            }
            s_debugStat_ZombieCount.value = numCharacters;
        }
        s_debugStat_ZombiePool.value = m_inactiveCharacters.Count;

        // Round-robin baton pass: find the current holder, then hand the baton to the next
        // non-null character after it. Example with [A, null, B] and holder A: A sets
        // pickNextBaton, the null at index 1 is remembered, and B becomes the holder. If the
        // holder is last or no longer listed, the loop finds no successor and the baton wraps to
        // the first non-null character.
        for (int i = 0; i < m_characters.Count; ++i)
        {
            Character ch = m_characters[i];
            if (ch == null)
            {
                antIndex = i;
                continue;
            }

            if (m_currentBaton == null)
                {  // start the chain off
                   // This should only ever happen once since m_currentBaton
                   // will no longer be null after this
                    m_currentBaton = ch;
                    didFindCurrentBaton = true;
                break;
            }

            if (firstNonNullCharacter == null)
                firstNonNullCharacter = ch;

            if (ch == m_currentBaton)
                pickNextBaton = true;
            else if (pickNextBaton)
            {
                m_currentBaton = ch;
                didFindCurrentBaton = true;
                break;
            }
        }

        if (didFindCurrentBaton == false)
        {
            m_currentBaton = firstNonNullCharacter;
        }

        if (m_currentBaton != null){
            m_currentBaton.BatonUpdate();
        }
    
        // Only the last null slot seen before the loop stopped is removed, so at most one slot is
        // pruned per frame. Removing after the loop leaves indices unchanged while it runs.
        if(antIndex != -1){
            m_characters.RemoveAt(antIndex);
        }
        
        if (s_logNearestZombie && GameManagerScript.get().player != null)
        {
            // Distances are compared squared, so this start value limits the search to characters
            // within 10000 units.
            float nearestDistSqrd = 100000000.0f;
            m_nearestCharacter = null;

            Vector3 refPos = GameManagerScript.get().player.transform.position;
            foreach (Character z in m_characters)
            {
                if (z == null)
                    continue;

                float sqrDist = ((z.transform.position - refPos).sqrMagnitude);
                if (sqrDist < nearestDistSqrd)
                {
                    nearestDistSqrd = sqrDist;
                    m_nearestCharacter = z;
                }
            }

            if (m_nearestCharacter != null)
            {
                L.Log("Beh:" + m_nearestCharacter.m_behManager.GetCurrentBehavior() + " trgt" + m_nearestCharacter.Target);
            }
        }
    }

    void LateUpdate()
    {
        // A value of -1 means no gear-score change is pending.
        bool doneZombieGearUpdate = (changeExistingZombiesGearScore == -1);
        foreach (InactiveCharacter ich in m_inactiveCharacters)
        {
            Character ch = ich.character;
            // Pooled characters still near the ground are disabled and lifted 50 units. Once
            // lifted they stay above the 10-unit test and are not moved again.
            if (ch.gameObject.transform.position.y < 10.0f)
            {
                ch.enabled = false;
                ch.gameObject.transform.position += new Vector3(0, 50, 0);
            }

            // Every pooled character with a different gear score is updated in this loop. If any
            // were, the active characters wait for a later frame.
            if (doneZombieGearUpdate == false)
            {
                if (ch.gearScore != changeExistingZombiesGearScore)
                {
                    ch.ChangeGearScore(changeExistingZombiesGearScore);
                    doneZombieGearUpdate = true;
                }
            }
        }

        // With caching off, the pool is emptied and its objects destroyed.
        if (PerfManagerScript.s_doCharacterCaching == false)
        {
            if (m_inactiveCharacters.Count > 0)
            {
                foreach (InactiveCharacter ich in m_inactiveCharacters)
                {
                    Character ch = ich.character;
                    if (ch != null)
                    {
                        GameObject.Destroy(ch.gameObject);
                    }
                }
                m_inactiveCharacters = new List<InactiveCharacter>();
            }
        }

        // Active characters are updated one per frame, and a frame that finds no mismatch anywhere
        // clears the pending value. Example: three mismatched active characters take three frames,
        // and the fourth frame clears the value.
        if (doneZombieGearUpdate == false)
        {
            foreach (Character ch in m_characters)
            {
                if (ch == null)
                    continue;

                if (ch.gearScore != changeExistingZombiesGearScore)
                {
                    ch.ChangeGearScore(changeExistingZombiesGearScore);
                    doneZombieGearUpdate = true;
                    break;
                }
            }
        }

        if (doneZombieGearUpdate == false)
        {
            changeExistingZombiesGearScore = -1;
        }
    }

    public List<Character> getCharacters()
    {
        return m_characters;
    }

    public void AddCharacter(Character ch)
    {
        m_characters.Add(ch);

        // When the renderer debug option is off, new characters start with their main skinned mesh
        // hidden.
        if (!s_rendererDisable)
            ch.GetComponentInChildren<SkinnedMeshRenderer>().enabled = false;
    }

    //  This gets called on each character death, even if
    // the player isn't in a car
    public void OnZombieSplat(Character ch, bool hitByCar)
    {
        // Splats that happen after the player's car has died leave timeOfLastZombieSplat
        // unchanged.
        if (CarControl.get() && CarControl.get().IsDead()) return;

        timeOfLastZombieSplat = Time.time;
    }

    public void OnHitZombie_LookAheadTrigger(GameObject heroLookAheadTrigger)
    {
        bool doHeroCam = false;

        {
            // A hero shot is considered only after the heavy-hit cooldown since the last one has
            // passed and the car is moving faster than MIN_SPLAT_SPEED.
            if (Time.time - CameraHeroMgr.get().timeOfLastCameraHero > GameData.GenericGameData.heroCam_TimeBetweenHeavyHits)
            {
                CarControl carControl = CarControl.get();
                Vector3 vel = carControl.rigidbody.velocity;
                float speed = vel.magnitude;

                if (!doHeroCam && speed > CarControl.MIN_SPLAT_SPEED)
                {
                    Vector3 velDir = carControl.rigidbody.velocity / speed;
                    // x measures how sideways the car travels, from 0 straight ahead to 1 fully
                    // sideways. MathUtil.ClampScale uses it to pick a sweep radius between the
                    // car's smaller and larger collision dimensions.
                    float x = Vector3.Dot(carControl.transform.right, velDir);
                    if (x < 0.0f) x = -x;
                    float minCarSize, maxCarSize;
                    carControl.GetCollisionDims(out minCarSize, out maxCarSize);
                    float collRadius = MathUtil.ClampScale(x, 0.0f, 1.0f, minCarSize, maxCarSize);

                    const float FWD_DIST_IN_SECONDS = 0.30f;
                    // Spheres sweep along the next 0.3 s of travel. Example: speed 20 gives 6
                    // units; with radius 1.5, sphereCount is (int)(4 - 0.5) = 3 and the stride is
                    // 2, so the spheres are centred 2, 4 and 6 units ahead.
                    float fwdDistance = speed * FWD_DIST_IN_SECONDS;

                    Vector3 startPos = heroLookAheadTrigger.transform.position;
                    // Sphere centres sit at collRadius + 0.2, so each sphere's bottom is 0.2 above
                    // y = 0.
                    startPos.y = collRadius + 0.2f;

                    List<Collider> zombieColliders = new List<Collider>();
                    int sphereCount = (int)((fwdDistance / collRadius) - 0.5f);
                    Vector3 stride = velDir * (fwdDistance / sphereCount);
                    Vector3 pos = startPos;

                    for (int i = 0; i < sphereCount; ++i)
                    {
                        pos += stride;
                        Collider[] cols = Physics.OverlapSphere(pos, collRadius, (int)CarControl.CollisionLayer.__ZOMBIES);
                        foreach (Collider col in cols)
                        {
                            // A zombie caught by several overlapping spheres is counted once.
                            if (!zombieColliders.Contains(col))
                                zombieColliders.Add(col);
                        }
                    }

                    // More distinct zombies ahead than the light-hit threshold starts the hero
                    // camera.
                    if (zombieColliders.Count > GameData.GenericGameData.heroCam_LightHitThreshold)
                    {
                        doHeroCam = true;
                    }
                    else if (zombieColliders.Count > GameData.GenericGameData.heroCam_LightHitThreshold
                        && Time.time - CameraHeroMgr.get().timeOfLastCameraHero > GameData.GenericGameData.heroCam_TimeBetweenLightHits)
                    {
                        doHeroCam = true;
                    }
                }
            }
        }
        
        if (doHeroCam)
        {
            CameraHeroMgr.get().DoCameraHero(heroLookAheadTrigger, CameraHeroMgr.EType.SPLAT);
        }
    }

    public void DestroyCharacter(Character ch)
    {
        // Nothing happens while OnDestroy is being guarded, or for a character that is already
        // destroyed.
        if (GameManagerScript.AreWeGuardingOnDestroy())
            return;

        if(ch.IsDestroyed()) return;

        // A character is pooled only if it allows pooling and caching is on.
        bool doCaching = ch.CanBePooled();
        if (PerfManagerScript.s_doCharacterCaching == false)
        {
            doCaching = false;
        }

        int chIndex = -1;
        for (int i = 0; i < m_characters.Count; ++i)
        {
            if (m_characters[i] == ch)
            {
                chIndex = i;
                break;
            }
        }

        if (chIndex == -1)
        {
            L.LogWarning("WARNING: character wasn't in m_characters...");
        }
        else
        {
            // The slot is set to null rather than removed; Update prunes null slots later.
            m_characters[chIndex] = null;
        }

        int oldestInactiveIndex = -1;

        if (doCaching)
        {
            // When the pool is full, this finds the entry with the smallest inactiveTime. Starting
            // one second past now lets any entry win the first comparison.
            if (m_inactiveCharacters.Count >= maxNumCachedZombies)
            {
                float oldestTime = Time.time + 1.0f;
                for (int i = 0; i < m_inactiveCharacters.Count; ++i)
                {
                    float t = m_inactiveCharacters[i].inactiveTime;
                    if (t < oldestTime)
                    {
                        oldestTime = t;
                        oldestInactiveIndex = i;
                    }
                }
            }
        }

        // Called before the character is stored or destroyed, and told whether it is being pooled.
        ch.OnGoInactive_private(doCaching);

        if (doCaching)
        {
            InactiveCharacter ich;
            
            // An evicted entry is reused in place: its old object is destroyed and the new
            // character takes the entry with a fresh time.
            if (oldestInactiveIndex != -1)
            {
                ich = m_inactiveCharacters[oldestInactiveIndex];
                GameObject.Destroy(ich.character.gameObject);
            }
            else
            {
                ich = new InactiveCharacter();
                m_inactiveCharacters.Add(ich);
            }

            ich.character = ch;
            ich.inactiveTime = Time.time;
        }
        else
        {
            GameObject.Destroy(ch.gameObject);
        }
    }

    public Character Spawn(SpawnParams info)
    {
        Vector3 p = info.position;
        p.y = 0.0f;  // assumes spawning character at height of ground

        var ch = SpawnCharacter(info.type, p, info.rotation);

        // An explicit positive gear score wins; otherwise the mission's gear score from the level
        // parameters applies when they exist. Example: gearScore 0, a mission score of 120 and
        // extraGearScore 15 give 135.
        if (info.gearScore > 0)
        {
            ch.gearScore = info.gearScore;
        }
        else
        {
            GameManagerScript.LevelParams lp = GameManagerScript.get().levelParams;
            if (lp != null)
            {
                ch.gearScore = lp.missionData.MissionGearScore;
            }
        }

        ch.gearScore += info.extraGearScore;

        // Runs after the gear score is final.
        ch.OnPostInstantiate();

        return ch;
    }

    public Character SpawnCharacter(GameObject prefab, Vector3 position, Quaternion rotation)
    {
        Character ch = prefab.GetComponent<Character>();
        if (ch == null)
        {
            L.LogError("SpawnCharacter: prefab doesn't have Character component!!");
            return null;
        }

        // Only the prefab's type is used; the spawned instance comes from that type's registered
        // prefab, not from this prefab.
        Character.ECharacterType type = ch.GetCharacterType();
        if ((int)type < Character.ECharacterType_First || (int)type > Character.ECharacterType_Last)
        {
            L.LogError("SpawnCharacter: type is not in valid charater range!!");
            return null;
        }

        return SpawnCharacter(type, position, rotation);
    }


    public Character SpawnCharacter(Character.ECharacterType type, Vector3 position, Quaternion rotation)
    {
        // This debug option turns every spawn into a Walker.
        if (s_allWalkers)
            type = Character.ECharacterType.Walker;
            
        Character ch = null;
        int numInactive = m_inactiveCharacters.Count;
        // The first pooled character of the same type is moved from the pool to the active list.
        for (int i = 0; i < numInactive; ++i)
        {
            Character inactiveCh = m_inactiveCharacters[i].character;
            if (inactiveCh.GetCharacterType() == type)
            {
                ch = inactiveCh;
                m_inactiveCharacters.RemoveAt(i);
                m_characters.Add(inactiveCh);
                break;
            }
        }

        if (PerfManagerScript.s_doCharacterCaching == false)
        {
            ch = null;
        }

        // A reused character is repositioned, re-enabled and restored. A new one comes from the
        // type's prefab, possibly swapped for an alternate by WaveManagerScript. Unlike the pooled
        // path, this path does not add the new character to m_characters; AddCharacter is the
        // method that appends to it.
        if (ch != null)
        {
            GameObject g = ch.gameObject;
            g.transform.position = position;
            g.transform.rotation = rotation;
            ch.enabled = true;
            ch.Restore();
        }
        else
        {
            GameObject prefab = GetCharacterPrefab(type);

            GameObject randomizedPrefab = WaveManagerScript.PickFromAlternateTypes(prefab) as GameObject;
            GameObject body = UnityEngine.Object.Instantiate(randomizedPrefab, position, rotation) as GameObject;
                
            if (!body)
                return null;
            
            if ( GenUtil.GetMemoryType() != GenUtil.EMemoryType.SMALL )
            {
                // The texture folder is named after the base prefab, even when an alternate prefab
                // was instantiated.
                SetHiResTextures(prefab.name, body);
            }
                
            ch = body.GetComponent<Character>();
            
            var charData = characterData[(int)type];
            if (type == Character.ECharacterType.SoldierAttacking)
            {
                CharacterSoldier charSol = (ch as CharacterSoldier);
                if (charSol != (CharacterSoldier)null)
                {
                    charSol.isAttacking = true;
                }
            }

            // Flip-book animation applies on non-FAST performance types, using the frames built by
            // CreateFlipBookTweenAnimFrames.
            if (GenUtil.GetPerformanceType() != GenUtil.EPerformanceType.FAST)
            {
                if (charData.flipBookAnims != null)
                {
                    ch.SetFlipBookAnims(charData.flipBookAnims);
                    ch.LoadFlipBookMaterial();
                }
            }
        }

        return ch;
    }

    public void SetHiResTextures(string name, GameObject body)
    {
            SkinnedMeshRenderer renderer = body.transform.GetComponentInChildren<SkinnedMeshRenderer>();
            if (renderer != null)
            {
                // Textures are looked up in a per-prefab folder; for example, the name
                // ZombieWalker gives Dynamic/Zombies/ZombieWalker/Textures_hi_res/.
                string materialFolder = "Dynamic/Zombies/" + name + "/Textures_hi_res/";
                CarControl.SwitchTexture(renderer.material, "_MainTex", materialFolder);
            }
    }

    public GameObject GetCharacterPrefab(Character.ECharacterType type)
    {
        if (type == Character.ECharacterType.None)
            return null;

        // The enum value indexes characterData directly, so the table's order must match
        // ECharacterType.
        int prefabIndex = (int)type;
        CharacterData data = characterData[prefabIndex];

        if (!String.IsNullOrEmpty(data.characterPrefabFilename))
        {
            // The prefab is loaded once and cached on the table entry. When flip-books are on and
            // performance isn't FAST, a prefab with the _FlipBook suffix is tried first, then the
            // plain name.
            if (!data.characterPrefab)
            {
                if (FlipBookAnimManager.s_useFlipBookAnims && GenUtil.GetPerformanceType() != GenUtil.EPerformanceType.FAST)
                {
                    data.characterPrefab = Resources.Load(data.characterPrefabFilename + "_FlipBook") as GameObject;
                }
                if (!data.characterPrefab)
                {
                    data.characterPrefab = Resources.Load(data.characterPrefabFilename) as GameObject;
                }
            }
            return data.characterPrefab;
        }
        else
        {
            // Types without a filename come from the common prefab list, offset by one, so type
            // value 1 maps to ZombiePrefabs[0].
            return CommonPrefabsScript.get().ZombiePrefabs[prefabIndex - 1];
        }
    }

    public void CreateFlipBookTweenAnimFrames()
    {
        // Nothing is built when flip-books are on and the performance type is FAST.
        if (FlipBookAnimManager.s_useFlipBookAnims && GenUtil.GetPerformanceType() == GenUtil.EPerformanceType.FAST)
        {
            return;
        }

        for (int i = 0; i < characterData.Length; ++i)
        {
            CharacterData data = characterData[i];
            if (!data.hasFlipBookAnims) continue;

            GameObject prefab = GetCharacterPrefab((Character.ECharacterType)i);
            Character ch = prefab.GetComponent<Character>();
            // Each table index must match the type of the prefab it loads.
            L.Assert(i == (int)ch.GetCharacterType(), "Types don't match!!");

            FlipBookAnimManager.FlipBookAnims flipBookAnims = new FlipBookAnimManager.FlipBookAnims();
            flipBookAnims.anims = ch.flipBookAnims;
            flipBookAnims.rootFbxFolder = ch.flipBookAnimsRootFolder;
            L.Log("* BuildInbetweenFrames: " + prefab.name);
            // The built frames are stored on the table entry, and SpawnCharacter hands them to
            // characters it creates later.
            data.flipBookAnims = FlipBookAnimManager.CloneAndBuildTweenFrames(flipBookAnims);
            
        }
    }

    public void DestroyAllFlipBookMeshes()
    {
        // Releases the built meshes of every type, but only when the debug option allows it.
        if(destroyFlipBookMeshes)
        {
            foreach (var character in characterData)
            {
                if (character.flipBookAnims != null)
                {
                    character.flipBookAnims.DestroyMeshes();
                }
            }
        }
  }

    public static void JibZombiesAroundPoint(Vector3 position, float radius)
    {
        List<Character> characters = CharacterManagerScript.get().getCharacters();
        for (int i = 0; i < characters.Count; ++i)
        {
            Character character = characters[i];
            // Behemoths and characters whose playerExplodeCanJibMe is false are skipped.
            if (character == null || character as ZombieBehemoth || character.playerExplodeCanJibMe == false)
                continue;

            ZombieBase zombie = character as ZombieBase;
            Vector3 d = zombie.transform.position - position;
            float distance = d.magnitude;
            // Within half the radius the zombie splatters; otherwise, within the radius, it is
            // knocked down if it can be. Both cases suppress destroy callbacks. Example: radius 10
            // splatters a zombie at 4, knocks one down at 7 and ignores one at 12.
            if (distance < radius / 2)
            {
                zombie.DoOnDestroyCallBacks = false;
                zombie.Splatter(null, d);
            }
            else if (distance < radius && zombie.CanDoKnockDown())
            {
                zombie.DoOnDestroyCallBacks = false;
                zombie.DoKnockDown(d);
            }
        }
    }

    /// <summary>
    /// Pending gear score for existing characters, or -1 when none is pending; LateUpdate applies
    /// it a little at a time and then clears it.
    /// </summary>
    private int changeExistingZombiesGearScore = -1;
    public void ChangeExistingZombiesGearScore(int gearScore)
    {
        changeExistingZombiesGearScore = gearScore;

        if (MissionManagerScript.get_ifExists())
        {
            MissionManagerScript.get_ifExists().UpdateEnemyAndPlayerLevelDebugText(false, gearScore);
        }
    }

    /// <summary>
    /// Per-type spawn data. A filename means the prefab loads from Resources, and hasFlipBookAnims
    /// marks the types that get tween frames.
    /// </summary>
    class CharacterData
    {
        public string characterPrefabFilename;
        public GameObject characterPrefab;
        public bool hasFlipBookAnims;
        public FlipBookAnimManager.FlipBookAnims flipBookAnims;

        public CharacterData(bool hasFlipBookAnims)
        {
            this.hasFlipBookAnims = hasFlipBookAnims;
        }

        public CharacterData(bool hasFlipBookAnims, string dynamicFilename)
        {
            this.hasFlipBookAnims = hasFlipBookAnims;
            this.characterPrefabFilename = dynamicFilename;
        }
    }

    /// <summary>
    /// Indexed by ECharacterType value, so entries must stay in enum order.
    /// </summary>
    CharacterData[] characterData = new CharacterData[]
        {
            new CharacterData(false),
            new CharacterData(true, "Dynamic/Zombies/ZombieWalker"),
            new CharacterData(true, "Dynamic/Zombies/ZombieCrawler"),
            new CharacterData(false),
            new CharacterData(false),
            new CharacterData(true, "Dynamic/Zombies/ZombieGoober"),
            new CharacterData(true, "Dynamic/Zombies/ZombieFatty"),
            new CharacterData(false, "Dynamic/Zombies/ZombieBehemoth"),
            new CharacterData(false),
            new CharacterData(false, "Dynamic/Zombies/Soldier"),
            new CharacterData(false, "Dynamic/Zombies/Soldier"),
            new CharacterData(false, "Dynamic/Zombies/ZombieTaratula"),
        };
}
