/*
 * Tracks five qualifier parts, each with a one-based stage name and a cleared flag persisted
 * through SecurityPlayerPrefs under PREFS_QUALIFY_PARTS formatted with the part index. Init must
 * run first: it builds the static list and sets Current to the lowest uncleared part. The Complete
 * methods then rewrite cleared flags, send a funnel analytics event and recompute Current by the
 * same lowest-uncleared scan. Once all five parts are cleared, Current is null and IsAvailable is
 * false.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

public class QualifyRound
{
    /// <summary>
    /// Part constants are zero-based list indexes, and NONE is the partIndex an instance has before
    /// Init assigns one.
    /// </summary>
    public const int NONE = -1;
    public const int PART1 = 0;
    public const int PART2 = 1;
    public const int PART3 = 2;
    public const int PART4 = 3;
    public const int PART5 = 4;
    public const int PART_MAX = 5;

    public string pve;
    public bool cleared;

    public int partIndex = NONE;
    public static QualifyRound Current = null;
    /// <summary>
    /// Init appends parts in index order, so _qualifiers[i].partIndex equals i, which every loop
    /// here relies on. Complete(int) and CompleteAll index the list directly, so Init must have run
    /// before they are called.
    /// </summary>
    static List<QualifyRound> _qualifiers = new List<QualifyRound>();

    public static bool IsAvailable
    {
        get {
            if (Current == null)
            {
                return false;
            }            

            return true;
        }
    }

    public static void Init()
    {
        for (int i = 0; i < PART_MAX; i++)
        {
            QualifyRound qualifier = new QualifyRound();
            qualifier.partIndex = i;
            qualifier.pve = string.Format("pve_qualifier_stage_{0}", i + 1);
            // A missing key reads as 0, so a part counts as uncleared until 1 is written, and any
            // nonzero value counts as cleared.
            qualifier.cleared = SecurityPlayerPrefs.GetInt(string.Format(UserPrefs.PREFS_QUALIFY_PARTS, i), 0) == 0 ? false : true;

            _qualifiers.Add(qualifier);
        }

        for (int i = 0;i < PART_MAX;i++)
        {
            if (_qualifiers[i].cleared == true)
            {
                continue;
            }

            Current = _qualifiers[i];
            break;
        }
    }

    public static void Complete()
    {
        if (Current != null)
        {
            Current.cleared = true;
            SecurityPlayerPrefs.SetInt(string.Format(UserPrefs.PREFS_QUALIFY_PARTS, Current.partIndex), 1);

            // Analytics: Qualify Round Complete (1-5)                
            Debug.Log("funnel_step=arena_qr" + Current.PartNo);

            Analytics.CustomEvent("funnel", new Dictionary<string, object> {
                { "funnel_step", "arena_qr" + Current.PartNo}
            });

            // Analytics: Qualify Round Complete (1-5)



            Current = null;

            // The rescan starts at 0, so the next Current is the lowest uncleared part rather than
            // necessarily partIndex + 1, and it is null after the last part.
            for (int i = 0; i < PART_MAX; i++)
            {
                if (_qualifiers[i].cleared == true)
                {
                    continue;
                }

                Current = _qualifiers[i];
                break;
            }
        }        
    }

    /// <summary>
    /// nRound is a count of cleared parts: indexes below it are marked cleared and the rest are
    /// reset to uncleared, overwriting the stored flags. Example: nRound 3 clears 0 to 2, resets 3
    /// and 4 and makes part 3 Current. nRound 5 clears all and leaves Current null. nRound 0 resets
    /// all, makes part 0 Current and skips the lobby flag.
    /// </summary>
    public static void Complete(int nRound)
    {
        // 기존 클리어 정보와 다를 경우 분석코드 업데이트. (1R 이상 클리어 후 재시작시)
        if(Current != null && Current.partIndex == nRound - 1)
        {
            // Analytics: Qualify Round Complete (1-5)                
            Debug.Log("funnel_step=arena_qr" + Current.PartNo);

            Analytics.CustomEvent("funnel", new Dictionary<string, object> {
                { "funnel_step", "arena_qr" + Current.PartNo}
            });

            // Analytics: Qualify Round Complete (1-5)
        }
        


        // Current is set to null first so the else branch picks the first index at or above
        // nRound.
        Current = null;

        for (int i = 0; i < PART_MAX; i++)
        {
            // nRound : QR 1 ~ 5
            // i : QR 0 ~ 4

            if (i < nRound)
            {
                _qualifiers[i].cleared = true;
                SecurityPlayerPrefs.SetInt(string.Format(UserPrefs.PREFS_QUALIFY_PARTS, i), 1);
            }
            else
            {
                // 조건상 가장 마지막 조각을 완료할 경우 항상 false로만 설정.
                if (Current == null)
                {
                    Current = _qualifiers[i];
                }

                _qualifiers[i].cleared = false;
                SecurityPlayerPrefs.SetInt(string.Format(UserPrefs.PREFS_QUALIFY_PARTS, i), 0);

            }
        }

        if(nRound > 0)
        {
            // 10_CombatArena (스토리 - 가챠 FTUE 까지 모두 완료(스킵포함). Stage Index는 20. FTUE_LOBBY로 활성화되는 요소이므로  Qulifier로 완료로 판단되어 저장.
            SecurityPlayerPrefs.SetInt(string.Format(UserPrefs.PREFS_FTUE_LOBBY_STAGE, 20), 1);
        }
    }

    /// <summary>
    /// Unlike Complete(int), this never picks a new Current: all five parts end cleared and Current
    /// stays null. The event is sent only if the fifth part was in progress.
    /// </summary>
    public static void CompleteAll()
    {
        if (Current != null && Current.partIndex == PART5)
        {
            // Analytics: Qualify Round Complete (1-5)                
            Debug.Log("funnel_step=arena_qr" + Current.PartNo);

            Analytics.CustomEvent("funnel", new Dictionary<string, object> {
                { "funnel_step", "arena_qr" + Current.PartNo}
            });

            // Analytics: Qualify Round Complete (1-5)
        }


        Current = null;

        for (int i = 0; i < PART_MAX; i++)
        {
            SecurityPlayerPrefs.SetInt(string.Format(UserPrefs.PREFS_QUALIFY_PARTS, i), 1);
            _qualifiers[i].cleared = true;
        }        

        SecurityPlayerPrefs.SetInt(string.Format(UserPrefs.PREFS_FTUE_LOBBY_STAGE, 20), 1);
    }

    /// <summary>
    /// One-based form used in the analytics step; for example, partIndex 2 gives "arena_qr3".
    /// </summary>
    public int PartNo
    {
        get
        {
            return partIndex + 1;
        }
    }
}
