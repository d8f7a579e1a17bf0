/*
 * Copies inspector-set server, packet and locale settings into static fields when the scene
 * singleton initializes, so code such as ApiSender can read them without holding a reference.
 * Until OnInit runs, the statics keep their default values.
 */
using SproutsCommon;
using UnityEngine;

public class AuthConfig : SceneSingleton<AuthConfig>
{
    public static string S3_NAME;
    public static string CLOUD_FRONT;
    public static string API_SRV_URL;

    public static string GAME_SRV_URL;
    public static string VERSION_URL;

    public static string DEFAULT_GAME_SRV_ADDR;
    public static ushort DEFAULT_GAME_SRV_PORT;

    public static string PACKET_GUID;
    public static string CHAR_NAME;

    public static bool USE_LOCAL_SERVER;
    public static bool OFFLINE;

    public static int DEFAULT_LOCALE;

    public string s3;
    public string cloudFront;
    public string apiServerLiveUrl;
    public string apiServerStageUrl;
    public string gameServerAddr;
    public ushort gameServerPort;

    public string packetGuid;
    public string charName;

    public bool useLocalServer;
    public bool offline;

    public SystemLanguage locale;

    protected override void OnInit()
    {
        // Versioned bucket name: s3 "bucket" with version 1.2.3 gives bucket_1_2_3, and
        // GAME_SRV_URL then becomes bucket_1_2_3/servers.json.
        S3_NAME = string.Format("{0}_{1}", s3, Application.version.Replace('.', '_'));
        CLOUD_FRONT = string.Format("{0}_{1}", cloudFront, Application.version.Replace('.', '_'));

        GAME_SRV_URL = string.Format("{0}/servers.json", S3_NAME);
        API_SRV_URL = apiServerLiveUrl;
        VERSION_URL = string.Format("{0}/version.json", S3_NAME);

        DEFAULT_GAME_SRV_ADDR = gameServerAddr;
        DEFAULT_GAME_SRV_PORT = gameServerPort;

        PACKET_GUID = packetGuid;
        CHAR_NAME = charName;

        USE_LOCAL_SERVER = useLocalServer;
        OFFLINE = false;

        // -1 is returned when no language was saved. On mobile that falls back to the device
        // language, while other platforms always use the inspector locale.
        int localLanguageCode = SecurityPlayerPrefs.GetInt(StringData.LOCALIZATION_KEY, -1);

        SystemLanguage language = SystemLanguage.English;
        if (Util.IsMobilePlatform())
        {
            language = localLanguageCode == -1 ? Application.systemLanguage : (SystemLanguage)localLanguageCode;
        }
        else
        {
            language = locale;
        }

        // Stored both as an int for other code and directly on LocalizationData.
        DEFAULT_LOCALE = (int)language;
        LocalizationData.language = language;
    }
}   // class AuthConfig
