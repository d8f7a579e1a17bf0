// Stand-in for Google Play Games' PlayGamesPlatform: activates and logs; nothing signs in.
using GooglePlayGames.BasicApi;
using UnityEngine;

namespace GooglePlayGames
{
	public class PlayGamesPlatform
	{
		static PlayGamesPlatform instance;

		public static bool DebugLogEnabled { get; set; }

		public static void InitializeInstance(PlayGamesClientConfiguration configuration)
		{
			instance = new PlayGamesPlatform();
		}

		public static PlayGamesPlatform Activate()
		{
			if (instance == null)
				instance = new PlayGamesPlatform();
			Debug.Log("PlayGamesPlatform activated");
			return instance;
		}
	}
}
