/*
 * Turns a scene prop into something that breaks when hit. Awake makes sure the object has a
 * renderer and a collider (adding a trigger box if none), moves it to layer 14, and disables both
 * the script and the collider until the camera sees it; the visibility callbacks then switch both
 * on and off. Trigger entries, and collisions with the player above a speed limit, both go through
 * OnHit, which spawns the smash prefab, handles its lifetime, pushes it with the hit velocity,
 * removes the prop if autoDestroy is set, and may splatter nearby zombies. Two static debug
 * options show/hide or destroy every smashable.
 */
using UnityEngine;
using System.Collections.Generic;

public class SmashableScript : MonoBehaviour {
    /// <summary>
    /// Read in Start; when false, no zombie blocker child is made for any smashable.
    /// </summary>
    static DebugOptionBool					s_zombieblockers = new DebugOptionBool( "Debug/zombieBlockers", true );
	public bool								applyVelocity = true;
	public float							applyVelChunksMoveTime = 1.5f;
	public bool								autoDestroy = true;
    public enum EOrientation
    {
        NONE,
        RANDOM,
        SAME_AS_ORIGINAL
    }
    public EOrientation                     orientation = SmashableScript.EOrientation.RANDOM;
	public bool								createZombieBlocker = true;
	public Object							smashPrefab;
    public bool                             smashEffectIsPersistent;
    public Object                           effectToSpawnAfterSmash;
    public bool                             destroyParentOnSmash;
    [HideInInspector]
    public bool                             maybeDoHeroCam = false;
    public float                            splatterRadius = 0.0f;
	
    static DebugOptionBool  s_showSmashables = new DebugOptionBool( "Debug/Smashables/Show", true, OnShowSmashables );
    static DebugOptionBool  s_destroyAllSmashables = new DebugOptionBool( "Debug/Smashables/Destroy All", true, OnDestroySmashables );
    /// <summary>
    /// Toggles every renderer under the root of each smashable, so the whole root hierarchy is
    /// hidden or shown, not just the smashable itself.
    /// </summary>
    static void             OnShowSmashables( bool b, DebugOptionBool o )
    {
        s_showSmashables.Get(); // for waking dormant shit
        Object[] objs = GameObject.FindObjectsOfType( typeof( SmashableScript ) );
        foreach ( SmashableScript scr in objs )
        {
            GameObject rootGob = scr.transform.root.gameObject;
            Renderer[] rends = rootGob.GetComponentsInChildren<Renderer>();
            foreach ( Renderer rend in rends )
            {
                rend.enabled = b;
            }
        }
    }
    static void             OnDestroySmashables( bool b, DebugOptionBool o )
    {
        // The option is set back to false each time it fires, so every activation is a single
        // destroy pass.
        o.Set( false );
        s_destroyAllSmashables.Get(); // for waking dormant shit
        Object[] objs = GameObject.FindObjectsOfType( typeof( SmashableScript ) );
        foreach ( SmashableScript scr in objs )
        {
            Destroy( scr.gameObject );
        }
    }
    
    private Collider        m_collider;
    /// <summary>
    /// Shared link between a smashable and what its smash spawned: OnHit fills persistentObject
    /// when the effect is persistent, otherwise destroyAfterTimeScript.
    /// </summary>
    public class PersistentEffectTracker
    {
        public GameObject                   persistentObject = null;
        public DestroyAfterTimeScript       destroyAfterTimeScript = null;
    }
    public PersistentEffectTracker          persistentEffectTracker = null;

