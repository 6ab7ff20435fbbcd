// Stand-in for the Unity engine (UnityEngine): Animation, AnimationState, AnimationClip, Motion and
// WrapMode. Nothing moves: a state only keeps its clock. Play (and CrossFade, which is the same
// here) stops the other states and plays the named one from the start unless it is already
// playing; its time runs with Time.time at its speed. A state that does not loop or clamp stops
// (and rewinds) when its time reaches the clip's length.
//
// Animation events and automatic play, declared in the data (Resources):
//   {"asset": "AnimationClip", "m_Length": 1.5,
//    "m_Events": [{"time": 1.5, "functionName": "OnDone", "stringParameter": "optional"}]}
//   {"type": "Animation", "m_Animation": "Resources:Path/To/Clip", "m_PlayAutomatically": true}
// Once a frame, after the scripts' Update and coroutines (Host.RunFrames), every enabled
// Animation on an active object first plays its default clip if m_PlayAutomatically is set and
// this copy has not played it yet (off by default), then fires the events of its playing states
// whose time was reached since the last frame (a looping state fires them again each loop; one
// that ended fires those up to its length): each is SendMessage(functionName[, stringParameter])
// to the object that holds the Animation.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode
	{
		Default = 0,
		Once = 1,
		Loop = 2,
		ClampForever = 8
	}

	public class Motion : Object
	{
	}

	// One event of a clip: functionName is sent at time (seconds), with stringParameter if set.
	[System.Serializable]
	public class AnimationEvent
	{
		public float time;
		public string functionName;
		public string stringParameter;
	}

	public class AnimationClip : Motion
	{
		// Seconds.
		[SerializeField]
		float m_Length;
		[SerializeField]
		internal AnimationEvent[] m_Events = new AnimationEvent[0];

		public float length
		{
			get { return m_Length; }
		}
	}

	public sealed class AnimationState : TrackedReference
	{
		AnimationClip m_Clip;
		string m_Name;
		bool m_Enabled;
		float m_Speed = 1f;
		// time = m_Time + (Time.time - m_Clock) * speed while enabled
		float m_Time;
		float m_Clock;
		WrapMode m_WrapMode = WrapMode.Default;
		// The events are fired up to m_Fired; this play has reached m_Reached.
		float m_Fired = -1f;
		float m_Reached;

		internal AnimationState(AnimationClip clip, string name)
		{
			m_Clip = clip;
			m_Name = name;
		}

		public AnimationClip clip { get { return m_Clip; } }
		public string name { get { return m_Name; } }
		public float length { get { return m_Clip != null ? m_Clip.length : 0f; } }

		public bool enabled
		{
			get
			{
				Advance();
				return m_Enabled;
			}
		}

		public WrapMode wrapMode
		{
			set
			{
				Advance();
				m_WrapMode = value;
			}
		}

		public float time
		{
			get
			{
				Advance();
				return m_Time;
			}
			set
			{
				Advance();
				m_Time = value;
			}
		}

		public float speed
		{
			get { return m_Speed; }
			set
			{
				Advance();
				m_Speed = value;
			}
		}

		public float normalizedTime
		{
			get
			{
				Advance();
				float len = length;
				return len > 0f ? m_Time / len : (m_Enabled ? 0f : 1f);
			}
			set { time = value * length; }
		}

		public float normalizedSpeed
		{
			set
			{
				float len = length;
				speed = len > 0f ? value * len : value;
			}
		}

		// Brings m_Time up to now; ends a state that ran past its end.
		void Advance()
		{
			float now = Time.time;
			if (m_Enabled)
			{
				m_Time += (now - m_Clock) * m_Speed;
				m_Reached = Mathf.Max(m_Reached, m_Time);
				if ((m_WrapMode == WrapMode.Default || m_WrapMode == WrapMode.Once) && (m_Time >= length || m_Time < 0f))
				{
					m_Reached = Mathf.Min(m_Reached, length);
					m_Enabled = false;
					m_Time = 0f;
				}
			}
			m_Clock = now;
		}

		internal void Start()
		{
			Advance();
			if (!m_Enabled)
			{
				m_Time = 0f;
				m_Enabled = true;
				m_Fired = -1f;
				m_Reached = 0f;
			}
		}

		internal void FireEvents(GameObject go)
		{
			Advance();
			if (m_Clip == null || m_Reached <= m_Fired) return;
			float from = m_Fired;
			float to = m_Reached;
			m_Fired = to;
			foreach (AnimationEvent e in m_Clip.m_Events)
			{
				for (float t = e.time; t <= to; t += length)
				{
					if (t > from)
					{
						if (string.IsNullOrEmpty(e.stringParameter)) go.SendMessage(e.functionName);
						else go.SendMessage(e.functionName, e.stringParameter);
					}
					if (m_WrapMode != WrapMode.Loop || length <= 0f) break;
				}
			}
		}

		internal void Stop()
		{
			Advance();
			m_Enabled = false;
			m_Time = 0f;
		}
	}

	public class Animation : Behaviour, IEnumerable
	{
		// The default clip, and every clip this component can play.
		[SerializeField]
		AnimationClip m_Animation;
		[SerializeField]
		AnimationClip[] m_Animations = new AnimationClip[0];
		[SerializeField]
		bool m_PlayAutomatically;
		// The copy that has played automatically (a copy plays its own).
		[System.NonSerialized]
		Animation m_AutoPlayed;

		[System.NonSerialized]
		List<AnimationState> m_States;
		// The component the states were made for (a copy makes its own).
		[System.NonSerialized]
		Animation m_StatesOwner;

		List<AnimationState> States
		{
			get
			{
				if (m_States == null || m_StatesOwner != this)
				{
					m_States = new List<AnimationState>();
					m_StatesOwner = this;
					List<AnimationClip> clips = new List<AnimationClip>();
					if (m_Animations != null)
					{
						clips.AddRange(m_Animations);
					}
					if (m_Animation != null && !clips.Contains(m_Animation))
					{
						clips.Insert(0, m_Animation);
					}
					foreach (AnimationClip c in clips)
					{
						if (c != null)
						{
							m_States.Add(new AnimationState(c, c.name));
						}
					}
				}
				return m_States;
			}
		}

		public AnimationState this[string name]
		{
			get
			{
				foreach (AnimationState s in States)
				{
					if (s.name == name)
					{
						return s;
					}
				}
				return null;
			}
		}

		public IEnumerator GetEnumerator()
		{
			return States.ToArray().GetEnumerator();
		}

		public AnimationClip clip
		{
			get { return m_Animation; }
		}

		public bool isPlaying
		{
			get
			{
				foreach (AnimationState s in States)
				{
					if (s.enabled)
					{
						return true;
					}
				}
				return false;
			}
		}

		public AnimationClip GetClip(string name)
		{
			AnimationState s = this[name];
			return s != null ? s.clip : null;
		}

		public int GetClipCount()
		{
			return States.Count;
		}

		public bool Play()
		{
			return m_Animation != null && Play(m_Animation.name);
		}

		public bool Play(string animation)
		{
			AnimationState target = this[animation];
			if (target == null)
			{
				return false;
			}
			foreach (AnimationState s in States)
			{
				if (s != target)
				{
					s.Stop();
				}
			}
			target.Start();
			return true;
		}

		public void CrossFade(string animation, float fadeLength)
		{
			Play(animation);
		}

		// Once a frame (Host): automatic play, then the events reached (see the top of this file).
		internal static void UpdateAll()
		{
			foreach (Animation a in (Animation[])FindObjectsOfType(typeof(Animation)))
			{
				if (!a.enabled || !a.gameObject.activeInHierarchy) continue;
				if (a.m_PlayAutomatically && a.m_AutoPlayed != a)
				{
					a.m_AutoPlayed = a;
					a.Play();
				}
				foreach (AnimationState s in a.States.ToArray())
				{
					if (a.gameObject.activeInHierarchy) s.FireEvents(a.gameObject);
				}
			}
		}
	}
}
