/*
 * Shows an offline indicator and a retry button that follow CheckInternet's state, which
 * CheckInternet pushes here through OnCheckInternet. A retry asks AccountManager for user info. On
 * success InitManager validation runs; on failure the game is marked offline again.
 */
using UnityEngine;
using DG.Tweening;

public class UICheckInternet : SceneSingleton<UICheckInternet>
{
    public UnityEngine.UI.Image icon;
    public GameObject goPlayButton;

    /// <summary>
    /// Non-null while the blink loop runs, so repeated failed calls don't stack extra tweens.
    /// </summary>
    object _tween = null;

    protected override void OnInit()
    {
        if (CheckInternet.IsOnline) OnCheckInternet(false);
        else OnCheckInternet(true);
    }

    public void OnCheckInternet(bool failed)
    {
        if (failed)
        {
            if (_tween == null)
            {
                icon.enabled = true;
                icon.DOFade(1.0f, 0.0f);
                // Alpha jumps to 1, then fades to 0 over one second, restarting forever.
                _tween = icon.DOFade(0.0f, 1.0f).SetLoops(-1, LoopType.Restart);
            }
            goPlayButton.SetActive(true);
        }
        else
        {
            if (_tween != null)
            {
                DG.Tweening.DOTween.Kill(_tween, false);
                _tween = null;
            }
            icon.enabled = false;
            goPlayButton.SetActive(false);
        }
    }

    public void OnPlayOnlinePressed()
    {
        BasePopup<LoadingPopup>.Open();
        // Hidden while the request is pending so it can't be pressed twice.
        goPlayButton.SetActive(false);

        Singleton<AccountManager>.Instance.RequestUserInfo(AccountManager.CurrentUser.PvEStageNo, (success) =>
        {
            BasePopup<LoadingPopup>.Close();
            if (success)
            {
                Singleton<InitManager>.Instance.Validate();
            }
            else
            {
                goPlayButton.SetActive(true);
                WarningPopup.Open(LocalizationData.Get("ERROR_TITLE_CONNECTION"), LocalizationData.Get("SERVER_NOTICE"));
                CheckInternet.SetOffLine();
            }
        });
    }
}
