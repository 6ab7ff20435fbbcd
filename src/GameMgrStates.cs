/*
 * Game manager states are MonoBehaviours that react to OnEnter and OnExit on transitions and do
 * their work in their own Update. The load state idles until OnLevelLoadDone, builds a level list,
 * pauses, purges memory in a coroutine, then loads each level additively one at a time, reporting
 * progress and finally calling OnLevelsDoneLoading. The wait-to-start state pauses, removes the
 * loading screen and calls OnLevelsDoneLoading_PostWait. LevelList builds debug-menu mission
 * entries from the game data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

using MessageType = ChallengeManager.MessageType;

public class GameMgrStateBase : MonoBehaviour
{
	public virtual void OnEnter()
	{
	}
	public virtual void OnExit()
	{
	}
}

public class GameMgrStateLoadLevel : GameMgrStateBase
{
	/// <summary>
	/// Pause before each level load; when START passes the halfway point of this pause, it fires
	/// the about-to-load callback.
	/// </summary>
	const float delayBetweenLevels = 0.25f;

	enum State
	{
		WAIT_FOR_LOAD,
		START,
		PURGE_MEMORY,
		LOADING
	};
	State state = State.WAIT_FOR_LOAD;
	float delay = 0;

	/// <summary>
	/// Last reported load progress, kept so the progress callback fires only when the value
	/// changes.
	/// </summary>
	float lastProgress;

	/// <summary>
	/// Set by the WaitToPurgeMem coroutine and polled each frame in PURGE_MEMORY.
	/// </summary>
	bool donePurgingMemory = false;

	protected List<string> levels;
	int currentLevel = 0;
	LoadLevelAsyncInterface loadLevelInterface;

	AsyncOperation asyncOperation = null;

	public override void OnEnter()
	{
		base.OnEnter();
		state = State.WAIT_FOR_LOAD;
		this.donePurgingMemory = false;
	}

	public override void OnExit()
	{
		base.OnExit();
	}

	/// <summary>
	/// Acts only while waiting, so repeat calls during a load are ignored; it resets the list and
	/// the index before filling the list.
	/// </summary>
	public void OnLevelLoadDone()
	{
		if (state != State.WAIT_FOR_LOAD)
			return;

		delay = delayBetweenLevels;
		levels = new List<string>();

		currentLevel = 0;
		SetLevelsToLoad();

		if (loadLevelInterface != null)
			loadLevelInterface.ILoadLevel_Start();

		state = State.START;
	}

	// You can override this to give yourself more control over what levels are loaded.
	public virtual void SetLevelsToLoad()
	{
		// Levels load in list order, so the base level is queued before the mission level; a null
		// or empty name is only logged and skipped.
		string baseLevel = GameManagerScript.get().levelParams.baseLevelName;
		if (baseLevel == null || baseLevel == string.Empty )
			L.Log("LoadLevelAdditiveAsync: No baseLevel..");
		else
			levels.Add(baseLevel);

		string missionLevel = GameManagerScript.get().levelParams.missionLevelName;
		if (missionLevel == null || missionLevel == string.Empty )
			L.Log("LoadLevelAdditiveAsync: No missionLevel..");
		else
			levels.Add(missionLevel);
	}

	/// <summary>
	/// Waits briefly and unloads unused assets, then collects twice around WaitForPendingFinalizers
	/// so objects released by finalizers are reclaimed too.
	/// </summary>
	IEnumerator WaitToPurgeMem()
	{
		yield return new WaitForSeconds(0.05f);
		yield return MemoryWarningHandler.UnloadUnusedAssets();
		System.GC.Collect();
		System.GC.WaitForPendingFinalizers();
		System.GC.Collect();
		this.donePurgingMemory = true;
	}

	void Update()
	{
		// True once any load has been started; asyncOperation is only assigned when a load begins
		// and is not cleared afterwards.
		bool waitingOnLoad = true;
		if (asyncOperation == null)
			waitingOnLoad = false;

		if (state == State.WAIT_FOR_LOAD)
		{
		}

		else if (state == State.START)
		{
			// Both flags are true only on the frame the timer drops below half; with 0.25, a frame
			// that goes from 0.13 to 0.11 fires the callback once.
			bool firstFadeOut = delay >= delayBetweenLevels/2.0f;

			// update our timer
			delay -= Time.deltaTime;
			bool secondFadeOut = delay < delayBetweenLevels/2.0f;

			if (firstFadeOut == true && secondFadeOut == true)
			{
				GameManagerScript.get().OnFirstLevelDoneLoading_AboutToLoadNext();
			}

			if (delay <= 0)
			{
				if (loadLevelInterface != null)
					loadLevelInterface.ILoadLevel_StartLoading();

				// "Reset" the flag to indicate that we're going to purge the mem and wait
				this.donePurgingMemory = false;
				// Loading waits until the coroutine finishes; the flag is cleared first so a
				// leftover true cannot skip the wait.
				StartCoroutine(WaitToPurgeMem());
				state = State.PURGE_MEMORY;
			}
		}
		else if (state == State.PURGE_MEMORY)
		{
			// Wait until the mem is purged
			if (this.donePurgingMemory)
			{
				delay = 0.1f;
				state = State.LOADING;
			}
		}
		else
		{
			// The countdown is checked before waitingOnLoad, so during the gap between levels the
			// finished previous operation is not polled.
			if (delay > 0)
			{
				// if we're starting, a bit of delay first
				delay -= Time.deltaTime;
				if (delay <= 0)
				{
					// The load for currentLevel is requested once, on the frame the countdown
					// crosses zero.
					asyncOperation = Application.LoadLevelAdditiveAsync(levels[currentLevel]);
					L.Log("LoadLevelAdditiveAsync: " + levels[currentLevel]);
					if (asyncOperation == null)
						L.LogError("LoadLevelAdditiveAsync:" + levels[currentLevel] + ".  Not in build settings maybe?");
				}
			}
			else if (waitingOnLoad)
			{
				bool didProgressChange = false;
				bool done = false;
				float progress = asyncOperation.progress;

				if (progress != lastProgress)
				{
					lastProgress = progress;
					didProgressChange = true;
				}

				done = asyncOperation.isDone;

				if (didProgressChange && loadLevelInterface != null)
					loadLevelInterface.ILoadLevel_OnProgressChange(progress);

				if (done)
				{
					L.Log("LoadLevelAsync done...");
					// After the last index finishes, listeners are notified; otherwise the index
					// advances and a 0.25 s countdown starts the next load without another memory
					// purge.
					if (currentLevel >= levels.Count-1)
					{
						if (loadLevelInterface != null)
							loadLevelInterface.ILoadLevel_OnDone();

						GameManagerScript.get().OnLevelsDoneLoading();
					}
					else
					{
						currentLevel++;
						delay = delayBetweenLevels;
					}
				}
			}
		}
	}
}

public class GameMgrStateWaitToStart : GameMgrStateBase
{
	float timer;
	float delay = 0.5f;

	public override void OnEnter()
	{
		// Half a second when a mission scene is loading, otherwise 0.05 s.
		timer = delay;

		// no wait when not loading a mission scene (this is false for the menu states)
		if (!GameManagerScript.get().IsLoadingMissionScene())
			timer = 0.05f;
	}

	void Update()
	{
		if (timer > 0)
		{
			timer -= Time.deltaTime;
			// Runs once, on the frame the timer crosses zero.
			if (timer <= 0)
			{
				// delete the loading screen if there is one.
				string loadScreenName = GameManagerScript.get().loadingScreenName;
				if (!string.IsNullOrEmpty(loadScreenName))
				{
					GameObject loadingScreen = Commands.FindGameObject(loadScreenName);
					if (loadingScreen)
						UnityEngine.Object.Destroy(loadingScreen);
				}

				GameManagerScript.get().OnLevelsDoneLoading_PostWait();
			}
		}
	}
}

public class GameMgrStatePlay : GameMgrStateBase
{
	float m_missionDescTimer = 0;
	static DebugOptionBool s_showChallenges = new DebugOptionBool("Debug/Do Challenges", false);
	float m_randomChallengeInfoTimer = 0;
	GameObject m_missionDescMenu;
	HudGoalPointer hudGoalPointer = null;
	

	public override void OnEnter()
	{
		base.OnEnter();

		m_missionDescTimer = 0;
		m_randomChallengeInfoTimer = 0;
	}

	public override void OnExit()
	{
		base.OnExit();
	}

	void Update()
	{
		if ( MissionManagerScript.get() != null  &&  MissionManagerScript.get().isMissionValid )
			m_missionDescTimer += Time.deltaTime;

		// The challenge timer stops at 3 s, so one tip is queued per entry into this state;
		// OnEnter resets the timer.
		if (s_showChallenges  &&  m_randomChallengeInfoTimer < 3 )
		{
			if ( (m_randomChallengeInfoTimer+=Time.deltaTime) >= 3 )
			{
				Challenge challenge = Challenges.instance.GetRandomChallenge(1);
				MenuMessageBox.QueueMessageBox("While you're out there, try this challenge:\n" + challenge.descriptionText, 3, null, MenuMessageBox.Priority.LOW);
			}
		}
	}
}

public class GameMgrStateStart : GameMgrStateBase
{
	public override void OnEnter()
	{
		base.OnEnter();
	}

	public override void OnExit()
	{
		base.OnExit();

		// Leaving the start state restores normal time scale.
		GameManagerScript.get().SetTimeScale(1);
	}

	void ShowStartMenu()
	{
	}

	void ShowFancyStartMenu()
	{
	}
}


public class LevelList
{
	public List<Mission> missions = new List<Mission>();

	static LevelList s_this;
	public class Mission
	{
		public string baseLevelName;
		public string missionLevelName;
		public DebugOptionBool debugMenuItem;
		public Mission(string baseLevelName, string missionLevelName)
		{
			this.baseLevelName = baseLevelName;
			this.missionLevelName = missionLevelName;

            // The debug label uses the mission level, or the base level when the mission name is
            // null or empty.
            string nameToUse = missionLevelName != null && missionLevelName.Length > 0 ? missionLevelName : baseLevelName;
			// The Mission itself is passed as the option's user object so OnMissionSelectCB can
			// recover it.
			this.debugMenuItem = new DebugOptionBool("_Mission/" + nameToUse, false, OnMissionSelectCB, true, this, null , Color.yellow);
		}
	};

	public static LevelList instance
	{
		get
		{
			if (s_this == null)
				s_this = new LevelList();
			return s_this;
		}
	}

	public LevelList()
	{
		// At NORMAL performance or above, each mission uses its baseLevel; lower tiers use
		// baseLevelLow with the same mission scene.
		if (GenUtil.GetPerformanceType() >= GenUtil.EPerformanceType.NORMAL)
		{
			foreach (MissionData md in GameData.Missions)
			{
				string baseLevel = md.baseLevel;
				string missionLevel = md.mission;
				missions.Add(new Mission(baseLevel, missionLevel));
			}
		}
		else
		{
			foreach (MissionData md in GameData.Missions)
			{
				string baseLevel = md.baseLevelLow;
				string missionLevel = md.mission;
				missions.Add(new Mission(baseLevel, missionLevel));
			}
		}
	}

	private static void OnMissionSelectCB(bool b, DebugOption debugOption)
	{
		// Selecting an entry loads that mission's base and mission levels.
		Mission mission = debugOption.userObj as Mission;
		if (mission != null)
			GameManagerScript.get().LoadToMission(mission.baseLevelName, mission.missionLevelName);
	}
}
