/*
 * After instantiation, adds a trigger box collider sized to the item data's collision extent. It
 * has no firing or update logic of its own.
 */
using UnityEngine;

[AddComponentMenu("Weapons/WeaponGrill")]
public class WeaponGrill : TunableWeaponScript<WeaponGrill> {
	private BoxCollider collider;
	private Vector3 collisionSize;

	public override void OnPostInstantiate()
	{
		base.OnPostInstantiate();

		ItemData.CollisionExtent collisionExtent = itemData.collisionExtent;
		collisionSize = new Vector3(collisionExtent.x, collisionExtent.y, collisionExtent.z);
		collider = gameObject.AddComponent<BoxCollider>();
		collider.size = collisionSize;
		collider.isTrigger = true;
	}
	
	void Start ()
	{
	}
}
