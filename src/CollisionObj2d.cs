using UnityEngine;

public class CollisionObj2d : MonoBehaviour
{
	public enum EType
	{
		SOLID,
		ENEMY,
	};

	/// <summary>
	/// Half extents; the full box is twice each value.
	/// </summary>
	public float m_halfWidth;
	public float m_halfHeight;

	// Use this for initialization
	void Start ()
	{
	}
}
