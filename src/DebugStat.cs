/// <summary>
/// A named value shown in the debug stats list, e.g. "Speed:" 12.5. The value is whatever the
/// owner last stored: a number, a string, or null before the first update.
/// </summary>
public class DebugStat
{
	public string name;
	public object value;

	public DebugStat( string name, object value )
	{
		this.name = name;
		this.value = value;
		DebugStatManager.Register( this );
	}

	public override string ToString()
	{
		return name + " " + ( value != null ? value.ToString() : "-" );
	}
}
