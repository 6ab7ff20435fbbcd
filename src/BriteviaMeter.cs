using UnityEngine;

/// <summary>
/// A bar filled to Value (0 empty, 1 full) of its Size.
/// </summary>
public class BriteviaMeter : BriteviaWidget
{
	[SerializeField]
	private float value = 1.0f;

	public float Value
	{
		get { return value; }
		set { this.value = Mathf.Clamp01(value); }
	}
}
