// Stand-in for the Unity engine (UnityEngine): GameObject, a named holder of components with a
// Transform. "active" reads as active in the hierarchy (the object and all its parents) and
// sets the object's own flag; inactive objects get no messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		// Live GameObjects of the scene (not assets), in creation order.
		internal static readonly List<GameObject> s_scene = new List<GameObject>();
		// Set by the prefab loader: new GameObjects are assets, outside the scene.
		internal static bool s_makingAssets;

		internal readonly List<Component> m_components = new List<Component>();
		internal bool m_activeSelf = true;
		internal bool m_dontDestroyOnLoad;
		readonly Transform m_transform;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			this.name = name;
			m_isAsset = s_makingAssets;
			if (!m_isAsset) s_scene.Add(this);
			m_transform = (Transform)AttachComponent(typeof(Transform));
		}

		public Transform transform { get { return m_transform; } }
		public GameObject gameObject { get { return this; } }
		/// <summary>
		/// Any string is accepted as a tag here; Unity throws a UnityException when asked to set a
		/// tag that is not defined in the project's tag list.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		/// <summary>
		/// Any int is stored here; Unity accepts only layers 0 to 31 and logs an error for others.
		/// </summary>
		public int layer { get; set; }

		public bool active
		{
			get { return activeInHierarchy; }
			set
			{
				if (m_activeSelf == value) return;
				m_activeSelf = value;
				Engine.RefreshTree(this);
			}
		}

		internal bool activeInHierarchy
		{
			get
			{
				for (Transform t = m_transform; t != null; t = t.m_parent)
				{
					if (!t.m_gameObject.m_activeSelf) return false;
				}
				return true;
			}
		}

		public void SetActiveRecursively(bool state)
		{
			foreach (GameObject go in Tree()) go.m_activeSelf = state;
			Engine.RefreshTree(this);
		}

		public bool CompareTag(string tag) { return this.tag == tag; }

		// This object and all below it, parents first.
		internal List<GameObject> Tree()
		{
			List<GameObject> list = new List<GameObject>();
			AddTree(list);
			return list;
		}

		void AddTree(List<GameObject> list)
		{
			list.Add(this);
			foreach (Transform child in m_transform.m_children.ToArray()) child.m_gameObject.AddTree(list);
		}

		// --- components ---

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(string className)
		{
			Type type = Engine.FindType(className, typeof(Component));
			if (type == null)
			{
				Debug.LogError("AddComponent: no component class named " + className);
				return null;
			}
			return AddComponent(type);
		}

		public Component AddComponent(Type componentType)
		{
			foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				if (r.m_Type0 != null && GetComponentOf(r.m_Type0) == null) AddComponent(r.m_Type0);
			}
			Component c = AttachComponent(componentType);
			if (c is MonoBehaviour) Engine.Refresh((MonoBehaviour)c);
			return c;
		}

		// Creates and attaches a component without sending messages.
		internal Component AttachComponent(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			c.m_gameObject = this;
			m_components.Add(c);
			if (!m_isAsset && c is MonoBehaviour) Engine.s_behaviours.Add((MonoBehaviour)c);
			return c;
		}

		internal Component GetComponentOf(Type type)
		{
			foreach (Component c in m_components)
			{
				if (!c.m_destroyed && type.IsInstanceOfType(c)) return c;
			}
			return null;
		}

		// Components of the type on this object and below, depth first; inactive objects are
		// skipped unless asked.
		internal void CollectInChildren(Type type, bool includeInactive, List<Component> into, bool firstOnly)
		{
			if (!includeInactive && !activeInHierarchy) return;
			foreach (Component c in m_components)
			{
				if (c.m_destroyed || !type.IsInstanceOfType(c)) continue;
				into.Add(c);
				if (firstOnly) return;
			}
			foreach (Transform child in m_transform.m_children)
			{
				child.m_gameObject.CollectInChildren(type, includeInactive, into, firstOnly);
				if (firstOnly && into.Count > 0) return;
			}
		}

		internal static T[] ToArrayOf<T>(List<Component> list)
		{
			T[] array = new T[list.Count];
			for (int i = 0; i < list.Count; i++) array[i] = (T)(object)list[i];
			return array;
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponentOf(typeof(T));
		}

		public T[] GetComponents<T>()
		{
			List<Component> list = new List<Component>();
			foreach (Component c in m_components)
			{
				if (!c.m_destroyed && c is T) list.Add(c);
			}
			return ToArrayOf<T>(list);
		}

		public T GetComponentInChildren<T>()
		{
			List<Component> list = new List<Component>();
			CollectInChildren(typeof(T), false, list, true);
			return list.Count > 0 ? (T)(object)list[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<Component> list = new List<Component>();
			CollectInChildren(typeof(T), includeInactive, list, false);
			return ToArrayOf<T>(list);
		}

		// An array of the asked type, so that it casts to e.g. ParticleEmitter[].
		public Component[] GetComponentsInChildren(Type type)
		{
			List<Component> list = new List<Component>();
			CollectInChildren(type, false, list, false);
			Component[] array = (Component[])Array.CreateInstance(type, list.Count);
			list.CopyTo(array);
			return array;
		}

		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public GUIText guiText { get { return GetComponent<GUIText>(); } }

		// --- messages ---

		public void SendMessage(string methodName)
		{
			Send(methodName, false, null);
		}

		public void SendMessage(string methodName, object value)
		{
			Send(methodName, true, value);
		}

		void Send(string methodName, bool hasArg, object value)
		{
			if (m_destroyed || !activeInHierarchy) return;
			if (!Engine.SendToScripts(this, methodName, hasArg, value))
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}

		// --- destruction ---

		internal void DestroyTree()
		{
			List<GameObject> tree = Tree();
			foreach (GameObject go in tree) go.m_dying = true;
			foreach (GameObject go in tree)
			{
				foreach (Component c in go.m_components.ToArray())
				{
					if (c is MonoBehaviour) Engine.Disable((MonoBehaviour)c);
				}
			}
			foreach (GameObject go in tree)
			{
				foreach (Component c in go.m_components.ToArray())
				{
					if (c is MonoBehaviour) Engine.Kill((MonoBehaviour)c);
				}
			}
			m_transform.Unlink();
			foreach (GameObject go in tree)
			{
				foreach (Component c in go.m_components) c.m_destroyed = true;
				go.m_destroyed = true;
			}
		}

		internal void DestroyComponent(Component c)
		{
			c.m_dying = true;
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null)
			{
				Engine.Disable(mb);
				Engine.Kill(mb);
			}
			m_components.Remove(c);
			c.m_destroyed = true;
		}

		// --- finding ---

		public static GameObject Find(string name)
		{
			if (name.IndexOf('/') < 0)
			{
				foreach (GameObject go in s_scene)
				{
					if (!go.m_destroyed && go.name == name && go.activeInHierarchy) return go;
				}
				return null;
			}
			// A path: from a root when it starts with '/', else from any object.
			bool fromRoot = name.StartsWith("/");
			string path = name.TrimStart('/');
			int slash = path.IndexOf('/');
			string first = slash < 0 ? path : path.Substring(0, slash);
			string rest = slash < 0 ? "" : path.Substring(slash + 1);
			foreach (GameObject go in s_scene)
			{
				if (go.m_destroyed || go.name != first || (fromRoot && go.transform.m_parent != null)) continue;
				Transform t = rest.Length == 0 ? go.transform : go.transform.Find(rest);
				if (t != null && t.m_gameObject.activeInHierarchy) return t.m_gameObject;
			}
			return null;
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			GameObject[] all = FindGameObjectsWithTag(tag);
			return all.Length > 0 ? all[0] : null;
		}

		/// <summary>
		/// An undefined tag just finds nothing here, giving an empty array (so
		/// FindGameObjectWithTag gives null); Unity throws a UnityException for a tag that is not
		/// defined.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> found = new List<GameObject>();
			foreach (GameObject go in s_scene)
			{
				if (!go.m_destroyed && go.tag == tag && go.activeInHierarchy) found.Add(go);
			}
			return found.ToArray();
		}

		/// <summary>
		/// Every primitive gets an empty Mesh and a unit BoxCollider in this stub; Unity fills in
		/// the shape's mesh and gives a sphere a SphereCollider, a capsule a CapsuleCollider and a
		/// plane or quad a MeshCollider.
		/// </summary>
		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			GameObject go = new GameObject(type.ToString());
			Mesh mesh = new Mesh();
			mesh.name = type.ToString();
			go.AddComponent<MeshFilter>().sharedMesh = mesh;
			go.AddComponent<MeshRenderer>();
			go.AddComponent<BoxCollider>();
			return go;
		}
	}
}
