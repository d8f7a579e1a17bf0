// Stand-in for the Screen Fader asset's actions: ShowLogoAction shows the logo while the screen is faded in.
using ScreenFaderComponents.Enumerators;

namespace ScreenFaderComponents.Actions
{
	public abstract class FaderAction
	{
		internal Fader fader;
	}

	public class ShowLogoAction : FaderAction
	{
		public bool IsLogoVisible { get { return fader != null && fader.State == FadeState.InEnd; } }
	}
}
