/*
 * Base for collectable pickups. Awake attaches a trigger-sphere child at twice its scale on the
 * player-triggerable layer, through which PickupTriggerScript calls the subclass's OnPickedUp.
 * With tunables and a rigidbody, the mesh grows from zero to full size over scaleTime while the
 * pickup stays physical. Once it rests for isStationaryTime, or passes maxRigidBodyTime after
 * spawning, its rigidbody is removed and its collider becomes a trigger. Without tunables it skips
 * scaling and goes static in Start.
 */
using System;
using UnityEngine;

public class PickupBaseScript : MonoBehaviour {
	/// <summary>
	/// Shared by all pickups; while it is on, every Update destroys that pickup's renderer.
	/// </summary>
	private static DebugOptionBool s_debugDestroyMeshes = new DebugOptionBool("Pickups/Destroy Meshes", false);

	[NonSerialized] public PickupTunables tunables;
	[NonSerialized] public PickupTunableData tunableData;

	float startTime = 0.0f;
	public float StartTime {
		get { return startTime; }
	}

	Vector3 lastMovePosition;
	Quaternion lastMoveRotation;
	float lastMoveTime = 0.0f;
	GameObject trigger;
	Renderer childRenderer;
	bool scaleDone = false;

	public virtual void OnPickedUp() {
		// interface
	}

	/// <summary>
	/// Awake resets the flag, so this only takes effect when called after Awake.
	/// </summary>
	public void SetNoScaling() {
		scaleDone = true;
	}

	void Awake() {
		startTime = Time.time;
		CreateTrigger();
		childRenderer = gameObject.GetComponentInChildren<Renderer>();
		scaleDone = false;
	}

	void CreateTrigger() {
		PickupTriggerScript childTrigger = GetComponentInChildren<PickupTriggerScript>();

		if (childTrigger == null) {
			// create a new trigger
			trigger = new GameObject("Trigger");
			trigger.AddComponent<PickupTriggerScript>();
		}
		else {
			trigger = childTrigger.gameObject;
		}

		trigger.transform.parent = gameObject.transform;
		trigger.transform.localPosition = Vector3.zero;

		const int kTriggerScale = 2;
		// Doubles whatever scale the trigger already has, so a new trigger goes from 1 to 2
		// relative to the pickup.
		trigger.transform.localScale *= kTriggerScale;

		trigger.layer = (int) LayerEnum.ELayer.PlayerTriggerable;

		SphereCollider sphereCollider = trigger.GetComponent<SphereCollider>();

		if (sphereCollider == null) {
			sphereCollider = trigger.AddComponent<SphereCollider>();
		}

		sphereCollider.isTrigger = true;
	}

	void Start() {
		// The tunables are NonSerialized, so code must assign them before Start for the pickup to
		// stay physical.
		if (tunables != null && rigidbody != null) {
			rigidbody.drag = tunables.drag;
			rigidbody.angularDrag = tunables.angularDrag;
			lastMoveTime = Time.time;
			lastMovePosition = rigidbody.position;
			lastMoveRotation = rigidbody.rotation;
		}
		else {
			scaleDone = true;

			if (rigidbody != null) {
				Destroy(rigidbody);
			}

			collider.isTrigger = true;
		}
	}

	void ScaleObject() {
		if (scaleDone)
			return;

		float elapsedTime = Time.time - startTime;
		// With scaleTime 0.5, an elapsed time of 0.25 gives scale 0.5. At 0.5 or later the literal
		// 1.0 is used, so the exact equality check below reliably ends scaling.
		float scale = (elapsedTime < tunables.scaleTime) ? elapsedTime / tunables.scaleTime : 1.0f;
		childRenderer.transform.localScale = Vector3.one * scale;

		if (scale == 1.0f) {
			scaleDone = true;
		}
	}

	public void Update() {
		if (s_debugDestroyMeshes) {
			Destroy(renderer);
		}
	}

	void FixedUpdate() {
		ScaleObject();

		if (rigidbody != null) {
			float newPositionSqrMag = (rigidbody.position - lastMovePosition).sqrMagnitude;
			// Squared distances avoid a square root. For rotation, a dot of 1 means no change, so
			// with isStationaryRotation 0.01 any dot below 0.99 counts as moved.
			float minPositionSqrMag = tunables.isStationaryDistance * tunables.isStationaryDistance;
			float minRotationDot = 1.0f - tunables.isStationaryRotation;
			float newRotationDot = Quaternion.Dot(rigidbody.rotation, lastMoveRotation);
			bool moved = (newPositionSqrMag >= minPositionSqrMag) || (newRotationDot < minRotationDot);

			if (moved) {
				lastMoveTime = Time.time;
				lastMovePosition = rigidbody.position;
				lastMoveRotation = rigidbody.rotation;
			}
			else if ((lastMoveTime + tunables.isStationaryTime < Time.time) || (Time.time > startTime + tunables.maxRigidBodyTime)) {
				collider.isTrigger = true;
				Destroy(rigidbody);
			}
		}
	}

	void OnDestroy() {
		Destroy(trigger);
	}
}
