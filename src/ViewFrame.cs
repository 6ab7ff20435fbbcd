using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Frames a target object inside a width by height box, in 1024x768 reference units. The camera's
/// goal moves forward or back until the object fits, and sideways to centre it. The camera then
/// eases toward that goal in each FixedUpdate. Goal, start and last camera states are static, so
/// every ViewFrame shares them.
/// </summary>
public class ViewFrame : MonoBehaviour
{
    private const float ReferenceWidth = 1024.0f;
    private const float ReferenceHeight = 768.0f;

    private const float DefaultDistance = 8.0f;

    private const float MoveScaler = 1.2f;
    /// <summary>
    /// This value is used twice: as the slack in reference units before moving closer, and as the
    /// cap on a single distance delta.
    /// </summary>
    private const float BoxThreshold = 5.0f;
    /// <summary>
    /// This also drives the transition speed. The timer starts at 1 and falls by deltaTime * 2.5,
    /// so a transition lasts about 0.4 s.
    /// </summary>
    private const float DistanceScaler = 2.5f;

    /// <summary>
    /// Keeps track of an objects position and rotation
    /// </summary>
    public class TransformState
    {
        public Vector3 position;
        public Vector3 rotation;
        public Vector3 scale;
    }

    public float defaultYaw;
    public float defaultPitch;

    public float width = 500.0f;
    public float height = 500.0f;

    public Vector3 defaultPosition = Vector3.zero;

    private bool needDistanceUpdate = true;
    public bool allowOrbit;

    // The target frame data
    private Vector2 targetCenterScreen;
    private Vector2 targetExtentsScreen;

    private Vector3 targetCenterWorld;
    private Vector3 targetExtentsWorld;
    private float targetDistanceFromCamera;
    private bool hasTargetDistanceFromCamera;

    // The target object and view camera
    private GameObject targetObject;
    private Camera targetCamera;

    // The ending state of the camera
    private static Vector3 goalCameraPosition;
    private static Vector3 goalCameraRotation;

    /// <summary>
    /// Static, so one flag gates FixedUpdate for every ViewFrame.
    /// </summary>
    private static bool isActive;

    public static bool Active
    {
        get { return isActive; }
        set
        {
            isActive = value;

            // Remember where the camera was headed when deactivated
            if (!value)
            {
                lastCameraPosition = goalCameraPosition;
                lastCameraRotation = goalCameraRotation;
            }
        }
    }

    // The starting state of the camera
    private static Vector3 startCameraPosition;
    private static Vector3 startCameraRotation;

    // The ending state of the camera at the start of the last transition
    private static Vector3 lastCameraPosition;
    private static Vector3 lastCameraRotation;

    // The orbit values
    private Vector3 orbitCenter;
    private Vector3 orbitOffset;
    private float orbitAngle;
    private Vector2 cursorAnchor;
    private Vector2 cursorInertia;

    // The transition values
    private float transitionTimer;
    private static bool firstTransition = true;
    private Dictionary<GameObject, TransformState> subObjects;

    // Accessors

    public Camera TargetCamera
    {
        get { return targetCamera; }
        // The flag is set even when the same camera is assigned again. This restarts fitting
        // without rebuilding the bounds.
        set
        {
            // Force a distance update
            needDistanceUpdate = true;

            // Set the new camera and update the known value
            if (targetCamera != value)
            {
                targetCamera = value;
                UpdateTarget();
            }
        }
    }

    public GameObject TargetObject
    {
        get { return targetObject; }
        set
        {
            // Force a distance update
            needDistanceUpdate = true;

            // Set the new object and update the known value
            if (targetObject != value)
            {
                targetObject = value;
                UpdateTarget();
            }
        }
    }

    // Public methods

    private void ForceTransition(Vector3 startPosition, Vector3 startRotation, bool correctForDistance)
    {
        // A timer above zero makes UpdateCameraTween interpolate from the start pose to the goal,
        // and suspends orbit and fitting.
        transitionTimer = 1.0f;
        startCameraPosition = startPosition;
        startCameraRotation = startRotation;

        // This keeps the camera's current distance from the object, but along the line from
        // defaultPosition through the object. Both targetObject and targetCamera must be set.
        if (correctForDistance)
        {
            float dist = (targetObject.transform.position - targetCamera.transform.position).magnitude;
            Vector3 view = (targetObject.transform.position - defaultPosition);

            // Example: object at (0,0,0), defaultPosition (0,0,-10), camera 6 away. The goal
            // becomes (0,0,-6).
            goalCameraPosition = targetObject.transform.position + (view.normalized * -dist);
            goalCameraRotation = new Vector3(defaultPitch, defaultYaw, 0.0f);
        }
        else
        {
            // Goes back to the pose saved when Active was last set to false.
            goalCameraPosition = lastCameraPosition;
            goalCameraRotation = lastCameraRotation;
        }
    }

