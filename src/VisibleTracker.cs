/*
 * Records when the renderer last became visible and when it last became invisible. IsVisible is
 * true while the latest visible time is not older than the latest invisible time.
 */
using UnityEngine;

// Add to any gameObject with a renderer to track visibility.

public class VisibleTracker : MonoBehaviour {
	[System.NonSerialized]
	public float visibleTime;

	/// <summary>
	/// Starting at 0.01 makes IsVisible false when Start finds the renderer hidden, since
	/// visibleTime then stays 0.
	/// </summary>
	[System.NonSerialized]
	public float invisibleTime = 0.01f;

	private void Start() {
		Renderer r = GetComponent<Renderer>();
		// Without a renderer, the object counts as visible from Start on.
		if (r == null || r.isVisible) {
			visibleTime = Time.time;
		}
	}

	private void OnBecameVisible() {
		visibleTime = Time.time;
	}

	private void OnBecameInvisible() {
		invisibleTime = Time.time;
	}

	public bool IsVisible {
		get { return visibleTime >= invisibleTime; }
	}
}
