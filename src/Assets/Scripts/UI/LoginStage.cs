/*
 * Runs the login screen. On init it sets the version label, sizes the 3D logo to the screen
 * aspect, and starts the splash coroutine. The splash fades out its images, shows the logo and a
 * background chosen from a saved map name, then starts the login sequence unless testing. That
 * sequence waits for InitManager, checks the version, requests login, and sends device analytics.
 * It then goes to the tutorial when the user's PvE stage is zero, or to the lobby otherwise. Every
 * step reports through RunProgress on one shared progress bar.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;
using DG.Tweening;
using Fabric.Answers;

/// <summary>
/// Handle entering the game.
/// </summary>
public class LoginStage : SceneSingleton<LoginStage>
{
    [Header("Text")]
    public TextMeshProUGUI systemMsg;
    public TextMeshProUGUI version;

    [Header("Progress")]
    public Image progressBar;

    [Header("Splash")]
    public Image imgSELTEZA;
    public GameObject logo3D;
    public Canvas MainCanvas;
    public Image imgLogoBG;
    public Text copyright;

    [Header("TESTING")]
    public bool testLoginMAP = false;

    protected override void OnInit()
    {
        string hashNum = string.Empty;

        this.version.text = string.Format("Ver {0}{1}", Application.version, hashNum);

        StartCoroutine(RunSplash());

        var org = this.logo3D.transform.localScale;
        var canvasScaler = this.MainCanvas.GetComponent<CanvasScaler>();

        // Aspect ratio times 0.8, capped at 0.5 by the next line: 1920x1080 gives 1.42, so 0.5 is
        // used; 1080x1920 gives 0.45, which is used as is.
        var scaleFactor = ((float)this.MainCanvas.pixelRect.width / (float)this.MainCanvas.pixelRect.height) * 0.8f;

        this.logo3D.transform.localScale = Vector3.one * (scaleFactor > 0.5f ? 0.5f : scaleFactor);

        // A screen narrower than the reference resolution matches width, e.g. a 4:3 screen (1.33)
        // against a 16:9 reference (1.78) gets 0; otherwise the inspector's setting is kept.
        if (((float)this.MainCanvas.pixelRect.width / (float)this.MainCanvas.pixelRect.height) < (canvasScaler.referenceResolution.x / canvasScaler.referenceResolution.y))
            canvasScaler.matchWidthOrHeight = 0;

        //이 로그는 최초 기종 인식하기위해 유지  
        Debug.LogFormat("ScaleFactor = {0}", scaleFactor);

        systemMsg.text = "Loading information...";
    }

    protected override void OnClose()
    {
    }

    IEnumerator RunSplash()
    {
        yield return new WaitForSeconds(0.1f);

        // The first fade ends at about 2s (1.5s delay plus 0.5s), and the zero-length fade below
        // fires at 2s, so it acts as a timer that swaps the splash for the 3D logo once the fade
        // is done.
        imgSELTEZA.DOFade(0f, 0.5f).SetDelay(1.5f);
        imgLogoBG.DOFade(0f, 0f).SetDelay(2f).OnComplete(() => {
            imgSELTEZA.gameObject.SetActive(false);
            imgLogoBG.gameObject.SetActive(false);
            logo3D.SetActive(true);

            // Falls back to "plains" when no map name is saved; listeners of "ChangeBackground"
            // pick the scene backdrop from it.
            string mapName = SecurityPlayerPrefs.GetString("SPROUTS_PVE_MAP_NAME", "plains");
            Debug.LogFormat("LOGIN MAP NAME - {0}", mapName);

            UnityEventManager.TriggerStringEvent("ChangeBackground", mapName);
        });

        // RunStart begins while the splash tweens are still pending, so login runs alongside the
        // splash rather than after it.
        if (this.testLoginMAP == false)
        {
            StartCoroutine(RunStart());
        }
    }

    IEnumerator MoveTutorial()
    {
        var funnelEvNm = "funnel";
        {
            var dic = new Dictionary<string, object>();
            dic.Add("funnel_step", "scene_load");
            Analytics.CustomEvent(funnelEvNm, dic);
        }
        // Fills the bar to the end over the same half second the coroutine waits before loading.
        RunProgress(1f, 0.5f, "Painting the landscape...");

        yield return new WaitForSeconds(0.5f);

        // The tutorial is PvE stage 1; it and its AI data must be set as current before the PvE
        // scene loads.
        var pData = PvEData.GetStage(1);
        PvEData.Current = pData;
        AiData.Current = pData.aiData;
        SceneLoading.MovePlayPVE(false);
    }

    IEnumerator MoveLobby()
    {
        var funnelEvNm = "funnel";
        {
            var dic = new Dictionary<string, object>();
            dic.Add("funnel_step", "scene_load");
            Analytics.CustomEvent(funnelEvNm, dic);
        }
        RunProgress(1f, 0.5f, "Painting the landscape...");

        //튜토리얼 완료시 얻었던 룰렛, 쿠폰정보를 
        //게임 재시작시 튜토리얼을 진행하지 않으므로, 로그인시 체크해서 처리한다.
        GreetingPopup.IsLoggedIn = true;
        GreetingPopup.IsAvailable = true;

        yield return new WaitForSeconds(0.5f);
        SceneLoading.MoveLobby(2);
    }

    IEnumerator RunStart()
    {
        RunProgress(0.1f, 0.5f, "Checking Version...");
        // This call kills the 0.1 tween started on the line above, so the bar heads straight for
        // 0.65 over 6s and shows this message.
        RunProgress(0.65f, 6f, "Searching for Llamas...");

        yield return new WaitForSeconds(0.1f);
        var funnelEvNm = "funnel";
        {
            var dic = new Dictionary<string, object>();
            dic.Add("funnel_step", "init");
            Analytics.CustomEvent(funnelEvNm, dic);
        }
        // Polls once per frame until initialization has finished.
        while (InitManager.Initialized == false)
        {
            yield return new WaitForEndOfFrame();
        }

        // If the version is not available, nothing further happens here and the bar stays where it
        // is.
        if (InitManager.Instance.IsAvailableVersion() == true)
        {
            AccountManager.Instance.RequestLogin((success) =>
            {
                Debug.LogFormat("Current User = {0}", AccountManager.CurrentUser);
                Debug.LogFormat("User ID = {0}", AccountManager.CurrentUser.UserId);
                Debug.LogFormat("Account ID = {0}", AccountManager.CurrentUser.AccountID);

                // A failed login is fatal only when no server user id exists; a failure with an
                // existing id goes on offline.
                if (success == false && AccountManager.CurrentUser.UserId == 0)
                {
                    // 걍 실패했을때 서버유저가 생성안되면 시작할 수 없다.

                    WarningPopup.Open("ERROR_TITLE_CONNECTION", "ERROR_CONNECTION_CREATE_USER");
                }
                else
                {
                    Debug.LogFormat("Elapsed {0}s for login process", Time.realtimeSinceStartup);

                    #region FABRIC
                    //  로딩시간, OS, CPU 스피드 MHz, CPU Type, 단말기 기종, 그래픽카드 명, 그래픽카드 타입, 그래픽카드 벤더, 그래픽 버전이 API 버전, 사용된 메모리, 그래픽 메모리 사이즈
                    Debug.LogFormat("Fabric app_loading: {0}\n{1}\n{2}\n{3}\n{4}\n{5}\n{6}\n{7}\n{8}\n{9}\n{10}",
                        Time.realtimeSinceStartup, SystemInfo.operatingSystem, SystemInfo.processorFrequency, SystemInfo.processorType, SystemInfo.deviceModel, SystemInfo.graphicsDeviceName, SystemInfo.graphicsDeviceType,
                        SystemInfo.graphicsDeviceVendor, SystemInfo.graphicsDeviceVersion, SystemInfo.graphicsMemorySize, GC.GetTotalMemory(false) / 1048576f);

                    var evTitle = "app_loading";
                    {
                        var dic = new Dictionary<string, object>();
                        dic.Add("AppLoadTime", Time.realtimeSinceStartup);
                        dic.Add("os", SystemInfo.operatingSystem);
                        dic.Add("cpu_speed_mhz", SystemInfo.processorFrequency);
                        dic.Add("cpu_type", SystemInfo.processorType);
                        dic.Add("device_model", SystemInfo.deviceModel);
                        dic.Add("graphic_name", SystemInfo.graphicsDeviceName);
                        dic.Add("graphic_type", SystemInfo.graphicsDeviceType.ToString());
                        dic.Add("graphic_vendor", SystemInfo.graphicsDeviceVendor);
                        dic.Add("graphic_version", SystemInfo.graphicsDeviceVersion);
                        dic.Add("graphic_memory", SystemInfo.graphicsMemorySize);
                        // Managed heap size in MiB from the garbage collector, not device RAM:
                        // 52428800 bytes gives 50.
                        dic.Add("ram_mb", GC.GetTotalMemory(false) / 1048576f);
                        Answers.LogCustom(evTitle, dic);
                    }

                    #endregion

                    if (success != true)
                    {
                        // 오프라인 상태로 진입
                        CheckInternet.SetOffLine();
                    }

                    // A stage number of zero means the tutorial has not been played.
                    if (AccountManager.CurrentUser.PvEStageNo == 0)
                    {
                        StartCoroutine(MoveTutorial());
                    }
                    else
                    {
                        StartCoroutine(MoveLobby());
                    }
                }
            });
        }
    }

    public void RunProgress(float fillTo, float duration, string msg = "Painting the landscape...")
    {
        // Lower targets are ignored, message included, so the bar never moves backward: at 0.65, a
        // call for 0.1 does nothing.
        if (fillTo < progressBar.fillAmount)
            return;

        // Any running fill tween is killed so the new one is the only one driving the bar.
        if (DOTween.IsTweening(this.progressBar))
            DOTween.Kill(this.progressBar);

        systemMsg.text = msg;
        progressBar.DOFillAmount(fillTo, duration);
    }
}
