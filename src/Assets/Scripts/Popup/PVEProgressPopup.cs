/*
 * Builds a scrolling list of PvE chapter cards, one per PvEMapData, each covering the ten stages
 * from level_req to level_req + 9, and locks, grays and fills each card from the player's last
 * cleared stage. OpenNew and OpenNext set a flag on the shared popup before opening it. OnOpen
 * destroys and rebuilds every card, then, depending on those flags, either animates the current
 * chapter's bar by one stage and opens stage selection, or plays a chapter-clear sequence that
 * scrolls from the cleared card to the newly unlocked one; otherwise it only scrolls to the
 * current map's card. SetBossImg picks a card's boss art, and OnClose resets both flags.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using System.Collections.Generic;

public class PVEProgressPopup : BasePopup<PVEProgressPopup>
{
    /// <summary>
    /// OnOpen scrolls to the card at list index i by moving the content to -HEIGHT_PROGRESS * i,
    /// e.g. index 2 gives -2978.
    /// </summary>
    public const float HEIGHT_PROGRESS = 1489;   // 진행도 painel 크기

    [Header("[ PVE Progress ]")]
    public UIPvEProgressItem[] progressItems;
    public RectTransform rtContents;
    public float[] contentPos;

    [Header("[ Open Next Flags ]")]
    public bool bOpenNewChapter;
    /// <summary>
    /// Set by OpenNext: the current chapter's bar is drawn one stage short and animated forward,
    /// then stage selection opens.
    /// </summary>
    public bool bOpenNext;

    /// <summary>
    /// Cards created by the last OnOpen, kept so the next open can destroy them before building a
    /// new set.
    /// </summary>
    private List<UIPvEProgressItem> _items = new List<UIPvEProgressItem>();

    /// <summary>
    /// The flag is set on the shared instance before OpenPopup so it is in place when the cards are
    /// built.
    /// </summary>
    public static void OpenNew(OnPopupClose callback = null)
    {
        _popup.bOpenNewChapter = true;
        _popup.OpenPopup(callback);
    }

    public static void OpenNext()
    {
        _popup.bOpenNext = true;
        _popup.OpenPopup();
    }

    protected override void OnOpen()
    {
        base.OnOpen();
        // Each open instantiates new cards, so the previous ones are destroyed first to avoid
        // duplicates.
        for (int i = 0; i < _items.Count; i++)
        {
            Destroy(_items[i].gameObject);
        }
        _items.Clear();

        List<PvEMapData> datas = PvEMapData.GetAll();

        int cnt = datas.Count;
        int iChapterCnt = 0;
        int iCurrentChapterCnt = 0;

        UIPvEProgressItem itemChapterJustCleared = null;
        UIPvEProgressItem itemChapterCurrent = null;

        // PvEStageNo is the last cleared stage and the next stage is one higher: with 14 cleared,
        // currentStageNo is 15.
        int currentStageNo = AccountManager.CurrentUser.PvEStageNo + 1;
        int clearedStageNo = AccountManager.CurrentUser.PvEStageNo;

        float currentPosY = 0;
        // Walks maps from last to first, so when several maps match a condition below, the lower
        // index is written last and wins.
        for (int i = cnt-1; i >= 0; i--)
        {
            int tenth_req_level;

            PvEMapData data = datas[i];
            // Last stage of the chapter, where the boss sits: level_req 11 gives 20.
            tenth_req_level = data.level_req + 9;

            GameObject go = Util.AddChild(rtContents.gameObject, Resources.Load<GameObject>("Prefabs/UI/List/PvEProgressItem"));
            UIPvEProgressItem item = go.GetComponent<UIPvEProgressItem>();
            item.title.text = string.Format("{0}. {1}", i + 1, data.Title);
            SpriteRenderer sprite = CachedResources.Load<SpriteRenderer>(string.Format("Prefabs/UI/MapIcons/{0}", data.map));
            if (sprite != null)
            {
                item.mapIcon.sprite = sprite.sprite;
            }

            item.fxNewParticle.SetActive(false);

            // Expects rewardBg, rewardIcon, rtReward and goCollected to have at least as many
            // slots as the map has rewards.
            for (int j = 0; j < data.rewards.Count; j++)
            {
                item.rewardBg[j].gameObject.SetActive(true);
                CreatureData cData = CreatureData.Get(data.rewards[j].creature);
                if (cData != null)
                {
                    SpriteRenderer sprite2 = Resources.Load<SpriteRenderer>(cData.icon);
                    item.rewardIcon[j].sprite = sprite2.sprite;
                }

                if (data.level_req > currentStageNo)
                {
                    item.rewardIcon[j].material = Configure.Instance.grayMaterial;
                    item.rewardBg[j].material = Configure.Instance.grayMaterial;
                    item.mapIcon.material = Configure.Instance.grayMaterial;
                    item.boss.material = Configure.Instance.grayMaterial;
                    // Places the reward marker along the bar at the fraction of the chapter its
                    // stage reaches: with level_req 11 and reward level 15, (15 - 11 + 1) / 10
                    // puts it at half the bar width.
                    item.rtReward[j].anchoredPosition = new Vector2(item.goProgress.GetComponent<RectTransform>().sizeDelta.x * (data.rewards[j].level - data.level_req + 1) / 10f, item.rtReward[j].anchoredPosition.y);
                }
                else
                {
                    // The chapter being entered stays gray when opened via OpenNew; the chapter-up
                    // animation removes the gray later.
                    if (bOpenNewChapter && data.level_req == currentStageNo)
                    {
                        item.rewardIcon[j].material = Configure.Instance.grayMaterial;
                        item.rewardBg[j].material = Configure.Instance.grayMaterial;
                        item.mapIcon.material = Configure.Instance.grayMaterial;
                        item.boss.material = Configure.Instance.grayMaterial;
                    }
                    else
                    {
                        item.rewardIcon[j].material = null;
                        item.rewardBg[j].material = null;
                        item.mapIcon.material = null;
                        item.boss.material = null;
                    }
                    item.rtReward[j].anchoredPosition = new Vector2(item.goProgress.GetComponent<RectTransform>().sizeDelta.x * (data.rewards[j].level - data.level_req + 1) / 10f, item.rtReward[j].anchoredPosition.y);
                    // With currentStageNo 15, a reward at level 14 is marked collected and one at
                    // level 15 is not.
                    if (currentStageNo > data.rewards[j].level)
                    {
                        item.goCollected[j].SetActive(true);
                    }
                }
            }  // J LOOP

            // This chapter's boss stage is exactly the last cleared stage; iCurrentChapterCnt
            // keeps the card's 1-based position.
            if (tenth_req_level == clearedStageNo)
            {
                iCurrentChapterCnt = i + 1;
                itemChapterJustCleared = item;

                if (bOpenNewChapter)    // just cleared CASE 1)
                {
                    // Under OpenNew the clear badge and cleared boss art are held back so the
                    // animation can show them.
                    item.chapterCleared.SetActive(false);
                    SetBossImg(tenth_req_level, CreatureUnlockData.GetByStageNo(clearedStageNo), item, data.level_req, false);
                }
                else
                {           // just cleared CASE 2)
                    item.chapterCleared.SetActive(true);
                    SetBossImg(tenth_req_level, CreatureUnlockData.GetByStageNo(clearedStageNo), item, data.level_req, true);
                }
            }
            else if (tenth_req_level < clearedStageNo)
            {
                // Chapters finished earlier show the badge and the cleared art for their own boss
                // stage.
                item.chapterCleared.SetActive(true);
                SetBossImg(tenth_req_level, CreatureUnlockData.GetByStageNo(tenth_req_level), item, data.level_req, true);
            }
            else
            {
                // The player is partway through this chapter.
                if (data.level_req <= clearedStageNo && clearedStageNo < tenth_req_level)
                {
                    item.chapterCleared.SetActive(false);
                    SetBossImg(tenth_req_level, CreatureUnlockData.GetByStageNo(tenth_req_level), item, data.level_req, false);

                }
                else
                {
                    item.chapterCleared.SetActive(false);
                    SetBossImg(tenth_req_level, CreatureUnlockData.GetByStageNo(tenth_req_level), item, data.level_req, false);
                    // The first chapter after the cleared stage is shown in color, except under
                    // OpenNew, where it stays gray until the unlock animation.
                    if (!bOpenNewChapter && data.level_req == clearedStageNo + 1)
                    {
                        item.mapIcon.material = null;
                        item.mapIcon.color = Color.white;
                        item.boss.material = null;
                    }
                    else
                    {
                        item.mapIcon.material = Configure.Instance.grayMaterial;
                        item.mapIcon.color = Color.grey;
                        item.boss.material = Configure.Instance.grayMaterial;
                    }
                }
            }  // 언락보스 스프라이트 체크

            // Marks the chapter containing the cleared stage; because of the descending loop, this
            // overrides the value set for the following chapter by the level_req == currentStageNo
            // case.
            if (data.level_req <= clearedStageNo && clearedStageNo <= tenth_req_level)
            {   // 현재스테이지 펼쳐질 위치의 조건 체크
                iChapterCnt = i + 1;
            }

            // Chapters beyond the next stage are locked and labelled with their level_req.
            if (data.level_req > currentStageNo)
            {
                item.goLocked.SetActive(true);
                item.goProgress.SetActive(false);
                item.unlock.text = string.Format("{0} {1}", LocalizationData.Get("TEXT_UNLOCK_AT"), data.level_req);
            }
            else if (data.level_req == currentStageNo)
            {
                iChapterCnt = i + 1;
                // Under OpenNew the just-reached chapter stays locked until the chapter-up
                // animation unlocks it.
                if (bOpenNewChapter)
                {
                    item.goLocked.SetActive(true);
                    item.goProgress.SetActive(false);
                    item.unlock.text = string.Format("{0} {1}", LocalizationData.Get("TEXT_UNLOCK_AT"), data.level_req);
                }
                else
                {
                    item.goLocked.SetActive(false);
                    item.goProgress.SetActive(true);
                    item.imgProgress.fillAmount = 0;
                    item.progress.text = string.Format("{0}/{1}", 0, 10);
                }
            }
            else if (data.level_req < currentStageNo && (!bOpenNext || data != PvEMapData.Current))
            {  // 현재스테이지보다 낮은 맵
                // Shows the stages cleared in this chapter, capped at ten: level_req 11 with
                // currentStageNo 15 gives 4/10. Under OpenNext the current map is skipped here
                // because the animation below fills its bar.
                item.goLocked.SetActive(false);
                item.goProgress.SetActive(true);
                var diff = currentStageNo - data.level_req;
                if (diff > 10) diff = 10;
                item.imgProgress.fillAmount = diff / 10f;
                item.progress.text = string.Format("{0}/{1}", diff, 10);
            }
            _items.Add(item);

            // Remembers the current map's card and the scroll offset that brings it into view.
            if (data == PvEMapData.Current)
            {
                itemChapterCurrent = item;
                currentPosY = HEIGHT_PROGRESS * i;
            }
        } // I LOOP

        if (bOpenNext && !bOpenNewChapter && iChapterCnt > 0) // chapter next
        {
            rtContents.anchoredPosition = new Vector2(0f, -currentPosY);

            // The card chosen by iChapterCnt, the 1-based position left by the scan.
            PvEMapData data = datas[iChapterCnt - 1];
            Debug.Log("REQ = " + data.level_req);
            Debug.Log("CURRENT STAGE NO = " + currentStageNo);

            itemChapterCurrent.goLocked.SetActive(false);
            itemChapterCurrent.goProgress.SetActive(true);
            itemChapterCurrent.chapterCleared.SetActive(false);

            // Animates only when at least one stage of this chapter is cleared; otherwise the card
            // stays as drawn and stage selection is not opened.
            if (data.level_req < currentStageNo)
            {
                int nDiff = currentStageNo - data.level_req;
                if (nDiff > 10) nDiff = 10;

                var w = itemChapterCurrent.goProgress.GetComponent<RectTransform>().sizeDelta.x;
                // With bar width 1000 and nDiff 4, the fill goes from 0.3 to 0.4 and the effect's
                // local X goes from -500 to -100.
                var barStart = (nDiff - 1) / 10f; // 기존의 프로그레스
                var barEnd = nDiff / 10f;      //  새로운 프로그레스
                var fxbarStart = -w / 2;     // fx 시작
                var fxbarEnd = fxbarStart + barEnd * w;

                itemChapterCurrent.imgProgress.fillAmount = barStart;
                itemChapterCurrent.progress.text = string.Format("{0}/{1}", (nDiff - 1), 10);

                // The effect first slides to the bar start over 0.5 s, then is shown and runs to
                // the new fill end in 1.5 s, matching the fill tween, which waits the same 0.5 s.
                itemChapterCurrent.fxProgress.transform.DOLocalMoveX(fxbarStart, 0.5f)
                    .OnComplete(delegate ()
                    {
                        itemChapterCurrent.fxProgress.SetActive(true);
                        itemChapterCurrent.fxProgress.transform.DOLocalMoveX(fxbarEnd, 1.5f).SetEase(Ease.OutQuart)
                            .OnComplete(() => { itemChapterCurrent.fxProgress.SetActive(false); });
                    });  // 프로그레스 모션
 

                itemChapterCurrent.imgProgress.DOFillAmount(barEnd, 1.5f).SetDelay(0.5f).SetEase(Ease.OutQuart).OnComplete(() =>
                { // 스테이지 완전 돌파
                    itemChapterCurrent.progress.text = string.Format("{0}/{1}", nDiff, 10);

                    // Invoke looks OpenPvE up by name, so renaming that method would make this
                    // call find nothing.
                    Invoke("OpenPvE", 1f);
                });
            }
        }
        else if (bOpenNewChapter && iCurrentChapterCnt > 0) // chapter up
        {
            // iCurrentChapterCnt is 1-based, so subtracting one gives the list index of the
            // just-cleared map.
            int prevChapterCnt = iCurrentChapterCnt - 1;
            PvEMapData dataPrev = datas[prevChapterCnt];
            PvEMapData dataCurrent = datas[iChapterCnt - 1];
            // Boss stage taken as ten times the chapter position: chapter 3 gives stage 30.
            int justClearedBossStageNo = iCurrentChapterCnt * 10;

            // Starts one card height away from the current card's offset and scrolls to
            // -currentPosY once the clear badge has landed.
            rtContents.anchoredPosition = new Vector2(0f, -currentPosY + HEIGHT_PROGRESS);
            // With all ten stages of the cleared chapter done, nDiff caps at 10, so the bar runs
            // from 9/10 to 10/10.
            int nDiff = currentStageNo - dataPrev.level_req;
            if (nDiff > 10) nDiff = 10;

            var w = itemChapterJustCleared.goProgress.GetComponent<RectTransform>().sizeDelta.x;
            var barStart = (nDiff - 1) / 10f; // 기존의 프로그레스
            var barEnd = nDiff / 10f;      //  새로운 프로그레스
            var fxbarStart = -w/2;     // fx 시작
            var fxbarEnd = fxbarStart + barEnd*w;
            var goCleared = itemChapterJustCleared.chapterCleared;

            itemChapterJustCleared.imgProgress.fillAmount = barStart;
            itemChapterJustCleared.progress.text = string.Format("{0}/{1}", (nDiff - 1), 10);

            itemChapterJustCleared.fxProgress.transform.DOLocalMoveX(fxbarStart, 0.5f)
                .OnComplete(delegate ()
                {
                    itemChapterJustCleared.fxProgress.SetActive(true);
                    itemChapterJustCleared.fxProgress.transform.DOLocalMoveX(fxbarEnd, 1f).SetEase(Ease.OutQuart)
                        .OnComplete(() => { itemChapterJustCleared.fxProgress.SetActive(false); });
                });  // 프로그레스 모션

            // Steps chained through OnComplete: fill; then the badge shrinks from five times scale
            // with a bounce while the boss art fades in as cleared; then the list scrolls and the
            // next card's icon, boss and lock shake; when the lock shake ends, the next card is
            // unlocked.
            itemChapterJustCleared.imgProgress.DOFillAmount(nDiff / 10f, 1f).SetDelay(0.5f).SetEase(Ease.OutQuart).OnComplete(() =>
            { // 스테이지 완전 돌파
                itemChapterJustCleared.progress.text = string.Format("{0}/{1}", nDiff, 10);
                goCleared.transform.localScale = Vector3.one * 5;
                goCleared.SetActive(true);
                SetBossImg(justClearedBossStageNo, CreatureUnlockData.GetByStageNo(justClearedBossStageNo), itemChapterJustCleared, dataPrev.level_req, true, true);
                goCleared.transform.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBounce).OnComplete(delegate()
                {     // fadein 이후 모션 시작
                    rtContents.DOAnchorPos(new Vector2(0f, -currentPosY), 0.5f).SetDelay(0.5f).SetEase(Ease.OutQuad);
                    itemChapterCurrent.mapIcon.transform.DOShakePosition(1f, 20f, 50, 90, false, false).SetDelay(1f);
                    itemChapterCurrent.boss.transform.DOShakePosition(1f, 20f, 50, 90, false, false).SetDelay(1f);
                    itemChapterCurrent.goLocked.transform.DOShakePosition(1f, 20f, 50, 90, false, false).SetDelay(1f).OnComplete(() =>
                    {
                        // Unlocks the newly reached card: clears gray and tint, resets its bar to
                        // 0/10, shows the new-chapter particle and swaps the lock for the bar.
                        itemChapterCurrent.imgProgress.fillAmount = 0;
                        itemChapterCurrent.progress.text = "0/10";
                        itemChapterCurrent.boss.material = null;
                        itemChapterCurrent.boss.color = Color.white;
                        itemChapterCurrent.mapIcon.material = null;
                        itemChapterCurrent.mapIcon.color = Color.white;
                        for (int j = 0; j < dataCurrent.rewards.Count; j++)
                        {
                            itemChapterCurrent.rewardIcon[j].material = null;
                            itemChapterCurrent.rewardBg[j].material = null;
                            itemChapterCurrent.mapIcon.material = null;
                            itemChapterCurrent.boss.material = null;
                        }
                        itemChapterCurrent.fxNewParticle.SetActive(true);
                        itemChapterCurrent.goLocked.SetActive(false);
                        itemChapterCurrent.goProgress.SetActive(true);
                        itemChapterCurrent.progress.text = string.Format("{0}/{1}", 0, 10);
                    });
                });  // 스테이지 완전 돌파 보스 애니메이션
            });  // 스테이지 완전 돌파 클리어 애니메이션
        }
        else
        {
            // No animation: just scroll to the current map's card.
            rtContents.anchoredPosition = new Vector2(0, -currentPosY);
        }
    }

    /// <summary>
    /// Sets a card's boss image from the stage bossStageNo. Boss stages load a prefab path from
    /// model2d: before clearing, the first opponent's model with "_B" appended; after clearing, the
    /// unlock creature for that stage, or the first opponent when there is no unlock data. Damage
    /// stages use the blob sprite. With isFadein the image starts fully transparent and fades to
    /// white over 0.5 s. Stages of neither kind leave the sprite unchanged.
    /// </summary>
    private void SetBossImg(int bossStageNo, CreatureUnlockData unlockData, UIPvEProgressItem item, int level_req, bool isCleared, bool isFadein = false)
    {
        PvEData nextBossData = PvEData.GetStage(bossStageNo);
        CreatureData nextCD;
        if (nextBossData.oppCreatures.Count > 0)
        {
            nextCD = CreatureData.Get(nextBossData.oppCreatures[0].cData.name, nextBossData.oppCreatures[0].cData.level);
        } else
        {
            nextCD = null;
        }
        CreatureData tmpCD;
        if (unlockData != null)
        {
            tmpCD = CreatureData.Get(unlockData.creature);
        } else
        {
            tmpCD = nextCD;
        }
        
        if (nextBossData.IsBossPvE())
        {
            var go = !isCleared ? Resources.Load<GameObject>(nextCD.model2d + "_B") : Resources.Load<GameObject>(tmpCD.model2d);
            if (isFadein)
            {
                item.boss.color = Color.clear;
                item.boss.material = null;
                item.boss.sprite = go.GetComponent<Image>().sprite;
                item.boss.DOColor(Color.white, 0.5f).SetEase(Ease.OutQuad);
            }
            else
            {
                item.boss.sprite = go.GetComponent<Image>().sprite;
            }
        }
        else if (nextBossData.IsDamagePvE())
        {
            item.boss.sprite = Configure.BlobSprite();
            if (!isCleared)
            {
                item.boss.color = Color.white;
            }
            else
            {
                item.boss.color = Color.white;
            }
        }
    }
    /// <summary>
    /// Clears both flags so a later plain open shows the static view without animations.
    /// </summary>
    protected override void OnClose()
    {
        base.OnClose();
        bOpenNewChapter = false;
        bOpenNext = false;
    }

    /// <summary>
    /// Reached through Invoke after the OpenNext animation: closes this popup and opens stage
    /// selection for the stage after the last cleared one, if that stage exists.
    /// </summary>
    private void OpenPvE()
    {
        ClosePopup();
        PvEData data = PvEData.GetStage(AccountManager.CurrentUser.PvEStageNo + 1);
        if (data != null)
        {
            SelectPvEPopup.Open(data);
        }
    }
}
