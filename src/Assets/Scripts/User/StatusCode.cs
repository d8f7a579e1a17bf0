// Quest ids counted by QuestManager.Complete (the literal ids 100-117 skip 114: retrieving a chest).
public enum StatusCode
{
	QUEST_TYPE_RETRIEVE_CHEST = 114,
}
