/*
 * Shows the end-of-match result popup. Open loads both players' names, squads, medals and the win
 * flag, then opens the popup. OpenPopup plays the win or lose sound and, by play mode, reports the
 * match to the server, fills the chest, gold and medal fields from the reply and sends analytics
 * events. OnSlideInEnd counts both scores up and, through RunResult, pushes the winning team
 * forward, shrinks the loser and slides in the reward panel and lobby button. ReloadInfo must run
 * first, because OpenPopup, the coroutines and OnLobbyPressed all read the fields it sets.
 */
using System.Collections;
using System;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.Analytics;
using System.Collections.Generic;

/// <summary>
/// Popup singleton reached through the static Open; BasePopup supplies IsOpen, _popup and goPopup.
/// </summary>
public class ResultWinPopup : BasePopup<ResultWinPopup>
{
    [Header("[ Play Info]")]
    public UIResultTeamSlot myTeam;
    public UIResultTeamSlot opponentTeam;
    public TextMeshProUGUI myDamageText;
    public TextMeshProUGUI oppDamageText;
    public GameObject goMyWin;
    public GameObject goOppWin;
    public GameObject goVS;

    [Header("[ Win Particles]")]
    public GameObject goFxTrophyRays;

    [Header("[ Reward ]")]
    public Animator go3DTrophy;
    public GameObject goReward;
    public GameObject goChest;
    public GameObject goGold;
    public GameObject goLoading;
    public Image chestIcon;
    public TextMeshProUGUI chestText;
    public TextMeshProUGUI chestErrText;
    public TextMeshProUGUI goldText;
    public TextMeshProUGUI matchDurationText;
    public GameObject goMedal;
    public TextMeshProUGUI medalText;

    public GameObject goLobby;

    /// <summary>
    /// Set by ReloadInfo and read by OpenPopup, RunResult and OnLobbyPressed to choose the win or
    /// loss path.
    /// </summary>
    private bool _bLocalWin;
    /// <summary>
    /// Medal counts copied when the popup loads, so the analytics report pre-match values even if
    /// the account changes later.
    /// </summary>
    private int _oppMedal, _localMedal;
    private SproutCharacter _localPlayer, _oppPlayer;

    /// <summary>
    /// Does nothing if the popup is already open or no instance exists. ReloadInfo runs before
    /// OpenPopup because OpenPopup branches on _bLocalWin at once.
    /// </summary>
    public static void Open(SproutCharacter localChar, SproutCharacter oppChar, bool localWin) {
        if (IsOpen) return;

        if (_popup != null) {
            _popup.ReloadInfo(localChar, oppChar, localWin);
            _popup.OpenPopup(null, null);
        }
    }

    /// <summary>
    /// Hides the reward panel, chest, lobby button and loading marker and clears the gold text, so
    /// a reused popup shows nothing from the previous match until RunResult and the server reply
    /// turn them back on.
    /// </summary>
    void ReloadInfo(SproutCharacter localChar, SproutCharacter oppChar, bool localWin) {
        _localPlayer = localChar;
        _oppPlayer = oppChar;

        myTeam.userName.text = localChar.userName;
        opponentTeam.userName.text = oppChar.userName;
        opponentTeam.SetCreatures(oppChar.userCreatures);
        myTeam.SetCreatures(localChar.userCreatures);
        _bLocalWin = localWin;
        _localMedal = localChar.medal;
        _oppMedal = oppChar.medal;

        goReward.SetActive(false);
        goChest.SetActive(false);
        goLobby.SetActive(false);
        goLoading.SetActive(false);
        goldText.text = string.Empty;
    }

    /// <summary>
    /// Both score counters and the result reveal share one delay, so the numbers stop climbing just
    /// as RunResult hides the VS marker and shows the winner.
    /// </summary>
    public void OnSlideInEnd() {
        float delay = 1.5f;
        StartCoroutine(RunAmount(myDamageText, 0, _localPlayer.CurrentScore, delay));
        StartCoroutine(RunAmount(oppDamageText, 0, _oppPlayer.CurrentScore, delay));
        StartCoroutine(RunResult(delay));
    }

