// Stand-in for the Unity engine (UnityEngine): AsyncOperation, a background job such as loading a
// level. Here the pending operations run one a frame, the oldest first, as the engine finishes
// async level loads one at a time in the order they were asked for: at the start of a frame the
// oldest pending operation's work runs, and then it is done.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		static readonly List<AsyncOperation> s_pending = new List<AsyncOperation>();
		readonly Action m_work;
		bool m_done;

		internal AsyncOperation(Action work)
		{
			m_work = work;
			s_pending.Add(this);
		}

		public bool isDone { get { return m_done; } }
		public float progress { get { return m_done ? 1f : 0f; } }

		internal static void CompletePending()
		{
			if (s_pending.Count == 0) return;
			AsyncOperation op = s_pending[0];
			s_pending.RemoveAt(0);
			try
			{
				if (op.m_work != null) op.m_work();
			}
			catch (Exception e)
			{
				Engine.Report(e);
			}
			op.m_done = true;
		}

		internal static void Reset() { s_pending.Clear(); }
	}
}
