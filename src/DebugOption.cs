using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A numeric debug setting shown in the debug menu under its path ("Player/Level Override": folder
/// "Player", label "Level Override"). It holds a value kept within Min..Max and reads as a float.
/// Every option registers itself by path and, when it has one, by short code, so DebugMenuScript
/// can list and set it. An option exists once the class declaring it has set up its statics,
/// which is why scripts call Get() on an option to wake it. A later option with the same path
/// replaces the earlier one in the menu (GarageEnvironment creates its option per instance).
///
/// Set calls the change callback when the value really changes, unless asked not to. A Set made
/// from inside the option's own callback only stores the value: one-shot options ("Player/Win
/// Mission", "Enemy/Kill All Zombies") reset themselves that way and their action runs once.
/// </summary>
public class DebugOption
{
	public delegate void OnChangeDelegate( float value, DebugOption debugOption );

	private static List<DebugOption> s_options = new List<DebugOption>();
	private static Dictionary<string, DebugOption> s_byPath = new Dictionary<string, DebugOption>();
	private static Dictionary<string, DebugOption> s_byShortCode = new Dictionary<string, DebugOption>();

	public float Min;
	public float Max;
	/// <summary>
	/// Anything the creator wants back in the callback, e.g. the LevelList.Mission of a "_Mission/"
	/// entry.
	/// </summary>
	public object userObj;

	protected float m_value;
	private string m_path;
	private string m_shortCode;
	private bool m_onMainPage;
	private OnChangeDelegate m_onChange;
	private bool m_inCallback = false;

	/// <param name="onMainPage">Also listed on the menu's main page, for the options used most.</param>
	/// <param name="shortCode">Typed name for quick access, e.g. "win".</param>
	/// <param name="textColor">Colour of the option's line in a drawn menu; the logged menu has none.</param>
	public DebugOption( string path, float defaultValue, float min, float max, OnChangeDelegate onChange = null, bool onMainPage = false, object userObj = null, string shortCode = null, Color textColor = default(Color) )
	{
		m_value = defaultValue;
		Min = min;
		Max = max;
		m_onChange = onChange;
		Init( path, onMainPage, userObj, shortCode );
	}

	protected DebugOption( string path, float defaultValue, bool onMainPage, object userObj, string shortCode )
	{
		m_value = defaultValue;
		Min = 0f;
		Max = 1f;
		Init( path, onMainPage, userObj, shortCode );
	}

	private void Init( string path, bool onMainPage, object userObj, string shortCode )
	{
		m_path = path;
		m_onMainPage = onMainPage;
		this.userObj = userObj;
		m_shortCode = shortCode;
		Register( this );
	}

	public string Path { get { return m_path; } }
	public bool OnMainPage { get { return m_onMainPage; } }
	public virtual bool IsBool { get { return false; } }

	public float Get()
	{
		return m_value;
	}

	public void Set( float value )
	{
		Set( value, true );
	}

	public void Set( float value, bool callOnChange )
	{
		SetValue( IsBool ? ( value != 0f ? 1f : 0f ) : Mathf.Clamp( value, Min, Max ), callOnChange );
	}

	public void SetOnChangeCB( OnChangeDelegate onChange )
	{
		m_onChange = onChange;
	}

	/// <summary>
	/// Runs the callback again with the current value, e.g. to re-apply a deactivation to objects
	/// loaded since.
	/// </summary>
	public void Refresh()
	{
		CallOnChange();
	}

	protected void SetValue( float value, bool callOnChange )
	{
		if( value == m_value )
		{
			return;
		}
		m_value = value;
		if( callOnChange && !m_inCallback )
		{
			CallOnChange();
		}
	}

	private void CallOnChange()
	{
		m_inCallback = true;
		try
		{
			InvokeOnChange();
		}
		finally
		{
			m_inCallback = false;
		}
	}

	protected virtual void InvokeOnChange()
	{
		if( m_onChange != null )
		{
			m_onChange( m_value, this );
		}
	}

	public override string ToString()
	{
		return m_path + " = " + m_value;
	}

	public static implicit operator float( DebugOption debugOption )
	{
		return debugOption.m_value;
	}

	// Registry --------------------------------------------------------------

	/// <summary>
	/// Every option, in creation order.
	/// </summary>
	public static List<DebugOption> Options
	{
		get { return s_options; }
	}

	/// <summary>
	/// By full path first, then by short code; null when neither matches.
	/// </summary>
	public static DebugOption Find( string pathOrShortCode )
	{
		DebugOption option;
		if( s_byPath.TryGetValue( pathOrShortCode, out option ) )
		{
			return option;
		}
		if( s_byShortCode.TryGetValue( pathOrShortCode, out option ) )
		{
			return option;
		}
		return null;
	}

	private static void Register( DebugOption option )
	{
		DebugOption old;
		if( s_byPath.TryGetValue( option.m_path, out old ) )
		{
			s_options[s_options.IndexOf( old )] = option;
		}
		else
		{
			s_options.Add( option );
		}
		s_byPath[option.m_path] = option;

		if( !string.IsNullOrEmpty( option.m_shortCode ) )
		{
			if( s_byShortCode.TryGetValue( option.m_shortCode, out old ) && old.m_path != option.m_path )
			{
				L.LogWarning( "DebugOption: short code \"" + option.m_shortCode + "\" moves from " + old.m_path + " to " + option.m_path );
			}
			s_byShortCode[option.m_shortCode] = option;
		}
	}
}
