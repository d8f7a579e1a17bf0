/*
 * Converts the ranking gap between two players into a medal change using a fixed table of expected
 * scores in the Elo manner. Init adds ten rows, each pairing a gap with the expected score of the
 * stronger and the weaker side, and GetMedal needs them loaded. The change is the outcome minus
 * the expected score, times 40, rounded.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class EloData
{
    public const float OUTCOME_WIN = 1f;
    public const float OUTCOME_DRAW = 0.5f;
    public const float OUTCOME_LOSE = 0f;

    private int diff;
    private float stronger;
    private float weaker;

    public EloData(int nDiff, float fStronger, float fWeaker)
    {
        diff = nDiff;
        stronger = fStronger; 
        weaker = fWeaker;
    }

    public static int GetMedal(int localRanking, int oppRanking, bool win)
    {
        int diff = Mathf.Abs(localRanking - oppRanking);
        EloData eloData = null;
        int i;
        for (i = 0; i < _eloProbList.Count; i++)
        {
            // Takes the first row whose gap is at least the actual one, then keeps the nearer of
            // it and the row before, with a tie going to the lower row. A gap of 70 first lands on
            // row 100, but 70 is 20 from 50 and 30 from 100, so row 50 is used.
            if (_eloProbList[i].diff >= diff)
            {
                if (i != 0)
                {
                    if (Mathf.Abs(_eloProbList[i].diff - diff) < Mathf.Abs(diff - _eloProbList[i - 1].diff))
                    {
                        eloData = _eloProbList[i];
                    }
                    else
                    {
                        eloData = _eloProbList[i - 1];
                    }
                }
                else
                {
                    eloData = _eloProbList[i];
                }
                break;
            }
        }

        if (eloData == null)
        {
            // Gaps above the largest row, such as 600, use the last row, 400.
            eloData = _eloProbList[_eloProbList.Count - 1];
        }

        if (win)
        {
            int nReturn = 0;
            if (localRanking > oppRanking)
            {
                // With row 50, winning as the higher-ranked player gives round((1 - 0.57) * 40) =
                // 17, and winning as the lower one gives round((1 - 0.43) * 40) = 23.
                nReturn = Mathf.RoundToInt((1f - eloData.stronger)*40);
            }
            else
            {
                nReturn = Mathf.RoundToInt((1f - eloData.weaker)*40);
            }

            Debug.Log("Changed=" + nReturn);

            return nReturn;
        }
        else
        {
            int nReturn = 0;
            if (localRanking > oppRanking)
            {
                // A loss is negative: with row 50 the higher-ranked player gets round(-0.57 * 40)
                // = -23 and the lower one -17.
                nReturn = Mathf.RoundToInt((0f - eloData.stronger)*40);
            }
            else
            {
                nReturn = Mathf.RoundToInt((0f - eloData.weaker)*40);
            }

            Debug.Log("Changed=" + nReturn);

            return nReturn;
        }
    }

    public static void Init()
    {
        LoadInternal();
    }

    static void LoadJson()
    {
    }

    static void LoadInternal()
    {
        _eloProbList.Add(new EloData(0, OUTCOME_DRAW, OUTCOME_DRAW));
        _eloProbList.Add(new EloData(25, 0.53f, 0.47f));
        _eloProbList.Add(new EloData(50, 0.57f, 0.43f));
        _eloProbList.Add(new EloData(100, 0.64f, 0.36f));
        _eloProbList.Add(new EloData(150, 0.7f, 0.3f));
        _eloProbList.Add(new EloData(200, 0.76f, 0.24f));
        _eloProbList.Add(new EloData(250, 0.81f, 0.19f));
        _eloProbList.Add(new EloData(300, 0.85f, 0.15f));
        _eloProbList.Add(new EloData(350, 0.89f, 0.11f));
        _eloProbList.Add(new EloData(400, 0.92f, 0.08f));
    }

    void LoadFrom(JSONObject obj)
    {
        this.diff = (int)obj["diff"].n;
        this.stronger = (float)obj["stronger"].n;
        this.weaker = (float)obj["weaker"].n;
    }

    static List<EloData> _eloProbList = new List<EloData>();
}
