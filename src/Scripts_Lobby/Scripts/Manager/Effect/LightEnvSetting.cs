/*
 * Stores one background's fog, ambient light and camera background colour, and writes them into
 * Unity's global RenderSettings and the active camera. Enabling the component applies everything;
 * the public methods let a caller reapply the values while the background is already active.
 */
using UnityEngine;

public class LightEnvSetting : MonoBehaviour
{
	[Header("[ Fog ]")]
	public Color FogColor;
	public float startDistance;
	public float endDistance;

	[Header("[ Environment ]")]
	public Color EnvLightAmbientColor;

	[Header("[ 3D Camera ]")]
	public Color CamBackgroundColor;

	void OnEnable()
	{
		RenderSettings.fogColor = FogColor;
		RenderSettings.fogStartDistance = startDistance;
		RenderSettings.fogEndDistance = endDistance;
		RenderSettings.ambientLight = EnvLightAmbientColor;

		SetCameraSetting();
	}

	public void SetRenderSetting()
	{
		RenderSettings.fogColor = FogColor;
		RenderSettings.fogStartDistance = startDistance;
		RenderSettings.fogEndDistance = endDistance;
		RenderSettings.ambientLight = EnvLightAmbientColor;
	}

	public void SetCameraSetting()
	{
		// Move3DCamera's camera is used first; CreatureController's camera is used only when no
		// Move3DCamera instance exists. If the chosen object has no Camera component, nothing
		// changes.
		if (Move3DCamera.Instance != null)
		{
			var camera = Move3DCamera.Instance.GetComponent<Camera>();
			if (camera != null)
			{
				camera.backgroundColor = CamBackgroundColor;
			}
		}
		else if (CreatureController.Instance != null)
		{
			var camera = CreatureController.Instance.GetComponent<Camera>();
			if (camera != null)
			{
				camera.backgroundColor = CamBackgroundColor;
			}
		}
	}
}
