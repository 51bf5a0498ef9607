// Stand-in for the Unity engine: what Object.Instantiate does, cloning an object with its children, components and serialized fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Clones an object by reflection. For a GameObject, CloneTree first rebuilds the tree and
	/// records each original GameObject and component against its clone in one reference-keyed map.
	/// Only then are the components' fields copied, so CopyValue can point any reference into the
	/// original tree at its counterpart. FieldsOf picks, per type and cached, every field of engine
	/// types but only the serialized fields of the game's own types, stopping at the core base
	/// classes. An object outside any GameObject is copied through CloneShallow and its own fields
	/// alone, and a finished tree is placed and then passed to StandInEngine.ListClone.
	/// </summary>
	internal static class Cloner
	{
		private struct FieldCopy
		{
			public FieldInfo Field;
			public bool Engine;
		}

		private static readonly Dictionary<Type, FieldCopy[]> s_Fields = new Dictionary<Type, FieldCopy[]>();
		private static readonly Dictionary<Type, bool> s_Flat = new Dictionary<Type, bool>();
		private static readonly MethodInfo s_MemberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

		internal static Object Instantiate(Object original, Transform parent, Vector3? position, Quaternion? rotation)
		{
			if (original == null)
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject source = StandInEngine.GameObjectOf(original);
			if (source == null)
			{
				Object copy = original.CloneShallow();
				map[original] = copy;
				CopyFields(original, copy, map);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			GameObject clone = CloneTree(source, map);
			foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map))
			{
				if (pair.Key is Component)
				{
					CopyFields(pair.Key, pair.Value, map);
				}
			}
			clone.name = source.name + "(Clone)";
			Transform t = clone.m_Transform;
			if (position.HasValue)
			{
				t.position = position.Value;
				t.rotation = rotation.Value;
			}
			else if (parent != null)
			{
				t.SetParent(parent, false);
			}
			else
			{
				t.localPosition = source.m_Transform.position;
				t.localRotation = source.m_Transform.rotation;
			}
			StandInEngine.ListClone(clone);
			return (Object)map[original];
		}

		/// <summary>A GameObject of the same name, state and component types, with its children; nothing listed or woken yet.</summary>
		private static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
		{
			GameObject clone = new GameObject(source.name, false);
			clone.m_ActiveSelf = source.m_ActiveSelf;
			clone.tag = source.tag;
			clone.layer = source.layer;
			map[source] = clone;
			foreach (Component c in source.m_Components)
			{
				if (c is Transform transform)
				{
					if (c.GetType() != typeof(Transform))
					{
						clone.Attach(c.GetType());
					}
					clone.m_Transform.localPosition = transform.localPosition;
					clone.m_Transform.localRotation = transform.localRotation;
					clone.m_Transform.localScale = transform.localScale;
					map[c] = clone.m_Transform;
				}
				else
				{
					map[c] = clone.Attach(c.GetType());
				}
			}
			foreach (Transform child in source.m_Transform.m_Children)
			{
				CloneTree(child.m_GameObject, map).m_Transform.SetParent(clone.m_Transform, false);
			}
			return clone;
		}

		/// <summary>The engine's own types carry all their state; the game's types their serialized fields.</summary>
		private static bool IsEngineType(Type type)
		{
			string ns = type.Namespace;
			return ns != null && (ns.StartsWith("UnityEngine", StringComparison.Ordinal) || ns.StartsWith("TMPro", StringComparison.Ordinal));
		}

		private static bool IsCoreBase(Type t)
		{
			return t == typeof(Object) || t == typeof(Component) || t == typeof(Transform) || t == typeof(Behaviour) || t == typeof(MonoBehaviour);
		}

		/// <summary>The fields a copy carries, down to the engine's base classes (their state is copied by hand).</summary>
		private static FieldCopy[] FieldsOf(Type type)
		{
			if (s_Fields.TryGetValue(type, out FieldCopy[] fields))
			{
				return fields;
			}
			List<FieldCopy> list = new List<FieldCopy>();
			for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType) && !IsCoreBase(t); t = t.BaseType)
			{
				bool engine = IsEngineType(t);
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (engine || IsSerialized(f))
					{
						list.Add(new FieldCopy { Field = f, Engine = engine });
					}
				}
			}
			fields = list.ToArray();
			s_Fields[type] = fields;
			return fields;
		}

		/// <summary>Public or [SerializeField], not [NonSerialized] nor readonly, of a type the engine serializes.</summary>
		private static bool IsSerialized(FieldInfo f)
		{
			if (f.IsNotSerialized || f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
			{
				return false;
			}
			return IsSerializableType(f.FieldType, true);
		}

		private static bool IsSerializableType(Type type, bool allowCollection)
		{
			if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type))
			{
				return true;
			}
			if (type.IsArray)
			{
				return allowCollection && type.GetArrayRank() == 1 && IsSerializableType(type.GetElementType(), false);
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				return allowCollection && IsSerializableType(type.GetGenericArguments()[0], false);
			}
			return IsPlainSerializable(type);
		}

		/// <summary>The engine's structs, and the game's own [Serializable] classes and structs.</summary>
		private static bool IsPlainSerializable(Type type)
		{
			if (type.IsValueType && IsEngineType(type))
			{
				return true;
			}
			string ns = type.Namespace;
			return type.IsSerializable && !type.IsAbstract && !type.IsInterface && !typeof(Delegate).IsAssignableFrom(type)
				&& (ns == null || !ns.StartsWith("System", StringComparison.Ordinal));
		}

		/// <summary>Primitives, enums, strings and structs made only of them: copied as they are.</summary>
		private static bool IsFlat(Type type)
		{
			if (type.IsPrimitive || type.IsEnum || type == typeof(string))
			{
				return true;
			}
			if (!type.IsValueType)
			{
				return false;
			}
			if (s_Flat.TryGetValue(type, out bool flat))
			{
				return flat;
			}
			s_Flat[type] = false;
			flat = true;
			foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				flat &= IsFlat(f.FieldType);
			}
			s_Flat[type] = flat;
			return flat;
		}

		private static void CopyFields(object source, object target, Dictionary<object, object> map)
		{
			foreach (FieldCopy c in FieldsOf(source.GetType()))
			{
				c.Field.SetValue(target, CopyValue(c.Field.GetValue(source), map, c.Engine));
			}
			if (source is Behaviour behaviour)
			{
				((Behaviour)target).m_Enabled = behaviour.m_Enabled;
			}
		}

		/// <summary>The value for the clone: objects inside the original point at their clones, collections and plain objects are copied.</summary>
		private static object CopyValue(object value, Dictionary<object, object> map, bool engine)
		{
			if (value == null)
			{
				return null;
			}
			Type type = value.GetType();
			if (IsFlat(type))
			{
				return value;
			}
			if (map.TryGetValue(value, out object mapped))
			{
				return mapped;
			}
			if (value is Object)
			{
				return value;
			}
			if (value is Delegate d)
			{
				Delegate copy = null;
				foreach (Delegate single in d.GetInvocationList())
				{
					object target = null;
					bool inside = single.Target != null && map.TryGetValue(single.Target, out target);
					copy = Delegate.Combine(copy, inside ? Delegate.CreateDelegate(d.GetType(), target, single.Method) : single);
				}
				return copy;
			}
			if (value is Array array)
			{
				Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++)
				{
					copy.SetValue(CopyValue(array.GetValue(i), map, engine), i);
				}
				return copy;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList copy = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)value)
				{
					copy.Add(CopyValue(item, map, engine));
				}
				return copy;
			}
			if (engine && value is IDictionary dictionary && type.GetConstructor(Type.EmptyTypes) != null)
			{
				IDictionary copy = (IDictionary)Activator.CreateInstance(type);
				foreach (DictionaryEntry entry in dictionary)
				{
					copy[entry.Key] = CopyValue(entry.Value, map, engine);
				}
				return copy;
			}
			if (type.IsValueType)
			{
				CopyFields(value, value, map);
				return value;
			}
			if (IsEngineType(type) || IsPlainSerializable(type))
			{
				ConstructorInfo constructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
				object copy = constructor != null && !IsEngineType(type) ? constructor.Invoke(null) : s_MemberwiseClone.Invoke(value, null);
				// Recording the copy keeps a plain [Serializable] object that two fields share as
				// one shared copy in the clone, whereas Unity serializes such classes by value
				// without [SerializeReference] and would give each field its own copy.
				map[value] = copy;
				CopyFields(value, copy, map);
				return copy;
			}
			return value;
		}
	}
}
