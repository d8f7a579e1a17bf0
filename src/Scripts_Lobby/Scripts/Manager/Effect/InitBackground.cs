/*
 * Holds the lobby's background objects. It registers each one for events and can hide them all. On
 * reload, after the frame ends, it toggles the lobby object and broadcasts the current map name so
 * the matching background shows itself.
 */
using UnityEngine;
using System.Collections;
using TMPro;

public class InitBackground : Singleton<InitBackground>
{
	[Header("[ Backgrounds ]")]
	public SelectBackground[] allBackgrounds;

	[Header("[ Objects ]")]
	public GameObject lobbyObject;

	public TextMeshPro coming_soon;

	protected override void OnInit()
	{
		foreach (SelectBackground bg in allBackgrounds)
		{
			bg.Init();
		}
	}

	public void Init()
	{
		foreach (SelectBackground bg in allBackgrounds)
		{
			bg.gameObject.SetActive(false);
		}
	}

	public void  Reload()
	{
		StartCoroutine("RunReload");
	}

	IEnumerator RunReload()
	{
		yield return new WaitForEndOfFrame();

		if (LobbyStage.Instance != null)
			lobbyObject.SetActive(true);
		else
			lobbyObject.SetActive(false);

		// Each SelectBackground compares this string with its own GameObject name. With no current
		// map, nothing is broadcast and background visibility is left unchanged.
		if (PvEMapData.Current != null)
			UnityEventManager.TriggerStringEvent("ChangeBackground", PvEMapData.Current.map);
	}
}