    public void Transition(bool force, bool correctForDistance)
    {
        if (force)
        {
            ForceTransition(goalCameraPosition, goalCameraRotation, correctForDistance);
        }
        else
        {
            transitionTimer = 0.0f;

            // The timer is zero, so the camera eases toward the goal. Only the first Transition
            // after startup or Reset replaces the goal with the default pose.
            if (firstTransition)
            {
                goalCameraPosition = defaultPosition;
                goalCameraRotation = new Vector3(defaultPitch, defaultYaw, 0.0f);
            }
        }

        firstTransition = false;
        // Clearing inertia stops any orbit that is still coasting.
        cursorInertia = Vector2.zero;
        needDistanceUpdate = true;
    }
    
    /// <summary>
    /// The goal is static, so when several frames are enabled the last one visited wins. Frames
    /// visited before an enabled one act on the goal as it stood at that moment. Disabled frames
    /// with a camera are still moved.
    /// </summary>
    public static void Reset(bool transition)
    {
        // Look in each ViewFrame
        ViewFrame[] frames = FindObjectsOfType(typeof(ViewFrame)) as ViewFrame[];

        foreach (ViewFrame frame in frames)
        {
            // Only reset the dominant ViewFrame
            if (frame.enabled)
            {
                goalCameraPosition = frame.defaultPosition;
                goalCameraRotation = new Vector3(frame.defaultPitch, frame.defaultYaw, 0.0f);

                firstTransition = true;
            }

            if (frame.targetCamera != null)
            {
                if (transition)
                {
                    frame.ForceTransition(frame.targetCamera.transform.position, frame.targetCamera.transform.eulerAngles, false);
                }
                else
                {
                    // Without a transition, the camera snaps to the shared goal at once.
                    frame.targetCamera.transform.position = goalCameraPosition;
                    frame.targetCamera.transform.eulerAngles = goalCameraRotation;
                }
            }
        }
    }

    // Unity methods

    void FixedUpdate()
    {
        // Make sure mandatory info exists
        if (targetObject == null || targetCamera == null)
        {
            return;
        }

        // Make sure the camera is turned on
        if (!targetCamera.gameObject.active)
        {
            return;
        }
        
        // Make sure the ViewFrame is turned on
        if (!Active)
        {
            return;
        }

        // The camera snaps only while orbit momentum drives the goal. Framing and timed
        // transitions both ease.
        bool shouldSnapTween = true;

        // Orbit and fitting run only when no timed transition is running, so the two never fight.
        if (transitionTimer <= 0.0f)
        {
            if (!UpdateOrbit())
            {
                // Change camera distance if necessary.
                UpdateCameraDistance();

                // Update the camera position based on the target
                UpdateCameraPosition();

                // We will lerp slightly from this frame to the next frame
                shouldSnapTween = false;
            }
        }
        else
        {
            // If this is an animating camera, we need the lerp to happen
            shouldSnapTween = false;
        }

        UpdateCameraTween(shouldSnapTween);
    }

    // Methods

