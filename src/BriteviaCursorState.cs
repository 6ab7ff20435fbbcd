/// <summary>
/// What a cursor (a touch, or the mouse's left button) did this frame, as BriteviaCore.GetCursor
/// reports it.
/// </summary>
public enum BriteviaCursorState
{
	None,		// no cursor down and none lifted this frame
	Pressed,	// went down this frame
	Held,		// was down last frame and still is
	Released,	// lifted this frame; the position is where it was lifted
}
