using UnityEngine;

/// <summary>
/// Circles the target, looking at it. It starts behind the target as the given rotation faces, at
/// the game camera's current distance and height, so the blend there is short. MinDist keeps it
/// from coming closer than that, e.g. inside the car body.
/// </summary>
public class CameraOrbit : CameraBehavior
{
	/// <summary>
	/// Degrees per second.
	/// </summary>
	private const float ORBIT_SPEED = 20.0f;

	public float MinDist = 0.0f;

	private float m_heading;
	private float m_distance;
	private float m_height;

	public override void OnCreate(Init init)
	{
		base.OnCreate(init);

		Vector3 targetPos = target ? target.transform.position : init.position;
		m_heading = MathUtil.Heading(-(init.rotation * Vector3.forward));

		Vector3 offset = Vector3.zero;
		if (CameraBase.get())
		{
			offset = CameraBase.get().transform.position - targetPos;
		}
		m_height = offset.y;
		offset.y = 0.0f;
		m_distance = offset.magnitude;

		UpdateOrbit(0.0f);
	}

	void LateUpdate()
	{
		UpdateOrbit(Time.deltaTime);
	}

	private void UpdateOrbit(float dt)
	{
		// Without a target the camera stops where it is.
		if (!target)
			return;

		m_heading += ORBIT_SPEED * dt;

		Vector3 targetPos = target.transform.position;
		Vector3 pos = targetPos + MathUtil.HeadingToVector3(m_heading) * Mathf.Max(m_distance, MinDist);
		pos.y += m_height;
		transform.position = pos;

		Vector3 dir = targetPos - pos;
		if (dir != Vector3.zero)
		{
			transform.rotation = Quaternion.LookRotation(dir);
		}
	}
}
