// Stand-in for LeanTween: tweens started on GameObjects by static calls, known by int ids, stepped by a hidden component each frame.
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using DG.Tweening.Core.Easing;

public enum LeanTweenType
{
	linear,
	easeOutSine,
	easeOutBack
}

public class LeanTween : MonoBehaviour
{
	static readonly List<LTDescr> tweens = new List<LTDescr>();
	static LeanTween instance;
	static int lastId;

	public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
	{
		Transform t = gameObject.transform;
		return Vector(t, () => t.localScale, v => t.localScale = v, to, time);
	}

	public static LTDescr scaleX(GameObject gameObject, float to, float time)
	{
		Transform t = gameObject.transform;
		return Axis(t, () => t.localScale, v => t.localScale = v, 0, to, time);
	}

	public static LTDescr move(GameObject gameObject, Vector3 to, float time)
	{
		Transform t = gameObject.transform;
		return Vector(t, () => t.position, v => t.position = v, to, time);
	}

	public static LTDescr moveX(GameObject gameObject, float to, float time)
	{
		Transform t = gameObject.transform;
		return Axis(t, () => t.position, v => t.position = v, 0, to, time);
	}

	public static LTDescr moveZ(GameObject gameObject, float to, float time)
	{
		Transform t = gameObject.transform;
		return Axis(t, () => t.position, v => t.position = v, 2, to, time);
	}

	public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time)
	{
		Transform t = gameObject.transform;
		return Vector(t, () => t.localPosition, v => t.localPosition = v, to, time);
	}

	public static LTDescr moveLocalX(GameObject gameObject, float to, float time)
	{
		Transform t = gameObject.transform;
		return Axis(t, () => t.localPosition, v => t.localPosition = v, 0, to, time);
	}

	public static LTDescr moveLocalY(GameObject gameObject, float to, float time)
	{
		Transform t = gameObject.transform;
		return Axis(t, () => t.localPosition, v => t.localPosition = v, 1, to, time);
	}

	public static LTDescr rotateAroundLocal(GameObject gameObject, Vector3 axis, float add, float time)
	{
		Transform t = gameObject.transform;
		return Add(t, time, () =>
		{
			Quaternion start = t.localRotation;
			return e => t.localRotation = start * Quaternion.AngleAxis(add * e, axis);
		});
	}

	// Catmull-Rom through the points; the first and last ones only steer the ends.
	public static LTDescr moveSpline(GameObject gameObject, Vector3[] to, float time)
	{
		Transform t = gameObject.transform;
		return Add(t, time, () =>
		{
			if (to.Length < 4)
			{
				Debug.LogError("LeanTween - When passing values for a vector path, you must pass four or more values!");
				return e => { };
			}
			int segments = to.Length - 3;
			return e =>
			{
				// Each segment takes an equal share of the time whatever its length, unlike
				// LeanTween's LTSpline, which moves at constant speed by default.
				float u = Mathf.Clamp(e * segments, 0f, segments);
				int i = Math.Min((int)u, segments - 1);
				float s = u - i;
				Vector3 a = to[i], b = to[i + 1], c = to[i + 2], d = to[i + 3];
				t.position = (b * 2f + (c - a) * s + (a * 2f - b * 5f + c * 4f - d) * (s * s) + (b * 3f - a - c * 3f + d) * (s * s * s)) * 0.5f;
			};
		});
	}

	public static void cancel(int uniqueId)
	{
		LTDescr d = tweens.Find(x => x.id == uniqueId);
		if (d != null)
			tweens.Remove(d);
	}

	public static void cancelAll()
	{
		tweens.Clear();
	}

	public static bool isTweening(int uniqueId)
	{
		return tweens.Exists(x => x.id == uniqueId);
	}

	public static bool isTweening(GameObject gameObject = null)
	{
		if (gameObject == null)
			return tweens.Count > 0;
		Transform t = gameObject.transform;
		return tweens.Exists(x => x.trans == t);
	}

	static LTDescr Vector(Transform t, Func<Vector3> getter, Action<Vector3> setter, Vector3 to, float time)
	{
		return Add(t, time, () =>
		{
			Vector3 from = getter();
			return e => setter(Vector3.LerpUnclamped(from, to, e));
		});
	}

	// Tweens one axis (0 x, 1 y, 2 z) and leaves the others as they are at each step.
	static LTDescr Axis(Transform t, Func<Vector3> getter, Action<Vector3> setter, int axis, float to, float time)
	{
		return Add(t, time, () =>
		{
			Vector3 start = getter();
			float from = axis == 0 ? start.x : axis == 1 ? start.y : start.z;
			return e =>
			{
				Vector3 v = getter();
				float f = from + (to - from) * e;
				if (axis == 0)
					v.x = f;
				else if (axis == 1)
					v.y = f;
				else
					v.z = f;
				setter(v);
			};
		});
	}

	static LTDescr Add(Transform t, float time, Func<Action<float>> startup)
	{
		if (instance == null)
		{
			GameObject holder = new GameObject("~LeanTween");
			DontDestroyOnLoad(holder);
			instance = holder.AddComponent<LeanTween>();
		}
		LTDescr d = new LTDescr(++lastId, t, time, startup);
		tweens.Add(d);
		return d;
	}

	// A tween whose object was destroyed is dropped silently; a finished one is removed before its callback runs.
	void Update()
	{
		float dt = Time.deltaTime;
		foreach (LTDescr d in tweens.ToArray())
		{
			if (!tweens.Contains(d))
				continue;
			if (d.trans == null)
			{
				tweens.Remove(d);
				continue;
			}
			if (d.Step(dt))
			{
				tweens.Remove(d);
				d.Finish();
			}
		}
	}
}

