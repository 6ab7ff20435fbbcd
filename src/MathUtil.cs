using UnityEngine;

/// <summary>
/// Small math helpers. Headings are in degrees around +Y, the way Unity's eulerAngles.y reads:
/// 0 faces +Z, 90 faces +X. Ease curves take a 0..1 proportion (clamped) and return 0..1.
/// </summary>
public class MathUtil
{
	public enum EInterpType
	{
		INTERP_TYPE_LINEAR,
		INTERP_TYPE_EASE_BETWEEN
	}

	/// <summary>
	/// A bool that can also be unset. The default value is Undetermined, so default(TriBool) and
	/// new TriBool() mean "leave it as it is" (e.g. an animation's own loop setting).
	/// </summary>
	public struct TriBool
	{
		public enum EValue
		{
			Undetermined = 0,
			False,
			True
		}

		public EValue value;

		public TriBool( bool b )
		{
			value = b ? EValue.True : EValue.False;
		}

		public bool IsSet()
		{
			return value != EValue.Undetermined;
		}

		public static implicit operator TriBool( bool b )
		{
			return new TriBool( b );
		}

		/// <summary>
		/// Undetermined reads as false.
		/// </summary>
		public static implicit operator bool( TriBool t )
		{
			return t.value == EValue.True;
		}
	}

	/// <summary>
	/// A float that moves to a target over a time when Update is called with the elapsed time.
	/// It reads as its current value; at the end it equals the target exactly.
	/// </summary>
	public class InterpFloat
	{
		private float m_start;
		private float m_end;
		private float m_current;
		private float m_time;
		private float m_duration;
		private EInterpType m_defaultType;
		private EInterpType m_type;

		public InterpFloat() : this( 0f, EInterpType.INTERP_TYPE_LINEAR )
		{
		}

		public InterpFloat( float value ) : this( value, EInterpType.INTERP_TYPE_LINEAR )
		{
		}

		/// <param name="type">Used by InterpTo calls that give no type.</param>
		public InterpFloat( float value, EInterpType type )
		{
			m_defaultType = type;
			m_type = type;
			Set( value );
		}

		/// <summary>
		/// Jumps to the value and stops any interpolation.
		/// </summary>
		public void Set( float value )
		{
			m_start = m_end = m_current = value;
			m_time = m_duration = 0f;
		}

		public void InterpTo( float target, float time )
		{
			InterpTo( target, time, m_defaultType );
		}

		/// <summary>
		/// Starts from the current value. A time of 0 or less jumps straight to the target.
		/// </summary>
		public void InterpTo( float target, float time, EInterpType type )
		{
			if( time <= 0f )
			{
				Set( target );
				return;
			}
			m_start = m_current;
			m_end = target;
			m_time = 0f;
			m_duration = time;
			m_type = type;
		}

		public void Update( float dt )
		{
			if( IsDone() )
			{
				return;
			}
			m_time += dt;
			if( m_time >= m_duration )
			{
				m_current = m_end;
				return;
			}
			float t = m_time / m_duration;
			if( m_type == EInterpType.INTERP_TYPE_EASE_BETWEEN )
			{
				t = EaseBetween( t );
			}
			m_current = m_start + ( m_end - m_start ) * t;
		}

		public bool IsDone()
		{
			return m_time >= m_duration;
		}

		public float GetEnd()
		{
			return m_end;
		}

		public static implicit operator float( InterpFloat f )
		{
			return f.m_current;
		}
	}

	public struct PosRot
	{
		public Vector3 pos;
		public Quaternion rot;

		public PosRot( Vector3 pos, Quaternion rot )
		{
			this.pos = pos;
			this.rot = rot;
		}
	}

	/// <summary>
	/// Maps x from inMin..inMax onto outMin..outMax, clamped to the ends. Either range may run
	/// backwards (e.g. 8..2 onto 1..0.3).
	/// </summary>
	public static float ClampScale( float x, float inMin, float inMax, float outMin, float outMax )
	{
		if( inMax == inMin )
		{
			return x < inMin ? outMin : outMax;
		}
		float t = Mathf.Clamp01( ( x - inMin ) / ( inMax - inMin ) );
		return outMin + ( outMax - outMin ) * t;
	}

	/// <summary>
	/// ClampScale onto whole numbers, dropping the fraction: 0..0.7 onto 0..2 gives 2 only from 0.7.
	/// </summary>
	public static int ClampScaleInt( float x, float inMin, float inMax, int outMin, int outMax )
	{
		return (int)ClampScale( x, inMin, inMax, outMin, outMax );
	}

	/// <summary>
	/// Slows into the end (fast start).
	/// </summary>
	public static float EaseTo( float t )
	{
		return Mathf.Sin( Mathf.Clamp01( t ) * Mathf.PI * 0.5f );
	}

