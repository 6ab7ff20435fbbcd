using UnityEngine;
using Xunit;

/// <summary>
/// Rules the front-end screens rest on, each tied to a slip mended in the first commit's code.
/// </summary>
public class RulesTestsE : GameTest
{
	[Fact]
	public void NumberTickerStaysBetweenItsStartAndGoal()
	{
		NumberTicker ticker = new GameObject("ticker").AddComponent<NumberTicker>();
		float low = float.MaxValue;
		float high = float.MinValue;
		ticker.numberChanged = value =>
		{
			low = Mathf.Min(low, value);
			high = Mathf.Max(high, value);
		};

		// Up from 10 to 20, then back down to 12: never past either end.
		ticker.EaseFromTo(10f, 20f);
		Host.RunFrames(15);
		Assert.InRange(ticker.Value, 12f, 18f);
		Host.RunFrames(30);
		ticker.EaseTo(12f);
		Host.RunFrames(45);

		Assert.False(ticker.Easing);
		Assert.Equal(12f, ticker.Value);
		Assert.Equal(10f, low);
		Assert.Equal(20f, high);
	}
}
