using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Keeps a fixed pool of arrow markers on the road path to the goal. Arrows that are on screen are
/// faded in or out and never moved, so they don't pop.
/// </summary>
public class NavTracker : MonoBehaviour
{
	public class Arrow 
	{
		public bool inUse;
		public GameObject marker;
		public float fade;
		public float targetFade;
	};
	/// <summary>
	/// The pool size is fixed. All arrows are created once in Awake, and only when a graph exists.
	/// </summary>
	const int MaxArrows = 5;
	/// <summary>
	/// An arrow already within this horizontal distance of a new spot is reused instead of placing
	/// another one. It is compared squared, so 20 becomes 400.
	/// </summary>
	const float ARROW_MIN_DISTANCE = 20;
	
	public GameObject arrowMarker;
	public bool checkNewPathEveryFrame;
	public float rerouteThreshold = 0.1f;
	public float markerBias = 0.05f;
	public Material[] alternateArrows;
	
	Arrow[] worldArrows = new Arrow[MaxArrows];
	
	List<NavNode> curPath;
	public Navigator navigator = new Navigator();
	
	NavNode goalNode = null;	// The node we are actually navigating to
	Vector3 goalPos;			// The location we really want to go to
	NavNode nearestNode;		// The node nearest the car along the current path
	
	public GameObject Goal_ {
		set {
			// Passing null clears only the goal. Update then fades everything out.
			if (value) {
				goalPos = value.transform.position;
				// The nearest node is looked up before the height is flattened, so the lookup uses
				// the real height.
				goalNode = navigator.NearestNode(goalPos);
				goalPos.y = 0f;
				
				// Clearing the path forces Update to evaluate a fresh one on its next frame.
				curPath = null;
				nearestNode = null;
			} else {
				goalNode = null;
			}
			
			SetFadeAllArrows(0);
			foreach (Arrow arrow in worldArrows) {
				// Arrows are null when Awake found no graph.
				if (arrow != null)
					arrow.inUse = false;
			}
		}
	}
	
	/// <summary>
	/// Also true when both the nearest node and the goal node are null.
	/// </summary>
	private bool AtGoal {
		get {
			NavNode outer_nearest = navigator.NearestNode( gameObject.transform.position );
			return ( outer_nearest == goalNode );
		}
	}
	
	void Awake()
	{
		// Build a graph of the level
		navigator.BuildGraph(true);	// true is to use routes on the road only
		
		// We're hosed if there's no level ai route data
		if ( navigator.HasGraph ) {
			
			if (!this.arrowMarker) {
				// This fallback prefab is used only when none was assigned.
				this.arrowMarker = Resources.Load( "nav_arrow" ) as GameObject;
			}
			
			for (int i = 0; i < MaxArrows; ++i) {
				worldArrows[i] = new Arrow();
				worldArrows[i].marker = Instantiate(arrowMarker) as GameObject;
				worldArrows[i].marker.name = "arrow_" + (i+1);
			
				// New arrows start fully transparent.
				ForceFade(worldArrows[i], 0);
			}
		}
	}
	
	/// <summary>
	/// Sums the straight segments between consecutive nodes. Nodes at (0,0,0), (3,0,4) and (3,0,10)
	/// give 5 + 6 = 11. A null path gives MaxValue, and a path of 0 or 1 nodes gives 0.
	/// </summary>
	float PathLength(List<NavNode> path)
	{
		if (path == null)
			return float.MaxValue;
		
		float len = 0;
		int pathLen = path.Count;
		for (int i = 1; i < pathLen; ++i) {
			len += (path[i].transform.position - path[i-1].transform.position).magnitude;
		}
		return len;
	}
	
	/// <summary>
	/// Height is ignored because markers are lifted by markerBias.
	/// </summary>
	bool NeedsArrow(Vector3 pos)
	{
		foreach (Arrow arrow in worldArrows) {
			if (!arrow.inUse) continue;
			
			Vector3 arrowPos = arrow.marker.transform.position;
			Vector3 posNoY = pos;
			arrowPos.y = 0;
			posNoY.y = 0;
			float arrowDistNoY = (arrowPos - posNoY).magnitude;
			if (arrowDistNoY < 0.1f) {
				return false;
			}
		}
		
		return true;
	}
	
