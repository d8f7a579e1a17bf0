using System.Collections.Generic;

// Issued quests first (by map id), empty slots last.
public class UserQuestComparer : IComparer<UserQuest>
{
	public int Compare(UserQuest x, UserQuest y)
	{
		if (x.IsEmpty != y.IsEmpty)
			return x.IsEmpty ? 1 : -1;

		return x.mapId.CompareTo(y.mapId);
	}
}
