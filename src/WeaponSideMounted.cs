using UnityEngine;

/// <summary>
/// Base of the weapons mounted on the car's sides (buzz saw, flame thrower). whichSide is -1 on the
/// left mount and 1 on the right, matching CarControl's zombie attach sides, and the weapon looks
/// for targets out of that side of the car rather than ahead of it.
/// </summary>
public class WeaponSideMounted : TunableWeaponScript<WeaponSideMounted>
{
	protected int whichSide = 1;

	/// <summary>
	/// When the trigger was last pressed. The side weapons keep running until 0.5 s past it.
	/// </summary>
	protected float triggerTime;

	protected void Start()
	{
		whichSide = (AttachPointName == ItemMountLocation.AttachPointLeft.ToString()) ? -1 : 1;
	}

	public override Vector3 GetForwardDirection()
	{
		return (CarControl.get() != null) ? CarControl.get().transform.right * whichSide : Vector3.zero;
	}
}
