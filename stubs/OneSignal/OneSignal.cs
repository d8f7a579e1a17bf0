// Stand-in for the OneSignal push SDK (2.x): initialises and registers handlers; no notification is ever received.
using System.Collections.Generic;
using UnityEngine;

public class OneSignal
{
	public enum LOG_LEVEL { NONE, FATAL, ERROR, WARN, INFO, DEBUG, VERBOSE }
	public enum OSInFocusDisplayOption { None, InAppAlert, Notification }

	public delegate void NotificationReceived(OSNotification notification);
	public delegate void NotificationOpened(OSNotificationOpenedResult result);
	public delegate void PermissionObservable(OSPermissionStateChanges stateChanges);
	public delegate void SubscriptionObservable(OSSubscriptionStateChanges stateChanges);

	public class UnityBuilder
	{
		internal string appID;
		internal NotificationReceived notificationReceivedDelegate;
		internal NotificationOpened notificationOpenedDelegate;

		public UnityBuilder HandleNotificationReceived(NotificationReceived inNotificationReceivedDelegate)
		{
			notificationReceivedDelegate = inNotificationReceivedDelegate;
			return this;
		}

		public UnityBuilder HandleNotificationOpened(NotificationOpened inNotificationOpenedDelegate)
		{
			notificationOpenedDelegate = inNotificationOpenedDelegate;
			return this;
		}

		/// <summary>
		/// Only logs the app ID in this stub, whereas the SDK registers the device for push; no
		/// handler set on the builder is ever called here.
		/// </summary>
		public void EndInit()
		{
			Debug.Log("OneSignal initialised: " + appID);
		}
	}

	public static OSInFocusDisplayOption inFocusDisplayType { get; set; }
	public static event PermissionObservable permissionObserver;
	public static event SubscriptionObservable subscriptionObserver;

	public static void SetLogLevel(LOG_LEVEL inLogLevel, LOG_LEVEL inVisualLevel)
	{
	}

	public static UnityBuilder StartInit(string appID, string googleProjectNumber = null)
	{
		return new UnityBuilder { appID = appID };
	}

	/// <summary>
	/// Always a fresh state here with subscribed false and no userId, whereas the SDK reports the
	/// device's actual subscription.
	/// </summary>
	public static OSPermissionSubscriptionState GetPermissionSubscriptionState()
	{
		return new OSPermissionSubscriptionState();
	}
}

public enum OSNotificationPermission { NotDetermined, Denied, Authorized }

public class OSNotificationPayload
{
	public string body;
	public Dictionary<string, object> additionalData;
}

public class OSNotification
{
	public enum DisplayType { Notification, InAppAlert, None }

	public DisplayType displayType;
	public OSNotificationPayload payload;
}

public class OSNotificationAction
{
	public string actionID;
}

public class OSNotificationOpenedResult
{
	public OSNotificationAction action;
	public OSNotification notification;
}

public class OSPermissionState
{
	public OSNotificationPermission status;
}

public class OSPermissionStateChanges
{
	public OSPermissionState to;
}

public class OSSubscriptionState
{
	public bool subscribed;
	public string userId;
}

public class OSSubscriptionStateChanges
{
	public OSSubscriptionState to;
}

public class OSPermissionSubscriptionState
{
	public OSSubscriptionState subscriptionStatus = new OSSubscriptionState();
}
