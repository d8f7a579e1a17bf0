/*
 * Manages the single TCP connection to a game server and routes traffic both ways. At startup a
 * coroutine fetches a server list, or reuses the copy cached in PlayerPrefs, and groups the
 * addresses by PvP id. InitTCPSocket then resolves an address, creates a TCPSession, wires its
 * callbacks and arms a connect timeout. Every frame, Update pumps the session, and OnPacket
 * decodes incoming packets into typed objects raised through UnityEventManager. NetworkSender
 * builds outgoing requests, or in single play and for the AI builds the matching server
 * notification locally and raises it as if it had arrived; NxCrypt holds a byte-wise XOR transform
 * with a running checksum.
 */
using UnityEngine;
using System.Net;
using System.Net.Sockets;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;

public class NetworkManager : Singleton<NetworkManager>
{
    /// <summary>
    /// Seconds of pause after which resuming closes the connection; OnInit also uses this value as
    /// the screen sleep timeout.
    /// </summary>
    public const float      APP_PAUSE_RECONNECT_TIME = 15f;    // 15 Seconds
    /// <summary>
    /// Seconds allowed after the last Send with no packet received before _SocketUpdate closes the
    /// connection.
    /// </summary>
    public const float      APP_NOT_RESPONDING_TIME = 15f;     // 15 Seconds

    /// <summary>
    /// Seconds after InitTCPSocket before Timeout closes a session that has not reached Connected.
    /// </summary>
    public const float      CONNECT_TIMEOUT = 3f;
    /// <summary>
    /// Seconds GetServers waits for the server-list download, counted from frame deltaTime.
    /// </summary>
    public const float      GET_SERVER_TIMEOUT = 5f;

    public string           _serverAddress = "192.168.10.200";
    public int              _serverPort = 17400;

    // TRAFFIC
    public long             _RecvPacketSize;
    /// <summary>
    /// Running byte totals that only OnPacket and Send add to.
    /// </summary>
    public long             _nSendPacketSize;

    /// <summary>
    /// Server addresses from the downloaded list keyed by pvp_id; entries sharing an id share one
    /// list, and GetServerIP picks one of them at random.
    /// </summary>
    private Dictionary<int, List<GameServerAddr>> _servers = new Dictionary<int, List<GameServerAddr>>();

    /// <summary>
    /// Resolved on first connect and then reused; nothing in this class clears it, so later
    /// InitTCPSocket calls skip DNS and the server choice.
    /// </summary>
    private IPAddress       _ipAddress;
    private TCPSession      _tcpSocket;
    /// <summary>
    /// Callback passed to InitTCPSocket; it gets true on connect and false from ClearSocket
    /// whenever the session is dropped.
    /// </summary>
    private OnNetConnected  _onConnectedCallback;
    private enNetworkState  _netstate;
    /// <summary>
    /// Realtime of the most recent Send, or 0 once a packet has arrived since; 0 turns the
    /// no-response check off.
    /// </summary>
    private float           _LastPackeSendTime;
    /// <summary>
    /// Realtime when the app was paused, or 0 while running.
    /// </summary>
    private float           _LastPauseTime;
    private string          serverJson;
    /// <summary>
    /// Set only by GetServerIP's random pick; GetServerPort reads its port.
    /// </summary>
    private GameServerAddr  selectedAddr;

    public static bool IsConnected
    {
        get
        {
            // Reads _instance directly, so this reports false before the singleton exists.
            if (_instance == null)
                return false;

            return _instance._netstate == enNetworkState.Connected;
        }
    }

    protected override void OnInit()
    {
        base.OnInit();

        _netstate = enNetworkState.NoConnect;

        _LastPackeSendTime = 0;

        Screen.sleepTimeout = (int)NetworkManager.APP_PAUSE_RECONNECT_TIME;

        // Until this finishes, _servers is empty and GetServerIP falls back to the default
        // address.
        StartCoroutine("GetServers");
    }

    protected override void OnClose()
    {
        base.OnClose();

        CloseSocket();
    }

    /// <summary>
    /// Downloads the server list with a timeout, caches the raw text in PlayerPrefs and parses it;
    /// when offline it parses whatever copy was cached earlier.
    /// </summary>
    IEnumerator GetServers()
    {
        if (CheckInternet.InternetAvailable)
        {
            var wwwLocal = new WWW(AuthConfig.GAME_SRV_URL);
            float timer = 0;
            bool failedWithTimeout = false;

            while (!wwwLocal.isDone)
            {
                // The timer adds frame deltaTime, so at 60 fps the 5-second limit is about 300
                // frames.
                if (timer > GET_SERVER_TIMEOUT)
                {
                    failedWithTimeout = true;
                    break;
                }

                timer += Time.deltaTime;

                yield return null;
            }

            // On timeout or error the earlier cache is neither replaced nor parsed, and the
            // internet flag is marked offline.
            if (failedWithTimeout || wwwLocal.error != null)
            {
                CheckInternet.SetOffLine();

                Debug.LogError(string.Format("{0}, {1}", AuthConfig.GAME_SRV_URL, wwwLocal.error));
            }
            else
            {
                PlayerPrefs.SetString("GAME_SERVERS", wwwLocal.text);
                LoadServer();
            }

            wwwLocal.Dispose();
            wwwLocal = null;
        }
        else
        {
            // Offline일때 따로 세팅
            LoadServer();
        }
    }

