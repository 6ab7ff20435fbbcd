/*
 * Tracks health for a damageable object and handles its death: spawning a death object, notifying
 * onDestroyedCB, destroying the GameObject and killing zombies within killZombiesInRadius. When
 * onTakeDamageCB is set, damage is handed to it instead and health is left untouched here.
 */
using UnityEngine;

public class AttackableObject : MonoBehaviour
{
    public float health = 100.0f;
    [HideInInspector]
    public float healthStart;

    public bool destroyObjectWhenKilled = true;

    public delegate void OnDestroyedDelegate(AttackableObject attackableObject);
    public OnDestroyedDelegate onDestroyedCB;

    public delegate void OnTakeDamageDelegate( float damage, GameObject other, Vector3 momentum,
        Vector3 angularMomentum, DamageInfo damageInfo );
    public OnTakeDamageDelegate onTakeDamageCB;

    public bool logHealth = false;

	public float killZombiesInRadius=0;
	
	public GameObject objectToSpawnOnDeath;

    void Awake()
    {
        // Records the starting health from the inspector value before any damage.
        this.healthStart = this.health;
    }

    public void TakeDamage(float damage)
    {
        TakeDamage(damage, null, Vector3.zero, null);
    }

	public void TakeDamage( float damage, GameObject other, Vector3 momentum, DamageInfo damageInfo )
    {
        // Damage arriving while soft paused is dropped, not queued.
        if (GameManagerScript.@get().IsSoftPaused == true)
        {
            return;
        }

		if(BuildConfig.IsFrasersMachine == false && logHealth)
		{
			L.Log("damage:"+damage + " Health:" + Mathf.Max(health-damage,0));
		}
        if (this.onTakeDamageCB != null)
        {
            this.onTakeDamageCB(damage, other, momentum, Vector3.zero, damageInfo);
        }
        else if (health > 0)
        {
            // The health > 0 guard above means death handling runs once; later damage is ignored.
            if (( this.health -= damage ) <= 0)
            {
        		if( objectToSpawnOnDeath != null && PerfManagerScript.s_enableParticles )
    			{
    				Instantiate( objectToSpawnOnDeath, this.gameObject.transform.position, this.gameObject.transform.rotation );
    			}
				
                // Clamps overshoot, e.g. 30 health taking 50 damage ends at 0 rather than -20.
                this.health = 0;
                
                if (this.onDestroyedCB != null)
                {
                    this.onDestroyedCB(this);
                }
                if (destroyObjectWhenKilled)
                {
                    GameObject.Destroy(this.gameObject);
                }
				
				// Unity defers Destroy to the end of the frame, so the transform is still readable
				// here.
				if( killZombiesInRadius > 0 )
				{
					CharacterManagerScript.JibZombiesAroundPoint( this.transform.position, killZombiesInRadius );
				}
            }
        }
		

    }
}
