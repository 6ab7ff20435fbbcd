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
		// Kept at least 1 unit up, like the XP orb.
		position.y = Mathf.Max(position.y, 1.0f);

		GameObject gob = new GameObject("MoneyOrb");
		gob.transform.position = position;

		MoneyOrb o = gob.AddComponent<MoneyOrb>();
		o.trinketData = trinketData;
		o.RecycledObjStart();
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
