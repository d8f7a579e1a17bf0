/*
 * Plays the reward pickup for a finished quest: gold, or gems when no gold is pending, scatter
 * from the quest's slot and fly to the top-bar counter, after which the caller's callback runs.
 * The amounts and the slot index are read from static fields set before Reload is called. Reload
 * shows the pre-reward total, and each flying item runs its own curve coroutine. The first item to
 * land adds the captured total and invokes the callback 0.5 s later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// Invoked after the quest reward has been added to the top bar.
/// </summary>
public delegate void OnCollectFinished();

public class UICollectQuest : SceneSingleton<UICollectQuest>
{
    public const int COLLECT_GOLD_UNIT = 10;
    public const int COLLECT_GEM_UNIT = 1;
    public static int AddGolds = 0;
    public static int AddGems = 0;
    /// <summary>
    /// Index into questSlots that chooses where the items appear; it must fall within that array.
    /// </summary>
    public static int QuestIndex = 0;
    [Header("[ QuestSlot ]")]
    public Transform[] questSlots;
    [Header("[ Collect ]")]
    public UICollectItem[] collectItems;
    /// <summary>
    /// Captured total; the first landing item adds it and zeroes it, which also limits the callback
    /// to one call.
    /// </summary>
    private int _AddGolds = 0;
    private int _AddGems = 0;
    private OnCollectFinished _finishCallback;
    /// <summary>
    /// Gold takes priority: gems animate only when no gold is pending, and if both are zero nothing
    /// starts and the callback is never invoked.
    /// </summary>
    public void Reload(OnCollectFinished callback)
    {
        _finishCallback = callback;
        if( AddGolds>0 )
        {
            SceneSingleton<UITopGold>.Instance.ReloadGold(AccountManager.CurrentUser.CurrentGold-AddGolds);
            StartCoroutine(RunGetGolds());
        }
        else if( AddGems>0 )
        {
            SceneSingleton<UITopGem>.Instance.ReloadGem(AccountManager.CurrentUser.CurrentGem-AddGems);
            StartCoroutine(RunGetGems());
        }
    }
    IEnumerator RunGetGolds()
    {
        _AddGolds = AddGolds;
        // All items launch during the StartCoroutine call with no initial wait; the trailing yield
        // only ends the coroutine one physics step later.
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
                if( AddGolds<0 ) collectItems[i].addcount = COLLECT_GOLD_UNIT+AddGolds;
                else collectItems[i].addcount = COLLECT_GOLD_UNIT;
            }
            collectItems[i].SetGold();
            // Places the item on the quest slot's world position, then jitters it by up to 50
            // local units in each direction.
            collectItems[i].transform.position = questSlots[QuestIndex].position;
            collectItems[i].transform.localPosition += Vector3.right*UnityRandom.Range(-50,50)+Vector3.up*UnityRandom.Range(-50,50);
            collectItems[i].transform.localScale = Vector3.zero;
            collectItems[i].gameObject.SetActive(true);
            collectItems[i].transform.DOScale(Vector3.one*1.5f,0.3f).SetDelay(0.02f*UnityRandom.Range(1,COLLECT_GOLD_UNIT));
            StartCoroutine(RunCollectGold(collectItems[i].gameObject,SceneSingleton<UITopGold>.Instance.tfIcon));
        }
        AddGolds = 0;
        yield return new WaitForFixedUpdate();
    }
    IEnumerator RunGetGems()
    {
        _AddGems = AddGems;
        for( int i = 0 ; i<collectItems.Length ; i++ )
        {
            if( AddGems<=0 ) break;
            // With a unit of 1, each item carries one gem except the last; for example, 8 gems
            // across five items gives 1, 1, 1, 1 and 4.
            if( i==collectItems.Length-1 && AddGems>COLLECT_GEM_UNIT )
            {
                collectItems[i].addcount = AddGems;
            }
            else
            {
                AddGems -= COLLECT_GEM_UNIT;
                if( AddGems<0 ) collectItems[i].addcount = COLLECT_GEM_UNIT+AddGems;
                else collectItems[i].addcount = COLLECT_GEM_UNIT;
            }
            collectItems[i].SetGem();
            collectItems[i].transform.position = questSlots[QuestIndex].position;
            collectItems[i].transform.localPosition += Vector3.right*UnityRandom.Range(-50,50)+Vector3.up*UnityRandom.Range(-50,50);
            collectItems[i].transform.localScale = Vector3.zero;
            collectItems[i].gameObject.SetActive(true);
            // The random delay bound reuses the gold unit for gems as well.
            collectItems[i].transform.DOScale(Vector3.one*1.5f,0.3f).SetDelay(0.02f*UnityRandom.Range(1,COLLECT_GOLD_UNIT));
            StartCoroutine(RunCollectGem(collectItems[i].gameObject,SceneSingleton<UITopGem>.Instance.tfIcon));
        }
        AddGems = 0;
        yield return new WaitForFixedUpdate();
    }
    IEnumerator RunCollectGold(GameObject flyingObj, Transform target)
    {
        yield return new WaitForSeconds(0.04f*UnityRandom.Range(1,COLLECT_GOLD_UNIT));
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
            // Speed 2 makes each flight take 0.8 s, because the parameter stops at 0.4.
            distCovered = (Time.time-startTime)/speed;
            flyingObj.transform.position = new Vector3(curveX.Evaluate(distCovered),curveY.Evaluate(distCovered),curveZ.Evaluate(distCovered));
            yield return new WaitForFixedUpdate();
        }
        flyingObj.SetActive(false);
        SceneSingleton<UITopGold>.Instance.Collect();
        if( _AddGolds>0 )
        {
            SceneSingleton<UITopGold>.Instance.AddGold(_AddGolds);
            _AddGolds = 0;
            // Waits 0.5 s after the counter update before handing control back through the
            // callback.
            yield return new WaitForSeconds(0.5f);
            _finishCallback();
        }
    }
    IEnumerator RunCollectGem(GameObject flyingObj, Transform target)
    {
        yield return new WaitForSeconds(0.04f*UnityRandom.Range(1,COLLECT_GOLD_UNIT));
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
            distCovered = (Time.time-startTime)/speed;
            flyingObj.transform.position = new Vector3(curveX.Evaluate(distCovered),curveY.Evaluate(distCovered),curveZ.Evaluate(distCovered));
            yield return new WaitForFixedUpdate();
        }
        flyingObj.SetActive(false);
        SceneSingleton<UITopGem>.Instance.Collect();
        if( _AddGems>0 )
        {
            SceneSingleton<UITopGem>.Instance.AddGem(_AddGems);
            _AddGems = 0;
            yield return new WaitForSeconds(0.5f);
            _finishCallback();
        }
    }
}
