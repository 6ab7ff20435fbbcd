// Stand-in for the Unity engine (UnityEngine): Object, the base of everything the engine owns.
// A destroyed object compares equal to null and converts to false, as in the engine. Destroy
// takes effect at the end of the frame, DestroyImmediate at once. Instantiate is in Cloner.cs.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		static int s_nextId;
		// Every object made, weakly held, for Resources.FindObjectsOfTypeAll.
		static readonly List<WeakReference<Object>> s_all = new List<WeakReference<Object>>();
		static int s_pruneAt = 1024;
		internal static readonly List<Object> s_pendingDestroy = new List<Object>();

		internal int m_id;
		internal bool m_destroyed;
		internal bool m_dying;
		internal bool m_pendingDestroy;
		internal bool m_isAsset;
		string m_name = "";

		public Object()
		{
			Register();
		}

		void Register()
		{
			m_id = ++s_nextId;
			if (s_all.Count >= s_pruneAt)
			{
				s_all.RemoveAll(w => !w.TryGetTarget(out Object o) || o.m_destroyed);
				s_pruneAt = Math.Max(1024, s_all.Count * 2);
			}
			s_all.Add(new WeakReference<Object>(this));
		}

		public string name
		{
			get { return GetName(); }
			set { SetName(value); }
		}

		internal virtual string GetName() { return m_name; }
		internal virtual void SetName(string value) { m_name = value; }

		public HideFlags hideFlags { get; }

		// Loaded from Resources (or part of a loaded prefab), not in the scene.
		internal bool IsAsset
		{
			get
			{
				Component c = this as Component;
				return c != null ? c.m_gameObject != null && c.m_gameObject.m_isAsset : m_isAsset;
			}
		}

		static bool IsNull(Object o)
		{
			return (object)o == null || o.m_destroyed;
		}

		static bool Same(Object a, Object b)
		{
			if ((object)a == null) return IsNull(b);
			if ((object)b == null) return a.m_destroyed;
			return ReferenceEquals(a, b);
		}

		public static bool operator ==(Object a, Object b) { return Same(a, b); }
		public static bool operator !=(Object a, Object b) { return !Same(a, b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }

		public override bool Equals(object other)
		{
			if (other != null && !(other is Object)) return false;
			return Same(this, other as Object);
		}

		public override int GetHashCode() { return m_id; }

		public override string ToString()
		{
			return m_destroyed ? "null" : name + " (" + GetType().FullName + ")";
		}

		// --- destruction ---

		public static void Destroy(Object obj)
		{
			if (IsNull(obj) || obj.m_pendingDestroy) return;
			if (obj.IsAsset)
			{
				Debug.LogError("Destroying assets is not permitted: " + obj.name);
				return;
			}
			obj.m_pendingDestroy = true;
			s_pendingDestroy.Add(obj);
		}

		public static void DestroyObject(Object obj) { Destroy(obj); }

		public static void DestroyImmediate(Object obj)
		{
			if (!IsNull(obj)) DestroyNow(obj);
		}

		internal static void DestroyPending()
		{
			while (s_pendingDestroy.Count > 0)
			{
				Object[] list = s_pendingDestroy.ToArray();
				s_pendingDestroy.Clear();
				foreach (Object o in list) DestroyNow(o);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.m_destroyed || obj.m_dying) return;
			GameObject go = obj as GameObject;
			Component c = obj as Component;
			if (go != null) go.DestroyTree();
			else if (c is Transform) Debug.LogError("The Transform of " + c.name + " can't be destroyed; destroy the GameObject instead");
			else if (c != null) c.m_gameObject.DestroyComponent(c);
			else obj.m_destroyed = true;
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if ((object)go == null && target is Component) go = ((Component)target).m_gameObject;
			if (go && !go.m_isAsset) go.transform.root.gameObject.m_dontDestroyOnLoad = true;
		}

		// --- copies ---

		public static Object Instantiate(Object original)
		{
			return Cloner.Instantiate(original, false, default(Vector3), default(Quaternion));
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Cloner.Instantiate(original, true, position, rotation);
		}

		// A copy with a new identity, for objects that are not GameObjects or components.
		internal Object ShallowCopy()
		{
			Object copy = (Object)MemberwiseClone();
			copy.m_pendingDestroy = false;
			copy.m_isAsset = false;
			copy.Register();
			return copy;
		}

		// --- finding ---

		public static Object FindObjectOfType(Type type)
		{
			List<Object> found = SceneObjects(type, false);
			return found.Count > 0 ? found[0] : null;
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			return ToArray(type, SceneObjects(type, false));
		}

		public static Object[] FindSceneObjectsOfType(Type type)
		{
			return FindObjectsOfType(type);
		}

		// GameObjects and components of the scene (not assets) that are of the type.
		internal static List<Object> SceneObjects(Type type, bool includeInactive)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in GameObject.s_scene)
			{
				if (go.m_destroyed || (!includeInactive && !go.activeInHierarchy)) continue;
				if (type.IsInstanceOfType(go)) found.Add(go);
				foreach (Component c in go.m_components)
				{
					if (!c.m_destroyed && type.IsInstanceOfType(c)) found.Add(c);
				}
			}
			return found;
		}

		// Every live object of the type: scene objects, active or not, and assets.
		internal static List<Object> AllObjects(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (WeakReference<Object> w in s_all)
			{
				if (w.TryGetTarget(out Object o) && !o.m_destroyed && type.IsInstanceOfType(o)) found.Add(o);
			}
			return found;
		}

		// An array of the asked type (so "as ViewFrame[]" works), as the engine returns.
		internal static Object[] ToArray(Type type, List<Object> list)
		{
			Object[] array = typeof(Object).IsAssignableFrom(type)
				? (Object[])Array.CreateInstance(type, list.Count)
				: new Object[list.Count];
			for (int i = 0; i < list.Count; i++) array[i] = list[i];
			return array;
		}
	}
}
