/*
 * A chase camera behind the player, computed in FixedUpdate and exposed through GetPosition and
 * GetRotation. Each step turns the target's speed into a 0-to-1 factor, or forces 1 while a goal
 * speed factor is set. It smooths that factor with a delay before zooming in, and blends distance,
 * height and pitch-up between the near and far settings. The heading orbits toward the point
 * behind the target, and the position closes a ChaseSpeed fraction of its gap. The rotation looks
 * at the target, then pitches up by an amount that fades unless the target faces away from the
 * camera. There is one static instance, with debug options for a gyro free cam, a drive-forward
 * test and live near/far tuning.
 */
using UnityEngine;

public	class FollowCamera : CameraBase
{
	/// <summary>
	/// NonSerialized means scene data never overrides these, so the values written here are always
	/// the ones used.
	/// </summary>
	[System.NonSerialized]
	public float FarFollowDistance2d = 5.0f;
	[System.NonSerialized]
	public float FarHeight = 22f;
	[System.NonSerialized]
	public float FarPostPitchUp = 18f;
	
	[System.NonSerialized]
	public float NearFollowDistance2d = 5.0f;
	[System.NonSerialized]
	public float NearHeight = 12f;
	[System.NonSerialized]
	public float NearPostPitchUp = 10f;
	
	[System.NonSerialized]
	public float ZoomRateStopped = 3f;
	[System.NonSerialized]
	public float ZoomRateMoving = 0.5f;
	
	[System.NonSerialized]
	public float ChaseSpeed = 0.5f;
	
	[System.NonSerialized]
	public float OrbitSpeedNormal = 6f;
	[System.NonSerialized]
	public float OrbitSpeedEBrake = 1f;
	
	[System.NonSerialized]
	public float DelayBeforeZoomIn = 1.5f;
	
	[System.NonSerialized]
	public float FarFollowDistance2d_2 = 7.0f;
	[System.NonSerialized]
	public float FarHeight_2 = 18f;
	[System.NonSerialized]
	public float NearFollowDistance2d_2 = 7.0f;
	[System.NonSerialized]
	public float NearHeight_2 = 8f;
	
	private	Vector3 position;
	private	Quaternion rotation;
	
	private float m_currentHeading;
	private	MathUtil.InterpFloat m_currentOrbitSpeed;
	
	private	float m_delayBeforeZoomIn = 0f;
	/// <summary>
	/// A multiplier on the pitch-up, advanced every step. It is public so other code can tween it.
	/// </summary>
	public	MathUtil.InterpFloat m_postPitchUpMag = new MathUtil.InterpFloat(1, MathUtil.EInterpType.INTERP_TYPE_EASE_BETWEEN);
	private float m_postPitchUpMagTowardsCam = (float)new MathUtil.InterpFloat(1.0f, MathUtil.EInterpType.INTERP_TYPE_EASE_BETWEEN);
	
	public	bool didOneUpdate {get; private set;}
	
	
	private	static DebugOptionBool s_useLinearOrbitTweening = new DebugOptionBool("!Cam/Use Linear Orbit Tweening", false);
	
	private static DebugOption s_NearFollowDistance2d = new DebugOption("Cam/Near Follow Distance 2d", 0f, 1f, 40f);
	private static DebugOption s_NearHeight = new DebugOption("Cam/Near Height", 0f, 1f, 40f);
	private static DebugOption s_FarFollowDistance2d = new DebugOption("Cam/Far Follow Distance 2d", 0f, 1f, 40f);
	private static DebugOption s_FarHeight = new DebugOption("Cam/Far Height", 0f, 1f, 40f);
	
	private static DebugOptionBool s_doCamTest = new DebugOptionBool("!Car/Do cam test", false);
	
	private	static DebugOptionBool s_freeCam = new DebugOptionBool("Camera/FreeCam", false, null, true, null, null, new Color(1, 0.85f, 0.85f));
	
	private	GameObject target;
	
	/// <summary>
	/// 0 means near framing and 1 means far. speedFactorVel is SmoothDamp's running velocity.
	/// </summary>
	private	float speedFactor = 0;
	private	float speedFactorVel = 0;
	
