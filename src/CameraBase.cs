/*
 * Drives the scene camera's transform by blending between a game pose, supplied by subclasses
 * through GetPosition and GetRotation, and the pose of a move-to-point GameObject. MoveToPoint and
 * TransitionBackToGame only set interpolator targets and an optional callback timer. FixedUpdate
 * advances these with the game manager's original fixed delta time, applies the blended pose,
 * fires the callback, and destroys point objects carrying a CameraBehavior once they are no longer
 * needed. SwitchToCamera builds such an object and hands it to the game camera.
 */
using UnityEngine;

public class CameraBase : MonoBehaviour 
{
	private static	DebugOption	s_fov	= new DebugOption("Camera/FOV", 60, 1, 120, OnDebugFOV);

	private GameObject		moveToPointGob = null;
	private CameraBehavior	currentCameraBehavior;
	private GameObject		moveToPointGobLast;
	/// <summary>
	/// 1 means the camera is fully on the game pose; 0 means it is fully on the move-to-point
	/// object.
	/// </summary>
	private MathUtil.InterpFloat gameCamMix = new MathUtil.InterpFloat(1.0f);
	/// <summary>
	/// Blends from the pose captured when switching from one point to another (0) to the new point
	/// (1).
	/// </summary>
	private MathUtil.InterpFloat internalTransitionMix = new MathUtil.InterpFloat(1.0f);
	private Vector3 internalPositionStart;
	private Quaternion internalRotationStart;
	public delegate void MoveToPointDoneCB();
	private MoveToPointDoneCB moveToPointDoneCB;
	private float moveToPointDoneCBTimer;
	private float originalFOV;
	private MathUtil.InterpFloat fovInterp;

	public static CameraBase	Instance = null;
	public virtual Vector3		GetPosition() { return Vector3.zero; }
	public virtual Quaternion	GetRotation() { return Quaternion.identity; }

	public CameraBehavior CurrentCameraBehavior  { get { return currentCameraBehavior; } }

	static void OnDebugFOV(float value, DebugOption debugOption)
	{
		s_fov.GetType();

		if(GameManagerScript.get() && GameManagerScript.get().gameCamera)
		{
			GameManagerScript.get().gameCamera.SetFOV(value, 0.25f);
		}
	}

	#region static Getters
	public static CameraBase get()
	{
		return Instance;
	}
	#endregion static Getters

	public void Awake()
	{
		Instance = this;
	}

	protected void OnDestroy()
	{
		Instance = null;
	}	

	public void FixedUpdate()
	{
		if(Debug.isDebugBuild)
		{
			if(Camera.main.nearClipPlane != Profile.s_NearClippingPlaneFloat)
				Camera.main.nearClipPlane = Profile.s_NearClippingPlaneFloat;
		}
		else
		{
			if(SystemInfo.processorCount > 2)
			{
				if( Camera.main.nearClipPlane != 1.9f )
					Camera.main.nearClipPlane = 1.9f;
			}
			else
			{
				if( Camera.main.nearClipPlane != 3.9f )
					Camera.main.nearClipPlane = 3.9f;
			}
		}

		float originaldt = GameManagerScript.get().originalFixedDeltaTime;
		if (fovInterp != null)
		{
			fovInterp.Update(originaldt);
			if (Camera.main.fov != (float)fovInterp)
			{
				Camera.main.fov = (float)fovInterp;
			}
		}

		if (moveToPointDoneCBTimer > 0.0f)
		{
			// The callback runs once, on the step where the timer crosses zero. The timer is only
			// positive when a callback was given.
			moveToPointDoneCBTimer -= originaldt;
			if (moveToPointDoneCBTimer <= 0.0f)
			{
				if (moveToPointDoneCB != null)
				{
					moveToPointDoneCB();
				}
			}
		}
		gameCamMix.Update(originaldt);
		internalTransitionMix.Update(originaldt);
		if ((float)gameCamMix < 1.0f && moveToPointGob)
		{
			Vector3 pos = moveToPointGob.transform.position;
			Quaternion rot = moveToPointGob.transform.rotation; 
	
			if ((float)internalTransitionMix < 1.0f)
			{
				float t = (float)internalTransitionMix;
				pos = Vector3.Lerp(internalPositionStart, pos, t);
				rot = Quaternion.Slerp(internalRotationStart, rot, t);
			}
			else if (moveToPointGobLast && moveToPointGobLast.GetComponent<CameraBehavior>() != null)
			{
				// Only objects with a CameraBehavior, such as those SwitchToCamera creates, are
				// destroyed; other GameObjects passed in are left alone.
				Destroy(moveToPointGobLast);
				moveToPointGobLast = null;
			}
			if ((float)gameCamMix > 0.0f)
			{
				// With gameCamMix at 0.25, t is 0.75, so the pose sits three quarters of the way
				// from the game pose to the point pose.
				float t = 1.0f - (float)gameCamMix;
				pos = Vector3.Lerp(GetPosition(), pos, t);
				rot = Quaternion.Slerp(GetRotation(), rot, t);
			}

			transform.position = pos;
			transform.rotation = rot;
		}
		else
		{
			transform.position = GetPosition();
			transform.rotation = GetRotation();
			if (moveToPointGob && moveToPointGob.GetComponent<CameraBehavior>() != null)
			{
				Destroy(moveToPointGob);
				moveToPointGob = null;
				currentCameraBehavior = null;
			}
			if (moveToPointGobLast && moveToPointGobLast.GetComponent<CameraBehavior>() != null)
			{
				Destroy(moveToPointGobLast);
				moveToPointGobLast = null;
			}
		}
	}

