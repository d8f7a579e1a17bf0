using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

#if UNITY_EDITOR
using UnityEditor;
using UnityEditor.Callbacks;
#endif

using System;
using System.Collections.Generic;
using UnityEngine.Analytics;
using Facebook.Unity;

using fabric = Fabric.Answers.Answers;

public class ResultPvEPopup : BasePopup<ResultPvEPopup>
{
    [Header("[ Win Particles ]")]
    public GameObject goWinStage;

    [Header("[ Lose ]")]
	public GameObject goTryAgain;
    public TextMeshProUGUI failIconText;

	[Header("[ Stage Info ]")]
	public TextMeshProUGUI title;
	public TextMeshProUGUI winText;

	[Header("[Stage Objectives]")]
	public GameObject goObjectives;
    public GameObject goReward;
    public GameObject goObjectiveBacking;
    public TextMeshProUGUI goal;

	[Header("[Stage Reward]")]
    public TextMeshProUGUI reward;
	public Image rewardIcon;

	public GameObject goLobby;
    public GameObject goTryAgainButton;
	public GameObject goNextButton;
	public GameObject goFacebook;

	private bool _bLocalWin = false;
    private bool _bOfflineWin = false;
	private SproutCharacter _localPlayer;
    private List<UICollection> _objectives = new List<UICollection>();

    public static void Open(SproutCharacter localChar, SproutCharacter oppChar, bool localWin)
	{
		if (IsOpen == true)
			return;

        if (_popup != null)
        {
            _popup.ReloadInfo(localChar, oppChar, localWin);
            _popup.OpenPopup(null, null);
        }
    }

	void ReloadInfo(SproutCharacter localChar, SproutCharacter oppChar, bool localWin)
	{
        _localPlayer = localChar;
        _bLocalWin = localWin;

        goWinStage.SetActive (false);
		goTryAgain.SetActive (false);

        goReward.SetActive(false);
        goLobby.SetActive(false);
        goNextButton.SetActive(false);
        goTryAgainButton.SetActive(false);
        goNextButton.SetActive(false);

        winText.text = LocalizationData.Get("MSG_STAGE_CLEAR");
        winText.fontSize = 100;
        title.text = string.Format("{0} {1}", PvEData.Current.Title, PvEData.Current.stage_no);

        ReloadGoals();

        if(_bLocalWin == true)
        {
            AudioManager.Instance.ShowTrophyAudio();

            if (PlayManager.IsSeeSawDuel == false)
            {
                goWinStage.SetActive(true);
            } else
            {
                goWinStage.SetActive(false);
            }
        
            if (PvEData.Current.item_rewards.Count > 0)
		    {
                Invoke("RunReward", 0.5f);
            } else
            {
                goNextButton.SetActive(true);
                goLobby.SetActive(true);

                Animator anim = goNextButton.GetComponent<Animator>();
                anim.enabled = true;
                anim.SetTrigger("Pulse");
            }
        } else
        {
			if(PlayManager.IsTestMode == true)
            {
                failIconText.text = "[DEBUG MODE]";
            } else
            {
                failIconText.text = "-1";
            }

            goTryAgain.SetActive(true);
            goTryAgainButton.SetActive(true);
            goLobby.SetActive(true);

            goNextButton.SetActive(false);
        }

        if(FB.IsLoggedIn == false && PvEData.Current.item_rewards.Count == 0 && PvEData.Current.stage_no > 1)
        {
            Invoke("ShowFacebook", 0.5f);
        } else
        {
            goFacebook.SetActive(false);
        }
    }

    void ShowFacebook()
    {
        float yv = goFacebook.transform.localPosition.y;
 
        goFacebook.transform.localScale = Vector3.zero;
        goFacebook.transform.localPosition = Vector3.down * (-yv + 1500.0f);
        goFacebook.SetActive(true);

        goFacebook.transform.DOLocalMoveY(yv, 0.5f).SetDelay(0.25f).SetEase(Ease.OutBack);
        goFacebook.transform.DOScale(Vector3.one, 0.1f);
    }

