// Stand-in for Unity's UnityEngine.Time: the player loop's clock (real time, scaled by timeScale).
namespace UnityEngine
{
	public class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float unscaledTime { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
		public static float timeScale { get; set; } = 1f;
		public static int frameCount { get; internal set; }
		public static float timeSinceLevelLoad { get { return time - Player.s_LevelLoadTime; } }
		public static float realtimeSinceStartup { get { return (float)Player.s_Clock.Elapsed.TotalSeconds; } }
	}
}
