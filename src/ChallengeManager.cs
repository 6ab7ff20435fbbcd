/// <summary>
/// Challenge messaging. GameMgrStates.cs names its message type through an alias; no
/// message type is sent yet.
/// </summary>
public class ChallengeManager
{
	public enum MessageType
	{
	}
}
