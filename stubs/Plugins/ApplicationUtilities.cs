// Stand-in for the native application-utilities plugin (ApplicationUtilities): a singleton that the
// front end initialises once at start-up. There is no native side to set up here.
public class ApplicationUtilities
{
	public static readonly ApplicationUtilities Instance = new ApplicationUtilities();

	public void Init()
	{
	}
}
