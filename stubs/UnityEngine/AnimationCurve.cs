// Stand-in for the Unity engine (UnityEngine): Keyframe and AnimationCurve. Evaluate interpolates
// linearly between the keys and holds the end values outside them.
using System;

namespace UnityEngine
{
	public struct Keyframe
	{
		float m_Time;
		float m_Value;

		public Keyframe(float time, float value)
		{
			m_Time = time;
			m_Value = value;
		}

		public float time { get { return m_Time; } set { m_Time = value; } }
		public float value { get { return m_Value; } set { m_Value = value; } }
	}

	[Serializable]
	public class AnimationCurve
	{
		Keyframe[] m_Keys;

		public AnimationCurve()
		{
			m_Keys = new Keyframe[0];
		}

		public AnimationCurve(params Keyframe[] keys)
		{
			this.keys = keys;
		}

		public Keyframe[] keys
		{
			get { return (Keyframe[])m_Keys.Clone(); }
			set
			{
				m_Keys = value != null ? (Keyframe[])value.Clone() : new Keyframe[0];
				Array.Sort(m_Keys, (a, b) => a.time.CompareTo(b.time));
			}
		}

		public float Evaluate(float time)
		{
			int n = m_Keys.Length;
			if (n == 0)
			{
				return 0f;
			}
			if (time <= m_Keys[0].time)
			{
				return m_Keys[0].value;
			}
			if (time >= m_Keys[n - 1].time)
			{
				return m_Keys[n - 1].value;
			}
			for (int i = 1; i < n; i++)
			{
				Keyframe b = m_Keys[i];
				if (time <= b.time)
				{
					Keyframe a = m_Keys[i - 1];
					float span = b.time - a.time;
					float t = span > 0f ? (time - a.time) / span : 1f;
					// Unity shapes this span by the keys' tangents, which Keyframe(time, value)
					// sets to zero, so Unity eases between the values where this stub blends
					// linearly.
					return a.value + (b.value - a.value) * t;
				}
			}
			return m_Keys[n - 1].value;
		}
	}
}
