// Stand-in for Unity's Input: no device; keys and buttons are up unless the host presses one with SimulateKeyDown / SimulateMouseButtonDown.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Input
	{
		static readonly Dictionary<KeyCode, int> keyFrames = new Dictionary<KeyCode, int>();
		static readonly Dictionary<int, int> buttonFrames = new Dictionary<int, int>();

		public static Vector3 mousePosition { get; set; }

		// Host side: the key goes down on the next frame (Time.frameCount + 1) and up after it.
		public static void SimulateKeyDown(KeyCode key) { keyFrames[key] = Time.frameCount + 1; }

		// Host side: the mouse button is clicked (down and up) on the next frame, at mousePosition.
		public static void SimulateMouseButtonDown(int button) { buttonFrames[button] = Time.frameCount + 1; }

		static bool Now<T>(Dictionary<T, int> frames, T key) { int f; return frames.TryGetValue(key, out f) && f == Time.frameCount; }

		public static bool GetKeyDown(KeyCode key) { return Now(keyFrames, key); }
		public static bool GetKey(KeyCode key) { return Now(keyFrames, key); }
		public static bool GetMouseButtonDown(int button) { return Now(buttonFrames, button); }
		public static bool GetMouseButton(int button) { return Now(buttonFrames, button); }
		public static bool GetMouseButtonUp(int button) { return Now(buttonFrames, button); }
	}
}
