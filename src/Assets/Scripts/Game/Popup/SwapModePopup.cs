/*
 * Shows a slide-in popup for swapping one creature, filled with that creature's icon, type gem and
 * level, and applies the swap through the current user's account. Open only loads the info and
 * shows the popup. Swap and SwapInTeams open it if needed, perform the swap, reload the team,
 * creature and lobby views that exist, then close it. Closing clears the team slot and creature
 * selections and moves the scrolling views back. Each static entry point does nothing while the
 * shared popup instance is null.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class SwapModePopup : BasePopup<SwapModePopup>
{
    public Image fromCreature;
    public Image fromGem;
    public TextMeshProUGUI fromLevel;
    public TextMeshProUGUI alert;

    private RectTransform _rect;

    public static void Open(string fromCreatureName)
    {
        if (_popup == null)
            return;

        _popup.ReloadInfo(fromCreatureName);
        _popup.OpenPopup(null, null);
    }

    public static void Swap(string fromCreatureName, string toCreatureName)
    {
        if (_popup == null)
            return;

        if (!IsOpen)
            _popup.OpenPopup(null, null);

        // A false result keeps the popup open and shows the already-equipped alert instead of
        // reloading views.
        bool isSwap = AccountManager.CurrentUser.SwapCreature(fromCreatureName, toCreatureName);
        if (isSwap)
        {
            if (SceneSingleton<UIMyTeam>.Instance != null)
                SceneSingleton<UIMyTeam>.Instance.Reload();
            if (SceneSingleton<UICreatures>.Instance != null)
                SceneSingleton<UICreatures>.Instance.Reload();
            if (SceneSingleton<LobbyStage>.Instance != null)
                SceneSingleton<LobbyStage>.Instance.Reload();

            _popup.ClosePopup();
        }
        else
        {
            string msg = LocalizationData.Get("POPUP_SWAP_ALREADY_EQUIPPED");
            _popup.ShowAlert(msg);
        }
    }

    public static void SwapInTeams(string fromCreatureName, string toCreatureName)
    {
        if (_popup == null)
            return;

        if (!IsOpen)
            _popup.OpenPopup(null, null);

        // The result is not checked here, so the views are always reloaded and the popup always
        // closes.
        AccountManager.CurrentUser.SwapCreatureInTeams(fromCreatureName, toCreatureName);
        if (SceneSingleton<UIMyTeam>.Instance != null)
            SceneSingleton<UIMyTeam>.Instance.Reload();
        if (SceneSingleton<UICreatures>.Instance != null)
            SceneSingleton<UICreatures>.Instance.Reload();
        if (SceneSingleton<LobbyStage>.Instance != null)
            SceneSingleton<LobbyStage>.Instance.Reload();
        _popup.ClosePopup();
    }

    void ReloadInfo(string creature)
    {
        UserCreature uCreature = AccountManager.CurrentUser.GetCreature(creature);
        // An unknown creature name leaves whatever the popup last showed.
        if (uCreature != null)
        {
            // The icon path names a resource loaded as a SpriteRenderer, and only its sprite is
            // used.
            SpriteRenderer r = Resources.Load<SpriteRenderer>(uCreature.cData.icon);
            fromCreature.overrideSprite = r.sprite;
            Sprite sprType = Configure.DataToSprite(uCreature.cData.type);
            // With no sprite for the type, the gem keeps its previous sprite.
            if (sprType != null)
            {
                fromGem.overrideSprite = sprType;
            }
            fromLevel.text = uCreature.level.ToString();
        }
    }

    void ShowAlert(string msg)
    {
        alert.text = msg;
        alert.enabled = true;

        // Snapping to full opacity first lets a repeated alert restart visible before the
        // 1.5-second fade, after which the text is disabled.
        alert.DOFade(1, 0);
        alert.DOFade(0, 1.5f).OnComplete(()=>
        {
            alert.enabled = false;
        });
    }

    protected override void Init()
    {
        base.Init();
        _rect = goPopup.GetComponent<RectTransform>();
    }

    protected override void OpenPopup(OnPopupClose close, OnPopupConfirm confirm)
    {
        base.OpenPopup(close, confirm);

        // The panel snaps to y 300 and then slides to 0 over 0.5 seconds; closing slides it back
        // to 300.
        _rect.DOAnchorPosY(300, 0);

        if (_rect != null)
        {
            _rect.DOAnchorPosY(0, 0.5f);
        }
    }

    protected override void ClosePopup()
    {
        // An early return on an already closed popup stops the base close and the slide-out from
        // running again.
        if (IsOpen == false)
            return;
        
        base.ClosePopup();

        if (_rect != null)
        {
            _rect.DOAnchorPosY(300, 0.5f);
        }
    }

    protected override void OnOpen()
    {
        if (SceneSingleton<UICreatures>.Instance != null)
            SceneSingleton<UICreatures>.Instance.ScrollUp();
	}

    protected override void OnClose()
    {
        if (SceneSingleton<UITeamScroll>.Instance != null)
            SceneSingleton<UITeamScroll>.Instance.MoveTeamSection();

        if (SceneSingleton<UICreatures>.Instance != null)
            SceneSingleton<UICreatures>.Instance.ScrollDown();

        // The selected team slot has its buttons hidden before the selection is cleared.
        if(UITeamSlot.Selected != null)
        {
            UITeamSlot.Selected.goButtons.SetActive(false);
            UITeamSlot.Selected = null;
        }

        UICreatureItem.Selected = null;

        if (SceneSingleton<UITeamScroll>.Instance != null)
            SceneSingleton<UITeamScroll>.Instance.goArrows.SetActive(false);
    }
}
