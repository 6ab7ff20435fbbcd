/*
 * Singleton that relays application lifecycle calls to subscribed events. Init raises InitEvent
 * only on its first call; every other relay does nothing until Init has run, and an event with no
 * subscribers is skipped.
 */
using UnityEngine;

public class GameStatic : Singleton<GameStatic>
{
	public delegate void ApplicationExitHandler();
	public event ApplicationExitHandler ExitEvent;

	public delegate void ApplicationFixedUpdateHandler();
	public event ApplicationFixedUpdateHandler FixedUpdateEvent;

	public delegate void ApplicationInitHandler();
	public event ApplicationInitHandler InitEvent;

	public delegate void ApplicationPauseHandler();
	public event ApplicationPauseHandler PauseEvent;

	public delegate void ApplicationResumeHandler();
	public event ApplicationResumeHandler ResumeEvent;

	public delegate void ApplicationUpdateHandler();
	public event ApplicationUpdateHandler UpdateEvent;

	/// <summary>
	/// Set once by Init and never cleared, so InitEvent fires at most once per instance.
	/// </summary>
	bool sInitialized = false;

	public void Init()
	{
		if (!sInitialized)
		{
			if (InitEvent != null)
				InitEvent();
			sInitialized = true;
		}
	}

	public void ApplicationResume()
	{
		// Calls made before Init are dropped, not queued.
		if (!sInitialized)
			return;
		if (ResumeEvent != null)
			ResumeEvent();
	}
	public void ApplicationPause()
	{
		if (!sInitialized)
			return;
		if (PauseEvent != null)
			PauseEvent();
	}
	public void ApplicationFixedUpdate()
	{
		if (!sInitialized)
			return;
		if (FixedUpdateEvent != null)
			FixedUpdateEvent();
	}

	public void ApplicationUpdate()
	{
		if (!sInitialized)
			return;
		if (UpdateEvent != null)
			UpdateEvent();
	}

	public void ApplicationExit()
	{
		if (!sInitialized)
			return;
		if (ExitEvent != null)
			ExitEvent();
	}
}
