/*
 * Lets the player pick one of eleven display languages from a row of buttons. ReloadInfo maps the
 * current LocalizationData.language to a button index, then highlights and disables that button.
 * Every press handler sets the language first and then calls ChangeLanguage. ChangeLanguage
 * refreshes the highlight, stores the choice and tells LanguageManager to apply it.
 */
using UnityEngine;
using UnityEngine.UI;

public class LanguagePopup : BasePopup<LanguagePopup>
{
    /// <summary>
    /// Buttons must be ordered to match the indices in ReloadInfo, with English at 0 through
    /// Japanese at 10.
    /// </summary>
    public GameObject[] language;

    int selectedIndex = 0;

    public void ReloadInfo()
    {
        switch(LocalizationData.language) 
        {
            case SystemLanguage.English:        selectedIndex = 0;      break;
            case SystemLanguage.Russian:        selectedIndex = 1;      break;
            case SystemLanguage.Portuguese:     selectedIndex = 2;      break;
            case SystemLanguage.Spanish:        selectedIndex = 3;      break;
            case SystemLanguage.Italian:        selectedIndex = 4;      break;
            case SystemLanguage.German:     selectedIndex = 5;      break;
            case SystemLanguage.French:       selectedIndex = 6;      break;
            case SystemLanguage.ChineseSimplified:       selectedIndex = 7;      break;
            case SystemLanguage.ChineseTraditional:         selectedIndex = 8;      break;
            case SystemLanguage.Korean:         selectedIndex = 9;      break;
            case SystemLanguage.Japanese:       selectedIndex = 10;      break;
            // Any language without a button falls back to index 0, so English is highlighted.
            default:        selectedIndex = 0;      break;
        }

        // Both background sprites are taken from Image components on prefabs loaded from Resources
        // each time ReloadInfo runs.
        Sprite sActive = Resources.Load<Image>("Prefabs/Sprites/UI/button_upgrade_active").sprite;
        Sprite sBase = Resources.Load<Image>("Prefabs/Sprites/UI/button_upgrade_base").sprite;
        for(int n = 0; n < language.Length; ++n)
        {
            Image comBg = language[n].GetComponent<Image>();

            // The current language's button shows the active sprite and cannot be clicked. All
            // other buttons are reset, which clears the previous highlight. An index past the
            // array's length highlights nothing.
            if(n == selectedIndex)
            {
                comBg.overrideSprite = sActive;
                language[n].GetComponent<AnimatedButton>().interactable = false;
            }
            else
            {
                comBg.overrideSprite = sBase;
                language[n].GetComponent<AnimatedButton>().interactable = true;
            }
        }
    }

    protected override void OnOpen()
    {
        base.OnOpen();

        ReloadInfo();
    }

    void ChangeLanguage()
    {
        ReloadInfo();

        // The enum is stored as its int value under SPROUTS_LANGUAGE before LanguageManager
        // applies the change.
        SecurityPlayerPrefs.SetInt("SPROUTS_LANGUAGE", (int)LocalizationData.language);
        LanguageManager.Instance.ChangeLanguage();
    }

    public void OnEnglishPressed()
    {
        // The language must be set before ChangeLanguage because ReloadInfo reads it to pick the
        // highlighted button; the other handlers follow the same order.
        LocalizationData.language = SystemLanguage.English;
        ChangeLanguage();
    }

    public void OnRussianPressed()
    {
        LocalizationData.language = SystemLanguage.Russian;
        ChangeLanguage();
    }

    public void OnPortuguesePressed()
    {
        LocalizationData.language = SystemLanguage.Portuguese;
        ChangeLanguage();
    }

    public void OnSpanishPressed()
    {
        LocalizationData.language = SystemLanguage.Spanish;
        ChangeLanguage();
    }

    public void OnItalianPressed()
    {
        LocalizationData.language = SystemLanguage.Italian;
        ChangeLanguage();
    }

    public void OnGermanPressed()
    {
        LocalizationData.language = SystemLanguage.German;
        ChangeLanguage();
    }

    public void OnFrenchPressed()
    {
        LocalizationData.language = SystemLanguage.French;
        ChangeLanguage();
    }

    public void OnChineseSimplifiedPressed()
    {
        LocalizationData.language = SystemLanguage.ChineseSimplified;
        ChangeLanguage();
    }

    public void OnChineseTraditionalPressed()
    {
        LocalizationData.language = SystemLanguage.ChineseTraditional;
        ChangeLanguage();
    }

    public void OnKoreanPressed()
    {
        LocalizationData.language = SystemLanguage.Korean;
        ChangeLanguage();
    }

    public void OnJapanesePressed()
    {
        LocalizationData.language = SystemLanguage.Japanese;
        ChangeLanguage();
    }
}
