using UnityEngine;

/// <summary>
/// Marks a prefab whose copies go through the shared recycler (ObjectRecycler.Instantiate_OneShot
/// checks for it), and on a spawned copy holds the recycler entry it came from. Destroy hands the
/// copy back to its recycler instead of destroying it; a copy that came from no recycler is
/// destroyed as usual.
/// </summary>
public class RecycledObject : MonoBehaviour
{
	[System.NonSerialized] public ParticleSystemRecycler.OwnedObject ownedObject;

	public void Destroy()
	{
		if (ownedObject != null)
		{
			ownedObject.Destroy();
		}
		else
		{
			Destroy(gameObject);
		}
	}
}