    /// <summary>
    /// Waits out the score count-up, shows the side that won, then waits for those tweens before
    /// sliding in the reward panel.
    /// </summary>
    IEnumerator RunResult(float delay) {
        yield return new WaitForSeconds(delay);

        goVS.SetActive(false);
        if (_bLocalWin) {
            Singleton<AudioManager>.Instance.ShowTrophyAudio();
            if (goFxTrophyRays != null)
                goFxTrophyRays.SetActive(true);

            if (go3DTrophy != null) {
                go3DTrophy.gameObject.SetActive(true);
                go3DTrophy.Play("intro");
            }

            goMyWin.SetActive(true);
            // When the local player wins, its slot moves to local Y 0 and grows to 1.2 while the
            // opponent moves to Y 600 and shrinks to 0.7.
            LeanTween.moveLocalY(myTeam.gameObject, 0, 0.5f).setEaseOutExpo();
            LeanTween.scale(myTeam.gameObject, Vector3.one * 1.2f, 0.5f).setEaseOutExpo();
            LeanTween.moveLocalY(opponentTeam.gameObject, 600, 0.5f).setEaseOutExpo();
            LeanTween.scale(opponentTeam.gameObject, Vector3.one * 0.7f, 0.5f).setEaseOutExpo().setOnComplete(() => {
                // Reparenting happens only after the shrink tween ends, so the move runs under the
                // original parent. First sibling then draws the losing slot behind the popup's
                // other children.
                opponentTeam.transform.SetParent(this.transform);
                opponentTeam.transform.SetAsFirstSibling();
            });
        }
        else {
            goOppWin.SetActive(true);
            // When the opponent wins, its slot goes to Y 290 and the local slot drops to Y -300;
            // the offsets differ from the win branch.
            LeanTween.moveLocalY(opponentTeam.gameObject, 290, 0.5f).setEaseOutExpo();
            LeanTween.scale(opponentTeam.gameObject, Vector3.one * 1.2f, 0.5f).setEaseOutExpo();
            LeanTween.moveLocalY(myTeam.gameObject, -300, 0.5f).setEaseOutExpo();
            LeanTween.scale(myTeam.gameObject, Vector3.one * 0.7f, 0.5f).setEaseOutExpo().setOnComplete(() => {
                myTeam.transform.SetParent(this.transform);
                myTeam.transform.SetAsFirstSibling();
            });
        }

        // Matches the 0.5 second tweens above, so the reward panel appears after the teams settle.
        yield return new WaitForSeconds(0.5f);

        // The layout position is saved first, then the panel is moved 600 units below it, so the
        // tween slides it up to where it was placed.
        Vector3 targetPos = goReward.transform.localPosition;
        goReward.transform.localPosition = targetPos + (Vector3.down * 600f);
        goReward.SetActive(true);
        // Starts the lobby button at zero scale so the scale tween, run once the panel lands,
        // makes it pop in.
        goLobby.transform.localScale = Vector3.zero;

        goReward.transform.DOLocalMove(targetPos, 0.3f).SetEase(Ease.OutBack).OnComplete(() => {
            goLobby.SetActive(true);
            goLobby.transform.DOScale(1f, 0.5f).SetEase(Ease.OutBack);
            var anim = goLobby.GetComponent<Animator>();
            anim.SetTrigger("Pulse");
        });
    }

