/*
 * Keeps a TextMeshPro label's font, material and text in step with the current language. OnEnable
 * subscribes to LanguageManager.LanguageChanged and applies the language at once; OnDisable
 * unsubscribes, so disabled labels do not update but are brought up to date when enabled again.
 * Awake caches the TMP_Text before OnEnable runs.
 */
using TMPro;
using UnityEngine;


public class LocalizeText : MonoBehaviour
{
    public string localizationKey;

    /// <summary>
    /// Per-label overrides; each null font falls back to the matching shared font on
    /// LanguageManager.Instance.
    /// </summary>
    [SerializeField] private Material fontMaterial;
    [SerializeField] private TMP_FontAsset fontKo;
    [SerializeField] private TMP_FontAsset fontJp;
    [SerializeField] private TMP_FontAsset fontSc;
    [SerializeField] private TMP_FontAsset fontTc;
    [SerializeField] private TMP_FontAsset fontEn;

    private TMP_Text tmpText;

    private void Awake()
    {
        tmpText = GetComponent<TMP_Text>();
    }

    private void OnEnable()
    {
        LanguageManager.LanguageChanged += OnLanguageChanged;
        OnLanguageChanged();
    }

    private void OnDisable()
    {
        LanguageManager.LanguageChanged -= OnLanguageChanged;
    }

    public void OnLanguageChanged()
    {
        switch (LocalizationData.language)
        {
            case SystemLanguage.Korean:
                if (fontKo == null)
                {
                    tmpText.font = LanguageManager.Instance.fontKo;
                }
                else
                {
                    tmpText.font = fontKo;
                }
                break;

            case SystemLanguage.Japanese:
                if (fontJp == null)
                {
                    tmpText.font = LanguageManager.Instance.fontJp;
                }
                else
                {
                    tmpText.font = fontJp;
                }
                break;

            case SystemLanguage.ChineseSimplified:
                if (fontSc == null)
                {
                    tmpText.font = LanguageManager.Instance.fontSc;
                }
                else
                {
                    tmpText.font = fontSc;
                }
                break;

            case SystemLanguage.ChineseTraditional:
                if (fontTc == null)
                {
                    tmpText.font = LanguageManager.Instance.fontTc;
                }
                else
                {
                    tmpText.font = fontTc;
                }
                break;

            // Every language other than the four cases uses the English font.
            default:
                if (fontEn == null)
                {
                    tmpText.font = LanguageManager.Instance.fontEn;
                }
                else
                {
                    tmpText.font = fontEn;
                }
                break;
        }

        // The font atlas texture is copied into the custom material's _MainTex so its glyphs match
        // the new font; this writes to the material asset, so every label sharing it sees the
        // change.
        if (fontMaterial != null)
        {
            fontMaterial.SetTexture("_MainTex", tmpText.font.material.mainTexture);

            tmpText.fontMaterial = fontMaterial;
        }

        // With no key the label keeps its authored text and only the font changes.
        if (!string.IsNullOrEmpty(localizationKey))
        {
            tmpText.text = LocalizationData.Get(localizationKey);
        }
    }
}
