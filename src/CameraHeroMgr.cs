using UnityEngine;

/// <summary>
/// Hero shots: a short slow-motion cut to a close camera on a splat or a smash, then back to the
/// game camera. One shot at a time. Built on first use and gone with the level.
/// </summary>
public class CameraHeroMgr : MonoBehaviour
{
	public enum EType
	{
		SMASH,
		SPLAT,
	};

	// Shot length in real seconds when the caller gives none (a time of 0 or less).
	private const float SPLAT_TIME = 1.0f;
	private const float SMASH_TIME = 2.0f;

	private const float SPLAT_TIME_SCALE = 0.2f;
	private const float SMASH_TIME_SCALE = 0.35f;

	// Where the hero camera sits: this far out from the target on the game camera's side, and
	// this high above it.
	private const float SPLAT_DISTANCE = 7.0f;
	private const float SPLAT_HEIGHT = 4.0f;
	private const float SMASH_DISTANCE = 12.0f;
	private const float SMASH_HEIGHT = 7.0f;

	private const float TRANSITION_IN_TIME = 0.25f;
	private const float TRANSITION_OUT_TIME = 0.5f;

	private static GameObject		s_gob;
	private static CameraHeroMgr	s_this;

	/// <summary>
	/// Time.time when the last shot started. Callers space shots out with it.
	/// </summary>
	[HideInInspector]
	public float timeOfLastCameraHero = float.NegativeInfinity;

	private bool			m_isDoingHeroCam = false;
	private float			m_timeLeft;
	private CameraBehavior	m_heroCamera;

	public static CameraHeroMgr get()
	{
		if (!s_gob)
			s_gob = new GameObject("CameraHeroMgr");
		if (!s_this)
			s_this = s_gob.AddComponent<CameraHeroMgr>();
		return s_this;
	}

	/// <summary>
	/// Never builds the manager.
	/// </summary>
	public static bool IsDoingHeroCam()
	{
		return s_this != null && s_this.m_isDoingHeroCam;
	}

	void OnDestroy()
	{
		if (s_this == this)
		{
			s_this = null;
			s_gob = null;
		}
	}

	public void DoCameraHero(GameObject target, EType type)
	{
		DoCameraHero(target, type, -1.0f);
	}

	/// <summary>
	/// Nothing happens during another shot, while the game is paused, or without a target or game
	/// camera.
	/// </summary>
	public void DoCameraHero(GameObject target, EType type, float time)
	{
		if (m_isDoingHeroCam || !target)
			return;
		GameManagerScript gameManager = GameManagerScript.get();
		CameraBase gameCamera = CameraBase.get();
		if (!gameManager || gameManager.IsPaused || !gameCamera)
			return;

		bool splat = (type == EType.SPLAT);
		m_timeLeft = (time > 0.0f) ? time : (splat ? SPLAT_TIME : SMASH_TIME);
		timeOfLastCameraHero = Time.time;
		m_isDoingHeroCam = true;

		Vector3 targetPos = target.transform.position;
		Vector3 away = gameCamera.transform.position - targetPos;
		away.y = 0.0f;
		if (away == Vector3.zero)
		{
			away = -target.transform.forward;
			away.y = 0.0f;
		}
		if (away == Vector3.zero)
		{
			away = Vector3.forward;
		}
		away.Normalize();

		CameraBehavior.Init init = new CameraBehavior.Init();
		init.target = target;
		init.position = targetPos + away * (splat ? SPLAT_DISTANCE : SMASH_DISTANCE);
		init.position.y += splat ? SPLAT_HEIGHT : SMASH_HEIGHT;
		init.rotation = Quaternion.LookRotation(targetPos - init.position);
		init.transitionTime = TRANSITION_IN_TIME;
		m_heroCamera = CameraBase.SwitchToCamera<CameraSimple>(init);

		gameManager.SetTimeScale(splat ? SPLAT_TIME_SCALE : SMASH_TIME_SCALE);
		if (CarControl.get())
		{
			CarControl.get().OnSloMoStart();
		}
	}

	void Update()
	{
		if (!m_isDoingHeroCam)
			return;

		// Counted in real time, so slow motion doesn't stretch the shot. A paused game (time scale
		// 0) holds it.
		if (Time.timeScale > 0.0f)
		{
			m_timeLeft -= Time.deltaTime / Time.timeScale;
		}
		if (m_timeLeft <= 0.0f)
		{
			EndHeroCam();
		}
	}

	private void EndHeroCam()
	{
		m_isDoingHeroCam = false;

		if (GameManagerScript.get())
		{
			GameManagerScript.get().SetTimeScale(1.0f);
		}
		if (CarControl.get())
		{
			CarControl.get().OnSloMoEnd();
		}

		// The game camera is handed back only if no other camera has taken over meanwhile.
		CameraBase gameCamera = CameraBase.get();
		if (gameCamera && m_heroCamera && gameCamera.CurrentCameraBehavior == m_heroCamera)
		{
			CameraBase.SwitchBackToGame(TRANSITION_OUT_TIME);
		}
		m_heroCamera = null;
	}
}