    /// <summary>
    /// Parses the cached JSON's servers array and appends each url and port to the list for its
    /// pvp_id. _servers is not cleared first, so entries add up across calls. An empty cache leaves
    /// _servers unchanged.
    /// </summary>
    void LoadServer()
    {
        string json = PlayerPrefs.GetString("GAME_SERVERS", string.Empty);

        if (!string.IsNullOrEmpty(json))
        {
            var node = new JSONObject(json);

            foreach (var server in node["servers"].list)
            {
                var addr = new GameServerAddr();

                addr.url = server["url"].str;
                // JSON numbers come back as floats and are truncated to int here.
                addr.port = (int)server["port"].n;

                int id = (int)server["pvp_id"].n;

                if (_servers.ContainsKey(id))
                {
                    _servers[id].Add(addr);
                }
                else
                {
                    var addrs = new List<GameServerAddr>();

                    addrs.Add(addr);

                    _servers.Add(id, addrs);
                }
            }
        }
    }

    string GetServerIP()
    {
        // Order of choice: the local-server flag gives the default host, then a random entry for
        // the current PvP id, then the default again.
        if (AuthConfig.USE_LOCAL_SERVER)
        {
            return AuthConfig.DEFAULT_GAME_SRV_ADDR;
        }

        if (PvPData.Current != null)
        {
            if (_servers.ContainsKey(PvPData.Current.id))
            {
                var list = _servers[PvPData.Current.id];
                // The int overload of Random.Range excludes the upper bound, so with 3 entries the
                // index is 0, 1 or 2.
                selectedAddr = list[UnityEngine.Random.Range(0, list.Count)];

                return selectedAddr.url;
            }
        }

        return AuthConfig.DEFAULT_GAME_SRV_ADDR;
    }

    int GetServerPort()
    {
        if (AuthConfig.USE_LOCAL_SERVER)
        {
            return AuthConfig.DEFAULT_GAME_SRV_PORT;
        }

        // Only meaningful after GetServerIP has run; with nothing selected, the default port is
        // used.
        if (selectedAddr != null)
        {
            return selectedAddr.port;
        }

        return AuthConfig.DEFAULT_GAME_SRV_PORT;
    }


    void Update()
    {
        _SocketUpdate();
    }

