/*
 * Serializable record of per-screen settings: screen and scene name strings, a garage camera view
 * and boolean flags.
 */
using System;

[Serializable]
public class ScreenData
{
    public string screen = String.Empty;
    public GarageEnvironment.CameraView garageCamera;
    public string sceneName = String.Empty;
    public string sceneNameLow = String.Empty;
    public bool allowOnboarding = true;
    public bool isShared = false;
    public bool alwaysShared = false;
    public bool showShared = false;
    public bool isPreloaded = false;
    public bool showCrawl = false;

    /// <summary>
    /// An empty or null sceneName gives "[ScreenData]zzz"; otherwise the scene name follows the
    /// tag, as in "[ScreenData]Garage".
    /// </summary>
    public override string ToString()
    {
        bool bIsEmpty = string.IsNullOrEmpty( this.sceneName );
        return string.Format( "[ScreenData]{0}{1}",
                              bIsEmpty ? "zzz" : string.Empty,
                              this.sceneName );
    }
}
