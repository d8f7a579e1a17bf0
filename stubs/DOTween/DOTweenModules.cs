// Stand-in for DOTween's UI and Sprite modules and DOTween Pro's TextMesh Pro shortcuts: colour, fade, fill, anchor and scroll tweens.
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;

namespace DG.Tweening
{
	public static class DOTweenModuleUI
	{
		public static TweenerCore<float, float, FloatOptions> DOFade(this CanvasGroup target, float endValue, float duration)
		{
			return ShortcutExtensions.To<float, FloatOptions>(target, () => target.alpha, v => target.alpha = v, endValue, duration, Mathf.LerpUnclamped);
		}

		public static TweenerCore<Color, Color, ColorOptions> DOFade(this Image target, float endValue, float duration)
		{
			return ShortcutExtensions.Fade(target, () => target.color, c => target.color = c, endValue, duration);
		}

		public static TweenerCore<Color, Color, ColorOptions> DOColor(this Image target, Color endValue, float duration)
		{
			return ShortcutExtensions.To<Color, ColorOptions>(target, () => target.color, c => target.color = c, endValue, duration, ShortcutExtensions.LerpColor);
		}

		public static TweenerCore<float, float, FloatOptions> DOFillAmount(this Image target, float endValue, float duration)
		{
			return ShortcutExtensions.To<float, FloatOptions>(target, () => target.fillAmount, v => target.fillAmount = v, Mathf.Clamp01(endValue), duration, Mathf.LerpUnclamped);
		}

		public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
		{
			return ShortcutExtensions.To<Vector2, VectorOptions>(target, () => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration, (a, b, e) => ShortcutExtensions.Snap(Vector3.LerpUnclamped(a, b, e), snapping));
		}

		public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false)
		{
			return ShortcutExtensions.Axis<Vector2>(target, () => target.anchoredPosition, v => target.anchoredPosition = v, 0, endValue, duration, snapping);
		}

		public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
		{
			return ShortcutExtensions.Axis<Vector2>(target, () => target.anchoredPosition, v => target.anchoredPosition = v, 1, endValue, duration, snapping);
		}

		public static TweenerCore<Vector2, Vector2, VectorOptions> DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
		{
			return ShortcutExtensions.To<Vector2, VectorOptions>(target, () => target.sizeDelta, v => target.sizeDelta = v, endValue, duration, (a, b, e) => ShortcutExtensions.Snap(Vector3.LerpUnclamped(a, b, e), snapping));
		}

		public static Tweener DOVerticalNormalizedPos(this ScrollRect target, float endValue, float duration, bool snapping = false)
		{
			return ShortcutExtensions.To<float, FloatOptions>(target, () => target.verticalNormalizedPosition, v => target.verticalNormalizedPosition = snapping ? Mathf.Round(v) : v, endValue, duration, Mathf.LerpUnclamped);
		}
	}

	public static class DOTweenModuleSprite
	{
		public static TweenerCore<Color, Color, ColorOptions> DOFade(this SpriteRenderer target, float endValue, float duration)
		{
			return ShortcutExtensions.Fade(target, () => target.color, c => target.color = c, endValue, duration);
		}
	}

	public static class ShortcutExtensionsTMPText
	{
		public static TweenerCore<Color, Color, ColorOptions> DOColor(this TMP_Text target, Color endValue, float duration)
		{
			return ShortcutExtensions.To<Color, ColorOptions>(target, () => target.color, c => target.color = c, endValue, duration, ShortcutExtensions.LerpColor);
		}

		public static TweenerCore<Color, Color, ColorOptions> DOFade(this TMP_Text target, float endValue, float duration)
		{
			return ShortcutExtensions.Fade(target, () => target.color, c => target.color = c, endValue, duration);
		}
	}
}
