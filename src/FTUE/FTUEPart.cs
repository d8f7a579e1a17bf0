/*
 * Gathers the FTUEStep components on this object's direct children into an ordered list during
 * Awake, numbers them from 1 and links consecutive steps of the same non-NONE group into forward
 * chains through nextStep. GetStep and GetGroup read that list afterwards, so Awake must have run
 * first, and GetGroup only searches from currentStep to maxStep.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class FTUEPart : MonoBehaviour
{
    public const int NONE = 0;
    public const int STAGE1 = 1;
    public const int STAGE2 = 2;
    public const int STAGE3 = 3;
    public const int STAGE4 = 4;
    public const int STAGE5 = 5;
    public const int STAGE6 = 6;
    public const int STAGE7 = 7;
    public const int STAGE8 = 8;
    public const int STAGE9 = 9;
    public const int STAGE10 = 10;
    public const int STAGE11 = 11;
    public const int STAGE15 = 15;
    public const int STAGE16 = 16;
    public const int STAGE19 = 19;
    public const int STAGE20 = 20;
    public const int STAGE21 = 21;
    public const int STAGE33 = 33;
    public const int STAGE41 = 41;
    public const int STAGE44 = 44;
    public const int STAGE61 = 61;
    public const int STAGE81 = 81;
    public const int STAGE101 = 101;
    public const int STAGE121 = 121;
    public const int STAGE141 = 141;
    public const int STAGE161 = 161;
    public const int STAGE181 = 181;
    public const int STAGE201 = 201;

    //配置
    [Header("[ Info ]")]
    public int stage;
    public int[] localCreatures;
    public int[] tutCreatures;
    public string playerName;
    public bool isABTest;

    //相關設定
    [Header("[ Steps ]")]
    public List<FTUEStep> steps;    //指向FTUEStep

    [Header("[ Instance ]")]
    public int currentStep;
    public int maxStep;

    //實例初始化後的紀錄
    private List<FTUEStep> _ftueSteps = new List<FTUEStep>();

    public FTUEStep GetStep(int index)
    {
        // The index is zero-based while stepNo is one-based, so GetStep(0) returns step 1, and an
        // out-of-range index throws.
        return _ftueSteps[index];
   
    }

    public FTUEStep GetGroup(FTUEStepGroup group)
    {
        // Returns the first matching step at or after currentStep, or null when none matches.
        for (int i = currentStep; i < maxStep; i++)
        {
            if (_ftueSteps[i].group == group)
            {
                return _ftueSteps[i];
            }
        }

        return null;
    }

    void Awake()
    {
        //紀錄
        for (int i = 0; i < transform.childCount; i++)
        {
            FTUEStep step = transform.GetChild(i).GetComponent<FTUEStep>();

            // Children without an FTUEStep are skipped, so numbering counts only the children that
            // have one.
            if (step != null)
            {
                _ftueSteps.Add(step);
            }
        }

        currentStep = 0;
        maxStep = _ftueSteps.Count;

        
        FTUEStep lastStep = null;
        // Walks backward so that lastStep is always the following step. For example, groups A, A,
        // NONE, A link only step 1 to step 2: step 3 is NONE, and step 4 has no step after it.
        for (int i = _ftueSteps.Count - 1; i >= 0; i--)
        {
            _ftueSteps[i].stepNo = i + 1;

            if (lastStep != null
                && _ftueSteps[i].group != FTUEStepGroup.NONE 
                && _ftueSteps[i].group == lastStep.group)
            {
                _ftueSteps[i].nextStep = lastStep;
            }
            else
            {
                _ftueSteps[i].nextStep = null;
            }

            lastStep = _ftueSteps[i];
        }
    }

    public void OnReset()
    {
    }

    public void OnCompleted()
    {
    }
}
