using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The in-mission rules: view framing, blood materials and splatters, spawn boxes, flip-book
/// blends, pickups, the enemy rim fill and damage numbers.
/// </summary>
public class GameplayRulesTests : GameTest
{
	static Material Named(Material from, string name)
	{
		Material m = new Material(from);
		m.name = name;
		return m;
	}

	[Fact]
	public void ViewFrameFramesACarOffToTheLeftAsTheMirrorOfOneOffToTheRight()
	{
		// Off-screen corners are pinned to the border by their larger size, whatever the side, so
		// the camera closes in and slides toward either car alike; so too for a car partly behind
		// the camera, whose hidden corners are turned back about the view's centre.
		foreach (float depth in new[] { 10.0f, 0.5f })
		{
			Vector3[] ends = new Vector3[2];
			for (int i = 0; i < 2; i++)
			{
				Host.Reset();
				Camera camera = new GameObject("Cam").AddComponent<Camera>();
				GameObject car = new GameObject("Car");
				car.AddComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new[] { -Vector3.one, Vector3.one } };
				car.transform.position = new Vector3(i == 0 ? -20.0f : 20.0f, 0.0f, depth);
				ViewFrame frame = new GameObject("View").AddComponent<ViewFrame>();
				frame.TargetCamera = camera;
				frame.TargetObject = car;
				ViewFrame.Reset(false);
				ViewFrame.Active = true;
				Host.RunFrames(10);
				ViewFrame.Active = false;
				ends[i] = camera.transform.position;
			}
			Assert.True(ends[0].z > 1.0f && ends[0].x < -1.0f, ends[0].ToString());
			Assert.Equal(-ends[1].x, ends[0].x, 3);
			Assert.Equal(ends[1].z, ends[0].z, 3);
		}
	}

	[Fact]
	public void RemovingTheBloodLayerKeepsEveryOtherMaterialInOrder()
	{
		GameObject car = new GameObject("Car");
		CarControl carControl = car.AddComponent<CarControl>();
		GameObject body = new GameObject("CarBody");
		body.transform.parent = car.transform;
		MeshRenderer renderer = body.AddComponent<MeshRenderer>();
		Material paint = renderer.material;
		renderer.materials = new Material[] { Named(paint, "Paint"), Named(paint, "BloodSplat"), Named(paint, "Glass") };

		carControl.RemoveBloodShader();
		Assert.Equal(new[] { "Paint", "Glass" }, renderer.sharedMaterials.Select(m => m.name));
	}

	[Fact]
	public void SplattersPickFromTheWholeSet()
	{
		CommonPrefabsScript prefabs = new GameObject("CommonPrefabs").AddComponent<CommonPrefabsScript>();
		prefabs.BloodSplats = new GameObject[] { new GameObject("SplatA"), new GameObject("SplatB") };
		GameObject go = new GameObject("Zombie");
		go.active = false;
		go.AddComponent<SkinnedMeshRenderer>();
		ZombieBase zombie = go.AddComponent<ZombieBase>();
		zombie.flipBookAnims = new FlipBookAnimManager.FlipBookAnim[0];
		go.active = true;

		for (int i = 0; i < 40; i++)
		{
			zombie.SmallSplatter();
		}
		Assert.NotNull(GameObject.Find("SplatA(Clone)"));
		Assert.NotNull(GameObject.Find("SplatB(Clone)"));
	}

	[Fact]
	public void BoxSpawnerResurrectsPartWayBackOnlyWhileThatSpotIsInsideItsBox()
	{
		// A 10x10 box at the origin, zombies saved 4 s ago: they drift 40% of the way toward a
		// fresh point, unless that spot lies outside the box on x or z.
		BoxSpawner box = new GameObject("Box").AddComponent<BoxSpawner>();
		box.transform.localScale = new Vector3(10, 1, 10);
		for (int i = 0; i < 10; i++)
		{
			foreach (Vector3 saved in new[] { new Vector3(20, 0, 0), new Vector3(0, 0, 20) })
			{
				Vector3 p = box.CalculateResurrectPosition(Time.time - 4, saved);
				Assert.True(Mathf.Abs(p.x) <= 5 && Mathf.Abs(p.z) <= 5, p.ToString());
			}
			Vector3 drifted = box.CalculateResurrectPosition(Time.time - 4, new Vector3(4, 0, 4));
			Assert.True(drifted.x >= 0.39f && drifted.z >= 0.39f, drifted.ToString());
		}
	}

	[Fact]
	public void BlendFrameIsPickedByTheBlendAnimsOwnFrameNumbersAndTheAnimsFrameReturnsAfterIt()
	{
		FlipBookAnimManager.FlipBookAnim.AnimFrame[] blend = new FlipBookAnimManager.FlipBookAnim.AnimFrame[4];
		int[] numbers = { 0, 5, 10, 0 };
		for (int i = 0; i < 4; i++)
		{
			blend[i] = new FlipBookAnimManager.FlipBookAnim.AnimFrame { frame = numbers[i], mesh = new Mesh() };
		}
		FlipBookAnimManager.FlipBookAnim.AnimFrame end = new FlipBookAnimManager.FlipBookAnim.AnimFrame { frame = 30, mesh = new Mesh() };
		FlipBookAnimManager.FlipBookAnim from = new FlipBookAnimManager.FlipBookAnim { animName = "From", frames = new[] { blend[0], end } };
		FlipBookAnimManager.FlipBookAnim to = new FlipBookAnimManager.FlipBookAnim { animName = "To", frames = new[] { blend[3], end } };
		to.blendsFromAnims = new[] { new FlipBookAnimManager.FlipBookAnim.BlendsFrom { fromAnim = "From", blendTime = 0.5f,
			blendAnim = new FlipBookAnimManager.FlipBookAnim { animName = "From", frames = blend } } };
		FlipBookAnimManager.Player player = new FlipBookAnimManager.Player(new FlipBookAnimManager.Player.Init
		{
			parent = new GameObject("Zombie"),
			flipBookAnims = new FlipBookAnimManager.FlipBookAnims { anims = new[] { from, to } }
		});
		player.PlayAnim("From", new MathUtil.TriBool(true));
		player.PlayAnim("To", new MathUtil.TriBool(true));

		// 0.2 s into a 1 s anim ending on frame 30 draws frame 6: the blend frame numbered 5.
		player.time = 0.2f;
		player.Update();
		Assert.Same(blend[1].mesh, player.spawnedObject.GetComponent<MeshFilter>().sharedMesh);

		// Past the blend time the anim's own frame shows again, though its key frame is unchanged.
		player.time = 0.6f;
		player.Update();
		Assert.Same(blend[3].mesh, player.spawnedObject.GetComponent<MeshFilter>().sharedMesh);
	}

	[Fact]
	public void PickupKeepsItsBodyWhileSlidingAndDropsItOnceStill()
	{
		// Moving is a shift in place or in rotation; a pickup sliding without turning still moves.
		GameObject pickup = new GameObject("Pickup");
		pickup.AddComponent<BoxCollider>();
		Rigidbody body = pickup.AddComponent<Rigidbody>();
		body.useGravity = false;
		PickupBaseScript script = pickup.AddComponent<PickupBaseScript>();
		script.tunables = new PickupTunables();
		script.SetNoScaling();
		body.velocity = new Vector3(20, 0, 0);
		Host.RunFrames(45);
		Assert.True(pickup.rigidbody != null);
		body.velocity = Vector3.zero;
		Host.RunFrames(45);
		Assert.True(pickup.rigidbody == null);
	}

	[Fact]
	public void AnEnemyWellAboveThePlayerGetsTheMiddleFillGrey()
	{
		new GameObject("Car").AddComponent<CarControl>();
		GameObject go = new GameObject("Zombie");
		go.active = false;
		go.AddComponent<SkinnedMeshRenderer>().material.SetColor("_RimColor", Color.black);
		Character zombie = go.AddComponent<Character>();
		zombie.flipBookAnims = new FlipBookAnimManager.FlipBookAnim[0];
		go.active = true;

		// The player's car scores 0, so a gear score of two divisors puts the enemy in the middle band.
		zombie.gearScore = (int)(2 * GameData.GenericGameData.gearScorePlayerEnemyDivisor.Evaluate(0));
		zombie.OnPostInstantiate();
		Assert.Equal(0.65f, go.GetComponent<SkinnedMeshRenderer>().material.color.r, 3);
	}

	[Fact]
	public void DamageNumberPopShrinksSmoothlyOntoItsBaseScale()
	{
		new GameObject("CommonPrefabs").AddComponent<CommonPrefabsScript>();
		GameObject cam = new GameObject("GameCamera");
		cam.AddComponent<Camera>();
		cam.AddComponent<FollowCamera>().enabled = false;
		DamageText text = new GameObject("DamageText").AddComponent<DamageText>();
		text.Show(5.0f, Vector3.zero);

		// A Normal number lives 0.75 s; at 30 fps the pop (first 20% of life) spans 4 frames,
		// easing from 1.5x toward the 1.35 base with no jump when it ends.
		float last = 1.5f * 1.35f;
		for (int frame = 0; frame < 6; frame++)
		{
			Host.RunFrames(1);
			float scale = text.transform.localScale.x;
			Assert.InRange(scale, 1.35f - 0.001f, last + 0.001f);
			Assert.True(last - scale < 0.2f, "frame " + frame + ": " + last + " -> " + scale);
			last = scale;
		}
		Assert.Equal(1.35f, last, 3);
		Assert.Empty(Host.Exceptions);
	}
}
