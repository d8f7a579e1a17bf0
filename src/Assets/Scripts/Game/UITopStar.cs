/*
 * Shows progress toward a star chest in the top bar and lets the player open it once ten stars are
 * collected. OnInit looks up the ChestData named by gachaName and sets its icon; ReloadStar writes
 * the count and bar, then switches to the full look (Available) or the progress look
 * (UnAvailable). AddStar tweens the bar before calling ReloadStar, and OnGachaPressed uses whether
 * the remaining-count label is visible to pick between the progress popup and opening the chest.
 */
using System.Collections;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using DG.Tweening;


public class UITopStar : SceneSingleton<UITopStar>
{
    [Header("[ Collect]")]
    public Transform tfCollect;
    public Transform tfCollect_chest;
    public Animator animIcon;

    [Header("[ Chest ]")]
    public AnimatedButton gachaButton;
    public Animator gachaAnim;
    public Image iconChest;


    [Header("[ Progress ]")]
    public int capacity;
    public Image progressBar;
    public TextMeshProUGUI gachaRemain;
    public TextMeshProUGUI gachaFull;
    public GameObject barProgress;

    [Header("[ Gacha Type]")]
    public string gachaName;


    ChestData _pveChestData;

    UIGachaButtonState _state;
    bool isEmpty = false;

    int _currentStar = 0;
    static OnChestOpend cbGachaDone;


    protected override void OnInit()
    {
        _pveChestData = ChestData.Get(gachaName);
        Image newChestSprite = CachedResources.Load<Image>(_pveChestData.icon);
        if (newChestSprite != null)
        {
            iconChest.overrideSprite = newChestSprite.sprite;
        }
    }

    /// <summary>
    /// The threshold is the literal 10, e.g. 7 stars shows "7/10" and fill 0.7 and keeps the
    /// progress look.
    /// </summary>
    public void ReloadStar(int nCurrentStar)
    {
        _currentStar = nCurrentStar;

        gachaRemain.text = string.Format("{0}/{1}", nCurrentStar, 10);
        progressBar.fillAmount = (float)nCurrentStar / (float)10;
        if( _currentStar >= 10 ) {
            Available();
        }
        else {
            UnAvailable();
        }
    }

    public void Collect(){
        if( animIcon != null && animIcon.gameObject.activeInHierarchy){
            animIcon.SetTrigger("Bounce");
        }
    }

    /// <summary>
    /// The bar target is the remainder of ten, but any total of ten or more fills it: 7 + 2 gives
    /// 0.9, while 8 + 5 gives unit 3, raised to 10, so fill 1. ReloadStar then runs when the 0.5
    /// second DOTween fill ends.
    /// </summary>
    public void AddStar(int nAddStar)
    {
        _currentStar += nAddStar;
        int unit = _currentStar % 10;
        if( _currentStar >= 10 )
            unit = 10;

        progressBar.DOFillAmount((float)unit/10.0f, 0.5f).OnComplete(()=>{
            ReloadStar(_currentStar);
        });
    }

    private void Available()
    {
        StartCoroutine(RunAvailable());
    }

    /// <summary>
    /// Waits a random 0 to 0.3 seconds with the chest animator off before showing the full label
    /// and chest and hiding the bar, collect icon and remaining label.
    /// </summary>
    IEnumerator RunAvailable(){
        gachaAnim.enabled = false;
        float delay = UnityRandom.Range(0.0f, 0.3f);
        yield return new WaitForSeconds(delay);
        gachaFull.gameObject.SetActive(true);
        iconChest.gameObject.SetActive(true);
        gachaAnim.enabled = true;

        barProgress.SetActive(false);
        tfCollect.gameObject.SetActive(false);
        gachaRemain.gameObject.SetActive(false);
    }

    private void UnAvailable()
    {
        gachaAnim.enabled = false;
        iconChest.gameObject.SetActive(false);
        gachaFull.gameObject.SetActive(false);

        barProgress.SetActive(true);
        tfCollect.gameObject.SetActive(true);
        gachaRemain.gameObject.SetActive(true);
    }

    public void OnGachaPressed()
    {
        // The remaining label is hidden only by RunAvailable, so it stands for "chest not ready
        // yet"; during the random delay a press still opens the progress popup.
        if (gachaRemain.gameObject.activeInHierarchy)
        {
            BasePopup<PVEProgressPopup>.Open();
        }
        else
        {
            BasePopup<LoadingPopup>.Open();
            // The loading popup closes whether or not the open succeeded.
            AccountManager.CurrentUser.OpenPvEStarChest(_pveChestData.name, 
                delegate(bool success) {
                    BasePopup<LoadingPopup>.Close();
                }
            );
        }
    }
}
