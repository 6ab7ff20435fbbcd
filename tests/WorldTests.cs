using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// The world's machinery as the game's scripts drive it: the road graph and the arrows that follow
/// it, weapons firing through WeaponBaseScript, and the shared object recycler.
/// </summary>
public class WorldTests : GameTest
{
	static NavNode Node(float x, float z)
	{
		GameObject go = new GameObject("Node");
		go.transform.position = new Vector3(x, 0, z);
		return go.AddComponent<NavNode>();
	}

	static void AssertNear(Vector3 expected, Vector3 actual)
	{
		Assert.True((expected - actual).magnitude < 0.01f, "expected " + expected + ", got " + actual);
	}

	// --- Navigation

	[Fact]
	public void TrackerLaysFadingArrowsAlongTheRoadAroundABlocker()
	{
		// A square road whose direct side a to d is cut by a NavBlocker wall; the diagonals are
		// too long to link.
		NavNode a = Node(0, 0), b = Node(0, 30), c = Node(30, 30), d = Node(30, 0);
		GameObject wall = new GameObject("Wall");
		wall.layer = (int)LayerEnum.ELayer.NavBlocker;
		wall.transform.position = new Vector3(15, 0, 0);
		wall.AddComponent<BoxCollider>().size = new Vector3(2, 10, 10);

		new GameObject("CommonPrefabs").AddComponent<CommonPrefabsScript>();
		GameObject arrow = new GameObject("Arrow");
		arrow.transform.position = new Vector3(500, 0, 500);
		arrow.AddComponent<MeshRenderer>();
		GameObject car = new GameObject("Car");
		car.active = false;
		NavTracker tracker = car.AddComponent<NavTracker>();
		tracker.arrowMarker = arrow;
		car.active = true;
		GameObject goal = new GameObject("Goal");
		goal.transform.position = d.transform.position;

		tracker.Goal_ = goal;
		Host.RunFrames(20);

		// Arrows on a, b and c, each turned half a turn from the way on; none needed on the goal.
		NavNode[] path = { a, b, c, d };
		for (int i = 0; i < 3; i++)
		{
			Transform t = GameObject.Find("arrow_" + (i + 1)).transform;
			AssertNear(path[i].transform.position + new Vector3(0, tracker.markerBias, 0), t.position);
			AssertNear((path[i].transform.position - path[i + 1].transform.position).normalized, t.forward);
			Assert.Equal(1f, t.renderer.material.color.a);
		}
		Assert.Equal(0f, GameObject.Find("arrow_4").renderer.material.color.a);

		tracker.Goal_ = null;
		Assert.Equal(0f, GameObject.Find("arrow_1").renderer.material.color.a);
		Assert.Empty(Host.Exceptions);
	}

	[Fact]
	public void EvaluateTakesTheCheapestWayRoundAndKnowsOnlyBuiltNodes()
	{
		// Eight nodes on a ring, each linked to its two neighbours only.
		NavNode[] ring = new NavNode[8];
		for (int i = 0; i < 8; i++)
		{
			ring[i] = Node(20 * Mathf.Sin(i * Mathf.PI / 4), 20 * Mathf.Cos(i * Mathf.PI / 4));
		}
		Navigator navigator = new Navigator();
		navigator.BuildGraph();
		NavNode late = Node(0, 0);

		Assert.Equal(new[] { ring[0], ring[7], ring[6], ring[5] }, navigator.Evaluate(ring[0], ring[5]));
		// MovingSmashable's cost: a node closed to cars is taken only when every way has one.
		Navigator.CostFunction carCost = (from, to) => from.allowSmashableCars && to.allowSmashableCars
			? (int)(to.transform.position - from.transform.position).magnitude : int.MaxValue;
		ring[7].allowSmashableCars = false;
		Assert.Equal(new[] { ring[0], ring[1], ring[2], ring[3], ring[4], ring[5] }, navigator.Evaluate(ring[0], ring[5], carCost));
		ring[1].allowSmashableCars = false;
		Assert.Equal(new[] { ring[0], ring[7], ring[6], ring[5] }, navigator.Evaluate(ring[0], ring[5], carCost));
		Assert.Equal(new[] { ring[2] }, navigator.Evaluate(ring[2], ring[2]));
		Assert.Null(navigator.Evaluate(ring[0], late));
		Assert.NotSame(late, navigator.NearestNode(Vector3.zero));
	}

