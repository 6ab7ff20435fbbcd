using UnityEngine;

/// <summary>
/// Moves the character in a straight line at moveSpeed while a one-shot anim plays at animRate.
/// The line points where the target was on entry, so a target that keeps moving is passed by. Done
/// when the anim ends or a solid stops the move.
/// </summary>
public class BehMoveWithAnim : BehMove
{
	/// <summary>
	/// The leap, the same jump the runner makes when it lands on the car.
	/// </summary>
	private const string ANIM_NAME = "attachtocar";

	public float moveSpeed = 0.0f;
	public float animRate = 1.0f;

	private Vector3 m_moveDir;
	private bool m_didUpdate = false;

	public override void OnEnter(BehBase last, System.Object obj)
	{
		base.OnEnter(last, obj);

		Vector3 dir = m_character.Target ? m_character.Target.transform.position - transform.position : transform.forward;
		dir.y = 0.0f;
		m_moveDir = (dir != Vector3.zero) ? dir.normalized : transform.forward;

		m_character.PlayAnim(ANIM_NAME, new MathUtil.TriBool(false), 0.1f);
	}

	new public void Update()
	{
		// The caller sets moveSpeed and animRate after OnEnter, so they are applied here.
		m_velocity = m_moveDir * moveSpeed;
		if (ZombieBase.s_enableZombieAnims)
		{
			m_character.animSpeed = animRate;
		}
		m_didUpdate = true;

		base.Update();
	}

	public override bool isDone()
	{
		// Not before the first move, so the caller can't see a finished anim from before.
		if (!m_didUpdate)
			return false;
		return m_isCollidingWithSolid != null || m_character.IsAnimDone();
	}
}
