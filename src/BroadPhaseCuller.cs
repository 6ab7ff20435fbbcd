/*
 * Sorts every object that has the target tag and a MeshRenderer into a grid of square cells on the
 * x/z plane, built once in Start. Each frame, the renderers in the 3x3 block of cells around this
 * object are enabled and all others disabled. Start sizes the grid from the spread of target
 * positions, counts the targets per cell, sizes each cell's array to its count and fills it in a
 * second pass. Turning the debug option off shows every cell again.
 */
using UnityEngine;

public class BroadPhaseCuller : MonoBehaviour 
{
	public string	targetTag;
	public float	regionArea;

	private class Cell
	{
		public MeshRenderer[]	contents;
		public int				count;
		public int				x;
		public int				z;
		public bool				visible	= true;

		/// <summary>
		/// Renderers are touched only when the state changes, so calling this every frame with the
		/// same value costs just the comparison.
		/// </summary>
		public void Show(bool state)
		{
			if(visible != state)
			{
				foreach(MeshRenderer rdr in contents)
				{
					rdr.enabled = state;
				}
				visible = state;
			}
		}
	}

	private int			width;
	private int			depth;
	private Vector3		worldOffset;
	private Cell[,]		cells;

	public static DebugOptionBool		enableCulling = new DebugOptionBool("Use BPC", true);

	// Use this for initialization
	void Start()
	{
		GameObject[]	targets = FindTargets();
		Vector3	min	= new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
		Vector3 max	= new Vector3(float.MinValue, float.MinValue, float.MinValue);

		// first, find the min, max and total size
		foreach(GameObject gob in targets)
		{
			Vector3	pos = gob.transform.position;
			if(pos.x < min.x) min.x = pos.x;
			if(pos.y < min.y) min.y = pos.y;
			if(pos.z < min.z) min.z = pos.z;

			if(pos.x > max.x) max.x = pos.x;
			if(pos.y > max.y) max.y = pos.y;
			if(pos.z > max.z) max.z = pos.z;
		}

		Vector3 size = max - min;

		// With size.x 25 and regionArea 10 this gives 3 columns, so the target at the maximum x
		// (offset 25) lands in column 2.
		width	= (int) (size.x / regionArea) + 1; // Add one so we have room for the 'spill-overs' 
		depth	= (int) (size.z / regionArea) + 1;

		worldOffset = min;

		cells	= new Cell[width, depth];

		// create the cells
		for(int cx = 0; cx < width; cx++)
		{
			for(int cz = 0; cz < depth; cz++)
			{
				Cell c = new Cell();
				c.x = cx;
				c.z = cz;
				c.visible = true;
				cells[cx, cz] = c;
			}
		}

		// first pass, find the targets in each cell and total them
		foreach(GameObject gob in targets)
		{
			Cell cell = FindCell(gob.transform.position);
			if (cell != null)
				cell.count++;
		}

		// second pass, allocate the arrays and fill them
		for(int cx = 0; cx < width; cx++)
		{
			for(int cz = 0; cz < depth; cz++)
			{
				Debug.Log("Cell at " + cx + ", " + cz + " Contains " + cells[cx, cz].count + " targets.");
				cells[cx, cz].contents	= new MeshRenderer[cells[cx, cz].count];
				// count is reset so the fill pass can reuse it as the write index. It ends equal
				// to the array length because FindTargets keeps only objects with a MeshRenderer.
				cells[cx, cz].count		= 0;
			}
		}

		foreach(GameObject gob in targets)
		{
			Cell cell = FindCell(gob.transform.position);
			if (cell != null)
			{
				MeshRenderer renderer = gob.GetComponent<MeshRenderer>();
				if(renderer != null)
				{
					cell.contents[cell.count] = renderer;
					cell.count++;
				}
			}
		}
	}

	// Update is called once per frame
	void Update()
	{
		if(! enableCulling)
		{
			for(int x = 0; x < width; x++)
			{
				for(int z = 0; z < depth; z++)
				{
					cells[x, z].Show(true);
				}
			}
			return;
		}

		// The culler's own cell index; it may lie outside the grid.
		int myx, myz;
		CellIndex(gameObject.transform.position, out myx, out myz);

		// go through the grid and show / hide as appropriate.
		for(int x = 0; x < width; x++)
		{
			for(int z = 0; z < depth; z++)
			{
				bool show = false;
				if(x < myx - 1)
				{
					show = true;
				}

				if(z < myz - 1)
				{
					show = true;
				}

				if(x > myx + 1)
				{
					show = true;                    
				}

				if(z > myz + 1)
				{
					show = true;
				}

				// Cells flagged as more than one cell away on either axis are hidden; the rest are
				// shown.
				cells[x, z].Show(!show);
			}
		}
	}

	private Cell FindCell(Vector3 pos)
	{
		int cx, cz;
		CellIndex(pos, out cx, out cz);

		return GetCell(cx, cz);
	}

	private void CellIndex(Vector3 pos, out int cx, out int cz)
	{
		Vector3 modpos = pos - worldOffset;

		// The cast truncates toward zero, so offsets between -regionArea and 0 still give index 0.
		// Larger negative offsets give negative indices, which GetCell rejects.
		cx = (int) (modpos.x / regionArea);
		cz = (int) (modpos.z / regionArea);
	}

	private Cell GetCell(int x, int z)
	{
		if(x < 0) return null;
		if(z < 0) return null;

		if(x >= width) return null;
		if(z >= depth) return null;

		return cells[x, z];
	}

	private GameObject[] FindTargets()
	{
		GameObject[] objects = FindSceneObjectsOfType(typeof(GameObject)) as GameObject[];
		int count = 0;

		foreach(GameObject gob in objects)
		{
			if(!gob.CompareTag(targetTag))
				continue;

			MeshRenderer renderer = gob.GetComponent<MeshRenderer>();
			if(renderer == null)
				continue;

			count++;
		}

		// Counting first sizes the array exactly; both passes use the same tag and renderer
		// filter.
		GameObject[] targets = new GameObject[count];
		count = 0;

		foreach(GameObject gob in objects)
		{
			if(!gob.CompareTag(targetTag))
				continue;

			MeshRenderer renderer = gob.GetComponent<MeshRenderer>();
			if(renderer == null)
				continue;

			targets[count] = gob;
			count++;
		}

		return targets;
	}
}
