using UnityEngine;
using Xunit;

/// <summary>
/// Rules the spawners, pickups and flip-book anims rest on, each tied to a slip mended in the
/// first commit's code.
/// </summary>
public class RulesTestsF : GameTest
{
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
	public void BlendFrameIsPickedByTheBlendAnimsOwnFrameNumbers()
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
	}
}
