/*
 * Shows a star reward being collected: the top bar first shows the old total, then star icons fly
 * into it and the new stars are added. Collect runs Reload on the live instance, and Reload starts
 * RunGetStar when the static AddStars holds a pending amount. RunGetStar splits that amount across
 * collectItems and starts one RunCollectStars flight per item. On the first arrival the saved
 * total is credited through UITopStar, and RunNextStage may then open the next PvE stage popup.
 * AddStars, ShowPvEProgress and openNextPvE are static, so they are set before Collect and cleared
 * once the sequence has used them.
 */
using System;
using DG.Tweening;
using UnityEngine;
using System.Collections;


public class UICollectStar : SceneSingleton<UICollectStar>
{
    public const int COLLECT_STAR_UNIT = 1;
    public static int AddStars;
    public static bool ShowPvEProgress;
    public static bool openNextPvE;

    [Header("[ Collect ]")]
    public UICollectItem []collectItems;
    /// <summary>
    /// Copy of AddStars taken when the flights begin. RunGetStar then counts AddStars down while
    /// splitting it, so this copy is what gets credited.
    /// </summary>
    private int _AddStars;

    public static bool Collect()
    {
        // Returns false when no instance exists, leaving AddStars untouched for a later Reload.
        if (_instance != null)
        {
            
            _instance.Reload();
            return true;
        }
       

        return false;
    }

    public override void Reload()
    {
        var startDelay = COLLECT_STAR_UNIT;

        // The top bar shows the total minus the pending stars, so the flying stars can visibly add
        // them back. With 12 stars and AddStars 3 it first shows 9.
        if (AccountManager.CurrentUser.CurrentStar > 0 && AddStars > 0 && gameObject.activeInHierarchy)
        {
            SceneSingleton<UITopStar>.Instance.ReloadStar(AccountManager.CurrentUser.CurrentStar - AddStars);
            StartCoroutine(RunGetStar(startDelay));
            startDelay++;
        }
        else
        {
            SceneSingleton<UITopStar>.Instance.ReloadStar(AccountManager.CurrentUser.CurrentStar);
            // With nothing to animate, or an inactive object that cannot run coroutines, the
            // pending amount is dropped and the real total is shown.
            AddStars = 0;

        }
    }

    IEnumerator RunGetStar(float duration)
    {
        _AddStars = AddStars;
        yield return new WaitForSeconds(duration);

        // Each item carries one unit, and the last item takes everything left. With 3 items and
        // AddStars 5, the counts are 1, 1 and 3; with AddStars 2, only the first two items fly.
        for (int i = 0; i < collectItems.Length; i++)
        {
            if (AddStars <= 0)
                break;

            if (i == collectItems.Length - 1 && AddStars > COLLECT_STAR_UNIT)
            {
                collectItems[i].addcount = AddStars;
            }
            else
            {
                AddStars -= COLLECT_STAR_UNIT;
                if (AddStars < 0)
                {
                    collectItems[i].addcount = COLLECT_STAR_UNIT + AddStars;
                }
                else
                {
                    collectItems[i].addcount = COLLECT_STAR_UNIT;
                }
            }

            // Each item restarts 50 units below its anchor. A random 0.02–0.18 s pause staggers
            // the items so they do not launch together.
            collectItems[i].transform.localPosition = Vector3.down * 50;
            yield return new WaitForSeconds(0.02f * UnityEngine.Random.Range(1, 10));
            collectItems[i].gameObject.transform.localScale = Vector3.zero;
            collectItems[i].gameObject.SetActive(true);

            // The flight aims at the chest anchor when the chest icon is showing, otherwise at the
            // normal collect anchor.
            if (SceneSingleton<UITopStar>.Instance.iconChest.gameObject.activeInHierarchy)
            {
                StartCoroutine(RunCollectStars(collectItems[i].transform, SceneSingleton<UITopStar>.Instance.tfCollect_chest));
            }
            else
            {
                StartCoroutine(RunCollectStars(collectItems[i].transform, SceneSingleton<UITopStar>.Instance.tfCollect));
            }

          

        }
        AddStars = 0;
    }

