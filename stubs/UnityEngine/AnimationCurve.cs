// Stand-in for Unity's UnityEngine.AnimationCurve and Keyframe: keys evaluated by cubic Hermite between them, clamped outside.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct Keyframe
	{
		public float time;
		public float value;
		public float inTangent;
		public float outTangent;

		public Keyframe(float time, float value) : this(time, value, 0f, 0f)
		{
		}

		public Keyframe(float time, float value, float inTangent, float outTangent)
		{
			this.time = time;
			this.value = value;
			this.inTangent = inTangent;
			this.outTangent = outTangent;
		}
	}

	[Serializable]
	public class AnimationCurve
	{
		readonly List<Keyframe> list = new List<Keyframe>();

		public AnimationCurve(params Keyframe[] keys)
		{
			this.keys = keys;
		}

		public Keyframe[] keys
		{
			get { return list.ToArray(); }
			set
			{
				list.Clear();
				if (value != null)
					list.AddRange(value);
				list.Sort((a, b) => a.time.CompareTo(b.time));
			}
		}

		public int length { get { return list.Count; } }

		// Adds a key with a smooth tangent (the slope between its neighbours); -1 if a key already sits at that time.
		public int AddKey(float time, float value)
		{
			int i = 0;
			while (i < list.Count && list[i].time < time)
				i++;
			if (i < list.Count && list[i].time == time)
				return -1;
			float tangent = 0f;
			if (i > 0 && i < list.Count)
				tangent = (list[i].value - list[i - 1].value) / (list[i].time - list[i - 1].time);
			list.Insert(i, new Keyframe(time, value, tangent, tangent));
			return i;
		}

		/// <summary>
		/// Evaluate always clamps outside the keys because this stub has no preWrapMode or
		/// postWrapMode, while Unity's curve wraps by those modes and clamps only by default.
		/// </summary>
		public float Evaluate(float time)
		{
			if (list.Count == 0)
				return 0f;
			if (time <= list[0].time)
				return list[0].value;
			Keyframe last = list[list.Count - 1];
			if (time >= last.time)
				return last.value;
			int i = 1;
			while (list[i].time < time)
				i++;
			Keyframe k0 = list[i - 1], k1 = list[i];
			float dt = k1.time - k0.time;
			if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
				return k0.value;
			float t = (time - k0.time) / dt;
			float t2 = t * t, t3 = t2 * t;
			float m0 = k0.outTangent * dt, m1 = k1.inTangent * dt;
			return (2f * t3 - 3f * t2 + 1f) * k0.value + (t3 - 2f * t2 + t) * m0 + (-2f * t3 + 3f * t2) * k1.value + (t3 - t2) * m1;
		}
	}
}
