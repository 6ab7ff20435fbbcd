using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The debug menu over every DebugOption. A page is a folder of option paths: the main page ("")
/// lists the top folders, the options marked for the main page and, while showDebugStats is on,
/// the debug stats; "Player" lists "Player/Weapons/" and the options directly under Player.
/// Choosing a line opens a folder, flips an on/off option or steps a number up (by 1 for whole
/// numbers, else a tenth of the range), wrapping from Max back to Min. Options can also be chosen
/// by short code. The page is written to the log when it changes. Callbacks close the menu when
/// their effect should be seen at once.
/// </summary>
public class DebugMenuScript : MonoBehaviour
{
	private static DebugMenuScript s_this;

	private bool m_isOpen = false;
	private string m_page = string.Empty;

	/// <summary>
	/// Creates the persistent menu object on first use.
	/// </summary>
	public static DebugMenuScript Get()
	{
		if( !s_this )
		{
			GameObject go = new GameObject( "DebugMenu" );
			DontDestroyOnLoad( go );
			s_this = go.AddComponent<DebugMenuScript>();
		}
		return s_this;
	}

	void Awake()
	{
		if( !s_this )
		{
			s_this = this;
		}
	}

	void OnDestroy()
	{
		if( s_this == this )
		{
			s_this = null;
		}
	}

	public bool IsOpen
	{
		get { return m_isOpen; }
	}

	public void OpenMenu()
	{
		m_isOpen = true;
		m_page = string.Empty;
		LogPage();
	}

	public void CloseMenu()
	{
		m_isOpen = false;
	}

	/// <summary>
	/// The lines of a page: sub-folders end with "/", options read "path = value".
	/// </summary>
	public List<string> GetPage( string page )
	{
		List<string> lines = new List<string>();
		string prefix = page.Length > 0 ? page + "/" : string.Empty;
		foreach( DebugOption option in DebugOption.Options )
		{
			if( !option.Path.StartsWith( prefix ) )
			{
				continue;
			}
			string rest = option.Path.Substring( prefix.Length );
			int slash = rest.IndexOf( '/' );
			string line = slash >= 0 ? prefix + rest.Substring( 0, slash + 1 ) : option.ToString();
			if( !lines.Contains( line ) )
			{
				lines.Add( line );
			}
		}
		if( page.Length == 0 )
		{
			foreach( DebugOption option in DebugOption.Options )
			{
				if( option.OnMainPage && option.Path.IndexOf( '/' ) >= 0 )
				{
					lines.Add( option.ToString() );
				}
			}
			if( DebugStatManager.showDebugStats )
			{
				foreach( DebugStat stat in DebugStatManager.Stats )
				{
					lines.Add( stat.ToString() );
				}
			}
		}
		return lines;
	}

	/// <summary>
	/// A folder ("Player/") opens that page; an option path or short code flips or steps that
	/// option. Returns false for a name that matches nothing.
	/// </summary>
	public bool Choose( string name )
	{
		if( name.EndsWith( "/" ) )
		{
			m_page = name.Substring( 0, name.Length - 1 );
			LogPage();
			return true;
		}

		DebugOption option = DebugOption.Find( name );
		if( option == null )
		{
			L.LogWarning( "DebugMenu: no option " + name );
			return false;
		}

		if( option.IsBool )
		{
			( (DebugOptionBool)option ).Set( !( (DebugOptionBool)option ).Get() );
		}
		else
		{
			// Whole-number options (levels, indices, modes) step by 1, others by a tenth of the range.
			float value = option.Get();
			bool whole = Mathf.Floor( option.Min ) == option.Min && Mathf.Floor( option.Max ) == option.Max && Mathf.Floor( value ) == value;
			float step = whole ? 1f : ( option.Max - option.Min ) / 10f;
			value += step;
			option.Set( value > option.Max + step * 0.5f ? option.Min : value );
		}
		L.Log( "DebugMenu: " + option );
		if( m_isOpen )
		{
			LogPage();
		}
		return true;
	}

	private void LogPage()
	{
		L.Log( "DebugMenu [" + m_page + "]\n  " + string.Join( "\n  ", GetPage( m_page ).ToArray() ) );
	}
}
