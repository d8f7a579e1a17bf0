// Stand-in for DOTween's DOTween class and its hidden player-loop component: the live tweens, stepped every frame.
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening.Core;

namespace DG.Tweening
{
	public class DOTween
	{
		public static bool useSmoothDeltaTime;
		internal static readonly List<Tween> tweens = new List<Tween>();
		static DOTweenComponent instance;

		internal static TweenerCore<T1, T2, TPlugOptions> To<T1, T2, TPlugOptions>(object target, float duration, Func<Action<float>> startup) where TPlugOptions : struct
		{
			if (instance == null)
			{
				GameObject go = new GameObject("[DOTween]");
				UnityEngine.Object.DontDestroyOnLoad(go);
				instance = go.AddComponent<DOTweenComponent>();
			}
			TweenerCore<T1, T2, TPlugOptions> t = new TweenerCore<T1, T2, TPlugOptions>();
			t.target = target;
			t.duration = duration;
			t.startup = startup;
			tweens.Add(t);
			return t;
		}

		// A tween is found by its target, its id, or (as the game also passes them) the tween itself.
		public static int Kill(object targetOrId, bool complete = false)
		{
			if (targetOrId == null)
				return 0;
			int n = 0;
			foreach (Tween t in tweens.ToArray())
			{
				if (t.active && (t == targetOrId || t.target == targetOrId || targetOrId.Equals(t.id)))
				{
					t.Kill(complete);
					n++;
				}
			}
			return n;
		}

		public static bool IsTweening(object targetOrId, bool alsoCheckIfIsPlaying = false)
		{
			if (targetOrId == null)
				return false;
			foreach (Tween t in tweens)
				if (t.active && (t == targetOrId || t.target == targetOrId || targetOrId.Equals(t.id)))
					return true;
			return false;
		}

		/// <summary>
		/// The destroy argument is ignored, unlike DOTween, where true also destroys its GameObject
		/// and resets its settings.
		/// </summary>
		public static void Clear(bool destroy = false)
		{
			foreach (Tween t in tweens)
				t.active = false;
			tweens.Clear();
		}

		internal static void Remove(Tween t)
		{
			t.active = false;
			tweens.Remove(t);
		}

		// Callback errors are logged and the tweens go on, as in DOTween's safe mode.
		internal static void Fire(TweenCallback callback)
		{
			try
			{
				if (callback != null)
					callback();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}
	}
}

namespace DG.Tweening.Core
{
	public class DOTweenComponent : MonoBehaviour
	{
		void Update()
		{
			// Always Time.deltaTime, even when useSmoothDeltaTime is set, unlike DOTween, which
			// then steps by Time.smoothDeltaTime.
			float dt = Time.deltaTime;
			foreach (Tween t in DOTween.tweens.ToArray())
			{
				if (!t.active)
					continue;
				if (t.target is UnityEngine.Object o && o == null)
				{
					DOTween.Remove(t);
					continue;
				}
				bool done;
				try
				{
					done = t.Step(dt);
				}
				catch (Exception e)
				{
					DOTween.Remove(t);
					Debug.LogException(e);
					continue;
				}
				if (done)
				{
					DOTween.Remove(t);
					DOTween.Fire(t.onComplete);
				}
			}
		}
	}
}

namespace DG.Tweening.Core.Easing
{
	// Penner's easing equations; each family's Out and InOut forms are mirrored from its In form.
	internal static class EaseManager
	{
		internal static float Evaluate(Ease ease, float t)
		{
			if (ease == Ease.Linear)
				return t;
			if (ease == Ease.Unset)
				ease = Ease.OutQuad;
			int family = ((int)ease - 2) / 3;
			switch (((int)ease - 2) % 3)
			{
				case 0: return In(family, t);
				case 1: return 1f - In(family, 1f - t);
				default: return t < 0.5f ? In(family, t * 2f) / 2f : 1f - In(family, 2f - t * 2f) / 2f;
			}
		}

		static float In(int family, float t)
		{
			switch (family)
			{
				case 0: return 1f - (float)Math.Cos(t * Math.PI / 2);
				case 5: return t <= 0f ? 0f : (float)Math.Pow(2, 10 * (t - 1));
				case 6: return 1f - (float)Math.Sqrt(Math.Max(0f, 1f - t * t));
				case 7: return t <= 0f || t >= 1f ? t : -(float)(Math.Pow(2, 10 * (t - 1)) * Math.Sin((t - 1.075f) * 2 * Math.PI / 0.3f));
				case 8: return t * t * (2.70158f * t - 1.70158f);
				case 9: return 1f - OutBounce(1f - t);
				default: return (float)Math.Pow(t, family + 1);
			}
		}

		static float OutBounce(float t)
		{
			if (t < 1f / 2.75f)
				return 7.5625f * t * t;
			if (t < 2f / 2.75f)
				return 7.5625f * (t -= 1.5f / 2.75f) * t + 0.75f;
			if (t < 2.5f / 2.75f)
				return 7.5625f * (t -= 2.25f / 2.75f) * t + 0.9375f;
			return 7.5625f * (t -= 2.625f / 2.75f) * t + 0.984375f;
		}
	}
}