    private bool UpdateOrbit()
    {
        // Returns true only while momentum is moving the goal. The caller then skips framing for
        // that step.
        if (!allowOrbit)
        {
            return false;
        }

        // Handle orbit state
        Vector2 cursorPos = Vector2.zero;
        BriteviaCursorState cursorState = BriteviaCursorState.None;

        if (BriteviaCore.GetCursor(out cursorPos, out cursorState))
        {
            if (GarageEnvironment.Instance.AllowCameraLook)
            {
                if (cursorState == BriteviaCursorState.Pressed)
                {
                    cursorAnchor = cursorPos;
                }
                else if (cursorState == BriteviaCursorState.Released)
                {
                    // The step ends here without coasting. Inertia is kept, so later steps coast
                    // on it.
                    return false;
                }

                if (cursorState == BriteviaCursorState.Pressed)
                {
                    // The pivot and offset are captured at drag start. orbitAngle accumulates from
                    // 0 and is applied to this original offset, so rotations do not compound.
                    orbitCenter = targetObject.transform.position;
                    orbitOffset = targetCamera.transform.position - orbitCenter;

                    orbitAngle = 0.0f;
                    cursorInertia = Vector2.zero;
                }

                if (cursorState == BriteviaCursorState.Held)
                {
                    // Get the screen distance moved
                    Vector2 theta = cursorPos - cursorAnchor;

                    // Keep a record of the highest inertia on the track
                    if (theta.magnitude > cursorInertia.magnitude)
                    {
                        cursorInertia = theta;
                    }

                    cursorAnchor = cursorPos;
                }
            }
        }

        // Get momentum from ongoing drag

        if (cursorInertia.magnitude > 0.5f && orbitOffset != Vector3.zero)
        {
            // Move along path from center by returning to the original position
            // and moving around the origin.  Very much like a universe revolving.

            float thetaRadians = cursorInertia.x * 0.2f;

            // Starting from 10, inertia drops below the 0.5 cutoff after 14 steps (10 * 0.8^14 ≈
            // 0.44).
            cursorInertia *= 0.8f; // Friction, the good kind

            orbitAngle += thetaRadians;

            Matrix4x4 rotation = Matrix4x4.TRS(Vector3.zero,
                                               Quaternion.Euler(0.0f, orbitAngle, 0.0f),
                                               Vector3.one);

            Vector3 finalOffset = rotation.MultiplyVector(orbitOffset);

            goalCameraPosition = orbitCenter + finalOffset;

            Vector3 angle = targetCamera.transform.eulerAngles;
            // The yaw turns by the same amount as the offset, which keeps the camera facing
            // roughly toward the pivot.
            angle.y += thetaRadians;

            goalCameraRotation = angle;

            // Fitting resumes once momentum dies.
            needDistanceUpdate = true;

            return true;
        }
        
        // Small residues are zeroed so they cannot restart the orbit later.
        cursorInertia = Vector2.zero;
        
        return false;
    }

    private bool GetScreenPosFromWorldPos(Vector3 worldPos, ref Vector3 out_screenPos)
    {
        Vector3 screenPos = targetCamera.WorldToViewportPoint(worldPos);

        // If z is < 0, the camera is now behind the object and the bounds were inverted.
        // Fix this.
        if (screenPos.z < 0.0f)
        {
            // Invert the coordinates about the viewport centre
            screenPos.x = 1.0f - screenPos.x;
            screenPos.y = 1.0f - screenPos.y;
        }

        // Centres the point on the viewport middle, so the box test and scaling work about the
        // screen centre. The shift is undone below.
        screenPos.x -= 0.5f;
        screenPos.y -= 0.5f;

        // Apply letterboxing and pillarboxing

        // this could very easily be hardcoded sort of stuff
        // because we lose data about the aspect ratio that the position vector was initialized in...
        float halfWidth = 0.5f;
        float halfHeight = 0.5f;

        float tx = Mathf.Abs(screenPos.x);
        float ty = Mathf.Abs(screenPos.y);
        // A point in front of the camera with both centred coordinates under 0.5 in size stays as
        // it is. Any other point is scaled about the centre so that the larger size becomes 0.5,
        // signs kept. Example: (-1.0, 0.2) becomes (-0.5, 0.1).
        if (screenPos.z > 0.0f && tx < halfWidth && ty < halfHeight)
        {
            // Object within the box, do nothing
        }
        else if (tx > ty) // pillar = 0 out to 0.5 in x
        {
            float scale = halfWidth / tx;
            screenPos.x *= scale;
            screenPos.y *= scale;
        }
        else // letter = 0 out to 0.5 in y
        {
            float scale = halfHeight / ty;
            screenPos.x *= scale;
            screenPos.y *= scale;
        }

        screenPos.x += 0.5f;
        screenPos.y += 0.5f;

        out_screenPos = screenPos;

        return true;
    }

    /// <summary>
    /// results needs at least 8 slots. Indices 0-3 are the min-z face and 4-7 the max-z face.
    /// </summary>
    private void GetBoundingCorners(Vector3 min, Vector3 max, ref Vector3[] results)
    {
        // Front
        results[0] = new Vector3(min.x, min.y, min.z);
        results[1] = new Vector3(max.x, min.y, min.z);
        results[2] = new Vector3(max.x, max.y, min.z);
        results[3] = new Vector3(min.x, max.y, min.z);

        // Back
        results[4] = new Vector3(min.x, min.y, max.z);
        results[5] = new Vector3(max.x, min.y, max.z);
        results[6] = new Vector3(max.x, max.y, max.z);
        results[7] = new Vector3(min.x, max.y, max.z);
    }

