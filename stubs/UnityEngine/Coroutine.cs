// Stand-in for the Unity engine (UnityEngine): Coroutine, a script's IEnumerator run across
// frames. It runs at once up to its first yield; then, after Update each frame, it resumes when
// what it yielded is over: null (the next frame), WaitForSeconds (scaled time), an
// AsyncOperation (done), a Coroutine or a nested IEnumerator (finished; a nested IEnumerator
// runs as a coroutine of the same script), or WaitForFixedUpdate (after the next fixed step).
// A coroutine stops when its script is destroyed or its GameObject made inactive.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Coroutine : YieldInstruction
	{
		static readonly List<Coroutine> s_running = new List<Coroutine>();

		MonoBehaviour m_owner;
		IEnumerator m_routine;
		bool m_done;
		object m_wait;
		int m_frame;
		float m_until;

		Coroutine()
		{
		}

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine co = new Coroutine();
			co.m_owner = owner;
			co.m_routine = routine;
			owner.m_coroutines++;
			s_running.Add(co);
			co.Step();
			return co;
		}

		void Step()
		{
			while (!m_done)
			{
				bool more;
				try
				{
					more = m_routine.MoveNext();
				}
				catch (Exception e)
				{
					Engine.Report(e);
					more = false;
				}
				if (m_done) return;
				if (!more)
				{
					Finish();
					return;
				}
				object wait = m_routine.Current;
				if (wait is IEnumerator) wait = Start(m_owner, (IEnumerator)wait);
				if (wait is Coroutine && ((Coroutine)wait).m_done) continue;
				m_wait = wait;
				m_frame = Time.frameCount;
				if (wait is WaitForSeconds) m_until = Time.time + ((WaitForSeconds)wait).m_seconds;
				return;
			}
		}

		void Finish()
		{
			End();
			foreach (Coroutine co in s_running.ToArray())
			{
				if (!co.m_done && co.m_wait == this) co.Step();
			}
		}

		void End()
		{
			if (m_done) return;
			m_done = true;
			m_owner.m_coroutines--;
		}

		bool Ready(bool fixedStep)
		{
			if (m_wait is WaitForFixedUpdate) return fixedStep;
			if (fixedStep) return false;
			if (m_wait is Coroutine) return ((Coroutine)m_wait).m_done;
			if (m_wait is AsyncOperation) return ((AsyncOperation)m_wait).isDone;
			if (Time.frameCount <= m_frame) return false;
			if (m_wait is WaitForSeconds) return Time.time >= m_until;
			return true;
		}

		// Resumes the coroutines whose wait is over: after a fixed step, or after Update.
		internal static void ResumeAll(bool fixedStep)
		{
			foreach (Coroutine co in s_running.ToArray())
			{
				if (!co.m_done && co.Ready(fixedStep)) co.Step();
			}
			s_running.RemoveAll(co => co.m_done);
		}

		internal static void StopAll(MonoBehaviour owner)
		{
			if (owner.m_coroutines == 0) return;
			foreach (Coroutine co in s_running)
			{
				if (ReferenceEquals(co.m_owner, owner)) co.End();
			}
		}

		internal static void Reset() { s_running.Clear(); }
	}
}
