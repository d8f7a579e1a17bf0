// Stand-in for Unity's Behaviour and MonoBehaviour: enabled state, coroutines, Invoke by name, StartCoroutine by name.
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
	public class Behaviour : Component
	{
		internal bool m_Enabled = true;

		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				if (m_Enabled == value)
					return;
				m_Enabled = value;
				if (m_GameObject is not null && m_GameObject.activeInHierarchy)
				{
					if (value)
						Player.Activate(this);
					else
						Player.Deactivate(this);
				}
			}
		}

		public bool isActiveAndEnabled { get { return m_Enabled && m_GameObject is not null && m_GameObject.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour
	{
		public static void print(object message) { Debug.Log(message); }

		public Coroutine StartCoroutine(IEnumerator routine) { return Player.StartCoroutine(this, routine, null); }

		public Coroutine StartCoroutine(string methodName)
		{
			MethodInfo m = Player.FindMethod(GetType(), methodName);
			if (m is null)
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			// A coroutine method with one parameter always gets null, because this stub lacks
			// Unity's StartCoroutine(string, object) overload that passes a value.
			return Player.StartCoroutine(this, (IEnumerator)m.Invoke(this, m.GetParameters().Length == 1 ? new object[] { null } : null), methodName);
		}

		public void StopCoroutine(IEnumerator routine) { Player.StopCoroutines(this, c => c.m_Routine == routine); }
		public void StopCoroutine(Coroutine routine) { Player.StopCoroutines(this, c => c == routine); }
		public void StopCoroutine(string methodName) { Player.StopCoroutines(this, c => c.m_MethodName == methodName); }
		public void StopAllCoroutines() { Player.StopCoroutines(this, c => true); }

		public void Invoke(string methodName, float time) { Player.Invoke(this, methodName, time, -1f); }
		public void InvokeRepeating(string methodName, float time, float repeatRate) { Player.Invoke(this, methodName, time, repeatRate); }
		public void CancelInvoke(string methodName) { Player.CancelInvoke(this, methodName); }
	}
}
