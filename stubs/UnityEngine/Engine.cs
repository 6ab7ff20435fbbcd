// Stand-in for the Unity engine (UnityEngine): the inner workings the public types share.
// - Script messages are methods found by name, public or not, on the script's class and its
//   base classes (down to the engine's own). A message with an argument goes to a method taking
//   one parameter of a fitting type, else to one taking none. A message that returns an
//   IEnumerator runs as a coroutine. An exception in a script is printed and collected in
//   Host.Exceptions, and the frame goes on.
// - Activation: a script on an active scene object gets Awake once (even when disabled), then
//   OnEnable when enabled; OnDisable when it is disabled, its object made inactive or destroyed;
//   OnDestroy when destroyed after it had Awake. Objects loaded from Resources get none.
// - Classes named in prefabs and AddComponent("Name") are looked up across the loaded
//   assemblies (and those they reference).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Engine
	{
		// Scripts of the scene, in creation order.
		internal static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
		static readonly Dictionary<(Type, string), MethodInfo[]> s_methods = new Dictionary<(Type, string), MethodInfo[]>();
		static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>();
		static bool s_loadedReferences;

		// --- messages ---

		static MethodInfo[] Methods(Type type, string name)
		{
			if (!s_methods.TryGetValue((type, name), out MethodInfo[] found))
			{
				List<MethodInfo> list = new List<MethodInfo>();
				for (Type t = type; t != null && t.Assembly != typeof(Engine).Assembly; t = t.BaseType)
				{
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (m.Name == name && !m.IsGenericMethodDefinition) list.Add(m);
					}
				}
				found = list.ToArray();
				s_methods[(type, name)] = found;
			}
			return found;
		}

		internal static MethodInfo FindMessage(Type type, string name, bool hasArg, object arg)
		{
			MethodInfo[] methods = Methods(type, name);
			foreach (MethodInfo m in methods)
			{
				ParameterInfo[] p = m.GetParameters();
				if (!hasArg && p.Length == 0) return m;
				if (hasArg && p.Length == 1 && (arg == null ? !p[0].ParameterType.IsValueType : p[0].ParameterType.IsInstanceOfType(arg))) return m;
			}
			if (hasArg)
			{
				foreach (MethodInfo m in methods)
				{
					if (m.GetParameters().Length == 0) return m;
				}
			}
			return null;
		}

		internal static object Invoke(MonoBehaviour mb, MethodInfo method, object arg)
		{
			try
			{
				return method.Invoke(mb, method.GetParameters().Length == 0 ? null : new object[] { arg });
			}
			catch (TargetInvocationException e)
			{
				Report(e.InnerException ?? e);
				return null;
			}
		}

		internal static bool Call(MonoBehaviour mb, string name, bool hasArg, object arg)
		{
			MethodInfo method = FindMessage(mb.GetType(), name, hasArg, arg);
			if (method == null) return false;
			IEnumerator routine = Invoke(mb, method, arg) as IEnumerator;
			if (routine != null) mb.StartCoroutine(routine);
			return true;
		}

		// Sends a message to every script on the object, enabled or not. True if one had it.
		// (Physics uses it for the trigger and collision messages.)
		internal static bool SendToScripts(GameObject go, string name, bool hasArg, object arg)
		{
			bool received = false;
			foreach (Component c in go.m_components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && !mb.m_destroyed && Call(mb, name, hasArg, arg)) received = true;
			}
			return received;
		}

		// Sends a message to every script on an active scene object.
		internal static void SendToAll(string name, bool hasArg, object arg)
		{
			foreach (MonoBehaviour mb in s_behaviours.ToArray())
			{
				if (!mb.m_destroyed && mb.m_awake && mb.m_gameObject.activeInHierarchy) Call(mb, name, hasArg, arg);
			}
		}

		internal static void Report(Exception e)
		{
			Host.Exceptions.Add(e);
			Debug.LogError("Exception: " + e);
		}

		// --- activation ---

		// Brings a script's messages in line with its object's activity and its enabled flag.
		internal static void Refresh(MonoBehaviour mb)
		{
			GameObject go = mb.m_gameObject;
			if (mb.m_destroyed || mb.m_dying || go == null || go.m_isAsset || go.m_dying) return;
			bool active = go.activeInHierarchy;
			if (active && !mb.m_awake)
			{
				mb.m_awake = true;
				Call(mb, "Awake", false, null);
				active = !mb.m_destroyed && go.activeInHierarchy;
			}
			bool on = active && mb.enabled && !mb.m_dying;
			if (on != mb.m_isOn)
			{
				mb.m_isOn = on;
				Call(mb, on ? "OnEnable" : "OnDisable", false, null);
			}
			if (!active) Coroutine.StopAll(mb);
		}

		internal static void RefreshTree(GameObject root)
		{
			if (root.m_isAsset || root.m_destroyed) return;
			foreach (GameObject go in root.Tree())
			{
				foreach (Component c in go.m_components.ToArray())
				{
					if (c is MonoBehaviour) Refresh((MonoBehaviour)c);
				}
			}
		}

		// The first half of destroying a script: OnDisable if it was on.
		internal static void Disable(MonoBehaviour mb)
		{
			if (!mb.m_isOn) return;
			mb.m_isOn = false;
			Call(mb, "OnDisable", false, null);
		}

		// The second half: OnDestroy if it had Awake; its coroutines stop.
		internal static void Kill(MonoBehaviour mb)
		{
			if (mb.m_awake) Call(mb, "OnDestroy", false, null);
			Coroutine.StopAll(mb);
		}

		// --- frame passes ---

		// Start for every script that is on and not yet started (also those made meanwhile).
		internal static void StartPass()
		{
			for (int round = 0; round < 10; round++)
			{
				bool any = false;
				foreach (MonoBehaviour mb in s_behaviours.ToArray())
				{
					if (!mb.m_isOn || mb.m_started || mb.m_destroyed) continue;
					mb.m_started = true;
					any = true;
					Call(mb, "Start", false, null);
				}
				if (!any) return;
			}
		}

		// Update, LateUpdate or FixedUpdate for every started script that is on.
		internal static void Each(string name)
		{
			foreach (MonoBehaviour mb in s_behaviours.ToArray())
			{
				if (!mb.m_isOn || !mb.m_started || mb.m_destroyed) continue;
				MethodInfo method = FindMessage(mb.GetType(), name, false, null);
				if (method != null) Invoke(mb, method, null);
			}
		}

		internal static void Compact()
		{
			s_behaviours.RemoveAll(mb => mb.m_destroyed);
			GameObject.s_scene.RemoveAll(go => go.m_destroyed);
		}

		// --- classes by name ---

		internal static Type FindType(string name, Type baseType)
		{
			if (s_types.TryGetValue(name, out Type cached) && baseType.IsAssignableFrom(cached)) return cached;
			Type type = Search(name, baseType);
			if (type == null && !s_loadedReferences)
			{
				s_loadedReferences = true;
				foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
				{
					foreach (AssemblyName r in a.GetReferencedAssemblies())
					{
						try { Assembly.Load(r); } catch (Exception) { }
					}
				}
				try { Assembly.Load("Assembly-CSharp"); } catch (Exception) { }
				type = Search(name, baseType);
			}
			if (type != null) s_types[name] = type;
			return type;
		}

		static Type Search(string name, Type baseType)
		{
			Type type = typeof(Engine).Assembly.GetType("UnityEngine." + name, false);
			if (type != null && baseType.IsAssignableFrom(type)) return type;
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				type = a.GetType(name, false);
				if (type != null && baseType.IsAssignableFrom(type)) return type;
			}
			return null;
		}
	}
}
