/*
 * Pause popup for a PvE stage. Opening it fills the quit prompt with the stage title and number,
 * picks a status line, and sets PlayManager.MatchPaused; closing clears that flag. Continue only
 * closes. Quit either reports a win for the AI when the match was engaged, or restores the stage
 * and heart and returns to the lobby. Any open network connection is then dropped.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PausePopup : BasePopup<PausePopup>
{
    public TextMeshProUGUI msg;
    public TextMeshProUGUI msgQuit;

    bool _bEngaged;

    /// <summary>
    /// ReloadPopup runs first so the texts and paused flag are set before the popup shows.
    /// </summary>
    public static void Open(bool bStarted)
    {
        _popup.ReloadPopup(bStarted);
        _popup.OpenPopup();
    }


    private void ReloadPopup(bool bEngaged)
    {
        _popup._bEngaged = bEngaged;

        msgQuit.text = string.Format("{0}\n<color=#C0E84CFF>{1} {2}</color>?",
                                LocalizationData.Get("POPUP_PAUSE_DESC"),
                                PvEData.Current.Title,
                                PvEData.Current.stage_no);

        // Test mode wins over the engaged state: engaged in test mode still shows the debug text.
        if (PlayManager.IsTestMode == false && _bEngaged)
        {
            msg.text = LocalizationData.Get("MSG_LOSE_HEART");
        }
        else if (PlayManager.IsTestMode == true)
        {
            msg.text = "[DEBUG MODE]";
        }
        else
        {
            msg.text = string.Empty;
        }
        // Paired with the reset in OnClose, so every close, including Continue, resumes the match.
        PlayManager.MatchPaused = true;
    }

    protected override void OnClose()
    {
        base.OnClose();
        PlayManager.MatchPaused = false;
    }


    #region UI Events
    public void OnContinuePressed()
    {
        ClosePopup();
    }

    /// <summary>
    /// Engaged reports a failed stage with zeroed stats; otherwise restores it. The board is
    /// cleared and the lobby loaded without waiting for either reply.
    /// </summary>
    public void OnQuitPressed_Old()
    {

        if (!PlayManager.IsTestMode)
        {
            if (_bEngaged) {
                Singleton<ApiSender>.Instance.P_USER_FINISH_PVE_STAGE(PvEData.Current.stage_no,
                   false,
                   0, 0, 0, 0, 0, 0, delegate (JSONObject recv)
                   {

                   });
            }
            else
            {
                Singleton<ApiSender>.Instance.P_USER_RESTORE_PVE_STAGE (delegate(JSONObject recv) {
                    // A heart is restored only when errno is -1.
                    if ((int)recv ["errno"].n == -1)
                    {
                        AccountManager.CurrentUser.RestoreHeart ();
                    }

                });

            }
        }

        if (NetworkManager.IsConnected)
            Singleton<NetworkManager>.Instance.OnLocalDisconnected();

        SceneSingleton<PlayStage>.Instance.ForceClearBoard();
        SceneLoading.MoveLobby(2);


    }

    public void OnQuitPressed()
    {
        // The engaged path stays in the scene and only closes the popup.
        if (_bEngaged)
        {
            NetworkSender.SendPlayerWinAI(1);
            ClosePopup();
        }
        else
        { 
            if (PlayManager.IsTestMode == false)
            {


                // When online, the loading popup stays up and the scene change waits inside the
                // reply callback. Offline, the heart is restored locally with no server call.
                if(CheckInternet.IsOnline == true)
                {
                    BasePopup<LoadingPopup>.Open();

                Singleton<ApiSender>.Instance.P_USER_RESTORE_PVE_STAGE(delegate (JSONObject recv) 
                {
                   BasePopup<LoadingPopup>.Close();

                   if ((int)recv["errno"].n == -1)
                   {
                     AccountManager.CurrentUser.RestoreHeart();
                   }
                  
                   SceneSingleton<PlayStage>.Instance.ForceClearBoard();
                   SceneLoading.MoveLobby(2);
                });

                }
                else
                {
                AccountManager.CurrentUser.RestoreHeart();
                SceneSingleton<PlayStage>.Instance.ForceClearBoard();
                SceneLoading.MoveLobby(2);
                }


            }
            else
            {
                SceneSingleton<PlayStage>.Instance.ForceClearBoard();
                SceneLoading.MoveLobby(2);
            }
        }

        // Runs after both the engaged and the unengaged branches.
        if (NetworkManager.IsConnected)
            Singleton<NetworkManager>.Instance.OnLocalDisconnected();

    }

    #endregion
}