    void ReloadGoals()
	{
        for (int i = 0; i < _objectives.Count; ++i)
        {
            GameObject.Destroy(_objectives[i].gameObject);
        }

        _objectives.Clear();

        for (int i = 0; i < PvEData.Current.objectives.Count; ++i)
        {
            PvEObjective objective = PvEData.Current.objectives[i];
            GameObject goc = Util.AddChild(goObjectives, Resources.Load<GameObject>("Prefabs/UI/List/Collection"));

            UICollection col = goc.GetComponent<UICollection>();
            if (col != null)
            {
                if(PlayManager.IsSeeSawDuel == false)
                {
                    UICollection info = SceneSingleton<UIController>.Instance.GetObjective(i);

                    col.icon.sprite = info.icon.sprite;

                    if(PlayManager.IsSeeSawSingle == true)
                    {
                        goObjectiveBacking.gameObject.SetActive(false);
                        col.transform.localScale = Vector3.one * 2.0f;
                    }

                    if (info.IsCompleted == true)
                    {
                        if(PlayManager.IsSeeSawSingle == true)
                        {
                            goal.text = LocalizationData.Get("MSG_BLIGHT_DEFEATED");
                            col.goCompleted.transform.localScale = Vector3.one * 0.5f;
                        }

                        col.count.gameObject.SetActive(false);
                        col.goCompleted.SetActive(true);
                    }
                    else
                    {
                        if (PlayManager.IsSeeSawSingle == true)
                        {
                            col.count.transform.localScale = Vector3.one * 0.5f;
                        }

                        col.count.text = info.count.text;
                    }
                } else
                {
                    Image sprite = Resources.Load<Image>(PvEData.Current.oppCreatures[0].cData.model2d + "_B");
                    col.icon.sprite = sprite.sprite;
                    col.transform.localScale = Vector3.one * 3.0f;

                    goObjectiveBacking.SetActive(false);
                    col.count.gameObject.SetActive(false);

                    if(_bLocalWin == false)
                    {
                        goal.enabled = false;
                    } else
                    {
                        col.goCompleted.SetActive(false);
                        goal.text = LocalizationData.Get("LABEL_GOAL");
                    }
                }

                _objectives.Add(col);

                if (PlayManager.IsSeeSawDuel == true && _bLocalWin == true)
                {
                    col.goCompleted.transform.localScale = Vector3.one * 0.5f;
                    col.goCompleted.SetActive(true);

                    Image sprite = Resources.Load<Image>(PvEData.Current.oppCreatures[0].cData.model2d);
                    col.unblighted.sprite = sprite.sprite;
                    col.unblighted.gameObject.SetActive(true);

                    col.particle.SetActive(true);

                    col.icon.DOFade(0.0f, 0.5f).SetDelay(1.0f).SetEase(Ease.OutQuint).OnComplete(() =>
                    {
                        goal.enabled = true;
                        goal.text = LocalizationData.Get("MSG_BLIGHT_REMOVED");
                        winText.text = LocalizationData.Get("MSG_AVAILABLE");
                        winText.fontSize = 50;
                        goWinStage.SetActive(true);
                    });
                }
            }
        }
    }

    void RunReward()
	{
        for(int i=0; i < PvEData.Current.item_rewards.Count; ++i)
        {
            CreatureData creature = CreatureData.Get(PvEData.Current.item_rewards[i].creature);
            GameObject go = Resources.Load<GameObject>(creature.model2d);
            if (go != null)
            {
                rewardIcon.overrideSprite = go.GetComponent<Image>().sprite;
            }

            int count = PvEData.Current.item_rewards[i].count;
            reward.text = string.Format("{0}{1}", creature.Title, ((count <= 1) ? string.Empty : (" x" + count)));

            if (AccountManager.CurrentUser.PvEStageNo >= 20)
            {
                UserCreature userCreature = AccountManager.CurrentUser.GetCreature(PvEData.Current.item_rewards[i].creature);
                if(_bOfflineWin == true)
                {
                    AccountManager.CurrentUser.AddCreature(PvEData.Current.item_rewards[i].creature, count);
                }

                // 도감에 이 생물이 한번도 등록이 안된 상태에서 처음으로 얻은 경우
                if (userCreature != null && userCreature.level == 1 && userCreature.count == 1)
                {
                    PlayManager.NewCreatureReward = PvEData.Current.item_rewards[i].creature;
                }
            }
            else
            {
                PlayManager.NewCreatureReward = string.Empty;
            }
        }

        if(PvEData.Current.item_rewards.Count == 0)
        {
            goReward.SetActive(false);
        } else
        {
            float yv = goReward.transform.localPosition.y;

            goReward.transform.localScale = Vector3.zero;
            goReward.transform.localPosition = Vector3.down * (-yv + 1500.0f);
            goReward.SetActive(true);

            goReward.transform.DOLocalMoveY(yv, 0.5f).SetDelay(0.25f).SetEase(Ease.OutBack);
            goReward.transform.DOScale(Vector3.one, 0.1f);
        }

        goNextButton.SetActive(true);
        goLobby.SetActive(true);
        
        Animator anim = goNextButton.GetComponent<Animator>();
        anim.enabled = true;
        anim.SetTrigger("Pulse");
    }

