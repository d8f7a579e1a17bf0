/*
 * Holds mutable static tuning values read elsewhere: recovery settings, help periods, per-tier
 * rate and bet tables, a web view address pattern with one format slot, and connectivity
 * health-check switches, targets, timeout and period.
 */
using UnityEngine;

public class GameSetting
{

    public static int RecoveryType = 1;
    public static int RecoveryRate = -50;
    public static int RecoveryCount = 1;

    public static int BankruptRecoveryRate = 10;

    public static int AbbyHelpRatingPeriod = 50;
    public static int AbbyHelpRandomPeriod = 30;
    public static int AbbyHelpFacebookGold = 10;

    /// <summary>
    /// Both tier tables have four entries, indexed alike.
    /// </summary>
    public static int[] TierRate = { 1, 3, 5, 5 };
    public static int[] TierBet = { 50, 75, 100, 200 };

    public static string WebViewURL = "http://finance.yahoo.com/q?s={0}";

    public static bool HEALTH_CHECK_YN = true;
    public static bool HEALTH_CHECK_PRIVATE = false;
    public static string HEALTH_CHECK_GOOGLE = "http://www.google.com";
    public static string HEALTH_CHECK_APPLE = "http://www.apple.com";
    public static float HEALTH_CHECK_TIMEOUT = 5.0f;
    public static float HEALTH_CHECK_PERIOD = 10.0f;
}