    void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            _LastPauseTime = Time.realtimeSinceStartup;
        }
        else
        {
            // Example: paused at 100 s and resumed at 116 s gives 100 + 15 < 116, so the
            // connection is closed; resuming at 114 s keeps it.
            if (_LastPauseTime > 0 && (_LastPauseTime + APP_PAUSE_RECONNECT_TIME) < Time.realtimeSinceStartup)
            {
                OnLocalDisconnected();

                GreetingPopup.IsAvailable = true;
            }

            _LastPauseTime = 0f;
        }
    }

    #region Socket Control
    // 모든 연결을 끊는다.
    // 다시 연결하려면 InitTCPSocket 사용.
    private void CloseSocket()
    {
        // The extra ProcessNetwork call runs while _tcpSocket is still set; ClearSocket nulls it
        // right after.
        if (_tcpSocket != null)
        {
            _tcpSocket.Disconnect();
            _tcpSocket.ProcessNetwork();
        }

        ClearSocket();
    }

    private void ClearSocket()
    {
        // Reports false on every clear, including one after a successful connect.
        if (_onConnectedCallback != null)
            _onConnectedCallback(false);

        if (_tcpSocket != null)
            _tcpSocket.Clear();

        _tcpSocket = null;
    }

    private void Disconnected(enNetworkState state)
    {
        Debug.LogFormat("Disconnected {0}", state);
        // The state is set before CloseSocket, so the callback fired inside it already sees the
        // new state; NetworkClose is raised last.
        _netstate = state;

        // 명시적으로 OnDisconnected 가 일어났을 때.
        CloseSocket();

        UnityEventManager.TriggerEvent(Events.NetworkClose);
    }

    /// <summary>
    /// Waits waitTime seconds, 2 by default, then starts a fresh connection with no callback.
    /// </summary>
    IEnumerator RunReconnect(float waitTime = 2.0f)
    {
        yield return new WaitForSeconds(waitTime);

        InitTCPSocket();
    }
    #endregion

    #region TCPSession Callback
    private void OnConnected(System.Net.IPEndPoint address)
    {
        Debug.LogFormat("OnConnected {0}", address);

        // Connect 할때, 기본 정보 보내기.
        if (_onConnectedCallback != null)
            _onConnectedCallback(true);
        // Once the state is Connected, the pending Timeout finds nothing to close.
        _netstate = enNetworkState.Connected;
        CheckInternet.SetOnline();
    }

    private void OnConnectFailed(string errMsg)
    {
        // Unlike the disconnect handlers, this neither calls Disconnect nor raises NetworkClose;
        // it only drops the session and reports false.
        ClearSocket();
        _netstate = enNetworkState.NoConnect;
        CheckInternet.SetOffLine();

    }

    public void OnLocalDisconnected()
    {
        // Returns early when already NoConnect, so the pause, no-response and session paths
        // together raise NetworkClose only once.
        if (_netstate == enNetworkState.NoConnect)
            return;

        Disconnected(enNetworkState.NoConnect);

    }


    private void OnRemoteDisconnected(string errMsg)
    {
        // Remote closes and socket errors both close fully and also mark the internet flag
        // offline.
        Disconnected(enNetworkState.NoConnect);
        CheckInternet.SetOffLine();

    }

    private void OnSocketError(string errMsg)
    {
        Disconnected(enNetworkState.NoConnect);
        CheckInternet.SetOffLine();

    }

    // Update 에 한번만 호출 해서 하트비트 확인하고 있는 TCPSesssion 에 처리 합니다.
    // 다른 스레드에서 호출 하면 안됩니다.
    private void _SocketUpdate()
    {
        if (_tcpSocket != null)
        {
            // Pumps the session on the main thread, where its events such as OnPacket are
            // delivered.
            _tcpSocket.ProcessNetwork();

            // A Send stamps the time and any received packet zeroes it. For example, a send at 50
            // s with nothing back by 65.1 s gives 15.1 > 15, so the connection is dropped. The
            // stamp is cleared first so the check fires once.
            if (_LastPackeSendTime > 0 && (Time.realtimeSinceStartup - _LastPackeSendTime) > APP_NOT_RESPONDING_TIME)
            {
                _LastPackeSendTime = 0;

                OnLocalDisconnected();
            }
        }
    }

    private void OnPacket(NxPacket packet)
    {
        // Any arriving packet, heartbeats included, ends the no-response wait.
        _LastPackeSendTime = 0;

        _RecvPacketSize += packet.GetPacketSize();

        GCProtocol protocolID = (GCProtocol)packet.GetId();
        SCPacket pSCPacket = null;

        // The protocol id picks the concrete class that reads its own fields from the stream.
        switch (protocolID)
        {
            case GCProtocol.GC_START_MAPLOAD_REQ: pSCPacket = new GC_StartMapLoadReq(); break;
            case GCProtocol.GC_GAME_START_NOTI: pSCPacket = new GC_StartGameNoti(); break;
            case GCProtocol.GC_PLAYER_STATE_NOTI: pSCPacket = new GC_PlayerStateNoti(); break;
            case GCProtocol.GC_PLAYER_SWAP_NOTI: pSCPacket = new GC_PlayerSwapNoti(); break;
            case GCProtocol.GC_PLAYER_CLICK_NOTI: pSCPacket = new GC_PlayerClickNoti(); break;
            case GCProtocol.GC_SHUFFLE_BOARD_NOTI: pSCPacket = new GC_ShuffleBoardNoti(); break;
            case GCProtocol.GC_BREAK_SINGLE_ITEM_NOTI: pSCPacket = new GC_BreakSingleItemNoti(); break;
            case GCProtocol.GC_CREATE_ABILITY_NOTI: pSCPacket = new GC_CreateAbilityNoti(); break;
            case GCProtocol.GC_POWERUP_ATTACK_NOTI: pSCPacket = new GC_PowerUpAttackNoti(); break;
            case GCProtocol.GC_GAME_CHAT_NOTI: pSCPacket = new GC_GameChatNoti(); break;
            case GCProtocol.GC_CREATURE_KILL_NOTI: pSCPacket = new GC_CreatureKillNoti(); break;
            case GCProtocol.GC_SYNC_BOARD_NOTI: pSCPacket = new GC_SyncBoardNoti(); break;
            case GCProtocol.GC_PLAYER_WIN_NOTI: pSCPacket = new GC_PlayerWinNoti(); break;
            case GCProtocol.GC_GAME_END_NOTI: pSCPacket = new GC_GameEndNoti(); break;

            case GCProtocol.GC_HEARTBEAT_NOTI:
            case GCProtocol.GC_HEARTBEAT_RES: break;
            case GCProtocol.GC_HELLO_NOTI: pSCPacket = new GC_HelloNoti(); break;
            case GCProtocol.GC_CHECK_AUTH_RES: pSCPacket = new GC_CheckAuthRes(); break;
            case GCProtocol.GC_JOIN_GAME_RES: pSCPacket = new GC_JoinGameRes(); break;
            case GCProtocol.GC_LEAVE_GAME_RES: pSCPacket = new GC_LeaveGameRes(); break;
            case GCProtocol.GC_USER_LIST_NOTI: pSCPacket = new GC_UserListNoti(); break;
            case GCProtocol.GC_GAMEROOM_LIST_RES: pSCPacket = new GC_GameRoomListRes(); break;
            case GCProtocol.GC_INTRUDE_GAME_RES: pSCPacket = new GC_IntrudeGameRes(); break;
            case GCProtocol.GC_SYNC_GAME_NOTI: pSCPacket = new GC_SyncGameNoti(); break;
            case GCProtocol.GC_RESTART_GAME_RES: pSCPacket = new GC_RestartGameRes(); break;
            case GCProtocol.GC_CHAT_NOTI: pSCPacket = new GC_ChatNoti(); break;
            case GCProtocol.GC_SERVER_NOTICE_NOTI: pSCPacket = new GC_ServerNotice(); break;

            default: break;
        };

        if (pSCPacket != null)
        {
            pSCPacket.FromStream(packet);
            UnityEventManager.TriggerPacketEvent(Events.OnPacket, pSCPacket);

            // The raw packet is disposed after decoding unless it is marked self-disposing.
            if (packet.GetSelfDispose() == false)
                packet.Dispose();
        }
        else
            Debug.LogErrorFormat("{0} is not processed", protocolID);
    }

    void ReInitSocket()
    {
        // Reconnects while keeping the last callback.
        InitTCPSocket(_onConnectedCallback);
    }
    #endregion

    #region TCP Enable
    // 지금 하는것은 서버랑 socket connect 까지가 끝이다.

    public void InitTCPSocket(OnNetConnected callback = null)
    {
        // A call while connected or already connecting is answered with false and leaves the
        // stored callback as it was.
        if (_netstate == enNetworkState.Connected || _netstate == enNetworkState.TryingConnect)
        {
            if (callback != null)
                callback(false);
            return;
        }

        // Drops any Timeout still pending from an earlier attempt so it cannot close the new
        // session.
        CancelInvoke("Timeout");

        // Stored before the reachability check, so the later failure paths report through it.
        _onConnectedCallback = callback;

        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            if (_onConnectedCallback != null)
                _onConnectedCallback(false);

            return;
        }

        if (_tcpSocket != null)
            CloseSocket();

        if (_ipAddress == null)
        {
            try
            {
                // DNS and the server choice happen only here; GetServerIP runs before
                // GetServerPort below, which depends on selectedAddr.
                IPHostEntry ipHostInfo = Dns.GetHostEntry(GetServerIP());

                // Select IPV4
                foreach (var info in ipHostInfo.AddressList)
                {
                    // Each IPv4 match overwrites the previous one, so the last IPv4 address listed
                    // wins.
                    if (info.AddressFamily == AddressFamily.InterNetwork)
                    {
                        _ipAddress = info;
                    }
                }

                // Non IPV4 .. Just => IPV6
                if (_ipAddress == null && ipHostInfo.AddressList.Length > 0)
                    _ipAddress = ipHostInfo.AddressList[0];
                    
            }
            catch (SocketException e)
            {
                Debug.LogError(e.Message);

                if (_onConnectedCallback != null)
                    _onConnectedCallback(false);
                return;
            }
            catch (ArgumentException e)
            {
                Debug.LogError(e.Message);

                if (_onConnectedCallback != null)
                    _onConnectedCallback(false);
                return;
            }
        }

        // 스레드사용은 거의 iOS 못한다고 보면된다.
        _tcpSocket = new TCPSession(_ipAddress.AddressFamily);
        // All handlers are attached before ConnectTo is called.
        _tcpSocket.ConnectedEvent += OnConnected;
        _tcpSocket.ConnectFailedEvent += OnConnectFailed;
        _tcpSocket.LocalDisconnectedEvent += OnLocalDisconnected;
        _tcpSocket.RemoteDisconnectedEvent += OnRemoteDisconnected;
        _tcpSocket.PacketEvent += OnPacket;
        _tcpSocket.SocketErrorEvent += OnSocketError;

        _tcpSocket.ConnectTo(_ipAddress, (ushort)GetServerPort());

        _LastPackeSendTime = 0f;
        _netstate = enNetworkState.TryingConnect;

        // Arms the 3-second connect timeout.
        Invoke("Timeout", CONNECT_TIMEOUT);
    }

    private void Timeout()
    {
        // Sets NoConnect and closes without raising NetworkClose or touching the internet flag.
        if (_netstate != enNetworkState.Connected)
        {
            Debug.Log("TCP Timeout!");
            _netstate = enNetworkState.NoConnect;

            CloseSocket();
        }
    }

    public void Send(NxPacket packet)
    {
        // SendEvent 쌓지 말어라.

        _LastPackeSendTime = Time.realtimeSinceStartup;

        // The byte count and the send stamp are updated even when there is no session; the packet
        // is then disposed whether sent or not, unless it is self-disposing.
        _nSendPacketSize += packet.GetPacketSize();

        if (_tcpSocket != null)
            _tcpSocket.SendPacket(packet);

        if (packet.GetSelfDispose() == false)
            packet.Dispose();

    }

    #endregion
}

