// The localized text of a key: the same table as LocalizationData.
public class Localization
{
	public static string Get(string key)
	{
		return LocalizationData.Get(key);
	}
}
