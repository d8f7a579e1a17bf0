// Enums of the static data tables (StaticData.cs): QuestData maps "daily", "achievement", "mastery"; FTUE.place names no value.
public enum QUEST_TYPE
{
    DAILY = 0,
    ACHIEVEMENT,
    MASTERY,
}

public enum FTUEPlace
{
}