/// <summary>
/// Each Send method either writes a CG request into an NxPacket for the server or, in single play
/// and for the AI, fills the matching GC notification and raises it locally, so game code handles
/// both paths through the same OnPacket event. The AI variants return unless PlayManager.WithAI is
/// set.
/// </summary>
public class NetworkSender
{
    public static void SendAuth(string userId, string userName, long lastRoomId)
    {
        if (NetworkManager.IsConnected == false)
            return;

        NxPacket packet = new NxPacket((UInt16)eCSPacketId.CG_CHECK_AUTH_REQ);

        // Values are written back to back, so their order and types make up the payload layout.
        packet.Write(AuthConfig.PACKET_GUID);
        packet.Write(userId);
        packet.Write(userName);
        packet.Write(lastRoomId);

        NetworkManager.Instance.Send(packet);
    }

    public static void SendJoinGame(int nMapId)
    {
        if (NetworkManager.IsConnected == false)
            return;

        NxPacket packet = new NxPacket((UInt16)eCSPacketId.CG_JOINGAME_REQ);
        packet.Write(nMapId);

        NetworkManager.Instance.Send(packet);
    }

    public static void SendForceStart()
    {
        if (NetworkManager.IsConnected == false)
            return;

        NxPacket packet = new NxPacket((UInt16)eCSPacketId.CG_FORCE_START_GAME_REQ);
        NetworkManager.Instance.Send(packet);
    }

