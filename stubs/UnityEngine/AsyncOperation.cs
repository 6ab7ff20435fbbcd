// Stand-in for the Unity engine (UnityEngine): AsyncOperation, a background job such as loading a
// level. Here its work runs at the start of the next frame, and then it is done.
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
			AsyncOperation[] list = s_pending.ToArray();
			s_pending.Clear();
			foreach (AsyncOperation op in list)
			{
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
		}

		internal static void Reset() { s_pending.Clear(); }
	}
}