    private bool GetBoundingCorners(MeshFilter filter, ref Vector3[] results)
    {
        Mesh mesh = filter.sharedMesh;

        if (mesh != null)
        {
            // Only the two extreme corners are transformed. The eight corners rebuilt from them
            // form a box aligned to world axes, whatever the object's rotation.
            Vector3 min = filter.gameObject.transform.localToWorldMatrix.MultiplyPoint3x4(mesh.bounds.min);
            Vector3 max = filter.gameObject.transform.localToWorldMatrix.MultiplyPoint3x4(mesh.bounds.max);

            GetBoundingCorners(min, max, ref results);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Screen values are in reference units, with the centre measured from the screen middle. With
    /// no mesh filters, the previous values stay.
    /// </summary>
    private void UpdateScreenSpaceObjectBounds()
    {
        MeshFilter[] filters = targetObject.GetComponentsInChildren<MeshFilter>();

        // Make sure this is a valid bounds
        if (filters == null || filters.Length == 0)
        {
            return;
        }

        Vector3 minScreenBounds = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
        Vector3 maxScreenBounds = new Vector3(float.MinValue, float.MinValue, float.MinValue);

        Vector3 minWorldBounds = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
        Vector3 maxWorldBounds = new Vector3(float.MinValue, float.MinValue, float.MinValue);

        foreach (MeshFilter filter in filters)
        {
            // Ignore animated objects like the hitcher and pouncer
            if (IsAnimated(filter.gameObject))
            {
                continue;
            }

            Vector3[] corners = new Vector3[8];
            if (!GetBoundingCorners(filter, ref corners))
            {
                continue;
            }

            foreach (Vector3 corner in corners)
            {
                Vector3 screenPos = Vector3.zero;

                // Try and convert into viewport coordinates
                if (GetScreenPosFromWorldPos(corner, ref screenPos))
                {
                    if (screenPos.x > maxScreenBounds.x) { maxScreenBounds.x = screenPos.x; }
                    if (screenPos.y > maxScreenBounds.y) { maxScreenBounds.y = screenPos.y; }
                    if (screenPos.z > maxScreenBounds.z) { maxScreenBounds.z = screenPos.z; }

                    if (screenPos.x < minScreenBounds.x) { minScreenBounds.x = screenPos.x; }
                    if (screenPos.y < minScreenBounds.y) { minScreenBounds.y = screenPos.y; }
                    if (screenPos.z < minScreenBounds.z) { minScreenBounds.z = screenPos.z; }
                }

                if (corner.x > maxWorldBounds.x) { maxWorldBounds.x = corner.x; }
                if (corner.y > maxWorldBounds.y) { maxWorldBounds.y = corner.y; }
                if (corner.z > maxWorldBounds.z) { maxWorldBounds.z = corner.z; }

                if (corner.x < minWorldBounds.x) { minWorldBounds.x = corner.x; }
                if (corner.y < minWorldBounds.y) { minWorldBounds.y = corner.y; }
                if (corner.z < minWorldBounds.z) { minWorldBounds.z = corner.z; }
            }
        }

        // Scale the world space bounding box to reference coordinates
        float virtualWidth = ReferenceWidth;
        float virtualHeight = ReferenceHeight;

        // Scale the viewport box to pixel size
        Vector3 scale = new Vector3(virtualWidth, virtualHeight, 1.0f);

        maxScreenBounds.Scale(scale);
        minScreenBounds.Scale(scale);

        // Output accumulated values
        targetExtentsScreen = maxScreenBounds - minScreenBounds;
        targetCenterScreen = minScreenBounds + (maxScreenBounds - minScreenBounds) * 0.5f;

        // Example: a box centred at viewport (0.75, 0.5) scales to (768, 384), then shifts to
        // (256, 0).
        targetCenterScreen.x = targetCenterScreen.x - (virtualWidth / 2);
        targetCenterScreen.y = targetCenterScreen.y - (virtualHeight / 2);

        // NOTE:: While the screen bounds might not be zero, the world bounds can be.
        targetExtentsWorld = maxWorldBounds - minWorldBounds;
        // Only half the height is kept, with x and z at zero. The gizmo draws this at the object's
        // position.
        targetCenterWorld = new Vector3(0.0f, targetExtentsWorld.y * 0.5f, 0.0f);
    }

    private void UpdateTarget()
    {
        // If either camera or object doesnt exist, then we cant do anything here
        if (targetObject == null || targetCamera == null)
        {
            return;
        }

        // Update the screen and/or world space bounding boxes
        UpdateScreenSpaceObjectBounds();

        // Force an update on the distance of the camera to the object
        needDistanceUpdate = true;

        // Remove the cached transforms
        subObjects = null;
    }

    /// <summary>
    /// The first sight of an object records its local pose and returns false. Later calls return
    /// true if position, rotation or scale differ from that record, using Unity's tolerant Vector3
    /// ==.
    /// </summary>
    private bool IsAnimated(GameObject obj)
    {
        // Create the sub object list if it doesntt every exist
        if (subObjects == null)
        {
            subObjects = new Dictionary<GameObject, TransformState>();
        }

        // If this GameObject already exists in the list,
        // then the position of the object must be checked.
        TransformState state;
        if (subObjects.TryGetValue(obj, out state))
        {
            if (state.position != obj.transform.localPosition)
            {
                return true;
            }

            if (state.rotation != obj.transform.localEulerAngles)
            {
                return true;
            }

            if (state.scale != obj.transform.localScale)
            {
                return true;
            }
        }
        else
        {
            // Record this object
            TransformState newState = new TransformState();
            newState.position = obj.transform.localPosition;
            newState.rotation = obj.transform.localEulerAngles;
            newState.scale = obj.transform.localScale;

            subObjects.Add(obj, newState);
        }

        // This is not animated
        return false;
    }

    private void UpdateCameraDistance()
    {
        if (targetCamera == null || targetObject == null)
        {
            return;
        }

        // Get the distance offset that needs to happen
        float needDist = FindDistanceDelta();
        needDist *= DistanceScaler;

        float signedDist = needDist;

        // If this is the first time through or the screen space bounds arent fitting,
        // then the object hasnt been fitted yet.
        if (!needDistanceUpdate && ScreenSpaceBoundsFit())
        {
            // Only update the screen-space object cache
        }
        else
        {
            // Change the object
            if (needDist != 0.0f)
            {
                // Example: a delta of 1.2 becomes 3.0 after scaling. At deltaTime 0.02 the goal
                // moves 0.06 units forward.
                Vector3 offset = targetCamera.transform.forward * needDist * Time.deltaTime;
                goalCameraPosition += offset;
            }
        }

        // Update the screen space
        UpdateScreenSpaceObjectBounds();

        if (ScreenSpaceBoundsFit())
        {
            // Get the DistanceDelta, but don't update
            float backDist = FindDistanceDelta();
            backDist *= DistanceScaler;

            // Fitting stops once the bounds fit and the delta's sign has flipped, meaning the
            // target size was crossed. Mathf.Sign(0) returns 1, so a zero delta counts as
            // positive.
            if (Mathf.Sign(signedDist) != Mathf.Sign(backDist))
            {
                needDistanceUpdate = false;
            }
        }
    }

    private void UpdateCameraPosition()
    {
        // Get the normalized distance from the target
        Vector3 distance = base.transform.position - new Vector3(targetCenterScreen.x, targetCenterScreen.y);
        distance.x /= ReferenceWidth;
        distance.y /= ReferenceHeight;
        distance.z = 0.0f;
        distance = -distance;

        // Make sure the distance is far enough to move
        distance *= 30.0f;

        if (distance.magnitude > 10.0f)
        {
            distance.Normalize();
            distance *= 10.0f;
        }

        // The dead zone equals about 3.4 reference units horizontally (0.1 / 30 * 1024).
        if (distance.magnitude < 0.1f)
        {
            distance = Vector3.zero;
        }
        else
        {
            // Get the actual axes
            Vector3 right = targetCamera.transform.right * distance.x * Time.deltaTime * MoveScaler;
            Vector3 up = targetCamera.transform.up * distance.y * Time.deltaTime * MoveScaler;

            // Change the object
            goalCameraPosition += right + up;
        }
    }

    /// <summary>
    /// There are three modes: snap to the goal, a timed interpolation from the start pose, or
    /// easing toward the goal.
    /// </summary>
    private void UpdateCameraTween(bool snapTween)
    {
        float moveMagnitude = 1.0f;

        if (snapTween)
        {
            targetCamera.transform.position = goalCameraPosition;
            targetCamera.transform.eulerAngles = goalCameraRotation;
        }
        else if (transitionTimer > 0.0f)
        {
            // t runs from 0 toward 1. LerpAngle takes the short way across 0/360 on each axis.
            float t = (1.0f - transitionTimer);
            Vector3 position = ((goalCameraPosition - startCameraPosition) * t);
            targetCamera.transform.position = startCameraPosition + position;

            position.x = Mathf.LerpAngle(0.0f, goalCameraRotation.x - startCameraRotation.x, t);
            position.y = Mathf.LerpAngle(0.0f, goalCameraRotation.y - startCameraRotation.y, t);
            position.z = Mathf.LerpAngle(0.0f, goalCameraRotation.z - startCameraRotation.z, t);
            targetCamera.transform.eulerAngles = startCameraRotation + position;

            transitionTimer -= Time.deltaTime * DistanceScaler;
        }
        else
        {
            // Slower at close distance, faster far away
            Vector3 delta = goalCameraPosition - targetCamera.transform.position;
            // Each step covers 20 * deltaTime of the remaining gap, capped at 1 unit. At deltaTime
            // 0.02 that is 40% of the gap, so a 10-unit gap moves 1 unit.
            delta *= Time.deltaTime * 20.0f;

            if (delta.magnitude > moveMagnitude)
            {
                delta = delta.normalized * moveMagnitude;
            }

            targetCamera.transform.position += delta;

            float moveAngle = Time.deltaTime * MoveScaler;
            delta = Vector3.RotateTowards(targetCamera.transform.eulerAngles,
                                          goalCameraRotation, moveAngle, moveAngle * 10.0f);
            Vector3 newAngles = targetCamera.transform.eulerAngles = delta;
            // In easing mode pitch is forced to defaultPitch, so orbit and framing never tilt the
            // camera.
            newAngles.x = defaultPitch;
            targetCamera.transform.eulerAngles = newAngles;
        }
    }

    private float FindDistanceDelta()
    {
        // Make sure the screen area is shrunk so that it fits in the box.
        // This will scale the extents object until it fits the bounds.

        float distanceDelta = 0.0f;

        // Positive values mean the object is larger than the box on that axis.
        float xdist = targetExtentsScreen.x - width;
        float ydist = targetExtentsScreen.y - height;

        // Moving closer requires more than 5 units of slack on both axes. Example: a 500x500 box
        // with 400x300 extents gives 200 / 100 = 2.
        if (xdist < 0.0f && ydist < 0.0f)
        {
            xdist = Mathf.Abs(xdist);
            ydist = Mathf.Abs(ydist);

            if (xdist > BoxThreshold && ydist > BoxThreshold)
            {
                distanceDelta = (xdist > ydist ? xdist : ydist);
            }
        }
        else
        {
            xdist = Mathf.Abs(xdist);
            ydist = Mathf.Abs(ydist);

            distanceDelta = -(xdist > ydist ? xdist : ydist);
        }

        distanceDelta /= 100.0f;

        // Caps a single delta at ±5.
        if (Mathf.Abs(distanceDelta) > BoxThreshold)
        {
            distanceDelta = Mathf.Sign(distanceDelta) * BoxThreshold;
        }

        return distanceDelta;
    }

    private bool ScreenSpaceBoundsFit()
    {
        // Extents exactly equal to the box count as fitting.
        if (targetExtentsScreen.x > width)
        {
            return false;
        }

        if (targetExtentsScreen.y > height)
        {
            return false;
        }

        return true;
    }

    private void OnDrawGizmos()
    {
        // Move to Center of this transform.
        Gizmos.matrix = base.transform.localToWorldMatrix;

        // Draw the center of the screen, in blue
        Gizmos.color = Color.cyan;
        Gizmos.DrawWireCube(new Vector3(0.0f, 0.0f, 0.0f),
                            new Vector3(width, height, 0.0f));

        // Draw a wire cube to show the screen extents, in red
        Gizmos.matrix = Matrix4x4.identity;

        Gizmos.color = Color.red;
        Gizmos.DrawWireCube(new Vector3(targetCenterScreen.x, targetCenterScreen.y, 0.0f),
                            new Vector3(targetExtentsScreen.x, targetExtentsScreen.y, 0.0f));

        // Attempt to draw global bounds
        if (targetObject != null)
        {
            Matrix4x4 m = new Matrix4x4();

            Quaternion rotation = new Quaternion(0.0f, 0.0f, 0.0f, 1.0f);

            rotation.eulerAngles = targetObject.transform.eulerAngles + new Vector3(0.0f, 90.0f, 0.0f);
            m.SetTRS(targetObject.transform.position, rotation, Vector3.one);

            Gizmos.matrix = m;

            Gizmos.color = Color.red;
            Gizmos.DrawWireCube(targetCenterWorld, targetExtentsWorld);
        }
    }
}
