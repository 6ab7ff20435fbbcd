using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Graph of the scene's NavNodes, linked by distance, with shortest-path search between nodes.
/// Nothing is found until BuildGraph runs, and the graph does not follow nodes added later.
/// </summary>
public class Navigator
{
	/// <summary>
	/// Cost of the link from one node to the next. Costs are summed as long, so int.MaxValue marks
	/// a link that is taken only when no other route exists.
	/// </summary>
	public delegate int CostFunction(NavNode from, NavNode to);

	/// <summary>
	/// A node links to every node within this multiple of the distance to its own nearest
	/// neighbour. On an even grid 1.25 takes the four neighbours and leaves out the diagonals,
	/// which are 1.41 away.
	/// </summary>
	private const float LINK_DISTANCE_SCALE = 1.25f;

	/// <summary>
	/// Colliders on the NavBlocker layer cut the links that cross them when the graph is built for
	/// roads only.
	/// </summary>
	private const int NAV_BLOCKER_MASK = 1 << (int)LayerEnum.ELayer.NavBlocker;

	private List<NavNode>			m_nodes = new List<NavNode>();
	private Dictionary<NavNode, int>	m_indices = new Dictionary<NavNode, int>();
	private Vector3[]				m_positions = new Vector3[0];
	private List<int>[]				m_links = new List<int>[0];

	/// <summary>
	/// True once BuildGraph has found at least one node.
	/// </summary>
	public bool HasGraph
	{
		get { return m_nodes.Count > 0; }
	}

	public void BuildGraph()
	{
		BuildGraph(false);
	}

	/// <summary>
	/// Collects the active NavNodes and links each to the nodes near it. With roadOnly, links that
	/// cross a NavBlocker are left out. Parts that end up apart are then joined through their
	/// closest pair of nodes, so every node can reach every other.
	/// </summary>
	public void BuildGraph(bool roadOnly)
	{
		m_nodes.Clear();
		m_indices.Clear();

		Object[] found = Object.FindObjectsOfType(typeof(NavNode));
		foreach (Object o in found)
		{
			NavNode node = o as NavNode;
			if (node && !m_indices.ContainsKey(node))
			{
				m_indices[node] = m_nodes.Count;
				m_nodes.Add(node);
			}
		}

		int count = m_nodes.Count;
		m_positions = new Vector3[count];
		m_links = new List<int>[count];
		for (int i = 0; i < count; ++i)
		{
			m_positions[i] = m_nodes[i].transform.position;
			m_links[i] = new List<int>();
		}

		if (count == 0)
		{
			L.LogWarning("Navigator: no NavNodes in the level, no graph built");
			return;
		}

		float[] nearestDist = new float[count];
		for (int i = 0; i < count; ++i)
		{
			nearestDist[i] = float.MaxValue;
			for (int j = 0; j < count; ++j)
			{
				if (i == j)
					continue;
				float dist = (m_positions[j] - m_positions[i]).magnitude;
				if (dist < nearestDist[i])
				{
					nearestDist[i] = dist;
				}
			}
		}

		for (int i = 0; i < count; ++i)
		{
			for (int j = i + 1; j < count; ++j)
			{
				float dist = (m_positions[j] - m_positions[i]).magnitude;
				// Either end being close enough is enough, so a node in a sparse stretch still
				// links to a node that sits in a dense one.
				if (dist > nearestDist[i] * LINK_DISTANCE_SCALE && dist > nearestDist[j] * LINK_DISTANCE_SCALE)
					continue;
				if (roadOnly && IsBlocked(m_positions[i], m_positions[j]))
					continue;
				Link(i, j);
			}
		}

		JoinSeparateParts();
	}

	private bool IsBlocked(Vector3 from, Vector3 to)
	{
		Vector3 dir = to - from;
		float dist = dir.magnitude;
		if (dist <= 0.0f)
			return false;
		RaycastHit[] hits = Physics.RaycastAll(from, dir / dist, dist, NAV_BLOCKER_MASK);
		return hits != null && hits.Length > 0;
	}

	private void Link(int a, int b)
	{
		if (!m_links[a].Contains(b))
		{
			m_links[a].Add(b);
			m_links[b].Add(a);
		}
	}