public class LTDescr
{
	internal readonly Transform trans;
	readonly Func<Action<float>> startup;
	Action<float> apply;
	float time;
	float delay;
	float passed;
	float direction = 1f;
	int legs = 1;
	Ease ease = Ease.Linear;
	AnimationCurve curve;
	Action onComplete;
	Action onStart;

	internal LTDescr(int id, Transform trans, float time, Func<Action<float>> startup)
	{
		this.id = id;
		this.trans = trans;
		this.time = time;
		this.startup = startup;
	}

	public int id { get; private set; }

	public LTDescr setOnComplete(Action onComplete)
	{
		this.onComplete = onComplete;
		return this;
	}

	public LTDescr setOnStart(Action onStart)
	{
		this.onStart = onStart;
		return this;
	}

	public LTDescr setDelay(float delay)
	{
		this.delay = delay;
		return this;
	}

	public LTDescr setTime(float time)
	{
		this.time = time;
		return this;
	}

	// Goes to the end and back, loops times (-1: for ever).
	public LTDescr setLoopPingPong(int loops)
	{
		legs = loops < 0 ? -1 : loops * 2;
		return this;
	}

	public LTDescr setEase(AnimationCurve easeCurve)
	{
		curve = easeCurve;
		return this;
	}

	public LTDescr setEase(LeanTweenType easeType)
	{
		return Set(easeType == LeanTweenType.easeOutSine ? Ease.OutSine : easeType == LeanTweenType.easeOutBack ? Ease.OutBack : Ease.Linear);
	}

	public LTDescr setEaseInQuad() { return Set(Ease.InQuad); }
	public LTDescr setEaseOutQuad() { return Set(Ease.OutQuad); }
	public LTDescr setEaseOutQuart() { return Set(Ease.OutQuart); }
	public LTDescr setEaseOutSine() { return Set(Ease.OutSine); }
	public LTDescr setEaseInExpo() { return Set(Ease.InExpo); }
	public LTDescr setEaseOutExpo() { return Set(Ease.OutExpo); }
	public LTDescr setEaseOutBack() { return Set(Ease.OutBack); }
	public LTDescr setEaseOutElastic() { return Set(Ease.OutElastic); }
	public LTDescr setEaseOutBounce() { return Set(Ease.OutBounce); }

	LTDescr Set(Ease ease)
	{
		this.ease = ease;
		curve = null;
		return this;
	}

	// Advances by dt seconds; true once the last leg has ended.
	internal bool Step(float dt)
	{
		if (apply == null)
		{
			delay -= dt;
			if (delay > 0f)
				return false;
			apply = startup();
			if (onStart != null)
				onStart();
		}
		passed += dt * direction;
		float ratio = time > 0f ? Mathf.Clamp01(passed / time) : (direction > 0f ? 1f : 0f);
		apply(curve != null ? curve.Evaluate(ratio) : EaseManager.Evaluate(ease, ratio));
		if (direction > 0f ? ratio < 1f : ratio > 0f)
			return false;
		if (legs > 0 && --legs == 0)
			return true;
		direction = -direction;
		passed = direction > 0f ? 0f : time;
		return false;
	}

	internal void Finish()
	{
		if (onComplete != null)
			onComplete();
	}
}
