/*
 * Shows a name-length counter against a 16-character limit on the input field. At start it counts
 * the placeholder text, and each later change counts the typed text.
 */
using UnityEngine;
using TMPro;

public class FTUEChangeName : MonoBehaviour
{
    public TMP_InputField inputAccount;
    public TextMeshProUGUI nameLength;

    private void Start()
    {
        inputAccount.characterLimit = 16;

        var currentCharLen = ((TMP_Text)inputAccount.placeholder.GetComponent<TextMeshProUGUI>()).text.Length;
        nameLength.text = string.Format("({0}/{1})", currentCharLen, 16);
    }

    public void OnNameChanged()
    {
        nameLength.text = string.Format("({0}/{1})", inputAccount.text.Length, 16);
    }
}
