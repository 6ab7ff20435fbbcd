using UnityEngine;

/// <summary>
/// Scripted flyover. It freezes and shields the player, stops enemies, soft-pauses and may cut the
/// camera to the drop point. It calls triggerDelegate at 1.5 s and destroys itself at 2.5 s, and
/// OnDestroy undoes every change.
/// </summary>
public class PinataDrop : MonoBehaviour {
  public delegate PinataScript TriggerPinataDelegate(Vector3 dropPosition, PinataScript.OnPickedUpDelegate onPickupUp);

  const float acc = 20.0f;
  const float accY = 20.0f;
  const float accHeadingDegrees = 100.0f;
  const float redLightningHeightOffset = 20.0f;
  const float arriveTime = 1.0f;
  const float dropTime = 1.5f;
  const float departTime = 1.5f;
  const float destroyTime = 2.5f;

  const float DROP_CAMERA_TRANSITION_TIME = 1.5f; // Note: Might be longer for larger distances
  const float DROP_CAMERA_END_TRANSITION_TIME = 0.5f;
  const float MIN_DROP_DISTANCE_FOR_CAMERA = 2.0f; // Used to not enable the camera for close to zero distances

  [System.NonSerialized]
  public TriggerPinataDelegate triggerDelegate;
  [System.NonSerialized]
  public Vector3 dropPosition;
  [System.NonSerialized]
  public PinataScript.OnPickedUpDelegate pickupDelegate;

  float startTime;
  float arrivalHeading;
  bool reverseHeadingBeforeDrop;
  bool reverseHeadingAfterDrop;
  Renderer childRenderer;
  Animation anim;
  bool dropDone = false;
  GameObject cameraTarget;
  CameraBehavior dropCamera = null; // The camera behavior used to follow the dropPosition

  /// <summary>
  /// s = a·t²/2, so a = 20 at t = −1 gives 10.
  /// </summary>
  float GetRelativeDistance(float a, float timeUntilDrop) {
    return a * timeUntilDrop * timeUntilDrop / 2.0f;
  }

  /// <summary>
  /// Signed time around the drop. It is −1 at start, 0 while hovering from 1 s to 1.5 s, and 1 at
  /// the 2.5 s destroy time.
  /// </summary>
  float getTimeUntilDrop() {
    float timeUntilDrop = Time.time - startTime;
    if(timeUntilDrop < arriveTime) {
      return timeUntilDrop - arriveTime;
    }
    if(timeUntilDrop > dropTime) {
      return timeUntilDrop - dropTime;
    }
    return 0.0f;
  }

  /// <summary>
  /// Heading bends by ±100·t²/2 degrees, with the sign picked at random for the approach and for
  /// the departure.
  /// </summary>
  Vector3 GetRedLightningDirection() {
    float a = accHeadingDegrees;
    float timeUntilDrop = getTimeUntilDrop();
    if(timeUntilDrop < 0 && reverseHeadingBeforeDrop || timeUntilDrop >= 0 && reverseHeadingAfterDrop) {
      a = -accHeadingDegrees;
    }

    float relHeadingChange = GetRelativeDistance(a, timeUntilDrop);
    return MathUtil.HeadingToVector3(arrivalHeading + relHeadingChange);
  }

  /// <summary>
  /// Distance along the heading is negative before the drop and positive after, so it flies in from
  /// behind and away ahead. Height is 10 − 20 = −10 at start and −20 while hovering, relative to
  /// the drop point.
  /// </summary>
  Vector3 GetRedLightningPosition(Vector3 direction) {
    float timeUntilDrop = getTimeUntilDrop();
    float height = GetRelativeDistance(accY, timeUntilDrop) - redLightningHeightOffset; /// The -20.0f is to start with the tail of red lightning above the ground, instead of the head
    float radialDistanceAcc = timeUntilDrop < 0 ? -acc : acc;
    float relRadialDistance = GetRelativeDistance(radialDistanceAcc, timeUntilDrop);
    Vector3 relRadialPosition = direction * relRadialDistance;
    relRadialPosition.y = height;
    return dropPosition + relRadialPosition;
  }

