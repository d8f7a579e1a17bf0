/*
 * Settings popup that copies the saved minimap preference, the audio switches and the power-gem
 * swap flag into its toggles. The toggle handlers write changes back the other way. The toggles
 * are filled on open and again on every language change while the popup is enabled. Extra buttons
 * reset local data, report PvE stages as finished, unlock all creatures, or connect or disconnect
 * Facebook.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Facebook.Unity;

public class SettingPopup : BasePopup<SettingPopup> {
  /// <summary>
  /// Static copy of the minimap choice, written only by OnMinimapChanged.
  /// </summary>
  public static bool IsMinimapOn = false;
  public Toggle musicToggle = null; // 음악 토글
  public Toggle sfxToggle = null; // 효과음 토글
  public Toggle powerSwapToggle = null; // 파워젬 스왑 토글
  public GameObject goUnlockAllCreatures = null; // 모든 생물 unlock
  public GameObject goStageList = null;
  public GameObject goCompletePvEFTUE = null;
  public GameObject goFacebookConn = null; // 페이스북 코넥트 UI
  public TextMeshProUGUI txtFacebook = null; // FB 코넥트 텍스트
  public Toggle minimap = null; // 미니맵
  public TextMeshProUGUI acctID = null; // 계정 번호
  public TextMeshProUGUI language = null;

  protected override void OnOpen() 
  {
    base.OnOpen();

    ReloadInfo();
  }

  /// <summary>
  /// Subscribing only while enabled, and unsubscribing on disable, keeps language events from
  /// reaching a hidden or destroyed popup.
  /// </summary>
  void OnEnable()
  {
    LanguageManager.LanguageChanged += OnLanguageChanged;
  }

  void OnDisable()
  {
    LanguageManager.LanguageChanged -= OnLanguageChanged;
  }

  void OnLanguageChanged()
  {
    ReloadInfo();
  }

  public void ReloadInfo() 
  {
    // A saved 0 leaves the toggle as it already was; only a positive value switches it on.
    int showMinimap = PlayerPrefs.GetInt("ShowMinimap", 0);
    if (showMinimap > 0)
    {
      minimap.isOn = true;
    }

    musicToggle.isOn = (Singleton<AudioManager>.Instance.MusicOn > 0) ? true : false;
    sfxToggle.isOn = (Singleton<AudioManager>.Instance.SFxOn > 0) ? true : false;
    powerSwapToggle.isOn = Singleton<Configure>.Instance.powerGemSwapActive;

    acctID.text = AccountManager.CurrentUser.AccountNumber;
    language.text = LocalizationData.GetLanguageName(LocalizationData.language);

    // The unlock-all, complete-FTUE and stage-list objects are hidden on every reload.
    goUnlockAllCreatures.SetActive(false);
    goCompletePvEFTUE.SetActive(false);

    goStageList.SetActive(false);

    if(FB.IsLoggedIn)
    {
      txtFacebook.text = LocalizationData.Get("FACEBOOK_DISCONNECT");
    }
    else
    {
      txtFacebook.text = LocalizationData.Get("FACEBOOK_CONNECT");
    }
  }

  public void OnResetPressed() 
  {
    // Wipes every saved preference, including ShowMinimap, before resetting FTUE and returning to
    // login.
    PlayerPrefs.DeleteAll();
    FTUE.ResetAll();
    SceneLoading.MoveLogin();
  }

  public void OnChangeNamePressed() 
  {
    ChangePopup.Open();
  }

  public void OnMinimapChanged()
  {
    if (minimap.isOn)
    {
      IsMinimapOn = true;
      PlayerPrefs.SetInt("ShowMinimap", 1);
    }
    else
    {
      IsMinimapOn = false;
      PlayerPrefs.SetInt("ShowMinimap", 0);
    }
  }

  public void OnMusicChanged()
  {
    if (musicToggle.isOn)
      Singleton<AudioManager>.Instance.MusicOn = 1;
    else
      Singleton<AudioManager>.Instance.MusicOn = 0;
  }

  public void OnFxChanged()
  {
    if (sfxToggle.isOn)
      Singleton<AudioManager>.Instance.SFxOn = 1;
    else
      Singleton<AudioManager>.Instance.SFxOn = 0;
  }

  public void OnLanguagePressed()
  {
    LanguagePopup.Open();
  }

  public void OnPowerSwapChanged()
  {
    if (powerSwapToggle.isOn)
    {
      Singleton<Configure>.Instance.powerGemSwapActive = true;
    } 
    else
    {
      Singleton<Configure>.Instance.powerGemSwapActive = false;
    }
  }

  public void OnAppReviewPressed()
  {
    AppReviewPopup.Open();
    ClosePopup();
  }

  public void OnCSPressed()
  {
  }

  public void OnTestPvEPressed()
  {
    ClosePopup();
    NewPvEPopup.Open();
  }

  public void OnCompletePvEFTUEPressed()
  {
    // The calls are nested so stages 5, 8, 15 and 20 are reported in that order, each after the
    // previous reply. Login is reloaded only after the last reply. The replies themselves are not
    // checked.
    Singleton<ApiSender>.Instance.P_USER_FINISH_PVE_STAGE(5, true, 0, 0, 0, 0, 0, 0, recv => {
      Singleton<ApiSender>.Instance.P_USER_FINISH_PVE_STAGE(8, true, 0, 0, 0, 0, 0, 0, recv1 => 
      {
        Singleton<ApiSender>.Instance.P_USER_FINISH_PVE_STAGE(15, true, 0, 0, 0, 0, 0, 0, recv2 => 
        {
          Singleton<ApiSender>.Instance.P_USER_FINISH_PVE_STAGE(20, true, 0, 0, 0, 0, 0, 0, recv3 => 
          {
            SceneLoading.MoveLogin();
          });
        });
      });
    });
  }

  public void OnUlockAllCreatures()
  {
    Singleton<ApiSender>.Instance.P_USER_UNLOCK_ALL_CREATURE((JSONObject recv) => {
      // Errno 0 and -1 are logged; any other errno is ignored.
      if (recv["errno"].n == 0) 
      {
        Debug.Log("Unlocked all creatures successfully");
      }
      else if (recv["errno"].n == -1) 
      {
        Debug.Log("Login ERR_NETWORK : " + recv.ToString());
      }
    });
  }

  public void OnFacebookConnect()
  {
    if(FB.IsLoggedIn)
    {
      // Logout is followed at once by a user-info request, which does not wait on any logout
      // callback. Only a successful refresh moves to the lobby.
      Singleton<AccountManager>.Instance.FBLogout();
      Singleton<AccountManager>.Instance.RequestUserInfo(0, (bool success2) => {
        if(success2)
        {
          SceneLoading.MoveLobby(2);
        }
      });
    }
    else 
    {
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
}
