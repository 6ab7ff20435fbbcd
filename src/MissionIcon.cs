/*
 * Drives one mission card: SetMissionData fills the icon, flavor text, "level-mission" number and
 * new sticker from a MissionData and keeps it. OnShow refreshes the sticker and the colored gear
 * score line each time the card appears. Awake records the background's starting texture so
 * OnSelected and OnUnselected can swap between it and selectedTexture, and locates the rating
 * stars, which stay hidden.
 */
using UnityEngine;

public class MissionIcon : MonoBehaviour
{
	public GameObject ratingStarParent;

	public Texture2D ratingStarEmpty;

	public Texture2D ratingStarFull;

	public Texture2D ratingStarHalf;

	public BriteviaSprite missionIcon;

	public BriteviaText missionDescriptionText;

	public BriteviaText missionNumberText;

	public BriteviaText minGearScoreText;

	public BriteviaSprite cardBackground;

	public Texture2D selectedTexture;

	public GameObject newSticker;

	private Texture2D unselectedTexture;

	/// <summary>
	/// Slot i holds the child sprite named "star_i"; a slot stays null if no such child exists.
	/// </summary>
	private BriteviaSprite[] ratingStars = new BriteviaSprite[3];

	public MissionData MissionData { get; private set; }

	private void Awake()
	{
		InitializeStars(ratingStarParent);
		if (cardBackground != null)
		{
			unselectedTexture = cardBackground.Texture;
		}
	}

	public void SetMissionData(MissionData missionData)
	{
		// A null argument leaves every field and the stored MissionData untouched.
		if (missionData != null)
		{
			if (missionIcon != null)
			{
				missionIcon.Texture = (Texture2D)missionData.iconLocked;
			}
			if (missionDescriptionText != null)
			{
				missionDescriptionText.SetLocText(missionData.flavorText, missionData.flavorTextLocalized);
			}
			if (missionNumberText != null)
			{
				// For example levelID 2 and missionID 5 display as "2-5".
				missionNumberText.Text = string.Format("{0}-{1}", missionData.levelID, missionData.missionID);
			}
			if (newSticker != null)
			{
				newSticker.SetActiveRecursively(!Profile.IsMissionPlayed(missionData.name));
			}
			MissionData = missionData;
		}
	}

	public void OnShow()
	{
		if (ratingStarParent != null)
		{
			ratingStarParent.SetActiveRecursively(false);
		}
		if (MissionData != null && newSticker != null)
		{
			newSticker.SetActiveRecursively(!Profile.IsMissionPlayed(MissionData.name));
		}
		if (minGearScoreText != null)
		{
			GenericGameData.Difficulty difficulty = GameData.GenericGameData.GetDifficulty(Profile.GearScore, MissionData.MissionGearScore);
			// The difficulty's enum name becomes a color tag passed as the first argument of the
			// localized label, with the mission gear score as the second.
			string arg = "<C=" + difficulty.ToString() + ">";
			minGearScoreText.Text = string.Format(BriteviaCore.FindString("MissionIcon_power_label"), arg, MissionData.MissionGearScore);
		}
		// Each show resets the background to unselected, so an earlier selection highlight does
		// not carry over.
		OnUnselected();
	}

	public void OnSelected()
	{
		if (cardBackground != null)
		{
			cardBackground.Texture = selectedTexture;
		}
	}

	public void OnUnselected()
	{
		if (cardBackground != null)
		{
			cardBackground.Texture = unselectedTexture;
		}
	}

	private void InitializeStars(GameObject parent)
	{
		if (!(ratingStarParent == null))
		{
			for (int i = 0; i < ratingStars.Length; i++)
			{
				string starName = "star_" + i;
				BriteviaSprite[] componentsInChildren = parent.GetComponentsInChildren<BriteviaSprite>();
				foreach (BriteviaSprite briteviaSprite in componentsInChildren)
				{
					if (briteviaSprite.name == starName)
					{
						ratingStars[i] = briteviaSprite;
					}
				}
			}
			ratingStarParent.SetActiveRecursively(false);
		}
	}
}
