/*
 * Manages the weapons mounted on a car: it spawns weapon prefabs at named child attach points,
 * keeps them in m_currentWeapons and forwards firing to them. switchToWeapon looks up item data
 * and calls AttachWeaponPrefab once, or twice for twin weapons. Each call replaces whatever sat at
 * that attach point and rebuilds the list. UpdateInternalVars then derives the front and side
 * weapons and links hood pairs from the attach point names. Awake must run first, because it
 * caches the CarControl that attach point lookup and UpdateFiring rely on.
 */
using UnityEngine;
using System.Collections.Generic;

public class WeaponManagerScript : MonoBehaviour {

	public WeaponBaseScript equippedWithFrontWeapon {
		get;
		private set;
	}

	public WeaponBaseScript equippedWithSideWeapon {
		get;
		private set;
	}
	
	/// <summary>
	/// In UpdateFiring, weapons receive the firing state only while this option is off.
	/// </summary>
	static public DebugOptionBool autoFire = new DebugOptionBool(
		"Player/Weapons/Autofire",
		true,
		null,
		true,
		null,
		"aut"
	);

	List<WeaponBaseScript> m_currentWeapons;

	CarControl m_carControl;

	void Awake() {
		m_carControl = gameObject.GetComponent<CarControl>();
	}
	
	// Update is called once per frame
	void Update () {
	}

	/// <summary>
	/// Answers true for any name.
	/// </summary>
	public bool isWeaponAvailable(string weaponName){
		return true;
	}
	
	/// <summary>
	/// Leaves the material untouched unless the shader has the property and the resource loads as a
	/// Texture.
	/// </summary>
	private static void SwitchTexture(Material material, string name, string replacePath) {
		if(material.HasProperty(name)) {
			Texture sTexture = Resources.Load(replacePath) as Texture;
			if(sTexture != null) {
				material.SetTexture(name, sTexture);
			}
		}
	}
	/// <summary>
	/// Suffix example: "_hi_res" loads WeaponsAtlas_hi_res and WeaponsAtlas_n_hi_res. Reading
	/// renderer.material gives this renderer its own material instance.
	/// </summary>
	private static void OverrideTextures(GameObject weaponObj, string nameExt) {
		MeshRenderer renderer = weaponObj.GetComponentInChildren<MeshRenderer>();
		if(renderer != null) {
			SwitchTexture(renderer.material, "_MainTex", "Dynamic/Weapons/Textures/WeaponsAtlas" + nameExt);
			SwitchTexture(renderer.material, "_BumpMap", "Dynamic/Weapons/Textures/WeaponsAtlas_n" + nameExt);
		} else {
			Debug.LogWarning("Could not find weapon material on " + weaponObj.name + " to override Textures");
		}
	}

	/// <summary>
	/// Mount locations used since the last DestroyAllWeapons, without duplicates;
	/// RemoveWeaponAtAttachPoint does not remove entries.
	/// </summary>
	public List<ItemMountLocation> UsedMountLocations {
		get { return m_usedMountLocations; }
	}
	List<ItemMountLocation> m_usedMountLocations = new List<ItemMountLocation>();

	/// <summary>
	/// Hood and Side clear both their left and right points; other slots do nothing.
	/// </summary>
	public void RemoveWeaponAtSlot(ItemSlot itemSlot) {
		switch(itemSlot) {
			case ItemSlot.Front:
				RemoveWeaponAtAttachPoint(ItemMountLocation.AttachPointFront);
				break;
			case ItemSlot.Hood:
				RemoveWeaponAtAttachPoint(ItemMountLocation.AttachPointHoodLeft);
				RemoveWeaponAtAttachPoint(ItemMountLocation.AttachPointHoodRight);
				break;
			case ItemSlot.Side:
				RemoveWeaponAtAttachPoint(ItemMountLocation.AttachPointLeft);
				RemoveWeaponAtAttachPoint(ItemMountLocation.AttachPointRight);
				break;
			case ItemSlot.Top:
				RemoveWeaponAtAttachPoint(ItemMountLocation.AttachPointRoof);
				break;
		}
	}