	/// <summary>
	/// Joins the part that holds node 0 to the nearest other part, one link at a time, until a
	/// single part is left. Those joins ignore NavBlockers: a route through one beats no route.
	/// </summary>
	private void JoinSeparateParts()
	{
		int count = m_nodes.Count;
		bool[] joined = new bool[count];
		Queue<int> open = new Queue<int>();
		joined[0] = true;
		open.Enqueue(0);
		int numJoined = 0;

		while (true)
		{
			while (open.Count > 0)
			{
				int cur = open.Dequeue();
				++numJoined;
				foreach (int next in m_links[cur])
				{
					if (!joined[next])
					{
						joined[next] = true;
						open.Enqueue(next);
					}
				}
			}

			if (numJoined == count)
				break;

			int bestFrom = -1;
			int bestTo = -1;
			float bestDistSqr = float.MaxValue;
			for (int i = 0; i < count; ++i)
			{
				if (!joined[i])
					continue;
				for (int j = 0; j < count; ++j)
				{
					if (joined[j])
						continue;
					float distSqr = (m_positions[j] - m_positions[i]).sqrMagnitude;
					if (distSqr < bestDistSqr)
					{
						bestDistSqr = distSqr;
						bestFrom = i;
						bestTo = j;
					}
				}
			}

			Link(bestFrom, bestTo);
			joined[bestTo] = true;
			open.Enqueue(bestTo);
		}
	}

	public int GetNumNodes()
	{
		return m_nodes.Count;
	}

	/// <summary>
	/// Null for an index outside 0 .. GetNumNodes() - 1.
	/// </summary>
	public NavNode GetNode(int index)
	{
		if (index < 0 || index >= m_nodes.Count)
			return null;
		return m_nodes[index];
	}

	/// <summary>
	/// Nearest node in full 3D distance. Null without a graph.
	/// </summary>
	public NavNode NearestNode(Vector3 pos)
	{
		int best = -1;
		float bestDistSqr = float.MaxValue;
		for (int i = 0; i < m_positions.Length; ++i)
		{
			float distSqr = (m_positions[i] - pos).sqrMagnitude;
			if (distSqr < bestDistSqr)
			{
				bestDistSqr = distSqr;
				best = i;
			}
		}
		return best >= 0 ? m_nodes[best] : null;
	}

	/// <summary>
	/// Farthest node in full 3D distance. Null without a graph.
	/// </summary>
	public NavNode FarthestNode(Vector3 pos)
	{
		int best = -1;
		float bestDistSqr = -1.0f;
		for (int i = 0; i < m_positions.Length; ++i)
		{
			float distSqr = (m_positions[i] - pos).sqrMagnitude;
			if (distSqr > bestDistSqr)
			{
				bestDistSqr = distSqr;
				best = i;
			}
		}
		return best >= 0 ? m_nodes[best] : null;
	}

	/// <summary>
	/// The point of the node map nearest to pos, but at least minDistance from it, measured flat.
	/// With alongLinks every point on a link counts, otherwise only the nodes. When nothing lies
	/// that far out, the farthest point found is used. Without a graph pos comes back.
	/// </summary>
	public Vector3 NearestPosOnNodeMap(Vector3 pos, float minDistance, bool alongLinks)
	{
		Vector3 best = pos;
		float bestDist = float.MaxValue;
		Vector3 farthest = pos;
		float farthestDist = -1.0f;

		for (int i = 0; i < m_positions.Length; ++i)
		{
			float dist = FlatDistance(m_positions[i], pos);
			ConsiderPos(m_positions[i], dist, minDistance, ref best, ref bestDist, ref farthest, ref farthestDist);

			if (!alongLinks)
				continue;

			foreach (int j in m_links[i])
			{
				// Each link is looked at once, from its lower end.
				if (j < i)
					continue;

				Vector3 a = m_positions[i];
				Vector3 b = m_positions[j];
				float dx = b.x - a.x;
				float dz = b.z - a.z;
				float lenSqr = dx * dx + dz * dz;
				if (lenSqr <= 0.0f)
					continue;

				// Closest point on the link, flat.
				float t = Mathf.Clamp01(((pos.x - a.x) * dx + (pos.z - a.z) * dz) / lenSqr);
				Vector3 closest = Vector3.Lerp(a, b, t);
				float closestDist = FlatDistance(closest, pos);
				if (closestDist >= minDistance)
				{
					ConsiderPos(closest, closestDist, minDistance, ref best, ref bestDist, ref farthest, ref farthestDist);
					continue;
				}

				// The closest point is too near, so the nearest allowed points are where the link
				// crosses the circle of radius minDistance around pos.
				float ax = a.x - pos.x;
				float az = a.z - pos.z;
				float qb = 2.0f * (ax * dx + az * dz);
				float qc = ax * ax + az * az - minDistance * minDistance;
				float disc = qb * qb - 4.0f * lenSqr * qc;
				if (disc < 0.0f)
					continue;
				float root = Mathf.Sqrt(disc);
				float t0 = (-qb - root) / (2.0f * lenSqr);
				float t1 = (-qb + root) / (2.0f * lenSqr);
				if (t0 >= 0.0f && t0 <= 1.0f)
				{
					Vector3 p0 = Vector3.Lerp(a, b, t0);
					ConsiderPos(p0, minDistance, minDistance, ref best, ref bestDist, ref farthest, ref farthestDist);
				}
				if (t1 >= 0.0f && t1 <= 1.0f)
				{
					Vector3 p1 = Vector3.Lerp(a, b, t1);
					ConsiderPos(p1, minDistance, minDistance, ref best, ref bestDist, ref farthest, ref farthestDist);
				}
			}
		}

		if (bestDist == float.MaxValue)
		{
			return farthest;
		}
		return best;
	}

