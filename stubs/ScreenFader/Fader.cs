// Stand-in for the Screen Fader asset's Fader: a fade that reaches InEnd/OutEnd after its duration, run by the player loop.
using ScreenFaderComponents.Actions;
using ScreenFaderComponents.Enumerators;
using UnityEngine;

namespace ScreenFaderComponents
{
	public interface IScreenFader
	{
		IScreenFader FadeIn(float duration = 1f);
		IScreenFader FadeOut(float duration = 1f);
	}

	public abstract class Fader : MonoBehaviour, IScreenFader
	{
		public FadeState State { get; private set; } = FadeState.OutEnd;
		float remaining;

		public IScreenFader StartAction(FaderAction action)
		{
			action.fader = this;
			return this;
		}

		public IScreenFader FadeIn(float duration = 1f)
		{
			State = FadeState.In;
			remaining = duration;
			return this;
		}

		public IScreenFader FadeOut(float duration = 1f)
		{
			State = FadeState.Out;
			remaining = duration;
			return this;
		}

		protected virtual void Update()
		{
			if (State != FadeState.In && State != FadeState.Out)
				return;
			remaining -= Time.deltaTime;
			if (remaining <= 0f)
				State = State == FadeState.In ? FadeState.InEnd : FadeState.OutEnd;
		}
	}
}
