// Stand-in for DOTween's ShortcutExtensions: the Transform tweens (move, scale, rotate, shake, path) and DOKill.
using System;
using UnityEngine;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Core.PathCore;
using DG.Tweening.Plugins.Options;

namespace DG.Tweening
{
	public static class ShortcutExtensions
	{
		public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration)
		{
			return To<Vector3, VectorOptions>(target, () => target.localScale, v => target.localScale = v, endValue, duration, Vector3.LerpUnclamped);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue, float duration)
		{
			return DOScale(target, new Vector3(endValue, endValue, endValue), duration);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
		{
			return To<Vector3, VectorOptions>(target, () => target.position, v => target.position = v, endValue, duration, (a, b, e) => Snap(Vector3.LerpUnclamped(a, b, e), snapping));
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveX(this Transform target, float endValue, float duration, bool snapping = false)
		{
			return Axis<Vector3>(target, () => target.position, v => target.position = v, 0, endValue, duration, snapping);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
		{
			return Axis<Vector3>(target, () => target.position, v => target.position = v, 1, endValue, duration, snapping);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
		{
			return To<Vector3, VectorOptions>(target, () => target.localPosition, v => target.localPosition = v, endValue, duration, (a, b, e) => Snap(Vector3.LerpUnclamped(a, b, e), snapping));
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
		{
			return Axis<Vector3>(target, () => target.localPosition, v => target.localPosition = v, 0, endValue, duration, snapping);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
		{
			return Axis<Vector3>(target, () => target.localPosition, v => target.localPosition = v, 1, endValue, duration, snapping);
		}

		// Moves by a relative amount, adding each step's difference so several such tweens add up.
		public static Tweener DOBlendableMoveBy(this Transform target, Vector3 byValue, float duration, bool snapping = false)
		{
			return DOTween.To<Vector3, Vector3, VectorOptions>(target, duration, () =>
			{
				Vector3 done = Vector3.zero;
				return e =>
				{
					Vector3 now = Snap(byValue * e, snapping);
					target.position = target.position + (now - done);
					done = now;
				};
			});
		}

		public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
		{
			return Rotate(target, false, endValue, duration, mode);
		}

		public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
		{
			return Rotate(target, true, endValue, duration, mode);
		}

		public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
		{
			return Shake(target, () => target.localPosition, v => target.localPosition = Snap(v, snapping), duration, Vector3.one * strength, vibrato, fadeOut);
		}

		public static Tweener DOShakeScale(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
		{
			return Shake(target, () => target.localScale, v => target.localScale = v, duration, Vector3.one * strength, vibrato, fadeOut);
		}

		public static Tweener DOShakeRotation(this Transform target, float duration, float strength = 90f, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
		{
			return DOShakeRotation(target, duration, Vector3.one * strength, vibrato, randomness, fadeOut);
		}

		public static Tweener DOShakeRotation(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
		{
			return Shake(target, () => target.localEulerAngles, v => target.localEulerAngles = v, duration, strength, vibrato, fadeOut);
		}

		// Moves through the waypoints from the current position at constant speed (linear path).
		public static TweenerCore<Vector3, Path, PathOptions> DOPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D, int resolution = 10, Color? gizmoColor = null)
		{
			return DOTween.To<Vector3, Path, PathOptions>(target, duration, () =>
			{
				Vector3[] points = new Vector3[path.Length + 1];
				points[0] = target.position;
				Array.Copy(path, 0, points, 1, path.Length);
				float length = 0f;
				for (int i = 1; i < points.Length; i++)
					length += Vector3.Distance(points[i - 1], points[i]);
				return e =>
				{
					float left = e * length;
					for (int i = 1; i < points.Length; i++)
					{
						float segment = Vector3.Distance(points[i - 1], points[i]);
						if (left <= segment && segment > 0f)
						{
							target.position = Vector3.LerpUnclamped(points[i - 1], points[i], left / segment);
							return;
						}
						left -= segment;
					}
					target.position = points[points.Length - 1];
				};
			});
		}

		public static int DOKill(this Component target, bool complete = false)
		{
			return DOTween.Kill(target, complete);
		}

		internal static TweenerCore<T, T, TPlugOptions> To<T, TPlugOptions>(object target, Func<T> getter, Action<T> setter, T endValue, float duration, Func<T, T, float, T> lerp) where TPlugOptions : struct
		{
			return DOTween.To<T, T, TPlugOptions>(target, duration, () =>
			{
				T from = getter();
				return e => setter(lerp(from, endValue, e));
			});
		}

		// Tweens one axis (0 x, 1 y) and leaves the others as they are at each step.
		internal static TweenerCore<T, T, VectorOptions> Axis<T>(object target, Func<Vector3> getter, Action<Vector3> setter, int axis, float endValue, float duration, bool snapping)
		{
			return DOTween.To<T, T, VectorOptions>(target, duration, () =>
			{
				float from = axis == 0 ? getter().x : getter().y;
				return e =>
				{
					Vector3 v = getter();
					float f = from + (endValue - from) * e;
					f = snapping ? Mathf.Round(f) : f;
					if (axis == 0)
						v.x = f;
					else
						v.y = f;
					setter(v);
				};
			});
		}

		internal static TweenerCore<Color, Color, ColorOptions> Fade(object target, Func<Color> getter, Action<Color> setter, float endValue, float duration)
		{
			return DOTween.To<Color, Color, ColorOptions>(target, duration, () =>
			{
				float from = getter().a;
				return e =>
				{
					Color c = getter();
					c.a = from + (endValue - from) * e;
					setter(c);
				};
			});
		}

		internal static Color LerpColor(Color a, Color b, float e)
		{
			return new Color(a.r + (b.r - a.r) * e, a.g + (b.g - a.g) * e, a.b + (b.b - a.b) * e, a.a + (b.a - a.a) * e);
		}

		internal static Vector3 Snap(Vector3 v, bool snapping)
		{
			return snapping ? new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z)) : v;
		}

		// Fast takes the shortest way on each axis, FastBeyond360 the full difference, LocalAxisAdd turns by the value on the local axes.
		static TweenerCore<Quaternion, Vector3, QuaternionOptions> Rotate(Transform target, bool local, Vector3 endValue, float duration, RotateMode mode)
		{
			Action<Quaternion> set = q =>
			{
				if (local)
					target.localRotation = q;
				else
					target.rotation = q;
			};
			return DOTween.To<Quaternion, Vector3, QuaternionOptions>(target, duration, () =>
			{
				Quaternion start = local ? target.localRotation : target.rotation;
				if (mode == RotateMode.LocalAxisAdd)
					return e => set(start * Quaternion.Euler(endValue * e));
				Vector3 from = start.eulerAngles;
				Vector3 change = endValue - from;
				if (mode == RotateMode.Fast)
					change = new Vector3(Shortest(change.x), Shortest(change.y), Shortest(change.z));
				return e => set(Quaternion.Euler(from + change * e));
			});
		}

		static float Shortest(float angle)
		{
			angle %= 360f;
			return angle > 180f ? angle - 360f : angle < -180f ? angle + 360f : angle;
		}

		// A new random offset (within strength, shrinking if fadeOut) about vibrato times a second; back to the start at the end.
		static Tweener Shake(Transform target, Func<Vector3> getter, Action<Vector3> setter, float duration, Vector3 strength, int vibrato, bool fadeOut)
		{
			// The randomness argument of the shake methods never reaches here, so each offset is
			// uniform within strength on every axis, unlike DOTween, which uses randomness to
			// limit how far each new shake direction turns from the last.
			TweenerCore<Vector3, Vector3, VectorOptions> t = DOTween.To<Vector3, Vector3, VectorOptions>(target, duration, () =>
			{
				Vector3 start = getter();
				int shakes = Math.Max(1, (int)(vibrato * duration));
				int last = -1;
				Vector3 offset = Vector3.zero;
				return e =>
				{
					if (e >= 1f)
					{
						setter(start);
						return;
					}
					int shake = (int)(e * shakes);
					if (shake != last)
					{
						last = shake;
						float scale = fadeOut ? 1f - e : 1f;
						offset = Vector3.Scale(new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f)), strength) * scale;
					}
					setter(start + offset);
				};
			});
			return t.SetEase(Ease.Linear);
		}
	}
}
