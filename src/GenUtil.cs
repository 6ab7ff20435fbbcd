using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// What the game needs to know about the machine it runs on, plus hierarchy helpers. This build
/// runs on a desktop computer: the generic type is DESKTOP_COMPUTER and the system type is the
/// desktop's operating system. The performance and memory tiers come from the environment
/// variables GAME_PERFORMANCE_TYPE (SLOW, NORMAL or FAST) and GAME_MEMORY_TYPE (SMALL or LARGE),
/// and default to a desktop's FAST and LARGE. The tier enums are ordered from least to most
/// capable after NONE, since PerformanceController and the level choice compare them by order.
/// </summary>
public static class GenUtil
{
	public enum ESystemType
	{
		WINDOWS,
		OSX,
		LINUX
	}

	public enum EGenericType
	{
		NONE,
		TABLET_DEVICE,
		DESKTOP_COMPUTER
	}

	public enum EMemoryType
	{
		NONE,
		SMALL,
		LARGE
	}

	/// <summary>
	/// NORMAL and above load the full levels and screens, SLOW the low variants; only FAST gets
	/// every effect.
	/// </summary>
	public enum EPerformanceType
	{
		NONE,
		SLOW,
		NORMAL,
		FAST
	}

	private const string PerformanceTypeVariable = "GAME_PERFORMANCE_TYPE";
	private const string MemoryTypeVariable = "GAME_MEMORY_TYPE";

	/// <summary>
	/// A desktop screen's logical resolution in dots per inch.
	/// </summary>
	private const float DesktopScreenDPI = 96f;

	private static EPerformanceType s_performanceType = EPerformanceType.NONE;
	private static EMemoryType s_memoryType = EMemoryType.NONE;

	/// <summary>
	/// Bonus effects (big blood splats, environment effects) are for the FAST tier.
	/// </summary>
	public static bool PlatformFeaturesBonusFX
	{
		get { return GetPerformanceType() == EPerformanceType.FAST; }
	}

	/// <summary>
	/// Today's date for file names, e.g. "2013-05-31".
	/// </summary>
	public static string DateStamp
	{
		get { return DateTime.Now.ToString( "yyyy-MM-dd" ); }
	}

	/// <summary>
	/// The time of day for file names, e.g. "14-03-59".
	/// </summary>
	public static string TimeStamp
	{
		get { return DateTime.Now.ToString( "HH-mm-ss" ); }
	}

	public static ESystemType GetSystemType()
	{
		if( OperatingSystem.IsWindows() )
		{
			return ESystemType.WINDOWS;
		}
		if( OperatingSystem.IsMacOS() )
		{
			return ESystemType.OSX;
		}
		return ESystemType.LINUX;
	}

	public static EGenericType GetGenericSystemType()
	{
		return EGenericType.DESKTOP_COMPUTER;
	}

	public static EPerformanceType GetPerformanceType()
	{
		if( s_performanceType == EPerformanceType.NONE )
		{
			s_performanceType = ReadTier( PerformanceTypeVariable, EPerformanceType.FAST );
		}
		return s_performanceType;
	}

	public static EMemoryType GetMemoryType()
	{
		if( s_memoryType == EMemoryType.NONE )
		{
			s_memoryType = ReadTier( MemoryTypeVariable, EMemoryType.LARGE );
		}
		return s_memoryType;
	}

	public static float GetScreenDPI()
	{
		return DesktopScreenDPI;
	}

	/// <summary>
	/// The first object named name below parent (parent itself excluded), searched depth first;
	/// with recursive false only parent's own children are checked. Null when there is none.
	/// </summary>
	public static GameObject findChild( GameObject parent, string name )
	{
		return findChild( parent, name, true );
	}

	public static GameObject findChild( GameObject parent, string name, bool recursive )
	{
		Transform t = parent.transform;
		for( int i = 0; i < t.childCount; i++ )
		{
			Transform child = t.GetChild( i );
			if( child.name == name )
			{
				return child.gameObject;
			}
			if( recursive )
			{
				GameObject found = findChild( child.gameObject, name, true );
				if( found )
				{
					return found;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// The direct children, in order.
	/// </summary>
	public static List<GameObject> getChildren( GameObject parent )
	{
		Transform t = parent.transform;
		List<GameObject> children = new List<GameObject>( t.childCount );
		for( int i = 0; i < t.childCount; i++ )
		{
			children.Add( t.GetChild( i ).gameObject );
		}
		return children;
	}

	/// <summary>
	/// Editor drawing of a volume: the unit cube of the transform (position, rotation and scale),
	/// solid when selected, as a wire frame otherwise.
	/// </summary>
	public static void Gizmo_DrawVolume( bool selected, Transform t, Color color )
	{
		Matrix4x4 oldMatrix = Gizmos.matrix;
		Gizmos.matrix = t.localToWorldMatrix;
		Gizmos.color = color;
		if( selected )
		{
			Gizmos.DrawCube( Vector3.zero, Vector3.one );
		}
		else
		{
			Gizmos.DrawWireCube( Vector3.zero, Vector3.one );
		}
		Gizmos.matrix = oldMatrix;
	}

	private static T ReadTier<T>( string variable, T defaultValue ) where T : struct
	{
		string text = Environment.GetEnvironmentVariable( variable );
		if( string.IsNullOrEmpty( text ) )
		{
			return defaultValue;
		}
		T value;
		if( Enum.TryParse<T>( text.Trim(), true, out value ) && !value.Equals( default(T) ) && Enum.IsDefined( typeof(T), value ) )
		{
			return value;
		}
		L.LogWarning( variable + "=" + text + " is not a known tier; using " + defaultValue );
		return defaultValue;
	}
}