    protected override void OpenPopup(OnPopupClose close = null, OnPopupConfirm confirm = null)
    {
        base.OpenPopup(close, confirm);

        UICollectStar.ShowPvEProgress = false;

        if (_bLocalWin == true)
        {
            AudioManager.Instance.PopupWinAudio();
        }
        else
        {
            AudioManager.Instance.PopupLoseAudio();
        }

        if (PlayManager.IsSimulation == true)
        {
            Invoke("OnSimulation", 1.0f);
        } else if(PlayManager.IsTestMode == false)
        {
            if(_bLocalWin == true)
            {
                UICollectStar.AddStars = 1;

                AccountManager.CurrentUser.IncrementPvEStage();
                AccountManager.CurrentUser.failSameStageCnt = 0;
            } else
            {
                AccountManager.CurrentUser.failSameStageCnt++;
            }

            if (CheckInternet.IsOnline == true)
            {
                ApiSender.Instance.P_USER_FINISH_PVE_STAGE(PvEData.Current.stage_no, _bLocalWin, 0, 0, 0, 0, 0, 0, (recv) => 
                {
                    if ((int)recv["errno"].n == 0)
                    {
                        if (_bLocalWin == true)
                        {
                           QuestManager.Instance.CompletePvEWin(_localPlayer);
                           _bOfflineWin = false;
                        }
                    } else if ((int)recv["errno"].n == -1)
                    {
                        if (_bLocalWin == true)
                        {
                            AccountManager.CurrentUser.RestoreHeart();
                            _bOfflineWin = true;
                        }
                    }
                });
            } else
            {
                if (_bLocalWin == true)
                {
                    AccountManager.CurrentUser.RestoreHeart();
                    _bOfflineWin = true;
                }
            }

            if (_bLocalWin == true)
            {
                string funnelStage = string.Format("stage{0}_success", PvEData.Current.stage_no);

                Debug.Log("PVE STAGE COMPLETE funnel " + funnelStage);

                Analytics.CustomEvent("funnel",
                    new Dictionary<string, object>
                    {
                        {"funnel_step", funnelStage}
                    }
                );
            }

            Analytics.CustomEvent("challenge",
                new Dictionary<string, object>
                {
                    {"challenge_type", "pve"},
                    {"action", "PVEStage"},
                    {"challenge_id", PvEData.Current.stage_no},
                    {"challenge_rating", _bLocalWin == true ? 1 : 0}
                }
            );

            fabric.LogCustom("challenge",
                new Dictionary<string, object>
                {
                    {"challenge_type", "pve"},
                    {"action", "PVEStage"},
                    {"challenge_id", PvEData.Current.stage_no},
                    {"challenge_rating", _bLocalWin == true ? 1 : 0}
                }
            );

            DateTime epochStart = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
            float currentEpochTime = (float)(System.DateTime.UtcNow - epochStart).TotalSeconds;

            fabric.LogCustom("device_stats",
                new Dictionary<string, object>
                {
                    {"fps", FpsCounter.CurrentFPS},
                    {"ram_mb", GC.GetTotalMemory(false) / 1048576f},
                    {"snapshot_ts", currentEpochTime }
                }
            );
        }
    }

    protected override void OnBackPressed()
    {
        if (goPopup == null)
            return;

        if (goPopup.activeInHierarchy == false)
            return;

        OnLobbyPressed();
    }

