/*
 * Lets a background object show or hide itself on named events. After Init subscribes, a
 * ChangeBackground event activates the object whose GameObject name equals the string and
 * deactivates the others. OnDestroy removes those same subscriptions.
 */
using UnityEngine;

public class SelectBackground : MonoBehaviour
{
	private GameObject _creature;
	private CreatureController cameraCreature = null;

	//Jump
	private float endPositionX;
	private float creatureOffset;
	private float fTriggerDelay;

	public void Init()
	{
		UnityEventManager.StartListeningStringEvent("ChangeBackground", OnChangeBackground);
		UnityEventManager.StartListeningGoEvent("Jump", OnJump);
		UnityEventManager.StartListening("JumpStart", OnJumpStart);
	}

	private void OnDestroy()
	{
		UnityEventManager.StopListeningStringEvent("ChangeBackground", OnChangeBackground);
		UnityEventManager.StopListeningGoEvent("Jump", OnJump);
		UnityEventManager.StopListening("JumpStart", OnJumpStart);
	}

	void OnDisable()
	{
		if (_creature != null)
			Destroy(_creature);
	}

	void OnChangeBackground(string changeName)
	{
		if (name.Equals(changeName) && !gameObject.activeInHierarchy)
		{
			// Activating the object runs LightEnvSetting.OnEnable, which applies this background's
			// lighting.
			gameObject.SetActive(true);
		}
		else if (!name.Equals(changeName) && gameObject.activeInHierarchy)
		{
			gameObject.SetActive(false);
		}
		else if (name.Equals(changeName) && gameObject.activeInHierarchy)
		{
			// The matching background is already active, so OnEnable will not run again. The
			// lighting values are reapplied here because another background may have overwritten
			// the global fog, ambient light or camera colour.
			var envsetting = GetComponent<LightEnvSetting>();

			if (envsetting != null)
			{
				envsetting.SetCameraSetting();
				envsetting.SetRenderSetting();
			}
		}
	}

	void OnJump( GameObject goCreature )
	{
	}

	void OnJumpHigh()
	{
	}

	void OnJumpStart()
	{
		fTriggerDelay = 0f;
		Invoke("OnJumpHigh", fTriggerDelay);
	}
}