  Vector3 GetCameraPosition()
  {
    Vector3 carPosition = GameManagerScript.get().carControl.transform.position;
    Vector3 dirToCar = carPosition - dropPosition;
    dirToCar.y = 0.0f;
    FollowCamera followCamera = FollowCamera.instance;
    // Flat direction toward the car, so the camera sits on the car's side of the drop at the far
    // follow distance and height.
    Vector3 camPos = dropPosition + dirToCar.normalized * followCamera.FarFollowDistance2d; // Use the "far" camera distance
    camPos.y = followCamera.FarHeight;
    return camPos;
  }

	void Start () {
    Commands.Player_EnableControl(false);
    Commands.Enemy_EnableMovement(false);
    Commands.Player_Invincible(true);
    GameManagerScript.get().PauseGame_Soft(true);

    float dist2 = (dropPosition - CarControl.get().transform.position).sqrMagnitude;
    // Compared squared, so no camera cut happens for drops within 2 units.
    if(dist2 > MIN_DROP_DISTANCE_FOR_CAMERA * MIN_DROP_DISTANCE_FOR_CAMERA)
    {
      cameraTarget = new GameObject("PinataCameraTarget");
      cameraTarget.transform.position = dropPosition;
      
      // Use simple camera to track panning object while being plenty flexible to provide a boxed standard camera
      CameraBehavior.Init camInit = new CameraBehavior.Init();
      camInit.target = cameraTarget; // Note: Not directly used by CameraSimple (overridden in LateUpdate)
      camInit.transitionTime = DROP_CAMERA_TRANSITION_TIME;
      camInit.position = GetCameraPosition();
      dropCamera = CameraBase.SwitchToCamera<CameraSimple>(camInit);
    }

    childRenderer = gameObject.GetComponentInChildren<Renderer>();
    anim = gameObject.GetComponentInChildren<Animation>();
    startTime = Time.time;
    arrivalHeading = Random.Range(0.0f, 360.0f);
    reverseHeadingBeforeDrop = Random.Range(0, 2) == 1 ? true : false;
    reverseHeadingAfterDrop = Random.Range(0, 2) == 1 ? true : false;

    // Placed on the flight path before the first frame is drawn.
    transform.forward = GetRedLightningDirection();
    transform.position = GetRedLightningPosition(transform.forward);
    anim.Play("fly");
    anim["fly"].wrapMode = WrapMode.Loop;
	}
	
	void Update () {
    if(dropDone) {
      if(Time.time - startTime >= destroyTime) {
        Destroy(gameObject);
      }
    }
    else
    {
      // Note: THe camera is LateUpdated and will transition into free camera when the cameraTarget is destroyed

      if(Time.time - startTime >= dropTime) {
        // dropDone makes this fire once.
        triggerDelegate(dropPosition, pickupDelegate);
        dropDone = true;
      }
    }

    // Keeps flying after the drop until the destroy time.
    transform.forward = GetRedLightningDirection();
    transform.position = GetRedLightningPosition(transform.forward);
	}

  void OnDestroy()
  {
    if (GameManagerScript.AreWeGuardingOnDestroy())
        return;      // We are in the process of shutting down the game - and (GameManagerScript.get() == null) - so early-out before getting a NullRef below (or some such).

    // Restores what Start changed, whenever this object is destroyed.
    Commands.Player_EnableControl(true);
    Commands.Player_Invincible(false);
    Commands.Enemy_EnableMovement(true);
    GameManagerScript.get().PauseGame_Soft(false);

    // A camera switch back happens only if Start created a camera target.
    if(cameraTarget != null)
    {
      Destroy(cameraTarget);
      CameraBase.SwitchBackToGame(DROP_CAMERA_END_TRANSITION_TIME);
    }
  }
}
