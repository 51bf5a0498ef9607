// Stand-in for the Unity engine: UnityEngine.GameObject, the holder of components in a scene or a prefab.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		internal Transform m_Transform;
		internal bool m_ActiveSelf = true;

		/// <summary>Set on a prefab made by StandInEngine.NewAsset: it and its children get no lifecycle and aren't found.</summary>
		internal bool m_IsAsset;

		/// <summary>Set once the object is in the scene's list (clones are listed when complete).</summary>
		internal bool m_Listed;

		internal bool m_DontDestroyOnLoad;

		/// <summary>Set while it is being destroyed: its scripts no longer run.</summary>
		internal bool m_Dying;

		private string m_Tag = "Untagged";

		public GameObject(string name) : this(name, true)
		{
		}

		internal GameObject(string name, bool list)
		{
			base.SetName(name);
			m_Transform = new Transform();
			m_Transform.m_GameObject = this;
			m_Components.Add(m_Transform);
			if (list)
			{
				StandInEngine.List(this);
			}
		}

		public Transform transform
		{
			get { return m_Transform; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public bool activeSelf
		{
			get { return m_ActiveSelf; }
		}

		/// <summary>Active itself and every parent active.</summary>
		internal bool ActiveChain
		{
			get
			{
				for (Transform t = m_Transform; t != null; t = t.m_Parent)
				{
					if (!t.m_GameObject.m_ActiveSelf)
					{
						return false;
					}
				}
				return true;
			}
		}

		internal bool IsAsset
		{
			get { return m_Transform.root.m_GameObject.m_IsAsset; }
		}

		/// <summary>In the scene, active in the hierarchy, not a prefab and not destroyed: its scripts run.</summary>
		internal bool IsRunning
		{
			get { return !m_Destroyed && !m_Dying && m_Listed && !IsAsset && ActiveChain; }
		}

		public string tag
		{
			get { return m_Tag; }
			set { m_Tag = value; }
		}

		public int layer { get; set; }

		public bool CompareTag(string tag)
		{
			return m_Tag == tag;
		}

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value)
			{
				return;
			}
			m_ActiveSelf = value;
			StandInEngine.Sync(this);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			Component component = Attach(componentType);
			if (component is MonoBehaviour behaviour)
			{
				StandInEngine.Sync(behaviour);
			}
			return component;
		}

		/// <summary>Makes a component of the type and attaches it, with no lifecycle call.</summary>
		internal Component Attach(Type componentType)
		{
			Component component = (Component)Activator.CreateInstance(componentType, true);
			component.m_GameObject = this;
			if (component is Transform transform)
			{
				m_Transform.ReplaceWith(transform);
				m_Components[0] = transform;
				m_Transform = transform;
			}
			else
			{
				m_Components.Add(component);
			}
			return component;
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		internal Component GetComponent(Type type)
		{
			foreach (Component c in m_Components)
			{
				if (type.IsInstanceOfType(c))
				{
					return c;
				}
			}
			return null;
		}

		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			foreach (Component c in m_Components)
			{
				if (c is T t)
				{
					list.Add(t);
				}
			}
			return list.ToArray();
		}

		/// <summary>The components of the type on this object and the active ones below it, depth first (none if this one is inactive).</summary>
		public T[] GetComponentsInChildren<T>()
		{
			List<T> list = new List<T>();
			if (ActiveChain)
			{
				AddInChildren(list);
			}
			return list.ToArray();
		}

		private void AddInChildren<T>(List<T> list)
		{
			foreach (Component c in m_Components)
			{
				if (c is T t)
				{
					list.Add(t);
				}
			}
			foreach (Transform child in m_Transform.m_Children)
			{
				if (child.m_GameObject.m_ActiveSelf)
				{
					child.m_GameObject.AddInChildren(list);
				}
			}
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			StandInEngine.SendMessage(this, methodName, null);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			StandInEngine.SendMessage(this, methodName, value);
		}

		public static GameObject Find(string name)
		{
			return StandInEngine.Find(name);
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			foreach (GameObject go in StandInEngine.SceneObjects())
			{
				if (go.ActiveChain && go.m_Tag == tag)
				{
					return go;
				}
			}
			return null;
		}
	}

	/// <summary>The game only sends messages that need no receiver.</summary>
	public enum SendMessageOptions
	{
		DontRequireReceiver
	}
}
