using UnityEngine;

/// <summary>
/// A loading screen entry of the Tunables/LoadingScreenData prefab; a mission names the one it
/// shows.
/// </summary>
[AddComponentMenu("Game Data/Loading Screen")]
public class LoadingScreenData : BaseData
{
}
