/*
 * Presents a creature in a 3D showroom dock, either as an upgrade result or for browsing. With a
 * non-empty change list, ReloadInfo drains the progress bar and counts cards down with RunAmount.
 * When the drain ends, RunChanges pops in each change item and then the XP panel. _bChangePlaying
 * blocks closing until that finishes, and _animationDelay sets the waits. With an empty list the
 * description shows, and browsing walks _unlockedCreatures by _swipeCounter, with ReloadCreature
 * rebuilding the model each time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class UpgradePopup : BasePopup<UpgradePopup>
{
    [Header("[ 3D Creature Dock ]")]
    public GameObject goCreature;
    public GameObject goCreatureFrom;

    [Header("[ Qty & Lv]")]
	public GameObject goStatBacking;
    public GameObject goProgressBase;
    public GameObject goXP;
    public Image activeProgress;
    public Image creature;
    public Animator levelUpAnimator;
    public TextMeshProUGUI count;
    public TextMeshProUGUI level;
    public Image affinity;

    [Header("[ Upgrade Changes ]")]
    public GameObject goChangeDock;

    [Header("[ Description ]")]
    public GameObject goDesc;
    public TextMeshProUGUI descText;
    public TextMeshProUGUI swipeStatus;

    [Header("[ Info ]")]
	public GameObject goBanner;
    public TextMeshProUGUI title;
	public GameObject goSwipe;

	public GameObject goClose;
	public GameObject goNext;
	public GameObject goPrev;

    /// <summary>
    /// Model of the creature on display; destroyed before each rebuild.
    /// </summary>
    GameObject _goModel;
    /// <summary>
    /// Change items spawned by RunChanges; destroyed at the next ReloadInfo.
    /// </summary>
    List<GameObject> _objChanges = new List<GameObject>();
    /// <summary>
    /// Holds the caller's list object itself, so the Clear in OnClose empties the caller's list
    /// too.
    /// </summary>
    List<ChangeItem> _upgradeChanges;
    List<UserCreature> _unlockedCreatures = new List<UserCreature>();

    /// <summary>
    /// Wait before each revealed change; OnTabPressed sets it to 0 to skip the remaining waits.
    /// </summary>
    float _animationDelay = 0.3f;
    bool _bChangePlaying = false;

    Vector2 _dragDelta = Vector2.zero;

    /// <summary>
    /// Zero-based index into _unlockedCreatures of the creature on display.
    /// </summary>
    int _swipeCounter = 0;

    // Public Methods
    public static void Open(UserCreature uCreature, List<ChangeItem> upgradeChanges, OnPopupClose cb = null)
    {
        if (_popup != null)
        {
            _popup.OpenPopup(cb, null);
            if (FTUEPopup.AvailableUpgradeFTUE == true)
                FTUEPopup.Front();
            _popup.ReloadInfo(uCreature, upgradeChanges);
        }
    }

    public static bool Interactable
    {
        // Only false has an effect, cancelling the background button; true is ignored.
        set
        {
            if (_popup == null)
                return;

            if(value == false)
                _popup.goPopupBG.GetComponent<UnAnimatedButton>().Cancel();
        }
    }

    // Private Methods
    void ReloadInfo(UserCreature uCreature, List<ChangeItem> upgradeChanges )
    {        
        // The background switches before the null checks, so an early return still leaves it
        // switched and the old model destroyed.
        UnityEventManager.TriggerStringEvent("ChangeBackground", "showroom");

        if (_goModel != null)
            Destroy(_goModel);

        if (uCreature == null)
            return;
        if (uCreature.cData == null)
            return;

        foreach ( GameObject obj in _objChanges )
            Destroy(obj);

        _objChanges.Clear();

        _upgradeChanges = upgradeChanges;

        var creatureData = uCreature.cData;

        _swipeCounter = 0;
        _unlockedCreatures = AccountManager.CurrentUser.GetUnlockedCreatures();
        // Matches by reference; a creature absent from the unlocked list leaves the index at 0.
        for( int index = 0; index < _unlockedCreatures.Count; index++ )
        {
            if(uCreature == _unlockedCreatures[index])
            {
                _swipeCounter = index;
                break;
            }
        }

        // Upgrade-result mode hides navigation and close, and places the dock lower than browse
        // mode does.
        if (_upgradeChanges.Count > 0)
        {
            goDesc.SetActive(false);
            goStatBacking.SetActive(true);
            goBanner.SetActive(true);

            goXP.SetActive(false);
            goSwipe.SetActive(false);
            goNext.SetActive(false);
            goPrev.SetActive(false);
            goClose.SetActive(false);

            goCreature.transform.localPosition = new Vector3(0, -777, goCreature.transform.localPosition.z);

            SpriteRenderer r = Resources.Load<SpriteRenderer>(creatureData.icon);
            creature.sprite = r.sprite;

            goProgressBase.SetActive(true);

            int start = uCreature.count;
            this.activeProgress.fillAmount = 1.0f;
            // Set before the drain starts, so a tap during the drain shortens the later reveal
            // instead of closing the popup.
            _bChangePlaying = true;
            _animationDelay = 0.3f;
            // This fires after the one-second drain, by which time the ReloadCreature call below
            // has created _goModel. It then overwrites that call's level text with the new level.
            this.activeProgress.DOFillAmount(0.0f, 1.0f).OnComplete(() =>
            {
                StartCoroutine("RunChanges");
                _goModel.GetComponent<Animator>().SetTrigger("Celebration");
                level.text = (uCreature.level + 1).ToString();
            });

            // Card cost looked up for the following level; RunAmount treats 0 or less as maximum
            // level.
            int next = UpgradeData.GetNextCostCard(uCreature.level + 1);
            StartCoroutine(RunAmount(start, 0, next, 1.0f));
        }
        else
        {
            goBanner.SetActive(true);
            goProgressBase.SetActive(false);
            goStatBacking.SetActive(false);
            goXP.SetActive(false);

            goDesc.SetActive(true);

            // Navigation and close appear only for a creature above level 1 or holding cards;
            // goSwipe stays hidden either way.
            if (uCreature.level > 1 || uCreature.count > 0)
            {
                goSwipe.SetActive(false);
                goNext.SetActive(true);
                goPrev.SetActive(true);
                goClose.SetActive(true);
            }
            else
            {
                goSwipe.SetActive(false);
                goNext.SetActive(false);
                goClose.SetActive(false);
                goPrev.SetActive(false);
            }

            goCreature.transform.localPosition = new Vector3(0, -400, goCreature.transform.localPosition.z);
        }

        ReloadCreature(uCreature);
    }

    void ReloadCreature(UserCreature uCreature)
    {
        if (_goModel != null)
            Destroy(_goModel);

        title.text = uCreature.cData.Title;

        descText.text = uCreature.cData.Desc;
        // Reads the level stored in the creature data, not uCreature.level.
        level.text = uCreature.cData.level.ToString();

        Sprite imgType = Configure.DataToSprite(uCreature.cData.type);
        if (imgType != null)
        {
            affinity.overrideSprite = imgType;
        }

        // model
        _goModel = Util.AddChild(goCreature, Resources.Load<GameObject>(uCreature.cData.model));
        _goModel.transform.localPosition = Vector3.zero;

        BoxCollider c = _goModel.GetComponentInChildren<BoxCollider>();
        if (c != null)
        {
            c.enabled = true;
            // The collider is kept on but shrunk to 70 percent of its size.
            c.size *= 0.7f;
        }
        Rotate3D r = _goModel.GetComponentInChildren<Rotate3D>();
        if (r != null)
        {
            r.interactable = true;
        }

        NGUITools.SetChildLayer(_goModel.transform, 0);

        _goModel.GetComponent<Animator>().Play("Idle");

        CreatureShadow shad = _goModel.GetComponent<CreatureShadow>();
        if(shad != null)
        {
            shad.activated = false;
        }

        // Turns the model 28 degrees around the dock's vertical axis.
        _goModel.transform.RotateAround(goCreature.transform.position, Vector3.up, -28);

        // Shows the zero-based index, so the first of five unlocked creatures reads (0/5).
        swipeStatus.text = string.Format("({0}/{1})", _swipeCounter, _unlockedCreatures.Count);
    }

    public void OnTabPressed()
    {
        // While changes are playing, a tap skips the remaining delays instead of closing.
        if (_bChangePlaying == true)
        {
            _animationDelay = 0;
            return;
        }

        ClosePopup();
    }

    protected override void OnClose()
    {
        base.OnClose();
        UnityEventManager.TriggerStringEvent("ChangeBackground", PvEMapData.Current.map);
        // Clears, through the static instance, the same list object that was passed to Open.
        BasePopup<UpgradePopup>._popup._upgradeChanges.Clear();
    }

    IEnumerator RunChanges()
    {
        _bChangePlaying = true;

        Debug.Log("Turning off Desc");
        goDesc.SetActive(false);

        for (int i = 0; i < _upgradeChanges.Count; i++ )
        {
            // Once _animationDelay is 0, the remaining items appear almost at once.
            yield return new WaitForSeconds(_animationDelay);

            GameObject goChange = Util.AddChild(this.goChangeDock, Resources.Load<GameObject>("Prefabs/UI/List/UpgradeChangeItem"));
            UIUpgradeChangeItem change = goChange.GetComponent<UIUpgradeChangeItem>();
            change.SetInfo(_upgradeChanges[i]);
            
            _objChanges.Add(goChange);
            // Each item starts at zero scale and springs to full size over 0.3 seconds.
            _objChanges[_objChanges.Count -1].transform.localScale = Vector3.zero;
            LeanTween.scale(_objChanges[_objChanges.Count - 1], Vector3.one, 0.3f).setEaseOutElastic();
        }

        yield return new WaitForSeconds(_animationDelay);

        goXP.transform.localScale = Vector3.zero;
        goXP.SetActive(true);
        LeanTween.scale(goXP, Vector3.one, 0.3f).setEaseOutElastic();

        // Cleared last, so a tap closes the popup only after the XP panel is shown.
        _bChangePlaying = false;
    }

    IEnumerator RunAmount( int start, int end, int next, float duration )
    {
        // Each frame i grows by deltaTime divided by duration, and the text shows ceil(start +
        // i*diff) over start. With start 10, end 0 and duration 1, i = 0.35 gives 6.5, shown as
        // 7/10.
        float diff = (float)end - (float)start;
        float step = 1.0f / duration;

        float i = 0.0f;
        float startTime = Time.realtimeSinceStartup;

        // i is incremented before the text is set, so on the last pass i exceeds 1; Lerp clamps it
        // and the text lands on end/start.
        while (i <= 1.0f)
        {
            i += step * Time.deltaTime;
            float currentDiff = Mathf.Lerp( 0, diff, i );
            float currentValue = (float)start + currentDiff;
            count.text = string.Format("{0}/{1}", Mathf.CeilToInt(currentValue), start);
            yield return new WaitForEndOfFrame();
        }

        Debug.LogFormat("Duration={0:#.##}", Time.realtimeSinceStartup - startTime);

        yield return new WaitForSeconds( 0.2f );

        // The count then shows end over the next cost, such as 0/20. With no next cost it shows
        // MAX, swaps the bar sprite and refills the bar.
        if (next > 0)
        {
            count.text = string.Format("{0}/{1}", end, next);
        }
        else
        {
            // If at max, swap out the count/quantity text with MAX!
            count.text = "<color=#29F6FFFF>MAX</color>";
            this.activeProgress.overrideSprite = Resources.Load<Image>("Prefabs/Sprites/UI/bar_upgrade_base").sprite;
            this.activeProgress.fillAmount = 1.0f;
        }
    }

    public void OnDragPointerDown( Vector3 vPos )
    {
        _dragDelta = Vector2.zero;
    }

    public void OnDrag( Vector2 vDelta )
    {
        _dragDelta = vDelta;
    }

    /// <summary>
    /// Any non-zero drag moves forward one creature whatever its direction; a press with no drag
    /// does nothing.
    /// </summary>
    public void OnDragPointerUp()
    {
        if (_dragDelta == Vector2.zero)
            return;

        _swipeCounter++;
        // Wraps past the last unlocked creature back to the first.
        if (_swipeCounter >= _unlockedCreatures.Count)
            _swipeCounter = 0;

        ReloadCreature( _unlockedCreatures[_swipeCounter] );
    }

    public void OnNextPressed()
    {
        _swipeCounter++;
        if (_swipeCounter >= _unlockedCreatures.Count)
            _swipeCounter = 0;

        ReloadCreature(_unlockedCreatures[_swipeCounter]);
    }

    public void OnPrevPressed()
    {
        _swipeCounter--;
        // Wraps from the first creature to the last.
        if(_swipeCounter < 0)
            _swipeCounter = _unlockedCreatures.Count - 1;

        ReloadCreature(_unlockedCreatures[_swipeCounter]);
    }
}
