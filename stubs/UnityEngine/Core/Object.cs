// Stand-in for the Unity engine: UnityEngine.Object, the base of every engine object, with the engine's null.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		private string m_Name = string.Empty;
		private static int s_NextInstanceId = 1;
		private int m_InstanceId = s_NextInstanceId++;

		/// <summary>Set once the object is destroyed: it then compares equal to null.</summary>
		internal bool m_Destroyed;

		public string name
		{
			get { return GetName(); }
			set { SetName(value); }
		}

		internal virtual string GetName()
		{
			return m_Name;
		}

		internal virtual void SetName(string value)
		{
			m_Name = value;
		}

		/// <summary>A copy of every field, as a new object with its own id.</summary>
		internal Object CloneShallow()
		{
			Object clone = (Object)MemberwiseClone();
			clone.m_InstanceId = s_NextInstanceId++;
			clone.m_Destroyed = false;
			return clone;
		}

		private static bool IsNull(Object o)
		{
			return (object)o == null || o.m_Destroyed;
		}

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = IsNull(a);
			bool bNull = IsNull(b);
			if (aNull || bNull)
			{
				return aNull && bNull;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool(Object o)
		{
			return !IsNull(o);
		}

		public override bool Equals(object other)
		{
			if (other != null && !(other is Object))
			{
				return false;
			}
			return this == (Object)other;
		}

		public override int GetHashCode()
		{
			return m_InstanceId;
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		/// <summary>Destroys the object at the end of the frame.</summary>
		public static void Destroy(Object obj)
		{
			StandInEngine.Destroy(obj, 0f);
		}

		/// <summary>Destroys the object at the end of the frame in which the (scaled) time has passed.</summary>
		public static void Destroy(Object obj, float t)
		{
			StandInEngine.Destroy(obj, t);
		}

		public static void DestroyImmediate(Object obj)
		{
			StandInEngine.DestroyNow(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			StandInEngine.DontDestroyOnLoad(target);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Cloner.Instantiate(original, null, null, null);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			return (T)Cloner.Instantiate(original, parent, null, null);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Cloner.Instantiate(original, null, position, rotation);
		}

		/// <summary>The active objects of the type in the scene.</summary>
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<T> list = new List<T>();
			foreach (Object o in StandInEngine.FindSceneObjects(typeof(T)))
			{
				list.Add((T)o);
			}
			return list.ToArray();
		}
	}
}
