// Stand-in for Unity's UnityEngine.Object: names, Unity's == null for destroyed objects, Instantiate, Destroy, Find.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static int s_NextId;
		internal bool m_Destroyed;
		internal string m_Name;
		readonly int m_Id = ++s_NextId;

		public string name
		{
			get { Component c = this as Component; return c is not null && c.m_GameObject is not null ? c.m_GameObject.m_Name : m_Name; }
			set { Component c = this as Component; if (c is not null && c.m_GameObject is not null) c.m_GameObject.m_Name = value; else m_Name = value; }
		}

		/// <summary>
		/// A component with no GameObject counts as alive here, whereas in Unity a MonoBehaviour
		/// made with new has no native object and compares equal to null.
		/// </summary>
		internal bool Alive { get { Component c = this as Component; return !m_Destroyed && (c is null || c.m_GameObject is null || !c.m_GameObject.m_Destroyed); } }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || !o.Alive; }

		public static bool operator ==(Object x, Object y)
		{
			if (IsNull(x) || IsNull(y))
				return IsNull(x) && IsNull(y);
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y) { return !(x == y); }
		public static implicit operator bool(Object exists) { return !IsNull(exists); }
		public override bool Equals(object other) { return other is Object o ? this == o : other is null && IsNull(this); }
		public override int GetHashCode() { return m_Id; }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t) { Player.Destroy(obj, t); }
		public static void DontDestroyOnLoad(Object target) { Player.DontDestroyOnLoad(target); }

		public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Clone(original, null, false, Vector3.zero, Quaternion.identity); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Cloner.Clone(original, parent, false, Vector3.zero, Quaternion.identity); }
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Cloner.Clone(original, parent, false, Vector3.zero, Quaternion.identity, worldPositionStays); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Cloner.Clone(original, null, true, position, rotation); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Cloner.Clone(original, parent, true, position, rotation); }
		public static Object Instantiate(Object original) { return Cloner.Clone(original, null, false, Vector3.zero, Quaternion.identity); }
		public static Object Instantiate(Object original, Transform parent) { return Cloner.Clone(original, parent, false, Vector3.zero, Quaternion.identity); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Cloner.Clone(original, null, true, position, rotation); }

		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static Object FindObjectOfType(Type type) { Object[] all = FindObjectsOfType(type); return all.Length > 0 ? all[0] : null; }
		public static T[] FindObjectsOfType<T>() where T : Object { return Array.ConvertAll(FindObjectsOfType(typeof(T)), o => (T)o); }

		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in Player.AllObjects(false))
			{
				if (type == typeof(GameObject))
					found.Add(go);
				else
					foreach (Component c in go.m_Components)
						if (type.IsInstanceOfType(c) && c.Alive)
							found.Add(c);
			}
			return found.ToArray();
		}
	}

	// Instantiate: clones an object tree and its components' fields; references inside the tree go to the clones.
	internal static class Cloner
	{
		static readonly MethodInfo s_MemberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
		static readonly object Skip = new object();

		internal static Object Clone(Object original, Transform parent, bool placed, Vector3 position, Quaternion rotation, bool worldPositionStays = false)
		{
			if (original is null)
				throw new ArgumentException("The Object you want to instantiate is null.");
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject source = original as GameObject ?? (original as Component)?.m_GameObject;
			if (source is null)
			{
				Object asset = (Object)Activator.CreateInstance(original.GetType(), true);
				map[original] = asset;
				CopyFields(original, asset, typeof(Object), map);
				asset.name = original.name + "(Clone)";
				return asset;
			}
			GameObject root = CloneTree(source, null, map);
			root.m_Name = source.m_Name + "(Clone)";
			foreach (KeyValuePair<object, object> kv in new List<KeyValuePair<object, object>>(map))
				if (kv.Key is Component && !(kv.Key is Transform))
				{
					if (kv.Key is Behaviour)
						((Behaviour)kv.Value).m_Enabled = ((Behaviour)kv.Key).m_Enabled;
					CopyFields(kv.Key, kv.Value, typeof(Behaviour), map);
				}
			if (parent is not null)
				root.transform.SetParent(parent, worldPositionStays);
			if (placed)
			{
				root.transform.position = position;
				root.transform.rotation = rotation;
			}
			root.m_Building = false;
			root.RefreshActive(false);
			return (Object)map[original];
		}

		static GameObject CloneTree(GameObject source, Transform parent, Dictionary<object, object> map)
		{
			GameObject go = new GameObject(source.m_Name, parent, parent is null, false);
			go.m_ActiveSelf = source.m_ActiveSelf;
			go.m_BlankArt = source.m_BlankArt;
			go.m_Placeholder = source.m_Placeholder;
			go.layer = source.layer;
			go.tag = source.tag;
			go.transform.CopyFrom(source.transform);
			map[source] = go;
			map[source.transform] = go.transform;
			foreach (Component c in source.m_Components)
				if (!(c is Transform))
					map[c] = Player.NewComponent(go, c.GetType());
			foreach (Transform child in source.transform.m_Children)
				CloneTree(child.m_GameObject, go.transform, map);
			return go;
		}

		// Copies the fields Unity would serialize (every field, for the stand-ins' own types), declared below `stop`.
		static void CopyFields(object from, object to, Type stop, Dictionary<object, object> map)
		{
			for (Type t = from.GetType(); t is not null && t != stop && t != typeof(MonoBehaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
			{
				bool engine = t.Assembly == typeof(Object).Assembly;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (typeof(Delegate).IsAssignableFrom(f.FieldType) || (!engine && !Player.IsSerialized(f)))
						continue;
					object value = Copy(f.GetValue(from), map, engine);
					if (value != Skip)
						f.SetValue(to, value);
				}
			}
		}

		static object Copy(object value, Dictionary<object, object> map, bool engine)
		{
			// A null field of a [Serializable] class type stays null in the clone, while Unity's
			// serializer gives the clone a new instance there.
			if (value is null)
				return null;
			Type t = value.GetType();
			object mapped;
			// Objects already copied during this Instantiate are reused, so two fields that hold
			// the same serializable object still share one copy in the clone; Unity's serializer
			// gives each field its own copy.
			if (map.TryGetValue(value, out mapped))
				return mapped;
			if (t.IsValueType || value is string || value is Object || value is Type || value is Delegate)
				return value;
			// Any array is cloned here, multi-dimensional and jagged ones included, which Unity's
			// serializer does not copy.
			if (value is Array)
			{
				Array array = (Array)((Array)value).Clone();
				map[value] = array;
				for (int i = 0; i < array.Length; i++)
				{
					object item = Copy(array.GetValue(i), map, engine);
					array.SetValue(item == Skip ? null : item, i);
				}
				return array;
			}
			bool list = t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
			if (!engine && !list && !(t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly))
				return Skip;
			if (list)
			{
				IList items = (IList)Activator.CreateInstance(t);
				map[value] = items;
				foreach (object item in (IList)value)
				{
					object c = Copy(item, map, engine);
					items.Add(c == Skip ? null : c);
				}
				return items;
			}
			object copy = s_MemberwiseClone.Invoke(value, null);
			map[value] = copy;
			CopyFields(value, copy, typeof(object), map);
			return copy;
		}
	}
}
