/*
 * When collected, adds the tuned value to soft currency, truncated toward zero, so 2.9 adds 2.
 */
using UnityEngine;

public class CreditScript : PickupBaseScript
{
	public override void OnPickedUp() {
		Profile.SoftCurrency += (int) tunableData.value;
	}
}