    public static void SendRestartGame()
    {
        if (NetworkManager.IsConnected == false)
            return;

        NxPacket packet = new NxPacket((UInt16)eCSPacketId.CG_RESTART_GAME_REQ);
        NetworkManager.Instance.Send(packet);
    }

    public static void SendLoadComplete(List<UserCreature> teamCreatures)
    {
        // There is no IsConnected guard here. The payload is the medal, a 16-bit creature count,
        // and then a name and a 16-bit level for each creature.
        NxPacket packet = new NxPacket((UInt16)eCSPacketId.CG_GAME_LOAD_COMPLETE_REQ);
        packet.Write(AccountManager.CurrentUser.CurrentMedal);
        packet.Write((UInt16)teamCreatures.Count);
        for (int i = 0; i < teamCreatures.Count; ++i)
        {
            packet.Write(teamCreatures[i].cData.name);
            packet.Write((UInt16)teamCreatures[i].level);
        }
        NetworkManager.Instance.Send(packet);
    }

    public static void SendLoadCompleteSingle(List<UserCreature> teamCreatures)
    {
        GC_StartGameNoti packet = new GC_StartGameNoti();
        // Milliseconds since startup; an int holds about 24.8 days of them.
        packet.startTick = (int)(Time.realtimeSinceStartup * 1000);

        SproutCharacter user = new SproutCharacter();
        user.userId = AccountManager.CurrentUser.AccountSN;
        user.userName = AccountManager.CurrentUser.UserName;
        user.charId = Node.Player;
        user.medal = AccountManager.CurrentUser.CurrentMedal;
        for (int i = 0; i < teamCreatures.Count; ++i)
        {
            user.userCreatures.Add(new UserCreature(teamCreatures[i].cData.name, 1, teamCreatures[i].level));
        }
        user.Reload();
        packet.chars.Add(user);

        // AI
        if (PlayManager.CurrentMode == PLAY_TYPE.PVP)
        {
            SproutCharacter ai = new SproutCharacter();
            ai.userId = "PVP";
            ai.charId = Node.AI;
            ai.medal = AccountManager.CurrentUser.CurrentMedal;

            var TEAM_SIZE = 3;
            var availableCreatures = CreatureUnlockData.GetAvailableCreatures((int)PvPData.Current.ai_creature_stage);
            int minLv = (int)PvPData.Current.ai_level_min;
            int maxLv = (int)PvPData.Current.ai_level_max;
            int consecutiveWin = AccountManager.CurrentUser.consecutiveWin;
            int consecutiveLoss = AccountManager.CurrentUser.consecutiveLoss;
            int level = 0;
            int offset = 0;

            for (int i = 0; i < TEAM_SIZE; ++i)
            {
                // The base level is minLv to maxLv-1. A win streak adds 0 to wins-1, capped at
                // maxLv; a loss streak subtracts 0 to losses-1, floored at minLv. With min 5, max
                // 10 and 3 wins, base 9 plus offset 2 gives 11, which is capped to 10. A streak of
                // 1 always gives offset 0.
                level = UnityEngine.Random.Range(minLv, maxLv);

                if (consecutiveWin > 0)
                {
                    offset = UnityEngine.Random.Range(0, consecutiveWin);
                    level += offset;
                    level = level <= maxLv ? level : maxLv;
                }
                else if (consecutiveLoss > 0)
                {
                    offset = UnityEngine.Random.Range(0, consecutiveLoss);
                    level -= offset;
                    level = level >= minLv ? level : minLv;
                }

                Debug.LogFormat("Creature[{0}] LV[{1}]", i, level);

                // Uses the first three available creatures in order, so the list needs at least
                // three.
                ai.userCreatures.Add(new UserCreature(availableCreatures[i], 1, level));
            }

            ai.Reload();
            packet.chars.Add(ai);
        }

        // PVE
        else
        {
            SproutCharacter monster = new SproutCharacter();
            monster.userId = "PVE";
            monster.charId = Node.AI;
            monster.medal = 0;
            for (int i = 0; i < PvEData.Current.oppCreatures.Count; ++i)
            {
                monster.userCreatures.Add(new UserCreature(PvEData.Current.oppCreatures[i].cData.name, 1, PvEData.Current.oppCreatures[i].level));
            }
            monster.Reload();
            packet.chars.Add(monster);
        }

        // Board
        var availableGems = new List<ITEM_TYPE>();
        for (int i = 0; i < PlayManager.AvailableGems.Count; ++i)
        {
            availableGems.Add(PlayManager.AvailableGems[i]);
        }

        // Walks every cell of the MAX_COL by MAX_ROW layout; GEM_RANDOM cells get a random gem
        // from the available set, and other cells keep their type.
        for (int i = 0; i < Node.MAX_COL * Node.MAX_ROW; ++i)
        {
            if (Singleton<LevelLoader>.Instance.itemLayerData[i] == ITEM_TYPE.GEM_RANDOM)
            {
                packet.boardItems.Add(availableGems[UnityEngine.Random.Range(0, availableGems.Count)]);
            }
            else
            {
                packet.boardItems.Add(Singleton<LevelLoader>.Instance.itemLayerData[i]);
            }
        }

        UnityEventManager.TriggerPacketEvent(Events.OnPacket, packet);
    }

