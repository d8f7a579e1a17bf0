// Stand-in for NGUI's UITweener, TweenPosition, TweenScale and NGUITools: inspector-set tweens played forward or back in their Update.
using System;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public AnimationCurve animationCurve = new AnimationCurve(new Keyframe(0f, 0f, 0f, 1f), new Keyframe(1f, 1f, 1f, 0f));
	public bool ignoreTimeScale = true;
	public float duration = 1f;

	bool mStarted;
	float mAmountPerDelta = 1000f;
	float mFactor;

	float amountPerDelta
	{
		get { return Math.Sign(mAmountPerDelta) * (duration > 0f ? 1f / duration : 1000f); }
	}

	protected void Start()
	{
		Update();
	}

	// Plays once: the factor runs to 1 (or back to 0) through the curve, then the component disables itself.
	protected void Update()
	{
		mAmountPerDelta = amountPerDelta;
		float delta = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
		if (!mStarted)
		{
			delta = 0f;
			mStarted = true;
		}
		mFactor = duration == 0f ? (mAmountPerDelta > 0f ? 1f : 0f) : mFactor + mAmountPerDelta * delta;
		bool finished = duration == 0f || (mFactor >= 1f && mAmountPerDelta > 0f) || (mFactor <= 0f && mAmountPerDelta < 0f);
		mFactor = Mathf.Clamp01(mFactor);
		Sample(mFactor);
		if (finished)
			enabled = false;
	}

	public void PlayForward()
	{
		Play(true);
	}

	public void PlayReverse()
	{
		Play(false);
	}

	void Play(bool forward)
	{
		mAmountPerDelta = Math.Abs(amountPerDelta) * (forward ? 1f : -1f);
		if (!enabled)
		{
			enabled = true;
			mStarted = false;
		}
		Update();
	}

	public void ResetToBeginning()
	{
		mStarted = false;
		mFactor = mAmountPerDelta < 0f ? 1f : 0f;
		Sample(mFactor);
	}

	void Sample(float factor)
	{
		OnUpdate(animationCurve != null ? animationCurve.Evaluate(factor) : factor);
	}

	protected abstract void OnUpdate(float factor);
}

public class TweenPosition : UITweener
{
	public Vector3 from;
	public Vector3 to;

	protected override void OnUpdate(float factor)
	{
		transform.localPosition = from * (1f - factor) + to * factor;
	}

	// Ends the scene left unset take the current value, as the editor does when the tweener is added.
	protected void Awake()
	{
		if (from == to)
			from = to = transform.localPosition;
	}
}

public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;

	protected override void OnUpdate(float factor)
	{
		transform.localScale = from * (1f - factor) + to * factor;
	}

	protected void Awake()
	{
		if (from == to)
			from = to = transform.localScale;
	}
}

public static class NGUITools
{
	public static void SetChildLayer(Transform t, int layer)
	{
		for (int i = 0; i < t.childCount; i++)
		{
			Transform child = t.GetChild(i);
			child.gameObject.layer = layer;
			SetChildLayer(child, layer);
		}
	}
}
