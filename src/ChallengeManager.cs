/// <summary>
/// Challenge messaging. GameManagerScript.2.cs names its message type through an alias; no
/// message type is sent yet.
/// </summary>
public class ChallengeManager
{
	public enum MessageType
	{
	}
}