    public static void SendPlayerState(int nScore, int nMoves, int nDamage)
    {
        Debug.LogFormat("SendPlayerState {0}, {1}, {2}", nScore, nMoves, nDamage);

        if (PlayManager.IsSinglePlay)
        {
            GC_PlayerStateNoti packet = new GC_PlayerStateNoti();
            packet.charId = (ushort)PlayStage.Instance.LocalCharId;
            packet.nScore = nScore;
            packet.nMoves = nMoves;
            packet.nDamage = nDamage;

            UnityEventManager.TriggerPacketEvent(Events.OnPacket, packet);
        }
        else
        {
            NxPacket packet = new NxPacket((UInt16)eCSPacketId.CG_PLAYER_STATE_REQ);
            packet.Write(nScore);
            // On the network path, moves and damage go out as 16-bit values, while the local
            // notification keeps full ints.
            packet.Write((UInt16)nMoves);
            packet.Write((UInt16)nDamage);

            NetworkManager.Instance.Send(packet);
        }
    }

    public static void SendPlayerStateAI(int nScore, int nMoves, int nDamage = 0)
    {
        if (PlayManager.WithAI == false)
            return;

        Debug.LogFormat("SendPlayerStateAI {0}, {1}, {2}", nScore, nMoves, nDamage);

        GC_PlayerStateNoti packet = new GC_PlayerStateNoti();
        packet.charId = Node.AI;
        packet.nScore = nScore;
        packet.nMoves = nMoves;
        packet.nDamage = nDamage;

        UnityEventManager.TriggerPacketEvent(Events.OnPacket, packet);
    }

    public static void SendPlayerSwap(int i, int j, SWAP_DIRECTION dir)
    {
        if (NetworkManager.IsConnected == false)
            return;

        var packet = new NxPacket((UInt16)eCSPacketId.CG_PLAYER_SWAP_REQ);
        packet.Write((ushort)i);
        packet.Write((ushort)j);
        packet.Write((ushort)dir);

        NetworkManager.Instance.Send(packet);
    }

