using UnityEngine;

/// <summary>
/// On the loadout's merge and level-up effects. Their clips' animation events reach only the
/// effect's own object, so this hands each one on to the loadout screen that placed the effect.
/// </summary>
public class LoadoutEffect : MonoBehaviour
{
	private void OnMergeComplete()
	{
		Loadout().OnMergeComplete();
	}

	private void OnLevelUpFXComplete()
	{
		Loadout().OnLevelUpFXComplete();
	}

	private static LoadoutScreen_V2 Loadout()
	{
		return (LoadoutScreen_V2)FindObjectOfType(typeof(LoadoutScreen_V2));
	}
}
