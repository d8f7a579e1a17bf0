/*
 * Sets up the player's account identity, push notifications and Google Play Games sign-in, and
 * exposes the account serial the rest of the game uses. OnInit runs the steps in order: stored
 * identifiers are read before sign-in so the sign-in callback can tell whether a stronger identity
 * already exists. AccountSN resolves that identity by priority from three identifiers kept in both
 * fields and SecurityPlayerPrefs. Push handling stores the last notification text in a static
 * field shared by both notification callbacks.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Facebook.Unity;
using GooglePlayGames;
using GooglePlayGames.BasicApi;

/// <summary>
/// Pairs a key and value with an AchievementType; Completed is not set by the constructor and
/// starts false.
/// </summary>
public class AchievementData
{
	public string Key; // AchievementType
	public int Value;
	public AchievementType Type;
	
	public bool Completed;

	public AchievementData(string key, int val, AchievementType type)
	{
		Key = key;
		Value = val;
		Type = type;
	}
}

public class StoreManager : Singleton<StoreManager>
{
	public static string STORE_URL = "market://details?id=com.belsalin.sprouts";

	private string _accountSN = string.Empty;
	private bool _hasNPSN;
	private string _fbSN = string.Empty;
	private string _npSN = string.Empty;

	List<AchievementData> _testAchieves = new List<AchievementData>();
	Dictionary<string, AchievementData> _achievementMaps = new Dictionary<string, AchievementData>();

	public string AccountSN
	{
		get
		{
			// Priority order: the _npSN value wins, then the Facebook id, then the plain account
			// id; for example, with _npSN empty and _fbSN set, the Facebook id is returned.
			if (string.IsNullOrEmpty(_npSN) == false)
				return _npSN;

			if (string.IsNullOrEmpty(_fbSN) == false)
				return _fbSN;

			return _accountSN;
		}
	}

	public bool IsFacebook
	{
		get { return string.IsNullOrEmpty(_fbSN) ? false : true; }
	}

    /**
     * @brief 스토어메니저를 초기화합니다.
     */
	protected override void OnInit()
	{		
		// Must run before InitGPGS, since Authenticate reads _npSN and _fbSN to decide whether the
		// Play Games id may replace the account id.
		InitAccountSN();

		InitPush();

		LoadAchievments();

		InitGPGS();
	}

	void InitAccountSN()
	{
		_npSN = SecurityPlayerPrefs.GetString("SPROUTS_NPSN", string.Empty);		
		_accountSN = SecurityPlayerPrefs.GetString("SPROUTS_ACCOUNT_SN", string.Empty);
		_fbSN = SecurityPlayerPrefs.GetString("SPROUTS_FBSN", string.Empty);

		// On first launch a guest id becomes the account id; SetAccountSN also deletes the stored
		// SPROUTS_NPSN key, while the _npSN value already loaded stays in memory.
		if (string.IsNullOrEmpty(_accountSN) == true)
			SetAccountSN(Util.GetGuestID());
    }

	void InitPush()
	{
		extraMessage = null;

		OneSignal.SetLogLevel(OneSignal.LOG_LEVEL.VERBOSE, OneSignal.LOG_LEVEL.NONE);

		OneSignal.UnityBuilder builder = OneSignal.StartInit("YOUR_ONESIGNAL_APP_ID");
	
		// The delegates are static and created only once, so later initialisations reuse the same
		// instances.
		if (_onReceivedCallback == null)
			_onReceivedCallback = new OneSignal.NotificationReceived (HandleNotificationReceived);

		OneSignal.UnityBuilder unityBuilder = builder.HandleNotificationReceived(_onReceivedCallback);

		if (_onOpenedCallback == null)
			_onOpenedCallback = new OneSignal.NotificationOpened(HandleNotificationOpened);

		unityBuilder.HandleNotificationOpened(_onOpenedCallback);

		builder.EndInit();

		OneSignal.inFocusDisplayType = OneSignal.OSInFocusDisplayOption.Notification;

		OneSignal.permissionObserver += OneSignal_permissionObserver;
		OneSignal.subscriptionObserver += OneSignal_subscriptionObserver;

		// Logs the current subscription state once; later changes arrive through the two observers
		// registered above.
		OSPermissionSubscriptionState state = OneSignal.GetPermissionSubscriptionState();

		Debug.Log("pushState.subscriptionStatus.subscribed : " + state.subscriptionStatus.subscribed);
		Debug.Log("pushState.subscriptionStatus.userId : " + state.subscriptionStatus.userId);

	}

	private void OneSignal_subscriptionObserver(OSSubscriptionStateChanges stateChanges)
	{
		Debug.Log("stateChanges: " + stateChanges);
		Debug.Log("stateChanges.to.userId: " + stateChanges.to.userId);
		Debug.Log("stateChanges.to.subscribed: " + stateChanges.to.subscribed);
	}

	private void OneSignal_permissionObserver(OSPermissionStateChanges stateChanges)
	{
		Debug.Log("stateChanges.to.status: " + stateChanges.to.status);
	}

	static OneSignal.NotificationReceived _onReceivedCallback	= null;
	static OneSignal.NotificationOpened _onOpenedCallback		= null;

	// Gets called when a notification is received.
	static string extraMessage;
	/// <summary>
	/// Records the received message in extraMessage; without additional data it logs and returns
	/// early.
	/// </summary>
	private static void HandleNotificationReceived(OSNotification notification)
	{
		OSNotificationPayload payload = notification.payload;

		string message = payload.body;

		print("GameControllerExample:HandleNotificationReceived: " + message);
		print("displayType: " + notification.displayType);

		extraMessage = "Notification received with text: " + message;

		Dictionary<string, object> additionalData = notification.payload.additionalData;
		if (additionalData == null)
		{
			Debug.Log("[HandleNotificationReceived] Additional Data == null");
			return;
		}
	}

	// Gets called when the player opens the notification.
	public static void HandleNotificationOpened (OSNotificationOpenedResult result)
	{
		// extraMessage is first set to the message body and then replaced by the pressed button id
		// when an action id is present.
		OSNotificationPayload payload = result.notification.payload;
		string message = payload.body;
		string actionID = result.action.actionID;

		print("GameControllerExample:HandleNotificationOpened: " + message);

		extraMessage = "Notification opened with text: " + message;

		Dictionary<string, object> additionalData = payload.additionalData;
		if (additionalData == null)
		{
			Debug.Log("[HandleNotificationOpened] Additional Data == null");
		}
		
		if (actionID != null) {
			extraMessage = "Pressed ButtonId: " + actionID;
		}
	}
	
	void InitGPGS()
	{
		bool isAmazon = SystemInfo.deviceModel.Contains("Amazon");

		// Desktop builds and devices whose model name contains Amazon skip Play Games and are
		// marked initialised at once.
		if (Util.IsMobilePlatform() == false || isAmazon)
		{
			_initialized = true;
			return;
		}

        // Select the Google Play Games platform as our social platform
        PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder().Build();
		PlayGamesPlatform.InitializeInstance(config);

        PlayGamesPlatform.DebugLogEnabled = true;
		// Activate the Google Play Games platform
		PlayGamesPlatform.Activate();

		// Auto sign-in is on unless GPGS_AUTO_SIGNING is stored as something other than 1, read
		// from plain PlayerPrefs rather than SecurityPlayerPrefs.
		int autoSign = PlayerPrefs.GetInt("GPGS_AUTO_SIGNING", 1);
		if( autoSign == 1 )
		{
			Authenticate();
		}
		else
		{
			_initialized = true;
		}
	}

	public void Authenticate()
	{
		if (Social.localUser.authenticated == false)
		{
			// The callback marks the manager initialised whether or not sign-in succeeds.
			Social.localUser.Authenticate((bool success) => 
			{
				if(success)
				{
					// The Play Games user id becomes the account id only when neither the _npSN
					// value nor a Facebook id is present.
					if (string.IsNullOrEmpty(_npSN) && string.IsNullOrEmpty(_fbSN))
						SetAccountSN(Social.localUser.id);
				}

				_initialized = true;
				return;
			});
		}
		else
		{
			_initialized = true;
		}
	}

	public void SetAccountSN(string accountSN)
	{
		_accountSN = accountSN;
		// The stored SPROUTS_NPSN key is removed but the _npSN field is not, so AccountSN keeps
		// returning it until the next launch reloads the prefs.
		SecurityPlayerPrefs.DeleteKey("SPROUTS_NPSN");
		SecurityPlayerPrefs.SetString("SPROUTS_ACCOUNT_SN", _accountSN);
	}

	public void SetFacebookID(string facebookSN)
	{
		_fbSN = facebookSN;
		// Same pattern as SetAccountSN: the stored SPROUTS_NPSN key is deleted while the in-memory
		// field is left unchanged.
		SecurityPlayerPrefs.DeleteKey("SPROUTS_NPSN");
		SecurityPlayerPrefs.SetString("SPROUTS_FBSN", facebookSN);
	}

	public void OpenReview()
	{		
		// A stored value above 0 returns at once.
		int isOpend = PlayerPrefs.GetInt("Open_Review", 0);

		if (isOpend > 0)
			return;
	}

	public void OpenFBLike()
	{
	}

	void LoadAchievments()
	{
	}
}

/// <summary>
/// Holds one in-app product's listing fields, with the price both as a long amount and as a
/// localized display string.
/// </summary>
public class InappProduct
{
	public string productId;
	public long priceAmount;
	public string localizedDescription;
	public string localizedPrice;
	public string localizedTitle;
	public string priceCurrencyCode;
	public int valid;
}
