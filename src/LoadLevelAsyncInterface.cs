/// <summary>
/// Told about each step of GameMgrStateLoadLevel's additive loading, e.g. by a loading screen:
/// the sequence starting, the first scene load being issued, the load progress (only when it
/// changed since the last frame) and the last scene finishing.
/// </summary>
public interface LoadLevelAsyncInterface
{
	void ILoadLevel_Start();
	void ILoadLevel_StartLoading();
	void ILoadLevel_OnProgressChange( float progress );
	void ILoadLevel_OnDone();
}
