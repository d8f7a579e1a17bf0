/*
 * Shows the daily quest panel only after the user has unlocked duels, and fills the fixed
 * questList slots from QuestManager's current quests after sorting them with UserQuestComparer.
 * Reload also recounts the static BadgeCount of finished quests waiting to be claimed.
 */
using System;
using UnityEngine;
using DG.Tweening;

public class UIQuests : SceneSingleton<UIQuests>
{
    public static int BadgeCount;

    public GameObject goUnlock;
    public GameObject goLock;
    public UIQuestItem[] questList;

    protected override void OnInit()
    {
        if (AccountManager.CurrentUser.IsUnlockedDuel == true)
        {
            goLock.SetActive(false);
            goUnlock.SetActive(true);
            Reload();
        }
        else
        {
            goLock.SetActive(true);
            goUnlock.SetActive(false);
        }
    }

    public override void Reload()
    {
        BadgeCount = 0;
        QuestManager.Instance.CurrentQuests.Sort(new UserQuestComparer());

        bool emptyQuest = false;
        for (int i = 0; i < questList.Length; i++)
        {
            // Slots beyond the number of quests are left in whatever state they already had.
            if (i >= QuestManager.Instance.CurrentQuests.Count)
            {
                // 오늘 완료 가능한 퀘스트가 모두 소진됨
                break;
            }

            UIQuestItem questItem = questList[i];
            UserQuest userQuest = QuestManager.Instance.CurrentQuests[i];

            // After the first empty quest the remaining slots are hidden, so at most one countdown
            // slot is shown.
            if (emptyQuest == true)
            {
                questItem.gameObject.SetActive(false);
            }
            else if (userQuest.IsEmpty == false)
            {
                questItem.SetQuest(userQuest);
                
                // Tweens the scale back to one, undoing the shrink done after a claim; the object
                // is activated only when the tween completes.
                questItem.transform.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutBack).OnComplete(() =>
                {
                    questItem.gameObject.SetActive(true);
                });
            }
            else
            {
                questItem.SetEmpty(userQuest);
                questItem.gameObject.SetActive(true);
                questItem.transform.localScale = Vector3.one;

                emptyQuest = true;
            }

            // IsNotifyBadge reads the item's current active state, which for an active quest may
            // still be the state from before the tween finishes.
            if (questItem.IsNotifyBadge == true)
            {
                BadgeCount++;
            }
        }
    }
}
