using UnityEngine;

/// <summary>
/// A trinket dropped by a zombie, as an orb. On arrival the trinket goes into the mission's loot,
/// and its currency is paid out with the rest of the loot when the mission ends.
/// </summary>
public class MoneyOrb : Orb
{
	public TrinketData trinketData = null;

	public static void Spawn(Vector3 position, TrinketData trinketData)
	{
		Spawn<MoneyOrb>(position).trinketData = trinketData;
	}

	public override void OnArrival()
	{
		if (trinketData == null)
			return;

		Profile.AddLoot(trinketData.name, false);

		if (HUD.Instance != null)
		{
			HUD.Instance.OnPickup(Pickup.Category.Trinket, trinketData);
		}
	}
}