	public virtual void Awake()
	{
        // A smashable that starts disabled is removed before any setup, so it never gets a
        // renderer, collider or blocker.
        if ( ! this.enabled )
        {
            L.Log( "SmashableScript: Awake, not enabled, so autodestroy..." );
            Destroy( this );
            return;
        }

        Renderer rend = this.gameObject.GetComponent<Renderer>();
        if ( ! rend )
        {
            // Unity only sends the visibility callbacks to objects with a renderer; an empty
            // materials array makes this one draw nothing.
            rend = (Renderer) this.gameObject.AddComponent<MeshRenderer>();
            rend.material = null;
            rend.materials = new Material[ 0 ];
        }
		this.gameObject.layer = 14;		
		m_collider = this.gameObject.GetComponent<Collider>();
		if ( m_collider )
		{
		}
		else
		{
			BoxCollider box = (BoxCollider) this.gameObject.AddComponent<BoxCollider>();
            m_collider = box;
            m_collider.isTrigger = true;

            // For this prefab the trigger box is grown on every axis and the zombie blocker is
            // turned off.
            if ( smashPrefab.name == "Res_HitTreeLeaves" )
            {
                // Make a bit bigger to account for giant brainbooster wheels & others to get these
                float bump = CarControl.TRIGGER_SHRINK_AMOUNT + 0.15f;
                box.extents += new Vector3( bump, bump, bump );
                createZombieBlocker = false;                
            }
		}		
		// Stays inert until OnBecameVisible, so props not yet seen cannot be smashed by triggers
		// or collisions.
		this.enabled = false;
		m_collider.enabled = false;

        // Make this pokey
        s_showSmashables.Get();
	}
	
	public virtual void Start()
	{
		if ( createZombieBlocker && s_zombieblockers )
		{
			GameObject emptyForAgentSize = new GameObject();
			emptyForAgentSize.transform.position = this.gameObject.transform.position;
			emptyForAgentSize.transform.rotation = this.gameObject.transform.rotation;
			emptyForAgentSize.layer = 16;
			emptyForAgentSize.AddComponent<BoxCollider>();
			// no .isTrigger = true because it's set on GameManagerScript zombieblocker colliders collection, and therefore not needed
			
			emptyForAgentSize.transform.parent = this.gameObject.transform;
			// Set after parenting so the child inherits the prop's scale and its default unit box
			// matches the prop's scaled unit cube.
			emptyForAgentSize.transform.localScale = new Vector3( 1, 1, 1 );
		}		
	}
	
	public virtual void OnTriggerEnter( Collider other )
	{
        GameObject otherGob = other.gameObject;
        
        // Don't smash on things like invisible nudge triggers for hero cam
        CarTriggerScript carTrigScr = otherGob.GetComponent<CarTriggerScript>();
        // Hero cam look-ahead triggers never smash anything.
        if ( carTrigScr && carTrigScr.isHeroCamLookAheadTrigger )
        {
            return;
        }

        Transform parent = otherGob.transform.root;
		if ( parent != null )
		{
			otherGob = parent.gameObject; // could do this at edit time
		}

		// Velocity comes from the root's rigidbody; without one it is zero, which later skips the
		// chunk push.
		Rigidbody rb = otherGob.rigidbody;
		
		Vector3 vel;
		if ( rb )
		{
			vel = rb.velocity;
		}
		else
		{
			vel = Vector3.zero; // saw this on an eyeball sometimes not get OnCollisionEnter, because there is no rigidbody?!
		}
		OnHit( otherGob, vel );
	}

	public virtual void OnCollisionEnter( Collision collision )
	{
		GameObject otherGob = collision.gameObject;
		if ( otherGob != GameManagerScript.get().player )
		{
			return;
		}
		
		CarControl carControl = GameManagerScript.get().carControl; 
		Vector3 vel = carControl.m_lastVelocity;
		// Compares squared speed against 10 squared: a last velocity of (6, 0, 8) gives exactly
		// 100, which is not greater, so no smash.
		if ( vel.sqrMagnitude > ( 10 * 10 ) )
		{
			OnHit( otherGob, vel );
		}
		
	}

