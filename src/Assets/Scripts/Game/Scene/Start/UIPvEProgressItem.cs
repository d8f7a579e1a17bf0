/*
 * Holds inspector-assigned references for one PvE progress entry (text labels, reward icons and
 * backgrounds, map and boss images, progress bar, lock and effect objects) and has no logic of its
 * own.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIPvEProgressItem : MonoBehaviour
{
    public TextMeshProUGUI title;
    public TextMeshProUGUI progress;
    public TextMeshProUGUI unlock;
    public Image[] rewardIcon;
    public Image[] rewardBg;
    public Image mapIcon;
    public Image boss;
    public Image imgProgress;
    public GameObject goProgress;
    public GameObject goLocked;
    public RectTransform[] rtReward;
    public GameObject fxNewParticle;
    public GameObject fxProgress;
    public GameObject[] goCollected;
    public GameObject chapterCleared;
}
