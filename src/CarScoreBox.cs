using UnityEngine;

/// <summary>
/// The loadout screen's box with the current car's name and the gear score of its loadout.
/// </summary>
public class CarScoreBox : MonoBehaviour
{
	public BriteviaText carNameText;
	public BriteviaText scoreText;

	/// <summary>
	/// The name arrives already localized, so it is shown as it is.
	/// </summary>
	public void SetCarName(string carName)
	{
		carNameText.Localize = false;
		carNameText.Text = carName;
	}

	public void SetScore(int score)
	{
		scoreText.Text = score.ToString();
	}
}
