using UnityEngine;

/// <summary>
/// A component whose data is a list of entries. ListAccess hands the list over as object[]; a
/// subclass's setter casts it back and throws for an array of another element type.
/// </summary>
public class ListInterface : MonoBehaviour
{
	public virtual object[] ListAccess
	{
		get { return null; }
		set { }
	}
}
