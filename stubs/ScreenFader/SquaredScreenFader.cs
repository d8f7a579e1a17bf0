// Stand-in for the Screen Fader asset's SquaredScreenFader: a Fader with a column count (nothing is drawn here).
using ScreenFaderComponents;

public class SquaredScreenFader : Fader
{
	public int columns = 5;
}
