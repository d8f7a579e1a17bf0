// Stand-in for Unity's UnityEngine.GameObject: components, active state (OnEnable/OnDisable), lookup, SendMessage, Find.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		internal bool m_ActiveSelf = true;
		internal bool m_Template;      // a prefab asset (Resources.Load): never active in the world
		internal bool m_Building;      // being built (scene load, Instantiate): lifecycle waits until it is done
		internal bool m_BlankArt;      // a placeholder or blank prefab: GetComponent adds what it lacks
		internal bool m_Placeholder;   // made for an inspector field no scene set
		internal bool m_DontDestroy;
		Transform m_Transform;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, null, false, false) { }

		internal GameObject(string name, Transform parent, bool building, bool template)
		{
			m_Name = name;
			m_Building = building;
			m_Template = template;
			// Every object gets a RectTransform here, whereas Unity gives a new GameObject a plain
			// Transform unless a UI component needs a RectTransform.
			m_Transform = new RectTransform();
			m_Transform.m_GameObject = this;
			m_Components.Add(m_Transform);
			m_Transform.m_Parent = parent;
			if (parent is not null)
				parent.m_Children.Add(m_Transform);
			else if (!template)
				Player.AddRoot(this);
		}

		public Transform transform { get { return m_Transform; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return m_ActiveSelf; } }
		public int layer { get; set; }
		public string tag { get; set; } = "Untagged";
		/// <summary>
		/// A plain string comparison here; Unity reports an error for a tag that is not defined in
		/// the project.
		/// </summary>
		public bool CompareTag(string tag) { return this.tag == tag; }

		public bool activeInHierarchy
		{
			get
			{
				if (!m_ActiveSelf || m_Destroyed || m_Building)
					return false;
				Transform p = m_Transform.m_Parent;
				return p is not null ? p.m_GameObject.activeInHierarchy : !m_Template;
			}
		}

		// Active in its own tree, whether or not that tree is in the world (prefabs are searched like this).
		internal bool ActiveInTree { get { return m_ActiveSelf && !m_Destroyed && (m_Transform.m_Parent is null || m_Transform.m_Parent.m_GameObject.ActiveInTree); } }

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value)
				return;
			bool was = activeInHierarchy;
			m_ActiveSelf = value;
			RefreshActive(was);
		}

		// Fires Awake/OnEnable or OnDisable on this subtree where its active-in-hierarchy state changed.
		internal void RefreshActive(bool was)
		{
			bool now = activeInHierarchy;
			if (was == now)
				return;
			foreach (Component c in m_Components.ToArray())
				if (c.m_GameObject == this)
				{
					if (activeInHierarchy != now)
						return;
					if (now)
						Player.Activate(c);
					else
						Player.Deactivate(c);
				}
			foreach (Transform child in m_Transform.m_Children.ToArray())
				if (child.m_GameObject.m_ActiveSelf && activeInHierarchy == now)
					child.m_GameObject.RefreshActive(was);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type componentType) { return Player.AddComponent(this, componentType, null); }

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_Components)
				if (type.IsInstanceOfType(c))
					return c;
			// Unlike Unity, which returns null for a missing component, a blank-art object adds
			// and returns a new component of any concrete component type asked for.
			if (m_BlankArt && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
				return AddComponent(type);
			return null;
		}

		public T[] GetComponents<T>() { return Collect<T>(false, true); }
		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			T[] all = Collect<T>(true, includeInactive);
			if (all.Length > 0)
				return all[0];
			return m_BlankArt ? GetComponent<T>() : default(T);
		}

		public T[] GetComponentsInChildren<T>() { return Collect<T>(true, false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return Collect<T>(true, includeInactive); }

		T[] Collect<T>(bool children, bool includeInactive)
		{
			List<T> found = new List<T>();
			Collect(found, children, includeInactive);
			return found.ToArray();
		}

		void Collect<T>(List<T> found, bool children, bool includeInactive)
		{
			if (!includeInactive && !ActiveInTree && children)
				return;
			foreach (Component c in m_Components)
				if (c is T)
					found.Add((T)(object)c);
			if (children)
				foreach (Transform child in m_Transform.m_Children)
					child.m_GameObject.Collect(found, true, includeInactive);
		}

		public void SendMessage(string methodName)
		{
			if (!activeInHierarchy)
				return;
			bool received = false;
			foreach (Component c in m_Components.ToArray())
			{
				MethodInfo m = Player.FindMethod(c.GetType(), methodName);
				if (m is null || !c.Alive)
					continue;
				received = true;
				Player.Call(c, m, m.GetParameters().Length == 1 ? new object[] { null } : null);
			}
			if (!received)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public static GameObject Find(string name)
		{
			foreach (GameObject go in Player.AllObjects(false))
			{
				if (go.m_Transform.m_Parent is null && name.Contains("/"))
				{
					Transform t = go.m_Transform.Find(name.Substring(name.IndexOf('/') + 1));
					if (go.m_Name == name.Substring(0, name.IndexOf('/')) && t is not null && t.gameObject.activeInHierarchy)
						return t.gameObject;
				}
				else if (go.m_Name == name)
					return go;
			}
			return null;
		}
	}
}
