using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Walks the character to a goal position along the level's nav graph: from the node nearest to
/// it, node by node, to the node nearest the goal, then to the goal itself. Without a graph it
/// walks straight at the goal. Done once the goal is reached, or while no goal is set.
/// </summary>
public class BehNavigate : BehWalk
{
	/// <summary>
	/// A point of the path counts as reached within this flat distance.
	/// </summary>
	private const float ARRIVE_DISTANCE = 1.5f;

	private List<Vector3> m_path;
	private int m_pathIndex;

	/// <summary>
	/// Plans a new path at once and drops the old one.
	/// </summary>
	public void SetGoalPosition(Vector3 goal)
	{
		m_path = new List<Vector3>();
		m_pathIndex = 0;

		Navigator navigator = GameManagerScript.get().Navigator;
		if (navigator != null && navigator.HasGraph)
		{
			NavNode startNode = navigator.NearestNode(transform.position);
			NavNode endNode = navigator.NearestNode(goal);
			List<NavNode> nodes = navigator.Evaluate(startNode, endNode);
			if (nodes != null)
			{
				foreach (NavNode node in nodes)
				{
					m_path.Add(node.transform.position);
				}
			}
		}
		m_path.Add(goal);

		// Nodes the character is already past are skipped: a node is dropped while the point
		// after it is nearer to the character than to that node.
		while (m_path.Count >= 2 && FlatDistance(transform.position, m_path[1]) < FlatDistance(m_path[0], m_path[1]))
		{
			m_path.RemoveAt(0);
		}

		// Likewise the last node is dropped when going there would overshoot the goal.
		int count = m_path.Count;
		if (count >= 3 && FlatDistance(m_path[count - 3], m_path[count - 1]) < FlatDistance(m_path[count - 3], m_path[count - 2]))
		{
			m_path.RemoveAt(count - 2);
		}
	}

	new public void Update()
	{
		Vector3 walkDir = Vector3.zero;
		while (m_path != null && m_pathIndex < m_path.Count)
		{
			Vector3 toPoint = m_path[m_pathIndex] - transform.position;
			toPoint.y = 0.0f;
			if (toPoint.magnitude >= ARRIVE_DISTANCE)
			{
				walkDir = toPoint.normalized;
				break;
			}
			++m_pathIndex;
		}

		WalkDir = walkDir;
		TurnDir = Vector3.zero;

		base.Update();
	}

	public override bool isDone()
	{
		return m_path == null || m_pathIndex >= m_path.Count;
	}

	private static float FlatDistance(Vector3 a, Vector3 b)
	{
		a.y = 0.0f;
		b.y = 0.0f;
		return (a - b).magnitude;
	}
}
