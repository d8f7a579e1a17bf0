// Stand-in for the Screen Fader asset's FadeState: the phases of a fade.
namespace ScreenFaderComponents.Enumerators
{
	public enum FadeState
	{
		In,
		InEnd,
		Out,
		OutEnd
	}
}