    public static void SendPlayerSwapAI(int i, int j, SWAP_DIRECTION dir)
    {
        if (PlayManager.WithAI == false)
            return;

        var packet = new GC_PlayerSwapNoti();
        packet.charId = Node.AI;
        packet.i = i;
        packet.j = j;
        packet.dir = dir;

        UnityEventManager.TriggerPacketEvent(Events.OnPacket, packet);
    }

    public static void SendPlayerClick(int i, int j)
    {
        if (NetworkManager.IsConnected == false)
            return;

        var packet = new NxPacket((UInt16)eCSPacketId.CG_PLAYER_CLICK_REQ);
        packet.Write((ushort)i);
        packet.Write((ushort)j);

        NetworkManager.Instance.Send(packet);
    }

    public static void SendShuffleBoard()
    {
        if (PlayManager.IsSinglePlay)
        {
            var packet = new GC_ShuffleBoardNoti();
            packet.charId = (ushort)PlayStage.Instance.LocalCharId;

            UnityEventManager.TriggerPacketEvent(Events.OnPacket, packet);
        }
        else
        {
            var packet = new NxPacket((UInt16)eCSPacketId.CG_SHUFFLE_BOARD_REQ);

            NetworkManager.Instance.Send(packet);
        }
    }

    public static void SendShuffleBoardAI()
    {
        if (PlayManager.WithAI == false)
            return;

        var packet = new GC_ShuffleBoardNoti();
        packet.charId = Node.AI;

        UnityEventManager.TriggerPacketEvent(Events.OnPacket, packet);
    }

    public static void SendSingleBreak(int i, int j)
    {
        if (PlayManager.IsSinglePlay)
        {
            var packet = new GC_BreakSingleItemNoti();
            packet.charId = (ushort)PlayStage.Instance.LocalCharId;
            packet.i = i;
            packet.j = j;

            UnityEventManager.TriggerPacketEvent(Events.OnPacket, packet);
        }
        else
        {
            var packet = new NxPacket((UInt16)eCSPacketId.CG_BREAK_SINGLE_ITEM_REQ);
            packet.Write((ushort)i);
            packet.Write((ushort)j);

            NetworkManager.Instance.Send(packet);
        }
    }

    public static void SendSingleBreakAI(int i, int j)
    {
        if (PlayManager.WithAI == false)
            return;

        var packet = new GC_BreakSingleItemNoti();
        packet.charId = Node.AI;
        packet.i = i;
        packet.j = j;

        UnityEventManager.TriggerPacketEvent(Events.OnPacket, packet);
    }

    public static void SendAbility(PowerUpSlot nPowerIdx, int nColor)
    {
        if (PlayManager.IsSinglePlay)
        {
            var packet = new GC_CreateAbilityNoti();
            packet.charId = (ushort)PlayStage.Instance.LocalCharId;
            packet.index = (ushort)nPowerIdx;
            packet.color = (ushort)nColor;

            UnityEventManager.TriggerPacketEvent(Events.OnPacket, packet);
        }
        else
        {
            var packet = new NxPacket((UInt16)eCSPacketId.CG_CREATE_ABILITY_REQ);
            packet.Write((ushort)nPowerIdx);
            packet.Write((ushort)nColor);

            NetworkManager.Instance.Send(packet);
        }
    }

    public static void SendAbilityAI(PowerUpSlot nPowerIdx, int nColor)
    {
        if (PlayManager.WithAI == false)
            return;

        var packet = new GC_CreateAbilityNoti();
        packet.charId = Node.AI;
        packet.index = (ushort)nPowerIdx;
        packet.color = (ushort)nColor;

        UnityEventManager.TriggerPacketEvent(Events.OnPacket, packet);
    }

    public static void SendPowerUpAttack(int powerUpType, int powerUpColor, int powerUpVal = 1)
    {
        if (PlayManager.IsSinglePlay)
        {
            var packet = new GC_PowerUpAttackNoti();
            packet.charId = (ushort)PlayStage.Instance.LocalCharId;
            packet.nPowerUp = powerUpType;
            packet.nColor = powerUpColor;
            packet.nValue = powerUpVal;

            UnityEventManager.TriggerPacketEvent(Events.OnPacket, packet);
        }
        else
        {
            var packet = new NxPacket((UInt16)eCSPacketId.CG_POWERUP_ATTACK_REQ);
            packet.Write((ushort)powerUpType);
            packet.Write((ushort)powerUpColor);
            packet.Write((ushort)powerUpVal);

            NetworkManager.Instance.Send(packet);
        }
    }

    public static void SendPowerUpAttackAI(int powerUpType, int powerUpColor, int powerUpVal = 1)
    {
        if (PlayManager.WithAI == false)
            return;

        var packet = new GC_PowerUpAttackNoti();
        packet.charId = Node.AI;
        packet.nPowerUp = powerUpType;
        packet.nColor = powerUpColor;
        packet.nValue = powerUpVal;

        UnityEventManager.TriggerPacketEvent(Events.OnPacket, packet);
    }

