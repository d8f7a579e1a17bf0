/*
 * Plays the reward pickup after a PvP match: a chest icon flies into a gacha slot, and gold and
 * medal items scatter near the panel and arc to the top-bar counters. Pending amounts sit in
 * static fields, with chests kept in SecurityPlayerPrefs, and are set before Collect or Reload
 * runs. Reload shows the pre-reward totals, then starts one delayed coroutine per reward type,
 * each later one starting 0.7 s after the previous. Each flying item runs its own curve coroutine,
 * and the first one to land adds the whole captured amount to the counter. The chest step asks the
 * server for a new chest and animates it only when the server reports success.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using SimpleJSON;

public class UICollectPvP : SceneSingleton<UICollectPvP>
{
    /// <summary>
    /// Amount each flying gold item stands for; the last item takes the whole remainder when more
    /// than one unit is left.
    /// </summary>
    public const int COLLECT_GOLD_UNIT = 10;
    public const int COLLECT_MEDAL_UNIT = 10;
    /// <summary>
    /// Static, so the pending reward can be set before this scene's instance exists; Reload and the
    /// Run coroutines drain it to zero.
    /// </summary>
    public static int AddGolds = 0;
    public static int AddMedals = 0;
    [Header("[ Collect ]")]
    public UICollectItem[] collectItems;
    public UICollectItem[] collectMedals;
    [Header("[ Chest ]")]
    public Image iconChest;
    public Transform[] tfGachaSlot;
    /// <summary>
    /// Copy of the pending total taken when the flight starts; the first item to land adds it to
    /// the top bar and zeroes it, so later items add nothing.
    /// </summary>
    private int _AddGolds = 0;
    private int _AddMedals = 0;

    /// <summary>
    /// Returns false when no instance is in the scene, so nothing is replayed and the pending
    /// statics stay set.
    /// </summary>
    public static bool Collect()
    {
        if( _instance!=null )
        {
            _instance.Reload();
            return true;
        }
        else
            return false;
    }
    /// <summary>
    /// Pending chest count, stored through SecurityPlayerPrefs under a fixed key rather than in a
    /// static field; only a value above zero starts the chest step.
    /// </summary>
    public static int AddChests
    {
        get { return SecurityPlayerPrefs.GetInt("SPROUTS_PVP_COLLECT_ADDCHEST", 0); }
        set { SecurityPlayerPrefs.SetInt("SPROUTS_PVP_COLLECT_ADDCHEST", value); }
    }
    /// <summary>
    /// Stagger: the first started step waits 0.7 s and each later one waits 0.7 s more. With a
    /// chest and gold pending, the chest runs at 0.7 s, gold at 1.4 s and medals at 2.1 s; with no
    /// chest, gold runs at 0.7 s and medals at 1.4 s.
    /// </summary>
    public override void Reload()
    {
        const float _waitTime = 0.7f;
        float time = _waitTime;
        // The activeInHierarchy checks matter because Unity cannot start coroutines on an inactive
        // object; when the object is inactive, gold and medals are not animated and the counters
        // show the final totals.
        if( AddChests>0 && gameObject.activeInHierarchy )
        {
            StartCoroutine(RunGetChest(time));
            time += _waitTime;
        }
        if( AddGolds>0 && gameObject.activeInHierarchy )
        {
            // Shows the total minus the pending gold, so the counter rises only when the coins
            // land; for example, 500 with 40 pending shows 460.
            SceneSingleton<UITopGold>.Instance.ReloadGold(AccountManager.CurrentUser.CurrentGold-AddGolds);
            StartCoroutine(RunGetGolds(time));
            time += _waitTime;
        }
        else
        {
            // Nothing to animate: show the true total and drop any pending amount.
            SceneSingleton<UITopGold>.Instance.ReloadGold(AccountManager.CurrentUser.CurrentGold);
            AddGolds = 0;
        }
        // The check is != 0 rather than > 0, so a medal loss still goes to RunGetMedals; with 90
        // medals after losing 10, the counter first shows 100.
        if( AddMedals!=0 && gameObject.activeInHierarchy )
        {
            SceneSingleton<UITopMedal>.Instance.ReloadMedal(AccountManager.CurrentUser.CurrentMedal-AddMedals);
            StartCoroutine(RunGetMedals(time));
        }
        else
        {
            SceneSingleton<UITopMedal>.Instance.ReloadMedal(AccountManager.CurrentUser.CurrentMedal);
            AddMedals = 0;
        }
    }
    IEnumerator RunGetGolds(float duration)
    {
        _AddGolds = AddGolds;
        yield return new WaitForSeconds(duration);
        // Splits the pending gold into unit-sized items. For example, 25 gold across five items
        // gives 10, 10 and 5 and leaves two items idle; 100 across three items gives 10, 10 and
        // 80, because the last item takes the whole remainder once it exceeds one unit.
        for( int i = 0 ; i<collectItems.Length ; i++ )
        {
            if( AddGolds<=0 ) break;
            if( i==collectItems.Length-1 && AddGolds>COLLECT_GOLD_UNIT )
            {
                collectItems[i].addcount = AddGolds;
            }
            else
            {
                AddGolds -= COLLECT_GOLD_UNIT;
                // The subtraction went negative, so this item carries only the leftover; for
                // example, -5 gives 5.
                if( AddGolds<0 ) collectItems[i].addcount = COLLECT_GOLD_UNIT+AddGolds;
                else collectItems[i].addcount = COLLECT_GOLD_UNIT;
            }
            collectItems[i].SetGold();
            // Starts each item at a random local offset inside a 100-unit square whose corner is
            // at (-50, -50), then grows it from zero after a small random delay.
            collectItems[i].transform.localPosition = Vector3.left*50.0f+Vector3.down*50.0f;
            collectItems[i].transform.localPosition += Vector3.right*UnityRandom.Range(0,100)+Vector3.up*UnityRandom.Range(0,100);
            collectItems[i].transform.localScale = Vector3.zero;
            collectItems[i].gameObject.SetActive(true);
            collectItems[i].transform.DOScale(Vector3.one*1.5f,0.3f).SetDelay(0.02f*UnityRandom.Range(1,10));
            StartCoroutine(RunCollectGold(collectItems[i].gameObject,SceneSingleton<UITopGold>.Instance.tfIcon));
        }
        // When the last item takes the remainder, the static is not decremented, so it is cleared
        // here explicitly.
        AddGolds = 0;
    }
    IEnumerator RunGetChest(float duration)
    {
        yield return new WaitForSeconds(duration);
        yield return RunCollectChest();
        
        // RunCollectChest returns right after sending the request, so the pending count is cleared
        // before the server replies.
        AddChests = 0;
    }
    IEnumerator RunGetMedals(float duration)
    {
        _AddMedals = AddMedals;
        // A loss skips the wait and the flying items and is applied to the counter at once.
        if( AddMedals<0 )
        {
            SceneSingleton<UITopMedal>.Instance.AddMedal(_AddMedals);
        }
        else
        {
            yield return new WaitForSeconds(duration);
            for( int i = 0 ; i<collectMedals.Length ; i++ )
            {
                if( AddMedals<=0 ) break;
                if( i==collectMedals.Length-1 && AddMedals>COLLECT_MEDAL_UNIT )
                {
                    collectMedals[i].addcount = AddMedals;
                }
                else
                {
                    AddMedals -= COLLECT_MEDAL_UNIT;
                    if( AddMedals<0 ) collectMedals[i].addcount = COLLECT_MEDAL_UNIT+AddMedals;
                    else collectMedals[i].addcount = COLLECT_MEDAL_UNIT;
                }
                collectMedals[i].transform.localPosition = Vector3.left*50.0f+Vector3.down*50.0f;
                collectMedals[i].transform.localPosition += Vector3.right*UnityRandom.Range(0,100)+Vector3.up*UnityRandom.Range(0,100);
                collectMedals[i].transform.localScale = Vector3.zero;
                collectMedals[i].gameObject.SetActive(true);
                // Medals grow to scale 1, not to the 1.5 used for gold.
                collectMedals[i].transform.DOScale(Vector3.one,0.3f).SetDelay(0.02f*UnityRandom.Range(1,10));
                StartCoroutine(RunCollectMedal(collectMedals[i].gameObject,SceneSingleton<UITopMedal>.Instance.tfIcon));
            }
        }
        AddMedals = 0;
    }
    /// <summary>
    /// Flies one item from its spot to the target along three curves over a 0 to 0.4 parameter. A
    /// midpoint key at 0.2 is shifted up to 2 units sideways and up to 1 unit down, which bends the
    /// path into an arc.
    /// </summary>
    IEnumerator RunCollectGold(GameObject flyingObj, Transform target)
    {
        yield return new WaitForSeconds(0.04f*UnityRandom.Range(1,10));
        Keyframe[] k = new Keyframe[2];
        k[0] = new Keyframe(0f,flyingObj.transform.position.x);
        k[1] = new Keyframe(0.4f,target.position.x);
        AnimationCurve curveX = new AnimationCurve(k);
        Keyframe[] q = new Keyframe[2];
        q[0] = new Keyframe(0f,flyingObj.transform.position.y); // startY
        q[1] = new Keyframe(0.4f,target.position.y); // targetY
        AnimationCurve curveY = new AnimationCurve(q);
        Keyframe[] w = new Keyframe[2];
        w[0] = new Keyframe(0f,flyingObj.transform.position.z); // startZ
        w[1] = new Keyframe(0.4f,target.position.z); // targetZ
        AnimationCurve curveZ = new AnimationCurve(w); 
        curveX.AddKey(0.2f,(flyingObj.transform.position.x+UnityRandom.Range(-2.0f,2.0f)));
        curveY.AddKey(0.2f,(flyingObj.transform.position.y+UnityRandom.Range(-1.0f,0.0f)));
        curveZ.AddKey(0.2f,flyingObj.transform.position.z); 
        float startTime = Time.time;
        float speed = 2.0f;
        float distCovered = 0;
        while(distCovered < 0.4f)
        {
            // The parameter is elapsed seconds divided by speed, so with speed 2 the flight lasts
            // 0.8 s; the last step can go slightly past 0.4.
            distCovered = (Time.time-startTime)/speed;
            flyingObj.transform.position = new Vector3(curveX.Evaluate(distCovered),curveY.Evaluate(distCovered),curveZ.Evaluate(distCovered));
            // The position advances once per physics step.
            yield return new WaitForFixedUpdate();
        }
        flyingObj.SetActive(false);
        // Every landing item pulses the counter, but only the first adds the captured total.
        SceneSingleton<UITopGold>.Instance.Collect();
        if( _AddGolds>0 )
        {
            SceneSingleton<UITopGold>.Instance.AddGold(_AddGolds);
            _AddGolds = 0;
        }
    }
    IEnumerator RunCollectMedal(GameObject flyingObj, Transform target)
    {
        yield return new WaitForSeconds(0.04f*UnityRandom.Range(1,10));
        Keyframe[] k = new Keyframe[2];
        k[0] = new Keyframe(0f,flyingObj.transform.position.x);
        k[1] = new Keyframe(0.4f,target.position.x);
        AnimationCurve curveX = new AnimationCurve(k);
        Keyframe[] q = new Keyframe[2];
        q[0] = new Keyframe(0f,flyingObj.transform.position.y); // startY
        q[1] = new Keyframe(0.4f,target.position.y); // targetY
        AnimationCurve curveY = new AnimationCurve(q);
        Keyframe[] w = new Keyframe[2];
        w[0] = new Keyframe(0f,flyingObj.transform.position.z); // startZ
        w[1] = new Keyframe(0.4f,target.position.z); // targetZ
        AnimationCurve curveZ = new AnimationCurve(w);  
        curveX.AddKey(0.2f,(flyingObj.transform.position.x+UnityRandom.Range(-2.0f,2.0f)));
        curveY.AddKey(0.2f,(flyingObj.transform.position.y+UnityRandom.Range(-1.0f,0.0f)));
        curveZ.AddKey(0.2f,flyingObj.transform.position.z);  
        float startTime = Time.time;
        // The medal flight parameter advances faster than gold's, so 0.4 is reached after 0.6 s.
        float speed = 1.5f;
        float distCovered = 0;
        while(distCovered < 0.4f)
        {
            distCovered = (Time.time-startTime)/speed;
            flyingObj.transform.position = new Vector3(curveX.Evaluate(distCovered),curveY.Evaluate(distCovered),curveZ.Evaluate(distCovered));
            yield return new WaitForFixedUpdate();
        }
        flyingObj.SetActive(false);
        SceneSingleton<UITopMedal>.Instance.Collect();
        if( _AddMedals>0 )
        {
            SceneSingleton<UITopMedal>.Instance.AddMedal(_AddMedals);
            _AddMedals = 0;
        }
    }
    /// <summary>
    /// Requests a new chest only when the user has a free slot. QualifyRound.IsAvailable decides
    /// which request is sent, and the FTUE branch also refreshes FTUEPopup.
    /// </summary>
    IEnumerator RunCollectChest()
    {
        yield return new WaitForEndOfFrame();

        // The value 4 means no slot was assigned; it stays 4 unless the server reports success,
        // and in that case no flight is drawn.
        int chestAddedSlotIndex = 4;
        if( AccountManager.CurrentUser.IsChestSlotAvailable() )
        {
            if( QualifyRound.IsAvailable )
            {
                ApiSender.Instance.P_USER_ADD_CHEST_WITH_FTUE((JSONObject recv) =>
                {
                    if( (int)recv["errno"].n==0 )
                    {
                        // On success, the new chest's id, tier bonus and slot are read from
                        // AccountManager and added to the user before the animation starts.
                        string newChestId       = AccountManager.NewChestName;
                        int newTierBonus        = AccountManager.NewTierBonus;
                        chestAddedSlotIndex     = AccountManager.NewChestSlotNumber;
                        AccountManager.CurrentUser.AddChest(newChestId, newTierBonus);

                        FTUEPopup.ReloadOnGacha();
                    }

                    string strDebug = string.Format ("ChestCount = ? {0} || bChestSlotAvailableNew = {1}", AccountManager.CurrentUser.ChestCount(), chestAddedSlotIndex);
                    Debug.LogFormat( strDebug );

                    // Only an index below 4 is animated, and this check also bounds the
                    // tfGachaSlot lookup.
                    if( chestAddedSlotIndex < 4 )
                    {
                        UserChest newChest = AccountManager.CurrentUser.GetChest(chestAddedSlotIndex);
                        GameObject flyingObj = Util.AddChild(LobbyStage.MainCanvas.gameObject,Resources.Load<GameObject>(newChest.cData.icon));
                        flyingObj.transform.position = iconChest.transform.position;

                        // The path has five points with duplicated ends, because LeanTween's
                        // spline uses its first and last points as control points. The middle
                        // point bends the path up and left by an offset divided by slot+1; for
                        // example, slot 0 offsets it by (-2, 2.2) and slot 3 by (-0.5, 0.55).
                        Vector3[] v = new Vector3[5];
                        v[0] = flyingObj.transform.position;
                        v[1] = flyingObj.transform.position;
                        v[2] = Vector3.Lerp(v[0],tfGachaSlot[chestAddedSlotIndex].position,0.5f)+new Vector3(-2.0f/(chestAddedSlotIndex+1),2.2f/(chestAddedSlotIndex+1),0.0f);
                        v[3] = tfGachaSlot[chestAddedSlotIndex].position;
                        v[4] = tfGachaSlot[chestAddedSlotIndex].position;
                        // Scale sequence: 2.6 within 0.2 s, up to 7 from 0.3 s, then back to 2.6
                        // from 0.7 s, while the move runs from 0.3 s to 1.1 s.
                        flyingObj.transform.DOScale(2.6f,0.2f);
                        LeanTween.scale(flyingObj,Vector3.one*7,0.3f).setDelay(0.3f);
                        LeanTween.scale(flyingObj,Vector3.one*2.6f,0.4f).setDelay(0.7f);
                        LeanTween.moveSpline(flyingObj,v,0.8f).setDelay(0.3f).setEase( LeanTweenType.easeOutSine ).setOnComplete (()=>
                        {
                            // Tells gacha listeners to refresh once the icon arrives, then removes
                            // the temporary copy.
                            UnityEventManager.TriggerEvent("ReloadGacha");
                            Destroy(flyingObj);
                        });
                    }
                });
            }
            else
            {
                // Same flow as the FTUE branch, but it sends the PvP chest request and does not
                // refresh FTUEPopup.
                ApiSender.Instance.P_USER_ADD_PVP_CHEST((JSONObject recv)=>
                {
                    if( (int)recv["errno"].n==0 )
                    {
                        string newChestId       = AccountManager.NewChestName;
                        int newTierBonus        = AccountManager.NewTierBonus;
                        chestAddedSlotIndex     = AccountManager.NewChestSlotNumber;
                        AccountManager.CurrentUser.AddChest(newChestId, newTierBonus);
                    }

                    string strDebug = string.Format ("ChestCount = ? {0} || bChestSlotAvailableNew = {1}", AccountManager.CurrentUser.ChestCount(), chestAddedSlotIndex);
                    Debug.LogFormat( strDebug );

                    if( chestAddedSlotIndex < 4 )
                    {
                        UserChest newChest = AccountManager.CurrentUser.GetChest(chestAddedSlotIndex);
                        GameObject flyingObj = Util.AddChild(LobbyStage.MainCanvas.gameObject,Resources.Load<GameObject>(newChest.cData.icon));
                        flyingObj.transform.position = iconChest.transform.position;

                        Vector3[] v = new Vector3[5];
                        v[0] = flyingObj.transform.position;
                        v[1] = flyingObj.transform.position;
                        v[2] = Vector3.Lerp(v[0],tfGachaSlot[chestAddedSlotIndex].position,0.5f)+new Vector3(-2.0f/(chestAddedSlotIndex+1),2.2f/(chestAddedSlotIndex+1),0.0f);
                        v[3] = tfGachaSlot[chestAddedSlotIndex].position;
                        v[4] = tfGachaSlot[chestAddedSlotIndex].position;
                        flyingObj.transform.DOScale(2.6f,0.2f);
                        LeanTween.scale(flyingObj,Vector3.one*7,0.3f).setDelay(0.3f);
                        LeanTween.scale(flyingObj,Vector3.one*2.6f,0.4f).setDelay(0.7f);
                        LeanTween.moveSpline(flyingObj,v,0.8f).setDelay(0.3f).setEase( LeanTweenType.easeOutSine ).setOnComplete (()=>
                        {
                            UnityEventManager.TriggerEvent("ReloadGacha");
                            Destroy(flyingObj);
                        });
                    }
                });
            }
        }
    }
}
