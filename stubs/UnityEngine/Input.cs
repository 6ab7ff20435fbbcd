// Stand-in for the Unity engine (UnityEngine): Input, with Touch, KeyCode, DeviceOrientation and
// Gyroscope. Nothing is read from a device: the host sets the input between frames with
//   Input.SetMouse(Vector3 position, bool held)   mouse position and left button, kept until set
//                                                 again; GetMouseButtonDown(0) is true in the
//                                                 first frame the button is held
//   Input.SetTouches(params Touch[] touches)      the fingers on the screen, new Touch(id, pos),
//                                                 kept until set again (SetTouches() lifts them).
//                                                 Each frame works out the phase: Began for a new
//                                                 finger, Moved or Stationary after, and a lifted
//                                                 finger is reported once more as Ended
//   Input.PressKey(KeyCode key)                   the key goes up in the next frame: GetKeyUp(key)
//                                                 is true during that frame only
//   Input.SetAxis(string axisName, float value)   GetAxis(axisName), kept until set again
//   Input.SetAcceleration(Vector3 acceleration)   kept until set again (default: none)
//   Input.SetDeviceOrientation(DeviceOrientation orientation)   default LandscapeLeft
// Screen positions are pixels from the bottom left of the 960x640 screen. Host.Reset clears all.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		static Vector3 s_mousePosition;
		static bool s_mouseHeld, s_mouseHeldInFrame, s_mouseDownInFrame;
		static Touch[] s_hostTouches = new Touch[0];
		static Touch[] s_touches = new Touch[0];
		static readonly HashSet<KeyCode> s_keysPressed = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_keysUpInFrame = new HashSet<KeyCode>();
		static readonly Dictionary<string, float> s_axes = new Dictionary<string, float>();
		static Vector3 s_acceleration;
		static DeviceOrientation s_orientation = DeviceOrientation.LandscapeLeft;
		static readonly Gyroscope s_gyro = new Gyroscope();

		// --- the host's side ---

		public static void SetMouse(Vector3 position, bool held)
		{
			s_mousePosition = position;
			s_mouseHeld = held;
		}

		public static void SetTouches(params Touch[] touches)
		{
			s_hostTouches = touches != null ? (Touch[])touches.Clone() : new Touch[0];
		}

		public static void PressKey(KeyCode key) { s_keysPressed.Add(key); }
		public static void SetAxis(string axisName, float value) { s_axes[axisName] = value; }
		public static void SetAcceleration(Vector3 acceleration) { s_acceleration = acceleration; }
		public static void SetDeviceOrientation(DeviceOrientation orientation) { s_orientation = orientation; }

		internal static void BeginFrame()
		{
			s_mouseDownInFrame = s_mouseHeld && !s_mouseHeldInFrame;
			s_mouseHeldInFrame = s_mouseHeld;
			s_keysUpInFrame.Clear();
			s_keysUpInFrame.UnionWith(s_keysPressed);
			s_keysPressed.Clear();
			List<Touch> frame = new List<Touch>();
			foreach (Touch t in s_hostTouches)
			{
				TouchPhase phase = TouchPhase.Began;
				foreach (Touch before in s_touches)
				{
					if (before.fingerId == t.fingerId && before.phase != TouchPhase.Ended) phase = before.position == t.position ? TouchPhase.Stationary : TouchPhase.Moved;
				}
				frame.Add(new Touch(t.fingerId, t.position, phase));
			}
			foreach (Touch before in s_touches)
			{
				if (before.phase != TouchPhase.Ended && Array.FindIndex(s_hostTouches, t => t.fingerId == before.fingerId) < 0) frame.Add(new Touch(before.fingerId, before.position, TouchPhase.Ended));
			}
			s_touches = frame.ToArray();
		}

		internal static void Reset()
		{
			s_mousePosition = Vector3.zero;
			s_mouseHeld = s_mouseHeldInFrame = s_mouseDownInFrame = false;
			s_hostTouches = new Touch[0];
			s_touches = new Touch[0];
			s_keysPressed.Clear();
			s_keysUpInFrame.Clear();
			s_axes.Clear();
			s_acceleration = Vector3.zero;
			s_orientation = DeviceOrientation.LandscapeLeft;
			s_gyro.enabled = false;
		}

		// --- the engine's side ---

		public static Vector3 mousePosition { get { return s_mousePosition; } }
		public static bool GetMouseButton(int button) { return button == 0 && s_mouseHeldInFrame; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && s_mouseDownInFrame; }
		public static bool GetKeyUp(KeyCode key) { return s_keysUpInFrame.Contains(key); }

		public static float GetAxis(string axisName)
		{
			return s_axes.TryGetValue(axisName, out float value) ? value : 0f;
		}

		public static int touchCount { get { return s_touches.Length; } }
		public static Touch[] touches { get { return (Touch[])s_touches.Clone(); } }
		public static Vector3 acceleration { get { return s_acceleration; } }
		public static DeviceOrientation deviceOrientation { get { return s_orientation; } }
		public static Gyroscope gyro { get { return s_gyro; } }
	}

	public struct Touch
	{
		readonly int m_fingerId;
		readonly Vector2 m_position;
		readonly TouchPhase m_phase;

		public Touch(int fingerId, Vector2 position) : this(fingerId, position, TouchPhase.Began)
		{
		}

		internal Touch(int fingerId, Vector2 position, TouchPhase phase)
		{
			m_fingerId = fingerId;
			m_position = position;
			m_phase = phase;
		}

		public int fingerId { get { return m_fingerId; } }
		public Vector2 position { get { return m_position; } }
		public TouchPhase phase { get { return m_phase; } }
	}

	public enum TouchPhase
	{
		Began,
		Moved,
		Stationary,
		Ended,
		Canceled,
	}

	// No gyroscope here (SystemInfo.supportsGyroscope is false); it holds still.
	public sealed class Gyroscope
	{
		internal Gyroscope()
		{
		}

		public bool enabled { get; set; }
		public Quaternion attitude { get { return Quaternion.identity; } }
	}

	public enum KeyCode
	{
		Backspace = 8,
		Return = 13,
		Escape = 27,
		BackQuote = 96,
		UpArrow = 273,
		DownArrow = 274,
		Menu = 319,
	}

	public enum DeviceOrientation
	{
		LandscapeLeft = 3,
		LandscapeRight = 4,
	}
}
