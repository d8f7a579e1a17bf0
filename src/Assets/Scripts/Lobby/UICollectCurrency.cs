/*
 * Plays the fly-to-counter effect for gold and gems. The top counter is first set to the balance
 * minus the award. The award is split across the pooled collect items, and each item pops up near
 * the source and flies along a bent curve to the counter icon. On arrival each item calls Collect
 * on the counter. The whole award is credited once, by the first item to land, through the shared
 * _AddGolds or _AddGems field, which is then zeroed.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class UICollectCurrency : SceneSingleton<UICollectCurrency>
{
    public const int COLLECT_GEM_UNIT = 1;
    public const int COLLECT_GOLD_UNIT = 10;

    [Header("[ Collect ]")]
    public UICollectItem[] collectItems;

    /// <summary>
    /// These hold the pending amount for the counter; they are set when a batch starts and cleared
    /// by the first coroutine that lands.
    /// </summary>
    private int _AddGolds = 0;
    private int _AddGems = 0;

    public void AddGold(Vector3 sourcePos, int addGold, float size = 1.5f)
    {
        // Until the flying items land, the counter shows CurrentGold minus this award.
        SceneSingleton<UITopGold>.Instance.ReloadGold(AccountManager.CurrentUser.CurrentGold - addGold);

        #region Golds
        _AddGolds = addGold;
        int remainCount = _AddGolds;
        for (int i = 0; i < collectItems.Length; i++)
        {
            if (remainCount <= 0)
                break;
            // Each item carries 10 until the last item takes all that remains. 35 gold over 5
            // items gives 10, 10, 10, 5 and leaves one item unused; 35 over 2 items gives 10 then
            // 25. An amount below 10 uses a single item.
            if (i == collectItems.Length - 1 && remainCount > COLLECT_GOLD_UNIT)
            {
                collectItems[i].addcount = remainCount;
            }
            else
            {
                remainCount -= COLLECT_GOLD_UNIT;
                if (remainCount < 0)
                {
                    collectItems[i].addcount = COLLECT_GOLD_UNIT + remainCount;
                }
                else
                {
                    collectItems[i].addcount = COLLECT_GOLD_UNIT;
                }
            }
            collectItems[i].SetGold();
            collectItems[i].transform.position = sourcePos;
            // The start point is shifted 0 to 99 local units right and up so the items don't
            // stack.
            collectItems[i].transform.localPosition += Vector3.right * UnityRandom.Range(0, 100) + Vector3.up * UnityRandom.Range(0, 100);
            collectItems[i].transform.localScale = Vector3.zero;
            collectItems[i].gameObject.SetActive(true);
            // Each item pops up to the given size over 0.3 s, after a staggered delay of 0.02 to
            // 0.18 s, since the integer Range(1, 10) yields 1 to 9.
            collectItems[i].transform.DOScale(Vector3.one * size, 0.3f).SetDelay(0.02f * UnityRandom.Range(1, COLLECT_GOLD_UNIT));
            StartCoroutine(RunCollectGold(collectItems[i].gameObject, SceneSingleton<UITopGold>.Instance.tfIcon));
        }

        #endregion
    }

    IEnumerator RunCollectGold(GameObject flyingObj, Transform target)
    {
        // Flights start after a random delay of 0.04 to 0.36 s.
        yield return new WaitForSeconds(0.04f * UnityRandom.Range(1, COLLECT_GOLD_UNIT));

        Keyframe[] ks = new Keyframe[] { new Keyframe(0, flyingObj.transform.position.x), new Keyframe(0.4f, target.position.x) };
        AnimationCurve curveX = new AnimationCurve(ks);

        ks = new Keyframe[] { new Keyframe(0, flyingObj.transform.position.y), new Keyframe(0.4f, target.position.y) };
        AnimationCurve curveY = new AnimationCurve(ks);

        ks = new Keyframe[] { new Keyframe(0, flyingObj.transform.position.z), new Keyframe(0.4f, target.position.z) };

        AnimationCurve curveZ = new AnimationCurve(ks);

        // A middle key at curve time 0.2 shifts the path sideways by up to ±2 and down by up to 1,
        // which bends the flight.
        curveX.AddKey(0.2f, flyingObj.transform.position.x + UnityRandom.Range(-2f, 2f));
        curveY.AddKey(0.2f, flyingObj.transform.position.y + UnityRandom.Range(-1f, 0f));
        curveZ.AddKey(0.2f, flyingObj.transform.position.z);

        float startTime = Time.time;
        float speed = 2f;

        flyingObj.transform.DOScale(2f, 0.4f);

        float distCovered = 0;
        while (distCovered < 0.4f)
        {
            // Curve time runs at half of real time, so the 0.4-long curve takes about 0.8 s to
            // traverse.
            distCovered = (Time.time - startTime) / speed;

            flyingObj.transform.position = new Vector3(curveX.Evaluate(distCovered), curveY.Evaluate(distCovered), curveZ.Evaluate(distCovered));
            yield return new WaitForFixedUpdate();
        }

        flyingObj.SetActive(false);
        SceneSingleton<UITopGold>.Instance.Collect();
        // Only the first item to arrive still sees a nonzero amount and credits all of it; the
        // later items only call Collect.
        if (_AddGolds > 0)
        {
            SceneSingleton<UITopGold>.Instance.AddGold(_AddGolds);
            _AddGolds = 0;
        }
    }

    public void AddGem(Vector3 sourcePos, int addGem, float size = 1.5f)
    {
        SceneSingleton<UITopGem>.Instance.ReloadGem(AccountManager.CurrentUser.CurrentGem - addGem);

        #region Gems
        _AddGems = addGem;
        int remainCount = _AddGems;
        for (int i = 0; i < collectItems.Length; i++)
        {
            if (remainCount <= 0)
                break;
            // This is the same split as gold with a unit of one, so 7 gems over 5 items gives 1,
            // 1, 1, 1, 3.
            if (i == collectItems.Length - 1 && remainCount > 1)
            {
                collectItems[i].addcount = remainCount;
            }
            else
            {
                remainCount -= 1;
                if (remainCount < 0)
                {
                    collectItems[i].addcount = 1 + remainCount;
                }
                else
                {
                    collectItems[i].addcount = 1;
                }
            }
            collectItems[i].SetGem();
            collectItems[i].transform.position = sourcePos;
            collectItems[i].transform.localPosition += Vector3.right * UnityRandom.Range(0, 100) + Vector3.up * UnityRandom.Range(0, 100);
            collectItems[i].transform.localScale = Vector3.zero;
            collectItems[i].gameObject.SetActive(true);

            // The stagger here reuses the gold unit, so it matches the gold timing.
            collectItems[i].transform.DOScale(Vector3.one * size, 0.3f).SetDelay(0.02f * UnityRandom.Range(1, COLLECT_GOLD_UNIT));

            StartCoroutine(RunCollectGem(collectItems[i].gameObject, SceneSingleton<UITopGem>.Instance.tfIcon));
        }

        #endregion
    }

    /// <summary>
    /// Mirrors RunCollectGold step for step, but lands on the gem counter and credits _AddGems.
    /// </summary>
    IEnumerator RunCollectGem(GameObject flyingObj, Transform target)
    {
        yield return new WaitForSeconds(0.04f * UnityRandom.Range(1, COLLECT_GOLD_UNIT));

        Keyframe[] ks = new Keyframe[] { new Keyframe(0, flyingObj.transform.position.x), new Keyframe(0.4f, target.position.x) };
        AnimationCurve curveX = new AnimationCurve(ks);

        ks = new Keyframe[] { new Keyframe(0, flyingObj.transform.position.y), new Keyframe(0.4f, target.position.y) };
        AnimationCurve curveY = new AnimationCurve(ks);

        ks = new Keyframe[] { new Keyframe(0, flyingObj.transform.position.z), new Keyframe(0.4f, target.position.z) };

        AnimationCurve curveZ = new AnimationCurve(ks);

        curveX.AddKey(0.2f, flyingObj.transform.position.x + UnityRandom.Range(-2f, 2f));
        curveY.AddKey(0.2f, flyingObj.transform.position.y + UnityRandom.Range(-1f, 0f));
        curveZ.AddKey(0.2f, flyingObj.transform.position.z);

        float startTime = Time.time;
        float speed = 2f;

        flyingObj.transform.DOScale(2f, 0.4f);

        float distCovered = 0;
        while (distCovered < 0.4f)
        {
            distCovered = (Time.time - startTime) / speed;

            flyingObj.transform.position = new Vector3(curveX.Evaluate(distCovered), curveY.Evaluate(distCovered), curveZ.Evaluate(distCovered));
            yield return new WaitForFixedUpdate();
        }

        flyingObj.SetActive(false);
        SceneSingleton<UITopGem>.Instance.Collect();
        if (_AddGems > 0)
        {
            SceneSingleton<UITopGem>.Instance.AddGem(_AddGems);
            _AddGems = 0;
        }
    }

}