	[Fact]
	public void SeparatePartsAreJoinedThroughTheirClosestNodes()
	{
		// Three pairs far apart. b-c and d-e are the closest pairs between parts.
		NavNode a = Node(0, 0), b = Node(0, 10), c = Node(50, 10), d = Node(60, 10), e = Node(60, 60), f = Node(60, 70);
		Navigator navigator = new Navigator();
		navigator.BuildGraph();

		Assert.Equal(new[] { a, b, c, d, e, f }, navigator.Evaluate(a, f));
	}

	[Fact]
	public void NearestPosOnNodeMapKeepsTheMinimumDistanceMeasuredFlat()
	{
		Node(0, 0);
		Node(30, 0);
		Navigator navigator = new Navigator();
		navigator.BuildGraph(true);
		Vector3 car = new Vector3(5, 20, 0);

		// Along the link: where it leaves the 10-unit circle. Nodes only: the node far enough.
		AssertNear(new Vector3(15, 0, 0), navigator.NearestPosOnNodeMap(car, 10, true));
		AssertNear(new Vector3(30, 0, 0), navigator.NearestPosOnNodeMap(car, 10, false));
	}

	// --- Weapons

	/// <summary>
	/// A camera looking down on the origin, the character manager and common prefabs, and a machine
	/// gun at the origin facing +z, set up the way WeaponManagerScript attaches one.
	/// </summary>
	WeaponMachineGunScript MachineGun(GameObject bulletPrefab, GameObject fireEffectPrefab)
	{
		new GameObject("CommonPrefabs").AddComponent<CommonPrefabsScript>();
		new GameObject("CharacterManager").AddComponent<CharacterManagerScript>();
		GameObject cam = new GameObject("Camera");
		cam.transform.position = new Vector3(0, 100, 0);
		cam.transform.rotation = Quaternion.Euler(90, 0, 0);
		cam.AddComponent<Camera>();

		GameObject gun = new GameObject("Gun");
		new GameObject("Spawn_Projectile_Point").transform.parent = gun.transform;
		gun.active = false;
		WeaponMachineGunScript weapon = gun.AddComponent<WeaponMachineGunScript>();
		weapon.BulletPrefab = bulletPrefab;
		weapon.FireEffectPrefab = fireEffectPrefab;
		gun.active = true;
		weapon.itemData = GameData.Find<ItemData>("MachineGun_00");
		weapon.OnPostInstantiate();
		return weapon;
	}

	static Character Zombie(float x, float z)
	{
		GameObject go = new GameObject("Zombie");
		go.active = false;
		go.transform.position = new Vector3(x, 0, z);
		go.AddComponent<SkinnedMeshRenderer>();
		Character zombie = go.AddComponent<Character>();
		zombie.flipBookAnims = new FlipBookAnimManager.FlipBookAnim[0];
		go.active = true;
		return zombie;
	}

	static int Count(System.Type type)
	{
		return Object.FindObjectsOfType(type).Length;
	}

	[Fact]
	public void MachineGunFiresAtAZombieAndStopsWhenTold()
	{
		GameObject bullet = new GameObject("Bullet");
		bullet.AddComponent<RecycledObject>();
		GameObject flash = new GameObject("Flash");
		WeaponMachineGunScript weapon = MachineGun(bullet, flash);
		// Still bullets live on, so the count of movers is the count of shots.
		ItemData still = (ItemData)Object.Instantiate(weapon.itemData);
		still.ShootSpeed = new Tunable(0, 0);
		weapon.itemData = still;
		weapon.OnPostInstantiate();
		Zombie(0, 10);

		Host.RunFrames(15);
		Assert.True(weapon.isFiring);
		int shots = Count(typeof(MoverScript));
		Assert.True(shots >= 3, shots + " shots in half a second");
		GameObject muzzle = GameObject.Find("Flash(Clone)");
		Assert.Same(weapon.transform, muzzle.transform.parent.parent);

		weapon.StopFiring();
		Host.RunFrames(10);
		Assert.False(weapon.isFiring);
		Assert.True(weapon.IsInCoolDown());
		Assert.Equal(shots, Count(typeof(MoverScript)));
		// The muzzle flash went back to the pool: kept, but off and loose.
		Assert.True(muzzle);
		Assert.False(muzzle.active);
		Assert.Null(muzzle.transform.parent);
	}

	[Fact]
	public void AutoFireRunsForTheActiveTimeThenCoolsDown()
	{
		// MachineGun_00 keeps the item defaults: no trigger delay, active 1 s, cooldown 1 s.
		WeaponMachineGunScript weapon = MachineGun(null, null);
		Zombie(0, 10);

		Host.RunFrames(29);
		Assert.True(weapon.isFiring);
		Host.RunFrames(2);
		Assert.False(weapon.isFiring);
		Host.RunFrames(28);
		Assert.False(weapon.isFiring);
		Host.RunFrames(2);
		Assert.True(weapon.isFiring);
	}

