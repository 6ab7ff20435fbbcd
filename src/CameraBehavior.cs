using UnityEngine;

/// <summary>
/// A camera pose that the game camera can move to. CameraBase.SwitchToCamera puts one on an object
/// of its own, calls OnCreate, and blends the game camera to that object's transform, which the
/// behaviour keeps up to date.
/// </summary>
public class CameraBehavior : MonoBehaviour
{
	/// <summary>
	/// What a behaviour starts from. transitionTime is how long the game camera takes to blend to
	/// it.
	/// </summary>
	public class Init
	{
		public GameObject	target;
		public Vector3		position;
		public Quaternion	rotation = Quaternion.identity;
		public float		transitionTime;
	}

	protected GameObject	target;

	/// <summary>
	/// Keeps the target and takes the given pose.
	/// </summary>
	public virtual void OnCreate(Init init)
	{
		target = init.target;
		transform.position = init.position;
		transform.rotation = init.rotation;
	}
}
