/*
 * Fills one UI entry with a creature's icon and unlock state, judged against the current user's
 * PvE stage number.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class UIUnlockItem : MonoBehaviour
{
    public  Image           icon;
    public  TextMeshProUGUI unlockStage;

    public void SetInfo(CreatureUnlockData unlockData)
    {
        CreatureData   creature = CreatureData.Get(unlockData.creature, 1);
        // The icon path names a SpriteRenderer asset under Resources, and only its sprite is
        // copied to the Image.
        SpriteRenderer render   = Resources.Load<SpriteRenderer>(creature.icon);
        icon.sprite = render.sprite;

        if (unlockData.IsUnLocked(AccountManager.CurrentUser.PvEStageNo))
        {
            // Clearing the material undoes any gray set by an earlier locked call.
            icon.material    = null;
            unlockStage.text = LocalizationData.Get("LABEL_UNLOCKED");
        }
        else
        {
            icon.material = Configure.Instance.grayMaterial;
            unlockStage.text = $"{LocalizationData.Get("BUTTON_STAGE")}\n{unlockData.stage_no}";
        }
    }
}
