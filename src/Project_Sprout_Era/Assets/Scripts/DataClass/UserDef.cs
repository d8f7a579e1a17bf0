using UnityEngine;

public class UserDef
{
    public const int MAX_HEART = 5;
    public const double HEART_RECOVERY_TIME = 1500;
    public const int MAX_QUESTS = 3;
    public const int MAX_COLLECT_PVE_STAR = 10;
    public const int MAX_NAME_TEXT = 16;
    public const int NEXT_QUEST_INTERVAL_HOUR = 4;
    public const int MAX_DAILY_SPIN_AD_VIEW = 2;   // 데일리 스핀 최대 사용 횟수
    public const double DAILY_SPIN_COOLDOWN_TIME = 600;   // 데일리 스핀 지속 시간 (10분)
}