	//Test cam
	private	float m_doCamTestDist = 0f;
	private float m_doCamTestTimer = 0f;
	
	//Target pos
	private	Vector3 m_lastTargetPosition = Vector3.zero;
	/// <summary>
	/// While nonzero, this forces far framing. It is zeroed whenever the target is inactive.
	/// </summary>
	private	float m_goalSpeedFactor = 0f;
	
	[HideInInspector]
	public	CameraShake cameraShake;
	
	
	private	static FollowCamera s_this = null;
	public	static FollowCamera instance
	{
		get{return s_this;}
	}
	
	public	void Awake()
	{
		base.Awake();
		// A second camera logs an error and replaces the first as the instance.
		if (s_this)
		{
			L.LogError("More than one game camera in the scene!!!");
		}
		s_this = this;
		
		target = GameObject.FindGameObjectWithTag("Player");
		
		m_currentOrbitSpeed = new MathUtil.InterpFloat(OrbitSpeedNormal);
		
		// Each debug option starts at the field's value, and its callback writes edits back to the
		// field.
		s_NearFollowDistance2d.Set(NearFollowDistance2d);
		s_NearFollowDistance2d.SetOnChangeCB(setNearFollowDistance2d);
		s_NearHeight.Set(NearHeight);
		s_NearHeight.SetOnChangeCB(setNearHeight);
		s_FarFollowDistance2d.Set(FarFollowDistance2d);
		s_FarFollowDistance2d.SetOnChangeCB(setFarFollowDistance2d);
		s_FarHeight.Set(FarHeight);
		s_FarHeight.SetOnChangeCB(setFarHeight);
		
		cameraShake = gameObject.GetComponent<CameraShake>();
		if (!cameraShake)
		{
			cameraShake = gameObject.AddComponent<CameraShake>();
		}
	}
	
	private	void OnDestroy()
	{
		base.OnDestroy();
		s_this = null;
	}
	void setNearFollowDistance2d(float f, DebugOption debugOption)
	{
		NearFollowDistance2d = f;
	}
	void setNearHeight(float f, DebugOption debugOption)
	{
		NearHeight = f;
	}
	void setFarFollowDistance2d(float f, DebugOption debugOption)
	{
		FarFollowDistance2d = f;
	}
	void setFarHeight(float f, DebugOption debugOption)
	{
		FarHeight = f;
	}
	
	
	
