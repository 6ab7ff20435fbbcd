using UnityEngine;

/// <summary>
/// A toggle that belongs to a group: releasing over it sets it Down and every other radio button
/// of the same group under the same root up. The group is named by group (empty is a group too).
/// </summary>
public class BriteviaRadioButton : BriteviaToggleButton
{
	public string group = string.Empty;

	protected override void OnClicked()
	{
		foreach (BriteviaRadioButton other in transform.root.GetComponentsInChildren<BriteviaRadioButton>(true))
		{
			if (other != this && other.group == group)
			{
				other.Down = false;
			}
		}
		Down = true;
	}
}
