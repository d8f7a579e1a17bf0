/*
 * Keeps a small fixed set of daily quest slots for the player, advances their progress when duel
 * wins are reported, and persists them through SecurityPlayerPrefs as a JSON list plus an issue
 * date. LoadFromFile must run first to fill CurrentQuests, because Complete, SetNewDailyQuest and
 * AddDailyQuest only touch slots that already exist. Win reports go through CompletePvPWin or
 * CompletePvEWin, which call Complete once per matching quest type, and every Complete call
 * rewrites the saved state. Server-issued quests arrive through SetNewDailyQuest, which drops
 * stale slots, and AddDailyQuest, which fills empty ones.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UserQuest
{
    /// <summary>
    /// A mapId of 0 marks the slot as empty; IsEmpty and the manager's slot search both rely on it.
    /// </summary>
    public int mapId;
    public int questId;
    public int complete; // 현재 완료 수

    // UTC-based
    public System.DateTime clearTime;

    private QuestData _qData;

    public UserQuest()
    {
        questId = 0;
        complete = 0;
        mapId = 0;
        // Same epoch default as LoadFromFile uses when no issue date is stored.
        clearTime = System.DateTime.Parse("1970-01-01");
    }

    public UserQuest(int nQuestId, int nMapId)
    {
        questId = nQuestId;
        mapId = nMapId;
        complete = 0;
        clearTime = System.DateTime.Parse("1970-01-01");

        // Looks up the quest definition so that Quest and IsCompleted work right after
        // construction.
        ReloadData();
    }

    public QuestData Quest
    {
        get { return _qData; }
    }

    public bool IsEmpty
    {
        get
        {
            if (mapId == 0)
                return true;

            return false;
        }
    }

    /// <summary>
    /// Example: with Quest.variable 3, complete values 0 to 2 give false and 3 or more give true; a
    /// slot without loaded QuestData is never complete.
    /// </summary>
    public bool IsCompleted
    {
        get
        {
            if (Quest == null)
                return false;

            return complete >= Quest.variable ? true : false;
        }
    }

    public void Clear()
    {
        mapId = 0;
        questId = 0;
        // Only the identity is reset; the time of clearing is stamped in UTC.
        clearTime = DateTime.UtcNow;
    }

    public void From(JSONObject obj)
    {
        // map_id is optional; when it is absent the mapId already held is kept, which is 0 for a
        // freshly constructed slot.
        if (obj["map_id"] != null)
            mapId = (int)obj["map_id"].n;

        questId = (int)obj["quest_id"].n;
        complete = (int)obj["complete"].n;
        // Reads back the string written by ToJson through DateTime.ToString, so the format follows
        // the same culture on both sides.
        clearTime = System.DateTime.Parse(obj["clear_time"].str);

        // Refreshes Quest for the newly read questId, since the parameterless constructor never
        // loads it.
        ReloadData();
    }

    public JSONObject ToJson()
    {
        JSONObject jsonObj = new JSONObject();
        jsonObj.AddField("map_id", mapId);
        jsonObj.AddField("quest_id", questId);
        jsonObj.AddField("complete", complete);
        jsonObj.AddField("clear_time", clearTime.ToString());

        return jsonObj;
    }

    void ReloadData()
    {
        _qData = QuestData.Get(questId);
    }
}

public class QuestManager : Singleton<QuestManager>
{
    public System.DateTime IssueDate; // UTC-based

    public List<UserQuest> CurrentQuests = new List<UserQuest>();

    public QuestManager()
    {

    }

    /// <summary>
    /// True when every slot has mapId 0, and also when there are no slots at all; it reads the
    /// singleton instance directly.
    /// </summary>
    public static bool IsEmpty
    {
        get
        {
            for (int i = 0; i < _instance.CurrentQuests.Count; i++)
            {
                if (_instance.CurrentQuests[i].IsEmpty == false)
                    return false;
            }

            return true;
        }        
    }

    public void CompletePvPWin(SproutCharacter localChar)
    {
        if (AccountManager.CurrentUser.IsUnlockedDuel == false)
            return;

        // Each call to Complete also saves, so one win may write the prefs up to seven times.
        Complete(100);

        // Colour quest types are checked independently, so a character with two colours advances
        // two quests.
        if (localChar.HasColor("warmth"))
            Complete(103);

        if (localChar.HasColor("water"))
            Complete(104);

        if (localChar.HasColor("solar"))
            Complete(105);

        if (localChar.HasColor("life"))
            Complete(106);

        if (localChar.HasColor("earth"))
            Complete(107);

        if (localChar.HasColor("wind"))
            Complete(108);
    }

    public void CompletePvEWin(SproutCharacter localChar)
    {
        if (AccountManager.CurrentUser.IsUnlockedDuel == false)
            return;

        // Same as CompletePvPWin except that the base quest type is 101 instead of 100.
        Complete(101);

        if (localChar.HasColor("warmth"))
            Complete(103);

        if (localChar.HasColor("water"))
            Complete(104);

        if (localChar.HasColor("solar"))
            Complete(105);

        if (localChar.HasColor("life"))
            Complete(106);

        if (localChar.HasColor("earth"))
            Complete(107);

        if (localChar.HasColor("wind"))
            Complete(108);
    }

    public void Complete(int nQuestType)
    {
        if (AccountManager.CurrentUser.IsUnlockedDuel == false)
            return;

        // Only the first three entries after sorting are checked, so the sort order decides which
        // slots can gain progress.
        CurrentQuests.Sort(new UserQuestComparer());

        for (int i = 0; i < 3; i++)
        {
            if (i >= CurrentQuests.Count)
                break;

            // The quest type number is compared against questId; every matching slot among the
            // first three is incremented.
            if (CurrentQuests[i].questId == nQuestType)
            {
                CurrentQuests[i].complete++;
            }
        }

        // Saves even when no slot matched.
        SaveToFile();
    }

    public void Save()
    {
        SaveToFile();
    }

    public void SetNewDailyQuest(List<int> newQuestMapIds)
    {
        for (int i = 0; i < CurrentQuests.Count; i++)
        {
            // Empty slots are skipped so their clear time is not overwritten.
            if (CurrentQuests[i].mapId == 0)
                continue;

            if (!newQuestMapIds.Contains(CurrentQuests[i].mapId))
            {
                // A slot whose map is absent from the new list is emptied; nothing is saved here.
                CurrentQuests[i].Clear();
            }
        }
    }

    public void AddDailyQuest(int questId, int mapId, DateTime lastIssueDate)
    {
        // The issue date only moves forward and is updated even when the quest is then rejected as
        // a duplicate.
        if (lastIssueDate > IssueDate)
            IssueDate = lastIssueDate;

        for (int i = 0; i < CurrentQuests.Count; i++)
        {
            // A map already held in any slot is not added twice.
            if (CurrentQuests[i].mapId == mapId)
            {
                return;
            }
        }

        for (int i = 0; i < CurrentQuests.Count; i++)
        {
            // The first empty slot receives the quest; if none is empty the quest is dropped.
            if (CurrentQuests[i].IsEmpty)
            {
                CurrentQuests[i] = new UserQuest(questId, mapId);                
                break;
            }
        }
    }

    public void LoadFromFile()
    {
        string load = SecurityPlayerPrefs.GetString("SPROUTS_QUESTS", string.Empty);
        string issueDate = SecurityPlayerPrefs.GetString("SPROUTS_QUEST_ISSUE_DATE", string.Empty);

        // The epoch date stands in for a missing issue date.
        if (string.IsNullOrEmpty(issueDate) == false)
        {
            IssueDate = System.DateTime.Parse(issueDate);
        }
        else
        {
            IssueDate = System.DateTime.Parse("1970-01-01");
        }

        if (string.IsNullOrEmpty(load) == false)
        {
            JSONObject json = new JSONObject(load);

            // A stored value that is not a JSON array adds no slots.
            if (json.IsArray)
            {
                foreach (JSONObject j in json.list)
                {
                    UserQuest newQuest = new UserQuest();
                    newQuest.From(j);

                    // Loaded quests are appended to whatever CurrentQuests already holds.
                    CurrentQuests.Add(newQuest);
                }
            }
        }
        else
        {
            // With no saved data, three empty slots are created, matching the three slots Complete
            // checks.
            for (int i = 0; i < 3; i++)
            {
                UserQuest newQuest = new UserQuest();

                CurrentQuests.Add(newQuest);
            }
        }
    }

    void SaveToFile()
    {
        JSONObject result = new JSONObject();

        for (int i = 0; i < CurrentQuests.Count; i++)
        {
            // One entry per slot, in the current list order, including empty slots.
            result.Add(CurrentQuests[i].ToJson());
        }

        SecurityPlayerPrefs.SetString("SPROUTS_QUESTS", result.ToString());
        SecurityPlayerPrefs.SetString("SPROUTS_QUEST_ISSUE_DATE", IssueDate.ToString());
    }
}