    public static void SendGameChat(int chatType)
    {
        if (NetworkManager.IsConnected == false)
            return;

        var packet = new NxPacket((UInt16)eCSPacketId.CG_GAME_CHAT_REQ);
        packet.Write((ushort)chatType);

        NetworkManager.Instance.Send(packet);
    }

    public static void SendSyncBoard(List<char> items, List<char> hps)
    {
        if (NetworkManager.IsConnected == false)
            return;

        var packet = new NxPacket((UInt16)eCSPacketId.CG_SYNC_BOARD_REQ);

        // Each list is sent as a 16-bit count followed by its chars.
        packet.Write((UInt16)items.Count);
        for (int i = 0; i < items.Count; i++)
            packet.Write(items[i]);

        packet.Write((UInt16)hps.Count);
        for (int i = 0; i < hps.Count; i++)
            packet.Write(hps[i]);

        NetworkManager.Instance.Send(packet);
    }

    public static void SendPlayerWin(int nType)
    {
        if (PlayManager.IsSinglePlay)
        {
            var packet = new GC_PlayerWinNoti();
            packet.charId = (ushort)PlayStage.Instance.LocalCharId;
            packet.nType = nType;

            UnityEventManager.TriggerPacketEvent(Events.OnPacket, packet);
        }
        else
        {
            var packet = new NxPacket((UInt16)eCSPacketId.CG_PLAYER_WIN_REQ);
            // Sent as a 32-bit value, unlike the 16-bit fields of the other requests.
            packet.Write((Int32)nType);

            NetworkManager.Instance.Send(packet);
        }
    }

    public static void SendPlayerWinAI(int nType)
    {
        if (PlayManager.WithAI == false)
            return;

        var packet = new GC_PlayerWinNoti();
        packet.charId = Node.AI;
        packet.nType = nType;

        UnityEventManager.TriggerPacketEvent(Events.OnPacket, packet);
    }

    public static void SendCreatureKill(int creatureIndex)
    {
        if (PlayManager.IsSinglePlay)
        {
            var packet = new GC_CreatureKillNoti();
            packet.charId = (ushort)PlayStage.Instance.LocalCharId;
            packet.creatureIndex = (ushort)creatureIndex;

            UnityEventManager.TriggerPacketEvent(Events.OnPacket, packet);
        }
        else
        {
            var packet = new NxPacket((UInt16)eCSPacketId.CG_CREATURE_KILL_REQ);
            packet.Write((ushort)creatureIndex);

            NetworkManager.Instance.Send(packet);
        }
    }

    public static void SendCreatureKillAI(int creatureIndex)
    {
        if (PlayManager.WithAI == false)
            return;

        var packet = new GC_CreatureKillNoti();
        packet.charId = Node.AI;
        packet.creatureIndex = (ushort)creatureIndex;

        UnityEventManager.TriggerPacketEvent(Events.OnPacket, packet);
    }
}

/// <summary>
/// XOR transform keyed by a table byte; Encrypt and Decrypt also return an XOR checksum of the
/// masked bytes.
/// </summary>
public static class NxCrypt
{
    // Key table placeholder: fill in the 260 key bytes shared with the server.
    static byte[] m_Value = new byte[260];

    public static byte GetKey(byte cSeq)
    {
        // The index is a byte, so only entries 0 to 255 of the table can be returned.
        return m_Value[cSeq];
    }

    public static byte Encrypt(ref byte[] buffer, int nBeginIdx, int nBufferLen, byte cKey)
    {
        byte cSum = 0x00;

        // nBufferLen acts as the end index. Each position is XORed with the low byte of cKey*i, so
        // the mask depends on the absolute index and not on the offset from nBeginIdx. For
        // example, cKey 3 at i 100 gives 300, whose low byte is 44.
        for (int i = nBeginIdx; i < nBufferLen; ++i)
        {
            int nKey = cKey * i;
            buffer[i] = (byte)(buffer[i] ^ nKey);
            // The checksum is taken after masking.
            cSum = (byte)(cSum ^ buffer[i]);
        }

        return cSum;
    }

    public static byte Decrypt(ref byte[] buffer, int nBeginIdx, int nBufferLen, byte cKey)
    {
        byte cSum = 0x00;

        for (int i = nBeginIdx; i < nBufferLen; ++i)
        {
            int nKey = cKey * i;
            // The checksum is taken before unmasking, so it covers the same masked bytes Encrypt
            // summed and the two results can be compared.
            cSum = (byte)(cSum ^ buffer[i]);
            buffer[i] = (byte)(buffer[i] ^ nKey);
        }

        return cSum;
    }
}
