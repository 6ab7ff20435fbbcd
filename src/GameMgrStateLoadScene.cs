/*
 * Loads the one scene that the game manager names, using the inherited level-loading state.
 */
using UnityEngine;

public class GameMgrStateLoadScene : GameMgrStateLoadLevel
{
    public override void SetLevelsToLoad()
    {
        levels.Add(GameManagerScript.get().stateLoadScene_sceneToLoad);
    }
}
