// Stand-in for Unity's Camera, Canvas, CanvasGroup, RenderSettings and GUI: plain state on a 1080x1920 portrait screen; nothing is drawn.
using System;

namespace UnityEngine
{
	public sealed class Camera : Behaviour
	{
		// The first enabled camera tagged "MainCamera", else (unlike Unity) the first enabled camera.
		public static Camera main
		{
			get
			{
				Camera[] all = Array.FindAll(Object.FindObjectsOfType<Camera>(), c => c.enabled);
				Camera tagged = Array.Find(all, c => c.CompareTag("MainCamera"));
				return tagged != null ? tagged : all.Length > 0 ? all[0] : null;
			}
		}

		public float orthographicSize { get; set; } = 5f;
		public float fieldOfView { get; set; } = 60f;
		public Color backgroundColor { get; set; } = new Color(0.192156866f, 0.3019608f, 0.4745098f, 0f);
		public int pixelWidth { get { return Screen.width; } }
		public int pixelHeight { get { return Screen.height; } }

		// Orthographic projection looking along +z: screen pixels (origin bottom left) to world units and back.
		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			float unitsPerPixel = orthographicSize * 2f / pixelHeight;
			Vector3 p = transform.position;
			return new Vector3(p.x + (position.x - pixelWidth / 2f) * unitsPerPixel, p.y + (position.y - pixelHeight / 2f) * unitsPerPixel, p.z + position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			float pixelsPerUnit = pixelHeight / (orthographicSize * 2f);
			Vector3 p = transform.position;
			return new Vector3(pixelWidth / 2f + (position.x - p.x) * pixelsPerUnit, pixelHeight / 2f + (position.y - p.y) * pixelsPerUnit, position.z - p.z);
		}
	}

	public sealed class Canvas : Behaviour
	{
		public Rect pixelRect { get { return new Rect(0f, 0f, Screen.width, Screen.height); } }
		public Camera worldCamera { get; set; }
	}

	public sealed class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;
		public bool interactable { get; set; } = true;
		public bool blocksRaycasts { get; set; } = true;
	}

	public sealed class RenderSettings : Object
	{
		public static Color fogColor { get; set; }
		public static float fogStartDistance { get; set; }
		public static float fogEndDistance { get; set; } = 300f;
		public static Color ambientLight { get; set; }
	}

	public class GUI
	{
		public static int depth { get; set; }

		public static void DrawTexture(Rect position, Texture image) { }
	}
}
