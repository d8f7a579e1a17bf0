// Stand-in for the Unity player itself: the object world, the player loop (messages, coroutines, Invoke), scenes and the host's commands.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	/// <summary>
	/// Runs a small engine loop for a host program. Setup points Resources, PlayerPrefs and the
	/// scene table at folders, then Run and RunCommand advance frames. In each frame, queued scene
	/// loads finish, Start and Update go out, Invokes fire, coroutines resume by phase, LateUpdate
	/// goes out and queued destroys are carried out. Objects live in trees under s_Roots, and
	/// components made through NewComponent are tracked in s_Scripts with their Awake, OnEnable and
	/// Start flags. Messages are found by name through a cached reflection lookup. Unlike Unity, no
	/// physics, rendering or FixedUpdate runs, and null object fields of scripts get blank
	/// placeholder objects.
	/// </summary>
	public static class Player
	{
		internal static readonly Stopwatch s_Clock = Stopwatch.StartNew();
		internal static float s_LevelLoadTime;
		internal static bool s_QuitRequested;
		static double s_LastFrame;
		static readonly List<GameObject> s_Roots = new List<GameObject>();
		static readonly List<Component> s_Scripts = new List<Component>();
		static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		static readonly List<DelayedCall> s_Invokes = new List<DelayedCall>();
		static readonly List<KeyValuePair<Object, float>> s_Doomed = new List<KeyValuePair<Object, float>>();
		static readonly List<KeyValuePair<string, AsyncOperation>> s_SceneLoads = new List<KeyValuePair<string, AsyncOperation>>();
		static readonly Dictionary<string, MethodInfo> s_Methods = new Dictionary<string, MethodInfo>();
		static readonly List<Type> s_Filling = new List<Type>();
		static readonly List<KeyValuePair<Component, string>> s_Nulls = new List<KeyValuePair<Component, string>>();
		const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		class DelayedCall
		{
			public MonoBehaviour owner;
			public string method;
			public float time, repeat;
		}

		// --- set-up, frames, commands (called by the host) ---

		// Sets the Resources folder, the data folder (Application.persistentDataPath; PlayerPrefs are read again from it) and the
		// scene table; `substitutions` replace placeholders such as "{apiPort}" in its strings. The objects already made stay.
		public static void Setup(string resourcesFolder, string dataFolder, string sceneTableFile, IDictionary<string, string> substitutions)
		{
			Resources.s_Folder = resourcesFolder;
			Resources.s_Cache.Clear();
			Directory.CreateDirectory(dataFolder);
			Application.persistentDataPath = dataFolder;
			PlayerPrefs.s_Values = null;
			SceneTable.Load(sceneTableFile, substitutions);
		}

		// Loads a scene of the table at once (the first scene).
		public static void LoadScene(string name) { SceneTable.LoadScene(name); }

		// Runs the player loop for `seconds` of real time, about 60 frames a second.
		public static void Run(float seconds)
		{
			double end = s_Clock.Elapsed.TotalSeconds + seconds;
			s_LastFrame = s_Clock.Elapsed.TotalSeconds - 1.0 / 60;
			while (s_Clock.Elapsed.TotalSeconds < end && !s_QuitRequested)
			{
				double start = s_Clock.Elapsed.TotalSeconds;
				RunFrame();
				double rest = start + 1.0 / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60) - s_Clock.Elapsed.TotalSeconds;
				if (rest > 0)
					Thread.Sleep(TimeSpan.FromSeconds(rest));
			}
		}

		// True once the game called Application.Quit.
		public static bool QuitRequested { get { return s_QuitRequested; } }

		// Sends OnApplicationQuit and saves PlayerPrefs.
		public static void Quit()
		{
			foreach (Component c in s_Scripts.ToArray())
				if (c.m_Awoken && c.Alive)
					Send(c, "OnApplicationQuit");
			PlayerPrefs.Save();
		}

		// Runs one host command: press, wait, screen; returns false for quit.
		public static bool RunCommand(string line)
		{
			string[] parts = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length == 0 || parts[0].StartsWith("#"))
				return true;
			Console.Out.WriteLine("> " + line.Trim());
			try
			{
				if (parts[0] == "quit")
					return false;
				else if (parts[0] == "wait")
					Run(float.Parse(parts[1], CultureInfo.InvariantCulture));
				else if (parts[0] == "screen")
					PrintScreen();
				else if (parts[0] == "press")
					Press(parts[1], parts.Skip(2).ToArray());
				else
					Debug.LogError("Unknown command: " + line);
			}
			catch (Exception e)
			{
				Debug.LogError("Command failed: " + line + ": " + e.Message);
			}
			FlushDestroyed();
			return !s_QuitRequested;
		}

		public static void RunFrame()
		{
			double now = s_Clock.Elapsed.TotalSeconds;
			float dt = (float)Math.Min(now - s_LastFrame, 1.0 / 3);
			s_LastFrame = now;
			Time.unscaledDeltaTime = dt;
			Time.unscaledTime += dt;
			Time.deltaTime = dt * Time.timeScale;
			Time.time += Time.deltaTime;
			Time.frameCount++;
			foreach (KeyValuePair<string, AsyncOperation> load in s_SceneLoads.ToArray())
			{
				// Unlike Unity, a queued load does no work over time. Its progress jumps to 0.9 on
				// the first frame, and the scene is swapped in whole on a later frame once
				// allowSceneActivation is true.
				if (load.Value.progress < 0.9f)
					load.Value.progress = 0.9f;
				else if (load.Value.allowSceneActivation)
				{
					s_SceneLoads.Remove(load);
					SceneTable.LoadScene(load.Key);
					load.Value.progress = 1f;
					load.Value.isDone = true;
				}
			}
			// Unity's fixed-timestep loop is not imitated, and no FixedUpdate message is sent. A
			// WaitForFixedUpdate resumes once, at the start of the first frame after the one it
			// was yielded in. Unity resumes it after the next fixed step, which can fall in the
			// same frame.
			ResumeCoroutines(typeof(WaitForFixedUpdate));
			Component[] scripts = StartPending();
			foreach (Component c in scripts)
				if (c.m_OnEnabled && c.m_Started && c.Alive)
					Send(c, "Update");
			foreach (DelayedCall call in s_Invokes.ToArray())
				if (call.time <= Time.time && s_Invokes.Contains(call))
				{
					if (call.repeat >= 0f)
						call.time += Math.Max(call.repeat, 0.001f);
					else
						s_Invokes.Remove(call);
					MethodInfo m = FindMethod(call.owner.GetType(), call.method);
					if (m is null)
						Debug.LogError("Trying to Invoke method: " + call.owner.GetType().Name + "." + call.method + " couldn't be called.");
					else
						Call(call.owner, m, null);
				}
			ResumeCoroutines(null);
			// as Unity's delayed start-up: what the Update phase made starts before LateUpdate, in the same frame
			foreach (Component c in StartPending())
				if (c.m_OnEnabled && c.m_Started && c.Alive)
					Send(c, "LateUpdate");
			ResumeCoroutines(typeof(WaitForEndOfFrame));
			FlushDestroyed();
		}

		static Component[] StartPending()
		{
			Component[] scripts = s_Scripts.ToArray();
			foreach (Component c in scripts)
				if (c.m_OnEnabled && !c.m_Started && c.Alive)
				{
					c.m_Started = true;
					Send(c, "Start");
				}
			return scripts;
		}

		// --- the object world ---

		internal static void AddRoot(GameObject go) { s_Roots.Add(go); }
		internal static void RemoveRoot(GameObject go) { s_Roots.Remove(go); }

		internal static IEnumerable<GameObject> AllObjects(bool includeInactive)
		{
			Stack<Transform> todo = new Stack<Transform>();
			for (int i = s_Roots.Count - 1; i >= 0; i--)
				todo.Push(s_Roots[i].transform);
			while (todo.Count > 0)
			{
				GameObject go = todo.Pop().m_GameObject;
				if (go.m_Destroyed || (!includeInactive && !go.activeInHierarchy))
					continue;
				yield return go;
				for (int i = go.transform.m_Children.Count - 1; i >= 0; i--)
					todo.Push(go.transform.m_Children[i]);
			}
		}

		static string PathOf(Transform t) { return t.m_Parent is null ? t.m_GameObject.m_Name : PathOf(t.m_Parent) + "/" + t.m_GameObject.m_Name; }

		internal static Component AddComponent(GameObject go, Type type, Action<Component> setFields)
		{
			if (typeof(Transform).IsAssignableFrom(type))
				return go.transform;
			if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
			{
				Debug.LogError("AddComponent: " + type.Name + " is not a component type that can be added");
				return null;
			}
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (go.m_Components.All(x => !r.m_Type0.IsInstanceOfType(x)))
					AddComponent(go, r.m_Type0, null);
			Component c = NewComponent(go, type);
			if (setFields is not null)
				setFields(c);
			FillPlaceholders(c);
			if (go.activeInHierarchy)
				Activate(c);
			return c;
		}

		internal static Component NewComponent(GameObject go, Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			c.m_GameObject = go;
			go.m_Components.Add(c);
			s_Scripts.Add(c);
			return c;
		}

		internal static void Activate(Component c)
		{
			if (!c.m_GameObject.activeInHierarchy)
				return;
			if (!c.m_Awoken)
			{
				c.m_Awoken = true;
				Send(c, "Awake");
				if (!c.Alive || !c.m_GameObject.activeInHierarchy)
					return;
			}
			if (!c.m_OnEnabled && (!(c is Behaviour) || ((Behaviour)c).m_Enabled))
			{
				c.m_OnEnabled = true;
				Send(c, "OnEnable");
			}
		}

		internal static void Deactivate(Component c)
		{
			if (c.m_OnEnabled)
			{
				c.m_OnEnabled = false;
				Send(c, "OnDisable");
			}
			if (c is MonoBehaviour && !c.m_GameObject.activeInHierarchy)
				StopCoroutines((MonoBehaviour)c, x => true);
		}

		internal static void Destroy(Object obj, float delay)
		{
			if (!ReferenceEquals(obj, null))
				s_Doomed.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
		}

		static void FlushDestroyed()
		{
			foreach (KeyValuePair<Object, float> kv in s_Doomed.ToArray())
				if (kv.Value <= Time.time)
				{
					s_Doomed.Remove(kv);
					DestroyNow(kv.Key);
				}
		}

		internal static void DestroyNow(Object obj)
		{
			// Destroying a Transform is silently ignored here, whereas Unity logs an error and
			// keeps the Transform.
			if (ReferenceEquals(obj, null) || obj.m_Destroyed || obj is Transform)
				return;
			GameObject go = obj as GameObject;
			Component comp = obj as Component;
			if (go is not null && go.transform.root.m_GameObject.m_Template)
				return;
			if (go is not null)
			{
				List<Component> all = go.GetComponentsInChildren<Component>(true).ToList();
				foreach (Component c in all)
					if (c.m_OnEnabled)
					{
						c.m_OnEnabled = false;
						Send(c, "OnDisable");
					}
				foreach (Component c in all)
					Finish(c);
				foreach (GameObject g in all.Select(c => c.m_GameObject).Distinct())
					g.m_Destroyed = true;
				if (go.transform.m_Parent is not null)
					go.transform.m_Parent.m_Children.Remove(go.transform);
				else
					s_Roots.Remove(go);
			}
			else if (comp is not null && comp.m_GameObject is not null)
			{
				if (comp.m_OnEnabled)
				{
					comp.m_OnEnabled = false;
					Send(comp, "OnDisable");
				}
				Finish(comp);
				comp.m_GameObject.m_Components.Remove(comp);
			}
			obj.m_Destroyed = true;
		}

		static void Finish(Component c)
		{
			if (c.m_Awoken && !c.m_Destroyed)
				Send(c, "OnDestroy");
			c.m_Destroyed = true;
			s_Scripts.Remove(c);
			if (c is MonoBehaviour)
			{
				StopCoroutines((MonoBehaviour)c, x => true);
				CancelInvoke((MonoBehaviour)c, null);
			}
		}

		internal static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target is Component ? ((Component)target).m_GameObject : target as GameObject;
			// Given a child object, the flag goes on its root, so the whole tree survives
			// UnloadScene. Unity warns for a child and does not keep it.
			if (go is not null)
				go.transform.root.m_GameObject.m_DontDestroy = true;
		}

		// --- messages by name ---

		internal static MethodInfo FindMethod(Type type, string name)
		{
			string key = type.FullName + ":" + name;
			MethodInfo found;
			if (s_Methods.TryGetValue(key, out found))
				return found;
			for (Type t = type; found is null && t is not null && t != typeof(Object); t = t.BaseType)
				found = t.GetMethods(Members).Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition)
					.OrderBy(m => m.GetParameters().Length).FirstOrDefault();
			return s_Methods[key] = found;
		}

		internal static void Send(Component c, string message, params object[] args)
		{
			MethodInfo m = FindMethod(c.GetType(), message);
			if (m is not null)
				Call(c, m, m.GetParameters().Length == 0 ? null : args.Length > 0 ? args : new object[] { null });
		}

		internal static object Call(object target, MethodInfo m, object[] args)
		{
			try
			{
				object result = m.Invoke(target, args);
				// Any message or Invoke target whose declared return type is IEnumerator is
				// started as a coroutine, including Update and LateUpdate. Unity does this for
				// Start and a few event messages but rejects Update as a coroutine.
				if (result is IEnumerator && target is MonoBehaviour && m.ReturnType == typeof(IEnumerator))
					StartCoroutine((MonoBehaviour)target, (IEnumerator)result, m.Name);
				return result;
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			return null;
		}

		internal static void Invoke(MonoBehaviour owner, string method, float time, float repeat)
		{
			s_Invokes.Add(new DelayedCall { owner = owner, method = method, time = Time.time + time, repeat = repeat });
		}

		internal static void CancelInvoke(MonoBehaviour owner, string method)
		{
			s_Invokes.RemoveAll(x => x.owner == (object)owner && (method is null || x.method == method));
		}

		// --- coroutines ---

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine is null)
				return null;
			if (!owner.m_GameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine { m_Owner = owner, m_Routine = routine, m_MethodName = methodName };
			co.m_Stack.Push(routine);
			s_Coroutines.Add(co);
			Step(co);
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
		{
			foreach (Coroutine co in s_Coroutines.ToArray())
				if (co.m_Owner == (object)owner && match(co))
				{
					co.m_Done = true;
					s_Coroutines.Remove(co);
				}
		}

		// Runs a coroutine until it yields something to wait for, or ends.
		static void Step(Coroutine co)
		{
			while (!co.m_Done)
			{
				IEnumerator top = co.m_Stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					more = false;
					co.m_Stack.Clear();
				}
				if (co.m_Done)
					return;
				if (!more)
				{
					if (co.m_Stack.Count > 0)
						co.m_Stack.Pop();
					if (co.m_Stack.Count == 0)
					{
						co.m_Done = true;
						s_Coroutines.Remove(co);
						return;
					}
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator)
				{
					co.m_Stack.Push((IEnumerator)y);
					continue;
				}
				co.m_Wait = y;
				co.m_WaitFrame = Time.frameCount;
				if (y is WaitForSeconds)
					co.m_WakeTime = Time.time + ((WaitForSeconds)y).m_Seconds;
				return;
			}
		}

		// Resumes the coroutines whose wait is over in this phase of the frame (phase: WaitForFixedUpdate, WaitForEndOfFrame, or null for the rest).
		static void ResumeCoroutines(Type phase)
		{
			foreach (Coroutine co in s_Coroutines.ToArray())
			{
				if (co.m_Done)
					continue;
				object w = co.m_Wait;
				bool ready;
				if (w is WaitForEndOfFrame || w is WaitForFixedUpdate)
					ready = w.GetType() == phase && (phase == typeof(WaitForEndOfFrame) || co.m_WaitFrame < Time.frameCount);
				else if (phase is not null || co.m_WaitFrame >= Time.frameCount)
					ready = false;
				else if (w is WaitForSeconds)
					ready = Time.time >= co.m_WakeTime;
				else if (w is Coroutine)
					ready = ((Coroutine)w).m_Done;
				else if (w is AsyncOperation)
					ready = ((AsyncOperation)w).isDone;
				else
					ready = true;
				if (ready)
					Step(co);
			}
		}

		// --- blank placeholders for inspector fields no scene set ---

		internal static bool IsSerialized(FieldInfo f)
		{
			return !f.IsStatic && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), true));
		}

		// A field the scene table sets to null (a reference only the running game sets) stays null.
		internal static void KeepNull(Component c, string field) { s_Nulls.Add(new KeyValuePair<Component, string>(c, field)); }

		// As Unity's serializer does, null serialized strings, arrays and lists become empty; null engine-object fields get placeholders.
		static void FillPlaceholders(Component c)
		{
			Type type = c.GetType();
			if (type.Assembly == typeof(Object).Assembly)
				return;
			bool guarded = s_Filling.Contains(type) || s_Filling.Count >= 4;
			s_Filling.Add(type);
			try
			{
				for (Type t = type; t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
					foreach (FieldInfo f in t.GetFields(Members))
					{
						Type ft = f.FieldType;
						if (!IsSerialized(f) || !ReferenceEquals(f.GetValue(c), null) || s_Nulls.Exists(x => ReferenceEquals(x.Key, c) && x.Value == f.Name))
							continue;
						if (ft == typeof(string))
							f.SetValue(c, "");
						else if (ft.IsArray)
							f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
						else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
							f.SetValue(c, Activator.CreateInstance(ft));
						else if (typeof(Object).IsAssignableFrom(ft) && !guarded && !f.IsDefined(typeof(HideInInspector), true))
						{
							// Unlike Unity, which leaves an unassigned object reference null, a
							// null serialized engine-object field gets a blank child GameObject,
							// component or asset. No blanks are made while this component's type
							// is already being filled or four fills are nested.
							Object blank = Blank(c.m_GameObject, f.Name, ft);
							if (!ReferenceEquals(blank, null))
								f.SetValue(c, blank);
						}
					}
			}
			finally
			{
				s_Filling.RemoveAt(s_Filling.Count - 1);
				s_Nulls.RemoveAll(x => ReferenceEquals(x.Key, c));
			}
		}

		// A blank object of `type` for a field `name`: a child GameObject (with the component, its fields set by `setFields`), or a blank asset.
		internal static Object Blank(GameObject owner, string name, Type type, Action<Component> setFields = null)
		{
			if (type.IsAbstract || (typeof(Component).IsAssignableFrom(type) && s_Filling.Contains(type)))
				return null;
			if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
			{
				GameObject go = new GameObject(name, owner.transform, false, false);
				go.m_BlankArt = true;
				go.m_Placeholder = true;
				return type == typeof(GameObject) ? go : (Object)AddComponent(go, type, setFields);
			}
			if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) is null)
				return null;
			Object asset = (Object)Activator.CreateInstance(type, true);
			asset.name = name;
			return asset;
		}

		// --- the host's commands ---

		static void Press(string spec, string[] args)
		{
			int dot = spec.LastIndexOf('.');
			string typeName = spec.Substring(0, dot), method = spec.Substring(dot + 1);
			// a last string parameter takes the remaining words, none giving "" (an emptied input field: ChangePopup.inputAccount.set_text)
			// "Component[#n].field.Method": the method of the object the component's field holds (PlayStage.hintAction.DoSwap)
			string[] members = new string[0];
			if (typeName.Contains(".") && SceneTable.FindType(typeName.Split('#')[0]) is null)
			{
				members = typeName.Substring(typeName.IndexOf('.') + 1).Split('.');
				typeName = typeName.Substring(0, typeName.IndexOf('.'));
			}
			int n = 0;
			if (typeName.Contains("#"))
			{
				n = int.Parse(typeName.Substring(typeName.IndexOf('#') + 1));
				typeName = typeName.Substring(0, typeName.IndexOf('#'));
			}
			List<Component> live = new List<Component>();
			foreach (GameObject go in AllObjects(false))
				foreach (Component c in go.m_Components)
					for (Type t = c.GetType(); t is not null; t = t.BaseType)
						if (t.Name == typeName || t.FullName == typeName)
						{
							live.Add(c);
							break;
						}
			if (n >= live.Count)
			{
				Debug.LogError("press: no live " + typeName + "#" + n + " (" + live.Count + " live)");
				return;
			}
			object target = live[n];
			foreach (string member in members)
			{
				FieldInfo f = target.GetType().GetField(member, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				PropertyInfo p = f is null ? target.GetType().GetProperty(member, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) : null;
				target = f is not null ? f.GetValue(target) : p is not null ? p.GetValue(target) : null;
				if (target is null || (target is Object && !((Object)target).Alive))
				{
					Debug.LogError("press: " + typeName + "." + string.Join(".", members) + " is null");
					return;
				}
			}
			MethodInfo m = null;
			for (Type t = target.GetType(); m is null && t is not null; t = t.BaseType)
				m = t.GetMethods(Members).FirstOrDefault(x => x.Name == method && x.GetParameters().Length == args.Length)
					?? t.GetMethods(Members).FirstOrDefault(x => x.Name == method && x.GetParameters().Length > 0 && x.GetParameters().Length <= args.Length + 1
						&& x.GetParameters().Last().ParameterType == typeof(string));
			if (m is null)
			{
				Debug.LogError("press: " + target.GetType().Name + " has no method " + method + " taking " + args.Length + " argument(s)");
				return;
			}
			ParameterInfo[] ps = m.GetParameters();
			object[] values = new object[ps.Length];
			for (int i = 0; i < ps.Length; i++)
			{
				string s = i == ps.Length - 1 ? string.Join(" ", args.Skip(i)) : args[i];
				Type pt = ps[i].ParameterType;
				values[i] = pt == typeof(string) ? s : pt.IsEnum ? Enum.Parse(pt, s, true) : Convert.ChangeType(s, pt, CultureInfo.InvariantCulture);
			}
			Call(target, m, values);
		}

		static void PrintScreen()
		{
			Console.Out.WriteLine("[screen] scene: " + SceneManager.GetActiveScene().name);
			List<string> popups = new List<string>();
			Type basePopup = SceneTable.FindType("BasePopup");
			MemberInfo stack = basePopup is null ? null : (MemberInfo)basePopup.GetField("OPENPOPUP", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
				?? basePopup.GetProperty("OPENPOPUP", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
			object open = stack is FieldInfo ? ((FieldInfo)stack).GetValue(null) : stack is PropertyInfo ? ((PropertyInfo)stack).GetValue(null) : null;
			if (open is IEnumerable)
				foreach (object o in (IEnumerable)open)
					popups.Add(o is Object ? ((Object)o).name : Convert.ToString(o));
			Console.Out.WriteLine("[screen] popups: " + string.Join(", ", popups));
			foreach (GameObject go in AllObjects(false).Where(x => !InClosedPopup(x)).ToArray())
				foreach (Component c in go.m_Components.ToArray())
				{
					// a toggle shows whether it is on (the settings' music and sound switches)
					if (c is UI.Toggle && ((Behaviour)c).m_Enabled)
						Console.Out.WriteLine("[screen] toggle " + PathOf(go.transform) + ": " + (((UI.Toggle)c).isOn ? "on" : "off"));
					PropertyInfo p = c.GetType().GetProperty("text", BindingFlags.Instance | BindingFlags.Public);
					if (p is null || p.PropertyType != typeof(string) || !p.CanRead || (c is Behaviour && !((Behaviour)c).m_Enabled))
						continue;
					string text = null;
					try
					{
						text = (string)p.GetValue(c);
					}
					catch (Exception)
					{
					}
					if (!string.IsNullOrEmpty(text))
						Console.Out.WriteLine("[screen] text " + PathOf(go.transform) + ": " + text.Replace("\r", "").Replace("\n", "\\n"));
				}
			Console.Out.Flush();
		}

		// A text of a popup (or of the loading screen) whose panel, goPopup, is hidden: in the game it is inside that panel.
		// (The scene table's own children of a popup stand where the table puts them: only placeholders are taken for its panel's.)
		static bool InClosedPopup(GameObject go)
		{
			for (Transform t = go.transform; t.m_Parent is not null; t = t.m_Parent)
				foreach (Component c in t.m_GameObject.m_Placeholder ? t.m_Parent.m_GameObject.m_Components : new List<Component>())
				{
					FieldInfo f = c.GetType().GetField("goPopup", BindingFlags.Instance | BindingFlags.Public);
					GameObject panel = f is null ? null : f.GetValue(c) as GameObject;
					if (panel is not null && !panel.m_ActiveSelf)
						return true;
				}
			return false;
		}

		// --- scenes ---

		internal static void QueueSceneLoad(string name, AsyncOperation op) { s_SceneLoads.Add(new KeyValuePair<string, AsyncOperation>(name, op)); }

		// Destroys the objects of the scene that is left (all but DontDestroyOnLoad ones).
		internal static void UnloadScene()
		{
			foreach (GameObject go in s_Roots.ToArray())
				if (!go.m_DontDestroy)
					DestroyNow(go);
			s_LevelLoadTime = Time.time;
		}
	}
}
