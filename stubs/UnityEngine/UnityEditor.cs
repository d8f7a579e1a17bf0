// Stand-in for Unity's UnityEditor and UnityEditor.Callbacks: placeholders so that their `using` lines compile; no editor exists here.
using System;

namespace UnityEditor
{
	public sealed class EditorApplication
	{
		public static bool isPlaying { get { return true; } }
	}
}

namespace UnityEditor.Callbacks
{
	[AttributeUsage(AttributeTargets.Method)]
	public sealed class PostProcessSceneAttribute : Attribute
	{
	}
}