	private	void FixedUpdate()
	{
		if (s_freeCam)
		{
			UpdateFreeCam();
			base.FixedUpdate();
			return;
		}
		
		if (Time.timeScale == 0.0f)
		{
			return ;
		}
		
		if (s_doCamTest)
		{
			// The toggle resets itself. The camera then waits 1 s and drifts 15 units forward at
			// 10 units/s, and normal following is suspended until that is done.
			s_doCamTest.Set(false);
			m_doCamTestDist = 15f;
			m_doCamTestTimer = 1f;
			DebugMenuScript.Get().CloseMenu();
		}
		if (m_doCamTestDist > 0f)
		{
			m_doCamTestTimer -= Time.fixedDeltaTime;
			if (m_doCamTestTimer <= 0f)
			{
				FixedUpdate_CamTest();
			}
			return;
		}
		
		if (!target)
		{
			target = GameManagerScript.@get().player;
			if (!target)
			{
				return;
			}
		}
		if (!target.active)
		{
			m_goalSpeedFactor = 0f;
		}
		
		
		Vector3 lookPos = target.transform.position;
		
		float targetSpeedFactor;
		if (m_goalSpeedFactor != 0.0f)
		{
			targetSpeedFactor = 1.0f;
		}
		else
		{
			
			// Speed comes from the displacement since the last step. For example, 0.25 units in
			// 0.02 s is 12.5 units/s, which is mapped over the 0-to-25 range.
			float speed = (m_lastTargetPosition - lookPos).magnitude / Time.fixedDeltaTime;
			const float MAX_SPEED = 25f;
			targetSpeedFactor = MathUtil.ClampScale(speed, 0.0f, MAX_SPEED, 0.0f, 1.0f);
		}
		
		bool zoomingOut = (targetSpeedFactor > speedFactor);
		// Zooming out starts at once. Zooming in waits until the factor has not risen for
		// DelayBeforeZoomIn seconds, holding the current factor until then.
		if (zoomingOut)
		{
			m_delayBeforeZoomIn = 0f;
		}
		else
		{
			m_delayBeforeZoomIn += Time.fixedDeltaTime;
			if (m_delayBeforeZoomIn < DelayBeforeZoomIn)
			{
				targetSpeedFactor = speedFactor;
			}
		}
		
		// The smooth time is 0.5 s out and 3 s in. The 10000 cap effectively leaves the speed
		// unlimited.
		speedFactor = Mathf.SmoothDamp(speedFactor, targetSpeedFactor, ref speedFactorVel, (zoomingOut?ZoomRateMoving:ZoomRateStopped), 10000f, Time.fixedDeltaTime);
		
		// When the target drops below -0.1, the camera keeps looking at its last point above that
		// height.
		if (lookPos.y < -0.1f)
		{
			lookPos = m_lastTargetPosition;
		}
		else
		{
			m_lastTargetPosition = lookPos;
		}
		
		// Camera mode 1 uses the _2 set. Mode 2 locks to near and mode 3 to far, both from the
		// default set. Above 3, far is scaled for both: mode 6 gives 1 + 3 × 0.333 ≈ 2, doubling
		// distance and height.
		bool is2 = (float)GameManagerScript.s_camera2 == 1f;
		
		float farFollowDist = is2 ? FarFollowDistance2d_2 : FarFollowDistance2d;
		float farHeight = is2 ? FarHeight_2 : FarHeight;
		float nearFollowDist = is2 ? NearFollowDistance2d_2 : NearFollowDistance2d;
		float nearHeight = is2 ? NearHeight_2 : NearHeight;
		
		if ((float)GameManagerScript.s_camera2 == 2f)
		{
			farFollowDist = nearFollowDist;
			farHeight = nearHeight;
		}
		else if ((float)GameManagerScript.s_camera2 == 3f)
		{
			nearFollowDist = farFollowDist;
			nearHeight = farHeight;
		}
		else if ((float)GameManagerScript.s_camera2 > 3f)
		{
			float s = (1f + (((float)GameManagerScript.s_camera2) - 3f) * 0.333333f);
			farFollowDist = nearFollowDist = farFollowDist * s;
			farHeight = nearHeight = farHeight * s;
		}
		
		// A linear blend by speed factor. For example, 0.5 with the default heights 12 and 22
		// gives 17.
		float followDist = nearFollowDist + (farFollowDist - nearFollowDist) * speedFactor;
		float height = nearHeight + (farHeight - nearHeight) * speedFactor;
		float postPitchUp = NearPostPitchUp + (FarPostPitchUp - NearPostPitchUp) * speedFactor;
		
		m_currentOrbitSpeed.Update(Time.fixedDeltaTime);
		
		float orbitSpeed = (float)m_currentOrbitSpeed;
		if (CarControl.s_useSCopsControls)
		{
			// Under that control scheme the orbit is capped at a rate of 1.
			orbitSpeed = Mathf.Min(orbitSpeed, 1f);
		}
		
		m_postPitchUpMag.Update(Time.fixedDeltaTime);
		
		
		Vector3 targetForward = target.transform.forward;
		
		// The wanted heading points behind the target, opposite its forward.
		float wantedHeading = MathUtil.Heading(-targetForward);
		
		if (s_useLinearOrbitTweening)
		{
			float maxOrbitSpeedDegreesPerSecond = 100f;
			m_currentHeading = Mathf.MoveTowardsAngle(m_currentHeading, wantedHeading, maxOrbitSpeedDegreesPerSecond * Time.fixedDeltaTime);
		}
		else
		{
			m_currentHeading = MathUtil.SmoothToDegrees(m_currentHeading, wantedHeading, orbitSpeed, Time.fixedDeltaTime);
		}
		
		Vector3 v = MathUtil.HeadingToVector3(m_currentHeading);
		
		Vector3 pos = lookPos + v * followDist;
		pos.y += height;
		
		Vector3 delta = pos - position;
		// With the default 0.5, each fixed step closes half the remaining gap. A value of 1 snaps
		// straight to the goal.
		float chaseSpeed01 = Mathf.Clamp(ChaseSpeed, 0.001f, 1f);
		delta.Scale(new Vector3(chaseSpeed01, chaseSpeed01, chaseSpeed01));
		position += delta;
		
		rotation = Quaternion.LookRotation(lookPos - position);
		
		postPitchUp *= (float)m_postPitchUpMag; 
		
		
		Vector3 camForwardFlat = base.transform.forward;
		camForwardFlat.y = 0;
		camForwardFlat.Normalize();
		
		// The dot is clamped at zero, so the pitch-up applies fully when the target points away
		// from the camera and not at all when it faces the camera or sideways. The change is
		// smoothed.
		float dot = Vector3.Dot(targetForward, camForwardFlat);
		if (dot < 0)
		{
			dot = 0;
		}
		
		m_postPitchUpMagTowardsCam = MathUtil.SmoothTo(m_postPitchUpMagTowardsCam, dot, 0.75f, Time.fixedDeltaTime);
		postPitchUp *= m_postPitchUpMagTowardsCam;
		
		if (postPitchUp != 0)
		{
			// A negative X euler angle tilts the view up.
			rotation.eulerAngles = rotation.eulerAngles + new Vector3(-postPitchUp, 0f, 0f);
		}
		
		base.FixedUpdate();
		// Set only after a normal follow step. Free-cam, test and paused steps leave it unchanged.
		didOneUpdate = true;
	}
	
	
	public	override Vector3 GetPosition()
	{
		return position;
	}
	public	override Quaternion GetRotation()
	{
		return rotation;
	}
	
