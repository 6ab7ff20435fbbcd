using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The debug menu over every DebugOption. A page is a folder of option paths: the main page ("")
/// lists the top folders, the options marked for the main page and, while showDebugStats is on,
/// the debug stats; "Player" lists "Player/Weapons/" and the options directly under Player.
/// Choosing a line opens a folder, flips an on/off option or steps a number up (by 1 for whole
/// numbers, else a tenth of the range), wrapping from Max back to Min. Options can also be chosen
/// by short code. The page is written to the log when it changes. Callbacks close the menu when
/// their effect should be seen at once. Keys: BackQuote opens and closes it; while it is open,
/// UpArrow and DownArrow move the cursor ("> ") over the page's lines, Return chooses the line and
/// Backspace goes back up a page.
/// </summary>
public class DebugMenuScript : MonoBehaviour
{
	private static DebugMenuScript s_this;

	private bool m_isOpen = false;
	private string m_page = string.Empty;
	private int m_line = 0;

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

	void Update()
	{
		if( Input.GetKeyUp( KeyCode.BackQuote ) )
		{
			if( m_isOpen )
			{
				CloseMenu();
			}
			else
			{
				OpenMenu();
			}
			return;
		}
		if( !m_isOpen )
		{
			return;
		}
		List<string> lines = GetPage( m_page );
		if( Input.GetKeyUp( KeyCode.DownArrow ) || Input.GetKeyUp( KeyCode.UpArrow ) )
		{
			m_line = ( m_line + ( Input.GetKeyUp( KeyCode.DownArrow ) ? 1 : lines.Count - 1 ) ) % Mathf.Max( 1, lines.Count );
			LogPage();
		}
		else if( Input.GetKeyUp( KeyCode.Return ) && m_line < lines.Count )
		{
			// An option's line reads "path = value".
			string line = lines[m_line];
			int equals = line.LastIndexOf( " = " );
			Choose( equals >= 0 ? line.Substring( 0, equals ) : line );
		}
		else if( Input.GetKeyUp( KeyCode.Backspace ) && m_page.Length > 0 )
		{
			int slash = m_page.LastIndexOf( '/' );
			Choose( slash >= 0 ? m_page.Substring( 0, slash + 1 ) : "/" );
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
		m_line = 0;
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
			m_line = 0;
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
		List<string> lines = GetPage( m_page );
		for( int i = 0; i < lines.Count; ++i )
		{
			lines[i] = ( m_isOpen && i == m_line ? "> " : "  " ) + lines[i];
		}
		L.Log( "DebugMenu [" + m_page + "]\n" + string.Join( "\n", lines.ToArray() ) );
	}
}
