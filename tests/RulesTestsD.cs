using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Rules the car and zombie scripts rest on, each tied to a slip mended in the first commit's code.
/// </summary>
public class RulesTestsD : GameTest
{
	static Material Named(Material from, string name)
	{
		Material m = new Material(from);
		m.name = name;
		return m;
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
}
