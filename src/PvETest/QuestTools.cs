/*
 * Test hooks for quests: one completes the configured quest and reloads the quest list, and the
 * others put preset gold or gem amounts into the collect-quest screen's static fields before
 * reloading it.
 */
using UnityEngine;
using UnityEngine.UI;
using SyteBex.UI;

public class QuestTools : MonoBehaviour
{
    public int questId = 0;
    public int testCollectIndex = 0;
    public int testCollectGold = 100;
    public int testCollectGem = 10;

    public void OnClearQuest()
    {
        Singleton<QuestManager>.Instance.Complete(questId);
        SceneSingleton<UIQuests>.Instance.Reload();
    }

    public void OnCollectGold()
    {
        UICollectQuest.QuestIndex = testCollectIndex;
        UICollectQuest.AddGolds = testCollectGold;

        // The callback is empty, so nothing runs after the reload.
        SceneSingleton<UICollectQuest>.Instance.Reload(delegate
        {

        });
    }

    public void OnCollectGem()
    {
        UICollectQuest.QuestIndex = testCollectIndex;
        UICollectQuest.AddGems = testCollectGem;

        SceneSingleton<UICollectQuest>.Instance.Reload(delegate
        {

        });
    }
}