    /// <summary>
    /// Advances a 0..1 fraction by deltaTime / duration each frame. With duration 1.5 the step is
    /// about 0.667 per second, roughly 90 frames at 60 fps. Lerp clamps a fraction past 1, so the
    /// last frame shows exactly end. CeilToInt rounds each shown value up.
    /// </summary>
    IEnumerator RunAmount(TextMeshProUGUI target, int start, int end, float duration) {
        float diff = (float)end - (float)start;

        float i = 0f;
        float step = 1f / duration;
        while (i <= 1f) {
            i += (step * Time.deltaTime);

            float currentDiff = Mathf.Lerp(0f, diff, i);
            float currentValue = (float)start + currentDiff;

            target.text = string.Format("{0:#,###}", Mathf.CeilToInt(currentValue));
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Runs after ReloadInfo, so _bLocalWin and both players already hold this match.
    /// </summary>
    protected override void OpenPopup(OnPopupClose close, OnPopupConfirm confirm) {
        base.OpenPopup(close, confirm);

        if (_bLocalWin) {
            Singleton<AudioManager>.Instance.PopupWinAudio();
        }
        else {
            Singleton<AudioManager>.Instance.PopupLoseAudio();
        }

        // Medal display stays hidden until the PvP server reply fills it; in other modes it stays
        // hidden.
        goMedal.SetActive(false);

        if (PlayManager.CurrentMode == PLAY_TYPE.PVP || PlayManager.CurrentMode == PLAY_TYPE.PVP_QUALIFY) {
            if (_bLocalWin && PlayManager.CurrentMode != PLAY_TYPE.PVP_QUALIFY) {
                AccountManager.CurrentUser.consecutiveWin++;
                AccountManager.CurrentUser.consecutiveLoss = 0;
            }
            else {
                AccountManager.CurrentUser.consecutiveWin = 0;
                AccountManager.CurrentUser.consecutiveLoss++;
            }

            PlayManager.MatchEndSec = Time.realtimeSinceStartup;
            // Split into whole minutes and seconds; for example, 125.7 seconds shows as "Time: 2m
            // 5s".
            float duration = PlayManager.MatchDuration;
            int minutes = (int)(duration / 60.0f);
            int seconds = (int)(duration % 60.0f);
            matchDurationText.text = string.Format("Time: {0}m {1}s", minutes, seconds);

            //MEDAL COUNT
            int medalCntDelta = EloData.GetMedal(AccountManager.CurrentUser.CurrentMedal, _oppMedal, _bLocalWin);
            Debug.LogFormat("MEDAL COUNT = {0}", medalCntDelta);

            //if local player is Qualifying round, medals count boosted. 
            if (QualifyRound.IsAvailable && PlayManager.CurrentMode == PLAY_TYPE.PVP_QUALIFY) {
                // Linear bonus capped at 46. For a score of 1234, (1234 - 900) / 167 * 5 = 10. A
                // score of 900 or below gives 0 or less, and the next line drops it.
                int bouns = (int)Mathf.Min((_localPlayer.CurrentScore - 900f) / 167f * 5f, 46f);
                medalCntDelta += (bouns <= 0) ? 0 : bouns;
                Debug.LogFormat("MEDAL COUNT + BOUNS = {0}", medalCntDelta);
            }

            //values for analytics
            int prevGold = AccountManager.CurrentUser.CurrentGold;
            // Shown while the request is pending; the callback hides it first.
            goLoading.SetActive(true);
            Singleton<ApiSender>.Instance.P_USER_FINISH_PVP_STAGE(_bLocalWin, false, 0, 0, medalCntDelta,
            (JSONObject recv) => {
                goLoading.SetActive(false);

                int deltaGold = AccountManager.CurrentUser.CurrentGold - prevGold;
                int errno = (int)(recv["errno"].n);
                // On success, a chest is shown only for a win with a free chest slot. A loss or a
                // full slot shows a localized message instead.
                if (errno == (int)NetworkErrorType.NET_OK) {
                    if (_bLocalWin) {

                        Singleton<QuestManager>.Instance.CompletePvPWin(_localPlayer);

                        if (AccountManager.CurrentUser.IsChestSlotAvailable()) {
                            goChest.SetActive(true);
                            chestErrText.gameObject.SetActive(false);
                            JSONObject info = recv["info"];

                            if (info != null) {
                                string chestName = info["chest_name"].str;
                                if (!string.IsNullOrEmpty(chestName)) {
                                    // The chest name from the reply picks the icon and title; the
                                    // sprite is replaced only if the icon loads.
                                    ChestData cData = ChestData.Get(chestName);
                                    Image chestImg = CachedResources.Load<Image>(cData.icon);

                                    if (chestImg != null) {
                                        chestIcon.overrideSprite = chestImg.sprite;
                                    }
                                    chestText.text = cData.Title;
                                    UICollectPvP.AddChests = 1;
                                }
                                else {
                                    goChest.SetActive(false);
                                }
                            }
                        }
                        else {
                            goChest.SetActive(false);
                            chestErrText.gameObject.SetActive(true);
                            chestErrText.text = string.Format("<color=#FF5E5EFF>{0}</color>", LocalizationData.Get("MSG_CHEST_SLOT_FULL"));
                        }
                    }
                    else {
                        goChest.SetActive(false);
                        chestErrText.gameObject.SetActive(true);
                        chestErrText.text = string.Format("<color=#FF5E5EFF>{0}</color>", LocalizationData.Get("TEXT_NO_CHEST_REWARD"));
                    }
                    // Medals go to the collect screen only on a successful reply.
                    UICollectPvP.AddMedals = medalCntDelta;
                }
                else {
                    // On a failed reply the result is kept locally as uncommitted, and a win still
                    // raises and saves the win count before the qualify check.
                    AccountManager.CurrentUser.AddUnCommitedPvP(_bLocalWin, 0, 0, 0, 0);
                    if (_bLocalWin) {
                        AccountManager.CurrentUser.PvpWinCnt++;
                        AccountManager.CurrentUser.SavePvPWinCount();
                        QualifyRound.Complete(AccountManager.CurrentUser.PvpWinCnt);
                    }
                    goChest.SetActive(false);
                    chestErrText.gameObject.SetActive(true);
                    chestErrText.text = LocalizationData.Get("ERROR_CONNECTION_CHEST");

                    //error is not rewards actually
                    medalCntDelta = 0;
                }
                // The "#,0" format always prints at least one digit with thousands separators,
                // e.g. "+0" or "+1,250".
                goldText.text = string.Format("+{0:#,0}", deltaGold);

                goMedal.SetActive(true);
                // Gains show in gold with an explicit plus; zero or a loss shows in white with the
                // number's own sign.
                if (medalCntDelta > 0) {
                    medalText.color = new Color32(255, 198, 0, 255);
                    medalText.text = string.Format("+{0}", medalCntDelta);
                }
                else {
                    medalText.color = Color.white;
                    medalText.text = string.Format("{0}", medalCntDelta);
                }

                var anim = goLobby.GetComponent<Animator>();
                Debug.Log("PULSE: " + anim.isActiveAndEnabled);

                // Pulse is triggered here and again when RunResult finishes, so whichever comes
                // second restarts it.
                anim.SetTrigger("Pulse");
                string econ_source = "econ_source";
                // Amount and free amount both report the gold delta, and both balances report the
                // current total.
                var _econ_param_dict = new Dictionary<string, object> {
                    { "virtual_currency", "gold" },
                    { "virtual_currency_type", "soft" },
                    { "virtual_currency_amount", deltaGold},
                    { "virtual_currency_free_amount", deltaGold},
                    { "virtual_currency_balance", AccountManager.CurrentUser.CurrentGold},
                    { "virtual_currency_free_balance", AccountManager.CurrentUser.CurrentGold},
                    { "source", "pvp" },
                    { "action", "pvp_win" },
                    { "target", "pvp" }
                };

                Analytics.CustomEvent(econ_source, _econ_param_dict);

                // Encodes up to three creatures as levels then names, filling missing slots with
                // 0. Two creatures at levels 3 and 5 give
                // "LVA!3_LVB!5_LVC!0_CA!<name>_CB!<name>_CC!0".
                string squad_creature_levels_mine = string.Format("LVA!{0}_LVB!{1}_LVC!{2}_CA!{3}_CB!{4}_CC!{5}",
                _localPlayer.userCreatures.Count > 0 ? _localPlayer.userCreatures[0].cData.level : 0,
                _localPlayer.userCreatures.Count > 1 ? _localPlayer.userCreatures[1].cData.level : 0,
                _localPlayer.userCreatures.Count > 2 ? _localPlayer.userCreatures[2].cData.level : 0,
                _localPlayer.userCreatures.Count > 0 ? _localPlayer.userCreatures[0].cData.name : "0",
                _localPlayer.userCreatures.Count > 1 ? _localPlayer.userCreatures[1].cData.name : "0",
                _localPlayer.userCreatures.Count > 2 ? _localPlayer.userCreatures[2].cData.name : "0");

                string squad_creature_levels_other = string.Format("LVA!{0}_LVB!{1}_LVC!{2}_CA!{3}_CB!{4}_CC!{5}",
                _oppPlayer.userCreatures.Count > 0 ? _oppPlayer.userCreatures[0].cData.level : 0,
                _oppPlayer.userCreatures.Count > 1 ? _oppPlayer.userCreatures[1].cData.level : 0,
                _oppPlayer.userCreatures.Count > 2 ? _oppPlayer.userCreatures[2].cData.level : 0,
                _oppPlayer.userCreatures.Count > 0 ? _oppPlayer.userCreatures[0].cData.name : "0",
                _oppPlayer.userCreatures.Count > 1 ? _oppPlayer.userCreatures[1].cData.name : "0",
                _oppPlayer.userCreatures.Count > 2 ? _oppPlayer.userCreatures[2].cData.name : "0");

                // D2 pads the tier to two digits: tier 3 becomes "arena_03".
                string arenaNumber = string.Format("arena_{0:D2}", AccountManager.CurrentUser.PvpTier);
                string aiNickName = PlayManager.WithAI ? AiData.Current.name : "none";

                // Both of these placeholder ids are reported as "PVP_AI"; any other id passes
                // through unchanged.
                string opponentUserId = (_oppPlayer.userId == "TESTER_ID" || _oppPlayer.userId == "PVP") ? "PVP_AI" : _oppPlayer.userId;

                Debug.Log(arenaNumber);
                Debug.Log("c_ai_name = " + aiNickName);
                Debug.Log("c_opp_user_id = " + opponentUserId);

                string pvp_result_event = "c_pvp_result";
                var _pvp_param_dict = new Dictionary<string, object> {
                    { "is_AI", PlayManager.WithAI},
                    { "my_score", _localPlayer.CurrentScore},
                    { "opp_score", _oppPlayer.CurrentScore},
                    { "my_medal", _localMedal},
                    { "opp_medal", _oppMedal},
                    { "my_squad", squad_creature_levels_mine},
                    { "opp_squad", squad_creature_levels_other},
                    { "swaps_in_match", PlayStage.Instance.swapSuccessCnt},
                    { "match_duration", duration},
                    { "c_arena_no", arenaNumber}
                };
                Analytics.CustomEvent(pvp_result_event, _pvp_param_dict);

                string unity_pvp_result_event = "c_pvp_result";
                // Values are matched to the key array below by position. The loop runs over the
                // value count, so both arrays must keep the same length and order.
                object[] unity_pvp_args = { opponentUserId, PlayManager.WithAI, _localPlayer.CurrentScore, _oppPlayer.CurrentScore,
                    _localMedal, _oppMedal, squad_creature_levels_mine, squad_creature_levels_other, _localPlayer.TotalDamages, PlayStage.Instance.swapSuccessCnt, duration , arenaNumber, aiNickName};
                string[] unity_pvp_args_key = { "c_opp_user_id", "c_is_ai_user", "c_my_total_score", "c_opp_total_score",
                    "c_my_medal_cnt", "c_opp_medal_cnt", "c_my_squad", "c_opp_squad", "c_opp_creature_damage", "c_swipe_match", "c_match_duration", "c_arena_no", "c_ai_name"};

                var _unity_pvp_param_dict = new Dictionary<string, object>();
                for (int _i = 0; _i < unity_pvp_args.Length; ++_i)
                    _unity_pvp_param_dict[unity_pvp_args_key[_i]] = unity_pvp_args[_i];

                Fabric.Answers.Answers.LogCustom(unity_pvp_result_event, _unity_pvp_param_dict);

                // Seconds since the Unix epoch in UTC, stored as a float.
                var datetime = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
                float epoch_timestamp = (float)(System.DateTime.UtcNow - datetime).TotalSeconds;

                string unity_device_info_event = "device_stats";
                // GetTotalMemory(false) returns bytes without forcing a collection; dividing by
                // 1048576 gives mebibytes.
                object[] unity_device_info_args = { FpsCounter.CurrentFPS, (System.GC.GetTotalMemory(false) / 1048576f), epoch_timestamp };
                string[] unity_device_info_args_key = { "fps", "ram_mb", "snapshot_ts" };

                var _unity_device_info_param_dict = new Dictionary<string, object>();
                for (int _i = 0; _i < unity_device_info_args.Length; ++_i)
                    _unity_device_info_param_dict[unity_device_info_args_key[_i]] = unity_device_info_args[_i];

                Fabric.Answers.Answers.LogCustom(unity_device_info_event, _unity_device_info_param_dict);
            });
        }
        else if (PlayManager.CurrentMode == PLAY_TYPE.PVE) {
            if (!PlayManager.IsTestMode) {
                // In test mode the stage is not reported to the server at all. Only the cheat
                // reply on a win is handled; other error numbers are ignored.
                Singleton<ApiSender>.Instance.P_USER_FINISH_PVE_STAGE(PvEData.Current.stage_no, _bLocalWin, 0, 0, 0, 0, 0, 0,
                (JSONObject recv) => {
                    int n = (int)recv["errno"].n;
                    if (n == (int)NetworkErrorType.NET_CHEAT && _bLocalWin) {
                        // restored hearts without consuming by the cheating.
                        AccountManager.CurrentUser.RestoreHeart();
                        UICollectStar.AddStars = 1;
                    }
                });
            }
        }
        else {
            // Modes other than PvP and PvE skip all server work and just hide the duration text.
            Debug.Log("OPEN POPUP - ELSE");
            matchDurationText.enabled = false;
        }
    }

    /// <summary>
    /// Acts only when the popup object exists and is active in the hierarchy, so a back press at
    /// any other time is ignored.
    /// </summary>
    protected override void OnBackPressed() {
        if (goPopup == null) return;
        if (!goPopup.activeInHierarchy) return;
        this.OnLobbyPressed();
    }

    /// <summary>
    /// After a win, leaving waits for the interstitial callback, whatever its result. After a loss
    /// it leaves at once. Both paths lock the button, drop an open network connection and then load
    /// the lobby.
    /// </summary>
    public void OnLobbyPressed() {
        if (_bLocalWin) {
            Singleton<AdManager>.Instance.ShowInterstitial((bool result) => {
                goLobby.GetComponent<AnimatedButton>().interactable = false;
                if (NetworkManager.IsConnected)
                    Singleton<NetworkManager>.Instance.OnLocalDisconnected();
                SceneLoading.MoveLobby(2);
            });
        }
        else {
            goLobby.GetComponent<AnimatedButton>().interactable = false;
            if (NetworkManager.IsConnected)
                Singleton<NetworkManager>.Instance.OnLocalDisconnected();
            SceneLoading.MoveLobby(2);
        }
    }

    public void OnTutorialPressed() {
    }


}
