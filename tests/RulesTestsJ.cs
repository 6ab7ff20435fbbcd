using UnityEngine;
using Xunit;

/// <summary>
/// Rules the enemy scripts rest on, each tied to a slip mended in the first commit's code.
/// </summary>
public class RulesTestsJ : GameTest
{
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
}
