using System;
using TMPro;

// The fonts of each script and the event that tells the texts the language has changed.
public class LanguageManager : Singleton<LanguageManager>
{
	public static event Action LanguageChanged;

	public TMP_FontAsset fontKo;
	public TMP_FontAsset fontJp;
	public TMP_FontAsset fontSc;
	public TMP_FontAsset fontTc;
	public TMP_FontAsset fontEn;

	public void ChangeLanguage()
	{
		if (LanguageChanged != null)
		{
			LanguageChanged();
		}
	}
}
