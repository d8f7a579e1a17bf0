/*
 * Sends a PvE stage finish for the stage after the user's current one. On a win it awards a star,
 * advances the user's stage and refreshes both the star screen and the lobby's next-stage label.
 */
using UnityEngine;
using UnityEngine.UI;
using SyteBex.UI;

public class PvETools : MonoBehaviour
{
    public int stage = 0;

    public bool win = true;
    public int getExp = 100;
    public int getGold = 10;
    public int getStars = 3;

    void Start()
    {
        stage = (AccountManager.CurrentUser.PvEStageNo + 1);
    }

    public void OnClearStage()
    {
        Singleton<ApiSender>.Instance.P_USER_FINISH_PVE_STAGE
        (
            stage,
            win,
            0,
            0,
            0,
            0,
            0,
            0,
            (recv) =>
            {
                if (win)
                {
                    UICollectStar.AddStars = 1;

                    AccountManager.CurrentUser.IncrementPvEStage();
                    SceneSingleton<UICollectStar>.Instance.Reload();

                    // Keeps the counter one past the user's stage: PvEStageNo 4 starts it at 5,
                    // and a win moves it to 6.
                    stage++;

                    SceneSingleton<LobbyStage>.Instance.nextPvEStage.text = string.Format("{0} {1}", LocalizationData.Get("BUTTON_STAGE"), stage);
                }
            }
        );
    }
}
