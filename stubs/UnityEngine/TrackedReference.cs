// Stand-in for the Unity engine (UnityEngine): TrackedReference, the base of engine-owned values
// such as AnimationState. One that its owner has dropped (m_invalid) compares equal to null and
// converts to false, like a destroyed Object.
namespace UnityEngine
{
	public class TrackedReference
	{
		internal bool m_invalid;

		protected TrackedReference()
		{
		}

		static bool IsNull(TrackedReference r) { return (object)r == null || r.m_invalid; }

		static bool Same(TrackedReference a, TrackedReference b)
		{
			if ((object)a == null) return IsNull(b);
			if ((object)b == null) return a.m_invalid;
			return ReferenceEquals(a, b);
		}

		public static bool operator ==(TrackedReference a, TrackedReference b) { return Same(a, b); }
		public static bool operator !=(TrackedReference a, TrackedReference b) { return !Same(a, b); }
		public static implicit operator bool(TrackedReference r) { return !IsNull(r); }

		public override bool Equals(object other)
		{
			if (other != null && !(other is TrackedReference)) return false;
			return Same(this, other as TrackedReference);
		}

		public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }
	}
}
