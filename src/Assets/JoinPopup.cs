/*
 * Runs the matchmaking wait: Open shows the popup and sends a join request for a map, and packet
 * handlers then react to the join response, the user list and the map-load request. The join
 * response schedules a forced start after a wait derived from the PvP AI threshold. With no
 * connection, a single-play scene load is scheduled after a random delay instead. OnOpen and
 * OnClose pair the packet and network-close subscriptions, and ClosePopup cancels both scheduled
 * calls.
 */
using UnityEngine;

public class JoinPopup : BasePopup<JoinPopup>
{
    [Header("Force Button")]
    public GameObject goButton;

    private int _mapId;

    public static void Open(int nMapId, OnPopupClose closeCallback)
    {
        if(_popup != null)
        {
            _popup.OpenPopup(closeCallback);
            _popup.RequestJoin(nMapId);
        }
    }

    protected override void OnOpen()
    {
        UnityEventManager.StartListeningPacketEvent("OnPacket", OnPacket);
        UnityEventManager.StartListening("NetworkClose", OnNetworkClose);

        goButton.SetActive(false);
    }

    protected override void OnClose()
    {
        UnityEventManager.StopListeningPacketEvent("OnPacket", OnPacket);
        UnityEventManager.StopListening("NetworkClose", OnNetworkClose);
    }

    protected override void ClosePopup()
    {
        CancelInvoke("OnForceStartPressed");
        CancelInvoke("OnStartSinglePlay");

        base.ClosePopup();
    }

    void RequestJoin(int nMapId)
    {
        _mapId = nMapId;

        NetworkSender.SendJoinGame(nMapId);

        if(NetworkManager.IsConnected == false)
        {
            // When offline, play starts after a wait drawn from UnityRandom.Range(0.0f, 5.0f)
            // instead of waiting on server packets.
            float fWait = UnityRandom.Range(0.0f, 5.0f);
            Invoke("OnStartSinglePlay", fWait);
        }
    }

    private void OnApplicationPause(bool pause)
    {
        // Pauses are ignored unless this popup is open.
        if(IsOpen == false)
        {
            return;
        }

        // block here for offline single play
        if(pause && NetworkManager.IsConnected)
        {
            NetworkManager.Instance.OnLocalDisconnected();
        }
    }

    void OnNetworkClose()
    {
        if(IsOpen)
        {
            ClosePopup();
        }
    }

    void OnPacket(SCPacket packet)
    {
        switch((GCProtocol)packet.proto)
        {
            case GCProtocol.GC_JOIN_GAME_RES:
                {
                    _GC_JOIN_GAME_RES(packet);
                    break;
                }
            case GCProtocol.GC_USER_LIST_NOTI:
                {
                    _GC_USER_LIST_NOTI(packet);
                    break;
                }
            case GCProtocol.GC_START_MAPLOAD_REQ:
                {
                    _GC_START_MAPLOAD_REQ(packet);
                    break;
                }
        }
    }

    void _GC_JOIN_GAME_RES(SCPacket pkt)
    {
        GC_JoinGameRes res = pkt as GC_JoinGameRes;

        int waitSec = PvPData.Current.ai_threshold;
        Debug.Log("PVP TIER = " + AccountManager.CurrentUser.PvpTier);
        if(AccountManager.CurrentUser.PvpTier > 0)
        {
            // Players with a tier above 0 wait less: with ai_threshold 20, a draw of 7 from
            // UnityRandom.Range(0, 10) gives 13 seconds; integer division makes a threshold of 15
            // cap the range at 7.
            waitSec = waitSec - UnityRandom.Range(0, PvPData.Current.ai_threshold / 2);
        }
        Debug.Log("PVP Wiat = " + waitSec);
        // When the wait ends, OnForceStartPressed sends the force-start request unless ClosePopup
        // cancelled it first.
        Invoke("OnForceStartPressed", waitSec);
    }

    void _GC_USER_LIST_NOTI(SCPacket pkt)
    {
        GC_UserListNoti res = pkt as GC_UserListNoti;

        // Takes the first entry that is not the local account as the enemy; if every entry is
        // local, LastEnemyName keeps its old value.
        for(int n = 0; n < res.userList.Count; ++n)
        {
            UserListInfo info = res.userList[n];
            if(AccountManager.IsLocalPlayer(info.accountSN) == false)
            {
                AccountManager.LastEnemyName = res.userList[n].userName;
                break;
            }
        }
    }

    void _GC_START_MAPLOAD_REQ(SCPacket pkt)
    {
        // event
        var Epoch = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
        // Seconds since the Unix epoch, sent as a float snapshot timestamp along with the FPS and
        // the managed heap size in megabytes (bytes divided by 1048576).
        var timestamp = (System.DateTime.UtcNow - Epoch).TotalSeconds;

        Fabric.Answers.Answers.LogCustom("device_stats", new System.Collections.Generic.Dictionary<string, object> {
            {"fps", FpsCounter.CurrentFPS},
            {"ram_mb", System.GC.GetTotalMemory(false) / 1048576.0F},
            {"snapshot_ts", (float)timestamp}
        });

        SceneLoading.MovePlay();
    }

    public void OnForceStartPressed()
    {
        NetworkSender.SendForceStart();
    }

    public void OnStartSinglePlay()
    {
        SceneLoading.MovePlay();
    }

    public void OnExitPressed()
    {
        NetworkManager.Instance.OnLocalDisconnected();
        ClosePopup();
    }
}
