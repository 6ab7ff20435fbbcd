// Stand-in for the Unity engine (UnityEngine): Object.Instantiate. A GameObject (or the
// GameObject of a component) is copied with everything below it into the scene, then its
// scripts get Awake/OnEnable where the copy is active. The top copy is named "<name>(Clone)";
// Instantiate(original, position, rotation) places it, else it takes the original's world
// position and rotation. Copied per object: name, tag, layer, active flag, the Transform's local
// values, and every component with its fields:
// - the game's scripts: the fields the engine saves, i.e. public ones and those marked
//   [SerializeField] (not static, readonly or [NonSerialized]); other fields keep the values the
//   new script's constructor gave them;
// - the engine's own components: all their fields.
// Values copied: numbers, strings, enums, structs; arrays and List<T> as new ones; objects of
// [Serializable] classes (and the engine's plain classes) as new ones; references to objects
// inside the copied tree point at their copies, references outside it (assets, other objects)
// stay. Other values (dictionaries, delegates, ...) are not copied.
// Anything else that is an Object (a Material, a Mesh, ...) is copied field by field.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Cloner
	{
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static Object Instantiate(Object original, bool place, Vector3 position, Quaternion rotation)
		{
			if (!original) throw new ArgumentException("The thing you want to instantiate is null.");
			GameObject source = original as GameObject;
			if ((object)source == null && original is Component) source = ((Component)original).m_gameObject;
			if ((object)source == null)
			{
				Object copy = original.ShallowCopy();
				copy.name = original.name + "(Clone)";
				return copy;
			}

			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			List<Component> components = new List<Component>();
			GameObject top = CopyTree(source, null, map, components);
			foreach (Component c in components) CopyFields(c, map[c], map);
			top.name = source.name + "(Clone)";
			top.transform.m_localPosition = place ? position : source.transform.position;
			top.transform.m_localRotation = place ? rotation : source.transform.rotation;
			Engine.RefreshTree(top);
			return map[original];
		}

		static GameObject CopyTree(GameObject source, Transform parent, Dictionary<Object, Object> map, List<Component> components)
		{
			GameObject copy = new GameObject(source.name);
			copy.tag = source.tag;
			copy.layer = source.layer;
			copy.m_activeSelf = source.m_activeSelf;
			map[source] = copy;
			Transform from = source.transform, to = copy.transform;
			map[from] = to;
			to.m_localPosition = from.m_localPosition;
			to.m_localRotation = from.m_localRotation;
			to.m_localScale = from.m_localScale;
			if (parent != null) to.Link(parent);
			foreach (Component c in source.m_components)
			{
				if (c.m_destroyed || c is Transform) continue;
				map[c] = copy.AttachComponent(c.GetType());
				components.Add(c);
			}
			foreach (Transform child in from.m_children) CopyTree(child.m_gameObject, to, map, components);
			return copy;
		}

		static void CopyFields(object source, object target, Dictionary<Object, Object> map)
		{
			for (Type t = source.GetType(); t != null && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
			{
				if (t == typeof(MonoBehaviour)) continue;
				bool engine = t.Assembly == typeof(Object).Assembly;
				foreach (FieldInfo f in t.GetFields(Fields))
				{
					if (!Copied(f, engine)) continue;
					if (TryCopy(f.GetValue(source), map, 0, out object value)) f.SetValue(target, value);
				}
			}
		}

		// The game's fields as the engine saves them; all of the engine's own.
		static bool Copied(FieldInfo f, bool engine)
		{
			if ((f.Attributes & FieldAttributes.NotSerialized) != 0) return false;
			return engine || (!f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)));
		}

		static object New(Type type)
		{
			try
			{
				return Activator.CreateInstance(type, true);
			}
			catch (MissingMethodException)
			{
				return RuntimeHelpers.GetUninitializedObject(type);
			}
		}

		static bool TryCopy(object value, Dictionary<Object, Object> map, int depth, out object copy)
		{
			copy = value;
			if (value == null || value is string) return true;
			Object o = value as Object;
			if ((object)o != null)
			{
				if (map.TryGetValue(o, out Object mapped)) copy = mapped;
				return true;
			}
			Type type = value.GetType();
			if (type.IsPrimitive || type.IsEnum || value is decimal) return true;
			if (depth > 10 || value is Delegate) return false;
			Array array = value as Array;
			if (array != null)
			{
				if (array.Rank != 1) return false;
				Array newArray = Array.CreateInstance(type.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++)
				{
					if (TryCopy(array.GetValue(i), map, depth + 1, out object item)) newArray.SetValue(item, i);
				}
				copy = newArray;
				return true;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)value)
				{
					list.Add(TryCopy(item, map, depth + 1, out object itemCopy) ? itemCopy : null);
				}
				copy = list;
				return true;
			}
			bool engine = type.Assembly == typeof(Object).Assembly;
			if (!type.IsValueType && !engine && !type.IsDefined(typeof(SerializableAttribute), false)) return false;
			object target = type.IsValueType ? value : New(type);
			for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(Fields))
				{
					if (!Copied(f, engine)) continue;
					if (TryCopy(f.GetValue(value), map, depth + 1, out object fieldCopy)) f.SetValue(target, fieldCopy);
				}
			}
			copy = target;
			return true;
		}
	}
}