	public static T SwitchToCamera<T>(CameraBehavior.Init init) where T : CameraBehavior
	{
		GameObject go = new GameObject("CameraBeh");
		T cam = go.AddComponent<T>();
		cam.OnCreate(init);
		GameManagerScript.get().gameCamera.MoveToPoint(go, init.transitionTime);
		return cam;
	}

	public static void SwitchBackToGame(float time)
	{
		GameManagerScript.get().gameCamera.TransitionBackToGame(time);
	}

	public void MoveToPoint(GameObject gameObject, float time)
	{
		MoveToPoint(gameObject, time, null);
	}
	public void MoveToPoint(GameObject gameObject, float time, MoveToPointDoneCB moveToPointDoneCB)
	{
		if (moveToPointGobLast && moveToPointGobLast.GetComponent<CameraBehavior>() != null)
		{
			Destroy(moveToPointGobLast);
		}
		// The current point is kept as moveToPointGobLast until the internal blend finishes and
		// FixedUpdate destroys it.
		moveToPointGobLast = moveToPointGob;
		moveToPointGob = gameObject;
		currentCameraBehavior = gameObject.GetComponent<CameraBehavior>();
		this.moveToPointDoneCB = moveToPointDoneCB;
		moveToPointDoneCBTimer = moveToPointDoneCB != null ? time : 0.0f;
		gameCamMix.InterpTo(0.0f, time, MathUtil.EInterpType.INTERP_TYPE_EASE_BETWEEN);
		// If gameCamMix still reads 1, the camera is on the game pose and the new point fades in
		// through gameCamMix alone. Otherwise the current transform is captured so a second blend
		// moves from it to the new point without a jump.
		if ((float)gameCamMix == 1.0f)
		{
			internalTransitionMix.Set(1.0f);
		}
		else
		{
			internalPositionStart = transform.position;
			internalRotationStart = transform.rotation;
			internalTransitionMix.Set(0.0f);
			internalTransitionMix.InterpTo(1.0f, time, MathUtil.EInterpType.INTERP_TYPE_EASE_BETWEEN);
		}
	}

	public void TransitionBackToGame(float time)
	{
		TransitionBackToGame(time, null);
	}
	public void TransitionBackToGame(float time, MoveToPointDoneCB moveToPointDoneCB)
	{
		gameCamMix.InterpTo(1.0f, time, MathUtil.EInterpType.INTERP_TYPE_EASE_BETWEEN);
		this.moveToPointDoneCB = moveToPointDoneCB;
		// This replaces any callback still pending from MoveToPoint.
		moveToPointDoneCBTimer = moveToPointDoneCB != null ? time : 0.0f;
	}

	public void SetFOV(float fov, float time)
	{
		// An originalFOV of 0 marks the first call: the main camera's FOV is saved and the
		// interpolator is created. FixedUpdate only drives the FOV after this has happened.
		if (originalFOV == 0)
		{
			originalFOV = Camera.main.fov;
			fovInterp = new MathUtil.InterpFloat(originalFOV);
		}

		// A non-positive fov restores the saved original, and a non-positive time applies the
		// value at once.
		if (fov <= 0)
		{
			fov = originalFOV;
		}

		if (time <= 0)
		{
			fovInterp.Set(fov);
			Camera.main.fov = fov;
		}
		else
		{
			fovInterp.InterpTo(fov, time, MathUtil.EInterpType.INTERP_TYPE_EASE_BETWEEN);
		}
	}
}