	/// <summary>
	/// Matches the enum name against AttachPointName and destroys the object, but the entry stays
	/// in m_currentWeapons; later loops skip it through Unity's destroyed-object check.
	/// </summary>
	public void RemoveWeaponAtAttachPoint(ItemMountLocation attachPoint) {
		if(m_currentWeapons == null) { return; }
		foreach(WeaponBaseScript weapon in m_currentWeapons) {
			if(weapon && weapon.AttachPointName == attachPoint.ToString()) {
				GameObject.Destroy(weapon.gameObject);
			}
		}
	}

	//Prefab instantiate and equip
	public GameObject AttachWeaponPrefab(ItemData itemData, ItemData.PrefabInfo prefabInfo, Inventory.Card equippedItem) {
		string attachText = "Error!";
		GameObject weaponPrefab = null;
		bool isSide = false;
		bool isSameSide = true;
		weaponPrefab = (GameObject)prefabInfo.prefab;
		// The enum name serves both as the child object to find and as the tag stored on the
		// weapon script.
		attachText = prefabInfo.attachPointName.ToString();
		// Only the left point counts as a side mount; isSameSide is true when both prefabs are the
		// same asset, so the right-side copy is mirrored.
		if (prefabInfo.attachPointName == ItemMountLocation.AttachPointLeft) {
			isSide = true;
			isSameSide = (itemData.prefab1.prefab.As<GameObject>() == itemData.prefab2.prefab.As<GameObject>());
		}

		// find attach point
		GameObject attachPoint = null;
		// Searches the car's hierarchy, or else that of the first WeaponManagerScript found in the
		// scene.
		if(m_carControl != null && (GameObject)m_carControl.gameObject != null) {
			attachPoint = GenUtil.findChild(m_carControl.gameObject, attachText);
		} else {
			var weaponManager = (WeaponManagerScript)FindObjectOfType(typeof(WeaponManagerScript));
			if (weaponManager != null && (GameObject)weaponManager.gameObject != null) {
				attachPoint = GenUtil.findChild(weaponManager.gameObject, attachText);
			}
		}
		if (attachPoint == null) {
			L.LogError("No attach point found!");
			return null;
		}

		bool isBuzzSawLeft = false;
		// setup side gun position
		if(isSide) {
			// A buzz saw with a "_Idle_Left" clip already faces left, so it gets no rotation or
			// mirroring below.
			var weaponComponent = weaponPrefab.GetComponent<WeaponBuzzSaw>();
			if(weaponComponent) {
				var animation = weaponPrefab.GetComponent<Animation>();
				if(!animation) { animation = weaponPrefab.GetComponentInChildren<Animation>(); }
				if(animation) {
					isBuzzSawLeft = animation.GetClip(weaponComponent.AnimationPrefix + "_Idle_Left") != null;
				}
			}

			// Resets the point first, because the flip below uses *= and would otherwise add up
			// over repeated equips.
			attachPoint.transform.localRotation = Quaternion.identity;
			attachPoint.transform.localScale = new Vector3(1, 1, 1);
		}

		// transfer over old weapons
		var attachedWeapons = new List<WeaponBaseScript>();
		// Rebuilds the list without destroyed entries and destroys any weapon already at this
		// point, so each attach point holds at most one weapon.
		if(m_currentWeapons != null) {
			foreach(WeaponBaseScript weapon in m_currentWeapons) {
				if(weapon) {
					var keep = true;
					if (weapon.AttachPointName == attachText) {
						keep = false;
						GameObject.Destroy(weapon.gameObject);
					}
					if (keep) {
						attachedWeapons.Add(weapon);
					}
				}
			}
		}

		// instantiate gun
		GameObject weaponObj = (GameObject)GameObject.Instantiate(weaponPrefab, attachPoint.transform.position, attachPoint.transform.rotation);
		// The weapon is parented before the flip, so turning the point 180° about up and setting Z
		// scale to -1 turn and mirror the weapon with it.
		weaponObj.transform.parent = attachPoint.transform;

		// setup side gun position
		if(isSide && !isBuzzSawLeft) {
			attachPoint.transform.localRotation *= Quaternion.AngleAxis(180, Vector3.up);
			if(isSameSide) {
				attachPoint.transform.localScale = new Vector3(1, 1, -1);
			}
		} 

		// setup gun script
		WeaponBaseScript script = weaponObj.GetComponent<WeaponBaseScript>();
		
		// A prefab without a weapon script gets one picked by weaponScriptType and is scaled up
		// 3x.
		if(!script) {
			L.LogWarning("ERROR: No script on weapon: " + itemData.name);
			switch(itemData.weaponScriptType) {
				case ItemData.WeaponType.NotSet:
				default:
					L.LogWarning("Bad!  Shouldn't be able to get here!!!");
					break;
				case ItemData.WeaponType.Grill:			script = weaponObj.AddComponent<WeaponGrill>(); break;
				case ItemData.WeaponType.MachineGun:		script = weaponObj.AddComponent<WeaponMachineGunScript>(); break;
				case ItemData.WeaponType.SideBlade:		script = weaponObj.AddComponent<WeaponBuzzSaw>(); break;
				case ItemData.WeaponType.SideFlameThrower:	script = weaponObj.AddComponent<WeaponFlameThrower>(); break;
				case ItemData.WeaponType.Laser:				script = weaponObj.AddComponent<WeaponLaser>(); break;
				case ItemData.WeaponType.RocketLauncher:	script = weaponObj.AddComponent<WeaponMissileSwarm>(); break;
				case ItemData.WeaponType.ShotGun:			script = weaponObj.AddComponent<WeaponShotGun>(); break;
			}
			script.gameObject.transform.localScale = new Vector3(3,3,3);
		}

		// These fields are assigned before OnPostInstantiate is called, so it runs with them set.
		script.AttachPointName = attachText;
		script.itemData = itemData;
		script.equippedItem = equippedItem;
		script.OnPostInstantiate();
		attachedWeapons.Add(script);

		m_currentWeapons = attachedWeapons;

		// Conditional meshes are reapplied after each change to the mounted set.
		if (m_usedMountLocations.IndexOf(prefabInfo.attachPointName) == -1) {
			m_usedMountLocations.Add(prefabInfo.attachPointName);
		}
		UpdateConditionalMeshes();
		return weaponObj;
	}

