/*
 * On Start, scales in, rises slowly and counts sendCount up to zapCount. ClearSending then plays a
 * sound, launches the object upward and destroys it.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIFlyingZap : MonoBehaviour
{
    [Header("[ Refrences ]")]
    public GameObject goFxSending;
    public TextMeshProUGUI sendCount;
    public int zapCount;
    public int zapElement;

    private Image image;
    
    [Header("[ Timings ]")]
    public float scaleSpeed;
    public float countSpeed;
    public float slowRiseSpeed;
    public float sendSpeed;

    private void Start()
    {
        image = gameObject.GetComponentInChildren<Image>();
        RunSending();
    }

    public void RunSending()
    {
        LeanTween.scale(gameObject, Vector3.one, scaleSpeed).setOnComplete(() =>
        {
            goFxSending.SetActive(true);
        });
        LeanTween.moveLocalY(gameObject, 150, slowRiseSpeed);
        StartCoroutine("CountSendAttack");
    }
    
    public void ClearSending()
    {
        AudioManager.Instance.ZapSendAudio();
        LeanTween.moveLocalY(gameObject, 1200, sendSpeed).setEaseInExpo().setOnComplete(() =>
        {
            Destroy(gameObject);
        });
    }

    IEnumerator CountSendAttack()
    {
        int i = 0;
        float wait = countSpeed;
        // Inclusive bound, so zapCount + 1 values are shown, 0 through zapCount.
        while (i <= zapCount)
        {
            sendCount.text = string.Format("{0}", i);
            i++;

            // Shrinks the delay by 0.1s per step until it is at or below 0.1. For example,
            // countSpeed 0.35 gives waits of 0.25, then 0.15, then about 0.05 for each later step.
            if (wait > 0.1f) wait -= 0.1f;
            yield return new WaitForSeconds(wait);
        }
        
        ClearSending();
    }
}
