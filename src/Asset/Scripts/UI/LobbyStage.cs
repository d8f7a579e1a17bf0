/*
 * Drives the lobby screen: it fills the top bar, team models, stage and duel buttons and timers
 * from AccountManager.CurrentUser, and hands finished PvP and FTUE steps on to a chain of popups.
 * OnInit subscribes to events, caches localized labels and schedules both Reload and an upload of
 * stored PvP results, and OnClose removes the same subscriptions. Reload redraws the screen and
 * starts RunReloadPvP, whose popup callbacks end in a delayed ReloadFTUE. Update runs every frame
 * for back-button and camera handling, but redraws the heart, starter-pack and daily-spin timers
 * only about every 0.05 seconds. The static ShowLifeRefill and WarningStr flags let other code
 * queue a popup for the next lobby pass, and each is cleared once used.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Analytics;
using TMPro;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

using DG.Tweening;

public class LobbyStage : SceneSingleton<LobbyStage>
{
    [Header("[ Lobby ]")]
    public GameObject goContent;
    public GameObject lobbyCanvas;

    [Header("[ Top Info(Lv, Currency) ]")]
    public GameObject goTopMenu;
    public TextMeshProUGUI userLevel;
    public TextMeshProUGUI userName;
    public Image gaugeLevel;
    public TextMeshProUGUI userGold;
    public TextMeshProUGUI userGem;
    public TextMeshProUGUI userMedal;
    public Image userMedalTierIcon;
    public PageScrollSnap scrollPage;
    public GameObject goSetting;

    [Header("[ Battle ]")]
    public AnimatedButton battleButton;
    public AnimatedButton stageButton;
    public GameObject goBattleDisabled;
    public GameObject fxBattleUnlock;

    [Header("[ Top Info(Exp) ]")]
    public GameObject goExpProgress;
    public Image gaugeExp;
    public TextMeshProUGUI expText;

    [Header("[ Team Creatures ]")]
    public GameObject[] goCreaturePoses;

    [Header("[ PvE ]")]
    public TextMeshProUGUI lifeStatus;
    public TextMeshProUGUI remainingTime;
    public TextMeshProUGUI nextPvEStage;

    [Header("[ PvP ]")]
    public GameObject goQualifyRound;
    public Image qrProgress;
    public TextMeshProUGUI qrStatus;

    [Header("[ Creatures ]")]
    public GameObject goCreatures;

    [Header("[ Medal ]")]
    public GameObject goMedal;

    [Header("[ Gacha Buttons ]")]
    public UIGachaButton[] gachaButtons;
    public GameObject goGachaButtons;

    public GameObject goSlotFTUETip;

    [Header("[ Main Canvas ]")]

    public Canvas mainCanvas;

    [Header("[ Transforms ]")]
    public RectTransform rtGoTop;    //Top
    public RectTransform rtGoMain;   //Stage

    [Header("[ Page Tab ]")]
    public Toggle[] tabMenu;

    [Header("[ Hunt / Duel ]")]
    public GameObject goHunt;
    public GameObject goDuel;

    [Header("[ StarterPack ]")]
    public GameObject goStarterPack;
    public TextMeshProUGUI packageRemain;
    public Image packageIcon;

    [Header("[ DailySpin ]")]
    public GameObject goDailySpin;
    public GameObject goDailySpinActive;
    public GameObject goDailySpinInActive;
    public AnimatedButton dailySpinButton;
    public TextMeshProUGUI dailySpinText;

    /// <summary>
    /// Set elsewhere to ask the next Reload to open the life refill popup; Reload clears it first,
    /// so the popup opens only once per request.
    /// </summary>
    static public bool ShowLifeRefill = false;

    /// <summary>
    /// Unless this is true, Reload resets a leftover PVE play mode to NONE when the lobby is
    /// reached.
    /// </summary>
    private bool bCheckPvE = false;
    /// <summary>
    /// One slot per team position, matched by index to goCreaturePoses; ReloadTeam reuses a slot's
    /// model while the creature's model path is unchanged.
    /// </summary>
    private LobbyCreature[] _goTeamCreatures = new LobbyCreature[3];

    /// <summary>
    /// A pending connection warning that RunReloadPvP shows once and then empties.
    /// </summary>
    static public string WarningStr = string.Empty;

    private string _hourText;
    private string _minText;
    private string _secText;

    /// <summary>
    /// Static entry point that does nothing when no lobby instance exists; otherwise it shows the
    /// lobby objects and then reloads this screen, the team view and the creature list.
    /// </summary>
    public static void Show()
    {
        if (_instance != null)
        {
            _instance.goContent.SetActive(true);
            _instance.lobbyCanvas.SetActive(true);

            _instance.Reload();
            UIMyTeam.Instance.Reload();
            UICreatures.Instance.Reload();
        }
    }

    public static void Hide()
    {
        if (_instance != null)
        {
            _instance.goContent.SetActive(false);
            _instance.lobbyCanvas.SetActive(false);
        }
    }    

    /// <summary>
    /// Reads the instance field directly, so this and UserLevelPos assume a lobby instance already
    /// exists.
    /// </summary>
    public static Canvas MainCanvas
    {
        get { return _instance.mainCanvas; }
    }

    public static Vector3 UserLevelPos
    {
        get { return _instance.userLevel.transform.position; }
    }

    #region Test
    public static void OpenTopMenu()
    {
        if(_instance == null)
        {
            return;
        }

        _instance.goTopMenu.SetActive(true);
        _instance.Reload();
    }
    #endregion
    
    #region MonoBehaviour messages
    /// <summary>
    /// Makes ReloadFTUE run at most once per lobby instance; OnInit clears it.
    /// </summary>
    private bool _ReloadFTUE;

    /// <summary>
    /// Scene start-up: caches localized time and spin labels, clears PvE state and empties the
    /// three team slots before subscribing to packet, page-scroll, scene-load and language events.
    /// </summary>
    protected override void OnInit()
    {
        _hourText = LocalizationData.Get("LABEL_HOUR");
        _minText = LocalizationData.Get("LABEL_MINUTE");
        _secText = LocalizationData.Get("LABEL_SECOND");
        
        _ReloadFTUE = false;

        PvEData.Current = null;        
        Configure.IsGreyScale = false;

        _spinButtonTxt = LocalizationData.Get("BUTTON_SPIN");

        for (int i=0; i<3; i++)
        {
            _goTeamCreatures[i] = null;
        }

        UnityEventManager.StartListeningPacketEvent("OnPacket", OnPacket);
        UnityEventManager.StartListeningIntEvent("PageScrollStart", OnPageScollStart);
        UnityEventManager.StartListeningIntEvent("PageScrollEnd", OnPageScollEnd);
        SceneManager.sceneLoaded += OnSceneWasLoaded;

        Singleton<AudioManager>.Instance.PlayBackgroundMusic(Singleton<AudioManager>.Instance.bgm_lobby, 0.1f, 1f);

        // Reload is called later by name through Invoke instead of directly from OnInit.
        Invoke("Reload", 0.01f);

        // When the canvas is narrower than the scaler's reference aspect, the scaler matches width
        // so nothing is cropped at the sides, e.g. a 0.46 screen ratio against a 0.56 reference.
        CanvasScaler scaler = MainCanvas.GetComponent<CanvasScaler>();
        Rect c = MainCanvas.pixelRect;
        if(c.width / MainCanvas.pixelRect.height < scaler.referenceResolution.x / scaler.referenceResolution.y)
        {
            scaler.matchWidthOrHeight = 0f;
            Debug.Log("Resolution: " + MainCanvas.pixelRect.width + ", " + MainCanvas.pixelRect.height);
        }

        // Reuses an existing IAPManager and restores purchases; otherwise a new GameObject is
        // created to host one.
        if(Singleton<IAPManager>.Initialized) {
            Singleton<IAPManager>.Instance.Restore();
        } else {
            var iapObject = new GameObject();
            iapObject.name = "IAPManager";
            iapObject.AddComponent<IAPManager>();            
        }

        LanguageManager.LanguageChanged += OnLanguageChanged;

        // Started by name, so it must match the RunComitPvPResult coroutine name exactly.
        StartCoroutine("RunComitPvPResult");
    }

    /// <summary>
    /// Removes each subscription made in OnInit; every new listener added there needs a matching
    /// removal here so no handler outlives the lobby.
    /// </summary>
    protected override void OnClose()
    {
        SceneManager.sceneLoaded -= OnSceneWasLoaded;

        UnityEventManager.StopListeningPacketEvent("OnPacket", OnPacket);
        UnityEventManager.StopListeningIntEvent("PageScrollStart", OnPageScollStart);
        UnityEventManager.StopListeningIntEvent("PageScrollEnd", OnPageScollEnd);

        LanguageManager.LanguageChanged -= OnLanguageChanged;
    }

    /// <summary>
    /// Clean memory on scene loaded
    /// </summary>
    private void OnSceneWasLoaded(Scene scene, LoadSceneMode mode)
    {
        // Frees assets left over from the previous scene only when the lobby scene itself is the
        // one loaded.
        if (scene.name.Equals("2.Lobby"))
        {
            Resources.UnloadUnusedAssets();
        }
    }
    #endregion

    /// <summary>
    /// The battle button and its disabled placeholder are toggled as a pair, so exactly one of them
    /// is visible.
    /// </summary>
    public void ShowDuelButton(bool show)
    {
        battleButton.gameObject.SetActive(show);
        goBattleDisabled.SetActive(!show);
    }

    /// <summary>
    /// A system language has been changed.
    /// </summary>
    private void OnLanguageChanged()
    {
        _hourText = LocalizationData.Get("LABEL_HOUR");
        _minText = LocalizationData.Get("LABEL_MINUTE");
        _secText = LocalizationData.Get("LABEL_SECOND");

        _spinButtonTxt = LocalizationData.Get("BUTTON_SPIN");

        // Repeats the stage-label logic from Reload so the button text changes language without a
        // full reload.
        if (AccountManager.CurrentUser.PvEStageNo == PvEData.PVE_MAX_STAGE)
        {
            nextPvEStage.text = LocalizationData.Get("BUTTON_STAGE_COMING_SOON");
            stageButton.interactable = false;
        }
        else
        {
            string stage = LocalizationData.Get("BUTTON_STAGE");
            nextPvEStage.text = $"{stage} {AccountManager.CurrentUser.PvEStageNo + 1}";
        }

        UIMyTeam.Instance.Reload();
        UIQuests.Instance.Reload();
    }

    #region Overriden methods
    /// <summary>
    /// Rebuilds the lobby from the current user: top bar values, medal tier icon, stage button,
    /// team models, FTUE tips, the qualify-round banner, starter pack and daily spin. Reload can
    /// run many times, so each branch sets visibility both ways, except the starter pack, which
    /// Update hides once it expires.
    /// </summary>
    public override void Reload()
    {
        userName.text = AccountManager.CurrentUser.UserName;
        int userLev = AccountManager.CurrentUser.CurrentLv;
        userLevel.text = string.Format("{0}", userLev);
        gaugeExp.fillAmount = ExpData.GetProgress(userLev, AccountManager.CurrentUser.CurrentExp);
        // Reads ExpData.LastCurrent and LastTotalCurrent straight after GetProgress, so the text
        // uses the values that call leaves behind.
        expText.text = string.Format("{0}/{1}", ExpData.LastCurrent, ExpData.LastTotalCurrent);

        int nStageNo = AccountManager.CurrentUser.PvEStageNo;

        userGold.text = string.Format("{0:#,0}", AccountManager.CurrentUser.CurrentGold);
        userGem.text = string.Format("{0:#,0}", AccountManager.CurrentUser.CurrentGem);

        // The icon shows the tier stored before the latest PvP result, with tier id 0 when nothing
        // is stored yet.
        int previous_pvp_tier_id = PlayerPrefs.GetInt("SPROUTS_PREVIOUS_PVP_TIER_ID", 0);
        PvPData currentPvPData = PvPData.Get(previous_pvp_tier_id);

        SpriteRenderer previous_tier_icon = Resources.Load<SpriteRenderer>(currentPvPData.icon);
        userMedalTierIcon.sprite = previous_tier_icon.sprite;

        // Medals not yet collected are subtracted so the count grows when UICollectPvP.Collect
        // runs, e.g. 120 medals with 20 pending shows 100.
        int medal = AccountManager.CurrentUser.CurrentMedal - UICollectPvP.AddMedals;
        userMedal.text = string.Format("{0:#,0}", medal);

        // On loading ScrollView, reload new chests too!
        AccountManager.CurrentUser.ReloadChestSlots();

        // At the last PvE stage the button reads coming soon and is disabled; otherwise it names
        // the next stage, e.g. stage 7 done reads "Stage 8".
        if (nStageNo == PvEData.PVE_MAX_STAGE)
        {
            nextPvEStage.text = LocalizationData.Get("BUTTON_STAGE_COMING_SOON");
            stageButton.interactable = false;
        }
        else
        {
            string stage = LocalizationData.Get("BUTTON_STAGE");
            nextPvEStage.text = $"{stage} {nStageNo + 1}";
        }

        ReloadTeam();

        if(!AccountManager.CurrentUser.CompletedFTUEUnlockDuel)
        {
            goMedal.SetActive(false);
            goSlotFTUETip.SetActive(true);
        }
        else
        {
            goMedal.SetActive(true);
            goSlotFTUETip.SetActive(false);
        }

        // While the qualify round is available, the duel button waits for the duel-unlock FTUE,
        // and progress shows part index out of 5, e.g. part 3 fills the gauge to 0.6 with "3/5".
        if(QualifyRound.IsAvailable) {
            if(AccountManager.CurrentUser.CompletedFTUEUnlockDuel) {
                ShowDuelButton(true);
                if (AccountManager.CurrentUser.QualifyRoundPlayed)
                {
                    goQualifyRound.SetActive(true);
                    qrProgress.fillAmount = (float)QualifyRound.Current.partIndex / 5;
                    qrStatus.text = string.Format("{0}/{1}", QualifyRound.Current.partIndex, 5);
                }
                if(QualifyRound.Current.partIndex == 0) {
                    Analytics.CustomEvent("funnel", new Dictionary<string, object> {{ "funnel_step", "ftue_complete" }});
                }
            } else {
                goQualifyRound.SetActive(false);
                ShowDuelButton(false);
            }

            // Started by name so the popup chain runs after this frame's layout.
            StartCoroutine("RunReloadPvP");
        }
        else
        {
            ShowDuelButton(true);
            // First lobby visit after the qualify round ends: the banner shows 5/5, slides off to
            // local x 1500 after a 1.5 s delay, and only then starts RunReloadPvP.
            if(!AccountManager.CurrentUser.QualifyRoundCompleted)
            {
                // Offline, the user is placed in tier 1 and that tier is saved locally.
                if(!CheckInternet.IsOnline)
                {
                    AccountManager.CurrentUser.PvpTier = 1;
                    AccountManager.CurrentUser.PvpTierName = "pvp_tier_1";
                    AccountManager.CurrentUser.SavePvPTier();                    
                    AccountManager.CurrentUser.ReloadPvP();
                }

                goQualifyRound.SetActive(true);
                qrProgress.fillAmount = 1;
                qrStatus.text = string.Format("{0}/{1}", 5, 5);

                LeanTween.moveLocalX(goQualifyRound, 1500, 1.5f).setDelay(1.5f).setEaseOutQuart().setOnComplete(()=> {
                    goQualifyRound.SetActive(false);
                    StartCoroutine("RunReloadPvP");
                });

                // Set right away, before the tween ends, so a later Reload takes the plain branch
                // below.
                AccountManager.CurrentUser.QualifyRoundCompleted = true;
            }
            else
            {
                goQualifyRound.SetActive(false);
                StartCoroutine("RunReloadPvP");
            }
        }

        if (!bCheckPvE && PlayManager.CurrentMode == PLAY_TYPE.PVE)
        {
            PlayManager.CurrentMode = PLAY_TYPE.NONE;
        }

        //starter pack
        PackageData.Reload();
        if(PackageData.Current != null && nStageNo >= 15)
        {
            goStarterPack.SetActive(true);
        }

        Singleton<InitBackground>.Instance.Reload();

        if (ShowLifeRefill) {
            ShowLifeRefill = false;
            LifeRefillPopup.Open();
        }

        // Daily spin is shown from stage 16 on and only while the user's DailySpinOn flag is set.
        if(AccountManager.CurrentUser.DailySpinOn && nStageNo >= 16)
        {
            goDailySpin.SetActive(true);
        }
        else
        {
            goDailySpin.SetActive(false);
        }
    }

    /// <summary>
    /// Runs after the frame ends and picks the popup chain for returning to the lobby. After a tier
    /// change with a positive tier, the arena FTUE popup runs first, then the new-tier popup if
    /// medals are pending, then the new-creature popup, and each route ends by collecting rewards
    /// and calling ReloadFTUE.
    /// </summary>
    IEnumerator RunReloadPvP() {
        yield return new WaitForEndOfFrame();

        int currentStageNo = AccountManager.CurrentUser.PvEStageNo;

        if (AccountManager.CurrentUser.hasChangedPvP && AccountManager.CurrentUser.PvpTier > 0)
        {
            FTUEPopup.ReloadOnArena();
            // The greeting popup is closed only when the arena FTUE popup really opened.
            bool opened = FTUEPopup.Open(FTUEStepGroup.Arena, (success) => 
            {
                if (UICollectPvP.AddMedals > 0)
                {
                    OpenNewPVPTier(()=>
                    {
                        LobbyNewCreaturePopup.Open(() => {
                            // ReloadFTUE is invoked by name after 0.1 s so it runs after the
                            // collect calls in this callback.
                            UICollectPvP.Collect(); UICollectStar.Collect(); Invoke("ReloadFTUE", 0.1f);
                        });
                    });
                }
                else {
                    LobbyNewCreaturePopup.Open(() => {
                        UICollectPvP.Collect(); UICollectStar.Collect(); Invoke("ReloadFTUE", 0.1f);
                    });
                }                    
            });
            if (opened) {
                GreetingPopup.Close();
            }
        }
        else
        {
            UICollectPvP.Collect();            
            LobbyNewCreaturePopup.Open(() => {
                // At stages 6, 8 and 15 the pending stars are dropped before collecting, so no
                // star reward is shown there.
                if (currentStageNo == 6 || currentStageNo == 8 || currentStageNo == 15) { UICollectStar.AddStars = 0; }
                UICollectStar.Collect(); Invoke("ReloadFTUE", 0.1f);
            });
        }

        // Shows a queued connection warning once and clears it so the next reload does not show it
        // again.
        if(!string.IsNullOrEmpty(WarningStr))
        {
            WarningPopup.Open("ERROR_TITLE_CONNECTION", WarningStr);
            WarningStr = string.Empty;
        }
    }

    private void OpenNewPVPTier(OnPopupClose callback)
    {
        StartCoroutine(RunNewPVPTier(callback));
    }

    /// <summary>
    /// Waits 1.5 s so the new-tier popup opens after the earlier popups.
    /// </summary>
    IEnumerator RunNewPVPTier(OnPopupClose callback)
    {
        yield return new WaitForSeconds(1.5f);
        NewArenaPopup.OpenNew(callback);
    }

    /// <summary>
    /// Uploads PvP results stored while offline, one request per second, and keeps in the stored
    /// list only those whose reply did not report errno 0. A result whose reply has not come back
    /// by the end of the loop is also kept, and the list is saved either way.
    /// </summary>
    IEnumerator RunComitPvPResult() {
        yield return new WaitForSeconds(0.1f);

        if(CheckInternet.IsOnline) {
            PvPResults uncommited = AccountManager.CurrentUser.UnCommitedPvPResults;
            if(uncommited.List.Count > 0) {
                var failList = new List<PvPResult>();
                var committedList = new List<PvPResult>();

                for(int i = 0; i < uncommited.List.Count; ++i) {
                    var result = uncommited.List[i];

                    ApiSender.Instance.P_USER_FINISH_PVP_STAGE(result.win, true, result.getDiamond, result.getStar, result.getMedal, (JSONObject recv) => {
                        if((int) recv["errno"].n == 0) {
                            committedList.Add(result);
                        }
                    });

                    // Spaces the requests one second apart, which also gives each reply time to
                    // reach committedList before the filter below.
                    yield return new WaitForSeconds(1);
                }

                // Filters by reference, so a result counts as committed only if its own callback
                // added that same object.
                for(int i = 0; i < uncommited.List.Count; ++i) {
                    if(!committedList.Contains(uncommited.List[i])) {
                        failList.Add(uncommited.List[i]);
                    }
                }

                uncommited.List = failList;
                AccountManager.CurrentUser.SavePvPResults();
            }
        }
    }

    /// <summary>
    /// Sibling index 2 draws the top menu above the lobby content while the exp animation runs, and
    /// SetBackTopMenu puts it back at index 1.
    /// </summary>
    public void SetFrontTopMenu()
    {
        goTopMenu.transform.SetSiblingIndex(2);
    }

    public void SetBackTopMenu()
    {
        goTopMenu.transform.SetSiblingIndex(1);
    }

    /// <summary>
    /// Adds one exp point and animates it: the gauge tweens to the progress for exp + 1 and is then
    /// set to the saved value. The name label is hidden behind the exp bar until EndRunExp.
    /// </summary>
    public void RunExp()
    {
        goExpProgress.SetActive(true);
        userName.gameObject.SetActive(false);

        SetFrontTopMenu();

        float total = ExpData.GetProgress(AccountManager.CurrentUser.CurrentLv, AccountManager.CurrentUser.CurrentExp+1);
        expText.text = string.Format("{0}/{1}", ExpData.LastCurrent, ExpData.LastTotalCurrent);
        
        bool bLevUp = false;
        // If the point fills the bar, e.g. 99/100 becoming 100/100, the level goes up before the
        // new exp is saved.
        if(ExpData.LastCurrent == ExpData.LastTotalCurrent)
        {
            AccountManager.CurrentUser.CurrentLv++;
            bLevUp = true;
        }
        AccountManager.CurrentUser.CurrentExp++;
        AccountManager.CurrentUser.SaveExp();
        
        // After the 0.5 s fill the gauge is read again for the saved level and exp, so after a
        // level-up it shows the new level's progress.
        gaugeExp.DOFillAmount(total, 0.5f).OnComplete(() =>
        {
            float level = ExpData.GetProgress(AccountManager.CurrentUser.CurrentLv, AccountManager.CurrentUser.CurrentExp);
            gaugeExp.fillAmount = level;
            expText.text = string.Format("{0}/{1}", ExpData.LastCurrent, ExpData.LastTotalCurrent);

            if (bLevUp)
            {
                LevelUpPopup.Open("item_gacha_medium");
                EndRunExp();
            }
        });

        // A zero-length scale tween with a 2 s delay serves as a timer that ends the exp display
        // even without a level-up.
        goExpProgress.transform.DOScale(Vector3.one, 0).SetDelay(2).OnComplete(() =>
        {
            EndRunExp();
        });
    }

    /// <summary>
    /// Called both on level-up and by the 2 s timer; the active check lets the second call only
    /// restore the name label.
    /// </summary>
    public void EndRunExp()
    {
        if (goExpProgress.activeInHierarchy)
        {
            SetBackTopMenu();
            goExpProgress.SetActive(false);
        }
        userName.gameObject.SetActive(true);
    }

    /// <summary>
    /// Loads the given creature's level-1 model under the pose at nPos and records it in team slot
    /// 0.
    /// </summary>
    public void AddFTUETeam(string creatureName, int nPos)
    {
        // Make a team
        CreatureData cData = CreatureData.Get(creatureName, 1);
        GameObject goCreature = Util.AddChild(goCreaturePoses[nPos], Resources.Load<GameObject>(cData.model));
        _goTeamCreatures[0] = new LobbyCreature(cData.model, goCreature);
    }

    /// <summary>
    /// Keeps the three pose slots in step with the user's team: extra slots are destroyed, a
    /// changed model is replaced, an empty slot is filled, and a slot whose creature has no data is
    /// left as it is.
    /// </summary>
    private void ReloadTeam()
    {        
        List<UserCreature> teams = AccountManager.CurrentUser.GetTeams();
        
        for (int i = 0; i < 3; i++)
        {
            if (i >= teams.Count) {
                if(_goTeamCreatures[i] != null)
                {
                    Destroy(_goTeamCreatures[i].goCreature);
                    _goTeamCreatures[i] = null;
                }
            }
            else
            {
                CreatureData cData = teams[i].cData;
                if (cData == null)
                {
                    continue;
                }
                if (_goTeamCreatures[i] != null && !cData.model.Equals(_goTeamCreatures[i].model))
                {
                    Destroy(_goTeamCreatures[i].goCreature);
                    _goTeamCreatures[i] = null;
                    GameObject goCreature = Util.AddChild(goCreaturePoses[i], Resources.Load<GameObject>(cData.model));
                    _goTeamCreatures[i] = new LobbyCreature(cData.model, goCreature);
                }
                else if (_goTeamCreatures[i] == null)
                {                    
                    GameObject goCreature = Util.AddChild(goCreaturePoses[i], Resources.Load<GameObject>(cData.model));
                    _goTeamCreatures[i] = new LobbyCreature(cData.model, goCreature);
                }
            }
        }
    }

    /// <summary>
    /// Starts at most one lobby FTUE step per lobby instance, checked in order: the upgrade step at
    /// stage 10 with at least 200 gold, then the gacha step when duels are unlocked, gacha is not
    /// yet done and the first chest has no tier bonus.
    /// </summary>
    private void ReloadFTUE()
    {
        if(_ReloadFTUE)
        {
            return;
        }
        
        _ReloadFTUE = true;
        Debug.Log("ReloadFTUE");

        FTUEPopup.ReloadOnLobby();

        if (AccountManager.CurrentUser.PvEStageNo == 10 && AccountManager.CurrentUser.CurrentGold >= 200)
        {
            FTUEPopup.ReloadOnUpgrade();
            return;
        }
        else if ( (AccountManager.CurrentUser.CompletedFTUEUnlockDuel && !AccountManager.CurrentUser.CompletedFTUEGacha) && AccountManager.CurrentUser.hasChestCount() > 0)
        {
            var chest = AccountManager.CurrentUser.GetChest(0);
            
            if (chest != null && chest.tierBonus == 0) {
                FTUEPopup.ReloadOnGacha();
                return;
            }
            else 
            {
                // A first chest with a tier bonus, or none, marks the lobby gacha FTUE as done in
                // secure prefs instead of showing it.
                SecurityPlayerPrefs.SetInt("SPROUTS_FTUE_LOBBY_GACHA", 1);
            }
        }        
    }

    /// <summary>
    /// Changes the battle button only while it is active in the hierarchy; disabling greys its
    /// images to 70% at half alpha and turns off their raycasts so taps miss it.
    /// </summary>
    private void SetBattleButton(bool bEnable)
    {
        if (!bEnable)//disable
        {
            if (battleButton.gameObject.activeInHierarchy)
            {
                battleButton.interactable = false;
                Image[] imgs = battleButton.GetComponentsInChildren<Image>();
                foreach (Image img in imgs)
                {
                    img.color = new Color(0.7f, 0.7f, 0.7f, 0.5f);
                    img.raycastTarget = false;
                }
            }
        }
        else
        {
            if (battleButton.gameObject.activeInHierarchy)
            {
                battleButton.interactable = true;
                Image[] imgs = battleButton.GetComponentsInChildren<Image>();
                foreach (Image img in imgs)
                {
                    img.color = Color.white;
                    img.raycastTarget = true;
                }
            }
        }
    }

    private void Update()
    {
        // Back key is forwarded to the popup on top of the open-popup stack through an
        // OnBackPressed message.
        if (Input.GetKeyDown(KeyCode.Escape) && BasePopup.HASPOPUP > 0)
        {
            GameObject goPopup = BasePopup.OPENPOPUP.Peek();
            goPopup.SendMessage("OnBackPressed");
        }

        Move3DCamera.Instance.OnUpdate();

        // UI timers below refresh at most about 20 times a second instead of every frame.
        updateTime += Time.deltaTime;
        if (updateTime > 0.05f)
        {
            updateTime = 0f;

            AccountManager.CurrentUser.UpdateHeart();
            // Five hearts is shown as the maximum, so no countdown is shown.
            if (AccountManager.CurrentUser.Heart == 5)
            {
                lifeStatus.text = string.Format("{0}", AccountManager.CurrentUser.Heart);
                remainingTime.text = LocalizationData.Get("LABEL_MAX");
            }
            else
            {
                // Hearts refill every 1500 s; an overdue timer wraps forward, e.g. 1600 s since
                // the last charge gives -100, then 1400, shown as "23m 05s"... precisely 1400 s
                // shows "23m 20s".
                int diff = (int)(1500 - (System.DateTime.UtcNow.Subtract(AccountManager.CurrentUser.LastHeartChargeTime)).TotalSeconds);
                while (diff < 0)
                {
                    diff += 1500;
                }

                lifeStatus.text = string.Format("{0}", AccountManager.CurrentUser.Heart);
                remainingTime.text = string.Format("{0}m {1:d2}s", diff / 60, diff % 60);
            }

            for (int i=0; i<gachaButtons.Length; i++)
            {
                gachaButtons[i].OnUpdate();
            }

            if (ChestInfoPopup.IsOpen)
            {
                ChestInfoPopup.OnUpdate();
            }

            if (LifeRefillPopup.IsOpen) {
                LifeRefillPopup.OnUpdate();
            }

            for (int i=0; i<UIPageTabs.Instance.pageTabs.Length; i++)
            {
                UIPageTabs.Instance.pageTabs[i].OnUpdate();
            }

            //StarterPack
            if(goStarterPack.activeInHierarchy)
            {
                if (PackageData.Current != null)
                {
                    CreatureData creatureData = CreatureData.Get(PackageData.Current.creature, 1);
                    GameObject train2dPrefab = Resources.Load<GameObject>(creatureData.model2d);
                    packageIcon.overrideSprite = train2dPrefab.GetComponent<Image>().sprite;

                    DateTime endTime = PackageData.LastIssueDate.AddHours(PackageData.Current.duration);
                    int remaining = (int)(endTime - DateTime.UtcNow).TotalSeconds;

                    // Over an hour left shows hours and minutes, e.g. "2h 05m"; under an hour
                    // shows minutes and seconds; at zero the package data is reloaded and the
                    // button hidden.
                    if (remaining > 60 * 60) {
                        packageRemain.text = string.Format("{0}h {1:d2}m", (endTime - DateTime.UtcNow).Hours, (endTime - DateTime.UtcNow).Minutes );
                    }
                    else if (remaining > 0)
                    {
                        packageRemain.text = string.Format("{0}m {1:d2}s", (endTime - DateTime.UtcNow).Minutes, (endTime - DateTime.UtcNow).Seconds);
                    }
                    else
                    {
                        PackageData.Reload();
                        goStarterPack.SetActive(false);
                    }
                }
                else
                {
                    goStarterPack.SetActive(false);
                }
            }

            //DailySpin
            if(goDailySpin.activeInHierarchy && !DailySpinPopup.IsOpen)
            {
                // Below 2 views the button waits for the ad timer, e.g. 125 s shows "2 min 05
                // sec"; when the timer runs out the count is set to 2, so the next tick shows the
                // active button.
                if (AccountManager.CurrentUser.AdViewCount < 2)
                {
                    goDailySpinActive.SetActive(false);
                    goDailySpinInActive.SetActive(true);
                    dailySpinButton.interactable = false;

                    DateTime avaTime = AccountManager.CurrentUser.AdViewAvailableTime;
                    int remaining = (int)(avaTime - DateTime.UtcNow).TotalSeconds;

                    if (remaining >= 60) {
                        dailySpinText.text = string.Format("{0} {1} {2:d2} {3}", (int)(avaTime - DateTime.UtcNow).TotalMinutes, _minText, (avaTime - DateTime.UtcNow).Seconds, _secText);
                    } 
                    else if (remaining > 0) {
                        dailySpinText.text = string.Format("{0:d2} {1}", (avaTime - DateTime.UtcNow).Seconds, (_secText));
                    } else {
                        AccountManager.CurrentUser.AdViewCount = 2;
                    }
                }
                else
                {
                    dailySpinText.text = string.Format("{0} x{1}", _spinButtonTxt, 2);
                    goDailySpinActive.SetActive(true);
                    goDailySpinInActive.SetActive(false);
                    dailySpinButton.interactable = true;
                }
            }
        }
    }

    #endregion

    #region Event handling
    private float updateTime = 0;

    private void OnPacket(SCPacket packet)
    {

    }

    private string _spinButtonTxt;

    private void OnPageScollStart(int page)
    {
        
    }

    /// <summary>
    /// Any finished page scroll closes the swap mode popup.
    /// </summary>
    private void OnPageScollEnd(int page)
    {
        SwapModePopup.Close();
    }

    public void OnPvPPressed()
    {
        NewArenaPopup.Open();
    }

    /// <summary>
    /// The battle button is disabled first to block repeat taps; it is re-enabled only when the
    /// join popup closes, not when the qualify round scene loads.
    /// </summary>
    public void OnBattlePressed()
    {
        SetBattleButton(false);

        // Offline, the qualify round is played from its local PvE data; online, the network is set
        // up first and the same choice is made in its callback.
        if (AuthConfig.OFFLINE || !CheckInternet.IsOnline) {
            if(QualifyRound.IsAvailable) {
                PvEData.Current = PvEData.Get(QualifyRound.Current.pve);
                SceneLoading.MovePlayPVPQualify();
            } else {
                JoinPopup.Open(AccountManager.CurrentUser.CurrentMedal, () => {
                    SetBattleButton(true);
                });
            }
        }
        else {

            AccountManager.Instance.InitNetwork((bool recv)=>{            
                if (QualifyRound.IsAvailable) {                    
                    PvEData.Current = PvEData.Get(QualifyRound.Current.pve);
                    SceneLoading.MovePlayPVPQualify();
                } else {
                    JoinPopup.Open(AccountManager.CurrentUser.CurrentMedal, () => {
                        SetBattleButton(true);
                    });
                }
            });
        }
    }

    public void OnChangeNamePressed()
    {
        ChangePopup.Open();
    }

    public void OnSettingPressed()
    {
        SettingPopup.Open();
    }


    /// <summary>
    /// Opens the popup for the stage after the last cleared one, and does nothing if GetStage finds
    /// no such stage.
    /// </summary>
    public void OnPvEPressed()
    {
        PvEData pveData = PvEData.GetStage(AccountManager.CurrentUser.PvEStageNo + 1);
        if (pveData != null)
        {
            SelectPvEPopup.Open(pveData, false);
        }
    }

    public void OnProfilePressed()
    {
        ProfilePopup.Open();
    }

    public void OnNamePressed()
    {
        ChangePopup.Open();
    }

    public void OnStarterPackPressed()
    {
        PackagePopup.Open();
    }

    public void OnShopChest1Pressed()
    {
    }

    public void OnShopChest2Pressed()
    {
    }

    public void OnShopChest3Pressed()
    {
    }

    /// <summary>
    /// Scrolls the pager to page 0 before the shop scroll moves to its gold section; the gem
    /// handler does the same for gems.
    /// </summary>
    public void OnGetMoreGoldPressed()
    {
        UnityEventManager.TriggerIntEvent("PageScroll", 0);
        UIShopScroll.Instance.ScrollGold();
    }

    public void OnGetMoreGemPressed()
    {
        UnityEventManager.TriggerIntEvent("PageScroll", 0);
        UIShopScroll.Instance.ScrollGem();
    }

    public void OnGetMorePressed()
    {
        LifeRefillPopup.Open();
    }

    public void OnDailySpinPressed()
    {
        DailySpinPopup.Open();
    }

    public void OnTestPressed()
    {
    }

    public void OnTest2Pressed()
    {
        CurrencyPopup.OpenGem();
    }

    public void OnTestPvEPressed()
    {
        NewPvEPopup.Open();
    }
    #endregion

    /// <summary>
    /// Hides the selected team slot's action buttons before both slot and creature selections are
    /// cleared, since the slot is unreachable once Selected is null.
    /// </summary>
    public void ResetSwapActions()
    {
        if (UITeamSlot.Selected != null)
        {
            UITeamSlot.Selected.goButtons.SetActive(false);
        }

        UITeamSlot.Selected = null;
        UICreatureItem.Selected = null;
    }
}
