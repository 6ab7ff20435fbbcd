/// <summary>
/// Account settings for third-party services. This build carries no PlayHaven account, so the
/// token and secret are empty.
/// </summary>
public static class GeneralConfig
{
	public static string PlayHavenToken = string.Empty;
	public static string PlayHavenSecret = string.Empty;
}
