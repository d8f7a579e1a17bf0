/*
 * Shows the account's gem total in the top bar and can count it up over time. OnInit defers Reload
 * by 0.01 seconds through Invoke; ReloadGem sets the text at once, while AddGem runs RunAmount,
 * which steps the shown number toward the new total each frame. _currentGem is the start point for
 * the next AddGem.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Stores;


public class UITopGem : SceneSingleton<UITopGem>
{
    public TextMeshProUGUI userGem;

    public Transform tfIcon;
    public Animator animIcon;

    int _currentGem = 0;

    protected override void OnInit(){
        Invoke("Reload", 0.01f);
    }

    public override void Reload()
    {
        ReloadGem(AccountManager.CurrentUser.CurrentGem);
    }

    public void ReloadGem(int nCurrentGem)
    {
        _currentGem = nCurrentGem;
        // "#,0" adds group separators and keeps a zero digit, e.g. 12345 shows as "12,345".
        userGem.text = string.Format("{0:#,0}", nCurrentGem);
    }

    public void Collect(){
        if( animIcon != null ){
            animIcon.SetTrigger("Bounce");
        }
    }

    public void AddGem(int nAddGem)
    {
        StartCoroutine(RunAmount(_currentGem, _currentGem + nAddGem, 1f));
    }

	/// <summary>
	/// i grows by deltaTime/duration per frame, so the loop lasts about duration seconds; from 50
	/// adding 100 over 1 second, the text reads 100 at i = 0.5. Mathf.Lerp clamps i, so the last
	/// frame shows the end value.
	/// </summary>
	IEnumerator RunAmount(int start, int end, float duration)
	{
		float diff = (float)(end - start);
		float i=0.0f;
		float step = 1.0f/duration;
		while (i <= 1.0f)
		{
			i += step * Time.deltaTime;
			var currentDiff = Mathf.Lerp (0.0f, diff, i);
			var currentValue = start + currentDiff;
            userGem.text = string.Format("{0:#,###}", Mathf.CeilToInt(currentValue));
			yield return new WaitForEndOfFrame();
		}
        // The stored total changes only here, so an AddGem started before this point counts from
        // the earlier total.
        _currentGem = end;
	}

    public void OnGetMoreGemPressed()
    {
        UnityEventManager.TriggerIntEvent("PageScroll", 0);
        UIShopScroll.Instance.ScrollGem();
    }
}
