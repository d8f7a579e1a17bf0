/*
 * Keeps one shared, static set of match settings that the rest of the game reads. SetMode clears
 * the per-match values, fills them from PvEData.Current for PvE or from fixed defaults for other
 * modes, then resets the clock fields. The read-only properties derive remaining time and mode
 * checks from those fields and from MatchDuration. For PvE, PvEData.Current must already hold the
 * stage before SetMode is called.
 */
using System.Collections.Generic;
using UnityEngine;
using SyteBex.Service;

//為避免與原本程式碼衝突, 此程式碼不可做任何改動

//Play模式
public enum PLAY_TYPE
{
    PVE = 0
    , PVP
    , PVP_QUALIFY
    , PVP_FTUE
    , NONE
}

public class PlayManager
{
    #region [ Utility ]
    /// <summary>
    ///  此為共用的遊戲模式設定, 請在遊戲啟動時設定遊戲模式, 在遊戲結束時重置
    /// 此為方便判斷遊戲是PvE還是PvP模式設計, 預設為PvP
    /// </summary>
    /// <param name="mode"></param>
    public static void SetMode(PLAY_TYPE mode, bool bTestMode = false)
    {
        NewCreatureReward = string.Empty;
        LimitType = LIMIT_TYPE.NONE;

        IsSeeSawDuel = true;
        IsSeeSawSingle = false;

        HasBlobMonster = false;

        IsTestMode = bTestMode;

        // Both branches below append to this list, so without the clear a second call would leave
        // gems from the previous match and add duplicates.
        AvailableGems.Clear();

        if (mode == PLAY_TYPE.PVE)
        {
            // Boss and damage stages come from stage data here, while every non-PvE mode keeps the
            // duel default set above.
            LimitType = PvEData.Current.limit_type;

            IsSeeSawDuel = PvEData.Current.IsBossPvE();
            IsSeeSawSingle = PvEData.Current.IsDamagePvE();

            HasBlobMonster = PvEData.Current.HasBlobMonster();

            // Indices 0 to 5 map to gems through ItemDef.Get, and only gems not listed in
            // removeGems are kept; with two removed, four remain.
            for (int i = 0; i < 6; i++)
            {
                ITEM_TYPE gem = ItemDef.Get(i);

                if (!PvEData.Current.removeGems.Contains(gem))
                {
                    AvailableGems.Add(gem);
                }
            }
        }
        else
        {
            // Modes other than PvE always get the same six gems, in this order.
            AvailableGems.Add(ITEM_TYPE.GEM_WIND);
            AvailableGems.Add(ITEM_TYPE.GEM_LIFE);
            AvailableGems.Add(ITEM_TYPE.GEM_WARMTH);
            AvailableGems.Add(ITEM_TYPE.GEM_SOLAR);
            AvailableGems.Add(ITEM_TYPE.GEM_WATER);
            AvailableGems.Add(ITEM_TYPE.GEM_EARTH);

            // 重新撿選適配的廣告
            Singleton<AdManager>.Instance.LoadInterstitial();
        }


        CurrentMode = mode;

        MatchPaused = false;
        MatchDuration = 0.00f;
        MatchStartSec = 0.00f;
        MatchEndSec = 0.00f;
        MatchPauseSec = 0f;
        // Regular duel time comes from configuration, and overtime starts at zero, so after
        // SetMode the duel limit equals overtimeStart until DuelOverTimeLeft is raised.
        DuelPlayTimeLeft = Singleton<Configure>.Instance.overtimeStart;
        DuelOverTimeLeft = 0.00f;
        MovesLeft = 0;

        SwapLock.Local = false;
    }

