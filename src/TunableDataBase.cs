using System;

/// <summary>
/// Base of the entries in a list-based tunables component (one element of its list).
/// </summary>
[Serializable]
public class TunableDataBase
{
}
