using UnityEngine;

/// <summary>
/// Stays where it was placed and keeps looking at the target. Once the target is gone it holds its
/// last pose.
/// </summary>
public class CameraSimple : CameraBehavior
{
	public override void OnCreate(Init init)
	{
		base.OnCreate(init);
		LookAtTarget();
	}

	void LateUpdate()
	{
		LookAtTarget();
	}

	private void LookAtTarget()
	{
		if (!target)
			return;

		Vector3 dir = target.transform.position - transform.position;
		if (dir != Vector3.zero)
		{
			transform.rotation = Quaternion.LookRotation(dir);
		}
	}
}
