// Stand-in for the Facebook SDK's FB: signs in the local test identity set by SPROUTS_FACEBOOK_USER="<id>:<name>[:<location>]".
using System;
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

namespace Facebook.Unity
{
	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool isUnityShown);
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum HttpMethod { GET, POST, DELETE }

	public sealed class FB
	{
		static Dictionary<string, object> me;

		public static bool IsInitialized { get; private set; }
		public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

		public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
		{
			IsInitialized = true;
			if (onInitComplete != null)
				onInitComplete();
		}

		public static void ActivateApp()
		{
			Debug.Log("FB.ActivateApp");
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			// The permissions are ignored and no login dialog opens; the identity comes from the
			// environment variable, not from Facebook.
			string[] user = (Environment.GetEnvironmentVariable("SPROUTS_FACEBOOK_USER") ?? "").Split(':');
			Result result = new Result();
			if (user.Length >= 2 && user[0].Length > 0)
			{
				AccessToken.CurrentAccessToken = new AccessToken(user[0]);
				me = new Dictionary<string, object> { { "id", user[0] }, { "name", user[1] } };
				if (user.Length >= 3)
					me["location"] = user[2];
				result.AccessToken = AccessToken.CurrentAccessToken;
				result.ResultDictionary = new Dictionary<string, object> { { "user_id", user[0] } };
			}
			else
			{
				result.Cancelled = true;
			}
			result.RawResult = JsonSerializer.Serialize(result.ResultDictionary);
			Debug.Log("FB.LogInWithReadPermissions: " + (IsLoggedIn ? "signed in " + user[0] : "cancelled (no test identity set)"));
			if (callback != null)
				callback(result);
		}

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
		{
			Result result = new Result();
			if (!IsLoggedIn)
				result.Error = "Not logged in";
			else if (!query.StartsWith("me", StringComparison.Ordinal))
				result.Error = "Unsupported query: " + query;
			else
				result.ResultDictionary = new Dictionary<string, object>(me);
			result.RawResult = JsonSerializer.Serialize(result.ResultDictionary);
			if (callback != null)
				callback(result);
		}

		public static void LogOut()
		{
			AccessToken.CurrentAccessToken = null;
		}
	}

	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get; internal set; }
		public string UserId { get; private set; }

		internal AccessToken(string userId)
		{
			UserId = userId;
		}
	}

	public interface IResult
	{
		string Error { get; }
		string RawResult { get; }
		IDictionary<string, object> ResultDictionary { get; }
		bool Cancelled { get; }
	}

	public interface ILoginResult : IResult
	{
		AccessToken AccessToken { get; }
	}

	public interface IGraphResult : IResult
	{
	}

	class Result : ILoginResult, IGraphResult
	{
		public string Error { get; set; }
		public string RawResult { get; set; }
		public IDictionary<string, object> ResultDictionary { get; set; } = new Dictionary<string, object>();
		public bool Cancelled { get; set; }
		public AccessToken AccessToken { get; set; }
	}
}