	public List<GameObject> switchToWeapon(Inventory.Card weapon, bool isFrontEnd) {
		var addedWeaponObjects = new List<GameObject>();
		
		// Returns null for an unknown card name. Otherwise the list may contain nulls where
		// attaching failed.
		ItemData itemData = GameData.Find<ItemData>(weapon.Name);
		if(itemData == null) {
			Debug.LogError("No weapon with name " + weapon.Name + " found..");
			return null;
		}

		//Equip the weapon
		if(itemData.prefab1.prefab.As<GameObject>() != null) {
			// A prefab is attached only if it carries a weapon script or a script type is set to
			// add one.
			if(itemData.prefab1.prefab.As<GameObject>().GetComponent<WeaponBaseScript>() != null || itemData.weaponScriptType != ItemData.WeaponType.NotSet) {
				addedWeaponObjects.Add(AttachWeaponPrefab(itemData, itemData.prefab1, weapon));
			}
		}

		ItemData doubledGunClone = null;
		// With the doubler upgrade, a single hood weapon is cloned so the shared item data stays
		// unchanged. A lone right-hood prefab is then copied to the left hood, and the clone is
		// destroyed once equipping finishes.
		if(itemData.itemSlot == ItemSlot.Hood && !itemData.alwaysTwinWeapons) {
			if(Profile.HasPermanentUpgrade(Profile.PermanentUpgrade.Weapon_Doubler)) {
				doubledGunClone = UnityEngine.Object.Instantiate(itemData) as ItemData;
				doubledGunClone.name = itemData.name + "_double_gun_clone";
				itemData = doubledGunClone;
				itemData.alwaysTwinWeapons = true;
				if(itemData.prefab2.prefab.As<GameObject>() == null && itemData.prefab1.attachPointName == ItemMountLocation.AttachPointHoodRight) {
					itemData.prefab2.prefab.Path = itemData.prefab1.prefab.Path;
					itemData.prefab2.attachPointName = ItemMountLocation.AttachPointHoodLeft;
				}
			}
		}

		bool isMultiWeapon = false;
		if(itemData.alwaysTwinWeapons && itemData.prefab2.prefab.As<GameObject>() != null) {
			if(itemData.prefab2.prefab.As<GameObject>().GetComponent<WeaponBaseScript>() != null || itemData.weaponScriptType != ItemData.WeaponType.NotSet) {
				addedWeaponObjects.Add(AttachWeaponPrefab(itemData, itemData.prefab2, weapon));
				isMultiWeapon = true;
			}
		}

		// In the front end, hi-res atlases are loaded unless memory type is SMALL; both halves of
		// a twin pair are marked TwinnedWeapon.
		foreach(var weaponObj in addedWeaponObjects) {
			if(weaponObj != null) {
				if(isFrontEnd && GenUtil.GetMemoryType() != GenUtil.EMemoryType.SMALL) {
					OverrideTextures(weaponObj, "_hi_res");
				}
				
				if(isMultiWeapon) {
					var weaponScript = weaponObj.GetComponent<WeaponBaseScript>();
					if(weaponScript != null) { weaponScript.TwinnedWeapon = true; }
				}
			}
		}

		UpdateInternalVars();
		
		if(doubledGunClone != null) {
			GameObject.Destroy(doubledGunClone.gameObject);
		}

		return addedWeaponObjects;
	}

