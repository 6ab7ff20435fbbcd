/*
 * Caches the GameObject, Rigidbody, Transform and Collider in Awake. Properties of the same names
 * return these cached fields instead of the inherited accessors.
 */
using UnityEngine;

public class MB : MonoBehaviour
{
	private GameObject m_gameObject;
	private Rigidbody m_rigidBody;
	private Transform m_transform;
	private Collider m_collider;

	public GameObject gameObject { get { return m_gameObject; } }
	public Rigidbody rigidbody { get { return m_rigidBody; } }
	public Transform transform { get { return m_transform; } }
	public Collider collider { get { return m_collider; } }

	/// <summary>
	/// Until Awake runs, every property returns null.
	/// </summary>
	public void Awake()
	{
		m_gameObject = base.gameObject;
		m_rigidBody = base.rigidbody;
		m_transform = base.transform;
		m_collider = base.collider;
	}
}
