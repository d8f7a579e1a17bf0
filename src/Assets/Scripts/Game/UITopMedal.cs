/*
 * Shows the medal count next to a PvP tier icon and animates changes to it. AddMedal counts the
 * label toward the new total and spawns a floating "+n" or "n" label that rises, fades and is
 * destroyed. When the count animation finishes and the account flags a PvP change, the tier icon
 * is swapped with a shrink-and-grow tween. The tier ID stored in PlayerPrefs records the last tier
 * shown, so ReloadMedal shows that stored tier rather than the current one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Stores;
using TMPro;
using DG.Tweening;


public class UITopMedal : SceneSingleton<UITopMedal>
{
    public TextMeshProUGUI userMedal;

    public Transform tfIcon;
    public Animator animIcon;

    int _currentMedal = 0;
    Coroutine _runAmount;



    public void ReloadMedal(int nCurrentMedal)
    {
        _currentMedal = nCurrentMedal;

        Debug.Log("=========================== UI TOP MEDAL.ReloadMedal =================");
        
        // Uses tier ID 0 when nothing has been saved yet; the value is written at the end of
        // RunAmount.
        var saveTierId = PlayerPrefs.GetInt(string.Format("SPROUTS_PREVIOUS_PVP_TIER_ID"), 0);
        var pvpData = PvPData.Get(saveTierId);
        // The icon path points to a SpriteRenderer prefab in Resources, and only its sprite is
        // copied onto the lobby Image.
        SpriteRenderer sprite = Resources.Load<SpriteRenderer>(pvpData.icon);
        LobbyStage.Instance.userMedalTierIcon.sprite = sprite.sprite;

        userMedal.text = string.Format("{0:#,0}", nCurrentMedal);
       
    }

    public void Collect(){
        if( animIcon != null ){
            animIcon.SetTrigger("Bounce");
        }
    }

    public void AddMedal(int nAddMedal)
    {
        if (_runAmount != null)
        {
            StopCoroutine(_runAmount);
        }
        int startMedal = _currentMedal;
        _currentMedal += nAddMedal;
        _runAmount = StartCoroutine(RunAmount(startMedal, _currentMedal, 1f));

        GameObject objChild = Util.AddChild(tfIcon.gameObject, Resources.Load<GameObject>("Prefabs/UI/MedalText"));
        TextMeshProUGUI addMedalText = objChild.GetComponent<TextMeshProUGUI>();

        // Zero falls through to the red branch and is shown as "0" with no sign.
        if (nAddMedal > 0)
        {
            addMedalText.color = new Color32(255, 198, 0, 255);
            addMedalText.text = string.Format("+{0}", nAddMedal);
        }
        else
        {
            addMedalText.color = new Color32(227, 88, 88, 255);
            addMedalText.text = string.Format("{0}", nAddMedal);
        }

        // The label rises 50 units over 1 second, then fades over 1.5 seconds, and is destroyed
        // about 2.5 seconds after being spawned.
        objChild.transform.DOLocalMoveY(50f, 1f).OnComplete(delegate{
            addMedalText.DOFade(0f, 1.5f).OnComplete(() =>{
                Destroy(objChild);
            });
        });
    }

    IEnumerator RunAmount(int start, int end, float duration)
    {
        float diff = (float)(end - start);
        float i = 0.0f;
        float step = 1.0f / duration;

        while (i <= 1.0f)
        {
            i += step * Time.deltaTime;
            var currentDiff = Mathf.Lerp(0.0f, diff, i);
            var currentValue = start + currentDiff;
            userMedal.text = string.Format("{0:#,###}", Mathf.CeilToInt(currentValue));
            yield return new WaitForEndOfFrame();
        }
        // The icon swap waits until the count has finished. animIcon stays disabled while the icon
        // scales to 0 over 0.3 seconds, takes the current tier's sprite, and scales back over 0.5
        // seconds.
        if (AccountManager.CurrentUser.hasChangedPvP)
        {
            Image tierIcon = LobbyStage.Instance.userMedalTierIcon;
            animIcon.enabled = false;

            tierIcon.transform.DOScale(0f, 0.3f).SetEase(Ease.OutQuad).OnComplete(() =>
            {
                SpriteRenderer sprite = Resources.Load<SpriteRenderer>(PvPData.Current.icon);
                tierIcon.sprite = sprite.sprite;
                tierIcon.transform.DOScale(1f, 0.5f).SetEase(Ease.OutBack).OnComplete(() =>
                {
                    animIcon.enabled = true;
                });
            });
            // The flag is cleared and the new tier ID saved right away, before the tween ends, so
            // a later ReloadMedal shows the new tier.
            AccountManager.CurrentUser.hasChangedPvP = false;

            PlayerPrefs.SetInt(string.Format("SPROUTS_PREVIOUS_PVP_TIER_ID"), PvPData.Current.id);
        }
        _currentMedal = end;
    }
}