	[Fact]
	public void IgnoresZombiesBehindOutOfRangeOrOffScreen()
	{
		WeaponMachineGunScript weapon = MachineGun(null, null);
		Zombie(0, -20);
		Zombie(20, 0);
		Zombie(0, 40);
		Character unseen = Zombie(0, 10);
		unseen.GetComponent<SkinnedMeshRenderer>().enabled = false;

		Host.RunFrames(10);
		Assert.False(weapon.isFiring);

		unseen.GetComponent<SkinnedMeshRenderer>().enabled = true;
		Host.RunFrames(1);
		Assert.True(weapon.isFiring);
	}

	// --- Recycling

	[Fact]
	public void AHandedBackObjectIsPooledAndHandedOutAgain()
	{
		new GameObject("CommonPrefabs").AddComponent<CommonPrefabsScript>();
		GameObject orb = new GameObject("Orb");
		orb.AddComponent<RecycledObject>();

		ParticleSystemRecycler.OwnedObject first = ObjectRecycler.Instantiate_Owned(orb, Vector3.zero, Quaternion.identity);
		GameObject copy = first.spawnedObject;
		ObjectRecycler.DestroyOwnedObject(copy);
		Host.RunFrames(1);
		Assert.False(first);
		Assert.True(copy);
		Assert.False(copy.active);

		ParticleSystemRecycler.OwnedObject second = ObjectRecycler.Instantiate_Owned(orb, new Vector3(1, 2, 3), Quaternion.identity);
		Assert.Same(copy, second.spawnedObject);
		Assert.True(second.isRecycledObject);
		Assert.True(copy.active);
		AssertNear(new Vector3(1, 2, 3), copy.transform.position);
	}

	[Fact]
	public void OneShotsGoBackWhenDoneUnlessTheirPrefabIsNotRecycled()
	{
		new GameObject("CommonPrefabs").AddComponent<CommonPrefabsScript>();
		GameObject splat = new GameObject("Splat");
		splat.AddComponent<RecycledObject>();
		File.WriteAllText(Path.Combine(tempDir, "Sparks.json"), "{\"components\": [{\"type\": \"RecycledObject\"}, "
			+ "{\"type\": \"ParticleSystem\", \"loop\": false, \"duration\": 1, \"startLifetime\": 1}]}");
		Host.ResourcesRoot = tempDir;
		GameObject sparks = (GameObject)Resources.Load("Sparks");
		GameObject plain = new GameObject("Plain");

		// Without particles or an animation a one-shot lasts 5 s; particles last until they die out.
		GameObject splatCopy = ObjectRecycler.Instantiate_OneShot(splat, Vector3.zero, Quaternion.identity);
		GameObject sparksCopy = ObjectRecycler.Instantiate_OneShot(sparks, Vector3.zero, Quaternion.identity);
		GameObject plainCopy = ObjectRecycler.Instantiate_OneShot(plain, Vector3.zero, Quaternion.identity);
		Host.RunFrames(75);
		Assert.True(splatCopy.active);
		Assert.False(sparksCopy.active);
		Host.RunFrames(80);
		Assert.False(splatCopy.active);
		Assert.True(plainCopy.active);

		Assert.Same(splatCopy, ObjectRecycler.Instantiate_OneShot(splat, Vector3.zero, Quaternion.identity));
		Assert.NotSame(plainCopy, ObjectRecycler.Instantiate_OneShot(plain, Vector3.zero, Quaternion.identity));
	}

	[Fact]
	public void PooledCopiesDestroyedWithTheLevelAreReplaced()
	{
		new GameObject("CommonPrefabs").AddComponent<CommonPrefabsScript>();
		GameObject orb = new GameObject("Orb");
		orb.AddComponent<RecycledObject>();
		Object.DontDestroyOnLoad(orb);
		ParticleSystemRecycler.OwnedObject owned = ObjectRecycler.Instantiate_Owned(orb, Vector3.zero, Quaternion.identity);
		GameObject pooled = owned.spawnedObject;
		owned.Destroy();

		Application.LoadLevel("Empty");
		Host.RunFrames(2);
		Assert.False(pooled);

		ParticleSystemRecycler.OwnedObject fresh = ObjectRecycler.Instantiate_Owned(orb, Vector3.zero, Quaternion.identity);
		Assert.True(fresh.spawnedObject);
		Assert.False(fresh.isRecycledObject);
	}
}
