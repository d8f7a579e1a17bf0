/*
 * On init, a coroutine waits one frame, loads each static data table from Resources/Data in a
 * fixed order, loads the saved player and quests, then checks the app version against the server
 * before setting _initialized. Initialized therefore stays false until the version check ends,
 * which online can take up to GET_VERSION_TIMEOUT seconds. Validate reruns only the version check,
 * and IsAvailableVersion compares against the last version fetched.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Boots the game's data: loads every table from Resources/Data and checks the app version.
/// </summary>
public class InitManager : Singleton<InitManager>
{
    /// <summary>
    /// Seconds of summed Time.deltaTime the version request may run before it counts as failed.
    /// </summary>
    public const float GET_VERSION_TIMEOUT = 5f;

    // Boards come from Resources/Data/Boards, not from the "boards" AssetBundle.
    public static bool LoadLocalFile = true;

    /// <summary>
    /// Stays empty until a version check succeeds; IsAvailableVersion lets play go on while it is
    /// empty.
    /// </summary>
    private string _version = string.Empty;

    protected override void OnInit()
    {
        StartCoroutine(RunInit());
    }

    IEnumerator RunInit()
    {
        // the scene's other managers (Configure, AuthConfig) wake up first
        yield return null;

        // Runs before the version check, which reads CheckInternet.InternetAvailable.
        CheckInternet.Init();
        LoadData();

        yield return StartCoroutine(RunCheckVersion());

        _initialized = true;
    }

    void LoadData()
    {
        LocalizationData.Init(Load("localizations"));
        ChestData.Init(Load("chests"));
        ExpData.Init(Load("xp"));
        GreetingData.Init(Load("greetings"));
        HPData.Init(Load("hp"));
        ModifierData.Init(Load("modifiers"));
        AttackData.Init(Load("attacks"));
        ObstacleData.Init(Load("obstacles"));
        PowerUpData.Init(Load("powerup items"));
        ShopData.Init(Load("item_shop"));
        UpgradeData.Init(Load("upgrades"));
        WheelData.Init(Load("wheel"));
        QuestData.Init(Load("quests"));
        PackageData.Init(Load("item_packages"));

        // PvEData reads AiData, CreatureData and ObjectiveData
        CreatureData.Init(Load("creatures"));
        CreatureUnlockData.Init(Load("creature_unlock"));
        AiData.Init(Load("ai"));
        AiData.InitName(Load("ai_name"));
        ObjectiveData.Init(Load("objectives"));
        PvEData.Init(Load("pve"));
        PvEData.InitB(Load("pve_abtest"));
        PvEMapData.Init(Load("pve_map"));
        PvPData.Init(Load("pvp"));

        EloData.Init();
        QualifyRound.Init();
        FTUE.Init(new List<FTUEPart>(GetComponentsInChildren<FTUEPart>(true)), false);

        // the saved player reads the tables above
        Singleton<AccountManager>.Instance.LoadFromFile();
        Singleton<QuestManager>.Instance.LoadFromFile();
    }

    static TextAsset Load(string table)
    {
        return Resources.Load<TextAsset>("Data/" + table);
    }

    public bool IsAvailableVersion()
    {
        if (string.IsNullOrEmpty(_version))
        {
            // not checked (offline): play on
            return true;
        }

        string[] current = Application.version.Split('.');
        string[] required = _version.Split('.');
        // Parts are compared as integers from the left, a missing part counting as 0, and each
        // part must parse as an integer: 1.2 against 1.10 gives 2 < 10 and false, while 1.2.0
        // against 1.2 is equal and true.
        for (int i = 0; i < Math.Max(current.Length, required.Length); i++)
        {
            int c = i < current.Length ? int.Parse(current[i]) : 0;
            int r = i < required.Length ? int.Parse(required[i]) : 0;
            if (c != r)
            {
                return c > r;
            }
        }
        return true;
    }

    public void Validate()
    {
        StartCoroutine(RunCheckVersion());
    }

    IEnumerator RunCheckVersion()
    {
        if (CheckInternet.InternetAvailable == false)
        {
            yield break;
        }

        var www = new WWW(AuthConfig.VERSION_URL);
        float timer = 0;
        bool failedWithTimeout = false;

        while (!www.isDone)
        {
            // The timer is checked before it grows, so the loop ends on the first frame after more
            // than 5 seconds have passed.
            if (timer > GET_VERSION_TIMEOUT)
            {
                failedWithTimeout = true;
                break;
            }

            timer += Time.deltaTime;

            yield return null;
        }

        // A timeout or an error marks the game offline and leaves _version as it was.
        if (failedWithTimeout || www.error != null)
        {
            CheckInternet.SetOffLine();

            Debug.LogError(string.Format("{0}, {1}", AuthConfig.VERSION_URL, www.error));
        }
        else
        {
            _version = new JSONObject(www.text)["version"].str;
            Debug.LogFormat("Version {0}, required {1}", Application.version, _version);

            if (IsAvailableVersion() == false)
            {
                WarningPopup.Open("ERROR_TITLE_GENERAL", "MSG_UPDATE_REQUIRED");
            }
        }

        www.Dispose();
    }
}