	/// <summary>
	/// Speeds away from the start (slow start).
	/// </summary>
	public static float EaseFrom( float t )
	{
		return 1f - Mathf.Cos( Mathf.Clamp01( t ) * Mathf.PI * 0.5f );
	}

	/// <summary>
	/// Slow at both ends.
	/// </summary>
	public static float EaseBetween( float t )
	{
		return 0.5f - 0.5f * Mathf.Cos( Mathf.Clamp01( t ) * Mathf.PI );
	}

	/// <summary>
	/// The heading of a direction on the XZ plane, -180..180; y is ignored.
	/// </summary>
	public static float Heading( Vector3 v )
	{
		return Mathf.Atan2( v.x, v.z ) * Mathf.Rad2Deg;
	}

	/// <summary>
	/// The flat unit direction of a heading.
	/// </summary>
	public static Vector3 HeadingToVector3( float heading )
	{
		float rad = heading * Mathf.Deg2Rad;
		return new Vector3( Mathf.Sin( rad ), 0f, Mathf.Cos( rad ) );
	}

	/// <summary>
	/// An angle brought into -180 (included) .. 180 (excluded).
	/// </summary>
	public static float WrapDegrees( float degrees )
	{
		degrees = degrees % 360f;
		if( degrees >= 180f )
		{
			degrees -= 360f;
		}
		else if( degrees < -180f )
		{
			degrees += 360f;
		}
		return degrees;
	}

	/// <summary>
	/// The signed turn from one heading to another the short way round: positive turns toward
	/// larger headings (clockwise seen from above).
	/// </summary>
	public static float RotationDir( float fromHeading, float toHeading )
	{
		return WrapDegrees( toHeading - fromHeading );
	}

	/// <summary>
	/// Moves current toward target by the share 1 - e^(-speed * dt) of the gap, so the step does not
	/// depend on the frame rate and never overshoots.
	/// </summary>
	public static float SmoothTo( float current, float target, float speed, float dt )
	{
		return current + ( target - current ) * ( 1f - (float)System.Math.Exp( -speed * dt ) );
	}

	/// <summary>
	/// As SmoothTo, then a further extraMovement per second toward the target (not past it), so
	/// the value gets all the way there instead of only closing in.
	/// </summary>
	public static float SmoothTo( float current, float target, float speed, float dt, float extraMovement )
	{
		float value = SmoothTo( current, target, speed, dt );
		return Mathf.MoveTowards( value, target, extraMovement * dt );
	}

	/// <summary>
	/// SmoothTo for headings: closes the gap the short way round. The result is not wrapped.
	/// </summary>
	public static float SmoothToDegrees( float current, float target, float speed, float dt )
	{
		return current + WrapDegrees( target - current ) * ( 1f - (float)System.Math.Exp( -speed * dt ) );
	}

	/// <summary>
	/// The next index, back to 0 after count - 1.
	/// </summary>
	public static int IncWrap( int index, int count )
	{
		return count > 0 ? ( index + 1 ) % count : 0;
	}

	/// <summary>
	/// The launch velocity, at the given speed, whose arc under gravity (a positive number, pulling
	/// down) passes through target. The flatter of the two arcs is used; a target out of reach
	/// gets the 45 degree throw, which goes furthest.
	/// </summary>
	public static Vector3 computeTrajectoryBySpeed( Vector3 from, Vector3 target, float speed, float gravity )
	{
		Vector3 diff = target - from;
		Vector3 flat = new Vector3( diff.x, 0f, diff.z );
		float x = flat.magnitude;
		float y = diff.y;
		if( x < 0.0001f )
		{
			return Vector3.up * ( y >= 0f ? speed : -speed );
		}
		flat /= x;

		float v2 = speed * speed;
		float root = v2 * v2 - gravity * ( gravity * x * x + 2f * y * v2 );
		float angle;
		if( root < 0f || gravity <= 0f )
		{
			angle = gravity <= 0f ? Mathf.Atan2( y, x ) : Mathf.PI * 0.25f;
		}
		else
		{
			angle = (float)System.Math.Atan( ( v2 - Mathf.Sqrt( root ) ) / ( gravity * x ) );
		}
		return flat * ( speed * Mathf.Cos( angle ) ) + Vector3.up * ( speed * Mathf.Sin( angle ) );
	}

	/// <summary>
	/// Turns a gyroscope attitude (right-handed, device frame) into a Unity rotation for a camera
	/// held in landscape, with its forward and up directions.
	/// </summary>
	public static Quaternion GetRotFromGyroQuat( Quaternion attitude, out Vector3 forward, out Vector3 up )
	{
		Quaternion rot = Quaternion.Euler( 90f, 0f, 0f ) * new Quaternion( attitude.x, attitude.y, -attitude.z, -attitude.w );
		forward = rot * Vector3.forward;
		up = rot * Vector3.up;
		return rot;
	}
}