	public virtual void OnHit( GameObject other, Vector3 vel )
	{
	    CarControl carControl = other.GetComponent<CarControl>();
	    if ( carControl )
        {
            carControl.OnSmashSmashable( this );
        }
		
		Quaternion newRotation;
		// Any value not listed, including RANDOM, gets a yaw from the integer Random.Range, so 0
		// to 359 degrees.
		switch ( orientation )
		{
			default:
				newRotation = Quaternion.Euler( 0, Random.Range( 0, 360 ), 0 );
				break;
			case SmashableScript.EOrientation.NONE:
    				newRotation = Quaternion.identity;
				break;
			case SmashableScript.EOrientation.SAME_AS_ORIGINAL:
				newRotation = transform.rotation;
				break;
		}
		GameObject newObj = (GameObject) Instantiate( smashPrefab, transform.position, newRotation );
		
        // Some of these object's particles have been goofed up in some way
        // Let's just toss them
        if ( ! PerfManagerScript.s_enableParticles )
        {
            PerfManagerScript.EnableParticlesOnGob( newObj, false );
        }

        // A non-persistent effect gets a timer that spawns effectToSpawnAfterSmash when done; the
        // tracker and timer are linked both ways.
        if ( ! smashEffectIsPersistent )
        {
            DestroyAfterTimeScript destroyTimer = newObj.AddComponent<DestroyAfterTimeScript>();
            destroyTimer.effectToSpawnWhenDone = effectToSpawnAfterSmash;
            destroyTimer.persistentEffectTracker = this.persistentEffectTracker;
            // Save a ref the other way so that on Map Travel, the receiving smashable can tell this object
            // to be made orphaned
            if ( this.persistentEffectTracker != null )
            {
                this.persistentEffectTracker.destroyAfterTimeScript = destroyTimer;
            }
        }
        else
        {
            // It may be attached to the parent (i.e. treeRophy) so we need to save that parent in persistentEffectTracker
            // in case that may need to be destroyed (so we can make the persistent child an orphan)
            if ( this.persistentEffectTracker != null )
            {
                this.persistentEffectTracker.persistentObject = newObj;
            }
        }
		
        // Threshold is on squared speed, so hits slower than about 0.32 units per second leave the
        // chunks where they spawn.
        if ( this.applyVelocity && vel.sqrMagnitude > 0.1f )
        {
            MoverScript mover = (MoverScript)newObj.AddComponent<MoverScript>();
            mover.WorldVelocity = vel;
            mover.DecelTime = this.applyVelChunksMoveTime;
        }
		
        if ( this.autoDestroy )
        {
            // Destroy is deferred to the end of the frame, so the sound and splatter below still
            // run on this object.
            if ( destroyParentOnSmash && this.transform.parent )
            {
                Destroy( this.transform.parent.gameObject );
            }
            else
            {
                Destroy( this.gameObject );
            }
        }
		
		SoundThemePlayer player=this.gameObject.GetComponent<SoundThemePlayer>();
		if (player)
        {
			player.PlaySoundEvent("smash");
		}

        // For when player smashes into guys like we see with the yellow crates in John 2
        //
        if ( this.splatterRadius > 0.0f )
        {
            // Only ZombieBase characters that are not behemoths and allow jibbing are checked; the
            // `as` cast gives null for other characters, which then fail the test.
            List<Character> characters = CharacterManagerScript.get().getCharacters();
            for ( int n = 0; n < characters.Count; n++ )
            {
                ZombieBase zed = (ZombieBase) (characters[ n ] as ZombieBase);
                if ( zed && ! (zed is ZombieBehemoth) && zed.playerExplodeCanJibMe )
                {
                    Vector3 zed2Splatter = zed.transform.position - this.transform.position;
                    float zed2SplatterDist = zed2Splatter.magnitude;
                    // Strictly inside the radius; the unnormalized offset from the prop to the
                    // zombie is passed as the splatter direction.
                    if ( zed2SplatterDist < splatterRadius )
                    {
                        zed.Splatter( null, zed2Splatter );
                    }
                }            
            }
        }
	}
	
	public virtual void OnBecameVisible()
	{
		// Enabling the collider here is what lets triggers and collisions reach OnHit.
		this.enabled = true;
		m_collider.enabled = true;
	}
	
	public virtual void OnBecameInvisible()
	{
		this.enabled = false;
		m_collider.enabled = false;		
	}
}
