// Stand-in for DOTween's TweenSettingsExtensions and TweenExtensions: the chained settings and Kill/IsActive/IsPlaying on a tween.
using System;
using UnityEngine;

namespace DG.Tweening
{
	public static class TweenSettingsExtensions
	{
		public static T SetEase<T>(this T t, Ease ease) where T : Tween
		{
			t.easeType = ease;
			t.easeCurve = null;
			return t;
		}

		public static T SetEase<T>(this T t, AnimationCurve animCurve) where T : Tween
		{
			// Leaves easeType unchanged, unlike DOTween, which switches it to its custom-curve
			// type.
			t.easeCurve = animCurve;
			return t;
		}

		public static T SetDelay<T>(this T t, float delay) where T : Tween
		{
			t.delay = delay;
			return t;
		}

		public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
		{
			t.loops = loops < 0 ? -1 : Math.Max(1, loops);
			t.loopType = loopType;
			return t;
		}

		public static T SetId<T>(this T t, object id) where T : Tween
		{
			t.id = id;
			return t;
		}

		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
		{
			t.onComplete = action;
			return t;
		}
	}

	public static class TweenExtensions
	{
		// Kill(true) first sends the tween to its end and fires OnComplete.
		public static void Kill(this Tween t, bool complete = false)
		{
			if (!t.active)
				return;
			DOTween.Remove(t);
			if (complete)
			{
				t.Complete();
				DOTween.Fire(t.onComplete);
			}
		}

		public static bool IsActive(this Tween t)
		{
			return t.active;
		}

		// No tween is ever paused here: a live tween is playing.
		public static bool IsPlaying(this Tween t)
		{
			return t.active;
		}
	}
}