    public void OnLobbyPressed()
	{
        goLobby.GetComponent<AnimatedButton>().interactable = false;

        if (NetworkManager.IsConnected == true)
        {
            NetworkManager.Instance.OnLocalDisconnected();
        }

        int selectedStage = PvEData.Current.stage_no;
        if (selectedStage < 7 && selectedStage != 1)
            UICollectStar.openNextPvE = true;
        else
            UICollectStar.openNextPvE = false;
        
        if (_bLocalWin == true)
        {
            UICollectStar.ShowPvEProgress = true;
        } else
        {
            UICollectStar.ShowPvEProgress = false;
        }

        SceneLoading.MoveLobby (2);
	}

    public void OnSimulation()
    {
        if (_bLocalWin == true)
        {
            PlayManager.SimulationWin++;
        } else
        {
            PlayManager.SimulationLose++;
        }

        Debug.LogFormat("[SIMULATION] Stage {0}, Win {1}, Lose {2}", 
            PlayManager.SimulationStage,
            PlayManager.SimulationWin,
            PlayManager.SimulationLose);
    
        SceneLoading.MovePlayPVE (true);
    }

    public void OnTryAgainPressed()
	{
        goTryAgainButton.GetComponent<AnimatedButton>().interactable = false;

        AccountManager.CurrentUser.UpdateHeart();
        PvEData data = PvEData.GetStage(PvEData.Current.stage_no);

        PvEData.Current = data;
        AiData.Current = data.aiData;

        UICollectStar.ShowPvEProgress = false;
        UICollectStar.openNextPvE = false;

        if (PlayManager.IsTestMode == true)
        {
            SceneLoading.MovePlayPVE(true);
        } else
        {
            Debug.LogFormat("FAIL COUNT={0} / HEART COUNT ={1}", AccountManager.CurrentUser.failSameStageCnt, AccountManager.CurrentUser.Heart);

            // 체력이 1개남고 4회이상 실패했을 경우 하트제공 팝업 선행출력.
            if (AccountManager.CurrentUser.failSameStageCnt > 3 &&
                AccountManager.CurrentUser.Heart == 1)
            {
                BasePopup<SuggestionPopup>.Open();
                AccountManager.CurrentUser.failSameStageCnt = 0;

                goTryAgainButton.GetComponent<AnimatedButton>().interactable = true;

                return;
            }

            if (CheckInternet.IsOnline == true)
            {
                BasePopup<LoadingPopup>.Open();

                ApiSender.Instance.P_USER_START_PVE_STAGE((recv) =>
                {
                    BasePopup<LoadingPopup>.Close();

                    if ((int)recv["errno"].n == -1)
                    {
                        if (AccountManager.CurrentUser.ConsumeHeart() == true)
                        {
                            SceneLoading.MovePlayPVE(false);
                        }
                        else
                        {
                            LobbyStage.ShowLifeRefill = true;
                            SceneLoading.MoveLobby(2);
                        }
                    }
                    else if ((int)recv["errno"].n == -2014)
                    {
                        LobbyStage.ShowLifeRefill = true;
                        SceneLoading.MoveLobby(2);
                    }
                    else
                    {
                        SceneLoading.MovePlayPVE(false);
                    }
                });
            }
            else
            {
                if (AccountManager.CurrentUser.ConsumeHeart() == true)
                {
                    SceneLoading.MovePlayPVE(false);
                }
                else
                {
                    LobbyStage.ShowLifeRefill = true;
                    SceneLoading.MoveLobby(2);
                }
            }
        }
	}

	public void OnNextPressed()
	{
        goLobby.GetComponent<AnimatedButton>().interactable = false;

        if (NetworkManager.IsConnected == true)
        {
            NetworkManager.Instance.OnLocalDisconnected();
        }

        int selectedStage = PvEData.Current.stage_no;
        if (selectedStage == 10 || selectedStage == 11 ||
            selectedStage == 16 || selectedStage == 20 ||
            selectedStage == 1)
            UICollectStar.openNextPvE = false;
        else
            UICollectStar.openNextPvE = true;

        UICollectStar.ShowPvEProgress = true;
        SceneLoading.MoveLobby (2);
	}

    public void OnFBLoginPressed()
    {
        AccountManager.Instance.FBLogin(false, (bool success) =>
        {
            AccountManager.Instance.RequestUserInfo(0, (bool success2) =>
            {
                if (success2 == true)
                {
                    SceneLoading.MoveLobby(2);
                }
            });
        });
    }
}
