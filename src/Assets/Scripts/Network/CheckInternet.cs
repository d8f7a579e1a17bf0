/*
 * Keeps a cached copy of Unity's network reachability for the rest of the code to read. Init,
 * UpdateInternetStatus and SetOnline refresh it from Application.internetReachability, and
 * SetOffLine forces it to NotReachable. SetOffLine and SetOnline also push the result to
 * UICheckInternet.Instance when one exists.
 */
using UnityEngine;

public class CheckInternet
{
    public const int CHECK_INTERVAL = -1;

    private static int _checkCount;
    private static NetworkReachability _internetstate;

    public static void Init()
    {
        _internetstate = Application.internetReachability;
    }

    public static bool InternetAvailable
    {
        get
        {
            // With CHECK_INTERVAL at -1 and _checkCount starting and reset at 0, the test 0 > -1
            // holds on every get, so each read refreshes the cache and logs it.
            if (_checkCount > CHECK_INTERVAL)
            {
                _checkCount = 0;
                _internetstate = Application.internetReachability;
                Debug.Log("%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%% INTERNET AVAILABLE = " + _internetstate);

                return !(_internetstate == NetworkReachability.NotReachable);
            }
            _checkCount++;

            return !(_internetstate == NetworkReachability.NotReachable);
        }
    }

    public static bool IsOnline
    {
        // Reads the cached state without refreshing it, so it reflects the last Init, update or
        // forced setting.
        get {
            Debug.Log("%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%% IS_ONLINE = " + _internetstate);
            return !(_internetstate == NetworkReachability.NotReachable);
        }
    }

    public static void UpdateInternetStatus()
    {
        _internetstate = Application.internetReachability;
    }

    public static void SetOffLine()
    {
        _internetstate = NetworkReachability.NotReachable;
        if (UICheckInternet.Instance != null)
        {
            UICheckInternet.Instance.OnCheckInternet(true);
        }
    }

    public static void SetOnline()
    {
        _internetstate = Application.internetReachability;
        if (UICheckInternet.Instance != null)
        {
            UICheckInternet.Instance.OnCheckInternet(false);
        }
    }
}
