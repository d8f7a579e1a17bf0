/*
 * Drives one daily quest slot in two modes. SetQuest shows an active quest with its progress and a
 * gold or gem reward. SetEmpty shows a countdown to the next issue time, four hours after
 * QuestManager's issue date, and UpdateTimer refreshes it once per second. When the countdown
 * ends, or a claim or forfeit returns, the item fetches the daily quests from the server and then
 * reloads UIQuests, which rebuilds every slot. The stored UserQuest supplies the map id sent with
 * claim and forfeit requests.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

using SimpleJSON;

public class UIQuestItem : MonoBehaviour
{
    /// <summary>
    /// Slot position, stored in UICollectQuest.QuestIndex before a claim request.
    /// </summary>
    public Int32 index;

    [Header("[ Active ]")]
    public GameObject goActive;
    public GameObject goQuestForfeit;
    public TextMeshProUGUI title;
    public TextMeshProUGUI desc;
    public TextMeshProUGUI status;
    public TextMeshProUGUI amount;
    public Image progress;
    public Image reward;
    public AnimatedButton claimButton;

    [Header("[ Empty ]")]
    public GameObject goEmpty;
    public TextMeshProUGUI remainTime;
    /// <summary>
    /// UTC moment the countdown ends, set by SetEmpty and by OnForfeitPressed.
    /// </summary>
    public DateTime nextTime = DateTime.UtcNow;

    private UserQuest _dailyQuest;

    private String _hourText;
    private String _minText;
    private String _secText;

    /// <summary>
    /// True only when the item is active, its empty panel is hidden and the bar is exactly full,
    /// which SetQuest sets once complete reaches the quest's target; UIQuests counts these for its
    /// badge.
    /// </summary>
    public bool IsNotifyBadge
    {
        get
        {
            if (gameObject.activeInHierarchy == false)
            {
                return false;
            }

            if (goEmpty.activeInHierarchy == true)
            {
                return false;
            }

            if (progress.fillAmount == 0.0f)
            {
                return false;
            }

            if (progress.fillAmount == 1.0f)
            {
                return true;
            }

            return false;
        }
    }

    public void SetQuest(UserQuest userQuest)
    {
        _dailyQuest = userQuest;

        goActive.SetActive(true);
        goEmpty.SetActive(false);
        title.text = userQuest.Quest.Title;
        desc.text = userQuest.Quest.Desc;

        // Reaching or passing variable counts as finished, so overshoot still shows Collect and
        // enables claiming; forfeit is offered only while the quest is unfinished.
        if (userQuest.complete >= userQuest.Quest.variable)
        {
            progress.fillAmount = 1.0f;
            status.text = LocalizationData.Get("LABEL_COLLECT");
            claimButton.interactable = true;
            goQuestForfeit.SetActive(false);
        }
        else
        {           
            // The float cast keeps the division from truncating, e.g. complete 3 and variable 5
            // give 0.6 and the text "3/5".
            progress.fillAmount = (float)userQuest.complete / userQuest.Quest.variable;
            status.text = String.Format("{0}/{1}", userQuest.complete, userQuest.Quest.variable);
            claimButton.interactable = false;
            goQuestForfeit.SetActive(true);
        }

        // Gold takes precedence: the gem sprite and gem_reward are used only when gold_reward is
        // zero or less.
        if (userQuest.Quest.gold_reward > 0)
        {
            reward.overrideSprite = Resources.Load<Image>("Prefabs/Sprites/UI/gacha_gold").sprite;
            amount.text = string.Format("x{0}", userQuest.Quest.gold_reward);
        }
        else
        {
            reward.overrideSprite = Resources.Load<Image>("Prefabs/Sprites/UI/gacha_gem").sprite;
            amount.text = string.Format("x{0}", userQuest.Quest.gem_reward);
        }

        // Stops a countdown left running by an earlier SetEmpty, since the same item can switch
        // from empty to active.
        CancelInvoke("UpdateTimer");
    }

    public void SetEmpty(UserQuest userQuest)
    {
        _dailyQuest = userQuest;

        goActive.SetActive(false);
        goEmpty.SetActive(true);
        claimButton.interactable = false;

        // Unit labels are cached here so UpdateTimer, which runs every second, does not look them
        // up again.
        _hourText = LocalizationData.Get("LABEL_HOUR");
        _minText = LocalizationData.Get("LABEL_MINUTE");
        _secText = LocalizationData.Get("LABEL_SECOND");

        // InvokeRepeating with delay 0 and rate 1 runs UpdateTimer at once and then every second.
        nextTime = QuestManager.Instance.IssueDate.AddHours(4);
        InvokeRepeating("UpdateTimer", 0, 1);
    }

    private void UpdateTimer()
    {
        // The whole seconds left choose the format: over an hour shows hours and minutes, over a
        // minute shows minutes and seconds, else seconds alone; e.g. 7530 seconds gives 2 and 05
        // with the cached labels.
        int timeSecond = (int)(nextTime - DateTime.UtcNow).TotalSeconds;

        if (timeSecond > 60 * 60)
        {
            remainTime.text = String.Format("{0} {1} {2:D2} {3}", (nextTime - DateTime.UtcNow).Hours, _hourText, (nextTime - DateTime.UtcNow).Minutes, _minText);
        }
        else if (timeSecond > 60)
        {
            remainTime.text = String.Format("{0} {1} {2:D2} {3}", (nextTime - DateTime.UtcNow).Minutes, _minText, (nextTime - DateTime.UtcNow).Seconds, _secText);
        }
        else if (timeSecond > 0 && timeSecond <= 60)
        {
            remainTime.text = String.Format("{0} {1}", (int)(nextTime - DateTime.UtcNow).TotalSeconds, _secText);
        }
        else
        {
            // The repeat is cancelled before the request so the quest list is fetched once, not on
            // every later tick.
            CancelInvoke("UpdateTimer");
            ApiSender.Instance.P_USER_GET_DAILY_QUEST((JSONObject recv) =>
            {
                UIQuests.Instance.Reload();
            });
        }
    }

    public void OnClaimPressed()
    {
        // Guards against repeated presses: the button is disabled before the request and enabled
        // again only when the server returns an error.
        if (claimButton.interactable == false)
        {
            return;
        }
        claimButton.interactable = false;

        UICollectQuest.QuestIndex = index;

        LoadingPopup.Open();
        ApiSender.Instance.P_USER_SET_DAILY_QUEST_CLAIM(_dailyQuest.mapId, (JSONObject recv) =>
        {
            LoadingPopup.Close();

            // On success the collect view reloads first; in its callback the local quest is
            // cleared and saved, the item shrinks to zero over 0.3 s, and only after that tween
            // are quests fetched again; UIQuests.Reload later restores the scale to one.
            if ((int)recv["errno"].n == (int)ErrorCode.None)
            {
                UICollectQuest.Instance.Reload(() =>
                {
                    _dailyQuest.Clear();
                    QuestManager.Instance.Save();

                    transform.DOScale(Vector3.zero, 0.3f).SetEase(Ease.OutQuad).OnComplete(() =>
                    {
                        ApiSender.Instance.P_USER_GET_DAILY_QUEST((JSONObject recv2) =>
                        {
                            UIQuests.Instance.Reload();
                        });
                    });
                });
            }
            else
            {
                claimButton.interactable = true;
            }
        });
    }

    public void OnForfeitPressed()
    {
        // The item is in active mode here, where SetEmpty has not set nextTime or the unit labels,
        // so both are computed again.
        nextTime = QuestManager.Instance.IssueDate.AddHours(4);
        int timeSecond = (int)(nextTime - DateTime.UtcNow).TotalSeconds;
        _hourText = LocalizationData.Get("LABEL_HOUR");
        _minText = LocalizationData.Get("LABEL_MINUTE");
        _secText = LocalizationData.Get("LABEL_SECOND");

        // If the issue time has already passed, time stays empty and the message carries only the
        // description.
        string time = string.Empty;

        if (timeSecond > 60 * 60)
        {
            time = string.Format("{0} {1} {2:D2} {3}", (nextTime - DateTime.UtcNow).Hours, _hourText, (nextTime - DateTime.UtcNow).Minutes, _minText);
        }
        else if (timeSecond > 60)
        {
            time = string.Format("{0} {1} {2:D2} {3}", (nextTime - DateTime.UtcNow).Minutes, _minText, (nextTime - DateTime.UtcNow).Seconds, _secText);
        }
        else if (timeSecond > 0 && timeSecond <= 60)
        {
            time = string.Format("{0} {1}", (int)(nextTime - DateTime.UtcNow).TotalSeconds, _secText);
        }

        string strDesc = string.Format("{0} {1}.", LocalizationData.Get("QUEST_FORFEIT_DESC"), time);
        string strTitle = LocalizationData.Get("QUEST_FORFEIT_TITLE");
        // The first button cancels; the forfeit request is sent only when the popup reports false,
        // which corresponds to the forfeit button.
        string yesBtnText = LocalizationData.Get("BUTTON_QUEST_FORFEIT_CANCEL");
        string noBtnText = LocalizationData.Get("BUTTON_QUEST_FORFEIT");

        ConfirmPopup.Open(strTitle, strDesc, yesBtnText, noBtnText, confirm =>
        {
            if (confirm == false)
            {
                LoadingPopup.Open();
                ApiSender.Instance.P_USER_SET_DAILY_QUEST_FORFEIT(_dailyQuest.mapId, (JSONObject recv) =>
                {
                    LoadingPopup.Close();

                    // Any errno other than Unknown triggers a fetch of the quest list and a
                    // rebuild of UIQuests.
                    if ((int)recv["errno"].n != (int)ErrorCode.Unknown)
                    {
                        ApiSender.Instance.P_USER_GET_DAILY_QUEST((JSONObject recv2) =>
                        {
                            UIQuests.Instance.Reload();
                        });
                    }
                });
            }
        });
    }
}
