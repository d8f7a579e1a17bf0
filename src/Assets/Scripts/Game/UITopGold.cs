/*
 * Shows the current user's gold in a top-bar label and animates it counting up or down when gold
 * is added. _currentGold always holds the target total. AddGold stops any running count and starts
 * a new one from that stored target, so repeated adds accumulate.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Stores;


public class UITopGold : SceneSingleton<UITopGold>
{
    public TextMeshProUGUI userGold;

    public Transform tfIcon;
    public Animator animIcon;

    int _currentGold = 0;
    Coroutine _runAmount;

    protected override void OnInit(){
        // Reload is called by name through Invoke, 0.01 seconds after init rather than
        // immediately.
        Invoke("Reload", 0.01f);
    }

    public override void Reload()
    {
        ReloadGold(AccountManager.CurrentUser.CurrentGold);
    }

    public void ReloadGold(int nCurrentGold)
    {
        _currentGold = nCurrentGold;
        // Groups thousands and keeps a zero visible, e.g. 12345 becomes "12,345".
        userGold.text = string.Format("{0:#,0}", nCurrentGold);
    }

    public void Collect(){
        if( animIcon != null ){
            animIcon.SetTrigger("Bounce");
        }
    }

    public void AddGold(int nAddGold)
    {
        if (_runAmount != null)
        {
            StopCoroutine(_runAmount);
        }
        int startGold = _currentGold;
        _currentGold += nAddGold;
        _runAmount = StartCoroutine(RunAmount(startGold, _currentGold, 1f));
    }

	IEnumerator RunAmount(int start, int end, float duration)
	{
		float diff = (float)(end - start);
		float i=0.0f;
		float step = 1.0f/duration;
		// With duration 1, i grows by deltaTime each frame; adding 200 to 100 shows about 200 at i
		// = 0.5 and ends near 300.
		while (i <= 1.0f)
		{
			i += step * Time.deltaTime;
			var currentDiff = Mathf.Lerp (0.0f, diff, i);
			var currentValue = start + currentDiff;
            userGold.text = string.Format("{0:#,###}", Mathf.CeilToInt(currentValue));
			yield return new WaitForEndOfFrame();
		}
        _currentGold = end;
	}

    public void OnGetMoreGoldPressed()
    {
        // Show get more 
        UnityEventManager.TriggerIntEvent("PageScroll", 0);
        UIShopScroll.Instance.ScrollGold();
    }
}
