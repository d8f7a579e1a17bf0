namespace SproutsCommon
{
	// Keys shared by the game's settings.
	public class StringData
	{
		public const string LOCALIZATION_KEY = "SPROUTS_LANGUAGE";
	}
}
