using UnityEngine;

/// <summary>
/// The car select screen, the front end's first: its buttons push the missions and the loadout. The wallet's GGN overlay is up while it shows, except during onboarding;
/// OptionsDialog looks for this screen to bring the overlay back after the options close.
/// </summary>
public class CarSelectScreen_V2 : FrontEndScreen
{
	public BriteviaTweener tweener;

	public override bool IsReady
	{
		get
		{
			return tweener == null || tweener.IsDone;
		}
	}

	public override void OnShow()
	{
		if (tweener != null)
			tweener.Go(BriteviaTweener.Position.End);
		if (!OnboardingData.Active)
			GWalletHelper.ShowGGN();
	}

	public override void OnHide()
	{
		if (tweener != null)
			tweener.Go(BriteviaTweener.Position.Start);
		GWalletHelper.HideGGN();
	}

	public override void OnUpdate()
	{
	}

	public void OnMissions()
	{
		ScreenManager_V2.Instance.PushScreen("Mission");
	}

	public void OnLoadout()
	{
		ScreenManager_V2.Instance.PushScreen("Loadout");
	}
}
