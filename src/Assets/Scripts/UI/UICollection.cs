/*
 * Tracks one collection objective in the UI with two counters. The real count drops first through
 * PreCollect or PreCollectDamage and drives IsCompleted. The visual count drops later through
 * Collect or CollectDamage and drives the shown number and completed marker. SetInfo must run
 * first to set both counters.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UICollection : MonoBehaviour
{
    public Image icon;
    public TextMeshProUGUI count;
    public GameObject goCompleted;
    public OBJECTIVE_TYPE objType;
    public ITEM_TYPE itemType;
    public int color = 0;
    public GameObject particle;
    public Image unblighted;
    public Image blightFlower;

    private int _nRealCount;
    private int _nVisualCount;
    private int _nObjectiveCount;

    /// <summary>
    /// This reads the real count, so it can be true while the display still shows a number: a
    /// target of 3 after three PreCollect calls.
    /// </summary>
    public bool IsCompleted => _nRealCount <= 0;


    public void SetInfo(OBJECTIVE_TYPE type, ITEM_TYPE item, int nColor, int nCount, bool isBlightBattle = false)
    {
        objType = type;
        itemType = item;
        color = nColor;
        _nRealCount = nCount;
        _nVisualCount = nCount;
        _nObjectiveCount = nCount;
        blightFlower.gameObject.SetActive(isBlightBattle);
        count.text = nCount.ToString();
    }

    public void PreCollect()
    {
        _nRealCount--;
    }

    public void PreCollectDamage(int damage)
    {
        _nRealCount -= damage;
    }

    public void CollectDamage(int damage)
    {
        _nVisualCount -= damage;
        count.text = _nVisualCount.ToString();
        
        // An overshoot such as 1 minus 3 briefly writes -2, but the text is then hidden and the
        // count clamped to zero.
        if (_nVisualCount <= 0)
        {
            _nVisualCount = 0;
            count.gameObject.SetActive(false);
            goCompleted.SetActive(true);
        }
    }
    
    public void Collect()
    {
        _nVisualCount--;
        count.text = _nVisualCount.ToString();

        if (_nVisualCount <= 0)
        {
            _nVisualCount = 0;
            count.gameObject.SetActive(false);
            goCompleted.SetActive(true);
        }
    }

    public string GetStatus()
    {
        // Reports the displayed count against the original target.
        return string.Format("{0} {1} {2}/{3}", objType, itemType, _nVisualCount, _nObjectiveCount);
    }
}