	/// <summary>
	/// Only the first max nodes are checked, so an arrow further along counts as off the path.
	/// </summary>
	bool IsOnPath(List<NavNode> path, Vector3 pos, int max)
	{
		// We hit max nodes in the submitted path without hitting the node this arrow was on.
		// So, we should be free to use the node then.
		
		int cur = 0;
		foreach (NavNode node in path) {
			Vector3 nodePos = node.transform.position;
			Vector3 posNoY = pos;
			nodePos.y = 0;
			posNoY.y = 0;
			Vector3 diff = nodePos - posNoY;
			float arrowDistNoY = diff.magnitude;
			if (arrowDistNoY < 0.1f) {
				return true;
			}
			
			++cur;
			
			if (cur >= max)
				break;
		}
		
		return false;
	}
	
	/// <summary>
	/// Returns null when every arrow is visible or still needed.
	/// </summary>
	Arrow FindUnusedArrow(List<NavNode> path)
	{
		foreach (Arrow arrow in worldArrows) {
			// Can't find a better choice then one the user is looking at.
			// Otherwise, we'll be popping arrows around which is really distracting.
			if (arrow.marker.renderer.isVisible)
				continue;
			
			// If it isn't on screen, and nobody is using it, then it's perfect for us.
			if (!arrow.inUse) {
				return arrow;
			}
			
			// If the node where this arrow is used is no longer on our path, then we can reassign it
			if (!IsOnPath(path, arrow.marker.transform.position, MaxArrows)) {
				return arrow;
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Returns the nearest arrow within ARROW_MIN_DISTANCE, whether or not it is in use.
	/// </summary>
	Arrow FindArrowThatIsTooClose(Vector3 pos)
	{
		Arrow closestArrow = null;
		float closestDist = float.MaxValue;
		foreach (Arrow arrow in worldArrows) {
			// We already use this node, so we don't have to worry about it
			// We just need to evaluate whether its okay for the caller to use this node.
			Vector3 diff = arrow.marker.transform.position - pos;
			diff.y = 0;
			float distToPosSqr = diff.sqrMagnitude;
			if (closestDist > distToPosSqr && distToPosSqr < (ARROW_MIN_DISTANCE*ARROW_MIN_DISTANCE)) {
				closestDist = distToPosSqr;
				closestArrow = arrow;
			}
		}
		return closestArrow;
	}
	
	Arrow FindVisibleArrow()
	{
		foreach (Arrow arrow in worldArrows) {
			if (arrow.marker.renderer.isVisible) {
				return arrow;
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// The last node gets an arrow only when the goal lies more than 5 units from its node. That
	/// arrow points at goalPos. Otherwise the second-to-last arrow points at goalPos.
	/// </summary>
	void ChangePath( List<NavNode> path )
	{
		int pathLen = path.Count;
		
		// If the end node on the path is really far away from where we actually want to go,
		// then we need an arrow that points to where we really want to go.
		bool customLastArrow = (goalPos - goalNode.transform.position).magnitude > 5.0f;
		
		// i is also advanced inside the loop when coincident nodes are skipped, so the bound is
		// checked again in the body.
		for (int i = 0; i < pathLen; ++i) {
			
			// Already gone past the end of the path
			if (i >= pathLen) break;
			
			// If we aren't able to do a custom node for the last arrow, then we can't have a last arrow
			if (i == (pathLen-1) && !customLastArrow) break;
			
			// We can't just try to find the node allocated for this node,
			// because we might be moving a redundant arrow to let us reload an arrow which is out of visibility.
			Vector3 pos = path[i].transform.position;
			// Height is replaced, not added to, so every marker sits at markerBias.
			pos.y = markerBias;
			
			if ( NeedsArrow(pos) ) {
				// Do we already have an arrow near this pos?  If so, use that one instead of
				// adding another one which would be redundant.
				Arrow arrow = FindArrowThatIsTooClose(pos);
				if (arrow != null) {
					// if it is visible, we shouldn't move it.  Because then we'd see it just popup from nowhere
					if (arrow.marker.renderer.isVisible)
						continue;
				} else {
					// If we don't already have an arrow near this point, we need to find another arrow.
					arrow = FindUnusedArrow(path);
				}

				// If we can't find enough arrows, we'll just stop looping.
				if (arrow == null) {
					break;		// no more arrows
				}
				
				// The arrow snaps to transparent before it moves, so it fades in at the new spot
				// instead of jumping there while opaque.
				ForceFade(arrow, 0);
				arrow.inUse = true;
				arrow.marker.transform.position = pos;
				
				Vector3 nextPos;
				// && binds tighter than ||. With 4 nodes, i == 2 points at the goal unless there
				// is a custom last arrow; in that case i == 3 does.
				if (i == (pathLen - 2) && !customLastArrow || i == (pathLen-1) && customLastArrow) {
					nextPos = goalPos;
				} else { 
					nextPos = path[i+1].transform.position;
				}
				
				Vector3 dif = nextPos - path[i].transform.position;
				dif.y = 0;
				
				// The 0.1 limit is squared, so it means about 0.32 units. Nodes on the same spot
				// are skipped so the heading isn't taken from a zero vector. Those nodes get no
				// arrow of their own.
				while (dif.sqrMagnitude < 0.1f && i + 1 < pathLen) {
					L.LogWarning("Multiple nodes on spot: (" + nextPos.x + ", " + nextPos.z + ")");
					
					i++;
					nextPos = (i + 1 < pathLen) ? path[i+1].transform.position : goalPos;
					
					dif = nextPos - path[i].transform.position;
					dif.y = 0;
				}
				
				// The yaw is measured from +Z and turned by a half turn. For example, dif =
				// (1,0,0) gives 90 + 180 = 270.
				float angle = Mathf.Atan2(dif.x, dif.z) * Mathf.Rad2Deg + 180;
				arrow.marker.transform.eulerAngles = new Vector3(0, angle, 0);
				
				MeshRenderer mesh = arrow.marker.GetComponent<MeshRenderer>();
				if (mesh != null) {
					Texture[] arrows = CommonPrefabsScript.get().navArrows;
					if (arrows != null && arrows.Length > 0) {
						// Reading .material gives this renderer its own material copy, so each
						// arrow can show a different texture.
						mesh.material.mainTexture = arrows[Random.Range(0, arrows.Length)];
					}
				}
				
				// This only sets the target. FadeArrows raises the alpha over the following
				// frames.
				SetFade(arrow, 1);
			}
		}
		
		curPath = path;
	}
	
	void Update()
	{	
		if (goalNode == null) {
			// Disable all arrows
			SetFadeAllArrows( 0 );
			
			// Fade out all the arrows
			FadeArrows();
			return;
		}
		
		// Which node in the network are we currently closest to
		NavNode nearest = navigator.NearestNode( gameObject.transform.position );
		
		// Build a path to our next destination.
		List<NavNode> path = null;
		// Rerouting on a changed nearest node waits until no arrow is on screen, so visible arrows
		// are not rearranged.
		if (checkNewPathEveryFrame || curPath == null ||
		    (nearest != null && nearest != nearestNode && FindVisibleArrow() == null)) {
			path = navigator.Evaluate( nearest, goalNode );
			if (path == null || path.Count == 0) {
				L.LogError("Couldn't find path from NavNode(" + nearest.transform.position + ") to (" + goalNode.transform.position + ")");
			}
		}
		
		// Handle building a new set of arrows.
		if (path != null) {
			// The nearest node is recorded only on frames that evaluated a path.
			nearestNode = nearest;
		
			// Try to see if this new path shouldn't be our new path
			bool shouldChangePath = false;
			// Without per-frame checking, any evaluated path replaces the current one. With it,
			// the path is replaced only when its length ratio leaves 1 ± rerouteThreshold. With a
			// threshold of 0.1, a new path of 85 against an old one of 100 gives 0.85 < 0.9, so it
			// changes.
			if (!checkNewPathEveryFrame) {
				shouldChangePath = true;
			} else if (curPath == null) {
				shouldChangePath = true;
			} else {
				// Compare length ratios
				float ratio =  PathLength(path) / PathLength(curPath);
				if (ratio < (1.0f-rerouteThreshold) || ratio > (1.0f+rerouteThreshold))
					shouldChangePath = true;
			}
			
			if (shouldChangePath)
				ChangePath( path );
		}

		// Fade out the arrows
		FadeArrows();
	}
	
	void SetFadeAllArrows( float f )
	{
		foreach (Arrow arrow in worldArrows) {
			SetFade_ImmediateIfInvisible(arrow, f);
		}
	}
	
	/// <summary>
	/// Sets only the target. The alpha follows through FadeArrows.
	/// </summary>
	static void SetFade(Arrow a, float f)
	{
		a.targetFade = f;
	}
	
	/// <summary>
	/// Sets the alpha immediately. The fade value is stored only when a MeshRenderer exists.
	/// </summary>
	static void ForceFade(Arrow a, float f)
	{
		a.targetFade = f;
		MeshRenderer mr = a.marker.GetComponent<MeshRenderer>();
		if (mr != null) {
			a.fade = f;
			Color c = Color.white;
			c.a = f;
			mr.material.SetColor( "_Color", c );
		}
	}
	
	/// <summary>
	/// Arrows on screen keep their current alpha and reach the target gradually. Off-screen ones
	/// jump straight to it.
	/// </summary>
	static void SetFade_ImmediateIfInvisible(Arrow a, float f)
	{
		if (a == null) return;	// still initializing

		// Sometimes we want to just turn off the damn trail arrow, even if we were
		// viewing it at the moment.  For example, if we lost it, and we immediately
		// get a new one.
		
		a.targetFade = f;
		
		// We can't pop arrows in
		if (a.fade == f)
			return;
		
		// Trigger a hard fade if we aren't visible
		MeshRenderer mr = a.marker.GetComponent<MeshRenderer>();
		if (mr != null && !mr.isVisible) {
			a.fade = f;
			Color c = Color.white;
			c.a = f;
			mr.material.SetColor( "_Color", c );
		}
	}
	
	/// <summary>
	/// Fades at 2 per second, so a full fade takes 0.5 s. Only a target of exactly 1 fades in.
	/// Unused arrows fade out whatever their target is.
	/// </summary>
	void FadeArrows()
	{
		// Its actually a fade "speed"
		const float FADE_MODIFIER = 2;
		
		foreach (Arrow arrow in worldArrows) {
			// Return if no arrow
			if (arrow == null) continue;
			
			// Fade in or out the arrow
			float target = arrow.targetFade;
			bool fadeChanged = false;
			Color c = new Color();
			if (target == 1 && arrow.fade < 1) {
				arrow.fade += Time.deltaTime * FADE_MODIFIER;
				if (arrow.fade > 1) arrow.fade = 1;
				
				c = Color.white; c.a = arrow.fade;
				fadeChanged = true;
			} else if ((target == 0 && arrow.fade > 0) || !arrow.inUse) {
	
				arrow.fade -= Time.deltaTime * FADE_MODIFIER;
				if (arrow.fade < 0) arrow.fade = 0;
				
				c = Color.white; c.a = arrow.fade;
				fadeChanged = true;
			}
			
			// ...try to find our mesh
			if (fadeChanged) {
				MeshRenderer mr = arrow.marker.GetComponent<MeshRenderer>();
				if (mr != null) {
					mr.material.SetColor( "_Color", c );
				}
			}
		}
	}
}
