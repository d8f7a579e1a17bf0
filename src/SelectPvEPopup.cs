/*
 * Fills the stage-selection popup for one PvE stage and starts that stage when battle is pressed.
 * Open reuses the single popup instance: ReloadInfo rebuilds the reward, objective and team
 * widgets and sets the static current stage and AI data. Objectives are handled before the team,
 * because a boss objective sets _isHide, which turns off the creature warnings. OnBattlePressed
 * uses _battlePressed to block repeat presses until OnClose or the suggestion branch clears it. It
 * then decides between test play, a server-checked start or a local heart check before loading the
 * play scene.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
public class SelectPvEPopup : BasePopup<SelectPvEPopup>
{
  [Header("[ Stage Info ]")]
  public TextMeshProUGUI title;
  public TextMeshProUGUI desc;
  public TextMeshProUGUI reward;
  public TextMeshProUGUI team;
  public TextMeshProUGUI goal;

  public TextMeshProUGUI bossName;
  public Image rewardIcon;
  public Image[] teamIcon;
  public Image[] teamAffinity;
  public GameObject[] goCreatureWarning;
  public UIPowerupIcon[] teamAbility;
  public TextMeshProUGUI[] teamLv;

  public GameObject goBlightFlower;
	public GameObject goObjectives;
  public GameObject goBoss;
  public GameObject goReward;
  public GameObject goSetTeam;
  public GameObject goStart;

  public GameObject goObjectiveBacking;
  public GameObject goFacebook;

  /// <summary>
  /// Static so other code can find the start button's transform; it is set again on every
  /// ReloadInfo.
  /// </summary>
  public static Transform tfStartButton;
  public AnimatedButton startButton;

	List<UICollection> _objectives = new List<UICollection>();
  /// <summary>
  /// Set by Open; when true, OnBattlePressed skips every heart and server check.
  /// </summary>
  bool _bTest = false;
  bool _battlePressed = false;

  /// <summary>
  /// Does nothing if no popup instance exists yet. Otherwise the same instance is refreshed and
  /// then shown.
  /// </summary>
  public static void Open(PvEData pData, bool bTest = false) 
  {
    if (_popup != null)
    {
      _popup.ReloadInfo(pData, bTest);
		  _popup.OpenPopup();
    }
  }


  /// <summary>
  /// Must run before OpenPopup because every widget is rebuilt here. Leftover objective children
  /// from the last stage are destroyed first.
  /// </summary>
  void ReloadInfo(PvEData pData, bool bTest) 
  {
    title.text = string.Format("{0} {1}", pData.Title, pData.stage_no);
    desc.text = LocalizationData.Get(pData.desc);
    goal.text = LocalizationData.Get("LABEL_GOAL");

    _bTest = bTest;
    tfStartButton = goStart.transform;
		goBlightFlower.SetActive(false);

    //보스 보상
    for(int i=0;i<pData.item_rewards.Count;i++)
    {
      // Each pass overwrites the same icon and text, so with several rewards the last one is the
      // one shown.
      CreatureData cData = CreatureData.Get(pData.item_rewards[i].creature);
      GameObject spr = Resources.Load<GameObject>(cData.model2d);
      Debug.Log("SPRCREATURE = ",spr);
      if (spr != null)
      {
        rewardIcon.overrideSprite = spr.GetComponent<Image>().sprite;
      }

      int cnt = pData.item_rewards[i].count;
      // A count of 1 or less shows only the creature title; a count of 3 shows the title followed
      // by " x3".
      reward.text = string.Format("{0}{1}", cData.Title, cnt <= 1 ? System.String.Empty : " x" + cnt);
    }

    if (pData.item_rewards.Count == 0)
    {
      goReward.SetActive(false);

      int stageNo = AccountManager.CurrentUser.PvEStageNo;
      if (!FB.IsLoggedIn && stageNo > 1) 
      {
        // The panel starts at y = orgY - 1500 with x reset to 0 and scale zero. After 0.25 s it
        // slides back to orgY over 0.5 s, and it snaps to full scale after 0.1 s. For orgY 200 it
        // starts at -1300.
        float orgY = goFacebook.transform.localPosition.y;
        goFacebook.transform.localScale = Vector3.zero;
        goFacebook.transform.localPosition = Vector3.down * (-orgY + 1500);
        goFacebook.SetActive(true);
        goFacebook.transform.DOLocalMoveY(orgY, 0.5f).SetDelay(0.25f).SetEase(Ease.OutQuart);
        goFacebook.transform.DOScale(Vector3.one, 0f).SetDelay(0.1f); 
      }
      else 
      {
        goFacebook.SetActive(false);
      }
    }
    else 
    {
      goFacebook.SetActive(false);

      // Same slide-in as the Facebook panel, but the resting y is fixed at 0 and the ease
      // overshoots.
      float orgY = 0;
      goReward.transform.localScale = Vector3.zero;
      goReward.transform.localPosition = Vector3.down * (-orgY + 1500);
      goReward.SetActive(true);
      goReward.transform.DOLocalMoveY(orgY, 0.5f).SetDelay(0.25f).SetEase(Ease.OutBack);
      goReward.transform.DOScale(Vector3.one, 0f).SetDelay(0.1f);
    }
    goBoss.SetActive(false);

    // Opening the popup replaces the static current stage and AI data even if battle is never
    // pressed.
    PvEData.Current = pData;
    AiData.Current = pData.aiData;

    //목표
    for(int i=0;i<_objectives.Count;i++)
    {
      // The popup is reused between stages, so objective widgets from the previous open are
      // removed before new ones are added.
      Destroy(_objectives[i].gameObject);
    }
    _objectives.Clear();

    // Turned on by a boss objective. The team loop below reads it to hide the PvP warnings.
    bool _isHide = false;
    for (int i = 0; i < pData.objectives.Count; i++) 
    {
      PvEObjective obj = pData.objectives[i];
		  goObjectiveBacking.SetActive(true);
      goObjectives.transform.localPosition = Vector3.up * 250;

      GameObject ui = Util.AddChild(goObjectives, Resources.Load<GameObject>("Prefabs/UI/List/Collection"));
      UICollection uc = ui.GetComponent<UICollection>();
      if (uc != null) 
      {
        if (obj.objective.type == OBJECTIVE_TYPE.GEM)
        {
          uc.icon.sprite = Configure.ItemSprite(obj.objective.variable);        
        }
        else if (obj.objective.type == OBJECTIVE_TYPE.OBSTACLE)
        {
          uc.icon.sprite = Configure.ObstacleSprite(obj.objective.variable);
        }
        else if (obj.objective.type == OBJECTIVE_TYPE.BLOCK)
        {
          SpriteRenderer sprr = CachedResources.Load<SpriteRenderer>(HPData.GetAttackPrefab(ATTACK_TYPE.ATTACK_CREATURE1));
          uc.icon.sprite = sprr.sprite;
        }
        else if (obj.objective.type == OBJECTIVE_TYPE.POWERGEM_BOMB)
        {
          uc.icon.sprite = Configure.PowerGemBombSprite();
        }
        else if(obj.objective.type == OBJECTIVE_TYPE.POWERGEM_SWEEP)
        {
          uc.icon.sprite = Configure.PowerGemSweepSprite();
        }
        else if(obj.objective.type == OBJECTIVE_TYPE.POWERGEM_RAINBOW)
        {
          uc.icon.sprite = Configure.ItemSprite(ITEM_TYPE.GEM_RAINBOW);
        }
        else if (obj.objective.type == OBJECTIVE_TYPE.DAMAGE)
        {
          uc.icon.sprite = Configure.BlobSprite();
          RectTransform iconRect = uc.icon.gameObject.GetComponent<RectTransform>();
          iconRect.sizeDelta = Vector2.one * 300;
          // A damage objective turns the goal label into a coloured blight-battle title and hides
          // the backing.
          goal.text = "<color=#C560FF>"+LocalizationData.Get("POPUP_PVE_BLIGHT_BATTLE")+"</color>";
          uc.count.transform.localPosition = new Vector3(80, -80);
          uc.blightFlower.transform.localPosition = new Vector3(-20, -80);
          goObjectives.transform.localPosition = Vector3.up * 250;
          this.goObjectiveBacking.SetActive(false);
        }
        else if (obj.objective.type == OBJECTIVE_TYPE.CLEAR_OBSTACLES) // boss
        {
          // Boss layout: the first opposing creature's "_B" portrait is loaded and flipped
          // horizontally by negating scale x. The count is hidden and the objectives are moved
          // beside the boss panel.
          _isHide = true;
          bossName.text = string.Format("{0}\n<size=45>{1} {2}</size>", pData.oppCreatures[0].Title, LocalizationData.Get("LABEL_LEVEL"), pData.oppCreatures[0].level);
          GameObject spr = Resources.Load<GameObject>(pData.oppCreatures[0].cData.model2d + "_B");
          uc.icon.sprite = spr.GetComponent<Image>().sprite;

          uc.count.gameObject.SetActive(false);
          RectTransform iconRect = uc.icon.gameObject.GetComponent<RectTransform>();
          iconRect.sizeDelta = Vector2.one * 350;
          iconRect.localScale = new Vector3(-iconRect.localScale.x, iconRect.localScale.y, iconRect.localScale.z);
          goal.text = string.Empty;

          goBoss.SetActive(true);
          goObjectiveBacking.SetActive(false);
          goObjectives.transform.localPosition = new Vector3(213, 256, 0);
        }

        // The last argument is true only for damage objectives.
        uc.SetInfo(obj.objective.type, obj.objective.variable, obj.objective.color, obj.count, (obj.objective.type == OBJECTIVE_TYPE.DAMAGE));
        uc.transform.localScale = Vector3.zero;
        _objectives.Add(uc);
        // Each objective pops in one after another: the first after 0.3 s, the third after 0.9 s.
        uc.transform.DOScale(Vector3.one, 0.5f).SetDelay(i * 0.3f + 0.3f).SetEase(Ease.OutBack);
      }
    }

    //팀
    List<UserCreature> teams = AccountManager.CurrentUser.GetTeams();

    var startPos = goStart.transform.localPosition.y;
    // Without a player loadout the team shown is the stage's own creature list, and the set-team
    // button is hidden. The start button keeps its y but its x is reset to 0.
    if(!pData.player_loadout)
    {
      goStart.transform.localPosition = new Vector3(0,startPos,0);
    
      team.gameObject.SetActive(false);
      teams = pData.localCreatures;
      // An empty fixed team shows the unlock description in place of icons.
      if (teams.Count > 0) 
      {
        team.gameObject.SetActive(false);
      }
      else
      {
        team.gameObject.SetActive(true);
        team.text = LocalizationData.Get("POPUP_PVE_FTUE_UNLOCK_DESC");
      }
      goSetTeam.SetActive(false);
    }
    else
    {
      goSetTeam.SetActive(true);
      Debug.Log("UNLOCKED CREATURES :" + AccountManager.CurrentUser.GetUnlockedCreatureCnt());
      // With a loadout, set-team is offered only when the user has at least one unlocked creature;
      // otherwise the unlock description is shown.
      if(AccountManager.CurrentUser.GetUnlockedCreatureCnt() > 0)
      {
        team.gameObject.SetActive(false);
        goSetTeam.SetActive(true);
      }
      else
      {
        team.gameObject.SetActive(true);
        team.text = Localization.Get("POPUP_PVE_FTUE_UNLOCK_DESC");
        goSetTeam.SetActive(false);
      }
    }

    {
      int warningCnt = 0;
      for (int i = 0; i < teams.Count; i++) 
      {
        CreatureData cData = teams[i].cData;

        // A slot whose creature data is null keeps whatever sprites and level it showed before.
        if (cData != null)
        {
          SpriteRenderer spr = Resources.Load<SpriteRenderer>(cData.icon);
          teamIcon[i].sprite = spr.sprite;

          Sprite spr_aff = Configure.DataToSprite(cData.type);
          if (spr_aff != null) 
          {
            teamAffinity[i].sprite = spr_aff;
          }
          teamLv[i].text = string.Format("{0}", cData.level);

          PowerUpData pData2 = PowerUpData.Get(cData.active);
          if (pData2 != null) 
          {
            Image icon_bg = Resources.Load<Image>(pData2.iconBg);
            Image icon_sym = Resources.Load<Image>(pData2.iconSymbol);
            teamAbility[i].powerupName = pData2.name;
            teamAbility[i].iconBG.overrideSprite = icon_bg.sprite;
            teamAbility[i].icon.overrideSprite = icon_sym.sprite;
          }

          // Warnings are staggered by how many have been shown, not by slot index. With slots 0
          // and 2 flagged, they appear after 0.5 s and 0.7 s.
          if (cData.is_pvp == 1 && !_isHide)
          {
            goCreatureWarning[i].transform.localScale = Vector3.zero;
            goCreatureWarning[i].SetActive(true);
            goCreatureWarning[i].transform.DOScale(Vector3.one, 0.5f).SetDelay(0.5f + warningCnt * 0.2f).SetEase(Ease.OutBack);
            warningCnt++;
          }
          else 
          {
            goCreatureWarning[i].SetActive(false);
          }
        }
      }

      // The icons are centred: one sits at 0, two at ±110, three at -220, 0 and 220.
      switch (teams.Count)
      {
        case 0: {
            teamIcon[0].gameObject.SetActive(false);
            teamIcon[1].gameObject.SetActive(false);
            teamIcon[2].gameObject.SetActive(false);
          }
        break;
        case 1: {
            teamIcon[0].transform.localPosition = Vector3.zero;
            teamIcon[0].gameObject.SetActive(true);
            teamIcon[1].gameObject.SetActive(false);
            teamIcon[2].gameObject.SetActive(false);
          }
        break;
        case 2: {
            teamIcon[0].transform.localPosition = Vector3.left * 110;
            teamIcon[0].gameObject.SetActive(true);
            teamIcon[1].transform.localPosition = Vector3.right * 110;
            teamIcon[1].gameObject.SetActive(true);
            teamIcon[2].gameObject.SetActive(false);
          }
        break;    
        case 3: {
            teamIcon[0].transform.localPosition = Vector3.left * 220;
            teamIcon[0].gameObject.SetActive(true);
            teamIcon[1].transform.localPosition = Vector3.zero;
            teamIcon[1].gameObject.SetActive(true);
            teamIcon[2].transform.localPosition = Vector3.right * 220;
            teamIcon[2].gameObject.SetActive(true);
          }
        break;    
      }
    }
  }

  protected override void OnClose()
  {
    base.OnClose();

    // Clearing the flag here lets a later open of the popup start a battle again.
    _battlePressed = false;
  }

  public void OnTeamPressed()
  {
    ClosePopup();
    UnityEventManager.TriggerIntEvent("PageScroll", 1);
  }

  /// <summary>
  /// Static entry that runs the same battle logic on the current instance.
  /// </summary>
  public static void FTUEBattlePressed()
  {
    _popup.OnBattlePressed();
  }

  public void OnBattlePressed() 
  {
    if (_battlePressed)
      return;

    _battlePressed = true;

    if (_bTest)
    {
      SceneLoading.MovePlayPVE(true);
    }
    else
    {
      // After more than 3 fails on the same stage with exactly one heart left, a suggestion popup
      // is shown instead of starting. The fail counter is cleared and the button is re-enabled.
      if (AccountManager.CurrentUser.failSameStageCnt > 3 && AccountManager.CurrentUser.Heart == 1)
      {
        SuggestionPopup.Open();
        AccountManager.CurrentUser.failSameStageCnt = 0;
        _battlePressed = false;
        return;
      }
      
      if (CheckInternet.IsOnline)
      {
        LoadingPopup.Open();
        Singleton<ApiSender>.Instance.P_USER_START_PVE_STAGE(recv => {
          LoadingPopup.Close();

          // Only errno -1 spends a heart locally. Any errno other than -1 or -2014 goes straight
          // to play without a local heart check.
          if (recv["errno"].n == -1) // 아직 하트회복 안됨
          {
            if (AccountManager.CurrentUser.ConsumeHeart())
            {
              SceneLoading.MovePlayPVE();
            }
            else
            {
              ClosePopup();
              LifeRefillPopup.Open();
            }
          }
          else if (recv["errno"].n == -2014) // 서버 하트리필 정지
          {
            ClosePopup();
            LifeRefillPopup.Open();
          }
          else
          {
            SceneLoading.MovePlayPVE();
          }
        });
      }
      else
      {
        // Offline, the local heart count alone decides whether play starts.
        if (AccountManager.CurrentUser.ConsumeHeart())
        {
          SceneLoading.MovePlayPVE();
        }
        else
        {
          ClosePopup();
          LifeRefillPopup.Open();
        }
      }
    }
  }

  public void OnFBLoginPressed()
  {
    // User info is requested whether the login callback reports success or not; only a successful
    // refresh moves to the lobby.
    Singleton<AccountManager>.Instance.FBLogin(false, (bool success) => {
      Singleton<AccountManager>.Instance.RequestUserInfo(0, (bool success2) => {
        if(success2)
        {
          SceneLoading.MoveLobby(2);
        }
      });
    });
  }
}