	public void DestroyAllWeapons() {
		if(m_currentWeapons != null) {
			foreach(WeaponBaseScript weapon in m_currentWeapons) {
				if(weapon) {
					GameObject.Destroy(weapon.gameObject);
				}
			}
		}

		// Clearing the list and locations, then refreshing, also resets the front and side weapon
		// properties to null.
		m_currentWeapons = null;

		m_usedMountLocations.Clear();
		UpdateConditionalMeshes();
		UpdateInternalVars();
	}

	void UpdateConditionalMeshes() {
		var list = (ConditionalMesh[])GetComponentsInChildren<ConditionalMesh>();
		foreach(var conditionalMesh in list) {
			conditionalMesh.Apply();
		}
	}

	/// <summary>
	/// Example: a list holding front, hood-left and hood-right weapons sets the front weapon,
	/// leaves side null and links the hood pair. With both sides mounted, the one later in the list
	/// becomes the side weapon.
	/// </summary>
	void UpdateInternalVars() {

		equippedWithFrontWeapon = null;
		equippedWithSideWeapon = null;

		if(m_currentWeapons == null) { return; }

		WeaponBaseScript ll = null;
		WeaponBaseScript rr = null;

		foreach(WeaponBaseScript weapon in m_currentWeapons) {

			if(weapon.AttachPointName == "AttachPointFront") {
				equippedWithFrontWeapon = weapon;
			} else if(weapon.AttachPointName == "AttachPointLeft" || weapon.AttachPointName == "AttachPointRight") {
					equippedWithSideWeapon = weapon;
			} else if(weapon.AttachPointName == "AttachPointHoodLeft") {
				ll = weapon;
			} else if(weapon.AttachPointName == "AttachPointHoodRight") {
				rr = weapon;
			}
		}

		if(ll && rr) {
			ll.otherWeapon = rr;
			rr.otherWeapon = ll;
		}
		
	}

	public void UpdateFiring(bool firing, float dt) {
		// CanAttack returning false forces every weapon to the not-firing state.
		if (!m_carControl.CanAttack()) {
			firing = false;
		}
		if(m_currentWeapons != null) {
			foreach(WeaponBaseScript weapon in m_currentWeapons) {
				if (!autoFire) weapon.UpdateFiring(firing);
			}
		}
    }

	public void StopFiring() {
		if(m_currentWeapons != null) {
			foreach(WeaponBaseScript weapon in m_currentWeapons) {
				weapon.StopFiring();
			}
		}
	}

	/// <summary>
	/// Returns the first weapon in list order whose item slot matches, so only one half of a hood
	/// pair is returned.
	/// </summary>
	public WeaponBaseScript GetWeaponInSlot(ItemSlot slot) {
		if(m_currentWeapons == null) { return null; }

		foreach(WeaponBaseScript weapon in m_currentWeapons) {
			if(weapon && weapon.itemData.itemSlot == slot) {
				return weapon;
			}
		}
		return null;
	}

}