    IEnumerator RunCollectStars(Transform flying, Transform target)
    {
        // Waits a frame so the item's zero scale and activation take effect before the tweens
        // start.
        yield return new WaitForEndOfFrame();

        flying.DOScale(2, 0.3f).SetEase(Ease.OutBounce).OnComplete(delegate
        {

           

            flying.DOLocalRotate(Vector3.forward * 360, 1, RotateMode.LocalAxisAdd).SetDelay(0.3f);
            flying.DOBlendableMoveBy(Vector3.down * 2, 0.3f).SetDelay(0.3f);
            flying.DOBlendableMoveBy(Vector3.left * 3, 0.9f).SetDelay(0.3f);

            flying.DOScale(1, 0.7f).SetDelay(0.6f);
            flying.DOScale(0.7f, 0.7f).SetDelay(0.6f);
            // Every arrival calls Collect on the top bar, but only the first finds _AddStars above
            // zero. It credits the whole total and zeroes _AddStars, so the stars are added once
            // and RunNextStage starts once.
            flying.DOMove(target.position, 0.7f).SetDelay(0.6f).OnComplete(() =>
            {
                flying.gameObject.SetActive(false);
                SceneSingleton<UITopStar>.Instance.Collect();
                if (_AddStars > 0)
                {
                    SceneSingleton<UITopStar>.Instance.AddStar(_AddStars);
                    _AddStars = 0;
                    StartCoroutine(RunNextStage());
                }
            });
        });
    }

    IEnumerator RunNextStage()
    {
        yield return new WaitForSeconds(0.2f);

        var pData = PvEData.GetStage(AccountManager.CurrentUser.PvEStageNo + 1);

        // The next stage popup opens only when openNextPvE was set and a stage exists after the
        // current one. Both flags are cleared either way.
        if (pData != null && openNextPvE)
        {
            SelectPvEPopup.Open(pData, false);
        }

        openNextPvE = false;
        ShowPvEProgress = false;
    }

    IEnumerator RunProgression()
    {
        yield return new WaitForSeconds(0.2f);

        // For these listed CURRENTPART values the progress popup is suppressed.
        if (FTUEPopup.CURRENTPART == 1 || FTUEPopup.CURRENTPART == 8 || FTUEPopup.CURRENTPART == 10 || FTUEPopup.CURRENTPART == 15 || FTUEPopup.CURRENTPART == 16 || FTUEPopup.CURRENTPART == 20)
        {
            ShowPvEProgress = false;
        }

        Debug.Log("HAS PVE CHANGED : " + AccountManager.CurrentUser.hasChangedPvEChapter);
        Debug.Log("PVE MAP DATE CURRENT ID : " + PvEMapData.Current.id);
        if (AccountManager.CurrentUser.hasChangedPvEChapter)
        {
            ShowPvEProgress = false;
            PVEProgressPopup.OpenNew();
        }
        else
        {
            if (ShowPvEProgress)
            {
                var c = AccountManager.CurrentUser.PvEStageNo;
                Debug.Log("CurrentStageNo = " + c + "CurrentStageNo % 5 = " + (c % 5));
                // Above stage 10, stages not divisible by 5 go straight to the next stage's popup.
                // For example, stage 12 opens stage 13, while stage 15 or stage 7 opens the
                // progress popup instead.
                if (c > 10 && c % 5 != 0)
                {
                    var d = PvEData.GetStage(AccountManager.CurrentUser.PvEStageNo + 1);
                    if (d != null)
                    {
                        SelectPvEPopup.Open(d, false);
                    }
                }
                else
                {
                    PVEProgressPopup.OpenNext();
                }
                ShowPvEProgress = false;
            }
        }


    }
}
