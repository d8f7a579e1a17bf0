/*
 * Runs one lobby tab button. OnUpdate refreshes the tab's badge or countdown only while the tab is
 * not selected. OnTabPressed switches between the selected and normal visuals and raises the
 * "PageScroll" int event with the tab index. Tab 1 shows a badge count from UICreatures. Tab 3
 * shows a count from UIQuests, or, when the quest list is empty, a grayed icon with the time left.
 * Other indices only get the toggle visuals.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class PageTab : MonoBehaviour
{
    public int tabIndex;
    public RectTransform rtSelectedBg;

    public GameObject goSelected;
    public GameObject goNormal;
    public GameObject goBadge;

    public Image iconNormal;
    public TextMeshProUGUI badgeCount;
    public TextMeshProUGUI status;

    Toggle _toggle;

    void Start()
    {
        _toggle = GetComponent<Toggle>();
    }

    public void OnUpdate()
    {
        // A selected tab keeps its current badge state, because refreshing stops while its
        // selected visuals are active.
        if (goSelected.activeInHierarchy)
            return;
        if (tabIndex == 1)
        {
            if (UICreatures.BadgeCount > 0)
            {
                goBadge.SetActive(true);
                badgeCount.text = UICreatures.BadgeCount.ToString();
            }
            else
            {
                goBadge.SetActive(false);
            }
        }
        else if (tabIndex == 3)
        {
            // Each pass starts from the plain look, and the empty-quest branch below re-applies
            // the gray material and status text.
            status.enabled = false;
            iconNormal.material = null;
            if (UIQuests.BadgeCount > 0)
            {
                goBadge.SetActive(true);
                badgeCount.text = UIQuests.BadgeCount.ToString();
            }
            else
            {
                if (QuestManager.IsEmpty)
                {
                    iconNormal.material = Singleton<Configure>.Instance.grayMaterial;
                    status.enabled = true;
                    // The countdown target is IssueDate plus four hours, compared against the
                    // current UTC time.
                    System.DateTime finishTime = Singleton<QuestManager>.Instance.IssueDate.AddHours(4);
                    System.TimeSpan ts = finishTime - System.DateTime.UtcNow;
                    int remainSecond = (int)ts.TotalSeconds;
                    // The format depends on the remaining seconds: 5400 gives "1Hr 30Min", 150
                    // gives "2Min 30Sec" and 45 gives "45Sec". At zero or below the status text is
                    // hidden.
                    if (remainSecond > 3600)
                    {
                        status.text = string.Format("{0}Hr {1:D2}Min", (finishTime - System.DateTime.UtcNow).Hours, (finishTime - System.DateTime.UtcNow).Minutes);
                    }
                    else if (remainSecond > 60)
                    {
                        status.text = string.Format("{0}Min {1:D2}Sec", (finishTime - System.DateTime.UtcNow).Minutes, (finishTime - System.DateTime.UtcNow).Seconds);
                    }
                    else if (remainSecond > 0 && remainSecond <= 60)
                    {
                        status.text = string.Format("{0}Sec", (int)((finishTime - System.DateTime.UtcNow).TotalSeconds));
                    }
                    else
                    {
                        status.enabled = false;
                    }
                }
                goBadge.SetActive(false);
            }
        }
    }

    public void OnTabPressed()
    {
        // The toggle is only fetched in Start, so a press before Start has run takes the deselect
        // path.
        if (_toggle != null && _toggle.isOn)
        {
            UnityEventManager.TriggerIntEvent("PageScroll", tabIndex);
            goSelected.SetActive(true);
            goNormal.SetActive(false);
            // The background snaps to 150x150 and then widens to 250x150 over half a second.
            rtSelectedBg.sizeDelta = new Vector2(150f, 150f);
            rtSelectedBg.DOSizeDelta(new Vector2(250f, 150f), 0.5f, false);
        }
        else
        {
            goNormal.SetActive(true);
            goSelected.SetActive(false);
        }
    }
}