	private	void FixedUpdate_CamTest()
	{
		float dist =  10f * Time.fixedDeltaTime;
		
		Vector3 dir = base.gameObject.transform.forward;
		dir.y = 0f;
		dir.Normalize();
		
		position += dir *dist;
		m_doCamTestDist -= dist;
	}
	
	public	void	SetOrbitSpeedNormal(float tweenTime)
	{
		SetOrbitSpeed(OrbitSpeedNormal, tweenTime);
	}
	
	public	void	SetOrbitSpeedEBrake(float tweenTime)
	{
		SetOrbitSpeed(OrbitSpeedEBrake, tweenTime);
	}
	
	public	void	SetOrbitSpeed(float f, float tweenTime)
	{
		// Tweens the orbit rate linearly over tweenTime. By default the e-brake rate is 1 and the
		// normal rate is 6.
		m_currentOrbitSpeed.InterpTo(f, tweenTime, MathUtil.EInterpType.INTERP_TYPE_LINEAR);
	}
	
	public	void	SetGoalSpeedFactor(float f)
	{
		// Any nonzero value forces far framing, whatever its size.
		m_goalSpeedFactor = Mathf.Clamp01(f);
	}
	
	
	void UpdateFreeCam()
	{
		if (SystemInfo.supportsGyroscope)
		{
			if (!Input.gyro.enabled)
			{
				Input.gyro.enabled = true;
			}
			Vector3 v;
			Vector3 twistVec;
			// The device attitude sets the rotation. One touch moves along v at 30 units/s,
			// forward on the right half of the screen and backward on the left.
			rotation = MathUtil.GetRotFromGyroQuat(Input.gyro.attitude, out v, out twistVec);
			if (Input.touchCount == 1)
			{
				float x = Input.touches[0].position.x;
				if (x > Screen.width / 2)
				{
					position += v * 30f * Time.fixedDeltaTime;
				}
				else
				{
					position -= v * 30f * Time.fixedDeltaTime;
				}
			}
		}
		else
		{
			// Without a gyroscope, free cam switches itself off.
			s_freeCam.Set(false);
		}		
	}
}
