/*
 * Sends game API requests to one server endpoint as a posted JSON envelope and hands the parsed
 * replies to the account manager's receiver. Each public P_ method writes its arguments as a
 * comma-separated list into the shared builder info, most often starting with the current user id,
 * then calls SendData with its protocol number. SendData checks the per-protocol flags in Checker,
 * answers at once with ERR_NETWORK when offline, and otherwise wraps the list and starts the
 * SendTo coroutine. SendTo polls the request against the shared ConnectTimeout and updates the
 * online state, then passes a finished body to DoRecieve, which forwards it to _netReceiver with
 * the caller's callback. OnInit must run before any send, because it sets the endpoint address.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;
using System.Text;
using System.Collections.Generic;
using System.Threading;
using System.Collections;

public class ApiSender : Singleton<ApiSender>
{
    /// <summary>
    /// Timeouts are in seconds because SendTo measures them with Time.deltaTime; the minimum,
    /// maximum and step give the sequence 5, 10, 15.
    /// </summary>
    public const float CONNECT_TIMEOUT_MIN = 5.0f;
    public const float CONNECT_TIMEOUT_MAX = 15.0f;
    public const float CONNECT_TIMEOUT_STEP = 5.0f;

    /// <summary>
    /// Shared by every request in flight. SendTo raises it by one step after each timeout and puts
    /// it back to the minimum after any completed response.
    /// </summary>
    public static float ConnectTimeout = CONNECT_TIMEOUT_MIN;

    /// <summary>
    /// Set once in the constructor; DoRecieve passes every accepted response to it, together with
    /// the callback of the request that produced it.
    /// </summary>
    private OnAPIreceiver _netReceiver;
    /// <summary>
    /// SendData only reads this instance's SendCheker table, never its own flags.
    /// </summary>
    public ProtocolChecker Checker = new ProtocolChecker();
    /// <summary>
    /// Reused by every P_ method for the argument list and by SendData for the envelope. Reuse
    /// works because info.ToString() is evaluated as the argument before SendData clears the
    /// builder.
    /// </summary>
    private StringBuilder info = new StringBuilder();

    /// <summary>
    /// Stays empty until OnInit runs.
    /// </summary>
    private string _address = string.Empty;

    private ApiSender()
    {
        // Reads AccountManager.Instance, so AccountManager must be reachable when this singleton
        // is created.
        _netReceiver = new OnAPIreceiver(AccountManager.Instance.OnApiReceiver);
    }

    protected override void OnInit()
    {
        base.OnInit();
        // The base URL gets "/protocolx.php" appended as is, so a base ending in a slash would
        // give a double slash.
        _address = string.Format("{0}/protocolx.php", AuthConfig.API_SRV_URL);
    }

    #region send and recieve packet
    /// <summary>
    /// A protocol with no entry in SendCheker is dropped silently: nothing is sent and the callback
    /// is never called.
    /// </summary>
    void SendData(int cmd, string msg, OnApiCallBack callback)
    {
        if (Checker.SendCheker.ContainsKey((ApiProtocol)cmd))
        {
            ProtocolChecker checker = Checker.SendCheker[(ApiProtocol)cmd];
           
            // Entries that allow duplicates send on every call. Other entries send only while
            // canSend is true; otherwise the call is dropped without calling the callback.
            if (checker.canDuplicate)
            {
                //check offline
                if (AuthConfig.OFFLINE || !CheckInternet.InternetAvailable)
                {
                    // The offline result is delivered synchronously, so the callback runs before
                    // the P_ method returns and no request is made.
                    JSONObject result = new JSONObject();
                    result.AddField("errno", ReturnCode.ERR_NETWORK);
                    if (callback != null) callback(result);

                    CheckInternet.SetOffLine();
                    return;
                }

                info.Remove(0, info.Length);
                // Doubled braces are literal braces. For example, cmd 7 with msg 42,"YWI=" gives
                // {"cmd":7, "info":[42,"YWI="]}, and an empty msg gives an empty info array.
                info.AppendFormat("{{\"cmd\":{0}, \"info\":[{1}]}}", cmd, msg);
                // SendData returns straight away; the request finishes and the callback runs on
                // later frames.
                StartCoroutine(SendTo(info.ToString(), callback));
            }
            else
            {
                // Same offline check and envelope as the branch above, but only while this
                // protocol's canSend flag is set.
                if (checker.canSend)
                {
                    //check offline
                    if (AuthConfig.OFFLINE || !CheckInternet.InternetAvailable)
                    {
                        JSONObject result = new JSONObject();
                        result.AddField("errno", ReturnCode.ERR_NETWORK);
                        if (callback != null) callback(result);

                        CheckInternet.SetOffLine();
                        return;
                    }

                    info.Remove(0, info.Length);
                    info.AppendFormat("{{\"cmd\":{0}, \"info\":[{1}]}}", cmd, msg);
                    StartCoroutine(SendTo(info.ToString(), callback));
                }
            }
            checker.canSend = false;
            callback += (json) => { checker.canSend = true; };
        }
    }

    /// <summary>
    /// Posts the envelope and polls once per frame until the request finishes or the current
    /// timeout passes, then reports exactly one outcome.
    /// </summary>
    IEnumerator SendTo(string request, OnApiCallBack callback)
    {
        WWWForm form = new WWWForm();
        // The server reads the whole envelope from this single form field.
        form.AddField("enc", request);

        // Giving WWW a form makes it send a POST to the address set in OnInit.
        WWW www = new WWW(_address, form);
        www.threadPriority = UnityEngine.ThreadPriority.High;

        // The timer adds up scaled frame time, so it does not move while Time.timeScale is 0.
        float checkTimer = 0f;
        bool failedWithTimeout = false;

        //checking
        while (!www.isDone)
        {
            // Trace: the first timeout comes after 5 seconds and raises the limit to 10. The next
            // comes after 10 and raises it to 15. Later ones wait 15 seconds and leave it there.
            if (checkTimer > ConnectTimeout)
            {
                if (ConnectTimeout < CONNECT_TIMEOUT_MAX)
                {
                    ConnectTimeout += CONNECT_TIMEOUT_STEP;
                }

                failedWithTimeout = true;
                break;
            }

            checkTimer += Time.deltaTime;
            yield return null;
        }

        if (failedWithTimeout || www.error != null)
        {
            Debug.Log("www error : " + www.error);
            JSONObject result = new JSONObject();
            result.AddField("errno", ReturnCode.ERR_NETWORK);
            if (callback != null) callback(result);

            CheckInternet.SetOffLine();
        }
        else if (www.isDone)
        {
            //recieve
            try
            {
                // The body is decoded as UTF-8 before parsing.
                DoRecieve(request, Encoding.UTF8.GetString(www.bytes), callback);
            }
            catch (Exception)
            {
                // Any exception from DoRecieve ends up here as ERR_NETWORK, whether the parser
                // rejected the body or _netReceiver threw.
                JSONObject result = new JSONObject();
                result.AddField("errno", ReturnCode.ERR_NETWORK);
                if (callback != null) callback(result);
            }

            // Reaching the server counts as online even if the body was rejected, and the timeout
            // goes back to 5 seconds.
            CheckInternet.SetOnline();
            ConnectTimeout = CONNECT_TIMEOUT_MIN;
        }
        else
        {
            Debug.Log("Network Err");
            JSONObject result = new JSONObject();
            result.AddField("errno", ReturnCode.ERR_NETWORK);
            if (callback != null) callback(result);

            CheckInternet.SetOffLine();
        }

        // Runs on every path, including a timeout while the request is still pending.
        www.Dispose();
    }

    /// <summary>
    /// Accepts a response that has a cmd field or a nonzero errno. For example {"errno":3} is
    /// forwarded, while {"errno":0} without cmd reaches the throw.
    /// </summary>
    void DoRecieve(string sendString, string recieveData, OnApiCallBack callback)
    {
        lock (this)
        {
            JSONObject responseData = null;

            responseData = new JSONObject(recieveData);
            if (null != responseData)
            {
                if (null != responseData["cmd"] || responseData["errno"].n != 0)
                {
                    if (null != _netReceiver)
                    {
                        // If no receiver is set, the response is still accepted but the callback
                        // never runs.
                        _netReceiver(responseData, callback);
                    }

                    return;
                }
            }
            // SendTo catches this and reports ERR_NETWORK to the callback.
            throw new Exception("cannot parsing");
        }
    } 
    #endregion

    /// <summary>
    /// UTF-8 then Base64, so "ab" becomes "YWI=". The Base64 alphabet has no quote or backslash, so
    /// the result cannot end the quoted JSON string early.
    /// </summary>
    private string Encode(string str)
    {
        byte[] str_byte = Encoding.UTF8.GetBytes(str);
        return Convert.ToBase64String(str_byte);
    }


    #region Define API Methods

    /// <summary>
    /// Health Check
    /// </summary>
    public void P_HEALTH_CHECK(OnApiCallBack callback = null)
    {
        // Sends no arguments, which gives an empty info array.
        info.Remove(0, info.Length);
        SendData((int)ApiProtocol.HEALTH_CHECK, info.ToString(), callback);
    }

    #region C_ACCOUNT

    /// <summary>
    /// npsn 값으로 로그인하기
    /// </summary>
    public void P_ACCOUNT_GET_LOGIN_NPSN(string npsn, int platformId, int nPvEStage, OnApiCallBack callback = null)
    {
        string deviceId = string.Empty;

        info.Remove(0, info.Length);
        // Unlike most calls, the list starts with the encoded npsn instead of the current user id;
        // the device field comes from the local deviceId declared above.
        info.AppendFormat("\"{0}\",{1},\"{2}\", {3}",
            Encode(npsn), platformId, Encode(deviceId), nPvEStage);
        SendData((int)ApiProtocol.ACCOUNT_GET_LOGIN_NPSN, info.ToString(), callback);
    }

    public void P_ACCOUNT_CONNECT_FACEBOOK(int nPlatform, string DataKey, string name, string country, int firstTime, int pveStageNo, OnApiCallBack callback = null)
    {
        info.Remove(0, info.Length);
        // country is quoted but not passed through Encode, unlike the other two strings.
        info.AppendFormat("{0},{1},\"{2}\",\"{3}\",\"{4}\",{5},{6}",
            AccountManager.CurrentUser.UserId, nPlatform, Encode(DataKey), Encode(name), country, firstTime, pveStageNo);
        SendData((int)ApiProtocol.ACCOUNT_CONNECT_FACEBOOK, info.ToString(), callback);
    }
    
    #endregion C_ACCOUNT

    #region C_USER

    /// <summary>
    /// 이름바꾸기
    /// </summary>
    public void P_USER_CHANGE_NAME(string changeName, OnApiCallBack callback = null)
    {
        info.Remove(0, info.Length);
        // With user id 42 and name "ab" the list is 42,"YWI=".
        info.AppendFormat("{0},\"{1}\"",
            AccountManager.CurrentUser.UserId,
            Encode(changeName));
        SendData((int)ApiProtocol.USER_CHANGE_NAME, info.ToString(), callback);
    }

    /// <summary>
    /// 기본 데이터 설정 <br/>
    /// XX: 테스트 API
    /// </summary>
    public void P_USER_SET_DATA(int xp, int player_level, int gold_cnt, int diamond_cnt, int star_cnt, int chest_slot_cnt, OnApiCallBack callback = null)
    {
        info.Remove(0, info.Length);
        // Seven numbers in a fixed order that the server reads by position.
        info.AppendFormat("{0},{1},{2},{3},{4},{5},{6}",
            AccountManager.CurrentUser.UserId, xp, player_level, gold_cnt, diamond_cnt, star_cnt, chest_slot_cnt);
        SendData((int)ApiProtocol.USER_SET_DATA, info.ToString(), callback);
    }

    /// <summary>
    /// drop user; cascading entire game data of one user
    /// </summary>
    public void P_USER_DROP(long userId, OnApiCallBack callback = null)
    {
        info.Remove(0, info.Length);
        // Uses the given id instead of the current user's.
        info.AppendFormat("{0}",
            userId);
        SendData((int)ApiProtocol.USER_DROP, info.ToString(), callback);
    }

    /// <summary>
    /// drop user by account id; cascading entire game data of one user
    /// </summary>
    public void P_USER_DROP_BY_ACCOUNT_ID(long accountId, OnApiCallBack callback = null)
    {
        info.Remove(0, info.Length);
        info.AppendFormat("{0}",
            accountId);
        SendData((int)ApiProtocol.USER_DROP_BY_ACCOUNT_ID, info.ToString(), callback);
    }

    /// <summary>
    /// drop user by device id; cascading entire game data of one user
    /// </summary>
    public void P_USER_DROP_BY_DEVICE_ID(int nPlatform, string dataKey, string deviceId, OnApiCallBack callback = null)
    {
        info.Remove(0, info.Length);
        // Identifies the user by platform and two encoded strings instead of a user id.
        info.AppendFormat("{0},\"{1}\",\"{2}\"",
            nPlatform,
            Encode(dataKey),
            Encode(deviceId));
        SendData((int)ApiProtocol.USER_DROP_BY_DEVICE_ID, info.ToString(), callback);
    }

    #endregion C_USER

    #region C_CREATURE

    /// <summary>
    /// XX: 테스트 API
    /// </summary>
    public void P_USER_SET_CREATURE(int creature_level_id1, int creature_level_id2, int creature_level_id3, OnApiCallBack callback = null)
    {
        info.Remove(0, info.Length);
        info.AppendFormat("{0},{1},{2},{3}",
            AccountManager.CurrentUser.UserId, creature_level_id1, creature_level_id2, creature_level_id3);
        SendData((int)ApiProtocol.USER_SET_CREATURE, info.ToString(), callback);
    }

    /// <summary>
    /// 멀티 PVP 3마리째 크리쳐 선택
    /// </summary>
    public void P_USER_CHOOSE_3RD_CREATURE(int active_idx, int creature_level_id, OnApiCallBack callback = null)
    {
        info.Remove(0, info.Length);
        // The slot index goes before the creature level id.
        info.AppendFormat("{0},{1},{2}",
            AccountManager.CurrentUser.UserId, active_idx, creature_level_id);
        SendData((int)ApiProtocol.USER_CHOOSE_3RD_CREATURE, info.ToString(), callback);
    }

    public void P_USER_UPGRADE_CREATURE(int creature_level_id, OnApiCallBack callback = null)
    {
        info.Remove(0, info.Length);
        info.AppendFormat("{0},{1}",
            AccountManager.CurrentUser.UserId,
            creature_level_id);
        SendData((int)ApiProtocol.USER_UPGRADE_CREATURE, info.ToString(), callback);
    }

    public void P_USER_SWAP_CREATURE(int creature_level_id_old, int creature_level_id_new, OnApiCallBack callback = null)
    {
        info.Remove(0, info.Length);
        // The old level id goes before the new one.
        info.AppendFormat("{0},{1},{2}",
            AccountManager.CurrentUser.UserId,
            creature_level_id_old,
            creature_level_id_new);
        SendData((int)ApiProtocol.USER_SWAP_CREATURE, info.ToString(), callback);
    }

    public void P_USER_EQUIP_CREATURE(int creature_level_id, OnApiCallBack callback = null)
    {
        info.Remove(0, info.Length);
        info.AppendFormat("{0},{1}",
            AccountManager.CurrentUser.UserId,
            creature_level_id);
        SendData((int)ApiProtocol.USER_EQUIP_CREATURE, info.ToString(), callback);
    }

    public void P_USER_RESET_CREATURE_LEVEL(OnApiCallBack callback = null)
    {
        info.Remove(0, info.Length);
        info.AppendFormat("{0}",
            AccountManager.CurrentUser.UserId);
        SendData((int)ApiProtocol.USER_RESET_CREATURE_LEVEL, info.ToString(), callback);
    }

    public void P_USER_SET_FTUE_COMPLETE(OnApiCallBack callback = null)
    {
        info.Remove(0, info.Length);
        info.AppendFormat("{0}",
            AccountManager.CurrentUser.UserId);
        SendData((int)ApiProtocol.USER_SET_FTUE_COMPLETE, info.ToString(), callback);
    }

    /// <summary>
    /// XX: 테스트 API
    /// </summary>
    public void P_USER_UNLOCK_ALL_CREATURE(OnApiCallBack callback = null)
    {
        info.Remove(0, info.Length);
        info.AppendFormat("{0}",
            AccountManager.CurrentUser.UserId);
        SendData((int)ApiProtocol.USER_UNLOCK_ALL_CREATURE, info.ToString(), callback);
    }

    #endregion C_CREATURE

    #region C_GACHA

    /// <summary>
    /// PVE Clear 로 크리쳐 뽑기
    /// </summary>
    public void P_USER_GACHA_OPEN_PVE(int stageNumber, OnApiCallBack callback = null)
    {
        info.Remove(0, info.Length);
        info.AppendFormat("{0},{1}",
            AccountManager.CurrentUser.UserId, stageNumber);
        SendData((int)ApiProtocol.USER_GACHA_OPEN_PVE, info.ToString(), callback);
    }

    /// <summary>
    /// PVE Stage Cleared by Chest
    /// </summary>
    public void P_USER_GACHA_OPEN_TROPHY(OnApiCallBack callback = null)
    {
        info.Remove(0, info.Length);
        info.AppendFormat("{0}",
            AccountManager.CurrentUser.UserId);
        SendData((int)ApiProtocol.USER_GACHA_OPEN_TROPHY, info.ToString(), callback);
    }

    /// <summary>
    /// 슬롯의 시간이 되지 않았을 경우 다이아로 열기
    /// </summary>
    public void P_USER_GACHA_OPEN_IN_SLOT(int slotNumber, int costDiamond, OnApiCallBack callback = null)
    {
        info.Remove(0, info.Length);
        // The diamond cost is sent as given by the caller.
        info.AppendFormat("{0},{1},{2}",
            AccountManager.CurrentUser.UserId, slotNumber, costDiamond);
        SendData((int)ApiProtocol.USER_GACHA_OPEN_IN_SLOT, info.ToString(), callback);
    }

    /// <summary>
    /// gold를 지불하고 가챠를 연다.
    /// </summary>
    public void P_USER_GACHA_OPEN_SHOP(string itemCode, OnApiCallBack callback = null)
    {
        // Logs the raw code before it is encoded for the request.
        Debug.Log(itemCode);
        info.Remove(0, info.Length);
        info.AppendFormat("{0},\"{1}\"",
            AccountManager.CurrentUser.UserId, Encode(itemCode));
        SendData((int)ApiProtocol.USER_GACHA_OPEN_SHOP, info.ToString(), callback);
    }

    /// <summary>
    /// 멀티에서 PVP Chest 얻기
    /// </summary>
    public void P_USER_ADD_PVP_CHEST(OnApiCallBack callback = null)
    {
        info.Remove(0, info.Length);
        info.AppendFormat("{0}",
            AccountManager.CurrentUser.UserId);
        SendData((int)ApiProtocol.USER_ADD_PVP_CHEST, info.ToString(), callback);
    }

    /// <summary>
    /// 스타 x주일동안 멀티스테이지 클리어 보상 보석상자 얻기
    /// </summary>
    public void P_USER_ADD_CHEST_WITH_STAR(OnApiCallBack callback = null)
    {
        info.Remove(0, info.Length);
        info.AppendFormat("{0}",
            AccountManager.CurrentUser.UserId);
        SendData((int)ApiProtocol.USER_ADD_CHEST_WITH_STAR, info.ToString(), callback);
    }


    public void P_USER_ADD_CHEST_WITH_FTUE(OnApiCallBack callback = null)
    {
        info.Remove(0, info.Length);
        info.AppendFormat("{0}",
            AccountManager.CurrentUser.UserId);
        SendData((int)ApiProtocol.USER_ADD_CHEST_WITH_FTUE, info.ToString(), callback);
    }

    #endregion C_GACHA

    #region C_CHEST

    public void P_USER_UNLOCK_CHEST(int slotNumber, OnApiCallBack callback = null)
    {
        info.Remove(0, info.Length);
        info.AppendFormat("{0},{1}",
            AccountManager.CurrentUser.UserId,
            slotNumber);
        SendData((int)ApiProtocol.USER_UNLOCK_CHEST, info.ToString(), callback);
    }

    public void P_USER_BUY_ITEM(string itemCode, OnApiCallBack callback = null)
    {
        info.Remove(0, info.Length);
        info.AppendFormat("{0},\"{1}\"",
            AccountManager.CurrentUser.UserId,
            Encode(itemCode));
        SendData((int)ApiProtocol.USER_BUY_ITEM, info.ToString(), callback);
    }

    #endregion C_CHEST

    #region C_PVE_STAGE

    public void P_USER_START_PVE_STAGE(OnApiCallBack callback = null)
    {
        info.Remove(0, info.Length);
        info.AppendFormat("{0}",
            AccountManager.CurrentUser.UserId);
        SendData((int)ApiProtocol.USER_START_PVE_STAGE, info.ToString(), callback);
    }

    public void P_USER_FINISH_PVE_STAGE(int stageNumber, bool is_cleared, int xp_delta, int player_level_delta, int gold_cnt_delta, int diamond_cnt_delta, int star_cnt_delta, int chest_slot_cnt_delta, OnApiCallBack callback = null)
    {
        info.Remove(0, info.Length);
        // Booleans go out as 1 or 0; the other values are deltas, in this fixed order.
        info.AppendFormat("{0},{1},{2},{3},{4},{5},{6},{7},{8}",
            AccountManager.CurrentUser.UserId, stageNumber,
            is_cleared ? 1 : 0, xp_delta, player_level_delta, gold_cnt_delta, diamond_cnt_delta, star_cnt_delta, chest_slot_cnt_delta);
        SendData((int)ApiProtocol.USER_FINISH_PVE_STAGE, info.ToString(), callback);
    }

    public void P_USER_FINISH_PVP_STAGE(bool is_win, bool is_restore, int diamond_cnt_delta, int star_cnt_delta, int medal_cnt_delta, OnApiCallBack callback = null)
    {
        info.Remove(0, info.Length);
        // is_win and is_restore are sent as 1 or 0 in that order, followed by three deltas.
        info.AppendFormat("{0},{1},{2},{3},{4},{5}",
            AccountManager.CurrentUser.UserId, is_win ? 1 : 0, is_restore ? 1 : 0, diamond_cnt_delta, star_cnt_delta, medal_cnt_delta);
        SendData((int)ApiProtocol.USER_FINISH_PVP_STAGE, info.ToString(), callback);
    }

    public void P_USER_COLLECT_PVE_REWARD(int stageNumber, OnApiCallBack callback = null)
    {
        info.Remove(0, info.Length);
        info.AppendFormat("{0},{1}",
            AccountManager.CurrentUser.UserId, stageNumber);
        SendData((int)ApiProtocol.USER_COLLECT_PVE_REWARD, info.ToString(), callback);
    }

    public void P_USER_RESTORE_PVE_STAGE(OnApiCallBack callback = null)
    {
        info.Remove(0, info.Length);
        info.AppendFormat("{0}",
            AccountManager.CurrentUser.UserId);
        SendData((int)ApiProtocol.USER_RESTORE_PVE_STAGE, info.ToString(), callback);
    }

    #endregion C_PVE_STAGE

    #region C_HEART

    public void P_USER_EXCHANGE_DIAMOND_TO_GOLD(int requiredGoldCnt, OnApiCallBack callback = null)
    {
        info.Remove(0, info.Length);
        info.AppendFormat("{0},{1}",
            AccountManager.CurrentUser.UserId, requiredGoldCnt);
        SendData((int)ApiProtocol.USER_EXCHANGE_DIAMOND_TO_GOLD, info.ToString(), callback);
    }

    public void P_USER_SET_MAX_HEART(OnApiCallBack callback = null)
    {
        info.Remove(0, info.Length);
        info.AppendFormat("{0}",
            AccountManager.CurrentUser.UserId);
        SendData((int)ApiProtocol.USER_SET_MAX_HEART, info.ToString(), callback);
    }

    public void P_USER_CHARGE_HEART(int heartCnt, string useChargeSeq, OnApiCallBack callback = null)
    {
        info.Remove(0, info.Length);
        // useChargeSeq is quoted but not encoded.
        info.AppendFormat("{0},{1},\"{2}\"",
            AccountManager.CurrentUser.UserId, heartCnt, useChargeSeq);
        SendData((int)ApiProtocol.USER_CHARGE_HEART, info.ToString(), callback);
    }

    #endregion C_HEART

    #region C_DAILY

    public void P_USER_GET_DAILY_QUEST(OnApiCallBack callback = null)
    {
        info.Remove(0, info.Length);
        info.AppendFormat("{0}",
            AccountManager.CurrentUser.UserId);
        SendData((int)ApiProtocol.USER_GET_DAILY_QUEST, info.ToString(), callback);
    }

    public void P_USER_SET_DAILY_QUEST_CLAIM(int mapId, OnApiCallBack callback = null)
    {
        info.Remove(0, info.Length);
        info.AppendFormat("{0},{1}",
            AccountManager.CurrentUser.UserId, mapId);
        SendData((int)ApiProtocol.USER_SET_DAILY_QUEST_CLAIM, info.ToString(), callback);
        // SendData has rebuilt info by now, so this logs the envelope when a request was started,
        // or the argument list when SendData returned early or dropped the call.
        Debug.Log(info.ToString());
    }

    public void P_USER_SET_DAILY_QUEST_FORFEIT(int mapId, OnApiCallBack callback = null)
    {
        info.Remove(0, info.Length);
        info.AppendFormat("{0},{1}",
            AccountManager.CurrentUser.UserId, mapId);
        SendData((int)ApiProtocol.USER_SET_DAILY_QUEST_FORFEIT, info.ToString(), callback);
        // Same as the claim call: the log shows whatever SendData left in info.
        Debug.Log(info.ToString());
    }

    public void P_USER_GET_ACHIEVEMENT(OnApiCallBack callback = null)
    {
        info.Remove(0, info.Length);
        info.AppendFormat("{0}",
            AccountManager.CurrentUser.UserId);
        SendData((int)ApiProtocol.USER_GET_ACHIEVEMENT, info.ToString(), callback);
    }

    public void P_USER_SET_ACHIEVEMENT_CLAIM(int achievementId, OnApiCallBack callback = null)
    {
        info.Remove(0, info.Length);
        info.AppendFormat("{0},{1}",
            AccountManager.CurrentUser.UserId, achievementId);
        SendData((int)ApiProtocol.USER_SET_ACHIEVEMENT_CLAIM, info.ToString(), callback);
    }

    public void P_USER_SET_DAILY_SPIN(OnApiCallBack callback = null)
    {
        info.Remove(0, info.Length);
        info.AppendFormat("{0}",
            AccountManager.CurrentUser.UserId);
        SendData((int)ApiProtocol.USER_SET_DAILY_SPIN, info.ToString(), callback);
    }

    #endregion C_DAILY

    #region C_SHOP

    /// <summary>
    /// platform 의 상품 가격 리스트 가져오기
    /// </summary>
    public void P_SHOP_INIT_IAP(string shopCode, OnApiCallBack callback = null)
    {
        info.Remove(0, info.Length);
        // The only argument is the quoted shop code; no user id is sent.
        info.AppendFormat("\"{0}\"",
            shopCode);
        SendData((int)ApiProtocol.SHOP_INIT_IAP, info.ToString(), callback);
    }

    /// <summary>
    /// 상품 구매 시 서버에 요청
    /// </summary>
    public void P_SHOP_BUY_ITEM(string platform, string stampToken, string productId, OnApiCallBack callback = null)
    {
        string priceStr = string.Empty;
        string isoCurrencyCode = string.Empty;
        string currencyCode = "USD";
        float price = 0.0f;

        info.Remove(0, info.Length);
        // The price fields are fixed here: empty strings, "USD" and 0, which formats as 0.
        info.AppendFormat("{0},\"{1}\",\"{2}\",\"{3}\",\"{4}\",\"{5}\",{6},\"{7}\"",
            AccountManager.CurrentUser.UserId, platform, Encode(stampToken), productId, isoCurrencyCode, currencyCode, price, Encode(priceStr));
        SendData((int)ApiProtocol.SHOP_BUY_ITEM, info.ToString(), callback);
    }

    /// <summary>
    /// 안드로이드용. IAPManager 에서 영수증을 저장하고, 서버에 요청을 보냄
    /// </summary>
    public void P_SHOP_BUY_ITEM_GOOGLE(string receipt, string signature, string productId, OnApiCallBack callback = null)
    {
        string priceStr = string.Empty;
        string currencyCode = "USD";
        float price = 0.0f;
        // If the product is not found, the price fields keep their defaults: empty string, "USD"
        // and 0.
        Product product = IAPManager.Instance.GetProduct(productId);
        if (null != product)
        {
            priceStr = product.metadata.localizedPriceString;
            currencyCode = product.metadata.isoCurrencyCode;
            // Rounds the decimal price to two places before converting to float, so 1.005 becomes
            // 1.01 and 2.5 stays 2.5.
            price = (float)System.Math.Round((product.metadata.localizedPrice), 2, MidpointRounding.AwayFromZero);
        }

        info.Remove(0, info.Length);
        // The receipt is encoded, but the signature and the localized price string are inserted
        // raw.
        info.AppendFormat("{0},\"{1}\",\"{2}\",\"{3}\",\"{4}\",\"{5}\", {6}",
            AccountManager.CurrentUser.UserId, productId, Encode(receipt), signature, priceStr, currencyCode, price);
        SendData((int)ApiProtocol.SHOP_BUY_ITEM_GOOGLE, info.ToString(), callback);
    }

    /// <summary>
    /// iOS용. IAPManager 에서 영수증을 저장하고, 서버에 요청을 보냄
    /// </summary>
    public void P_SHOP_BUY_ITEM_APPLE(string receipt, string productId, OnApiCallBack callback = null)
    {
        string priceStr = string.Empty;
        string currencyCode = "USD";
        float price = 0.0f;
        Product product = IAPManager.Instance.GetProduct(productId);
        if (null != product)
        {
            priceStr = product.metadata.localizedPriceString;
            currencyCode = product.metadata.isoCurrencyCode;
            price = (float)System.Math.Round((product.metadata.localizedPrice), 2, MidpointRounding.AwayFromZero);
        }

        info.Remove(0, info.Length);
        // The receipt goes in raw here, unlike the Google call.
        info.AppendFormat("{0},\"{1}\",\"{2}\",\"{3}\",\"{4}\",{5}",
            AccountManager.CurrentUser.UserId, productId, receipt, priceStr, currencyCode, price);
        SendData((int)ApiProtocol.SHOP_BUY_ITEM_APPLE, info.ToString(), callback);
    }

    /// <summary>
    /// TEST 용.
    /// </summary>
    public void P_SHOP_BUY_ITEM_TEST(string platform, string stampToken, string productId, OnApiCallBack callback = null)
    {
        string platformStr = "TEST";
        string priceStr = string.Empty;
        string isoCurrencyCode = string.Empty;
        string currencyCode = "USD";
        float price = 0.0f;

        info.Remove(0, info.Length);
        // Sends fixed values, "APPLE" and the encoded "TEST", in the platform and stamp slots, and
        // the encoded "TEST" again as the last field.
        info.AppendFormat("{0},\"{1}\",\"{2}\",\"{3}\",\"{4}\",\"{5}\",{6},\"{7}\"",
            AccountManager.CurrentUser.UserId, "APPLE", Encode("TEST"), productId, priceStr, currencyCode, price, Encode(platformStr));
        SendData((int)ApiProtocol.SHOP_BUY_ITEM_TEST, info.ToString(), callback);
    }

    #endregion C_SHOP

    /// <summary>
    /// empty api
    /// </summary>
    public void P_DO_SOMETHING(OnApiCallBack callback = null)
    {
        // Makes no request: an OK result goes to the callback synchronously, or nothing happens if
        // the callback is null.
        JSONObject result = new JSONObject();
        result.AddField("errno", ReturnCode.OK);
        if (callback != null) callback(result);
    }

    #endregion Define API Methods
    
    public class ProtocolChecker
    {
        /// <summary>
        /// canSend is only read for entries whose canDuplicate is false.
        /// </summary>
        public bool canSend;
        public bool canDuplicate;
        public bool ReSend;
        public Dictionary<ApiProtocol, ProtocolChecker> SendCheker = new Dictionary<ApiProtocol, ProtocolChecker>();

        public ProtocolChecker()
        {
            // Makes one entry per ApiProtocol value, each allowing duplicates, so every protocol
            // passes SendData's lookup and, as built here, always sends.
            foreach (ApiProtocol item in Enum.GetValues(typeof(ApiProtocol)))
            {
                SendCheker[item] = new ProtocolChecker(true, true);
            }
        }

        /// <summary>
        /// Instances made this way get their own empty SendCheker from the field initializer.
        /// </summary>
        public ProtocolChecker(bool _canDuplicate, bool resend = true)
        {
            ReSend = resend;
            canSend = true;
            canDuplicate = _canDuplicate;
        }
    }

}
