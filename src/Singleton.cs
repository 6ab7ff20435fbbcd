/*
 * Instance creates one T on first read and returns that same object afterwards.
 */
using System;

public class Singleton<T> where T : class, new()
{
	/// <summary>
	/// Later constructions of T throw; the first, made inside Instance, passes while the field is
	/// still null.
	/// </summary>
	public Singleton()
	{
		if (mUniqueInstance != null) 
		{
			throw new InvalidOperationException("Cannot manually instantiate a Singleton<> class.");
		}
	}
	
	static Singleton()
	{
		;
	}
	
	public static T Instance
	{
	    get
		{
			if (mUniqueInstance == null) 
			{
				mUniqueInstance = new T();
			}
	        return mUniqueInstance;
	    }
	}
	
	private static T mUniqueInstance;
}
