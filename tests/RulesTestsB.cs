using UnityEngine;
using Xunit;

/// <summary>
/// Rules the mission scripts rest on, each tied to a slip mended in the first commit's code.
/// </summary>
public class RulesTestsB : GameTest
{
	[Fact]
	public void DeliveryProgressIsTheShareOfTheStartToGoalDistanceCovered()
	{
		GameData.LoadDefaultData();
		new GameObject("CommonPrefabs").AddComponent<CommonPrefabsScript>();
		GameObject car = new GameObject("Car");
		car.transform.position = new Vector3(70, 0, 0);
		GameManagerScript.get().SetPlayer(car);

		// Started at the origin with the drop-off 100 away: 70 driven leaves 30 to go.
		ObjectiveDelivery delivery = new GameObject("Deliver").AddComponent<ObjectiveDelivery>();
		delivery.goal = new GameObject("DropOff");
		delivery.goal.transform.position = new Vector3(100, 0, 0);
		Host.RunFrames(1);
		Assert.Equal(0.7f, delivery.GetPercentDone(), 3);
	}
}
