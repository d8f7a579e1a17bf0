/*
 * Announces a level-up with the current level, then passes the chest name to the gacha screen when
 * the player continues.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;

public class LevelUpPopup : BasePopup<LevelUpPopup>
{
    public TextMeshProUGUI level;

    string _chestName;

    public static void Open(string chestName)
    {
        if(_popup != null)
        {
            _popup.OpenPopup();
            _popup.ReloadInfo(chestName);
        }
    }

    void ReloadInfo(string chestName)
    {
        _chestName = chestName;

        level.text = AccountManager.CurrentUser.CurrentLv.ToString();

        // DOTween scales the level text to 1.3 over 0.5 seconds with a bouncing ease.
        level.transform.DOScale(1.3f, 0.5f).SetEase(Ease.OutBounce);
    }

    public void OnGachaPressed()
    {
        GachaStage.Show(_chestName);
        ClosePopup();
    }
}
