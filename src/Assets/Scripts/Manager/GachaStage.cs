/*
 * Drives the chest-opening screen. Show activates the content and canvas, then calls Reload, which
 * builds a queue of reward steps from the current user's pending rewards: gold first, then gem,
 * then one step per creature. Each OpenGacha call takes the front step and starts a LeanTween
 * flight of one of the reward coin meshes, which begins from the pose of mshRewardCoins[3]. When a
 * flight ends, the result panel is filled and counted up and the remaining-count label pulses.
 * RunReload then sets the state back to Ready, or to Closed and opens GachaPopup with the
 * collected creatures once the queue is empty. _gstate gates taps, and the stored tween handles
 * let a background tap act on the running flight.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine.Rendering;

public class GachaStage : SceneSingleton<GachaStage> {
    [Header("[ Gacha ]")]
    public GameObject goContent;
    public GameObject goGachaCanvas;
    public Canvas cGachaCanvas;

    [Header("[ UI Chest ]")]
    public UIChest chestButton;

    [Header("[ Coin Path and Coin Object ]")]
    public CoinPath[]                    rewardPaths;
    public MeshRenderer[]                mshRewardCoins;

    [Header("[ Reward Result ]")]
    public TextMeshProUGUI                 getCount;
    public TextMeshProUGUI                 txtCreatureName;
    public TextMeshProUGUI                 txtDesc;
    public TextMeshProUGUI                 upgradeCount;
    public GameObject goUpgradeBase;
    public Image                           activeProgress;
    public GameObject goGold;
    public GameObject goGem;
    public GameObject goLevelUp;
    public GameObject goLevelUp_normal;
    public Animator   levelUpAnimator;
    public GameObject goProgress;

    [Header("[ Chest Remaining ]")]
    public TextMeshProUGUI    getCoin;
    public TextMeshProUGUI    txtRemainging;

    /// <summary>
    /// Ready between steps, Running while a coin flight plays, Closed after the last step; written
    /// by Reload, the Run* methods and RunReload.
    /// </summary>
    private GachaState _gstate;
    /// <summary>
    /// Creatures drawn while opening this chest, in opening order; handed to GachaPopup when the
    /// queue empties and cleared by Reload.
    /// </summary>
    private List<GachaCreature> _creatures  = new List<GachaCreature>();
    /// <summary>
    /// Queue of pending steps: OpenGacha reads and removes index 0, and NextResult only peeks at
    /// it.
    /// </summary>
    private List<GachaResult>   _gachaSteps = new List<GachaResult>();

    /// <summary>
    /// Object and tween handles of the latest flight, read by OBackgroundPressed; each new flight
    /// overwrites them and nothing clears them.
    /// </summary>
    private GameObject _objTweening = null;
    private LTDescr    _playSpline  = null;
    private LTDescr    _playRotate  = null;
    private LTDescr    _playScale   = null;

    /// <summary>
    /// The lobby is hidden even when no instance exists, in which case nothing else happens;
    /// otherwise the background switches and Reload rebuilds the step queue from the current user.
    /// </summary>
    public static void Show(string chestName) {
        LobbyStage.Hide();
        if (SceneSingleton<GachaStage>._instance != null) {
            
            UnityEventManager.TriggerStringEvent("ChangeBackground", "gacha");
            
            SceneSingleton<GachaStage>._instance.goContent.SetActive(true);
            SceneSingleton<GachaStage>._instance.goGachaCanvas.SetActive(true);

            SceneSingleton<GachaStage>._instance.Reload(chestName);
        }
    }

    /// <summary>
    /// The background switch to the current PvE map and the lobby music restart happen whether or
    /// not an instance exists.
    /// </summary>
    public static void Hide() {
        if (SceneSingleton<GachaStage>._instance != null) {
            SceneSingleton<GachaStage>._instance.goContent.SetActive(false);
            SceneSingleton<GachaStage>._instance.goGachaCanvas.SetActive(false);
            UITopCurrency.Reload();
        }

        UnityEventManager.TriggerStringEvent("ChangeBackground", PvEMapData.Current.map);
        Singleton<AudioManager>.Instance.PlayBackgroundMusic(Singleton<AudioManager>.Instance.bgm_lobby, 0.1f, 1f);

        LobbyStage.Show();

        // The upgrade tutorial popup is reloaded only when the user is on PvE stage 10 and holds
        // at least 200 gold.
        if (AccountManager.CurrentUser.PvEStageNo == 10
            && AccountManager.CurrentUser.CurrentGold >= 200) {

            FTUEPopup.ReloadOnUpgrade();
        }
    }

    /// <summary>
    /// Reads _instance without a null check, so a GachaStage must exist when this is queried.
    /// </summary>
    public static bool IsOpen {
        get { return SceneSingleton<GachaStage>._instance.goContent.activeInHierarchy; }
    }

    /// <summary>
    /// When the canvas is narrower than the scaler's reference aspect, for example 1080x2340 (0.46)
    /// against 1080x1920 (0.56), the scaler matches width and the upgrade panel is enlarged 1.3
    /// times.
    /// </summary>
    protected override void OnInit() {
        CanvasScaler scale = cGachaCanvas.GetComponent<CanvasScaler>();

        if (cGachaCanvas.pixelRect.width / cGachaCanvas.pixelRect.height < scale.referenceResolution.x / scale.referenceResolution.y) {
            scale.matchWidthOrHeight = 0.0f;

            Debug.Log("Resolution: " + cGachaCanvas.pixelRect.width + ", " + cGachaCanvas.pixelRect.height);
            goUpgradeBase.transform.localScale = Vector3.one * 1.3f;
        }
    }

    /// <summary>
    /// Step order example: pending gold 50, gem 0 and two creatures give [Gold, Creature,
    /// Creature]; the gem step is skipped because only positive amounts add a step.
    /// </summary>
    public void Reload(string chestName) {
        _gstate = GachaState.Ready;

        txtRemainging.text = LocalizationData.Get("MSG_GACHA_TAP_TO_OPEN");

        ResetGachaBox();
        _creatures.Clear();

        chestButton.InitChest(chestName);
        Singleton<AudioManager>.Instance.PlayBackgroundMusic(Singleton<AudioManager>.Instance.bgm_gacha, 0.1f, 1f);

        _gachaSteps.Clear();
        if (AccountManager.CurrentUser.openGachaGold > 0) _gachaSteps.Add(GachaResult.Gold);
        if (AccountManager.CurrentUser.openGachaGem > 0) _gachaSteps.Add(GachaResult.Gem);
        for (int i = 0; i < AccountManager.CurrentUser.openGachaCreatures.Count; i++) {
            _gachaSteps.Add(GachaResult.Creature);
        }
    }

    /// <summary>
    /// Hides every reward coin mesh, including the one at index 3 whose pose each flight copies,
    /// and the result panel.
    /// </summary>
    public void ResetGachaBox() {
        for (int i = 0; i < mshRewardCoins.Length; i++)
            mshRewardCoins[i].gameObject.SetActive(false);

        goUpgradeBase.SetActive(false);
    }

    public void OnBackPressed() {
        BasePopup<GachaPopup>.Close();
    }

    public bool AvailableGacha() {
        if( _gstate == GachaState.Ready ) {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns false and plays nothing on an empty queue; it does not check _gstate, which callers
    /// read through AvailableGacha. The step is removed right after its animation starts, so the
    /// remaining counts shown in the completion callbacks already exclude it.
    /// </summary>
    public bool OpenGacha() {
        if( _gachaSteps.Count == 0 ) return false;

        Singleton<AudioManager>.Instance.OpenChestAudio();
        if (_gachaSteps[0] == GachaResult.Creature) {
            RunOpenCreature();
        }
        else if (_gachaSteps[0] == GachaResult.Gold) {
            RunOpenCoin();
        }
        else if (_gachaSteps[0] == GachaResult.Gem) {
            RunOpenGem();
        }
        
        _gachaSteps.RemoveAt(0);

        return true;
    }

    /// <summary>
    /// Peeks at the next step without removing it, giving None when the queue is empty.
    /// </summary>
    public GachaResult NextResult {
        get {
            if (_gachaSteps.Count == 0) return GachaResult.None;
            return _gachaSteps[0];
        }
    }

    public GachaState CurrentState {
        get { return _gstate; }
    }

    /// <summary>
    /// Acts only while a flight is Running and its object is still tweening; each stored tween that
    /// is set gets setTime(0.0f).
    /// </summary>
    public void OBackgroundPressed() {
        Debug.Log("OBackgroundPressed!");

        if (_gstate == GachaState.Running) {
            if( (_objTweening != null) && LeanTween.isTweening(_objTweening) ) {
                if( _playSpline != null ) _playSpline.setTime(0.0f);
                if( _playRotate != null ) _playRotate.setTime(0.0f);
                if( _playScale != null ) _playScale.setTime(0.0f);
            }
        }
    }

    /// <summary>
    /// Animates the card bar one card at a time for getCount steps: each step stretches goProgress,
    /// raises the fill by 1/costCard and, on completion, bumps the shown count. Example: costCard
    /// 10, totalCount 4 and getCount 3 give an increment of 0.1 and animIncrement min(1/3, 0.1) =
    /// 0.1, so steps start at 0, 0.1 and 0.2 s and the label reads 5/10, 6/10, then 7/10.
    /// </summary>
    void CountCreatureRewards(GachaCreature gCreature, int costCard, int costGold) {

        float fillEnd = gCreature.getCount;
        float fillIncrement = 1.0f;
        float fillStart = 0.0f;

        Debug.LogFormat("START CountCreature: actuveProgress={0}, ownedCreatures={1}, upgradeCost={2} (GetCount = {3}, ResultCount = {4})", 
            activeProgress.fillAmount,
            gCreature.totalCount,
            costCard,
            gCreature.getCount,
            gCreature.CurrentCount);

        // The fill continues from the bar's current fillAmount, which RunCreatureFlying set,
        // unless the creature has no counted cards, when it restarts at zero.
        if (gCreature.totalCount == 0) {
            fillStart = 0f;
        } else {
            fillStart += activeProgress.fillAmount;
        }

        float increment = 1.0f / costCard;
        var animIncrement = Mathf.Min(fillIncrement / fillEnd, 0.1f);

        var animationStart = 0.0f;
        float displayCount = gCreature.totalCount;
        // A getCount of zero runs no steps, leaving the bar and label as RunCreatureFlying set
        // them.
        for( var i = 0; i < fillEnd; i++ ) {
            LeanTween.scaleX( goProgress, 1.1f, animIncrement / 4.0f).setDelay( animationStart );
            fillStart += increment;
            activeProgress.DOFillAmount(fillStart, animIncrement).SetDelay(animationStart).OnComplete(() => {
            	displayCount += 1f;

                upgradeCount.text = string.Format("{0}/{1}", displayCount, costCard);
            	LeanTween.scaleX( goProgress, 1f, animIncrement / 4.0f);
            	// Once the shown count reaches costCard the bar switches to the active sprite and
            	// the level-up mark; the animator, if active, jumps only when gold is above
            	// costGold and otherwise idles.
            	if (displayCount >= costCard)
            	{
            		goLevelUp.SetActive(true);
                	goLevelUp_normal.SetActive(false);
                    activeProgress.overrideSprite = Resources.Load<Image>("Prefabs/Sprites/UI/bar_upgrade_active").sprite;

                    if (AccountManager.CurrentUser.CurrentGold > costGold) {
                        if( levelUpAnimator.gameObject.activeInHierarchy )
                            levelUpAnimator.Play("Jump");
                    } else {
                        if( levelUpAnimator.gameObject.activeInHierarchy )
                            levelUpAnimator.Play("Idle");
                    }
            	}
            });
            animationStart += animIncrement;
        }
    }

    /// <summary>
    /// Counts a currency label up in at most 10 steps spread over 0.5 s. Example: owned 1000 and
    /// reward 250 give 10 steps of 25, 0.05 s apart, moving the label from 750 to 1,000. A reward
    /// of zero or less still runs one step with no change.
    /// </summary>
    void CountCurrencyRewards(int currencyOwned, int currencyReward) {
        var nRewardCounter = Mathf.Clamp(currencyReward, 1, 10);
        var animationDelay = 0.5f;
        var animIncrement = animationDelay / nRewardCounter;
        float displayIncrement = (float)currencyReward / nRewardCounter;
        var animationStart = 0.0f;


        // Starts from currencyOwned minus the reward, so the last step lands on currencyOwned.
        var displayCount = (float)(currencyOwned - currencyReward);
        upgradeCount.text = displayCount.ToString();
        for( var i = 0; i < nRewardCounter; i++ ) {
            LeanTween.scaleX(goProgress, 1.1f, animIncrement / 4.0f).setDelay(animationStart).setOnComplete( ()=> {
                displayCount += displayIncrement;
                upgradeCount.text = string.Format("{0:#,0}", (int)displayCount);
            	LeanTween.scaleX( goProgress, 1f, animIncrement / 4.0f);
            });

            animationStart += animIncrement;
        }
    }

    /// <summary>
    /// After 0.1 s, a Closed state hides the coins, clears the remaining label and opens GachaPopup
    /// with this chest's creatures; a Ready state lets the next tap open another step.
    /// </summary>
    IEnumerator RunReload(string creatureName) {
        _gstate = GachaState.Ready;

        if (_gachaSteps.Count == 0) _gstate = GachaState.Closed;

        yield return new WaitForSeconds(0.1f);

        if( _gstate == GachaState.Closed ) {
            ResetGachaBox();
            txtRemainging.text = string.Empty;

            GachaPopup.Open(_creatures, null);
        }
    }

    void RunOpenCreature() {
        Debug.Log("RunOpenCreature");

        // Each creature step draws one pending creature from the user and records it for the final
        // popup.
        var gCreature = AccountManager.CurrentUser.GetRandomOpenGachaCreature();
        _creatures.Add(gCreature);

        // The random-coin materials are shown during the flight; the creature's own coin materials
        // are swapped in by RunCreatureFlying after it lands.
        MeshRenderer resultMesh = Resources.Load<MeshRenderer>(gCreature.cData.coin);
        MeshRenderer resultMeshRandomCoin = Resources.Load<MeshRenderer>(gCreature.cData.RandomCoin);

        mshRewardCoins[0].materials = resultMeshRandomCoin.sharedMaterials;
        mshRewardCoins[0].gameObject.SetActive(true);
        mshRewardCoins[0].transform.localPosition = mshRewardCoins[3].transform.localPosition;
        mshRewardCoins[0].transform.localRotation = mshRewardCoins[3].transform.localRotation;
        mshRewardCoins[0].transform.localScale = mshRewardCoins[3].transform.localScale;

        int costCard = UpgradeData.GetNextCostCard(gCreature.level);
        int costGold = UpgradeData.GetNextCostCard(gCreature.level);
        

        // Starting bar fraction: 4 cards against a cost of 10 gives 0.4; values of 1 or more are
        // capped when shown.
        float fillStart = (float)gCreature.totalCount / costCard;

        Debug.LogFormat("RunOpenCreture: fillStart={0}, ownedCreatures={1}, upgradeCost={2} (GetCount = {3}, ResultCount = {4})", 
            fillStart,
            gCreature.totalCount,
            costCard,
            gCreature.getCount,
            gCreature.CurrentCount);

        //
        // New creature !!
        //
        UserCreature uCreature = null;
        string creatureName = gCreature.name;
        // uCreature stays null for an empty name, which skips the new-creature popup.
        if (string.IsNullOrEmpty(creatureName) == false) {
            uCreature = AccountManager.CurrentUser.GetCreature(creatureName);
        }

        _gstate = GachaState.Running;
        _objTweening = mshRewardCoins[0].gameObject;
        _playSpline = LeanTween.moveSpline(mshRewardCoins[0].gameObject, rewardPaths[0].GetVectors(), 0.5f).setEaseOutQuad();
        _playScale = LeanTween.scale(mshRewardCoins[0].gameObject, Vector3.one * 2.0f, 0.5f);
        // The 1890-degree spin runs 0.6 s, longer than the 0.5 s spline and scale, so the
        // completion fires after the coin settles. The creature counts as new at level 1 when its
        // owned count equals the cards just received; an open NewCreaturePopup is closed and a new
        // one opened, and the result panel waits for its callback.
        _playRotate = LeanTween.rotateAroundLocal(mshRewardCoins[0].gameObject, Vector3.forward, 1080.0f + 810.0f, 0.6f).setEaseOutQuad().setOnComplete(() => {
            if (uCreature != null && uCreature.level == 1 && uCreature.count == gCreature.getCount) { // New creature mark
                if (BasePopup<NewCreaturePopup>.IsOpen) {
                    BasePopup<NewCreaturePopup>.Close();
                }

                NewCreaturePopup.Open(creatureName, () => {
                    RunCreatureFlying(gCreature, resultMesh, costCard, costGold, fillStart);
                });
            } else {
                RunCreatureFlying(gCreature, resultMesh, costCard, costGold, fillStart);
            }
        });
    }

    /// <summary>
    /// Swaps in the creature's coin materials and fills the result panel; a negative costCard shows
    /// the max label instead of a number.
    /// </summary>
    void RunCreatureFlying(GachaCreature gCreature, MeshRenderer resultMesh, int costCard, int costGold, float fillStart) {
        mshRewardCoins[0].materials = resultMesh.sharedMaterials;
        getCount.text = string.Format("x{0}", gCreature.getCount);

        goGold.SetActive(false);
        goGem.SetActive(false);
        goUpgradeBase.SetActive(true);
        txtDesc.text = string.Format("{0} {1}", LocalizationData.Get("LABEL_LEVEL"), gCreature.level);
        txtCreatureName.text = string.Format("{0}", gCreature.title);
        upgradeCount.text = string.Format("{0}/{1}", gCreature.totalCount, costCard >= 0 ? costCard.ToString() : LocalizationData.Get("LABEL_MAX"));

        activeProgress.gameObject.SetActive(true);
        activeProgress.fillAmount = 0;

        // Below level 13 the bar shows progress and counts up, and the two branches differ only in
        // sprite and level-up marks; at 13 or above the label shows CurrentCount in coloured text
        // over a full bar with no count-up.
        if (gCreature.level < 13) {
            activeProgress.fillAmount = (fillStart >= 1.0f) ? 1.0f : fillStart;

            if (gCreature.totalCount < costCard) {
                goLevelUp.SetActive(false);
                goLevelUp_normal.SetActive(true);

                activeProgress.overrideSprite = Resources.Load<Image>("Prefabs/Sprites/UI/bar_upgrade_base").sprite;

                CountCreatureRewards(gCreature, costCard, costGold);
            } else {
                goLevelUp.SetActive(true);
                goLevelUp_normal.SetActive(false);

                activeProgress.overrideSprite = Resources.Load<Image>("Prefabs/Sprites/UI/bar_upgrade_active").sprite;

                CountCreatureRewards(gCreature, costCard, costGold);
            }
        } else {
            upgradeCount.text = string.Format("<color=#29F6FFFF>{0}/{1}</color>", gCreature.CurrentCount, costCard >= 0 ? costCard.ToString() : LocalizationData.Get("LABEL_MAX"));
            activeProgress.fillAmount = 1.0f;
        }

        // After the label pulses (0.1 s up to 1.3x, 0.15 s back), RunReload decides whether
        // another tap is allowed.
        txtRemainging.text = string.Format("x{0} {1}", _gachaSteps.Count, LocalizationData.Get("MSG_GACHA_REMAINING_REWARDS"));
        LeanTween.scale(txtRemainging.gameObject, Vector3.one * 1.3f, 0.1f).setEaseOutQuad().setOnComplete(() => {
            LeanTween.scale(txtRemainging.gameObject, Vector3.one * 1f, 0.15f).setEaseInQuad().setOnComplete(() => {
                StartCoroutine(RunReload(gCreature.name));
            });
        });
    }

    /// <summary>
    /// The gold flight uses coin 1 along rewardPaths[2]; here the completion sits on the 0.6 s
    /// scale tween rather than the rotation.
    /// </summary>
    void RunOpenCoin() {
        Debug.Log("RunOpenCoin");

        mshRewardCoins[1].gameObject.SetActive(true);
        mshRewardCoins[1].transform.localPosition = mshRewardCoins[3].transform.localPosition;
        mshRewardCoins[1].transform.localRotation = mshRewardCoins[3].transform.localRotation;
        mshRewardCoins[1].transform.localScale = mshRewardCoins[3].transform.localScale;

        int nRewardCoin = AccountManager.CurrentUser.openGachaGold;

        _gstate = GachaState.Running;
        _objTweening = mshRewardCoins[1].gameObject;
        _playSpline = LeanTween.moveSpline(mshRewardCoins[1].gameObject, rewardPaths[2].GetVectors(), 0.6f).setEaseOutQuad();
        _playRotate = LeanTween.rotateAroundLocal(mshRewardCoins[1].gameObject, Vector3.forward, 1080.0f + 810.0f, 0.6f).setEaseOutQuad();
        _playScale = LeanTween.scale(mshRewardCoins[1].gameObject, Vector3.one * 2.0f, 0.6f).setOnComplete(() => {
            Debug.LogFormat("++++++++++++++++++++++++++++ Gold Reward: {0}", nRewardCoin);

            getCount.text = string.Format("X{0}", nRewardCoin);

            txtCreatureName.text = LocalizationData.Get("LABEL_GOLD");
            txtDesc.text = LocalizationData.Get("TEXT_CHEST_REWARD_GOLD");
            goGold.SetActive(true);
            goGem.SetActive(false);
            goUpgradeBase.SetActive(true);
            goLevelUp_normal.SetActive(false);
            goLevelUp.SetActive(false);
            activeProgress.gameObject.SetActive(false);
            // Passes the current gold balance, so the count ends on it.
            CountCurrencyRewards(AccountManager.CurrentUser.CurrentGold, nRewardCoin);

            txtRemainging.text = string.Format("x{0} {1}", _gachaSteps.Count, LocalizationData.Get("MSG_GACHA_REMAINING_REWARDS"));
            LeanTween.scale(txtRemainging.gameObject, Vector3.one * 1.3f, 0.1f).setEaseOutQuad().setOnComplete(() => {
                LeanTween.scale(txtRemainging.gameObject, Vector3.one * 1f, 0.15f).setEaseInQuad().setOnComplete(() => {
                    StartCoroutine(RunReload(string.Empty));
                });
            });
        });
    }

    /// <summary>
    /// Same sequence as RunOpenCoin, using coin 2, the same rewardPaths[2] and the gem balance.
    /// </summary>
    void RunOpenGem() {
        Debug.Log("RunOpenGem");

        mshRewardCoins[2].gameObject.SetActive(true);
        mshRewardCoins[2].transform.localPosition = mshRewardCoins[3].transform.localPosition;
        mshRewardCoins[2].transform.localRotation = mshRewardCoins[3].transform.localRotation;
        mshRewardCoins[2].transform.localScale = mshRewardCoins[3].transform.localScale;

        int nRewardCoin = AccountManager.CurrentUser.openGachaGem;

        _gstate = GachaState.Running;
        _objTweening = mshRewardCoins[2].gameObject;
        _playSpline = LeanTween.moveSpline(mshRewardCoins[2].gameObject, rewardPaths[2].GetVectors(), 0.6f).setEaseOutQuad();
        _playRotate = LeanTween.rotateAroundLocal(mshRewardCoins[2].gameObject, Vector3.forward, 1080.0f + 810.0f, 0.6f).setEaseOutQuad();
        _playScale = LeanTween.scale(mshRewardCoins[2].gameObject, Vector3.one * 2.0f, 0.6f).setOnComplete(() => {
            Debug.LogFormat("++++++++++++++++++++++++++++ Gem Reward: {0}", nRewardCoin);

            getCount.text = string.Format("X{0}", nRewardCoin);

            txtCreatureName.text = LocalizationData.Get("LABEL_GEM");
            txtDesc.text = LocalizationData.Get("TEXT_CHEST_REWARD_GEM");
            goGold.SetActive(false);
            goGem.SetActive(true);
            goLevelUp_normal.SetActive(false);
            goLevelUp.SetActive(false);
            goUpgradeBase.SetActive(true);
            activeProgress.gameObject.SetActive(false);
            CountCurrencyRewards(AccountManager.CurrentUser.CurrentGem, nRewardCoin);

            txtRemainging.text = string.Format("x{0} {1}", _gachaSteps.Count, LocalizationData.Get("MSG_GACHA_REMAINING_REWARDS"));
            LeanTween.scale(txtRemainging.gameObject, Vector3.one * 1.3f, 0.1f).setEaseOutQuad().setOnComplete(() => {
                LeanTween.scale(txtRemainging.gameObject, Vector3.one * 1f, 0.15f).setEaseInQuad().setOnComplete(() => {
                    StartCoroutine(RunReload(string.Empty));
                });
            });
        });
    }
}
