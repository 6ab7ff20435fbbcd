using UnityEngine;
using Xunit;

/// <summary>
/// The debug menu's options, the game data read from the shipped Tunables, and the math the
/// game's behaviours turn and scale with.
/// </summary>
public class DebugAndDataTests : GameTest
{
	// Debug options ---------------------------------------------------------

	[Fact]
	public void UnlockAllMissionsFromTheDebugMenuUnlocksEveryShippedMissionAndResetsItself()
	{
		// Touching Profile sets up its statics, which registers its options with the menu.
		Assert.False(Profile.IsMissionUnlocked("Mission_1_3_data"));

		Assert.True(DebugMenuScript.Get().Choose("Player/Unlock All Missions"));

		Assert.NotEmpty(GameData.Missions);
		foreach (MissionData mission in GameData.Missions)
		{
			Assert.True(Profile.IsMissionUnlocked(mission.name));
		}
		Assert.False(Profile.s_CompleteAllMissions.Get());
	}

	[Fact]
	public void DebugMenuStepsNumbersWrapsAtMaxFindsShortCodesAndRefusesUnknownNames()
	{
		DebugMenuScript menu = DebugMenuScript.Get();
		DebugOption cam = GameManagerScript.s_camera2;    // "Camera/Up A Little", 0..7, short code "cam"
		try
		{
			cam.Set(99f);
			Assert.Equal(7f, cam.Get());
			Assert.True(menu.Choose("cam"));
			Assert.Equal(0f, cam.Get());
			menu.Choose("cam");
			Assert.Equal(1f, cam.Get());
			Assert.Contains("Camera/Up A Little = 1", menu.GetPage("Camera"));
		}
		finally
		{
			cam.Set(0f);
		}

		// A fractional value steps by a tenth of its range.
		DebugOption delay = MovingSmashable.InvulnerableDelay;    // 0.5 in 0..2
		try
		{
			menu.Choose("Fodder/Invulnerable Delay");
			Assert.Equal(0.7f, delay.Get(), 3);
		}
		finally
		{
			delay.Set(0.5f);
		}

		Assert.False(menu.Choose("Player/No Such Option"));
	}

	// Game data -------------------------------------------------------------

	[Fact]
	public void GameDataLoadsTheShippedTunablesFromResourcesAndFindsItemsByName()
	{
		Assert.False(GameData.DoesBundleExist);
		GameData.LoadDefaultData();

		ItemData gun = GameData.Find<ItemData>("MachineGun_00");
		Assert.Equal("Machine Gun", gun.fancyName);
		Assert.Equal(ItemSlot.Hood, gun.itemSlot);
		Assert.Same(GameData.Cars[1], GameData.Find<CarData>("Light_00"));
		Assert.False(GameData.HasCurrentData);
	}

	[Fact]
	public void FindReturnsNullForANameOfAnotherTypeOrNoneAtAll()
	{
		Assert.Null(GameData.Find<ItemData>("Light_00"));
		Assert.Null(GameData.Find<CarData>("Light_99"));
	}

	[Fact]
	public void StoreLookupsNeedTheBundlePrefixAndTheLayoutName()
	{
		Assert.Equal("HC_499", GameData.FindStoreDataByProductName(GameData.BundleIdentifier + "hc_499").name);
		Assert.Null(GameData.FindStoreDataByProductName("hc_499"));

		Assert.Equal(2, GameData.GetProductIndex("Item_Box"));
		Assert.Equal(-1, GameData.GetProductIndex("Daily_SC_100"));
	}

	[Fact]
	public void DataVersionIsComparedMajorFirst()
	{
		// The data is version 1.2.
		Assert.True(GameData.isThisVersionOrLess(1, 2));
		Assert.True(GameData.isThisVersionOrLess(0, 3));
		Assert.False(GameData.isThisVersionOrLess(1, 3));
		Assert.False(GameData.isThisVersionOrLess(2, 0));
	}

	// Math the behaviours rest on -------------------------------------------

	[Fact]
	public void OrbitCameraStartsBehindTheCarAndCirclesItClockwise()
	{
		GameObject car = new GameObject("Player");
		car.transform.position = new Vector3(10f, 0f, 0f);
		CameraBehavior.Init init = new CameraBehavior.Init();
		init.target = car;
		init.rotation = Quaternion.Euler(0f, 90f, 0f);    // the car faces +X

		CameraOrbit orbit = new GameObject("CameraBeh").AddComponent<CameraOrbit>();
		orbit.MinDist = 5f;
		orbit.OnCreate(init);
		Assert.Equal(5f, orbit.transform.position.x, 3);
		Assert.Equal(0f, orbit.transform.position.z, 3);

		// 20 degrees a second: a quarter turn later it is on the car's left (+Z), facing -Z.
		Host.RunFrames(135);
		Assert.Equal(10f, orbit.transform.position.x, 2);
		Assert.Equal(5f, orbit.transform.position.z, 2);
		Assert.Equal(-1f, orbit.transform.forward.z, 2);
	}

	[Fact]
	public void TurnsGoTheShortWayRoundAndClampScaleRunsReversedRanges()
	{
		// BehWalk snaps a turn of more than 10 degrees; across north it must not read as 340.
		Assert.Equal(20f, MathUtil.RotationDir(350f, 10f), 3);
		Assert.Equal(-20f, MathUtil.RotationDir(10f, 350f), 3);
		Assert.Equal(-180f, MathUtil.WrapDegrees(540f));

		// CarControl eases acceleration down from full speed: 8..2 onto 1..0.3, clamped at both ends.
		Assert.Equal(1f, MathUtil.ClampScale(9f, 8f, 2f, 1f, 0.3f));
		Assert.Equal(0.65f, MathUtil.ClampScale(5f, 8f, 2f, 1f, 0.3f), 3);
		Assert.Equal(0.3f, MathUtil.ClampScale(0f, 8f, 2f, 1f, 0.3f));
	}
}
