/*
 * Confirms swapping one of the player's creatures for another, showing icon, affinity, level and
 * title for both. Open shows the popup and then fills it, and the stored names are used on
 * confirm. OK passes true to the confirm callback, swaps on the account and reloads whichever
 * team, creature and lobby views exist. Cancel passes false and swaps nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class SwapPopup : BasePopup<SwapPopup>
{
    public Image fromCreature;
    public Image fromGem;
    public Text fromLevel;
    public Text fromName;

    public Image toCreature;
    public Image toGem;
    public Text toLevel;
    public Text toName;

    string _fromCreatureName;
    string _toCreatureName;

    public static void Open(string fromCreatureName, string toCreatureName, OnPopupConfirm cb = null )
    {
        if (_popup != null)
        {
            _popup.OpenPopup(null, cb);
            _popup.ReloadInfo(fromCreatureName, toCreatureName);
        }
    }

    void ReloadInfo(string from, string to)
    {
        _fromCreatureName = from;
        _toCreatureName = to;

        // A creature missing from the account leaves its side showing the previous content.
        UserCreature uCreature = AccountManager.CurrentUser.GetCreature(_fromCreatureName);
        if (uCreature != null)
        {
            // Icons are stored as SpriteRenderer prefabs; only their sprite is copied.
            SpriteRenderer r = Resources.Load<SpriteRenderer>(uCreature.cData.icon);
            fromCreature.overrideSprite = r.sprite;
            Sprite sprType = Configure.DataToSprite(uCreature.cData.type);
            if (sprType != null)
            {
                fromGem.overrideSprite = sprType;
            }
            fromLevel.text = uCreature.level.ToString();
            fromName.text = uCreature.Title;
        }

        UserCreature uToCreature = AccountManager.CurrentUser.GetCreature(_toCreatureName);
        if (uToCreature != null)
        {
            SpriteRenderer r = Resources.Load<SpriteRenderer>(uToCreature.cData.icon);
            toCreature.overrideSprite = r.sprite;
            Sprite sprType = Configure.DataToSprite(uToCreature.cData.type);
            if (sprType != null)
            {
                toGem.overrideSprite = sprType;
            }
            toLevel.text = uToCreature.level.ToString();
            toName.text = uToCreature.Title;
        }
    }

    /// <summary>
    /// Both OK and cancel close through here, so every close also resets the lobby's swap actions.
    /// </summary>
    protected override void ClosePopup()
    {
        base.ClosePopup();
        SceneSingleton<LobbyStage>.Instance.ResetSwapActions();
    }

    public void OnOkPressed()
    {
        // The callback runs before SwapCreature, so it sees the account as it was before the swap.
        if (_confirmCallback != null)
            _confirmCallback(true);

        AccountManager.CurrentUser.SwapCreature(_fromCreatureName, _toCreatureName);
        if (SceneSingleton<UIMyTeam>.Instance != null)
            SceneSingleton<UIMyTeam>.Instance.Reload();
        if (SceneSingleton<UICreatures>.Instance != null)
            SceneSingleton<UICreatures>.Instance.Reload();
        if (SceneSingleton<LobbyStage>.Instance != null)
            SceneSingleton<LobbyStage>.Instance.Reload();
        ClosePopup();
    }

    public void OnCancelPressed()
    {
        if (_confirmCallback != null)
            _confirmCallback(false);

        ClosePopup();
    }
}
