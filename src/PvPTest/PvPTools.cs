/*
 * Completes any available qualify round, then reports a PvP finish with the configured win flag,
 * stars and meal. The server callback adds one chest on a win before collecting and reloading PvP
 * data. OnCollect only sets the gold amount and refreshes the currency bar.
 */
using UnityEngine;
using SyteBex.UI;

public class PvPTools : MonoBehaviour
{
    [Header("[ PvP ]")]
    public bool win = true;

    public int getExp = 100;
    public int getMeal = 10;
    public int getStars = 3;

    public int getGold = 100;
    public int getGem = 10;

    public void OnResultPvP()
    {
        //QualifyRound
        if (QualifyRound.IsAvailable)
        {
            QualifyRound.Complete();
        }

        Singleton<ApiSender>.Instance.P_USER_FINISH_PVP_STAGE
        (
            win ? true : false, 
            false,
            0,
            getStars,
            getMeal,
            (recv) =>
            {
                if (win)
                {
                    UICollectPvP.AddChests = 1;
                }

                UICollectPvP.Collect();

                AccountManager.CurrentUser.ReloadPvP();
            }
        );
    }

    public void OnCollect()
    {
        UICollectPvP.AddGolds = getGold;

        UITopCurrency.Reload();
    }
}
