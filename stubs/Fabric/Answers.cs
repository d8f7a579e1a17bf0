// Stand-in for Fabric Answers (analytics events): each event is written to the log.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Fabric.Answers
{
	public class Answers
	{
		/// <summary>
		/// Fabric Answers sends the event to its analytics service; this stub only writes it to the
		/// Unity log.
		/// </summary>
		public static void LogCustom(string eventName, Dictionary<string, object> customAttributes = null)
		{
			Log("LogCustom " + eventName, customAttributes);
		}

		public static void LogLogin(string method = null, bool? success = null, Dictionary<string, object> customAttributes = null)
		{
			Log("LogLogin " + method + " success=" + success, customAttributes);
		}

		public static void LogPurchase(decimal? price = null, string currency = null, bool? success = null, string itemName = null, string itemType = null, string itemId = null, Dictionary<string, object> customAttributes = null)
		{
			Log("LogPurchase " + itemName + " " + price + " " + currency + " success=" + success + " type=" + itemType + " id=" + itemId, customAttributes);
		}

		static void Log(string line, Dictionary<string, object> attributes)
		{
			if (attributes != null)
				line += " {" + string.Join(", ", attributes.Select(kv => kv.Key + "=" + kv.Value)) + "}";
			Debug.Log("Answers." + line);
		}
	}
}