    /// <summary>
    /// PvETimeLeft is not reset by SetMode, so it keeps whatever value it last held.
    /// </summary>
    public static bool IsTimeOver
    {
        get
        {
            if (!IsSeeSawDuel)
            {
                if (PlayManager.MatchDuration > PlayManager.PvETimeLeft)
                    return true;

                return false;
            }

            // The comparison is strict, so with 90 seconds of play, 30 of overtime and exactly 120
            // elapsed, time is not yet over.
            if (PlayManager.MatchDuration > (PlayManager.DuelPlayTimeLeft + PlayManager.DuelOverTimeLeft))
                return true;

            return false;
        }
    }

    /// <summary>
    /// IsSeeSawDuel is not checked here, so this result only means something in a duel.
    /// </summary>
    public static bool IsDuelOverTime
    {
        get
        {
            if (PlayManager.MatchDuration > PlayManager.DuelPlayTimeLeft)
                return true;

            return false;
        }
    }

    public static float CurrentTimeLeft
    {
        get
        {
            if (!IsSeeSawDuel)
            {
                if (PlayManager.MatchDuration > PlayManager.PvETimeLeft)
                    return 0f;
                else
                    return PlayManager.PvETimeLeft - PlayManager.MatchDuration;
            }

            //在pvp模式下分為兩種計時型態, 一為pvp counting time, 另外一種是pvp cutofftime
            //超過90秒啟動cutofftime
            if (PlayManager.MatchDuration > (PlayManager.DuelPlayTimeLeft + PlayManager.DuelOverTimeLeft))
                return 0f;

            // With 90 seconds of play, 30 of overtime and 100 elapsed, this returns 20; at 60
            // elapsed the next line returns 30.
            if (PlayManager.MatchDuration > PlayManager.DuelPlayTimeLeft)
                return (PlayManager.DuelPlayTimeLeft + PlayManager.DuelOverTimeLeft) - PlayManager.MatchDuration;

            return PlayManager.DuelPlayTimeLeft - PlayManager.MatchDuration;
        }
    }

    public static bool IsPvE
    {
        get
        {
            return (CurrentMode == PLAY_TYPE.PVE);
        }
    }

    public static bool IsSingle
    {
        get
        {
            // PVP_FTUE and NONE count as not single.
            return (CurrentMode == PLAY_TYPE.PVE || CurrentMode == PLAY_TYPE.PVP_QUALIFY);
        }
    }

    public static bool IsSeeSawPlay
    {
        get
        {
            return (IsSeeSawDuel || IsSeeSawSingle);
        }
    }
    #endregion

    /// <summary>
    /// SetMode leaves these two flags unchanged.
    /// </summary>
    public static bool IsSinglePlay = true;
    public static bool WithAI = false;

    public static PLAY_TYPE CurrentMode = PLAY_TYPE.PVP;

    public static LIMIT_TYPE LimitType = LIMIT_TYPE.NONE;
    public static bool IsSeeSawDuel = false; // PvP or Boss Stage OR Creature Stage
    public static bool IsSeeSawSingle = false; // Creature Stage (on Followed Play)
    public static bool HasBlobMonster = false; // Creature Stage (on Followed Play)
    public static List<ITEM_TYPE> AvailableGems = new List<ITEM_TYPE>();
    public static bool IsTestMode = false;
    public static string NewCreatureReward = string.Empty;

    // Simulation Mode
    public static bool IsSimulation = false;
    /// <summary>
    /// SetMode does not reset these counters, so they keep adding up across matches.
    /// </summary>
    public static int SimulationWin = 0;
    public static int SimulationLose = 0;
    public static int SimulationStage = 0;

    public static bool MatchPaused = false;
    public static float MatchDuration = 0f;
    public static float MatchStartSec = 0f;
    public static float MatchEndSec = 0f;
    public static float MatchPauseSec = 0f;
    public static float PvETimeLeft = 0f;

    /// <summary>
    /// These defaults of 90 apply only until the first SetMode call replaces them.
    /// </summary>
    public static float DuelPlayTimeLeft = 90f;
    public static float DuelOverTimeLeft = 90f;

    public static int MovesLeft = 0;
}
