public static class BuildConfig
{
    public static bool EnableDemo = false;
    public static bool EnableDebug = true;
    
    public static bool EnablePlayHaven = true;
    public static bool EnableFlurry = true;

    private static bool? isFrasersMachine = null;
    public static bool IsFrasersMachine
    {
        get
        {
#if UNITY_WEBPLAYER
            return false;
#elif UNITY_ANDROID
            return false;
#else
            if (isFrasersMachine == null)
            {
                isFrasersMachine = (UnityEngine.SystemInfo.deviceName == "DEVMACHINE01");
            }
            return isFrasersMachine.Value;
#endif
        }
    }
}
