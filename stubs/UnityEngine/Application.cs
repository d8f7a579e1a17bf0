// Stand-in for Unity's UnityEngine.Application: a desktop player, online, version from the host's scene table.
using System;

namespace UnityEngine
{
	public sealed class Application
	{
		public static string version { get; internal set; } = "1.0.0";
		public static string identifier { get { return "com.belsalin.sprouts"; } }
		public static string persistentDataPath { get; internal set; } = ".";
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static bool isEditor { get { return false; } }
		public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
		public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
		public static int targetFrameRate { get; set; } = -1;
		public static ThreadPriority backgroundLoadingPriority { get; set; }

		/// <summary>
		/// Only logs the URL here; Unity opens it in the system's browser or handler.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }
		public static void Quit() { Player.s_QuitRequested = true; }
	}
}
