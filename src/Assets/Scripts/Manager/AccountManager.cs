/*
 * Keeps the signed-in player's User record in step with the game server and with Facebook. OnInit
 * subscribes to socket packets, creates an empty User and starts the Facebook SDK. InitNetwork
 * opens the TCP socket; the server's hello then triggers an auth request, and the auth result
 * reaches the callback stored in _authCallback. API responses enter through OnApiReceiver, which
 * on success routes each command to a P_ handler. Each handler copies server values into
 * _currentUser, saves them with the User Save methods and sends analytics, and only then does the
 * caller's own callback run. Static fields hold room indices and the latest granted chest for
 * other screens to read.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Analytics;
using System;
using System.Linq;
using Facebook.Unity;
using TMPro;

/// <summary>
/// Callback type for RequestLogin and RequestUserInfo; the argument tells whether the login request
/// chain succeeded.
/// </summary>
public delegate void OnLoginCompleted(bool success);
/// <summary>
/// Callback type for FBLogin; true only after the game server answers the Facebook connect call,
/// false when the Graph request fails or no Facebook session exists after the login dialog.
/// </summary>
public delegate void OnFBLoginCompleted(bool isSuccess);

public class AccountManager : Singleton<AccountManager> {

    /// <summary>
    /// The player record that the handlers below read and overwrite; created empty in OnInit and
    /// filled in by P_ACCOUNT_GET_LOGIN.
    /// </summary>
    private User _currentUser;

    private static string _accountName;
    /// <summary>
    /// Set from outside through RoomIndex, and copied into _lastGameRoomIndex only when
    /// SetGameRoomIndex is called.
    /// </summary>
    private static long _roomIndex;
    /// <summary>
    /// Sent with the auth request in _GC_HELLO_NOTI, so the server receives the room of the last
    /// game this client committed; reset to 0 in OnInit.
    /// </summary>
    private static long _lastGameRoomIndex;
    private static string _lastEnemyName;

    /// <summary>
    /// These describe the most recent chest granted through P_USER_ADD_CHEST. They are static so
    /// other screens can read them through the getters without holding the instance, and they keep
    /// their values until the next such response.
    /// </summary>
    private static string _newChestName;
    private static int _newTierBonus;
    private static int _newChestSlotNumber;
    
    /// <summary>
    /// Held from InitNetwork until the first GC_CHECK_AUTH_RES, then cleared, so the callback fires
    /// at most once per InitNetwork call.
    /// </summary>
    private OnServerAuthed _authCallback;
    /// <summary>
    /// Only one Facebook login can be pending: a second FBLogin call replaces this callback before
    /// the first one finishes.
    /// </summary>
    private OnFBLoginCompleted _loginFbCallback;

    #region Propeties
    /// <summary>
    /// Compares userId with the current user's AccountSN. It reads the singleton instance directly,
    /// so the instance and its user must exist before this is called.
    /// </summary>
    public static bool IsLocalPlayer(string userId) {
        if (Singleton<AccountManager>._instance._currentUser.AccountSN.Equals(userId)) {
            return true;
        }
        return false;
    }
    public static string LastEnemyName {
        get { return _lastEnemyName; }
        set { _lastEnemyName = value; }
    }
    /// <summary>
    /// Write-only; the value is used for auth only after SetGameRoomIndex copies it.
    /// </summary>
    public static long RoomIndex {
        set { _roomIndex = value; }
    }
    public static long LastGameRoomIndex {
        get { return _lastGameRoomIndex; }
    }
    /// <summary>
    /// Commits the room index set through RoomIndex as the last game room; _GC_HELLO_NOTI sends
    /// this value on the next auth handshake.
    /// </summary>
    public static void SetGameRoomIndex() {
        _lastGameRoomIndex = _roomIndex;
    }
    #endregion

    /// <summary>
    /// Returns null while no AccountManager instance exists, so callers that may run before
    /// initialization must check for null.
    /// </summary>
    public static User CurrentUser {
        get {
            if (Singleton<AccountManager>._instance == null) return null;
            return Singleton<AccountManager>._instance._currentUser;
        }
    }
    public static string NewChestName {
        get { return _newChestName; }
    }
    public static int NewTierBonus {
        get { return _newTierBonus; }
    }
    public static int NewChestSlotNumber {
        get { return _newChestSlotNumber; }
    }

    /// <summary>
    /// Subscribes to packet events first, so hello and auth packets that arrive later are not
    /// missed. It then resets the collect counters used by the reward screens and creates a fresh
    /// User keyed by the AccountSN held in StoreManager.
    /// </summary>
    protected override void OnInit() {
        UnityEventManager.StartListeningPacketEvent("OnPacket", OnPacket);
        UICollectStar.AddStars = 0;
        UICollectPvP.AddGolds = 0;
        UICollectPvP.AddMedals = 0;

        _currentUser = new User();
        _currentUser.AccountSN = Singleton<StoreManager>.Instance.AccountSN;
        _roomIndex = 0;
        _lastGameRoomIndex = 0;

        // When the Facebook SDK is already running, this only logs an app activation and marks the
        // manager ready. Otherwise initialization finishes in FBInitCallback.
        if (!FB.IsInitialized) {
            FB.Init(FBInitCallback, OnFBHideUnity);
        }
        else {
            FB.ActivateApp();
            _initialized = true;
        }
    }

    #region Facebook
    private void FBInitCallback() {
        if (FB.IsInitialized) {
            FB.ActivateApp();
        }
        else {
            Debug.Log("Failed to Initialize the Facebook SDK");
        }
        // Set even when the SDK failed to start, so a Facebook failure never leaves the manager
        // uninitialized; later login calls will then find no session.
        _initialized = true;
    }

    /// <summary>
    /// Called by the SDK when its UI covers or uncovers the game. Setting Time.timeScale to 0
    /// pauses time-scaled game logic while the game is hidden, and 1 resumes it.
    /// </summary>
    private void OnFBHideUnity(bool isGameShown) {
        if (!isGameShown) {
            Time.timeScale = 0;
        }
        else {
            Time.timeScale = 1;
        }
    }

    private bool _bFirstTime;
    /// <summary>
    /// Opens the Facebook login dialog with profile and email permissions. bFirstTime is kept in a
    /// field because it is sent later, from inside the Graph callback, as 1 or 0.
    /// </summary>
    public void FBLogin(bool bFirstTime, OnFBLoginCompleted callback) {
        _bFirstTime = bFirstTime;
        _loginFbCallback = callback;
        var perms = new List<string>() { "public_profile", "email" };
        FB.LogInWithReadPermissions(perms, FBAuthCallback);
    }

    /// <summary>
    /// Checks FB.IsLoggedIn rather than the result's own fields, so any outcome that leaves no
    /// session takes the failure branch and calls back false.
    /// </summary>
    private void FBAuthCallback(ILoginResult result) {
        if (FB.IsLoggedIn) {
            // AccessToken class will have session details
            var aToken = Facebook.Unity.AccessToken.CurrentAccessToken;
            Debug.Log(aToken.UserId);
            // Fetches profile fields from the Graph API. Only name and location are read below,
            // and each falls back to an empty string when the key is absent.
            FB.API("me/?fields=name,email,location,currency", Facebook.Unity.HttpMethod.GET, graphResult => {
                if (graphResult.Error != null) {
                    Debug.Log("FB.API result = null");
                    if (_loginFbCallback != null) {
                        _loginFbCallback(false);
                    }
                }
                else {
                    var dict = graphResult.ResultDictionary;
                    Debug.Log("FB UserInfo = " + graphResult.RawResult);

                    string Name = string.Empty;
                    if (dict.ContainsKey("name")) {
                        Name = dict["name"].ToString();
                    }
                    string From = string.Empty;
                    if (dict.ContainsKey("location")) {
                        From = dict["location"].ToString();
                    }

                    // Registers the Facebook user id with the game server, together with the
                    // current PvE stage. The stored Facebook ID is set and success is reported
                    // only once this server call answers.
                    Singleton<ApiSender>.Instance.P_ACCOUNT_CONNECT_FACEBOOK(
                        1, aToken.UserId, Name, From, (_bFirstTime ? 1 : 0), _currentUser.PvEStageNo,
                        recv => {
                            Singleton<StoreManager>.Instance.SetFacebookID(aToken.UserId);
                            if (_loginFbCallback != null) {
                                _loginFbCallback(true);
                            }
                        }
                    );
                }
            });
        }
        else {
            Debug.Log("User cancelled login");
            if (_loginFbCallback != null) {
                _loginFbCallback(false);
            }
        }
    }

    /// <summary>
    /// Ends the SDK session and stores an empty Facebook ID; unlike login, no game server call is
    /// made.
    /// </summary>
    public void FBLogout() {
        FB.LogOut();
        Singleton<StoreManager>.Instance.SetFacebookID(string.Empty);
    }
    #endregion

    /// <summary>
    /// Removes the packet listener added in OnInit, using the same event name and handler.
    /// </summary>
    protected override void OnClose() {
        UnityEventManager.StopListeningPacketEvent("OnPacket", OnPacket);
    }

    /// <summary>
    /// Builds one entry per team creature whose cData is set, in team order, taking that creature's
    /// attack_layout value. Creatures without cData are skipped, so the list can be shorter than
    /// the team.
    /// </summary>
    public List<int> GetTotalHPs() {
        List<int> hpList = new List<int>();
        for (int i = 0; i < _currentUser.teamCreatures.Count; i++) {
            var creature = _currentUser.teamCreatures[i].cData;
            if (creature != null) {
                hpList.Add(creature.attack_layout);
            }
        }
        return hpList;
    }

    public List<UserCreature> GetTeamCreatures() {
        return _currentUser.teamCreatures;
    }
    public List<UserCreature> GetHasCreatures() {
        return _currentUser.hasCreatures;
    }

    /// <summary>
    /// Reloads the user from local storage into the existing User object; it does not contact the
    /// server.
    /// </summary>
    public void LoadFromFile() {
        _currentUser.LoadFromFile();
    }

    /// <summary>
    /// Login chain: a login request, then a heart recharge request, with the daily quest fetch sent
    /// alongside it. The heart count and last charge time are read before the request, so the
    /// recharge is based on the values held when login began.
    /// </summary>
    public void RequestLogin(OnLoginCompleted callback) {
        string accountSN = Singleton<StoreManager>.Instance.AccountSN;
        int isFacebookConnected = 0;
        if (FB.IsLoggedIn) {
            isFacebookConnected = 1;
        }
        int heart = _currentUser.Heart;
        DateTime lastHeartChargeTime = _currentUser.LastHeartChargeTime;
        Debug.LogFormat("RequestLogin={0},{1}", isFacebookConnected, accountSN);

        // Advances the login screen's progress display while the server call runs.
        SceneSingleton<LoginStage>.Instance.RunProgress(0.95f, 10f, "Waking up creatures...");
        Singleton<ApiSender>.Instance.P_ACCOUNT_GET_LOGIN_NPSN(accountSN, isFacebookConnected, _currentUser.PvEStageNo,
            recv => {
                if ((int)recv["errno"].n == (int)ErrNo.E_OK) {
                    // Adds one heart for each full 1500 seconds since the last charge, capped at
                    // 5. Example: 2 hearts and 3700 seconds give 2 + 2 = 4, while 4 hearts and
                    // 4000 seconds give min(4 + 2, 5) = 5. The timestamp is then reset to now, so
                    // any partial period left over is dropped.
                    double diffInSeconds = (DateTime.UtcNow - lastHeartChargeTime).TotalSeconds;
                    heart = Math.Min(heart + (int)(diffInSeconds / 1500), 5);
                    _currentUser.LastHeartChargeTime = DateTime.UtcNow;

                    SceneSingleton<LoginStage>.Instance.RunProgress(0.95f, 1.5f, "Replenishing lives...");
                    // The recalculated count goes to the server together with the user's
                    // HeartSeqStr.
                    Singleton<ApiSender>.Instance.P_USER_CHARGE_HEART(heart, _currentUser.HeartSeqStr,
                        recv2 => {
                            if ((int)recv["errno"].n == (int)ErrNo.E_OK) {
                                // 최초 로그인
                                var parameters = new Dictionary<string, object>();
                                // Login funnel analytics and the login event are sent, and the
                                // caller is told of success, only once the recharge response
                                // arrives.
                                parameters.Add("funnel_step", "login");
                                Analytics.CustomEvent("funnel", parameters);

                                Fabric.Answers.Answers.LogLogin("TOY", true, null);

                                callback(true);
                            } else if ((int)recv["errno"].n == (int)ErrNo.ERR_NETWORK) {
                                Fabric.Answers.Answers.LogLogin("TOY", false, new Dictionary<string, object> { { "error", "err_network" } });

                                Debug.Log("Login ERR_NETWORK : " + recv);
                                callback(false);
                            }
                        }
                    );

                    // Sent right after the recharge request without waiting for it. Its callback
                    // is empty, so any local effect comes from P_USER_GET_DAILY_QUEST when the
                    // response is routed through OnApiReceiver.
                    Singleton<ApiSender>.Instance.P_USER_GET_DAILY_QUEST(recv2 => { });
                }
                else if ((int)recv["errno"].n == (int)ErrNo.ERR_NETWORK) {
                    Fabric.Answers.Answers.LogLogin("TOY", false, new Dictionary<string, object> { { "error", "err_network" } });

                    Debug.Log("Login ERR_NETWORK : " + recv);
                    callback(false);
                }
            }
        );
    }

    /// <summary>
    /// Refreshes account data without the heart regeneration of RequestLogin. addPvEStageNo is sent
    /// in place of the stored stage, and the heart count is resent unchanged. The caller is told of
    /// success before the follow-up recharge and daily quest requests go out, and any errno other
    /// than E_OK reports false.
    /// </summary>
    public void RequestUserInfo(int addPvEStageNo, OnLoginCompleted callback) {
        string accountSN = Singleton<StoreManager>.Instance.AccountSN;
        int isFacebookConnected = 0;
        if (FB.IsLoggedIn) {
            isFacebookConnected = 1;
        }
        int heart = _currentUser.Heart;
        Debug.LogFormat("RequestLogin={0},{1}", isFacebookConnected, accountSN);

        Singleton<ApiSender>.Instance.P_ACCOUNT_GET_LOGIN_NPSN(accountSN, isFacebookConnected, addPvEStageNo,
            recv => {
                if ((int)recv["errno"].n == (int)ErrNo.E_OK) {
                    // The charge time is reset to now even though no hearts were added, so
                    // regeneration in a later RequestLogin counts from this moment.
                    _currentUser.LastHeartChargeTime = DateTime.UtcNow;
                    callback(true);

                    Singleton<ApiSender>.Instance.P_USER_CHARGE_HEART(heart, _currentUser.HeartSeqStr, recv2 => { });
                    Singleton<ApiSender>.Instance.P_USER_GET_DAILY_QUEST(recv2 => { });
                }
                else {
                    callback(false);
                }
            }
        );
    }

    /// <summary>
    /// Revalidates through InitManager when the app regains focus with internet, except on the
    /// first focus gain. Trace: initialFocus starts false; the first call with true skips
    /// validation and sets initialFocus to true, where it then stays; calls with false before that
    /// leave it false.
    /// </summary>
    void OnApplicationFocus(bool focusStatus) {
        if (focusStatus && initialFocus && CheckInternet.InternetAvailable) {
            Singleton<InitManager>.Instance.Validate();
        }
        initialFocus = initialFocus ? true : focusStatus;
    }
    private bool initialFocus;

    /// <summary>
    /// Opens the TCP socket and reports only a failed open here. Success is reported later by
    /// _GC_CHECK_AUTH_RES, after the server's hello and the auth exchange. A null callback is
    /// allowed.
    /// </summary>
    public void InitNetwork(OnServerAuthed callback = null) {
        _authCallback = callback;

        Singleton<NetworkManager>.Instance.InitTCPSocket(recv => {
            if (recv == false) {
                if (_authCallback != null) {
                    _authCallback(false);
                }
            }
        });
    }

    /// <summary>
    /// Dispatches socket packets by protocol id; protocols not listed here are ignored.
    /// </summary>
    private void OnPacket(SCPacket packet) {
        switch ((GCProtocol)packet.proto) {
            case GCProtocol.GC_HELLO_NOTI: {
                    _GC_HELLO_NOTI(packet);
                    break;
                }
            case GCProtocol.GC_CHECK_AUTH_RES: {
                    _GC_CHECK_AUTH_RES(packet);
                    break;
                }
            case GCProtocol.GC_SERVER_NOTICE_NOTI: {
                    _GC_SERVER_NOTICE(packet);
                    break;
                }
        }
    }

    /// <summary>
    /// Answers the server hello with the account serial, user name and last game room index. This
    /// starts the auth exchange that GC_CHECK_AUTH_RES answers.
    /// </summary>
    private void _GC_HELLO_NOTI(SCPacket pkt) {
        NetworkSender.SendAuth(_currentUser.AccountSN, _currentUser.UserName, _lastGameRoomIndex);
    }

    /// <summary>
    /// Sign-in closes the account popup, reconnect moves the player to the lobby with a cross fade,
    /// and any other code is only logged. Both sign-in and reconnect count as success for the
    /// stored callback.
    /// </summary>
    private void _GC_CHECK_AUTH_RES(SCPacket pkt) {
        GC_CheckAuthRes res = pkt as GC_CheckAuthRes;
        if (res.kReturnCode == (int)ReturnCode.CC_RETURN_SIGNIN) {  // success
            BasePopup<AccountPopup>.Close();
            Debug.Log(string.Format("{0} has signed in successfully", _currentUser.AccountSN));
        }
        else if (res.kReturnCode == (int)ReturnCode.CC_RETURN_RECONNECT) {    // reconnect
            SceneLoading.MoveLobby(FaderType.CROSS_FADE);
        }
        else {
            Debug.Log(string.Format("{0} has failed to authenticate : {1} code:({2})", _currentUser.AccountSN, res.szSvrMsg, res.kReturnCode));
        }
        if (_authCallback != null) {
            _authCallback(res.kReturnCode == (int)ReturnCode.CC_RETURN_SIGNIN || res.kReturnCode == (int)ReturnCode.CC_RETURN_RECONNECT);
            // Cleared so that a later auth response without a new InitNetwork call does not run
            // the old callback again.
            _authCallback = null;
        }
    }

    /// <summary>
    /// Shows the server's notice text in a warning popup.
    /// </summary>
    private void _GC_SERVER_NOTICE(SCPacket pkt) {
        GC_ServerNotice res = pkt as GC_ServerNotice;
        WarningPopup.Open("SERVER_NOTICE", res.msg);
    }

    /// <summary>
    /// Entry point for every API response. It reads the command and errno, runs the matching
    /// handler only when errno is E_OK, and then always passes the raw response to callback. A
    /// callback that reads CurrentUser therefore sees the values the handler has just written. On
    /// error nothing local changes and only the errno is logged.
    /// </summary>
    public void OnApiReceiver(JSONObject jsonObject, OnApiCallBack callback) {
        ApiProtocol protocol = (ApiProtocol)(int)jsonObject["cmd"].n;
        int errno = (int)jsonObject["errno"].n;

        if (errno == (int)ErrNo.E_OK) {
            switch (protocol) {
                case ApiProtocol.P_HEALTH_CHECK:
                    P_HEALTH_CHECK(jsonObject);
                    break;

                // The login-by-NPSN command is handled by P_ACCOUNT_GET_LOGIN, which rebuilds the
                // whole user.
                case ApiProtocol.P_ACCOUNT_GET_LOGIN_NPSN:
                    P_ACCOUNT_GET_LOGIN(jsonObject);
                    break;
                case ApiProtocol.P_USER_CHANGE_NAME:
                    P_USER_CHANGE_NAME(jsonObject);
                    break;

                case ApiProtocol.P_USER_SET_DATA:
                    P_USER_SET_DATA(jsonObject);
                    break;

                case ApiProtocol.P_USER_DROP:
                    P_USER_DROP(jsonObject);
                    break;
                case ApiProtocol.P_USER_DROP_BY_ACCOUNT_ID:
                    P_USER_DROP_BY_ACCOUNT_ID(jsonObject);
                    break;
                case ApiProtocol.P_USER_DROP_BY_DEVICE_ID:
                    P_USER_DROP_BY_DEVICE_ID(jsonObject);
                    break;

                case ApiProtocol.P_USER_SET_CREATURE:
                    P_USER_SET_CREATURE(jsonObject);
                    break;

                case ApiProtocol.P_USER_CHOOSE_3RD_CREATURE:
                    P_USER_CHOOSE_3RD_CREATURE(jsonObject);
                    break;

                case ApiProtocol.P_USER_UPGRADE_CREATURE:
                    P_USER_UPGRADE_CREATURE(jsonObject);
                    break;

                case ApiProtocol.P_USER_SWAP_CREATURE:
                    P_USER_SWAP_CREATURE(jsonObject);
                    break;
                case ApiProtocol.P_USER_EQUIP_CREATURE:
                    P_USER_EQUIP_CREATURE(jsonObject);
                    break;

                case ApiProtocol.P_USER_RESET_CREATURE_LEVEL:
                    P_USER_RESET_CREATURE_LEVEL(jsonObject);
                    break;

                case ApiProtocol.P_USER_SET_FTUE_COMPLETE:
                    P_USER_SET_FTUE_COMPLETE(jsonObject);
                    break;

                case ApiProtocol.P_USER_UNLOCK_ALL_CREATURE:
                    P_USER_UNLOCK_ALL_CREATURE(jsonObject);
                    break;

                // The four chest-opening sources share one handler; the protocol is passed on so
                // analytics can tag the source.
                case ApiProtocol.P_USER_GACHA_OPEN_PVE:
                case ApiProtocol.P_USER_GACHA_OPEN_TROPHY:
                case ApiProtocol.P_USER_GACHA_OPEN_SHOP:
                case ApiProtocol.P_USER_GACHA_OPEN_IN_SLOT:
                    P_USER_GACHA_OPEN(jsonObject, protocol);
                    break;

                // All three add-chest commands only record the new chest's details in the static
                // fields.
                case ApiProtocol.P_USER_ADD_PVP_CHEST:
                case ApiProtocol.P_USER_ADD_CHEST_WITH_STAR:
                case ApiProtocol.P_USER_ADD_CHEST_WITH_FTUE:
                    P_USER_ADD_CHEST(jsonObject);
                    break;

                // No local change for this command; the callback still receives the response.
                case ApiProtocol.P_USER_GET_CHEST:
                    break;

                case ApiProtocol.P_USER_UNLOCK_CHEST:
                    P_USER_UNLOCK_CHEST(jsonObject);
                    break;

                case ApiProtocol.P_USER_START_PVE_STAGE:
                    P_USER_START_PVE_STAGE(jsonObject);
                    break;

                case ApiProtocol.P_USER_FINISH_PVE_STAGE:
                    P_USER_FINISH_PVE_STAGE(jsonObject);
                    break;

                case ApiProtocol.P_USER_FINISH_PVP_STAGE:
                    P_USER_FINISH_PVP_STAGE(jsonObject);
                    break;

                case ApiProtocol.P_USER_COLLECT_PVE_REWARD:
                    P_USER_COLLECT_PVE_REWARD(jsonObject);
                    break;

                case ApiProtocol.P_USER_RESTORE_PVE_STAGE:
                    P_USER_RESTORE_PVE_STAGE(jsonObject);
                    break;

                case ApiProtocol.P_USER_EXCHANGE_DIAMOND_TO_GOLD:
                    P_USER_EXCHANGE_DIAMOND_TO_GOLD(jsonObject);
                    break;

                case ApiProtocol.P_USER_SET_MAX_HEART:
                    P_USER_SET_MAX_HEART(jsonObject);
                    break;

                case ApiProtocol.P_USER_CHARGE_HEART:
                    P_USER_CHARGE_HEART(jsonObject);
                    break;

                // IAP setup responses need no local change.
                case ApiProtocol.P_SHOP_INIT_IAP:
                    P_DO_NOTHING(jsonObject);
                    break;

                // Store, platform and test purchase responses all share P_SHOP_BUY_ITEM.
                case ApiProtocol.P_SHOP_BUY_ITEM:
                case ApiProtocol.P_SHOP_BUY_ITEM_GOOGLE:
                case ApiProtocol.P_SHOP_BUY_ITEM_APPLE:
                case ApiProtocol.P_SHOP_BUY_ITEM_TEST:
                    P_SHOP_BUY_ITEM(jsonObject);
                    break;

                case ApiProtocol.P_USER_BUY_ITEM:
                    P_USER_BUY_ITEM(jsonObject);
                    break;

                case ApiProtocol.P_USER_GET_DAILY_QUEST:
                    P_USER_GET_DAILY_QUEST(jsonObject);
                    break;

                case ApiProtocol.P_USER_SET_DAILY_QUEST_CLAIM:
                    P_USER_SET_DAILY_QUEST_CLAIM(jsonObject);
                    break;

                case ApiProtocol.P_USER_GET_ACHIEVEMENT:
                    P_USER_GET_ACHIEVEMENT(jsonObject);
                    break;

                case ApiProtocol.P_USER_SET_ACHIEVEMENT_CLAIM:
                    P_USER_SET_ACHIEVEMENT_CLAIM(jsonObject);
                    break;

                case ApiProtocol.P_USER_SET_DAILY_SPIN:
                    P_USER_SET_DAILY_SPIN(jsonObject);
                    break;
            }
        }
        else {
            Debug.Log("ErrNo : " + protocol + "(" + errno + ")");
        }

        if (callback != null) {
            callback(jsonObject);
        }
    }

    /// <summary>
    /// Leaves local state untouched; the response still reaches the callback in OnApiReceiver.
    /// </summary>
    void P_DO_NOTHING(JSONObject jsonObj) {

    }

    /// <summary>
    /// Same as P_DO_NOTHING: a success response changes nothing locally.
    /// </summary>
    void P_HEALTH_CHECK(JSONObject jsonObj) {
    }

    /// <summary>
    /// Rebuilds the user from a full login response. Creatures are removed before the user_id
    /// check, so a response without user_id leaves the creature list empty and shows an error on
    /// the login screen.
    /// </summary>
    void P_ACCOUNT_GET_LOGIN(JSONObject jsonObj) {
        JSONObject info = jsonObj["info"];
        if (info == null) return;

        _currentUser.RemoveCreatures();
        if (info.GetField("user_id") != null) {
            _currentUser.AccountID = (long)info["account_id"].n;
            _currentUser.UserId = (long)info["user_id"].n;
            _currentUser.LastLoginDate = (long)info["login_date"].n;
            _currentUser.UserName = info["user_name"].str;
            _currentUser.PvpWinCnt = (int)info["pvp_win_cnt"].n;
            _currentUser.PvpLossCnt = (int)info["pvp_loss_cnt"].n;
            _currentUser.CurrentLv = (int)info["player_level"].n;
            // CurrentExp is filled from the creature upgrade count, the same key P_USER_SET_DATA
            // reads.
            _currentUser.CurrentExp = (int)info["creature_upgrade_cnt"].n;
            _currentUser.PvpTier = (int)info["pvp_tier"].n;
            _currentUser.PvpTierName = info["pvp_tier_name"].str;
            _currentUser.CurrentGold = (int)info["gold_cnt"].n;
            _currentUser.CurrentGem = (int)info["diamond_cnt"].n;
            _currentUser.ChestSlotCnt = (int)info["chest_slot_cnt"].n;
            _currentUser.CurrentMedal = (int)info["running_medal_cnt"].n;
            _currentUser.AccumulatedMedal = (int)info["accumulated_medal_cnt"].n;
            _currentUser.TrophyCnt1 = (int)info["trophy_cnt1"].n;
            _currentUser.TrophyCnt2 = (int)info["trophy_cnt2"].n;
            _currentUser.TrophyQuestStarttime1 = (long)info["trophy_quest_starttime1"].n;
            _currentUser.TrophyQuestStarttime2 = (long)info["trophy_quest_starttime2"].n;
            _currentUser.QrCompleted = (int)info["is_qr_completed"].n;
            _currentUser.FtueCompleted = (int)info["is_ftue_completed"].n;
            _currentUser.FtueChestCnt = (int)info["ftue_chest_cnt"].n;
            _currentUser.PvEStageNo = (int)info["pve_stage_no"].n;
            _currentUser.PvEStageRewardNo = (int)info["pve_last_reward_stage"].n;
            _currentUser.BuyPackageNo = (int)info["buy_starterpack_no"].n;

            // The server date initializes TimeManager before any date below is converted with
            // TimeManager.ToServerDate, so this must stay ahead of the ad-view and chest parsing.
            DateTime serverDttm = DateTime.Parse(info["server_date"].str);
            TimeManager.Init(serverDttm.ToUniversalTime());

            // These per-session counters restart at zero on every login.
            _currentUser.consecutiveWin = 0;
            _currentUser.consecutiveLoss = 0;
            _currentUser.failSameStageCnt = 0;

            // The quest that started earlier goes to slot 0. Example: start times 500 and 300 take
            // the else branch, so the second counter and start time fill slot 0 and the first fill
            // slot 1. Equal times keep the server's order.
            if (_currentUser.TrophyQuestStarttime1 <= _currentUser.TrophyQuestStarttime2) {
                _currentUser.hasTrophyQuests[0].From(_currentUser.TrophyCnt1, _currentUser.TrophyQuestStarttime1);
                _currentUser.hasTrophyQuests[1].From(_currentUser.TrophyCnt2, _currentUser.TrophyQuestStarttime2);
            }
            else {
                _currentUser.hasTrophyQuests[1].From(_currentUser.TrophyCnt1, _currentUser.TrophyQuestStarttime1);
                _currentUser.hasTrophyQuests[0].From(_currentUser.TrophyCnt2, _currentUser.TrophyQuestStarttime2);
            }

            _currentUser.AdViewCount = (int)info["ad_view_cnt"].n;
            _currentUser.DailySpinCoolTime = (int)info["ad_cooltime"].n;
            // Daily spin counts as on only when the value is exactly 1.
            _currentUser.DailySpinOn = (int)info["daily_spin"].n == 1;
            // When an ad view time is present, the next allowed view is that time in server terms
            // plus the cooldown in seconds. An empty value keeps the previous AdViewAvailableTime.
            string adviewstr = info["ad_view_time"].str;
            if (!string.IsNullOrEmpty(adviewstr)) {
                _currentUser.AdViewAvailableTime = TimeManager.ToServerDate(DateTime.Parse(info["ad_view_time"].str).ToUniversalTime()).AddSeconds(_currentUser.DailySpinCoolTime);
            }
            // With no views left and the cooldown already over, the count is restored to 2
            // locally. The ADVIEW case of P_USER_SET_DAILY_SPIN applies the same rule.
            if (_currentUser.AdViewCount == 0 && _currentUser.AdViewAvailableTime < DateTime.UtcNow) {
                _currentUser.AdViewCount = 2;
            }

            // The user id and name are also kept in SecurityPlayerPrefs under fixed keys;
            // P_USER_CHANGE_NAME updates the same name key.
            SecurityPlayerPrefs.SetString("SPROUTS_USER_ID", _currentUser.UserId.ToString());
            SecurityPlayerPrefs.SetString("SPROUTS_USER_NAME", _currentUser.UserName);

            // A completed flag of 1 marks all qualifying rounds done; otherwise progress follows
            // the PvP win count.
            if (_currentUser.QrCompleted == 1) {
                QualifyRound.CompleteAll();
            }
            else {
                QualifyRound.Complete(_currentUser.PvpWinCnt);
            }

            // Each creature entry is added by name, and entries with a positive a_idx also record
            // their c_lvl id under that index. Duplicate a_idx values make Dictionary.Add throw,
            // which stops the rest of this handler.
            if (info["creatures"].IsArray) {
                // 전체 크리처 리스트 얻기
                JSONObject array = info["creatures"];
                Dictionary<int, int> teamIndexs = new Dictionary<int, int>();
                for (int i = 0; i < array.list.Count; i++) {
                    JSONObject data = array[i];
                    if (data == null || data.keys.Count == 0) continue;

                    int levelId = (int)data["c_lvl"].n;
                    string creatureName = data["name"].str;
                    int count = (int)data["cnt"].n;
                    int level = (int)data["level"].n;
                    int teamIndex = (int)data["a_idx"].n;

                    _currentUser.AddCreature(creatureName, count, level);

                    if (teamIndex > 0) {
                        teamIndexs.Add(teamIndex, levelId);
                    }
                }
                // 팀 설정
                for (int i = 1; i <= 3; i++) {
                    // Team slots are filled in index order 1 to 3, whatever order the creatures
                    // arrived in. Missing indices are skipped, and indices above 3 are ignored.
                    if (teamIndexs.ContainsKey(i))
                        _currentUser.AddTeam(teamIndexs[i]);
                }
            }

            // Chest slots are cleared first, so a login with no chests leaves every slot empty.
            // The chests value may be null, an array or a single object, and the branches below
            // handle each case.
            _currentUser.ClearChests();
            if (!info["chests"].IsNull) {
                if (info["chests"].IsArray) {
                    JSONObject array = info["chests"];
                    for (int i = 0; i < array.list.Count; i++) {
                        JSONObject data = array[i];
                        if (data == null || data.keys.Count == 0) continue;

                        string chestName = data["name"].str;
                        int tierBonus = (int)data["tier_bonus"].n;
                        int slotNumber = (int)data["chest_slot_number"].n;
                        long openReqDate = (long)data["open_request_datetime"].n;
                        UserChest uChest = new UserChest();

                        // A string open_request_datetime2 takes precedence and is converted to
                        // server time; otherwise the numeric open_request_datetime is used as
                        // given.
                        if (!data["open_request_datetime2"].IsNull) {
                            DateTime opendttmUtc = DateTime.Parse(data["open_request_datetime2"].str).ToUniversalTime();
                            uChest.From(chestName, tierBonus, TimeManager.ToServerDate(opendttmUtc));
                        }
                        else {
                            uChest.From(chestName, tierBonus, openReqDate);
                        }
                        // The chest is stored at the index given by chest_slot_number, which must
                        // be a valid index into HasChestList.
                        _currentUser.HasChestList[slotNumber] = uChest;
                    }
                }
                else {
                    // A single chest sent as an object rather than as a one-element array; it is
                    // parsed exactly like an array entry.
                    JSONObject data = info["chests"];
                    string chestName = data["name"].str;
                    int tierBonus = (int)data["tier_bonus"].n;
                    int slotNumber = (int)data["chest_slot_number"].n;
                    long openReqDate = (long)data["open_request_datetime"].n;
                    UserChest uChest = new UserChest();
                    if (!data["open_request_datetime2"].IsNull) {
                        DateTime opendttmUtc = DateTime.Parse(data["open_request_datetime2"].str).ToUniversalTime();
                        uChest.From(chestName, tierBonus, TimeManager.ToServerDate(opendttmUtc));
                    }
                    else {
                        uChest.From(chestName, tierBonus, openReqDate);
                    }
                    _currentUser.HasChestList[slotNumber] = uChest;
                }
            }

            // Saves every section that was just overwritten, then reloads PvP state and raises
            // ReloadGacha so listeners refresh.
            _currentUser.SaveExp();
            _currentUser.SaveCurrency();
            _currentUser.SaveMedal();
            _currentUser.SavePvPWinCount();
            _currentUser.SavePvPTier();
            _currentUser.SaveTrophyQuests();
            _currentUser.SaveFtueComplete();
            _currentUser.SaveAdView();

            _currentUser.SaveTeam();
            _currentUser.SaveCreatures();
            _currentUser.SaveChests();

            _currentUser.SavePvE();

            _currentUser.ReloadPvP();

            UnityEventManager.TriggerEvent("ReloadGacha");
        }
        else {
            // Reached when the response has info but no user_id. The user keeps its old fields,
            // apart from the creatures already removed above.
            SceneSingleton<LoginStage>.Instance.systemMsg.text = "Something went wrong (id not found)...";
        }
    }
        
    /// <summary>
    /// Applies the server-confirmed name and mirrors it in SecurityPlayerPrefs.
    /// </summary>
    void P_USER_CHANGE_NAME(JSONObject jsonObj) {
        JSONObject info = jsonObj["info"];
        if (info == null) return;

        _currentUser.UserName = info["user_name"].str;

        SecurityPlayerPrefs.SetString("SPROUTS_USER_NAME", _currentUser.UserName);
    }

    /// <summary>
    /// Copies profile, currency and progress fields from the server, sets Status to S and saves the
    /// changed sections. Unlike login, it does not touch creatures, chests or hearts.
    /// </summary>
    void P_USER_SET_DATA(JSONObject jsonObj) {
        JSONObject info = jsonObj["info"];
        if (info == null) return;

        _currentUser.UserName = info["user_name"].str;
        _currentUser.CurrentLv = (int)info["player_level"].n;
        _currentUser.CurrentExp = (int)info["creature_upgrade_cnt"].n;
        _currentUser.PvpTier = (int)info["pvp_tier"].n;
        _currentUser.PvpTierName = info["pvp_tier_name"].str;
        _currentUser.CurrentGold = (int)info["gold_cnt"].n;
        _currentUser.CurrentGem = (int)info["diamond_cnt"].n;
        _currentUser.CurrentMedal = (int)info["running_medal_cnt"].n;
        _currentUser.AccumulatedMedal = (int)info["accumulated_medal_cnt"].n;
        _currentUser.FtueCompleted = (int)info["is_ftue_completed"].n;
        _currentUser.RegDate = (long)info["reg_date"].n;

        _currentUser.Status = "S";
        _currentUser.SaveExp();
        _currentUser.SaveCurrency();
        _currentUser.SaveMedal();
        _currentUser.SavePvPTier();
        _currentUser.SaveFtueComplete();
        _currentUser.ReloadPvP();
    }

    /// <summary>
    /// This handler, the two other drop handlers and P_USER_SET_CREATURE only check that info is
    /// present; they change nothing locally.
    /// </summary>
    void P_USER_DROP(JSONObject jsonObj) {
        JSONObject info = jsonObj["info"];
        if (info == null) return;
    }

    void P_USER_DROP_BY_ACCOUNT_ID(JSONObject jsonObj) {
        JSONObject info = jsonObj["info"];
        if (info == null) return;
    }

    void P_USER_DROP_BY_DEVICE_ID(JSONObject jsonObj) {
        JSONObject info = jsonObj["info"];
        if (info == null) return;
    }

    void P_USER_SET_CREATURE(JSONObject jsonObj) {
        JSONObject info = jsonObj["info"];
        if (info == null) return;
    }

    /// <summary>
    /// Swaps one team member: the old creature level id leaves the team, the new one joins, and the
    /// team is saved.
    /// </summary>
    void P_USER_CHOOSE_3RD_CREATURE(JSONObject jsonObj) {
        JSONObject info = jsonObj["info"];
        if (info == null) return;

        int oldLevelId = (int)info["creature_level_id_old"].n;
        int newLevelId = (int)info["creature_level_id_new"].n;

        _currentUser.RemoveTeam(oldLevelId);
        _currentUser.AddTeam(newLevelId);

        _currentUser.SaveTeam();
    }

    /// <summary>
    /// Here info is a list of typed entries rather than one object. Gold defaults to the current
    /// amount when no TOTAL_GOLD entry arrives. The gacha result is cleared first, so the reward
    /// screen shows only rewards from this upgrade.
    /// </summary>
    void P_USER_UPGRADE_CREATURE(JSONObject jsonObj) {
        JSONObject info = jsonObj["info"];
        if (info == null) return;

        int upgrade_creature_lvl_id = 0;                // upgrade
        int cost_creature_card = 0;
        int cost_gold = 0;
        int total_creature_card = 0;
        int total_gold = _currentUser.CurrentGold;
        int player_lvl = _currentUser.CurrentLv;

        _currentUser.openGachaCreatures.Clear();
        _currentUser.openGachaGem = 0;
        _currentUser.openGachaGold = 0;

        for (int i = 0; i < info.list.Count; i++) {
            JSONObject data = info[i];
            if (data == null || data.keys.Count == 0) continue;

            // Each entry carries a type, a name and a value; entries with types not listed below
            // are ignored.
            string rtype = data["type"].str;
            string creaturename = data["name"].str;
            int rvalue = (int)data["value"].n;
            if (rtype != null) {
                switch (rtype) {
                    case "CREATURE_LEVEL_ID":
                        upgrade_creature_lvl_id = rvalue;
                        break;
                    case "CREATURE_LEVEL":
                        break;
                    case "COST_CARD":
                        cost_creature_card = rvalue;
                        break;
                    case "COST_GOLD":
                        cost_gold = rvalue;
                        break;
                    case "TOTAL_CARD":
                        total_creature_card = rvalue;
                        break;
                    case "TOTAL_GOLD":
                        total_gold = rvalue;
                        break;
                    case "PLAYER_LEVEL":
                        player_lvl = rvalue;
                        break;
                    
                    case "CHEST_REWARD_CREATURE":
                        if (rvalue > 0) {
                            GachaCreature gachaCreature = new GachaCreature(creaturename, rvalue);
                            _currentUser.openGachaCreatures.Add(gachaCreature);

                            // Assumes the rewarded creature already exists in hasCreatures. A
                            // creature at level 1 with no cards is flagged as new before the cards
                            // are added.
                            UserCreature uCreature = _currentUser.hasCreatures.Find(c => c.name.Equals(creaturename));
                            if (uCreature.level == 1 && uCreature.count == 0) {
                                uCreature.SetNew(true);
                            }
                            uCreature.count += rvalue;
                            // Send Analytics data : get(Item)
                            Analytics.CustomEvent("econ_source",
                                new Dictionary<string, object> {
                                    { "virtual_currency", creaturename },
                                    { "virtual_currency_type", "soft" },
                                    { "virtual_currency_amount", rvalue },
                                    { "virtual_currency_free_amount", rvalue },
                                    { "virtual_currency_balance", uCreature.count },
                                    { "virtual_currency_free_balance", uCreature.count },
                                    { "source", "player_level_up" },
                                    { "action", "open_chest" },
                                    { "target", "player_level_up" }
                                }
                            );
                        }
                        break;

                    case "CHEST_REWARD_GOLD":
                        if (rvalue > 0) {
                            _currentUser.openGachaGold = rvalue;
                            _currentUser.AddGold(rvalue);
                            // Send Analytics data : get(Gold)
                            Analytics.CustomEvent("econ_source",
                                new Dictionary<string, object> {
                                    { "virtual_currency", "gold" },
                                    { "virtual_currency_type", "soft" },
                                    { "virtual_currency_amount", rvalue },
                                    { "virtual_currency_free_amount", rvalue },
                                    { "virtual_currency_balance", _currentUser.CurrentGold },
                                    { "virtual_currency_free_balance", _currentUser.CurrentGold },
                                    { "source", "player_level_up" },
                                    { "action", "open_chest" },
                                    { "target", "player_level_up" }
                                }
                            );
                        }
                        break;

                    case "CHEST_REWARD_GEM":
                        if (rvalue > 0) {
                            _currentUser.openGachaGem = rvalue;
                            _currentUser.AddGem(rvalue);
                            // Send Analytics data : get(Gem)
                            Analytics.CustomEvent("econ_source",
                                new Dictionary<string, object> {
                                    { "virtual_currency", "gem" },
                                    { "virtual_currency_type", "hard" },
                                    { "virtual_currency_amount", rvalue },
                                    { "virtual_currency_free_amount", rvalue },
                                    { "virtual_currency_balance", _currentUser.CurrentGem },
                                    { "virtual_currency_free_balance", _currentUser.CurrentGem },
                                    { "source", "player_level_up" },
                                    { "action", "open_chest" },
                                    { "target", "player_level_up" }
                                }
                            );
                        }
                        break;
                }
            }
        }

        // Assigned after the loop, so the server's TOTAL_GOLD, or the starting gold if it is
        // absent, replaces any gold added by a CHEST_REWARD_GOLD entry above.
        _currentUser.CurrentGold = total_gold;
        // The upgraded creature is found by level id, levelled up locally and given the server's
        // total card count; then the team, that creature and the currency are saved.
        UserCreature uc = _currentUser.GetCreature(upgrade_creature_lvl_id);
        uc.LevelUp();
        uc.count = total_creature_card;
        _currentUser.SaveTeam();
        _currentUser.SaveCreature(uc);
        _currentUser.SaveCurrency();

        // Send Analytics data : use(Item)
        Analytics.CustomEvent("econ_sink",
            new Dictionary<string, object> {
                    { "virtual_currency", uc.name },
                    { "virtual_currency_type", "soft" },
                    { "virtual_currency_amount", cost_creature_card },
                    { "virtual_currency_free_amount", cost_creature_card },
                    { "virtual_currency_balance", total_creature_card },
                    { "virtual_currency_free_balance", total_creature_card },
                    { "source", "creature_upgrade" },
                    { "action", "creature_upgrade" },
                    { "target", "creature_upgrade" }
            }
        );
        // Send Analytics data : use(Gold)
        Analytics.CustomEvent("econ_sink",
            new Dictionary<string, object> {
                    { "virtual_currency", uc.name },
                    { "virtual_currency_type", "soft" },
                    { "virtual_currency_amount", cost_gold },
                    { "virtual_currency_free_amount", cost_gold },
                    { "virtual_currency_balance", _currentUser.CurrentGold },
                    { "virtual_currency_free_balance", _currentUser.CurrentGold },
                    { "source", "creature_upgrade" },
                    { "action", "creature_upgrade" },
                    { "target", "creature_upgrade" }
            }
        );
    }

    /// <summary>
    /// Saves the team as currently held locally; the response's info is only checked for presence.
    /// </summary>
    void P_USER_SWAP_CREATURE(JSONObject jsonObj) {
        JSONObject info = jsonObj["info"];
        if (info == null) return;

        _currentUser.SaveTeam();
    }

    /// <summary>
    /// Same as P_USER_SWAP_CREATURE: only the locally held team is saved.
    /// </summary>
    void P_USER_EQUIP_CREATURE(JSONObject jsonObj) {
        JSONObject info = jsonObj["info"];
        if (info == null) return;

        _currentUser.SaveTeam();
    }

    /// <summary>
    /// Replaces the creature list from the response. An info object with user_id is a single
    /// creature; otherwise info is a list, and team slots are rebuilt from 1 to 3 using active_idx,
    /// as at login.
    /// </summary>
    void P_USER_RESET_CREATURE_LEVEL(JSONObject jsonObj) {
        JSONObject info = jsonObj["info"];
        if (info == null) return;

        _currentUser.RemoveCreatures();
        if (info.GetField("user_id") != null) {
            int levelId = (int)info["creature_level_id"].n;
            string creatureName = info["name"].str;
            int count = (int)info["creature_cnt"].n;
            int level = (int)info["level"].n;
            int teamIndex = (int)info["active_idx"].n;

            _currentUser.AddCreature(creatureName, count, level);
            if (teamIndex > 0) {
                _currentUser.AddTeam(levelId);
            }
        }
        else {
            Dictionary<int, int> teamIndexs = new Dictionary<int, int>();
            for (int i = 0; i < info.list.Count; i++) {
                JSONObject data = info[i];
                if (data == null || data.keys.Count == 0) continue;

                int levelId = (int)data["creature_level_id"].n;
                string creatureName = data["name"].str;
                int count = (int)data["creature_cnt"].n;
                int level = (int)data["level"].n;
                int teamIndex = (int)data["active_idx"].n;

                _currentUser.AddCreature(creatureName, count, level);

                if (teamIndex > 0) {
                    teamIndexs.Add(teamIndex, levelId);
                }
            }

            // 팀 설정
            for (int i = 1; i <= 3; i++) {
                if (teamIndexs.ContainsKey(i))
                    _currentUser.AddTeam(teamIndexs[i]);
            }

            _currentUser.SaveTeam();
            _currentUser.SaveCreatures();
        }
    }

    /// <summary>
    /// Stores the tutorial completion flag only; it is not saved here.
    /// </summary>
    void P_USER_SET_FTUE_COMPLETE(JSONObject jsonObj) {
        JSONObject info = jsonObj["info"];
        if (info == null) return;

        _currentUser.FtueCompleted = (int)info["is_ftue_completed"].n;
    }

    /// <summary>
    /// Performs the same rebuild as P_USER_RESET_CREATURE_LEVEL and also takes the PvP win count
    /// from the response. It then reloads the lobby, team and creature screens that currently
    /// exist.
    /// </summary>
    void P_USER_UNLOCK_ALL_CREATURE(JSONObject jsonObj) {
        JSONObject info = jsonObj["info"];
        if (info == null) return;

        _currentUser.RemoveCreatures();
        if (info.GetField("user_id") != null) {
            _currentUser.PvpWinCnt = (int)info["pvp_win_cnt"].n;
            int levelId = (int)info["creature_level_id"].n;
            string creatureName = info["name"].str;
            int count = (int)info["creature_cnt"].n;
            int level = (int)info["level"].n;
            int teamIndex = (int)info["active_idx"].n;

            _currentUser.AddCreature(creatureName, count, level);
            if (teamIndex > 0) {
                _currentUser.AddTeam(levelId);
            }
            _currentUser.SavePvPWinCount();
        }
        else {
            Dictionary<int, int> teamIndexs = new Dictionary<int, int>();
            for (int i = 0; i < info.list.Count; i++) {
                JSONObject data = info[i];
                if (data == null || data.keys.Count == 0) continue;

                _currentUser.PvpWinCnt = (int)info[0]["pvp_win_cnt"].n;
                int levelId = (int)data["creature_level_id"].n;
                string creatureName = data["name"].str;
                int count = (int)data["creature_cnt"].n;
                int level = (int)data["level"].n;
                int teamIndex = (int)data["active_idx"].n;

                _currentUser.AddCreature(creatureName, count, level);

                if (teamIndex > 0) {
                    teamIndexs.Add(teamIndex, levelId);
                }
            }

            // 팀 설정
            for (int i = 1; i <= 3; i++) {
                if (teamIndexs.ContainsKey(i))
                    _currentUser.AddTeam(teamIndexs[i]);
            }

            _currentUser.SavePvPWinCount();
            _currentUser.SaveMedal();
            _currentUser.SaveTeam();
            _currentUser.SaveCreatures();
        }

        // Each screen reloads only if its scene instance exists.
        if (SceneSingleton<LobbyStage>.Instance != null) {
            SceneSingleton<LobbyStage>.Instance.Reload();
        }
        if (SceneSingleton<UIMyTeam>.Instance != null) {
            SceneSingleton<UIMyTeam>.Instance.Reload();
        }
        if (SceneSingleton<UICreatures>.Instance != null) {
            SceneSingleton<UICreatures>.Instance.Reload();
        }
    }

    /// <summary>
    /// Applies chest or reward contents. source and action tag analytics: P_USER_GACHA_OPEN_SHOP,
    /// for example, gives source shop and action purchase, while any other protocol leaves both
    /// null. The previous gacha result is cleared first, so openGachaCreatures, openGachaGold and
    /// openGachaGem describe only this response.
    /// </summary>
    void P_USER_GACHA_OPEN(JSONObject jsonObj, ApiProtocol protocol) {
        JSONObject info = jsonObj["info"];
        if (info == null) return;

        string source = null, action = null;
        switch (protocol) {
            case ApiProtocol.P_USER_GACHA_OPEN_PVE:
                source = "pve"; action = "pve"; break;
            case ApiProtocol.P_USER_GACHA_OPEN_TROPHY:
                source = "trophy"; action = "trophy"; break;
            case ApiProtocol.P_USER_GACHA_OPEN_SHOP:
                source = "shop"; action = "purchase"; break;
            case ApiProtocol.P_USER_GACHA_OPEN_IN_SLOT:
                source = "star"; action = "star"; break;
        }

        _currentUser.openGachaCreatures.Clear();
        _currentUser.openGachaGem = 0;
        _currentUser.openGachaGold = 0;

        // A reward_type field on info means a single reward object; otherwise info is a list of
        // reward objects handled in the loop below with the same rules for each type.
        if (info.GetField("reward_type") != null) {
            string rType = info["reward_type"].str;
            string creaturename = info["creature_name"].str;
            int rValue = (int)info["cnt"].n;
            if (rType != null) {
                switch (rType) {
                    // A CREATURE reward adds cards to a creature the user already owns and records
                    // it for the reward screen.
                    case "CREATURE":
                        GachaCreature gachaCreature = new GachaCreature(creaturename, rValue);
                        _currentUser.openGachaCreatures.Add(gachaCreature);

                        UserCreature uCreature = _currentUser.hasCreatures.Find(c => c.name.Equals(creaturename));
                        if (uCreature.level == 1 && uCreature.count == 0) {
                            uCreature.SetNew(true);
                        }
                        uCreature.count += rValue;
                        // Send Analytics data : get(Item)
                        Analytics.CustomEvent("econ_source",
                            new Dictionary<string, object> {
                                { "virtual_currency", creaturename },
                                { "virtual_currency_type", "soft" },
                                { "virtual_currency_amount", rValue },
                                { "virtual_currency_free_amount", rValue },
                                { "virtual_currency_balance", uCreature.count },
                                { "virtual_currency_free_balance", uCreature.count },
                                { "source", source },
                                { "action", "open_chest" },
                                { "target", source }
                            }
                        );
                        break;

                    case "GOLD":
                        // openGachaGold holds the last gold amount seen. If a list had two GOLD
                        // entries, both amounts would be added but only the second would be
                        // recorded; gems behave the same way.
                        _currentUser.openGachaGold = rValue;
                        _currentUser.AddGold(rValue);
                        // Send Analytics data : get(Gold)
                        Analytics.CustomEvent("econ_source",
                            new Dictionary<string, object> {
                                { "virtual_currency", "gold" },
                                { "virtual_currency_type", "soft" },
                                { "virtual_currency_amount", rValue },
                                { "virtual_currency_free_amount", rValue },
                                { "virtual_currency_balance", _currentUser.CurrentGold },
                                { "virtual_currency_free_balance", _currentUser.CurrentGold },
                                { "source", source },
                                { "action", "open_chest" },
                                { "target", source }
                            }
                        );
                        break;

                    case "GEM":
                        _currentUser.openGachaGem = rValue;
                        _currentUser.AddGem(rValue);
                        // Send Analytics data : get(Gem)
                        Analytics.CustomEvent("econ_source",
                            new Dictionary<string, object> {
                                { "virtual_currency", "gem" },
                                { "virtual_currency_type", "hard" },
                                { "virtual_currency_amount", rValue },
                                { "virtual_currency_free_amount", rValue },
                                { "virtual_currency_balance", _currentUser.CurrentGem },
                                { "virtual_currency_free_balance", _currentUser.CurrentGem },
                                { "source", source },
                                { "action", "open_chest" },
                                { "target", source }
                            }
                        );
                        break;

                    // A COST entry deducts the price named by creature_name, DIAMOND from gems or
                    // GOLD from gold, only when it is positive. Opening a chest from a slot is
                    // tagged speedup in analytics.
                    case "COST":
                        if (creaturename == "DIAMOND" && rValue > 0) {
                            _currentUser.UseGem(rValue);
                            // Send Analytics data : use(Gem)
                            Analytics.CustomEvent("econ_sink",
                                new Dictionary<string, object> {
                                    { "virtual_currency", "gem" },
                                    { "virtual_currency_type", "hard" },
                                    { "virtual_currency_amount", rValue },
                                    { "virtual_currency_free_amount", rValue },
                                    { "virtual_currency_balance", _currentUser.CurrentGem },
                                    { "virtual_currency_free_balance", _currentUser.CurrentGem },
                                    { "source", source == "star" && rValue > 0 ? "speedup" : action },
                                    { "action", "open_chest" },
                                    { "target", source }
                                }
                            );
                        }
                        else if (creaturename == "GOLD" && rValue > 0) {
                            _currentUser.UseGold(rValue);
                            // Send Analytics data : use(Gold)
                            Analytics.CustomEvent("econ_sink",
                                new Dictionary<string, object> {
                                    { "virtual_currency", "gold" },
                                    { "virtual_currency_type", "soft" },
                                    { "virtual_currency_amount", rValue },
                                    { "virtual_currency_free_amount", rValue },
                                    { "virtual_currency_balance", _currentUser.CurrentGem },
                                    { "virtual_currency_free_balance", _currentUser.CurrentGem },
                                    { "source", source == "star" && rValue > 0 ? "speedup" : action },
                                    { "action", "open_chest" },
                                    { "target", source }
                                }
                            );
                        }
                        break;
                }
            }
        }
        else {
            // List form: each entry that is not empty is applied in order, with the same rules as
            // the single form above.
            for (int i = 0; i < info.list.Count; i++) {
                JSONObject data = info[i];
                if (data == null || data.keys.Count == 0) continue;

                string rType = data["reward_type"].str;
                string creaturename = data["creature_name"].str;
                int rValue = (int)data["cnt"].n;
                if (rType != null) {
                    switch (rType) {
                        case "CREATURE":
                            GachaCreature gachaCreature = new GachaCreature(creaturename, rValue);
                            _currentUser.openGachaCreatures.Add(gachaCreature);

                            UserCreature uCreature = _currentUser.hasCreatures.Find(c => c.name.Equals(creaturename));
                            if (uCreature.level == 1 && uCreature.count == 0) {
                                uCreature.SetNew(true);
                            }
                            uCreature.count += rValue;
                            // Send Analytics data : get(Item)
                            Analytics.CustomEvent("econ_source",
                                new Dictionary<string, object> {
                                    { "virtual_currency", creaturename },
                                    { "virtual_currency_type", "soft" },
                                    { "virtual_currency_amount", rValue },
                                    { "virtual_currency_free_amount", rValue },
                                    { "virtual_currency_balance", uCreature.count },
                                    { "virtual_currency_free_balance", uCreature.count },
                                    { "source", source },
                                    { "action", "open_chest" },
                                    { "target", source }
                                }
                            );
                            break;

                        case "GOLD":
                            _currentUser.openGachaGold = rValue;
                            _currentUser.AddGold(rValue);
                            // Send Analytics data : get(Gold)
                            Analytics.CustomEvent("econ_source",
                                new Dictionary<string, object> {
                                    { "virtual_currency", "gold" },
                                    { "virtual_currency_type", "soft" },
                                    { "virtual_currency_amount", rValue },
                                    { "virtual_currency_free_amount", rValue },
                                    { "virtual_currency_balance", _currentUser.CurrentGold },
                                    { "virtual_currency_free_balance", _currentUser.CurrentGold },
                                    { "source", source },
                                    { "action", "open_chest" },
                                    { "target", source }
                                }
                            );
                            break;

                        case "GEM":
                            _currentUser.openGachaGem = rValue;
                            _currentUser.AddGem(rValue);
                            // Send Analytics data : get(Gem)
                            Analytics.CustomEvent("econ_source",
                                new Dictionary<string, object> {
                                    { "virtual_currency", "gem" },
                                    { "virtual_currency_type", "hard" },
                                    { "virtual_currency_amount", rValue },
                                    { "virtual_currency_free_amount", rValue },
                                    { "virtual_currency_balance", _currentUser.CurrentGem },
                                    { "virtual_currency_free_balance", _currentUser.CurrentGem },
                                    { "source", source },
                                    { "action", "open_chest" },
                                    { "target", source }
                                }
                            );
                            break;

                        case "COST":
                            if (creaturename == "DIAMOND" && rValue > 0) {
                                _currentUser.UseGem(rValue);
                                // Send Analytics data : use(Gem)
                                Analytics.CustomEvent("econ_sink",
                                    new Dictionary<string, object> {
                                        { "virtual_currency", "gem" },
                                        { "virtual_currency_type", "hard" },
                                        { "virtual_currency_amount", rValue },
                                        { "virtual_currency_free_amount", rValue },
                                        { "virtual_currency_balance", _currentUser.CurrentGem },
                                        { "virtual_currency_free_balance", _currentUser.CurrentGem },
                                        { "source", source == "star" && rValue > 0 ? "speedup" : action },
                                        { "action", "open_chest" },
                                        { "target", source }
                                    }
                                );
                            }
                            else if (creaturename == "GOLD" && rValue > 0) {
                                _currentUser.UseGold(rValue);
                                // Send Analytics data : use(Gold)
                                Analytics.CustomEvent("econ_sink",
                                    new Dictionary<string, object> {
                                        { "virtual_currency", "gold" },
                                        { "virtual_currency_type", "soft" },
                                        { "virtual_currency_amount", rValue },
                                        { "virtual_currency_free_amount", rValue },
                                        { "virtual_currency_balance", _currentUser.CurrentGem },
                                        { "virtual_currency_free_balance", _currentUser.CurrentGem },
                                        { "source", source == "star" && rValue > 0 ? "speedup" : action },
                                        { "action", "open_chest" },
                                        { "target", source }
                                    }
                                );
                            }
                            break;
                    }
                }
            }
        }
        
        // After all rewards are applied, ReloadGacha listeners refresh, and the team and creature
        // screens reload if they exist.
        UnityEventManager.TriggerEvent("ReloadGacha");
        if (SceneSingleton<UIMyTeam>.Instance != null) {
            SceneSingleton<UIMyTeam>.Instance.Reload();
        }
        if (SceneSingleton<UICreatures>.Instance != null) {
            SceneSingleton<UICreatures>.Instance.Reload();
        }
    }

    /// <summary>
    /// Records the new chest for readers of NewChestName, NewTierBonus and NewChestSlotNumber, and
    /// updates the tutorial chest count and flag. The chest is not added to HasChestList here.
    /// </summary>
    void P_USER_ADD_CHEST(JSONObject jsonObj) {
        JSONObject info = jsonObj["info"];
        if (info == null) return;

        _newChestName = info["chest_name"].str;
        _newTierBonus = (int)info["tier_bonus"].n;
        _newChestSlotNumber = (int)info["chest_slot_number"].n;
        _currentUser.FtueCompleted = (int)info["is_ftue_completed"].n;
        _currentUser.FtueChestCnt = (int)info["ftue_chest_cnt"].n;
    }

    void P_USER_UNLOCK_CHEST(JSONObject jsonObj) {
        JSONObject info = jsonObj["info"];
        if (info == null) return;
    }

    /// <summary>
    /// The server's heart count replaces the local one and HeartUseSeq is cleared, as in every
    /// handler here that takes a heart count from the server; then hearts are saved.
    /// </summary>
    void P_USER_START_PVE_STAGE(JSONObject jsonObj) {
        JSONObject info = jsonObj["info"];
        if (info == null) return;

        _currentUser.Heart = (int)info["heart_cnt"].n;
        _currentUser.HeartUseSeq.Clear();

        _currentUser.SaveHeart();
    }

    /// <summary>
    /// Gold, gems and hearts are taken as absolute server values; a reward creature is added only
    /// when its count is positive.
    /// </summary>
    void P_USER_FINISH_PVE_STAGE(JSONObject jsonObj) {
        JSONObject info = jsonObj["info"];
        if (info == null) return;

        _currentUser.CurrentGold = (int)info["gold_cnt"].n;
        _currentUser.CurrentGem = (int)info["diamond_cnt"].n;
        _currentUser.Heart = (int)info["heart_cnt"].n;
        _currentUser.HeartUseSeq.Clear();

        int cnt = (int)info["reward_creature_cnt"].n;
        string creatureName = info["reward_creature_name"].str;
        if (cnt > 0) {
            _currentUser.AddCreature(creatureName, cnt);
        }

        _currentUser.SaveExp();
        _currentUser.SaveCurrency();
        _currentUser.SaveHeart();
    }

    /// <summary>
    /// Applies a reward, then a cost. GOLD and DIAMOND rewards add to the current totals, while
    /// HEART sets the heart count to reward_value outright and takes the charge time from c_dttm.
    /// Costs subtract gold or gems.
    /// </summary>
    void P_USER_BUY_ITEM(JSONObject jsonObj) {
        JSONObject info = jsonObj["info"];
        if (info == null) return;

        string reward_type = info["reward_type"].str;
        int reward_value = (int)info["reward_value"].n;
        string cost_type = info["cost_type"].str;
        int cost_value = (int)info["cost_value"].n;

        if (reward_type != null) {
            switch (reward_type) {
                case "GOLD":
                    _currentUser.AddGold(reward_value);
                    // Send Analytics data : get(Gold)
                    Analytics.CustomEvent("econ_source",
                        new Dictionary<string, object> {
                            { "virtual_currency", "gold" },
                            { "virtual_currency_type", "soft" },
                            { "virtual_currency_amount", reward_value },
                            { "virtual_currency_free_amount", reward_value },
                            { "virtual_currency_balance", _currentUser.CurrentGold },
                            { "virtual_currency_free_balance", _currentUser.CurrentGold },
                            { "source", "shop" },
                            { "action", "purchase_gold" },
                            { "target", "purchase_gold" }
                        }
                    );
                    break;
                case "DIAMOND":
                    _currentUser.AddGem(reward_value);
                    // Send Analytics data : get(Gem)
                    Analytics.CustomEvent("econ_source",
                        new Dictionary<string, object> {
                            { "virtual_currency", "gem" },
                            { "virtual_currency_type", "hard" },
                            { "virtual_currency_amount", reward_value },
                            { "virtual_currency_free_amount", reward_value },
                            { "virtual_currency_balance", _currentUser.CurrentGem },
                            { "virtual_currency_free_balance", _currentUser.CurrentGem },
                            { "source", "shop" },
                            { "action", "purchase_gem" },
                            { "target", "purchase_gem" }
                        }
                    );
                    break;
                case "HEART":
                    DateTime opendttmUtc = DateTime.Parse(info["c_dttm"].str).ToUniversalTime();

                    // The heart count is replaced, not increased, and regeneration restarts from
                    // the server's timestamp.
                    _currentUser.Heart = reward_value;
                    _currentUser.LastHeartChargeTime = TimeManager.ToServerDate(opendttmUtc);
                    _currentUser.HeartUseSeq.Clear();

                    _currentUser.SaveHeart();
                    break;
            }
        }

        if (cost_type != null) {
            switch (cost_type) {
                case "GOLD":
                    _currentUser.UseGold(cost_value);
                    // Send Analytics data : use(Gold)
                    Analytics.CustomEvent("econ_sink",
                        new Dictionary<string, object> {
                            { "virtual_currency", "gem" },
                            { "virtual_currency_type", "hard" },
                            { "virtual_currency_amount", cost_value },
                            { "virtual_currency_free_amount", cost_value },
                            { "virtual_currency_balance", _currentUser.CurrentGold },
                            { "virtual_currency_free_balance", _currentUser.CurrentGold },
                            { "source", "shop" },
                            { "action", "purchase_TBD" },
                            { "target", "purchase_TBD" }
                        }
                    );
                    break;
                case "DIAMOND":
                    _currentUser.UseGem(cost_value);
                    // Send Analytics data : use(Gem)
                    Analytics.CustomEvent("econ_sink",
                        new Dictionary<string, object> {
                            { "virtual_currency", "gem" },
                            { "virtual_currency_type", "hard" },
                            { "virtual_currency_amount", cost_value },
                            { "virtual_currency_free_amount", cost_value },
                            { "virtual_currency_balance", _currentUser.CurrentGem },
                            { "virtual_currency_free_balance", _currentUser.CurrentGem },
                            { "source", "shop" },
                            { "action", "purchase_gold" },
                            { "target", "purchase_gold" }
                        }
                    );
                    break;
            }
        }

        UnityEventManager.TriggerEvent("ReloadGacha");
        UITopCurrency.Reload();

        // The flying gold effect plays only for gold rewards bought from an active shop item,
        // starting at that item's position.
        if (reward_type.Equals("GOLD") && UIShopItem.Current != null) {
            SceneSingleton<UICollectCurrency>.Instance.AddGold(UIShopItem.Current.transform.position, reward_value, 1.5f);
        }
    }

    /// <summary>
    /// Copies PvP results, currencies and qualifying progress from the server, saves them and
    /// reloads PvP state.
    /// </summary>
    void P_USER_FINISH_PVP_STAGE(JSONObject jsonObj) {
        JSONObject info = jsonObj["info"];
        if (info == null) return;

        _currentUser.UserName = info["user_name"].str;
        _currentUser.PvpWinCnt = (int)info["pvp_win_cnt"].n;
        _currentUser.PvpLossCnt = (int)info["pvp_loss_cnt"].n;
        _currentUser.PvpTier = (int)info["pvp_tier"].n;
        _currentUser.PvpTierName = info["pvp_tier_name"].str;
        int gold = (int)info["gold_cnt"].n;
        // Deltas for the PvP collect animation are computed before the new values overwrite the
        // old ones. Example: gold going from 500 to 540 sets AddGolds to 40, while a drop in gold
        // leaves AddGolds unchanged. Medals going from 120 to 110 set AddMedals to -10, since any
        // change counts.
        if (gold > _currentUser.CurrentGold) {
            UICollectPvP.AddGolds = gold - _currentUser.CurrentGold;
        }
        _currentUser.CurrentGold = gold;
        _currentUser.CurrentGem = (int)info["diamond_cnt"].n;
        _currentUser.ChestSlotCnt = (int)info["chest_slot_cnt"].n;
        int medal = (int)info["running_medal_cnt"].n;
        if (medal != _currentUser.CurrentMedal) {
            UICollectPvP.AddMedals = medal - _currentUser.CurrentMedal;
        }
        _currentUser.CurrentMedal = medal;
        _currentUser.AccumulatedMedal = (int)info["accumulated_medal_cnt"].n;
        _currentUser.QrCompleted = (int)info["is_qr_completed"].n;
        
        if (_currentUser.QrCompleted == 1) {
            QualifyRound.CompleteAll();
        }
        else {
            QualifyRound.Complete(_currentUser.PvpWinCnt);
        }

        _currentUser.SaveExp();
        _currentUser.SaveCurrency();
        _currentUser.SaveMedal();
        _currentUser.SavePvPWinCount();
        _currentUser.SavePvPTier();

        _currentUser.ReloadPvP();
    }

    /// <summary>
    /// Gold is taken as the server's total; stage_number only names the analytics target, so stage
    /// 7 gives pve_stage_7.
    /// </summary>
    void P_USER_COLLECT_PVE_REWARD(JSONObject jsonObj) {
        JSONObject info = jsonObj["info"];
        if (info == null) return;

        int add_stage_no = (int)info["stage_number"].n;

        _currentUser.CurrentGold = (int)info["gold_cnt"].n;

        _currentUser.SaveCurrency();

        // Send Analytics data : get(Gold)
        Analytics.CustomEvent("econ_source",
            new Dictionary<string, object> {
                        { "virtual_currency", "gold" },
                        { "virtual_currency_type", "soft" },
                        { "virtual_currency_amount", 20 },
                        { "virtual_currency_free_amount", 20 },
                        { "virtual_currency_balance", _currentUser.CurrentGold },
                        { "virtual_currency_free_balance", _currentUser.CurrentGold },
                        { "source", "pve" },
                        { "action", "stage_collect" },
                        { "target", "pve_stage_" + add_stage_no },
                        { "target_category", "pve" }
            }
        );

        UnityEventManager.TriggerEvent("ReloadGacha");
        UITopCurrency.Reload();
    }

    void P_USER_RESTORE_PVE_STAGE(JSONObject jsonObj) {
        JSONObject info = jsonObj["info"];
        if (info == null) return;
    
        int heart_cnt = (int)info["heart_cnt"].n;

        _currentUser.Heart = heart_cnt;
        _currentUser.HeartUseSeq.Clear();

        _currentUser.SaveHeart();
    }

    /// <summary>
    /// Both balances come from the server as totals; the added and used counts feed only the
    /// analytics events.
    /// </summary>
    void P_USER_EXCHANGE_DIAMOND_TO_GOLD(JSONObject jsonObj) {
        JSONObject info = jsonObj["info"];
        if (info == null) return;

        _currentUser.CurrentGold = (int)info["gold_cnt"].n;
        _currentUser.CurrentGem = (int)info["diamond_cnt"].n;
        int added_gold_cnt = (int)info["added_gold_cnt"].n;
        int used_diamond_cnt = (int)info["used_diamond_cnt"].n;

        _currentUser.SaveCurrency();

        // Send Analytics data : get(Gold)
        Analytics.CustomEvent("econ_source",
            new Dictionary<string, object> {
                { "virtual_currency", "gold" },
                { "virtual_currency_type", "soft" },
                { "virtual_currency_amount", added_gold_cnt },
                { "virtual_currency_free_amount", added_gold_cnt },
                { "virtual_currency_balance", _currentUser.CurrentGold },
                { "virtual_currency_free_balance", _currentUser.CurrentGold },
                { "source", "purchase_exchange" },
                { "action", "creature_upgrade" },
                { "target", "creatureupgrade" }
            }
        );
        // Send Analytics data : use(Gem)
        Analytics.CustomEvent("econ_sink",
            new Dictionary<string, object> {
                { "virtual_currency", "gem" },
                { "virtual_currency_type", "hard" },
                { "virtual_currency_amount", used_diamond_cnt },
                { "virtual_currency_free_amount", used_diamond_cnt },
                { "virtual_currency_balance", _currentUser.CurrentGem },
                { "virtual_currency_free_balance", _currentUser.CurrentGem },
                { "source", "purchase_exchange" },
                { "action", "creature_upgrade" },
                { "target", "creatureupgrade" }
            }
        );

        UnityEventManager.TriggerEvent("ReloadGacha");
        UITopCurrency.Reload();
    }

    /// <summary>
    /// Sets hearts from the server and restarts local regeneration from the server's c_dttm
    /// converted to server time. P_USER_CHARGE_HEART applies the same steps.
    /// </summary>
    void P_USER_SET_MAX_HEART(JSONObject jsonObj) {
        JSONObject info = jsonObj["info"];
        if (info == null) return;

        int heart_cnt = (int)info["heart_cnt"].n;
        DateTime opendttmUtc = DateTime.Parse(info["c_dttm"].str).ToUniversalTime();

        _currentUser.Heart = heart_cnt;
        _currentUser.LastHeartChargeTime = TimeManager.ToServerDate(opendttmUtc);
        _currentUser.HeartUseSeq.Clear();

        _currentUser.SaveHeart();
    }

    /// <summary>
    /// The response to the recharge sent by RequestLogin and RequestUserInfo, when routed through
    /// OnApiReceiver. It overwrites the locally computed heart count with the server's value.
    /// </summary>
    void P_USER_CHARGE_HEART(JSONObject jsonObj) {
        JSONObject info = jsonObj["info"];
        if (info == null) return;

        int heart_cnt = (int)info["heart_cnt"].n;
        DateTime opendttmUtc = DateTime.Parse(info["c_dttm"].str).ToUniversalTime();

        _currentUser.Heart = heart_cnt;
        _currentUser.LastHeartChargeTime = TimeManager.ToServerDate(opendttmUtc);
        _currentUser.HeartUseSeq.Clear();

        _currentUser.SaveHeart();
    }

    /// <summary>
    /// Makes two passes over the same data. First all map ids go to QuestManager.SetNewDailyQuest;
    /// then each quest is added with its id, map and start time. A q_id field on info marks a
    /// single quest object rather than a list.
    /// </summary>
    void P_USER_GET_DAILY_QUEST(JSONObject jsonObj) {
        JSONObject info = jsonObj["info"];
        if (info == null) return;

        List<int> mapIDList = new List<int>();
        if (info.GetField("q_id") != null) {
            int mapID = (int)info["map_id"].n;
            mapIDList.Add(mapID);
        }
        else {
            for (int i = 0; i < info.list.Count; i++) {
                JSONObject data = info[i];
                if (data == null || data.keys.Count == 0) continue;

                int mapID = (int)data["map_id"].n;
                mapIDList.Add(mapID);
            }
        }

        Singleton<QuestManager>.Instance.SetNewDailyQuest(mapIDList);
        if (info.GetField("q_id") != null) {
            int mapID = (int)info["map_id"].n;
            int questID = (int)info["q_id"].n;
            DateTime opendttm = DateTime.Parse(info["q_dttm"].str);
            Singleton<QuestManager>.Instance.AddDailyQuest(questID, mapID, TimeManager.ToServerDate(opendttm));
        }
        else {
            for (int i = 0; i < info.list.Count; i++) {
                JSONObject data = info[i];
                if (data == null || data.keys.Count == 0) continue;

                int mapID = (int)data["map_id"].n;
                int questID = (int)data["q_id"].n;
                DateTime opendttm = DateTime.Parse(data["q_dttm"].str);
                Singleton<QuestManager>.Instance.AddDailyQuest(questID, mapID, TimeManager.ToServerDate(opendttm));
            }
        }
    }

    /// <summary>
    /// Gold takes precedence: when both rewards are positive, only the gold is added and animated.
    /// Gems are added only when gold is 0 or less; for example, gold 0 and gem 5 adds 5 gems.
    /// </summary>
    void P_USER_SET_DAILY_QUEST_CLAIM(JSONObject jsonObj) {
        JSONObject info = jsonObj["info"];
        if (info == null) return;

        int gold = (int)info["reward_gold_cnt"].n;
        int gem = (int)info["reward_gem_cnt"].n;

        if (gold > 0) {
            _currentUser.AddGold(gold);

            UICollectQuest.AddGolds = gold;
        }
        else if (gem > 0) {
            _currentUser.AddGem(gem);

            UICollectQuest.AddGems = gem;
        }
    }

    void P_USER_GET_ACHIEVEMENT(JSONObject jsonObj) {
        JSONObject info = jsonObj["info"];
        if (info == null) return;
    }

    /// <summary>
    /// Achievement rewards follow the chest-opening rules; source and action stay null because this
    /// protocol matches none of the cases there.
    /// </summary>
    void P_USER_SET_ACHIEVEMENT_CLAIM(JSONObject jsonObj) {
        P_USER_GACHA_OPEN(jsonObj, ApiProtocol.P_USER_SET_ACHIEVEMENT_CLAIM);
    }

    /// <summary>
    /// Applies daily spin entries, each given as rtype, rname and rvalue. INDEX tells the popup
    /// which segment was hit, and ADVIEW resets the ad view timer from the date in rname.
    /// </summary>
    void P_USER_SET_DAILY_SPIN(JSONObject jsonObj) {
        JSONObject info = jsonObj["info"];

        if (info == null)
            return;

        _currentUser.openGachaCreatures.Clear();
        _currentUser.openGachaGem = 0;
        _currentUser.openGachaGold = 0;

        for (int i = 0; i < info.list.Count; i++) {
            JSONObject data = info[i];

            if (data == null || data.keys.Count == 0)
                continue;

            string rType = data["rtype"].str;
            string returnName = data["rname"].str;
            int rValue = (int)data["rvalue"].n;

            if (rType == null)
                continue;

            switch (rType) {
                case "CREATURE":
                    // A CREATURE entry with no name is skipped; otherwise the owned creature gains
                    // cards as in P_USER_GACHA_OPEN.
                    if (!string.IsNullOrEmpty(returnName)) {
                        GachaCreature gachaCreature = new GachaCreature(returnName, rValue);
                        _currentUser.openGachaCreatures.Add(gachaCreature);

                        UserCreature uCreature = _currentUser.hasCreatures.Find(c => c.name.Equals(returnName));

                        if (uCreature.level == 1 && uCreature.count == 0) {
                            uCreature.SetNew(true);
                        }

                        uCreature.count += rValue;
                    }
                    break;
                case "GOLD":
                    _currentUser.openGachaGold = rValue;
                    _currentUser.AddGold(rValue);
                    break;
                case "GEM":
                    _currentUser.openGachaGem = rValue;
                    _currentUser.AddGem(rValue);
                    break;
                case "INDEX":
                    DailySpinPopup.SelectedIndex = rValue;
                    break;

                case "ADVIEW":
                    _currentUser.AdViewAvailableTime = TimeManager.ToServerDate(DateTime.Parse(returnName)).AddSeconds(_currentUser.DailySpinCoolTime);
                    _currentUser.AdViewCount = rValue;
                    if (_currentUser.AdViewCount == 0 && _currentUser.AdViewAvailableTime < DateTime.UtcNow) {
                        _currentUser.AdViewCount = 2;
                    }
                    break;
                default:
                    break;
            }

            // Recomputed after every entry, so the final value reflects all entries: Chest when
            // any creature was won, else Gem when gems were won, else Gold. An empty list leaves
            // DailySpinPopup.Result unchanged.
            if (_currentUser.openGachaCreatures.Count > 0) {
                DailySpinPopup.Result = DailySpinResult.Chest;
            }
            else if (_currentUser.openGachaGem  > 0) {
                DailySpinPopup.Result = DailySpinResult.Gem;
            }
            else {
                DailySpinPopup.Result = DailySpinResult.Gold;
            }
        }
    }

    /// <summary>
    /// Applies a completed purchase. DIAMOND adds reward_gem gems; CHEST grants a creature, gold
    /// and gems together and records the starter pack number. Both log the price in USD, marked as
    /// verified when verified_yn is Y.
    /// </summary>
    void P_SHOP_BUY_ITEM(JSONObject jsonObj) {
        JSONObject info = jsonObj["info"];
        if (info == null) return;

        string productId = info["product_id"].str;
        string orderId = info["order_id"].str;
        float price = (float)info["price"].n;
        string verified = info["verified_yn"].str;
        string shop_code = info["shop_code"].str;
        string reward_type = info["reward_type"].str;

        int addGem = 0;

        if (reward_type != null) {
            switch (reward_type) {
                case "DIAMOND":
                    addGem = (int)info["reward_gem"].n;
                    _currentUser.AddGem(addGem);
                    // Send Analytics data : get(Gem)
                    Analytics.CustomEvent("econ_source",
                        new Dictionary<string, object> {
                                { "virtual_currency", "gem" },
                                { "virtual_currency_type", "hard" },
                                { "virtual_currency_amount", addGem },
                                { "virtual_currency_free_amount", addGem },
                                { "virtual_currency_balance", _currentUser.CurrentGem },
                                { "virtual_currency_free_balance", _currentUser.CurrentGem },
                                { "source", "shop" },
                                { "action", "IAP" },
                                { "target", productId }
                        }
                    );

                    Fabric.Answers.Answers.LogPurchase(
                        (decimal)price, "USD", verified == "Y", string.Format("{0}_Gems", addGem), reward_type, productId,
                        new Dictionary<string, object> {
                                { "virtual_currency", "gem" },
                                { "virtual_currency_type", "hard" },
                                { "virtual_currency_amount", addGem },
                                { "virtual_currency_free_amount", addGem },
                                { "virtual_currency_balance", _currentUser.CurrentGem },
                                { "virtual_currency_free_balance", _currentUser.CurrentGem },
                                { "source", "shop" },
                                { "action", "IAP" },
                                { "target", productId }
                            }
                        );
                    break;
                case "CHEST":
                    // Clears the previous gacha result so the package screen shows only this
                    // purchase.
                    _currentUser.openGachaCreatures.Clear();
                    _currentUser.openGachaGem = 0;
                    _currentUser.openGachaGold = 0;

                    addGem = (int)info["reward_gem"].n;
                    int addGold = (int)info["reward_gold"].n;
                    string reward_creature = info["reward_creature_name"].str;
                    int reward_creature_cnt = (int)info["reward_creature_cnt"].n;
                    int buypackageno = (int)info["buy_starterpack_no"].n;

                    GachaCreature gachaCreature = new GachaCreature(reward_creature, reward_creature_cnt);
                    _currentUser.openGachaCreatures.Add(gachaCreature);

                    UserCreature uCreature = _currentUser.hasCreatures.Find(c => c.name.Equals(reward_creature));
                    if (uCreature.level == 1 && uCreature.count == 0) {
                        uCreature.SetNew(true);
                    }
                    uCreature.count += reward_creature_cnt;

                    _currentUser.openGachaGold = addGold;
                    _currentUser.AddGold(addGold);
                    _currentUser.openGachaGem = addGem;
                    _currentUser.AddGem(addGem);

                    // Send Analytics data : get(Gem)
                    Analytics.CustomEvent("econ_source",
                        new Dictionary<string, object>{
                                { "virtual_currency", "gem" },
                                { "virtual_currency_type", "hard" },
                                { "virtual_currency_amount", addGem },
                                { "virtual_currency_free_amount", addGem },
                                { "virtual_currency_balance", _currentUser.CurrentGem },
                                { "virtual_currency_free_balance", _currentUser.CurrentGem },
                                { "source", "shop" },
                                { "action", "IAP" },
                                { "target", productId }
                        }
                    );

                    // Send Analytics data : get(Gold)
                    Analytics.CustomEvent("econ_source",
                        new Dictionary<string, object>{
                                { "virtual_currency", "gold" },
                                { "virtual_currency_type", "soft" },
                                { "virtual_currency_amount", addGold },
                                { "virtual_currency_free_amount", addGold },
                                { "virtual_currency_balance", _currentUser.CurrentGold },
                                { "virtual_currency_free_balance", _currentUser.CurrentGold },
                                { "source", "shop" },
                                { "action", "IAP" },
                                { "target", productId }
                        }
                    );

                    Fabric.Answers.Answers.LogPurchase(
                        (decimal)price, "USD", verified == "Y", string.Format("{0}_Package", reward_creature), reward_type, productId,
                        new Dictionary<string, object>{
                                { "virtual_currency", "gem" },
                                { "virtual_currency_type", "hard" },
                                { "virtual_currency_amount", addGem },
                                { "virtual_currency_free_amount", addGem },
                                { "virtual_currency_balance", _currentUser.CurrentGem },
                                { "virtual_currency_free_balance", _currentUser.CurrentGem },
                                { "source", "shop" },
                                { "action", "IAP" },
                                { "target", productId }
                        }
                    );

                    // Shows the current package's chest, then stores and saves the new package
                    // number and reloads package data.
                    GachaStage.Show(PackageData.Current.chest);
                    CurrentUser.BuyPackageNo = buypackageno;

                    CurrentUser.SavePackagNo();
                    PackageData.Reload();
                    break;
            }
        }

        UnityEventManager.TriggerEvent("ReloadGacha");
        UITopCurrency.Reload();

        // The flying gem effect plays only for diamond purchases made from an active shop item.
        if (reward_type.Equals("DIAMOND") && UIShopItem.Current != null) {
            SceneSingleton<UICollectCurrency>.Instance.AddGem(UIShopItem.Current.transform.position, addGem, 1.5f);
        }
    }
}
