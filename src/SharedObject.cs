/// <summary>
/// One object of type T shared by every SharedObject&lt;T&gt;, made on the first get(). Each
/// holder (e.g. every BehChaseTarget) can keep its own SharedObject and still see the same list.
/// </summary>
public class SharedObject<T> where T : class, new()
{
	private static T s_object;

	public T get()
	{
		if( s_object == null )
		{
			s_object = new T();
		}
		return s_object;
	}
}
