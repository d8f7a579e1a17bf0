// Stand-in for Unity's Screen and SystemInfo: a 1080x1920 portrait screen on a desktop machine.
using UnityEngine.Rendering;

namespace UnityEngine
{
	public sealed class Screen
	{
		/// <summary>
		/// Fixed at 1080 by 1920 here, where Unity reports the actual screen or window size, which
		/// can change at run time.
		/// </summary>
		public static int width { get { return 1080; } }
		public static int height { get { return 1920; } }
		public static float dpi { get { return 96f; } }
		public static int sleepTimeout { get; set; } = -2;
	}

	public sealed class SystemInfo
	{
		public static string deviceModel { get { return "Desktop PC"; } }
		public static string deviceUniqueIdentifier { get { return "5f2b3c4d6e7a8b9c0d1e2f3a4b5c6d7e8f9a0b1c"; } }
		public static string operatingSystem { get { return "Linux 6.1 64bit"; } }
		public static string processorType { get { return "Intel(R) Core(TM) i7-8700 CPU @ 3.20GHz"; } }
		public static int processorFrequency { get { return 3200; } }
		public static string graphicsDeviceName { get { return "NVIDIA GeForce GTX 1060 6GB"; } }
		public static string graphicsDeviceVendor { get { return "NVIDIA Corporation"; } }
		public static string graphicsDeviceVersion { get { return "OpenGL 4.5 [4.5.0 NVIDIA 470.0]"; } }
		public static GraphicsDeviceType graphicsDeviceType { get { return GraphicsDeviceType.OpenGLCore; } }
		public static int graphicsMemorySize { get { return 6144; } }
	}
}
