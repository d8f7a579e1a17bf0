/*
 * Sets the empty-slot tooltip text at startup and stores the same key on the text's LocalizeText
 * component.
 */
using TMPro;
using UnityEngine;

public class UIGachaEmptyTip : MonoBehaviour
{
    public CanvasGroup canvasGroup;

    private void Start()
    {
        TextMeshProUGUI textMesh = gameObject.GetComponentInChildren<TextMeshProUGUI>();
        textMesh.text = LocalizationData.Get("TOOL_TIP_CHEST_SLOT");

        LocalizeText loc = textMesh.gameObject.GetComponent<LocalizeText>();
        loc.localizationKey = "TOOL_TIP_CHEST_SLOT";
    }
}
