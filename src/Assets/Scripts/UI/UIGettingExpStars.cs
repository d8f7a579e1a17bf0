/*
 * Plays the reward-star flight in the lobby: a star spawned under posStar pops up, shrinks while
 * drifting down and left, flies to the user level position and then starts the lobby's experience
 * run. bStarActive is set when the coroutine starts and cleared after the final posStar move.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class UIGettingExpStars : SceneSingleton<UIGettingExpStars>
{
    public GameObject posStar;

    public bool bStarActive;
    
    [Header("[ Prefab Star ]")]
    public GameObject prefabStarItem;

    public void GetStar()
    {
        StartCoroutine(RunGettingStar());
    }

    private IEnumerator RunGettingStar()
    {
        bStarActive = true;

        // The star appears 0.2 s after GetStar.
        yield return new WaitForSeconds(0.2f);

        var obj = Util.AddChild(posStar, prefabStarItem);
        if (obj != null)
        {
            obj.transform.localScale = Vector3.one * 1f;
            obj.transform.DOScale(2f, 0.2f)
                            .SetEase(Ease.OutBounce)
                            .OnComplete(() =>
                            {
                                // After the 0.2 s pop to scale 2, the down nudge (0.3 s) and left
                                // nudge (0.9 s) start at once, while the shrink to 0.4 and the
                                // flight to UserLevelPos both wait 0.3 s and last 0.7 s, so they
                                // end together about 1.0 s later.
                                obj.transform.DOScale(0.4f, 0.7f).SetDelay(0.3f)
                                                    .SetEase(Ease.OutExpo);
                                obj.transform.DOBlendableMoveBy(Vector3.down * 2f, 0.3f);
                                obj.transform.DOBlendableMoveBy(Vector3.left * 3f, 0.9f);
                                        
                                obj.transform.DOMove(LobbyStage.UserLevelPos, 0.7f)
                                    .SetDelay(0.3f)
                                    .OnComplete(() =>
                                    {
                                        // RunExp runs only once the star reaches the level
                                        // position; posStar then slides to world x 0 over 0.6 s,
                                        // and bStarActive is cleared only after that.
                                        Destroy(obj);
                                        SceneSingleton<LobbyStage>.Instance.RunExp();
                                        posStar.transform.DOMoveX(0f, 0.6f)
                                            .OnComplete(() =>
                                            {
                                                bStarActive = false;
                                            });
                                    });
                            });
        }
    }
}
