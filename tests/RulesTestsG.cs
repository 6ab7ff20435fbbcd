using UnityEngine;
using Xunit;

/// <summary>
/// Rules tied to slips mended in the first commit's code (round 2, part 1).
/// </summary>
public class RulesTestsG : GameTest
{
	[Fact]
	public void CurveTunableSpansLevelsFromMinLevelLikeItsLinearTwin()
	{
		// Levels 1 to 5: the bottom level reads the curve's start, the middle its midpoint.
		Tunable linear = new Tunable(10f, 30f);
		Tunable curved = new Tunable(10f, 30f);
		curved.useCurve = true;
		Assert.Equal(10f, linear.Evaluate(1, 5, 1, 0f), 3);
		Assert.Equal(10f, curved.Evaluate(1, 5, 1, 0f), 3);
		Assert.Equal(20f, linear.Evaluate(1, 5, 3, 0f), 3);
		Assert.Equal(20f, curved.Evaluate(1, 5, 3, 0f), 3);
	}
}
