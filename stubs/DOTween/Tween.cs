// Stand-in for DOTween's Tween, Tweener and TweenerCore: a tween's settings and its stepping (delay, loops, ease, callbacks).
using System;
using UnityEngine;
using DG.Tweening.Core;
using DG.Tweening.Core.Easing;

namespace DG.Tweening
{
	public delegate void TweenCallback();

	public enum Ease
	{
		Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
		InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo, InCirc, OutCirc, InOutCirc,
		InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack, InBounce, OutBounce, InOutBounce
	}

	public enum LoopType
	{
		Restart,
		Yoyo
	}

	public enum RotateMode
	{
		Fast,
		FastBeyond360,
		/// <summary>
		/// WorldAxisAdd (2) is left out, though DOTween has it.
		/// </summary>
		LocalAxisAdd = 3
	}

	public enum PathType
	{
		/// <summary>
		/// Only Linear, while DOTween also has curved path types such as CatmullRom.
		/// </summary>
		Linear
	}

	public enum PathMode
	{
		Ignore,
		Full3D
	}

	public abstract class Tween
	{
		public object id;
		internal object target;
		internal float duration;
		internal float delay;
		internal int loops = 1;
		internal LoopType loopType;
		internal Ease easeType = Ease.OutQuad;
		internal AnimationCurve easeCurve;
		internal TweenCallback onComplete;
		internal bool active = true;
		internal Func<Action<float>> startup;
		Action<float> apply;
		float elapsedDelay;
		float elapsed;

		// Advances by dt seconds; true once the tween has played all its loops.
		internal bool Step(float dt)
		{
			if (apply == null)
			{
				elapsedDelay += dt;
				if (elapsedDelay < delay)
					return false;
				dt = elapsedDelay - delay;
				apply = startup();
			}
			elapsed += dt;
			if (loops >= 0 && elapsed >= duration * loops)
			{
				Goto(loopType == LoopType.Yoyo && loops % 2 == 0 ? 0f : 1f);
				return true;
			}
			int loop = duration > 0f ? (int)(elapsed / duration) : 0;
			float t = duration > 0f ? (elapsed - loop * duration) / duration : 1f;
			Goto(loopType == LoopType.Yoyo && loop % 2 == 1 ? 1f - t : t);
			return false;
		}

		internal void Complete()
		{
			if (apply == null)
				apply = startup();
			Goto(loopType == LoopType.Yoyo && loops > 0 && loops % 2 == 0 ? 0f : 1f);
		}

		void Goto(float t)
		{
			apply(easeCurve != null ? easeCurve.Evaluate(t) : EaseManager.Evaluate(easeType, t));
		}
	}

	public abstract class Tweener : Tween
	{
	}
}

namespace DG.Tweening.Core
{
	public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
	{
	}
}

namespace DG.Tweening.Plugins.Options
{
	public struct VectorOptions
	{
	}

	public struct FloatOptions
	{
	}

	public struct ColorOptions
	{
	}

	public struct QuaternionOptions
	{
	}

	public struct PathOptions
	{
	}
}

namespace DG.Tweening.Plugins.Core.PathCore
{
	public class Path
	{
	}
}
