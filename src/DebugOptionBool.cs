using UnityEngine;

/// <summary>
/// An on/off debug option. It is a DebugOption holding 0 or 1, so it shares the registry, the menu
/// and the Set rules (see DebugOption), and a callback written for a DebugOption (such as
/// LevelList's mission entries) can be given here. It reads as a bool.
/// </summary>
public class DebugOptionBool : DebugOption
{
	public delegate void OnChangeBoolDelegate( bool value, DebugOptionBool debugOption );

	private OnChangeBoolDelegate m_onChangeBool;

	public DebugOptionBool( string path, bool defaultValue, OnChangeBoolDelegate onChange = null, bool onMainPage = false, object userObj = null, string shortCode = null, Color textColor = default(Color) )
		: base( path, defaultValue ? 1f : 0f, onMainPage, userObj, shortCode )
	{
		m_onChangeBool = onChange;
	}

	public override bool IsBool { get { return true; } }

	public new bool Get()
	{
		return m_value != 0f;
	}

	public void Set( bool value )
	{
		Set( value, true );
	}

	public void Set( bool value, bool callOnChange )
	{
		SetValue( value ? 1f : 0f, callOnChange );
	}

	protected override void InvokeOnChange()
	{
		if( m_onChangeBool != null )
		{
			m_onChangeBool( Get(), this );
		}
	}

	public override string ToString()
	{
		return Path + " = " + Get();
	}

	public static implicit operator bool( DebugOptionBool debugOption )
	{
		return debugOption.m_value != 0f;
	}
}
