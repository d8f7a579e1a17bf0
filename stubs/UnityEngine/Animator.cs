// Stand-in for Unity's Animator, AnimatorStateInfo and StateMachineBehaviour: the animator records what is asked of it; no animation runs.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Animator : Behaviour
	{
		string m_State = "";
		Dictionary<string, bool> m_Bools = new Dictionary<string, bool>();
		Dictionary<string, int> m_Ints = new Dictionary<string, int>();

		public float speed { get; set; } = 1f;

		// The stand-in's record: the last trigger set (null after ResetTrigger of it).
		public string lastTrigger { get; private set; }

		public void Play(string stateName) { Play(stateName, -1, 0f); }
		public void Play(string stateName, int layer, float normalizedTime) { m_State = stateName; }

		public void SetTrigger(string name) { lastTrigger = name; }

		public void ResetTrigger(string name)
		{
			if (lastTrigger == name)
				lastTrigger = null;
		}

		// Parameters are copied on write, so that a cloned animator keeps its own.
		public void SetBool(string name, bool value) { m_Bools = new Dictionary<string, bool>(m_Bools) { [name] = value }; }
		public bool GetBool(string name) { bool v; return m_Bools.TryGetValue(name, out v) && v; }
		public void SetInteger(string name, int value) { m_Ints = new Dictionary<string, int>(m_Ints) { [name] = value }; }
		public int GetInteger(string name) { int v; return m_Ints.TryGetValue(name, out v) ? v : 0; }

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(m_State); }
	}

	public struct AnimatorStateInfo
	{
		readonly string m_Name;

		internal AnimatorStateInfo(string name) { m_Name = name; }

		// Matches the state's name or its "Layer.State" path on the base layer.
		public bool IsName(string name) { return m_Name != null && m_Name != "" && (name == m_Name || name == "Base Layer." + m_Name); }
	}

	public abstract class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
	}
}
