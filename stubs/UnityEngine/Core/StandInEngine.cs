// Stand-in for the Unity engine: the engine's own loop (frames, lifecycle calls, coroutines, destroys, scene loads) and the entry for the host and the tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class StandInEngine
	{
		private struct PendingDestroy
		{
			public Object Target;
			public float Time;
		}

		private sealed class InvokeCall
		{
			public MonoBehaviour Target;
			public string MethodName;
			public float Time;
			public float RepeatRate;
		}

		private sealed class SceneEntry
		{
			public string Name;
			public Action Build;
		}

		private static readonly List<GameObject> s_Objects = new List<GameObject>();
		private static readonly List<GameObject> s_Assets = new List<GameObject>();
		private static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		private static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		private static readonly List<PendingDestroy> s_Destroys = new List<PendingDestroy>();
		private static readonly List<InvokeCall> s_Invokes = new List<InvokeCall>();
		private static readonly Dictionary<string, Object> s_Resources = new Dictionary<string, Object>();
		private static readonly Dictionary<int, SceneEntry> s_Scenes = new Dictionary<int, SceneEntry>();
		private static readonly Dictionary<(Type, string, int), MethodInfo> s_Methods = new Dictionary<(Type, string, int), MethodInfo>();
		private static int s_PendingScene = -1;
		private static int s_Hold;

		internal static UnityEngine.SceneManagement.Scene s_ActiveScene = new UnityEngine.SceneManagement.Scene(-1, string.Empty);

		/// <summary>Set by Application.Quit: the host ends its loop.</summary>
		public static bool QuitRequested { get; set; }

		/// <summary>Runs one frame: fixed steps as time accumulates, Update, coroutines, LateUpdate, end of frame, pending destroys and scene loads.</summary>
		public static void RunFrame(float deltaTime)
		{
			Time.BeginFrame(deltaTime);
			RunStarts();
			while (Time.NextFixedStep())
			{
				CallAll("FixedUpdate");
				ResumeCoroutines(typeof(WaitForFixedUpdate));
				Time.EndFixedStep();
			}
			RunStarts();
			CallAll("Update");
			RunInvokes();
			ResumeCoroutines(null);
			CallAll("LateUpdate");
			ResumeCoroutines(typeof(WaitForEndOfFrame));
			RunDestroys();
			LoadPendingScene();
		}

		/// <summary>Makes an asset (prefab) GameObject: it gets no lifecycle call and isn't found by Find; Instantiate makes a live copy.</summary>
		public static GameObject NewAsset(string name)
		{
			GameObject asset = new GameObject(name, false);
			asset.m_IsAsset = true;
			asset.m_Listed = true;
			s_Assets.Add(asset);
			return asset;
		}

		/// <summary>Fills what Resources.Load answers for the path.</summary>
		public static void RegisterResource(string path, Object asset)
		{
			s_Resources[path] = asset;
		}

		/// <summary>Registers the builder of a scene: SceneManager.LoadScene runs it at the end of the frame.</summary>
		public static void RegisterScene(int buildIndex, string name, Action build)
		{
			s_Scenes[buildIndex] = new SceneEntry { Name = name, Build = build };
		}

		/// <summary>Destroys every object and clears every registry and the time; the next start reads the display file again.</summary>
		public static void Reset()
		{
			foreach (GameObject go in s_Objects.ToArray())
			{
				if (go.m_Transform.m_Parent == null)
				{
					DestroyNow(go);
				}
			}
			foreach (GameObject go in s_Objects.Concat(s_Assets))
			{
				foreach (Component c in go.m_Components)
				{
					c.m_Destroyed = true;
				}
				go.m_Destroyed = true;
			}
			foreach (Coroutine c in s_Coroutines)
			{
				c.m_Done = true;
			}
			s_Objects.Clear();
			s_Assets.Clear();
			s_Behaviours.Clear();
			s_Coroutines.Clear();
			s_Destroys.Clear();
			s_Invokes.Clear();
			s_Resources.Clear();
			s_Scenes.Clear();
			s_PendingScene = -1;
			s_Hold = 0;
			s_ActiveScene = new UnityEngine.SceneManagement.Scene(-1, string.Empty);
			QuitRequested = false;
			Time.Reset();
			DisplayFile.Reset();
		}

		internal static void List(GameObject go)
		{
			go.m_Listed = true;
			s_Objects.Add(go);
		}

		/// <summary>The GameObjects in the scene, not the assets and not destroyed.</summary>
		internal static IEnumerable<GameObject> SceneObjects()
		{
			foreach (GameObject go in s_Objects.ToArray())
			{
				if (!go.m_Destroyed && !go.IsAsset)
				{
					yield return go;
				}
			}
		}

		/// <summary>The first active GameObject of the name in the scene.</summary>
		internal static GameObject Find(string name)
		{
			foreach (GameObject go in SceneObjects())
			{
				if (go.name == name && go.ActiveChain)
				{
					return go;
				}
			}
			return null;
		}

		internal static List<Object> FindSceneObjects(Type type)
		{
			List<Object> list = new List<Object>();
			foreach (GameObject go in SceneObjects())
			{
				if (!go.ActiveChain)
				{
					continue;
				}
				foreach (Component c in go.m_Components)
				{
					if (type.IsInstanceOfType(c))
					{
						list.Add(c);
					}
				}
			}
			return list;
		}

		internal static Object LoadResource(string path, Type type)
		{
			if (!s_Resources.TryGetValue(path, out Object asset) || asset == null)
			{
				return null;
			}
			if (type.IsInstanceOfType(asset))
			{
				return asset;
			}
			if (asset is GameObject go && typeof(Component).IsAssignableFrom(type))
			{
				return go.GetComponent(type);
			}
			return null;
		}

		internal static void LoadScene(int buildIndex)
		{
			s_PendingScene = buildIndex;
		}

		/// <summary>At the end of the frame: destroys what isn't kept, builds the scene, then wakes what it holds.</summary>
		private static void LoadPendingScene()
		{
			while (s_PendingScene >= 0)
			{
				int index = s_PendingScene;
				s_PendingScene = -1;
				if (!s_Scenes.TryGetValue(index, out SceneEntry entry))
				{
					Debug.LogError("Scene with build index " + index + " couldn't be loaded because it has not been added to the build settings");
					continue;
				}
				foreach (GameObject go in SceneObjects())
				{
					if (go.m_Transform.m_Parent == null && !go.m_DontDestroyOnLoad)
					{
						DestroyNow(go);
					}
				}
				s_ActiveScene = new UnityEngine.SceneManagement.Scene(index, entry.Name);
				s_Hold++;
				try
				{
					entry.Build();
				}
				finally
				{
					s_Hold--;
				}
				foreach (GameObject go in SceneObjects())
				{
					if (go.m_Transform.m_Parent == null)
					{
						Sync(go);
					}
				}
			}
		}

		/// <summary>Brings the scripts of the object and its children in line with its state: Awake and OnEnable when it runs, OnDisable when it stops.</summary>
		internal static void Sync(GameObject go)
		{
			if (s_Hold > 0 || !go.m_Listed)
			{
				return;
			}
			foreach (Component c in go.m_Components.ToArray())
			{
				if (c is MonoBehaviour behaviour)
				{
					Sync(behaviour, go.IsRunning);
				}
			}
			foreach (Transform child in go.m_Transform.m_Children.ToArray())
			{
				Sync(child.m_GameObject);
			}
		}

		internal static void Sync(MonoBehaviour behaviour)
		{
			if (s_Hold > 0 || !behaviour.m_GameObject.m_Listed)
			{
				return;
			}
			Sync(behaviour, behaviour.m_GameObject.IsRunning);
		}

		private static void Sync(MonoBehaviour behaviour, bool running)
		{
			if (behaviour.m_Destroyed)
			{
				return;
			}
			if (running && !behaviour.m_Awoken)
			{
				behaviour.m_Awoken = true;
				s_Behaviours.Add(behaviour);
				Call(behaviour, "Awake");
				running = behaviour.m_GameObject.IsRunning;
			}
			if (running && behaviour.m_Enabled && !behaviour.m_EnabledCalled)
			{
				behaviour.m_EnabledCalled = true;
				Call(behaviour, "OnEnable");
			}
			else if ((!running || !behaviour.m_Enabled) && behaviour.m_EnabledCalled)
			{
				behaviour.m_EnabledCalled = false;
				Call(behaviour, "OnDisable");
			}
			if (!running)
			{
				StopCoroutines(behaviour, null);
			}
		}

		private static void RunStarts()
		{
			foreach (MonoBehaviour behaviour in s_Behaviours.ToArray())
			{
				if (!behaviour.m_Started && behaviour.m_EnabledCalled && !behaviour.m_Destroyed)
				{
					behaviour.m_Started = true;
					if (Call(behaviour, "Start") is IEnumerator routine)
					{
						StartCoroutine(behaviour, routine, null);
					}
				}
			}
		}

		private static void CallAll(string methodName)
		{
			foreach (MonoBehaviour behaviour in s_Behaviours.ToArray())
			{
				if (behaviour.m_Started && behaviour.m_EnabledCalled && !behaviour.m_Destroyed)
				{
					Call(behaviour, methodName);
				}
			}
		}

		/// <summary>The method of the name with no parameter (or one, when asked), any access, inherited included.</summary>
		private static MethodInfo FindMethod(Type type, string name, int parameters)
		{
			if (s_Methods.TryGetValue((type, name, parameters), out MethodInfo found))
			{
				return found;
			}
			for (Type t = type; t != null && found == null; t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name == name && m.GetParameters().Length == parameters && !m.IsGenericMethodDefinition)
					{
						found = m;
						break;
					}
				}
			}
			s_Methods[(type, name, parameters)] = found;
			return found;
		}

		/// <summary>Calls the method by name if the script has it; an exception is logged as the engine does.</summary>
		private static object Call(MonoBehaviour behaviour, string methodName)
		{
			MethodInfo method = FindMethod(behaviour.GetType(), methodName, 0);
			return method == null ? null : Invoke(behaviour, method, null);
		}

		private static object Invoke(object target, MethodInfo method, object[] args)
		{
			try
			{
				return method.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
				return null;
			}
		}

		/// <summary>Calls the method by name with no parameter or with the given value; for StartCoroutine(string) and SendMessage.</summary>
		internal static object CallMethod(MonoBehaviour behaviour, string methodName, object value)
		{
			MethodInfo method = FindMethod(behaviour.GetType(), methodName, 1);
			if (method != null)
			{
				return Invoke(behaviour, method, new object[] { value });
			}
			method = FindMethod(behaviour.GetType(), methodName, 0);
			return method == null ? null : Invoke(behaviour, method, null);
		}

		internal static void SendMessage(GameObject go, string methodName, object value)
		{
			foreach (Component c in go.m_Components.ToArray())
			{
				if (c is MonoBehaviour behaviour && !behaviour.m_Destroyed)
				{
					CallMethod(behaviour, methodName, value);
				}
			}
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null)
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started: the routine is null");
				return null;
			}
			if (!owner.m_GameObject.IsRunning)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine coroutine = new Coroutine();
			coroutine.m_Owner = owner;
			coroutine.m_MethodName = methodName;
			coroutine.m_Stack.Push(routine);
			s_Coroutines.Add(coroutine);
			Step(coroutine);
			return coroutine;
		}

		/// <summary>Stops the coroutines of the script (those started by the method name, if given).</summary>
		internal static void StopCoroutines(MonoBehaviour owner, string methodName)
		{
			foreach (Coroutine c in s_Coroutines)
			{
				if (c.m_Owner == (object)owner && (methodName == null || c.m_MethodName == methodName))
				{
					c.m_Done = true;
				}
			}
		}

		/// <summary>Runs the coroutine up to its next yield; a nested routine runs inside it.</summary>
		private static void Step(Coroutine coroutine)
		{
			while (!coroutine.m_Done)
			{
				IEnumerator top = coroutine.m_Stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					coroutine.m_Done = true;
					return;
				}
				if (coroutine.m_Done)
				{
					return;
				}
				if (!more)
				{
					coroutine.m_Stack.Pop();
					if (coroutine.m_Stack.Count == 0)
					{
						coroutine.m_Done = true;
					}
					continue;
				}
				object wait = top.Current;
				if (wait is IEnumerator nested)
				{
					coroutine.m_Stack.Push(nested);
					continue;
				}
				coroutine.m_Wait = wait;
				coroutine.m_WaitFrame = Time.frameCount;
				if (wait is WaitForSeconds seconds)
				{
					coroutine.m_WaitEnd = Time.time + seconds.m_Seconds;
				}
				return;
			}
		}

		/// <summary>Resumes the coroutines that wait on the given kind (null: the ones resumed after Update).</summary>
		private static void ResumeCoroutines(Type kind)
		{
			foreach (Coroutine c in s_Coroutines.ToArray())
			{
				if (c.m_Done)
				{
					continue;
				}
				object wait = c.m_Wait;
				if (kind != null)
				{
					if (wait == null || wait.GetType() != kind)
					{
						continue;
					}
				}
				else
				{
					if (wait is WaitForFixedUpdate || wait is WaitForEndOfFrame || c.m_WaitFrame >= Time.frameCount)
					{
						continue;
					}
					if (wait is WaitForSeconds && Time.time < c.m_WaitEnd)
					{
						continue;
					}
					if (wait is Coroutine other && !other.m_Done)
					{
						continue;
					}
				}
				Step(c);
			}
			s_Coroutines.RemoveAll(c => c.m_Done);
		}

		internal static void InvokeRepeating(MonoBehaviour target, string methodName, float time, float repeatRate)
		{
			s_Invokes.Add(new InvokeCall { Target = target, MethodName = methodName, Time = Time.time + time, RepeatRate = repeatRate });
		}

		internal static bool IsInvoking(MonoBehaviour target, string methodName)
		{
			return s_Invokes.Exists(i => i.Target == (object)target && i.MethodName == methodName);
		}

		internal static void CancelInvoke(MonoBehaviour target)
		{
			s_Invokes.RemoveAll(i => i.Target == (object)target);
		}

		private static void RunInvokes()
		{
			foreach (InvokeCall call in s_Invokes.ToArray())
			{
				if (call.Target.m_Destroyed)
				{
					s_Invokes.Remove(call);
					continue;
				}
				if (call.Time > Time.time || !s_Invokes.Contains(call))
				{
					continue;
				}
				call.Time += call.RepeatRate;
				Call(call.Target, call.MethodName);
			}
		}

		internal static void Destroy(Object obj, float t)
		{
			if (obj == null)
			{
				return;
			}
			s_Destroys.Add(new PendingDestroy { Target = obj, Time = Time.time + t });
		}

		private static void RunDestroys()
		{
			bool any = true;
			while (any)
			{
				any = false;
				foreach (PendingDestroy pending in s_Destroys.ToArray())
				{
					if (pending.Time <= Time.time)
					{
						s_Destroys.Remove(pending);
						DestroyNow(pending.Target);
						any = true;
					}
				}
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj == null)
			{
				return;
			}
			if (obj is GameObject go)
			{
				DestroyGameObject(go);
			}
			else if (obj is Transform)
			{
				Debug.LogError("Can't destroy Transform component of '" + obj.name + "'.");
			}
			else if (obj is Component component)
			{
				if (component is MonoBehaviour behaviour)
				{
					Unload(behaviour);
				}
				component.m_GameObject.m_Components.Remove(component);
				component.m_Destroyed = true;
			}
			else
			{
				obj.m_Destroyed = true;
			}
		}

		/// <summary>OnDisable and OnDestroy for every script of the object and its children, then gone.</summary>
		private static void DestroyGameObject(GameObject go)
		{
			List<GameObject> tree = new List<GameObject>();
			CollectTree(go, tree);
			foreach (GameObject g in tree)
			{
				g.m_Dying = true;
			}
			foreach (GameObject g in tree)
			{
				foreach (Component c in g.m_Components.ToArray())
				{
					if (c is MonoBehaviour behaviour && behaviour.m_EnabledCalled)
					{
						behaviour.m_EnabledCalled = false;
						Call(behaviour, "OnDisable");
					}
				}
			}
			foreach (GameObject g in tree)
			{
				foreach (Component c in g.m_Components.ToArray())
				{
					if (c is MonoBehaviour behaviour)
					{
						Unload(behaviour);
					}
				}
			}
			Transform parent = go.m_Transform.m_Parent;
			if (parent != null)
			{
				parent.m_Children.Remove(go.m_Transform);
				go.m_Transform.m_Parent = null;
			}
			foreach (GameObject g in tree)
			{
				foreach (Component c in g.m_Components)
				{
					c.m_Destroyed = true;
				}
				g.m_Destroyed = true;
			}
			s_Objects.RemoveAll(g => g.m_Destroyed);
		}

		private static void CollectTree(GameObject go, List<GameObject> tree)
		{
			tree.Add(go);
			foreach (Transform child in go.m_Transform.m_Children)
			{
				CollectTree(child.m_GameObject, tree);
			}
		}

		/// <summary>OnDisable if enabled, coroutines and invokes stopped, OnDestroy if it was awake.</summary>
		private static void Unload(MonoBehaviour behaviour)
		{
			if (behaviour.m_EnabledCalled)
			{
				behaviour.m_EnabledCalled = false;
				Call(behaviour, "OnDisable");
			}
			StopCoroutines(behaviour, null);
			CancelInvoke(behaviour);
			if (behaviour.m_Awoken)
			{
				Call(behaviour, "OnDestroy");
				s_Behaviours.Remove(behaviour);
			}
		}

		/// <summary>The GameObject itself, or the one the component is on.</summary>
		internal static GameObject GameObjectOf(Object obj)
		{
			return obj is Component component ? component.m_GameObject : obj as GameObject;
		}

		internal static void DontDestroyOnLoad(Object target)
		{
			GameObject go = GameObjectOf(target);
			if (go != null)
			{
				go.m_DontDestroyOnLoad = true;
			}
		}

		/// <summary>Lists a clone and its children in the scene, then wakes it.</summary>
		internal static void ListClone(GameObject clone)
		{
			List<GameObject> tree = new List<GameObject>();
			CollectTree(clone, tree);
			foreach (GameObject g in tree)
			{
				List(g);
			}
			Sync(clone);
		}
	}
}
