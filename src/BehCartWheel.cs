/*
 * Cartwheel behaviour: throws the character along the passed direction, spins its pivot object,
 * and splatters it on hitting something solid or after a short timer.
 */
using UnityEngine;

public class BehCartWheel : BehMove
{
	private Vector3     rotAxis;
	private float       rotRate;
	[System.NonSerialized]
	public	GameObject	pivotObj;
	private	float		timer = 0.7f;

	public override void OnEnter(BehBase last, object obj) 
	{
		base.OnEnter( last, obj );
		turnTowardsMoveDirection = false;

		Vector3		rot = (Vector3)obj;

		m_velocity = rot * 1.5f;

		if( m_character.m_animations )
			m_character.m_animations.enabled = false;
		else if( m_character.isUsingFlipBookAnim )
		{
			m_character.flipBookAnimPlayer.enabled = false;
		}
		
		rot.y = 0;
		// The axis is perpendicular to the flattened launch direction, so the spin tumbles the
		// body forward.
		rotAxis = Vector3.Cross( rot, Vector3.up );
		rotAxis.Normalize();
		rotRate = Random.Range( 400, 800 );
	}
	void Update() {
	
		base.Update();

		// Because of short-circuiting, the timer only counts down on frames without a collision.
		if( m_isCollidingWithSolid != null || (timer-=Time.deltaTime) <= 0 )
			zombieBase.SplatterCartWheel(m_velocity); 
		else
		{
			Quaternion rot0 = pivotObj.transform.rotation;
			pivotObj.transform.rotation = Quaternion.AngleAxis( rotRate * Time.deltaTime, rotAxis ) * rot0;
		}
	}
}