	private static void ConsiderPos(Vector3 candidate, float dist, float minDistance, ref Vector3 best, ref float bestDist, ref Vector3 farthest, ref float farthestDist)
	{
		if (dist >= minDistance && dist < bestDist)
		{
			best = candidate;
			bestDist = dist;
		}
		if (dist > farthestDist)
		{
			farthest = candidate;
			farthestDist = dist;
		}
	}

	private static float FlatDistance(Vector3 a, Vector3 b)
	{
		float dx = a.x - b.x;
		float dz = a.z - b.z;
		return Mathf.Sqrt(dx * dx + dz * dz);
	}

	/// <summary>
	/// Shortest path by link length, from start to end, both included.
	/// </summary>
	public List<NavNode> Evaluate(NavNode start, NavNode end)
	{
		return Evaluate(start, end, null);
	}

	/// <summary>
	/// Shortest path from start to end, both included, under the given link cost (link length when
	/// null). start == end gives just that node. Null when either node is not in the graph or end
	/// can't be reached.
	/// </summary>
	public List<NavNode> Evaluate(NavNode start, NavNode end, CostFunction cost)
	{
		int startIndex;
		int endIndex;
		if (start == null || end == null)
			return null;
		if (!m_indices.TryGetValue(start, out startIndex) || !m_indices.TryGetValue(end, out endIndex))
			return null;

		int count = m_nodes.Count;
		double[] costSoFar = new double[count];
		int[] cameFrom = new int[count];
		bool[] closed = new bool[count];
		for (int i = 0; i < count; ++i)
		{
			costSoFar[i] = double.MaxValue;
			cameFrom[i] = -1;
		}

		// A* on link length, where the straight distance to the end never overestimates. Any
		// other cost has no such bound, so the search is plain Dijkstra then.
		List<KeyValuePair<double, int>> open = new List<KeyValuePair<double, int>>();
		costSoFar[startIndex] = 0.0;
		HeapPush(open, Estimate(startIndex, endIndex, cost), startIndex);

		while (open.Count > 0)
		{
			int cur = HeapPop(open);
			if (closed[cur])
				continue;
			closed[cur] = true;
			if (cur == endIndex)
				break;

			foreach (int next in m_links[cur])
			{
				if (closed[next])
					continue;
				double linkCost = (cost != null) ? (double)cost(m_nodes[cur], m_nodes[next]) : (double)(m_positions[next] - m_positions[cur]).magnitude;
				double newCost = costSoFar[cur] + linkCost;
				if (newCost < costSoFar[next])
				{
					costSoFar[next] = newCost;
					cameFrom[next] = cur;
					HeapPush(open, newCost + Estimate(next, endIndex, cost), next);
				}
			}
		}

		if (!closed[endIndex])
			return null;

		List<NavNode> path = new List<NavNode>();
		for (int i = endIndex; i != -1; i = cameFrom[i])
		{
			path.Add(m_nodes[i]);
		}
		path.Reverse();
		return path;
	}

	private double Estimate(int from, int to, CostFunction cost)
	{
		if (cost != null)
			return 0.0;
		return (m_positions[to] - m_positions[from]).magnitude;
	}

	private static void HeapPush(List<KeyValuePair<double, int>> heap, double priority, int index)
	{
		heap.Add(new KeyValuePair<double, int>(priority, index));
		int child = heap.Count - 1;
		while (child > 0)
		{
			int parent = (child - 1) / 2;
			if (heap[parent].Key <= heap[child].Key)
				break;
			KeyValuePair<double, int> tmp = heap[parent];
			heap[parent] = heap[child];
			heap[child] = tmp;
			child = parent;
		}
	}

	private static int HeapPop(List<KeyValuePair<double, int>> heap)
	{
		int top = heap[0].Value;
		int last = heap.Count - 1;
		heap[0] = heap[last];
		heap.RemoveAt(last);

		int parent = 0;
		while (true)
		{
			int left = parent * 2 + 1;
			int right = left + 1;
			int smallest = parent;
			if (left < heap.Count && heap[left].Key < heap[smallest].Key)
				smallest = left;
			if (right < heap.Count && heap[right].Key < heap[smallest].Key)
				smallest = right;
			if (smallest == parent)
				break;
			KeyValuePair<double, int> tmp = heap[parent];
			heap[parent] = heap[smallest];
			heap[smallest] = tmp;
			parent = smallest;
		}
		return top;
	}
}
