// The kind of an AchievementData (StoreManager.cs); no value is named by the code.
public enum AchievementType
{
}
