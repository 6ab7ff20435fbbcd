/*
 * Carries details of one hit from the attacker to the damaged object: attacker, rigidbody,
 * velocity, flags and a source category.
 */
using UnityEngine;

public class DamageInfo
{
    public enum ESource
    {
		/// <summary>
		/// Other is -1 so the named sources start at 0 and NumTypes equals their count, 13.
		/// </summary>
		Other = -1,
		Zombie_Collide,
		WallCollide,
		Walker_Melee,
		Crawler_Melee,
		Bemmy_Melee,
		Chucker_Melee,
		Chucker_Throw,
		Runner_Melee,
		Goober_Melee,
		Goober_Spit,
		Fatty_Melee,
		Taratula_Melee,
		Bemmy_Throw,
		NumTypes
    }

	public enum EHitSoundType
	{
		NONE,
		LOW,
		MED,
		HIGH
	}

    public GameObject other;
    public Rigidbody rigidBody;
    public Vector3 velocity;
    public bool isFlames;
    public bool isPenetrating;
    public bool isCritical;
    public bool isContinuous;

    // If this flag is set, we can have fake damage dealt if low enough damage.
    public bool canBeFake;
	public EHitSoundType hitSoundType;
	public ESource source;

    /// <summary>
    /// Leaves every field at its default, so source is Zombie_Collide (0) rather than Other and
    /// canBeFake is false.
    /// </summary>
    public DamageInfo()
    {
    }

    public DamageInfo(GameObject Other, Rigidbody RB, Vector3 Velocity)
    {
        this.other = Other;
        this.rigidBody = RB;
        this.velocity = Velocity;
        this.isFlames = false;
        this.isPenetrating = false;
        this.isCritical = false;
        // Neither constructor sets isContinuous or hitSoundType, which stay false and NONE.
        this.canBeFake = true;
		this.source = ESource.Other;
    }
    
    public DamageInfo(GameObject Other, Rigidbody RB, Vector3 Velocity, ESource Source )
    {
        this.other = Other;
        this.rigidBody = RB;
        this.velocity = Velocity;
        this.isFlames = false;
        this.isPenetrating = false;
        this.isCritical = false;
        this.canBeFake = true;
		this.source = Source;
    }
}
