using System;
using UnityEngine;

/// <summary>
/// Checks the update server for new game data and reports each step through StateChangeHandler:
/// DownloadBundle while new data downloads, Finished when done, Error when the check fails. This
/// build knows no update server and this machine reaches none, so the check ends in Error and
/// UpdateDialog offers to play on (OK) or Retry.
/// </summary>
public class UpdateSystem : MonoBehaviour
{
	public enum UpdateState
	{
		DownloadBundle,
		Finished,
		Error
	}

	public class StateChangeEventArgs : EventArgs
	{
		public UpdateState State;

		public StateChangeEventArgs( UpdateState state )
		{
			State = state;
		}
	}

	public event EventHandler<StateChangeEventArgs> StateChangeHandler;

	// The check starts in Start, not Awake: UpdateDialog subscribes right after AddComponent, which
	// has already run Awake.
	void Start()
	{
		if( Application.internetReachability == NetworkReachability.NotReachable )
		{
			L.LogWarning( "UpdateSystem: no network, the update server cannot be reached" );
		}
		else
		{
			L.LogWarning( "UpdateSystem: no update server is known to this build" );
		}
		ChangeState( UpdateState.Error );
	}

	private void ChangeState( UpdateState state )
	{
		if( StateChangeHandler != null )
		{
			StateChangeHandler( this, new StateChangeEventArgs( state ) );
		}
	}
}
