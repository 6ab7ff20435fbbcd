/*
 * Drives a smashable car that spawns on a navigation route out of the camera's view near the
 * player. It accelerates from node to node and plans a fresh route from its nearest node when it
 * reaches the end. A first collision knocks it off its route, or removes it if it was never
 * rendered. After a short invulnerable delay, a later hit by the player calls OnHit with the car's
 * last velocity. It despawns once far from the player, at a tighter radius after a hit, and a
 * static count tracks live instances.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MovingSmashable : SmashableScript
{
    public static DebugOptionBool Enable = new DebugOptionBool("Fodder/Enabled", true);
    public static DebugOption InvulnerableDelay = new DebugOption("Fodder/Invulnerable Delay", 0.5f, 0f, 2f);
    public static DebugOption TurnRate = new DebugOption("Fodder/Turn Rate", 180f, 90f, 270f);
    public static DebugOption SpawnRadius = new DebugOption("Fodder/Spawn Radius", 50f, 20f, 100f);
    public static DebugOption SpawnForwardOffset = new DebugOption("Fodder/Spawn Forward Offset", 30f, 0f, 100f);
    public static DebugOption DespawnRadius = new DebugOption("Fodder/Despawn Radius", 120f, 50f, 150f);
    public static DebugOption PostHitDespawnRadius = new DebugOption("Fodder/Post-Hit Despawn Radius", 50f, 10f, 100f);
    public static DebugOption RoadSideOffset = new DebugOption("Fodder/Road Side Offset", 4f, 0f, 10f);
    public static DebugOption MaxSmashables = new DebugOption("Fodder/Max Fodder", 10f, 1f, 20f);

    /// <summary>
    /// Incremented in Awake and decremented in OnDestroy, so it counts instances that haven't been
    /// destroyed yet.
    /// </summary>
    public static int InstanceCount { get { return instanceCount; } }
    /// <summary>
    /// The option is stored as a float and truncated, so 10.7 gives 10.
    /// </summary>
    public static int MaxSpawns { get { return (int)MaxSmashables.Get(); } }
    /// <summary>
    /// True before the first hit and during the delay after it, so only the player's later contacts
    /// reach OnHit, once the timer runs out.
    /// </summary>
    public bool IsInvulnerable {
        get {
            if (!wasHit) { return true; }
            if (invulnerableTimer > 0f) { return true; }
            return false;
        }
    }

    /// <summary>
    /// Tests the collider's world bounds against the camera's frustum planes; false when the camera
    /// or collider is missing.
    /// </summary>
    private bool IsVisible {
        get {
            Camera camera = GameManagerScript.get().Camera;
            if (camera == null) { return false; }
            Plane[] cameraFrustum = GeometryUtility.CalculateFrustumPlanes(camera);
            if (cameraFrustum == null) { return false; }
            Collider selfCollider = gameObject.GetComponent<Collider>();
            if (selfCollider == null) { return false; }
            return GeometryUtility.TestPlanesAABB(cameraFrustum, selfCollider.bounds);
        }
    }

    public float acceleration = 30f;
    public float maxSpeed = 20f;
    /// <summary>
    /// Index in route of the node last reached; routeGoal stays one ahead while driving.
    /// </summary>
    private int routePosition = -1;
    private int routeGoal = -1;
    private List<NavNode> route;
    private float goalAngle;
    private bool wasHit;
    private bool wasSeen;
    private float invulnerableTimer;

    private static int instanceCount;

    public override void Awake()
    {
        instanceCount++;
    }

    public override void Start()
    {
        // Destroy takes effect later in the frame, so the constraints below are still applied.
        if(!FindRoute(false)) {
            Destroy(gameObject);
        }
        if(gameObject.rigidbody != null) {
            // Locking Y movement and X/Z rotation keeps the car flat, so it turns only by yaw.
            gameObject.rigidbody.constraints = RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
        }
    }

    private void Update()
    {
        if(GameManagerScript.get().IsPaused) { return; }
        UpdatePosition();
        UpdateOrientation(false);
        UpdateInvulnerableTimer();
        UpdateDespawn();
    }

    /// <summary>
    /// Offsets the goal node along the car's own right axis, so the target shifts as the car turns
    /// and keeps it beside the node line; the default offset is 4.
    /// </summary>
    private Vector3 GoalPosition
    {
        get
        {
            Vector3 result = route[routeGoal].transform.position;
            result += transform.right * (float)RoadSideOffset;
            return result;
        }
    }
    private void UpdateDespawn()
    {
        GameObject player = GameManagerScript.get().player;
        if (player != null) {
            Vector3 distance = player.transform.position - transform.position;
            float radius = (float)DespawnRadius;
            // After a hit, the radius drops from 120 to 50 by default.
            if (wasHit) { radius = (float)PostHitDespawnRadius;  }
            if (distance.magnitude > radius) {
                DestroyObject(gameObject);
            }
        }
    }

    private void UpdatePosition()
    {
        if (wasHit) { return; }
        if (route == null) { return; }
        if (rigidbody == null) { return; }
        if (routeGoal >= route.Count) { return; }
        if (routePosition >= route.Count) { return; }

        Vector3 distance = GoalPosition - transform.position;

        // Force is added only while below maxSpeed, so the speed limit is soft and can be briefly
        // overshot.
        if (rigidbody.velocity.magnitude < maxSpeed)
        {
            rigidbody.AddForce(transform.forward * acceleration);
        }

        distance = GoalPosition - gameObject.transform.position;
        float distanceMag = distance.magnitude;
        // With maxSpeed 20, a node counts as reached within 10 units. Passing the last node makes
        // FindRoute(true) plan on from the nearest node.
        if (distanceMag < maxSpeed * 0.5f)
        {
            routePosition++;
            routeGoal++;
            if (routeGoal >= route.Count)
            {
                FindRoute(true);
            }
        }
    }

    private void UpdateOrientation(bool immediate)
    {
        if (wasHit) { return; }
        if (route == null) { return; }
        if (routeGoal >= route.Count) { return; }
        if (routePosition >= route.Count) { return; }

        Vector3 direction = GoalPosition - transform.position;
        direction.Normalize();

        // Atan2 of x over z gives the yaw with +z as 0 degrees, matching Unity's Y rotation.
        goalAngle = Mathf.Atan2(direction.x, direction.z) * Mathf.Rad2Deg;

        float lerpAngle = goalAngle;
        if (!immediate)
        {
            // Moves toward the goal by at most TurnRate degrees per second, then applies 80% of
            // that step: at 180 degrees per second and 60 fps, the 3 degree step becomes 2.4.
            float newAngle = Mathf.MoveTowardsAngle(transform.eulerAngles.y, goalAngle, (float)TurnRate * Time.deltaTime);
            float angleDifference = Mathf.DeltaAngle(transform.eulerAngles.y, newAngle) * 0.8f;
            lerpAngle = transform.eulerAngles.y + angleDifference;
        }

        // Pitch and roll are forced to zero.
        transform.eulerAngles = new Vector3(0f, lerpAngle, 0f);
    }

    private void UpdateInvulnerableTimer()
    {
        if (wasHit && invulnerableTimer > 0f) {
            invulnerableTimer -= Time.deltaTime;
            // Clamped so that IsInvulnerable turns false exactly at zero.
            if (invulnerableTimer < 0f) { invulnerableTimer = 0f; }
        }
    }
    
    private void OnDestroy()
    {
        instanceCount--;
    }
    
    public override void OnCollisionEnter(Collision collision)
    {
        OnCollide(collision.gameObject);
    }

    public override void OnTriggerEnter(Collider collider)
    {
        // A zombie touching the trigger counts as a collision, and a walker among them is killed.
        ZombieBase zombie = collider.GetComponent<ZombieBase>();
        if (zombie != null) {
            OnCollide(collider.gameObject);
            ZombieWalker zombieWalker = zombie as ZombieWalker;
            if (zombieWalker != null) {
                zombieWalker.OnKilled(null);
            }
        }
    }

    private void OnCollide(GameObject other)
    {
        // On the first contact with anything, a car whose renderer never became visible is removed
        // instead of knocked loose.
        if(!wasHit) {
            if (!wasSeen) {
                Destroy(gameObject);
            } else {
                wasHit = true;
                invulnerableTimer = (float)InvulnerableDelay;
            }
        } else {
            // Once hit, only the player's contacts matter.
            if (other != GameManagerScript.get().player) {
                return;
            }
            if (!IsInvulnerable) {
                CarControl carControl = GameManagerScript.get().carControl;
                Vector3 lastVelocity = carControl.m_lastVelocity;
                OnHit(other, lastVelocity);
            }
        }
    }

    public override void OnBecameVisible()
    {
        wasSeen = true;
    }

    public override void OnBecameInvisible()
    {
    }

    /// <summary>
    /// The checks return false without changing the route when any needed scene object is missing;
    /// Start destroys the car on false.
    /// </summary>
    private bool FindRoute(bool hadRoute)
    {
        Navigator navigator = GameManagerScript.get().Navigator;
        if (navigator == null) { return false; }
        GameObject player = GameManagerScript.get().player;
        if (player == null) { return false; }
        if (gameObject.rigidbody == null) { return false; }
        Camera camera = GameManagerScript.get().Camera;
        if (camera == null) { return false; }
        Plane[] cameraFrustum = GeometryUtility.CalculateFrustumPlanes(camera);
        if (cameraFrustum == null) { return false; }
        Collider selfCollider = gameObject.GetComponent<Collider>();
        if (selfCollider == null) { return false; }
        // A box the size of the car's collider, moved to each candidate node to test whether
        // spawning there would be on camera.
        Bounds navPointBounds = new Bounds(Vector3.zero, selfCollider.bounds.size);
        Vector3 refPoint = player.transform.position;
        refPoint += player.transform.forward * (float)SpawnForwardOffset;

        int numNodes = navigator.GetNumNodes();
        NavNode startNode = null;
        if (hadRoute) {
            startNode = navigator.NearestNode(transform.position);
        } else {
            // Makes up to 100 tries at random nodes. The first 50 must lie within SpawnRadius of a
            // point SpawnForwardOffset ahead of the player, while later ones may be anywhere. Each
            // accepted node must allow smashable cars and lie outside the camera view. If every
            // try fails, the last node drawn is used.
            for (int i = 100; i > 0; i--) {
                startNode = navigator.GetNode(UnityEngine.Random.Range(0, numNodes - 1));
                if (i > 50) {
                    float startDistFromPlayer = (startNode.transform.position - refPoint).magnitude;
                    if (startDistFromPlayer > (float)SpawnRadius) { continue; }
                }
                if (!startNode.allowSmashableCars) { continue; }
                navPointBounds.center = startNode.transform.position;
                if (!GeometryUtility.TestPlanesAABB(cameraFrustum, navPointBounds)) {
                    break;
                }
            }
        }

        NavNode endNode = startNode;
        // Makes up to 101 random draws for an end node that allows smashable cars; the last draw
        // is kept even if none qualifies.
        for (int i = 100; i >= 0; --i) {
            endNode = navigator.GetNode(UnityEngine.Random.Range(0, numNodes - 1));
            if (endNode.allowSmashableCars) { break; }
        }
        // Distance is the edge cost, so any node that disallows smashable cars costs int.MaxValue.
        route = navigator.Evaluate(startNode, endNode, Distance);
        routePosition = 0;
        // The route starts at node 0, heading toward node 1.
        routeGoal = 1;
        if (!hadRoute) {
            // A new spawn is moved onto the start node and turned at once to face the next node; a
            // rerouting car keeps its place and heading.
            transform.position = route[0].transform.position;
            UpdateOrientation(true);
        }
        return true;
    }

    private int Distance(NavNode start, NavNode end)
    {
        if (start == null) { return int.MaxValue; }
        if (end == null) { return int.MaxValue; }
        if (!start.allowSmashableCars) { return int.MaxValue; }
        if (!end.allowSmashableCars) { return int.MaxValue; }
        // Straight-line distance truncated to whole units, so 12.9 becomes 12.
        return (int)(end.transform.position - start.transform.position).magnitude;
    }

    /// <summary>
    /// Draws the current route as white lines between consecutive nodes in the editor.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (route == null) { return; }
        for (int i = 0; i != route.Count - 1; ++i)
        {
            Gizmos.color = Color.white;
            Gizmos.DrawLine(route[i].transform.position, route[i + 1].transform.position);
        }
    }
}
